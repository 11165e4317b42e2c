/*
 * Checks the string edits that WaveNameEditHelper makes to wave file names. It adds or removes a
 * keyword or suffix ahead of the channel and .WAV extensions, puts a suffix before a processing
 * marker such as _EDITED or _MASTERED, and tags the channel extension with _ONLY.
 */
using CutsceneImportAutomation;
using Xunit;

namespace Tests.CutsceneImportAutomation
{
    public class WaveNameEditHelperTests
    {
        [Fact]
        public void AddKeyWordToName_PutsKeywordBeforeChannelAndWaveExtensions()
        {
            // "_K" goes right after the base name "A", so ".L.WAV" stays at the end.
            Assert.Equal("A_K.L.WAV", WaveNameEditHelper.AddKeyWordToName("A.L.WAV", "_K"));
        }

        [Theory]
        [InlineData("SC_K_01_K.L.WAV", "SC_K_01.L.WAV")]
        [InlineData("SC_K_01.WAV", "SC_K_01.WAV")]
        public void RemoveKeyWordFromName_RemovesOnlyATrailingKeyword(string name, string expected)
        {
            // The "_K" inside "SC_K_01" is kept, and only the copy just before the extensions is
            // dropped. A name without a trailing keyword comes back unchanged.
            Assert.Equal(expected, WaveNameEditHelper.RemoveKeyWordFromName(name, "_K"));
        }

        [Theory]
        [InlineData("VO.R.WAV", "VO_X.R.WAV")]
        [InlineData("VO_EDITED.WAV", "VO_X_EDITED.WAV")]
        [InlineData("VO_MASTERED.L.WAV", "VO_X_MASTERED.L.WAV")]
        [InlineData("VO_MASTERED_ONLY.WAV", "VO_X_MASTERED_ONLY.WAV")]
        public void AddWaveNameSuffixToName_GoesBeforeAProcessingMarker(string name, string expected)
        {
            // When the name holds a marker, the suffix goes ahead of it, so "VO_MASTERED_ONLY.WAV"
            // becomes "VO_X_MASTERED_ONLY.WAV". Otherwise the suffix goes before ".R.WAV" or
            // ".WAV".
            Assert.Equal(expected, WaveNameEditHelper.AddWaveNameSuffixToName(name, "_X"));
        }

        [Theory]
        [InlineData("VO_X_01_X.L.WAV", "VO_X_01.L.WAV")]
        [InlineData("VO_X_EDITED.WAV", "VO_EDITED.WAV")]
        [InlineData("VO_Y_MASTERED.WAV", "VO_MASTERED.WAV")]
        [InlineData("VO_X_MASTERED_ONLY.R.WAV", "VO_MASTERED_ONLY.R.WAV")]
        public void RemoveWaveNameSuffixesFromName_RemovesEachListedSuffix(string name, string expected)
        {
            // This static list is shared by everything in the process. In these cases the middle
            // "_X" of "VO_X_01" is kept, and only a suffix that is trailing or sits just before a
            // marker is removed.
            WaveNameEditHelper.WaveNameSuffixesToRemoveFromBankNames = new[] { "_X", "_Y" };
            Assert.Equal(expected, WaveNameEditHelper.RemoveWaveNameSuffixesFromName(name));
        }

        [Theory]
        [InlineData("A.L.WAV", "A.L_ONLY.WAV")]
        [InlineData("A.WAV", "A.WAV")]
        public void AddOnlyKeyWordToChannel_MarksTheChannelExtension(string name, string expected)
        {
            // A name with no channel extension comes back unchanged.
            Assert.Equal(expected, WaveNameEditHelper.AddOnlyKeyWordToChannel(name));
        }
    }
}
