/*
 * Tests GestureAudioRebuildReport on the depot built by LipsyncAudioRebuildReportTests.Host. A
 * pending-waves file already marks GUARD. A gesture change for a bank either updates that file
 * with a second revision or, when the bank is not in the built pack, leaves it and the pending
 * changelists untouched.
 */
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// GestureAudioRebuildReport through the program: a bank whose wave gestures were submitted
    /// after its built audio is marked for rebuild in the pack's pending-waves file (through
    /// BankRebuilder), which is checked out, merged into and submitted.
    /// </summary>
    public class GestureAudioRebuildReportTests
    {
        private const string Pending = LipsyncAudioRebuildReportTests.Pending;
        /// <summary>
        /// An existing pending-waves file where GUARD is already tagged for rebuild, so the tests
        /// can show that entries already present are kept.
        /// </summary>
        private const string GuardPending = "<PendingWaves><Pack name=\"SFX\"><BankFolder name=\"SPEECH\"><Bank name=\"GUARD\"><Tag name=\"rebuild\" operation=\"add\" /></Bank></BankFolder></Pack></PendingWaves>";

        [Fact]
        public void BankWithGesturesNewerThanItsAudioIsAddedToThePacksPendingWaves()
        {
            using (var host = LipsyncAudioRebuildReportTests.Host("GestureAudioRebuildReport", GuardPending))
            {
                // The gesture lies under Waves/SFX/SPEECH/DA, which names pack SFX, folder SPEECH
                // and bank DA.
                var change = host.Submit("Gestures", "audio/assets/Waves/SFX/SPEECH/DA/LINE_01.gesture", "gesture");
                host.StartProgram();

                host.RunChange(change);
                // DA is appended after GUARD in the same BankFolder, and the rest of the file is
                // unchanged.
                Assert.Equal(GuardPending.Replace("</Bank></BankFolder>", "</Bank><Bank name=\"DA\"><Tag name=\"rebuild\" operation=\"add\" /></Bank></BankFolder>"),
                    LipsyncAudioRebuildReportTests.PendingWaves(host));
                // Revision #2 as an edit in change+1 shows that the watcher's submit was the very
                // next change after the gesture.
                Assert.StartsWith(Pending + "#2 - edit change " + (int.Parse(change) + 1), host.P4("files " + Pending));
            }
        }

        [Fact]
        public void BankMissingFromTheBuiltPackLeavesThePendingWavesAsTheyWere()
        {
            using (var host = LipsyncAudioRebuildReportTests.Host("GestureAudioRebuildReport", GuardPending))
            {
                // NEW is listed in the build info but not in packs/SFX_pack_file.xml.
                var change = host.Submit("Gestures", "audio/assets/Waves/SFX/SPEECH/NEW/LINE_09.gesture", "gesture");
                host.StartProgram();

                host.RunChange(change);
                Assert.Contains("Failed to mark banks for rebuild: SFX", host.Output);
                Assert.Equal(GuardPending, LipsyncAudioRebuildReportTests.PendingWaves(host));
                Assert.StartsWith(Pending + "#1 - add", host.P4("files " + Pending));
                // An empty result shows that no pending changelist is left behind after the
                // failure.
                Assert.Equal(string.Empty, host.P4("changes -s pending"));
            }
        }
    }
}
