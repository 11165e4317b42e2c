using CutsceneImportAutomation;
using Xunit;

namespace Tests.CutsceneImportAutomation
{
    public class WaveNameEditHelperTests
    {
        [Fact]
        public void AddKeyWordToName_PutsKeywordBeforeChannelAndWaveExtensions()
        {
            Assert.Equal("A_K.L.WAV", WaveNameEditHelper.AddKeyWordToName("A.L.WAV", "_K"));
        }
    }
}
