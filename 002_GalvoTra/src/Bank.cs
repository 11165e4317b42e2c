using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace GalvoTra
{
    /// <summary>
    /// A bank of waves, wave folders and tags inside a pack or bank folder.
    /// </summary>
    public class Bank : TaggableGenericList<BankElement>, PackElement
    {
        public string name { get; private set; }

        protected override void Deserialize(XElement node)
        {
            if (node.Attribute("name") == null)
            {
                throw new Exception("Bank element must have a name");
            }

            name = node.Attribute("name").Value;
        }

        protected override void Serialize(XmlWriter writer)
        {
            writer.WriteAttributeString("name", name);
        }

        /// <summary>
        /// Retrieves a wave by name, ignoring case, from the bank or its wave folders.
        /// </summary>
        public Wave GetWave(string name)
        {
            foreach (BankElement o in this)
            {
                if (o is WaveFolder)
                {
                    var inner = ((WaveFolder)o).GetWave(name);
                    if (inner != null)
                    {
                        return inner;
                    }
                }

                if (o is Wave && ((Wave)o).name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return (Wave)o;
            }

            return null;
        }

        /// <summary>
        /// The waves of the bank and of all its wave folders.
        /// </summary>
        public List<Wave> GetAllDescendantWaves()
        {
            var waves = new List<Wave>();
            AddWaves(this, waves);
            return waves;
        }

        private static void AddWaves(IEnumerable<BankElement> elements, List<Wave> waves)
        {
            foreach (BankElement o in elements)
            {
                if (o is Wave)
                    waves.Add((Wave)o);
                else if (o is WaveFolder)
                    AddWaves((WaveFolder)o, waves);
            }
        }
    }
}
