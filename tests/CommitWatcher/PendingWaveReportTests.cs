/*
 * Checks the pending wave report against changes that mix wave files under SFX/DOORS with the PC
 * pending-waves file. Host watches any depot path containing /PendingWaves/, and Waves writes that
 * file from name and operation pairs. The first two tests expect mails listing each kind of
 * mismatch, and the third a change whose entries all match. Entries are upper case while the wave
 * files are lower case, and the two are expected to match.
 */
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// PendingWaveReport through the program: a change holding a platform's pending-waves file is
    /// checked against the wave files of the change, and what disagrees is mailed.
    /// </summary>
    public class PendingWaveReportTests
    {
        private const string Pending = "audio/assets/PendingWaves/PC/SFX.xml";
        private const string Doors = "audio/assets/Waves/SFX/DOORS/";

        private static CommitWatcherHost Host()
        {
            var host = new CommitWatcherHost();
            host.UseSettings("<Watch><To>pending@localhost</To><DepotPath>/PendingWaves/</DepotPath><Report>PendingWaveReport</Report></Watch>");
            return host;
        }

        /// <summary>
        /// Arguments come as name and operation pairs, so an odd count would index past the end.
        /// </summary>
        private static string Waves(params string[] nameAndOperation)
        {
            var xml = "<PendingWaves>\n";
            for (int i = 0; i < nameAndOperation.Length; i += 2)
                xml += "  <Wave name=\"" + nameAndOperation[i] + "\" operation=\"" + nameAndOperation[i + 1] + "\" />\n";
            return xml + "</PendingWaves>\n";
        }

        [Fact]
        public void EditedWaveWithoutEntryAndEntryWithoutWaveAreMailed()
        {
            using (var host = Host())
            {
                // A first change puts door_open.wav and its add entry in the depot, so the next
                // change edits both.
                host.Submit("Waves", Doors + "door_open.wav", "RIFF", Pending, Waves("DOOR_OPEN.WAV", "add"));
                // The watched change edits door_open.wav, adds door_knock.wav, and adds entries
                // for KNOCK and CREAK while the OPEN entry stays as it was.
                var change = host.Submit("Knock",
                    Doors + "door_open.wav", "RIFF2",
                    Doors + "door_knock.wav", "RIFF",
                    Pending, Waves("DOOR_OPEN.WAV", "add", "DOOR_KNOCK.WAV", "add", "DOOR_CREAK.WAV", "add"));
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                Assert.Contains("To: pending@localhost", mail);
                Assert.Contains("Subject: PendingWave file commit error report for CL " + change, mail);
                // Expected: the edited OPEN wave is reported even though an add entry names it,
                // KNOCK matches its entry, and CREAK is listed as an entry with no wave in the
                // change.
                Assert.Contains("<body>\n<p>\nThe following wave files have been added/modified with no match in the pendingWave file:\n<br>\nPLATFORM: PC\n<br>\nDOOR_OPEN.WAV\n<br>\n" +
                    "<p>\nThe following wave files have been added to the pendingWave file with no matching wave or gesture file in the CL:\n<br>\nPLATFORM: PC\n<br>\nDOOR_CREAK.WAV\n<br>\n</body>", mail);
            }
        }

        [Fact]
        public void ShrunkFileDeletedWaveWithoutEntryAndRemovedEntryAreMailed()
        {
            using (var host = Host())
            {
                host.Submit("Waves", Doors + "door_slam.wav", "RIFF", Doors + "door_creak.wav", "RIFF",
                    Pending, Waves("DOOR_OPEN.WAV", "add", "DOOR_SLAM.WAV", "add", "DOOR_BANG.WAV", "add"));
                // The two deletes are opened here but not submitted. The mail below names the
                // creak deletion, so they go in with the pending file in the next change.
                host.P4("-u alice -c alice-ws delete //depot/" + Doors + "door_slam.wav //depot/" + Doors + "door_creak.wav");
                // The new pending file is shorter than the old one: SLAM turns into a remove entry
                // and BANG is dropped.
                var change = host.Submit("Slam gone", Pending, Waves("DOOR_OPEN.WAV", "add", "DOOR_SLAM.WAV", "remove"));
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                // Expected: the pending file shrank, SLAM's deletion matches its remove entry,
                // CREAK's deletion has no entry, and BANG's entry left with no wave in the change.
                Assert.Contains("<body>\n<p>\nThe following pendingwave files have gone down in size:\n<br>\n//depot/" + Pending + "\n<br>\n" +
                    "<p>\nThe following wave files have been deleted with no match in the pendingWave file:\n</br>\nPLATFORM: PC\n<br>\nDOOR_CREAK.WAV\n<br>\n" +
                    "<p>\nThe following wave files have been removed from the pendingWave file with no matching wave or gesture file in the CL:\nPLATFORM: PC\n</br>\nDOOR_BANG.WAV\n<br>\n</body>", mail);
            }
        }

        [Fact]
        public void NewPendingFileThatListsTheChangesWavesIsNotMailed()
        {
            using (var host = Host())
            {
                host.Submit("Waves", Doors + "door_open.wav", "RIFF");
                // The pending file is new, so it has no earlier size to shrink from. KNOCK's add
                // entry goes with the added wave, which also has a gesture file, and OPEN's modify
                // entry goes with the edit.
                var change = host.Submit("Knock", Doors + "door_knock.wav", "RIFF", Doors + "door_knock.gesture", "GESTURE", Doors + "door_open.wav", "RIFF2",
                    Pending, Waves("DOOR_KNOCK.WAV", "add", "DOOR_OPEN.WAV", "modify"));
                host.StartProgram();

                host.RunChange(change);
                Assert.Null(host.Mail.Next(1));
            }
        }
    }
}
