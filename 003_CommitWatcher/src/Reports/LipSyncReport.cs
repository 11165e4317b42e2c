using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// The lipsync report the program makes at startup; the lipsync work itself is done by
    /// LipsyncRegenReport and LipsyncAudioRebuildReport, so this one holds only what it was made
    /// with.
    /// </summary>
    public class LipSyncReport
    {
        private readonly Settings settings;
        private readonly IAssetManager assetManager;

        public LipSyncReport(Settings settings, IAssetManager assetManager)
        {
            this.settings = settings;
            this.assetManager = assetManager;
        }
    }
}
