/*
 * A List<T> that reads and writes itself as one XML element. The subclass handles the element's
 * own attributes through Deserialize and Serialize. Each child element becomes an item through an
 * XmlSerializer looked up by the child's tag name, so tag names must match the items' runtime type
 * names.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace GalvoTra
{
    /// <summary>
    /// IXmlSerializable, so the XmlSerializer of each child element hands on to Load and Save
    /// instead of refusing the element interfaces.
    /// </summary>
    public abstract class GenericList<T> : List<T>, IXmlSerializable
    {

        protected abstract void Deserialize(XElement node);

        protected abstract void Serialize(XmlWriter writer);

        public void Load(XElement xElem)
        {
            Deserialize(xElem);

            foreach (XElement element in xElem.Elements())
            {
                XmlSerializer Serializer = XmlSerializerLookup.GetByTypeName(element.Name.ToString());
                // The cast fails if the type resolved from the tag is not a T.
                this.Add((T)Serializer.Deserialize(element.CreateReader()));
            }
        }

        public void Load(StringReader strReader, string descendant)
        {
            XmlReader reader = XmlReader.Create(strReader);
            // Only the first element named descendant, found anywhere after the current position,
            // is loaded.
            reader.ReadToFollowing(descendant);
            this.Load(XNode.ReadFrom(reader) as XElement);
            reader.Close();
        }

        public void Save(XmlWriter writer, string tag)
        {
            writer.WriteStartElement(tag);
            WriteXml(writer);
            writer.WriteEndElement();
        }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader) => Load((XElement)XNode.ReadFrom(reader));

        public void WriteXml(XmlWriter writer)
        {
            Serialize(writer);

            foreach (var element in this)
            {
                // Lookup uses the runtime type name, so a subtype is written under its own tag,
                // which is how Load resolves it again.
                XmlSerializer Serializer = XmlSerializerLookup.GetByTypeName(element.GetType().Name);
                Serializer.Serialize(writer, element);
            };
        }
    }
}
