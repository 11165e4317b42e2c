/*
 * Tests that SpeechWavesHelper indexes the waves of a loaded pack by voice and wave name into an
 * existing dictionary, adding only keys it lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalvoTra;
using Rave.SpeechWaves;
using Xunit;

namespace Tests.RaveSpeechWaves
{
    public class SpeechWavesHelperTests
    {
        /// <summary>
        /// The attributes every Wave element needs for the pack to load; only the name differs
        /// between waves.
        /// </summary>
        private const string Wave = " nameHash=\"1\" sourceSize=\"1\" sourceSampleRate=\"1\" builtSampleRate=\"1\" builtName=\"X\" />";

        [Fact]
        public void IndexesSpeechWavesByVoiceAndWaveName()
        {
            var path = Path.GetTempFileName();
            // A voice tag applies to the waves after it in the same bank or folder, and the tag
            // name is matched without regard to case. A tag with no wave after it adds nothing,
            // and neither does a bank with no voice tag.
            File.WriteAllText(path,
                "<Pack name=\"SS_AB\"><BankFolder name=\"SCRIPTED_SPEECH\">" +
                "<Bank name=\"AB_CONV\"><WaveFolder name=\"EXTRA\"><Tag name=\"voice\" value=\"Ann\" /><Wave name=\"a_02.wav\"" + Wave + "</WaveFolder>" +
                "<Tag name=\"Voice\" value=\"Bob\" /><Wave name=\"a_01.wav\"" + Wave + "<Tag name=\"voice\" value=\"Dan\" />" +
                "<WaveFolder name=\"LATE\"><Tag name=\"voice\" value=\"Cy\" /><Wave name=\"a_04.wav\"" + Wave + "</WaveFolder></Bank>" +
                "<Bank name=\"NO_VOICE\"><Wave name=\"a_03.wav\"" + Wave + "</Bank></BankFolder></Pack>");
            var pack = Loader.GetPack(path);
            File.Delete(path);
            // The key is the voice upper-cased followed by the wave name upper-cased, for example
            // voice Ann with a_02.wav gives ANNA_02.WAV. This entry already holds the key the
            // bank-level tag would produce.
            var existing = new Dictionary<string, SpeechWave> { { "BOBA_01.WAV", new SpeechWave { Pack = "OLDER" } } };

            SpeechWavesHelper.PopulateSpeechFromPack(pack, existing, "SS_AB");

            // The existing key stays first and the new keys follow in the order they were added.
            Assert.Equal(new[] { "BOBA_01.WAV", "ANNA_02.WAV", "CYA_04.WAV" }, existing.Keys);
            // An existing entry is kept as it was, not overwritten by the pack.
            Assert.Equal("OLDER", existing["BOBA_01.WAV"].Pack);
            var ann = existing["ANNA_02.WAV"];
            Assert.Equal(new[] { "Ann", "a_02.wav", "AB_CONV", "SS_AB" }, new[] { ann.VoiceName, ann.WaveName, ann.Bank, ann.Pack });
        }
    }
}
