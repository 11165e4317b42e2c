/*
 * Holds a named folder of bank elements, writing its name attribute ahead of the children that the
 * list base class loads and saves, and finds waves by name through nested folders.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace GalvoTra
{
    public class WaveFolder : TaggableGenericList<BankElement>, BankElement
    {
        public string name { get; private set; }

        protected override void Deserialize(XElement node)
        {
            // Load calls this before reading any child, so a folder element without a name
            // attribute throws before its contents are read.
            if (node.Attribute("name") == null)
            {
                throw new Exception(GetType().Name + " element must have a name");
            }

            name = node.Attribute("name").Value;
        }

        protected override void Serialize(XmlWriter writer)
        {
            writer.WriteAttributeString("name", name);
        }

        /// <summary>
        /// Retrieves a wave by name from a list of waves.
        /// </summary>
        /// <param name="name">Name of the wave.</param>
        public Wave GetWave(string name)
        {
            // The search is depth first in list order, so a wave inside an earlier nested folder
            // wins over a later one here; case is ignored, so "Kick" finds "kick".
            foreach (BankElement o in this)
            {
                // folder in folder
                if (o is WaveFolder)
                {
                    var inner = ((WaveFolder)o).GetWave(name);
                    if (inner != null)
                    {
                        return inner;
                    }
                }

                if (o is Wave && ((Wave)(o)).name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return (Wave)o;
            }

            // Reached when no wave matches at any depth, including for an empty folder.
            return null;
        }
    }
}
