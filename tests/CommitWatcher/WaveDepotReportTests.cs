/*
 * Runs the wave depot report on one built PC pack file and checks the mail each recipient gets.
 * The depot holds four waves under SFX/DOORS, one of them deleted, and the pack names three; the
 * expected body lists each mismatch.
 */
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// WaveDepotReport through the program: a built pack file submitted under a watched path is
    /// checked against the pack's waves in the depot, and the waves missing, deleted or extra are
    /// mailed to each recipient.
    /// </summary>
    public class WaveDepotReportTests
    {
        [Fact]
        public void WavesOfTheBuiltPackMissingDeletedOrExtraInTheDepotAreMailed()
        {
            using (var host = new CommitWatcherHost())
            {
                // The watch pattern is in upper case yet matches the change under
                // //depot/audio/build/, so the match ignores case.
                host.UseSettings(
                    "<Platforms><Platform>PC</Platform><Platform>PS4</Platform></Platforms>",
                    "<WaveRootPath>//depot/audio/assets/Waves/</WaveRootPath>",
                    "<Watch><To>waves@localhost</To><To>leads@localhost</To><DepotPath>//DEPOT/audio/build/</DepotPath><Report>WaveDepotReport</Report></Watch>");
                const string doors = "audio/assets/Waves/SFX/DOORS/";
                host.Submit("Waves", doors + "door_open.wav", "RIFF", doors + "door_slam.wav", "RIFF", doors + "extra.wav", "RIFF", doors + "door_open_ps4.wav", "RIFF");
                // This delete is submitted, so door_slam.wav has depot history but is not at head.
                host.P4("-u alice -c alice-ws delete //depot/" + doors + "door_slam.wav");
                host.P4("-u alice -c alice-ws submit -d Gone");
                // The waves' depot paths are the pack name and bank folder, SFX/DOORS, under the
                // wave root.
                var change = host.Submit("Build", "audio/build/PC/BriraLia/SFX_pack_file.xml",
                    "<Pack name=\"SFX\"><BankFolder name=\"DOORS\"><Wave name=\"door_open.wav\"/><Wave name=\"door_close.wav\"/><Wave name=\"door_slam.wav\"/></BankFolder></Pack>");
                host.StartProgram();

                host.RunChange(change);

                // close is in the pack but not in the depot, slam was deleted, and extra is in the
                // depot but not in the pack. door_open_ps4.wav is not counted, so the count is 1.
                var body = "\n\nPC: Wave file not in perforce: SFX/DOORS/door_close.wav\n" +
                    "PC: Wave file deleted from perforce: SFX/DOORS/door_slam.wav\n" +
                    "1 asset(s) in perforce not in PC briralia:\n" +
                    "SFX/DOORS/extra.wav\n";
                // Each recipient gets a separate mail with the same body, taken in the order the
                // To elements list them.
                foreach (var recipient in new[] { "waves@localhost", "leads@localhost" })
                {
                    var mail = host.Mail.Next(60);
                    Assert.NotNull(mail);
                    Assert.Contains("To: " + recipient + "\n", mail);
                    Assert.Contains("Subject: [Audio] Wave Depot Report - SFX (PC)", mail);
                    Assert.EndsWith(body, mail);
                }
            }
        }
    }
}
