/*
 * Writes one patch entry into an XML file under its Patches root, keyed by the entry's element
 * name, replacing an existing entry or appending a new one, then saves the file in place.
 */
using System.Xml;
using System.Xml.Linq;

namespace Launcher.HelpClasses
{
    class XmlHelper
    {
        public static void AppendOrChangeFileNode(XmlNode patchnode, string xmlfile)
        {
            var xdoc = XDocument.Load(xmlfile);
            var root = xdoc.Element(XmlNames.ROOT_ELEMENT);
            var node = root.Element(patchnode.Name);

            // Deleted entries get size 0 only when the Delete text is exactly "True"; each listed
            // child must exist in patchnode, because the [0] index yields null for a missing one
            // and reading it throws.
            var newXml = new XElement(patchnode.Name,
                new XElement(XmlNames.VERSION, patchnode.SelectNodes(XmlNames.VERSION)[0].InnerText),
                new XElement(XmlNames.PATH, patchnode.SelectNodes(XmlNames.PATH)[0].InnerText),
                new XElement(XmlNames.SIZE, patchnode.SelectNodes(XmlNames.DELETE)[0].InnerText != "True" ? patchnode.SelectNodes(XmlNames.SIZE)[0].InnerText : "0"),
                new XElement(XmlNames.MD5, patchnode.SelectNodes(XmlNames.MD5)[0].InnerText),
                new XElement(XmlNames.DELETE, patchnode.SelectNodes(XmlNames.DELETE)[0].InnerText)
                );


            if (node != null)
            {
                // Replace
                node.ReplaceWith(newXml);
            }
            else
            {
                // Add new
                root.Add(newXml);
            }

            xdoc.Save(xmlfile);
        }
    }
}
