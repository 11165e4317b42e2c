/*
 * Runs DeliveredDialogueReport end to end. The settings set a delivery folder and a p4 command
 * that is found through the host's PATH. A change mixing delivered waves, a deletion and an
 * unrelated script is then processed. The test checks the mail, the copied files and that the
 * deleted and unrelated files are left out.
 */
using System.IO;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// DeliveredDialogueReport through the program: the dialogue files a change delivers under the
    /// watched depot path are fetched into the delivery folder, keeping their path below the watched
    /// one, and the list is mailed.
    /// </summary>
    public class DeliveredDialogueReportTests
    {
        [Fact]
        public void DeliveredFilesAreFetchedIntoTheDeliveryFolderAndMailed()
        {
            using (var host = new CommitWatcherHost())
            {
                var delivery = Path.Combine(host.Root, "delivery");
                // The watched path is written as //DEPOT/ while the files are under //depot/; the
                // mail checks show that they still match.
                host.UseSettings(
                    "<DialogueDeliveryPath>" + delivery + "</DialogueDeliveryPath>",
                    "<GrabP4ApplicationPath>p4</GrabP4ApplicationPath>",
                    "<Watch><To>dialogue@localhost</To><DepotPath>//DEPOT/dialogue/delivered/</DepotPath><Report>DeliveredDialogueReport</Report></Watch>");
                host.Submit("Old", "dialogue/delivered/GUARD/OLD_01.WAV", "old");
                // The delete is only opened in alice-ws, so the next submit carries it into the
                // reported change.
                host.P4("-u alice -c alice-ws delete //depot/dialogue/delivered/GUARD/OLD_01.WAV");
                // Two waves lie under delivered/, one of them a level deeper in Take2, and one
                // script lies outside it.
                var change = host.Submit("Guard lines",
                    "dialogue/delivered/GUARD/HELLO_01.WAV", "RIFF hello",
                    "dialogue/delivered/GUARD/Take2/BYE_01.WAV", "RIFF bye",
                    "dialogue/scripts/guard.txt", "script");
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                Assert.Contains("To: dialogue@localhost", mail);
                // The 2 counts HELLO_01 and BYE_01; the deleted OLD_01 and the script are not
                // counted.
                Assert.Contains("Subject: [Audio] 2 dialogue file(s) delivered in change " + change, mail);
                Assert.Contains("<p><strong>Change " + change + " by alice@alice-ws on ", mail);
                Assert.Contains("<p><i>Guard lines</i></p>", mail);
                // Each row gives the depot path, the revision (1 for a first submit) and the local
                // file, which keeps the path below the watched folder.
                Assert.Contains("<tr>\n<td>//depot/dialogue/delivered/GUARD/HELLO_01.WAV</td>\n<td>1</td>\n<td>" + Path.Combine(delivery, "GUARD", "HELLO_01.WAV") + "</td>\n</tr>", mail);
                Assert.Equal("RIFF hello", File.ReadAllText(Path.Combine(delivery, "GUARD", "HELLO_01.WAV")));
                // The Take2 subfolder is created under GUARD in the delivery folder.
                Assert.Equal("RIFF bye", File.ReadAllText(Path.Combine(delivery, "GUARD", "Take2", "BYE_01.WAV")));
                Assert.False(File.Exists(Path.Combine(delivery, "GUARD", "OLD_01.WAV")));
                Assert.DoesNotContain("guard.txt", mail);
            }
        }
    }
}
