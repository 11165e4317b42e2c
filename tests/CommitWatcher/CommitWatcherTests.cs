/*
 * Runs the CommitWatcher program end to end through CommitWatcherHost. Each test builds its own
 * depot, submits changes as alice, and only then starts the program. Changes are handed over one
 * at a time with RunChange, and the resulting mails are read from the host's SMTP sink in the
 * order they arrive. A final short wait for a further mail shows that nothing more was sent.
 */
using System.IO;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// The program's own path: started in the console mode from a folder holding the shipped
    /// settings, it takes a change file dropped into its watched folder, describes the change with
    /// the Perforce stand-in, mails the commit report to the watch's recipients and deletes the file.
    /// </summary>
    public class CommitWatcherTests
    {
        /// <summary>
        /// Uses the shipped Settings.xml and ProjectSettings.xml unchanged, so the watches and
        /// reports come from the shipped files.
        /// </summary>
        [Fact]
        public void RuntimeAndObjectChangeInTheWatchedDepotPathIsMailedAndOthersAreNot()
        {
            using (var host = new CommitWatcherHost())
            {
                // This change under docs/ must produce no mail; the final Assert.Null is what
                // proves it.
                var outside = host.Submit("Docs", "docs/readme.txt", "read me");
                // One change holds a new runtime file and a new object XML, and it is expected to
                // produce two mails: a runtime report and an objectstore creation report.
                var runtime = host.Submit("New speech config", "audio/runtime/speech.dat", "data",
                    "audio/assets/Objects/Sounds/Doors.xml", "<Objects><SimpleSound name=\"DOOR\"><Volume>-3</Volume></SimpleSound></Objects>");
                host.StartProgram();

                // RunChange returns only once the change file is deleted, so the docs change is
                // finished first; any mail from it would arrive first and fail the subject checks.
                host.RunChange(outside);
                host.RunChange(runtime);

                // When no mail comes, Next returns null, and the assert message then carries
                // everything the program printed.
                var mail = host.Mail.Next(60);
                Assert.True(mail != null, host.Output);
                Assert.Contains("Subject: [Audio] Runtime data changes commited by alice", mail);
                Assert.Contains("To: audio@localhost", mail);
                // alice@alice-ws is the user and the client that Submit passes with -u and -c.
                Assert.Contains("Change " + runtime + " by alice@alice-ws", mail);
                Assert.Contains("<td>speech.dat</td>", mail);
                Assert.Contains("<td>Added</td>", mail);
                // The shipped project settings name the metadata type the object report reads.
                mail = host.Mail.Next(60);
                Assert.True(mail != null, host.Output);
                Assert.Contains("Subject: [Audio] Objectstore creation committed by alice", mail);
                // A third mail would mean the docs change or a duplicate was reported.
                Assert.Null(host.Mail.Next(1));
            }
        }

        /// <summary>
        /// The type definitions are submitted in an earlier change, so the reported change only
        /// touches the objects file.
        /// </summary>
        [Fact]
        public void ObjectChangeIsMailedFieldByFieldInTheUnitsOfItsTypeDefinitions()
        {
            using (var host = new CommitWatcherHost())
            {
                // Volume is declared on Sound in decibels; SimpleSound inherits it and adds Delay
                // in milliseconds. GUN starts at -300 and 20, and OLD is present only in this
                // first revision.
                host.Submit("Sounds",
                    "audio/assets/Objects/Definitions/Sounds.xml",
                    "<TypeDefinitions version=\"1\"><TypeDefinition name=\"Sound\"><Field name=\"Volume\" units=\"decibels\"/></TypeDefinition>" +
                    "<TypeDefinition name=\"SimpleSound\" inheritsFrom=\"Sound\"><Field name=\"Delay\" units=\"milliseconds\"/></TypeDefinition></TypeDefinitions>",
                    "audio/assets/Objects/Sounds.xml",
                    "<Objects>\n<SimpleSound name=\"GUN\"><Volume>-300</Volume><Delay>20</Delay></SimpleSound>\n<SimpleSound name=\"OLD\"/>\n</Objects>\n");
                // In this revision GUN goes to -150 and 2500, OLD is removed and CAR is added,
                // giving one changed, one added and one deleted object.
                var change = host.Submit("Louder gun", "audio/assets/Objects/Sounds.xml",
                    "<Objects>\n<SimpleSound name=\"GUN\"><Volume>-150</Volume><Delay>2500</Delay></SimpleSound>\n<SimpleSound name=\"CAR\"/>\n</Objects>\n");
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.True(mail != null, host.Output);
                Assert.Contains("Subject: [Audio] Objectstore change committed by alice", mail);
                Assert.Contains("Changed SimpleSound object <strong>GUN</strong>", mail);
                // Volume reaches SimpleSound through inheritsFrom, and its values read as
                // hundredths of a decibel: -300 shows as -3dB, -150 as -1.5dB, and the difference
                // -150 - (-300) = 150 as +1.5dB.
                Assert.Contains("<td>Volume</td>\n<td>Modified</td>\n<td>-3dB</td>\n<td>-1.5dB</td>\n<td>+1.5dB</td>", mail);
                // Milliseconds are scaled for display: 20 stays 20ms, while 2500 becomes 2.5s.
                Assert.Contains("<td>Delay</td>\n<td>Modified</td>\n<td>20ms</td>\n<td>2.5s</td>", mail);
                Assert.Contains("Added SimpleSound object <strong>CAR</strong>", mail);
                Assert.Contains("Deleted SimpleSound object <strong>OLD</strong>", mail);
                Assert.Null(host.Mail.Next(1));
            }
        }

        /// <summary>
        /// The settings are replaced so that a single watch covers all of //depot/audio/ with
        /// CommitReport.
        /// </summary>
        [Fact]
        public void BankDirectlyInTheSfxFolderIsMailedAsAWaveBuild()
        {
            using (var host = new CommitWatcherHost())
            {
                // {platform} in RuntimeSfxPath stands for the platform, and the group pattern .*
                // puts every bank into the ALL group.
                host.UseSettings(
                    "<BankSizePath>" + Path.Combine(host.Root, "banks_{platform}.csv") + "</BankSizePath>",
                    "<RuntimeSfxPath>//depot/audio/build/{platform}/SFX/</RuntimeSfxPath>",
                    "<WaveBankGroups><Group name=\"ALL\"><Pattern>.*</Pattern></Group></WaveBankGroups>",
                    "<Watch><To>audio@localhost</To><DepotPath>^//depot/audio/</DepotPath><Report>CommitReport</Report></Watch>");
                // LOOSE.awc sits directly in build/PC/SFX/, the folder that RuntimeSfxPath names
                // for PC.
                var change = host.Submit("Loose bank", "audio/build/PC/SFX/LOOSE.awc", "bank");
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.True(mail != null, host.Output);
                Assert.Contains("Subject: [Audio] Wave build commited by alice", mail);
            }
        }
    }
}
