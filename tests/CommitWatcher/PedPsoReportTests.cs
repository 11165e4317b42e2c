using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// PedPsoReport through the program: the ped pso files of a change whose pedXml_audioID lines
    /// changed, and those newly added, mailed as HTML to the watch's recipients.
    /// </summary>
    public class PedPsoReportTests
    {
        private const string Watch = "<Watch><To>peds@localhost</To><DepotPath>\\.pso\\.meta$</DepotPath><Report>PedPsoReport</Report></Watch>";

        private static string Ped(string audioId)
        {
            return "<Item>\n  <pedXml_audioID>" + audioId + "</pedXml_audioID>\n</Item>\n";
        }

        [Fact]
        public void ChangedAudioIdLineAndAddedFileAreMailed()
        {
            using (var host = new CommitWatcherHost())
            {
                host.UseSettings(Watch);
                host.Submit("Peds", "game/peds/guard.pso.meta", Ped("GUARD"));
                // The new audio ID is as long as the old one, so the file keeps its size.
                var change = host.Submit("Peds again", "game/peds/guard.pso.meta", Ped("GUART"), "game/peds/cop.pso.meta", Ped("COP"));
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                Assert.Contains("To: peds@localhost", mail);
                Assert.Contains("Subject: Ped Pso changes", mail);
                Assert.Contains("//depot/game/peds/guard.pso.meta: Value of a pedXml_audioID entry changed. &lt;pedXml_audioID&gt;GUART&lt;/pedXml_audioID&gt;", mail);
                Assert.Contains("//depot/game/peds/cop.pso.meta: File has been added to perforce.", mail);
            }
        }

        [Fact]
        public void EditThatTouchesNoAudioIdIsNotMailed()
        {
            using (var host = new CommitWatcherHost())
            {
                host.UseSettings(Watch);
                host.Submit("Peds", "game/peds/cop.pso.meta", Ped("COP"));
                var change = host.Submit("Peds again", "game/peds/cop.pso.meta", Ped("COP") + "<Other>longer</Other>\n");
                host.StartProgram();

                host.RunChange(change);
                Assert.Null(host.Mail.Next(1));
            }
        }
    }
}
