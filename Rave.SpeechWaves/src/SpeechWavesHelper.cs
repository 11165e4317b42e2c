/*
 * Collects speech waves from a pack tree into a dictionary keyed by upper-cased voice name
 * followed by wave name. PopulateSpeechFromPack walks pack elements and recurses into bank
 * folders. For each bank it takes the voice from the bank's first voice tag, and for each wave
 * folder from that folder's own first voice tag. AddSpeechFromBank then records the wave children
 * under that voice and keeps any entry already present.
 */
using GalvoTra;
using System.Collections.Generic;

namespace Rave.SpeechWaves
{
    public static class SpeechWavesHelper
    {
        /// <summary>
        /// Recursion passes the same dictionary and pack name down, so waves from nested bank
        /// folders end up in one shared map.
        /// </summary>
        public static void PopulateSpeechFromPack(TaggableGenericList<PackElement> packElementContainer, IDictionary<string, SpeechWave> existingWaves, string packName)
        {
            foreach (PackElement packElement in packElementContainer)
            {
                Bank bank = packElement as Bank;
                if (bank != null)
                {
                    string voiceName = string.Empty;
                    foreach (BankElement bankElement in bank)
                    {
                        Tag tag = bankElement as Tag;
                        // The first voice tag wins; wave folders after it are still visited.
                        if (voiceName == string.Empty && tag != null && tag.name.Equals("voice", System.StringComparison.CurrentCultureIgnoreCase))
                        {
                            voiceName = tag.value;
                            continue;
                        }

                        WaveFolder waveFolder = bankElement as WaveFolder;
                        if (waveFolder != null)
                        {
                            // A folder does not inherit the bank's voice, so a folder without its
                            // own voice tag adds none of its waves.
                            string folderVoiceName = string.Empty;
                            foreach (BankElement folderBankElement in waveFolder)
                            {
                                Tag folderTag = folderBankElement as Tag;
                                if (folderTag != null && folderTag.name.Equals("voice", System.StringComparison.CurrentCultureIgnoreCase))
                                {
                                    folderVoiceName = folderTag.value;
                                    break;
                                }
                            }

                            AddSpeechFromBank(folderVoiceName, packName, bank.name, waveFolder, existingWaves);
                        }
                    }

                    // Bank-level waves are added after the folder waves, so when both share a
                    // voice and wave name, the folder's entry is kept.
                    AddSpeechFromBank(voiceName, packName, bank.name, bank, existingWaves);
                }

                BankFolder bankFolder = packElement as BankFolder;
                if (bankFolder != null)
                {
                    PopulateSpeechFromPack(bankFolder, existingWaves, packName);
                }
            }
        }

        private static void AddSpeechFromBank(string voiceName, string packName, string bankName, GenericList<BankElement> bank, IDictionary<string, SpeechWave> existingWaves)
        {
            // A bank or folder with no voice tag adds nothing.
            if (string.IsNullOrEmpty(voiceName)) return;
            foreach (BankElement bankElement in bank)
            {
                Wave w = bankElement as Wave;
                // Only direct Wave children count, and the first writer of a key wins. For
                // example, voice "Ann" and wave "hi" give the key "ANNHI".
                if (w != null && !existingWaves.ContainsKey(
                    voiceName.ToUpper() + w.name.ToUpper()))
                {
                    existingWaves[voiceName.ToUpper() + w.name.ToUpper()] = new SpeechWave { VoiceName = voiceName, WaveName = w.name, Bank = bankName, Pack = packName };
                }
            }
        }
    }
}
