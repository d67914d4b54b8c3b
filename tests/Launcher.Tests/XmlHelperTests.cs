/*
 * Checks XmlHelper.AppendOrChangeFileNode against a patches.xml on disk. Each run starts the file
 * with a single patch-A.MPQ entry at version 1, size 10. It then applies the given nodes in order
 * and reads back the root. The entries are matched by element name: a node whose name is already
 * present replaces that entry, and a new name is added after the existing ones. An entry marked
 * for deletion is stored with FileSize 0.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Launcher.HelpClasses;
using Xunit;

namespace Launcher.Tests
{
    public class XmlHelperTests
    {
        private static XmlNode Patch(string name, string version, string size, string delete)
        {
            XmlDocument document = new XmlDocument();
            // The element is named after the patch file, and the MD5 value is the same in every
            // node.
            document.LoadXml($"<{name}><LastChangedInPatchNumber>{version}</LastChangedInPatchNumber><RelativePath>Data\\{name}</RelativePath>"
                + $"<FileSize>{size}</FileSize><MD5>d41d8cd98f00b204e9800998ecf8427e</MD5><Delete>{delete}</Delete></{name}>");
            return document.DocumentElement;
        }

        private static XElement Run(params XmlNode[] patches)
        {
            // A fresh folder per run keeps the runs apart; the root is read before the finally
            // block deletes the folder and its file.
            string folder = Directory.CreateTempSubdirectory().FullName;
            string xmlfile = Path.Combine(folder, "patches.xml");
            try
            {
                new XDocument(new XElement("Patches", XElement.Parse(Patch("patch-A.MPQ", "1", "10", "False").OuterXml))).Save(xmlfile);
                foreach (XmlNode patch in patches)
                {
                    XmlHelper.AppendOrChangeFileNode(patch, xmlfile);
                }
                return XDocument.Load(xmlfile).Root;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SameNameIsReplaced_NewNameIsAppended()
        {
            XElement root = Run(Patch("patch-A.MPQ", "2", "20", "False"), Patch("patch-B.MPQ", "2", "30", "False"));

            // patch-A keeps its first place after being replaced, and patch-B follows it.
            Assert.Equal(new[] { "patch-A.MPQ", "patch-B.MPQ" }, root.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("2", root.Element("patch-A.MPQ").Element("LastChangedInPatchNumber").Value);
            Assert.Equal("20", root.Element("patch-A.MPQ").Element("FileSize").Value);
        }

        [Fact]
        public void DeletedEntryStoresSizeZero()
        {
            XElement root = Run(Patch("patch-A.MPQ", "2", "20", "True"));

            Assert.Equal("0", root.Element("patch-A.MPQ").Element("FileSize").Value);
            Assert.Equal("True", root.Element("patch-A.MPQ").Element("Delete").Value);
        }
    }
}
