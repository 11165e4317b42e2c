/*
 * A name/value pair, written as XML attributes, that can sit in wave, pack or bank lists.
 */
using System.Xml.Serialization;

namespace GalvoTra
{
    public class Tag : WaveElement, PackElement, BankElement
        {
            [XmlAttribute]
            public string name { get; set; }
            [XmlAttribute]
            public string value { get; set; }
      
        }
}
