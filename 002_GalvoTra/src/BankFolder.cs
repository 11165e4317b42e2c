using System;
using System.Xml;
using System.Xml.Linq;

namespace GalvoTra
{
    /// <summary>
    /// A folder of banks, bank folders and tags inside a pack.
    /// </summary>
    public class BankFolder : TaggableGenericList<PackElement>, PackElement
    {
        public string name { get; private set; }

        protected override void Deserialize(XElement node)
        {
            if (node.Attribute("name") == null)
            {
                throw new Exception("BankFolder element must have a name");
            }

            name = node.Attribute("name").Value;
        }

        protected override void Serialize(XmlWriter writer)
        {
            writer.WriteAttributeString("name", name);
        }
    }
}
