using System.Globalization;
using Launcher.HelpClasses.Utilities;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// The size labels of the progress bar, built from SpeedUnitsExtension's scaled number and unit.
    /// </summary>
    public class UpdaterTests
    {
        [Theory]
        [InlineData(1536L, "1.50 KB")]
        [InlineData(1048576L, "1.00 MB")]
        [InlineData(1073741824L, "1.00 GB")]
        public void DetectSize_ScalesToUnitAtEachThreshold(long bytes, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal(expected, Updater.DetectSize(bytes));
        }
    }
}
