/*
 * Tests the bug-tracker connection against a tracker kept in a temp folder. TrackerFolder writes a
 * project file with one team, one group, three users and one mission, and hands out settings that
 * point the connection at that folder. Each test connects first, because every later call works
 * through that connection. The tests then read the stored bug back from the folder to check which
 * ids the template names were turned into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WaveImportLib;
using Xunit;

namespace Tests.WaveImportLib
{
    /// <summary>
    /// A bug tracker kept in a temp folder (the tracker stand-in's layout) with one project.
    /// </summary>
    public sealed class TrackerFolder : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" format (32 hex digits) gives each instance its own folder, so
        /// leftovers from another run are never read.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "Bugstar" + Guid.NewGuid().ToString("N"));

        public TrackerFolder()
        {
            // Folder "7" matches Project = 7 in Settings; GetBug reads bugs from below this same
            // folder.
            Directory.CreateDirectory(Path.Combine(Folder, "7"));
            File.WriteAllText(Path.Combine(Folder, "7", "Project.xml"), "<Project>" +
                "<Team id=\"1\" name=\"Audio\" /><Group id=\"2\" name=\"Audio Defaults\" /><User id=\"3\" username=\"bob\" />" +
                "<User id=\"4\" username=\"ann\" /><User id=\"5\" username=\"cid\" /><Mission id=\"9\" missionId=\"AUD01\" /></Project>");
        }

        public WaveImportSettings.BugstarSettings Settings
        {
            get { return new WaveImportSettings.BugstarSettings { RestService = new Uri(Folder).AbsoluteUri, UserName = "bob", Password = "pw", Host = "h", Project = 7 }; }
        }

        /// <summary>
        /// The stored bug's fields, by name.
        /// </summary>
        public Dictionary<string, string> GetBug(uint id)
        {
            // Fields with child elements, such as a list of ids, are joined with "|", so a CC list
            // of ids 1 and 5 reads as "1|5". Two fields with the same name would make ToDictionary
            // throw.
            return XElement.Load(Path.Combine(Folder, "7", "Bugs", id + ".xml")).Elements()
                .ToDictionary(e => e.Name.LocalName, e => e.HasElements ? string.Join("|", e.Elements().Select(i => i.Value)) : e.Value);
        }

        public void Dispose()
        {
            // The recursive delete also removes the Bugs folder and every bug written into it.
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit does not run tests of the same collection in parallel. Every test class here uses
    /// "WaveImportLib", so they take turns with the shared temp folders and app state.
    /// </summary>
    [Collection("WaveImportLib")]
    public class BugStarConnectionTests
    {
        /// <summary>
        /// BugTemplate.Deserialize takes a file path, so the template XML is written to a temp
        /// file. The finally block deletes that file even when deserializing throws.
        /// </summary>
        private static BugTemplate Template(string owner)
        {
            var path = Path.GetTempFileName();
            // QaOwner names group 2 and the CC list names team 1 and user 5. MissionId is given as
            // "aud01" while the project stores "AUD01". BugPriority "b" is expected back as
            // category "B".
            File.WriteAllText(path, "<BugTemplate><Owner>" + owner + "</Owner><QaOwner>Audio Defaults</QaOwner><CCUser>Audio</CCUser><CCUser>cid</CCUser>" +
                "<Tag>import</Tag><BugPriority>b</BugPriority><MissionId>aud01</MissionId><EstimatedTime>2</EstimatedTime><Workflow>RequiresBuild</Workflow></BugTemplate>");
            try
            {
                return BugTemplate.Deserialize(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CreatesCommentsReassignsResolvesAndWaivesBugs()
        {
            using (var tracker = new TrackerFolder())
            {
                var connection = new BugStarConnection();
                connection.ConnectToBugstar(tracker.Settings);

                // The owner "BOB" is upper case while the stored username is lower case, so this
                // call expects name lookup to ignore case.
                var bug = connection.CreateBug(Template("BOB"), "summary", "description");
                var other = connection.CreateBug(Template("ann"), "other", "");
                connection.AddCommentToBug(bug.Id, "a comment");
                Assert.True(connection.ChangeBugOwner(bug.Id, "ann"));
                Assert.True(connection.ResolveBug(bug.Id, 42));
                connection.WaiveBug(other.Id);

                var stored = tracker.GetBug(bug.Id);
                // Traced values: the owner change makes DeveloperId 4, and QaOwner "Audio
                // Defaults" gives TesterId 2. No reviewer gives 0, and "aud01" matches mission id
                // 9. The CC entries give team 1 and user 5. Changelist 42 comes from ResolveBug,
                // and the last state change wins, so the state is "Resolved".
                Assert.Equal(new[] { "4", "2", "0", "9", "1|5", "summary", "description", "import", "a comment", "42", "B", "RequiresBuild", "Resolved" },
                    new[] { "DeveloperId", "TesterId", "ReviewerId", "MissionId", "CCList", "Summary", "Description", "Tags", "Comments", "Changelists", "Category", "Workflow", "State" }.Select(n => stored[n]));
                // Waiving only changes the second bug; the first keeps its own state.
                Assert.Equal("Waived", tracker.GetBug(other.Id)["State"]);
            }
        }

        [Fact]
        public void UnknownNamesAndBugsFail()
        {
            using (var tracker = new TrackerFolder())
            {
                var connection = new BugStarConnection();
                connection.ConnectToBugstar(tracker.Settings);

                // An owner that matches no user, group or team makes CreateBug throw, with the
                // unknown name in the message.
                Assert.Contains("No user/group with name nobody", Assert.Throws<Exception>(() => connection.CreateBug(Template("nobody"), "s", "d")).Message);
                // Bug 99 was never created, so adding a comment to it fails.
                Assert.Contains("Failed to add comment", Assert.Throws<Exception>(() => connection.AddCommentToBug(99, "c")).Message);
                var settings = tracker.Settings;
                settings.RestService = new Uri(Path.Combine(tracker.Folder, "missing")).AbsoluteUri;
                // A RestService folder that does not exist makes connecting fail, and the whole
                // message is checked.
                Assert.Equal("Could not log into bugstar", Assert.Throws<Exception>(() => new BugStarConnection().ConnectToBugstar(settings)).Message);
            }
        }
    }
}
