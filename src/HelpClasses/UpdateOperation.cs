/*
 * Holds one file's planned update: its name, relative path, expected size and MD5, whether to
 * delete it, and its new and current XML nodes.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Launcher.HelpClasses
{
    internal class UpdateOperation
    {
        public string FileName { get; set; } = String.Empty;
        public string RelativePath { get; set; } = String.Empty;
        public long FileSize { get; set; } = 0;


        public string TargetMD5 { get; set; } = String.Empty;


        public bool Delete = false;

        public XmlNode NewXML = null;

        public XmlNode CurrentXML = null;
    }
}
