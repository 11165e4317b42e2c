using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace GalvoTra
{
    /// <summary>
    /// The root of a pack file: bank folders, banks and tags.
    /// </summary>
    public class Pack : TaggableGenericList<PackElement>
    {
        public string name { get; private set; }

        protected override void Deserialize(XElement node)
        {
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
        /// Every bank in the pack, bank folders included, in document order.
        /// </summary>
        public IEnumerable<Bank> GetAllBanks()
        {
            return GetAllBanks(this);
        }

        private static IEnumerable<Bank> GetAllBanks(IEnumerable<PackElement> elements)
        {
            foreach (PackElement element in elements)
            {
                if (element is Bank)
                {
                    yield return (Bank)element;
                }
                else if (element is BankFolder)
                {
                    foreach (Bank bank in GetAllBanks((BankFolder)element))
                    {
                        yield return bank;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a bank by name, ignoring case, or null.
        /// </summary>
        public Bank GetBank(string name)
        {
            return GetAllBanks().FirstOrDefault(b => b.name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Every wave of that name in any bank of the pack.
        /// </summary>
        public IEnumerable<Wave> GetWaves(string name)
        {
            return GetAllBanks().SelectMany(b => b.GetAllDescendantWaves()).Where(w => w.name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The first bank holding a wave of that name, or null.
        /// </summary>
        public Bank GetBankContainingWave(string waveName)
        {
            return GetAllBanks().FirstOrDefault(b => b.GetWave(waveName) != null);
        }
    }
}
