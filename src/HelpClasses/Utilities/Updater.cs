using System;

namespace Launcher.HelpClasses.Utilities
{
    class Updater
    {
        /// <summary>
        /// Byte count or speed as shown to the user: the scaled number with two decimals, then the
        /// unit abbreviation. For example, 1,572,864 gives "1.50 MB".
        /// </summary>
        public static string DetectSize(Int64 value)
        {
            return $"{SpeedUnitsExtension.GetFormattedSize(value, "{0:0.00}")} {SpeedUnitsExtension.GetUnitAbbr(value)}";
        }
    }
}
