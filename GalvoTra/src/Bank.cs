using System.Collections.Generic;

namespace GalvoTra
{
    /// <summary>
    /// A bank of waves, wave folders and tags inside a pack or bank folder; it is read, written and
    /// searched (GetWave) as a wave folder is.
    /// </summary>
    public class Bank : WaveFolder, PackElement
    {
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
