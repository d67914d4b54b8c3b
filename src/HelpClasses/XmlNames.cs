/*
 * Element names shared by the patch XML file that XmlHelper reads and writes.
 */
namespace Launcher.HelpClasses
{
    class XmlNames
    {
        public const string ROOT_ELEMENT = "Patches";
        public const string VERSION = "LastChangedInPatchNumber";
        public const string PATH = "RelativePath";
        public const string SIZE = "FileSize";
        public const string MD5 = "MD5";
        public const string DELETE = "Delete";
    }
}
