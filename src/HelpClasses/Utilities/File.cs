using System.IO;

namespace Launcher.HelpClasses.Utilities
{
    class File
    {
        /// <summary>
        /// Returns the attributes less the one given; the file itself is not touched.
        /// </summary>
        public static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }
    }
}
