/*
 * Checks the commit watcher program end to end against a test host. Each test submits depot files,
 * starts the program and runs it on a change. It then reads the depot back through p4 commands and
 * reads the mails the program sent. Host sets where game objects are searched, where the CSV list
 * goes, and a watch that runs CollisionSettingsReport and mails collisions@localhost. The cases
 * are the CSV content, resubmitting the list only when it changes, and failure mails for a list
 * already opened and for an unnamed object.
 */
using System.IO;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// CollisionSettingsReport through the program: the names of the ModelAudioCollisionSettings
    /// objects under the game objects paths written as the CSV list and submitted; a failure mailed.
    /// </summary>
    public class CollisionSettingsReportTests
    {
        /// <summary>
        /// The depot path of the CSV list, used both in the settings and when the tests read the
        /// list back with print and files.
        /// </summary>
        private const string List = "//depot/audio/data/ModelAudioCollisionList.csv";

        private static CommitWatcherHost Host()
        {
            var host = new CommitWatcherHost();
            host.UseSettings(
                "<GameObjectsPaths><Path>//depot/audio/assets/Objects/Game/</Path></GameObjectsPaths>",
                "<ModelAudioCollisionList>" + List + "</ModelAudioCollisionList>",
                "<Watch><To>collisions@localhost</To><DepotPath>/Objects/Game/</DepotPath><Report>CollisionSettingsReport</Report></Watch>");
            return host;
        }

        [Fact]
        public void CollisionListIsWrittenAsCsvAndSubmitted()
        {
            using (var host = Host())
            {
                // Submit takes path and content pairs; the second file sits in a subfolder and
                // nests its element inside a Group, and both are expected in the list.
                var change = host.Submit("Collisions",
                    "audio/assets/Objects/Game/props.xml", "<Objects><ModelAudioCollisionSettings name=\"MOD_Crate\"/><ModelAudioCollisionSettings name=\"Barrel\"/></Objects>",
                    "audio/assets/Objects/Game/More/tools.xml", "<Objects><Group><ModelAudioCollisionSettings name=\"mod_Anvil\"/></Group></Objects>");
                host.StartProgram();

                host.RunChange(change);

                // Each game name is the RAVE name with a leading mod_ removed in any case, so
                // MOD_Crate gives Crate; the rows follow case-insensitive RAVE name order (Barrel,
                // mod_Anvil, MOD_Crate) rather than file order.
                Assert.Equal("Game Name,RAVE Name\r\nBarrel,Barrel\r\nAnvil,mod_Anvil\r\nCrate,MOD_Crate\r\n", host.P4("print -q " + List));
                // The list is added in the change right after the submitted one, so change 1 gives
                // add change 2.
                Assert.Contains("add change " + (int.Parse(change) + 1), host.P4("files " + List));
                Assert.Contains("by commitwatcher@commitwatcher 'ModelAudioCollisionSettings", host.P4("changes -m 1"));
            }
        }

        [Fact]
        public void ListIsSubmittedAgainOnlyWhenItsContentChanges()
        {
            using (var host = Host())
            {
                // Seeds the list with a header only, ending in LF, so the first run must edit it
                // to revision #2.
                host.Submit("Collisions", "audio/data/ModelAudioCollisionList.csv", "Game Name,RAVE Name\n",
                    "audio/assets/Objects/Game/props.xml", "<Objects/>");
                var change = host.Submit("More", "audio/assets/Objects/Game/props.xml", "<Objects><ModelAudioCollisionSettings name=\"Barrel\"/></Objects>");
                host.StartProgram();

                host.RunChange(change);
                // The second run yields the same content, so it must neither submit a #3 nor leave
                // a pending change.
                host.RunChange(change);

                Assert.Equal("Game Name,RAVE Name\r\nBarrel,Barrel\r\n", host.P4("print -q " + List));
                Assert.StartsWith(List + "#2 - edit", host.P4("files " + List));
                Assert.Equal(string.Empty, host.P4("changes -s pending"));
            }
        }

        [Fact]
        public void ListOpenedInAnotherChangeListIsMailedAsFailure()
        {
            using (var host = Host())
            {
                host.Submit("Collisions", "audio/data/ModelAudioCollisionList.csv", "Game Name,RAVE Name\n");
                var change = host.Submit("More", "audio/assets/Objects/Game/props.xml", "<Objects><ModelAudioCollisionSettings name=\"Barrel\"/></Objects>");
                // An edit of the list left open in the watcher's own workspace.
                host.P4("-u commitwatcher -c commitwatcher sync");
                // Opening the list in commitwatcher's own client makes the report's checkout fail.
                host.P4("-u commitwatcher -c commitwatcher edit " + List);
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                // host.Output becomes the assertion message if no mail arrives.
                Assert.True(mail != null, host.Output);
                Assert.Contains("Subject: Audio Collision Settings Failure", mail);
                Assert.Contains("Failed to checkout CSV output file", mail);
            }
        }

        [Fact]
        public void ObjectWithoutNameIsMailedAsFailure()
        {
            using (var host = Host())
            {
                var change = host.Submit("Collisions", "audio/assets/Objects/Game/props.xml", "<Objects><ModelAudioCollisionSettings/></Objects>");
                host.StartProgram();

                host.RunChange(change);
                host.RunChange(change);

                // Each run's failure mail holds that run's error alone.
                var error = "Failed to load data from " + Path.Combine(host.Root, "ws", "audio/assets/Objects/Game/") + "\nSystem.Exception: Failed to find name attribute in element: ModelAudioCollisionSettings";
                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                Assert.Contains("To: collisions@localhost", mail);
                Assert.Contains("Subject: Audio Collision Settings Failure", mail);
                Assert.Contains(error, mail);
                mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                // Equal first and last positions show that the second mail holds the error once
                // and does not carry the first run's error.
                Assert.Equal(mail.IndexOf(error), mail.LastIndexOf(error));
                // A failed load leaves no list in the depot.
                Assert.Equal(string.Empty, host.P4("files " + List));
            }
        }
    }
}
