/*
 * Builds Settings straight from XML and checks how it reads watches, report switches, the project
 * settings path and the sender. Load wraps the given elements in a Settings root, so each test
 * states only the parts it needs.
 */
using System;
using System.IO;
using System.Xml;
using CommitWatcher;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// The rules by which Settings.xml turns into watches and report switches.
    /// </summary>
    public class SettingsTests
    {
        private static Settings Load(string body)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Settings>" + body + "</Settings>");
            return new Settings(doc);
        }

        [Fact]
        public void WatchRegistersItsPatternAndRecipientsForEachReportItNames()
        {
            // The first watch names three reports, and the unknown one is skipped without an
            // error.
            var settings = Load(
                "<Watch><To>a@example.com</To><To>b@example.com</To><DepotPath>^//depot/audio/</DepotPath>" +
                "<Report>CommitReport</Report><Report>MetadataObjectSizesReport</Report><Report>NoSuchReport</Report></Watch>" +
                "<Watch><To>c@example.com</To><DepotPath>//depot/dialogue/</DepotPath><Report>DeliveredDialogueReport</Report></Watch>");

            // Watches are keyed by the DepotPath text as written and keep their recipients in
            // order.
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, settings.CommitReportWatches["^//depot/audio/"].ConvertAll(m => m.Address));
            // All reports named by one watch get the very same recipient list object.
            Assert.Same(settings.CommitReportWatches["^//depot/audio/"], settings.MetadataObjectSizesReportWatches["^//depot/audio/"]);
            Assert.Equal("c@example.com", settings.DeliveredDialogueReportWatches["//depot/dialogue/"][0].Address);
            // A report that no watch names has an empty table.
            Assert.Empty(settings.WaveslotReportWatches);
            Assert.Empty(settings.PedPsoReportWatches);
        }

        [Theory]
        [InlineData("<DepotPath>//depot/</DepotPath><Report>CommitReport</Report>")]
        [InlineData("<To>a@example.com</To><Report>CommitReport</Report>")]
        [InlineData("<To>a@example.com</To><DepotPath>//depot/</DepotPath>")]
        public void WatchWithoutRecipientDepotPathOrReportIsRefused(string watch)
        {
            // A watch lacking any one of To, DepotPath or Report fails with this exact message.
            var e = Assert.Throws<Exception>(() => Load("<Watch>" + watch + "</Watch>"));
            Assert.Equal("Invalid watch object", e.Message);
        }

        [Fact]
        public void SameDepotPathWatchedTwiceForOneReportIsRefused()
        {
            const string watch = "<Watch><To>a@example.com</To><DepotPath>//depot/</DepotPath><Report>CommitReport</Report></Watch>";
            // A second watch with the same pattern for the same report collides on the key.
            Assert.Throws<ArgumentException>(() => Load(watch + watch));
        }

        [Fact]
        public void TopLevelReportSwitchesOnTheRebuildReportItNames()
        {
            // Each switch is turned on only by its own report name.
            var settings = Load("<Report>GestureAudioRebuildReport</Report>");
            Assert.True(settings.RunGestureAudioRebuildReport);
            Assert.False(settings.RunLipsyncAudioRebuildReport);

            settings = Load("<Report>LipsyncAudioRebuildReport</Report>");
            Assert.True(settings.RunLipsyncAudioRebuildReport);
            Assert.False(settings.RunGestureAudioRebuildReport);
        }

        [Fact]
        public void MissingProjectSettingsFileOrBadSenderStopsTheLoad()
        {
            // A folder named by a fresh GUID makes sure the file does not exist.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "project.xml");
            var e = Assert.Throws<Exception>(() => Load("<ProjectSettingsPath>" + missing + "</ProjectSettingsPath>"));
            Assert.Contains(missing, e.Message);
            // The sender text has to parse as a mail address.
            Assert.Throws<FormatException>(() => Load("<Sender>not an address</Sender>"));
        }
    }
}
