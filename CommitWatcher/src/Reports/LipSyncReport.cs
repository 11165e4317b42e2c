using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// The lipsync report the program makes at startup; the lipsync work itself is done by
    /// LipsyncRegenReport and LipsyncAudioRebuildReport, so this one does nothing.
    /// </summary>
    public class LipSyncReport
    {
        public LipSyncReport(Settings settings, IAssetManager assetManager)
        {
        }
    }
}
