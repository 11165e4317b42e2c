/*
 * Loads a built pack list XML file and turns every Wave element, at any depth, into a path of name
 * attributes joined with '/', running from the root element down to that wave.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CommitWatcher.Data
{
    public class BuiltWaveList
    {
        private readonly XDocument document;

        public BuiltWaveList(string path)
        {
            document = XDocument.Load(path);
        }

        public List<string> GetWaves()
        {
            IEnumerable<XElement> waveElements = document.Descendants("Wave");
            return waveElements.Select(GetAssetName).ToList();
        }

        private static string GetAssetName(XElement waveElement)
        {
            var names = new List<string>();

            XElement currentWaveElement = waveElement;
            do
            {
                // Every element from the wave up to the root needs a name attribute; otherwise
                // Attribute returns null and reading Value throws a NullReferenceException.
                names.Add(currentWaveElement.Attribute("name").Value);
                currentWaveElement = currentWaveElement.Parent;
            }
            while (currentWaveElement != null);

            var sb = new StringBuilder();
            // Names are gathered leaf first, so reversing them puts the root first; e.g. Pack
            // 'music' > Folder 'hits' > Wave 'a.wav' gives 'music/hits/a.wav'.
            names.Reverse();

            bool firstString = true;
            foreach (string s in names)
            {
                if (!firstString)
                {
                    sb.Append('/');
                }
                firstString = false;

                sb.Append(s);
            }

            return sb.ToString();
        }
    }
}
