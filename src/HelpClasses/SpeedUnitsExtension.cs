/*
 * Picks a binary size unit for a byte count and formats the count in that unit. GetUnit compares
 * against powers of 1024, using each enum member's numeric value as the exponent; GetUnitAbbr maps
 * a unit to its label; GetFormattedSize divides by the matching power before applying a composite
 * format string.
 */
using System;

namespace Launcher.HelpClasses
{
    public enum SpeedUnits : long
    {
        Bit,
        KBit,
        MBit,
        GBit
    }

    public static class SpeedUnitsExtension
    {
        const Int64 Kilo = 1024;

        public static SpeedUnits GetUnit(Int64 value)
        {
            try
            {
                // Values below 1024^2, including zero and negatives, fall to KBit, so Bit is
                // returned only from the catch.
                if (value >= Math.Pow(Kilo, (Int32)SpeedUnits.GBit))
                    return SpeedUnits.GBit;
                else if (value >= Math.Pow(Kilo, (Int32)SpeedUnits.MBit))
                    return SpeedUnits.MBit;
                else
                    return SpeedUnits.KBit;
            }
            catch
            {
                return SpeedUnits.Bit;
            }
        }

        public static string GetUnitAbbr(Int64 value)
        {
            return GetUnitAbbr(GetUnit(value));
        }

        public static string GetUnitAbbr(SpeedUnits value)
        {
            switch (value)
            {
                case SpeedUnits.Bit: return "B";
                case SpeedUnits.KBit: return "KB";
                case SpeedUnits.MBit: return "MB";
                case SpeedUnits.GBit: return "GB";
                default: return "unknown";
            }
        }

        public static string GetFormattedSize(Int64 value, string format)
        {
            double sizedValue = value;
            string formattedText;
            switch (GetUnit(value))
            {
                case SpeedUnits.Bit:
                    formattedText = string.Format(format, sizedValue);
                    break;
                case SpeedUnits.KBit:
                    formattedText = string.Format(format, (sizedValue / Kilo));
                    break;
                default:
                    // Example: 5242880 with "{0:0.0}" is MBit, divided by 1024^2 gives "5.0"; 500
                    // takes the KBit branch and gives "0.5".
                    formattedText = string.Format(format, (sizedValue / Math.Pow(Kilo, (Int32)GetUnit(value))));
                    break;
            }

            return formattedText;
        }


    }
}
