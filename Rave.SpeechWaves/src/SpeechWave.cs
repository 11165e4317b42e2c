/*
 * Holds one spoken wave's voice, wave, bank and pack names.
 */
using GalvoTra;

namespace Rave.SpeechWaves
{
    public class SpeechWave
    {
        public string Bank;
        public string Pack;
        public string VoiceName;
        public string WaveName;
    }
}
