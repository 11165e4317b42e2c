/*
 * Provides a shared fixture for the lipsync and gesture rebuild reports. It writes a one-platform
 * ProjectSettings.xml, turns on the named report, and submits a built SFX pack, its AWCs and a
 * pending-waves file. It then syncs the watcher's workspace and waits so that later submits get a
 * later time. PendingWaves reads the submitted pending file back as compact XML for exact
 * comparison.
 */
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// LipsyncAudioRebuildReport through the program: a bank whose lipsync animations were
    /// submitted after its built audio (.AWC) is marked for rebuild in the pack's pending-waves
    /// file (through BankRebuilder), which is submitted.
    /// </summary>
    public class LipsyncAudioRebuildReportTests
    {
        /// <summary>
        /// This depot path is shared with GestureAudioRebuildReportTests through the Pending
        /// constant.
        /// </summary>
        internal const string Pending = "//depot/audio/assets/PendingWaves/PC/SFX.xml";

        /// <summary>
        /// A depot with the SFX pack (banks SPEECH\DA and SPEECH\GUARD built; SPEECH\NEW only in the
        /// build info), synced to the watcher's workspace, and the report switched on.
        /// </summary>
        internal static CommitWatcherHost Host(string report, string pendingSfx = null)
        {
            var host = new CommitWatcherHost();
            // Overwrites the shipped project settings with a PC-only project whose paths all point
            // into this test depot.
            File.WriteAllText(Path.Combine(host.Root, "ProjectSettings.xml"),
                "<ProjectSettings name=\"Audio\">" +
                "<PlatformSettings><Platform name=\"PC\"><Tag>PC</Tag><BuildOutput>audio/build/PC</BuildOutput>" +
                "<BuildInfo>//depot/audio/build/PC/BuildInfo/</BuildInfo><IsActive>yes</IsActive></Platform></PlatformSettings>" +
                "<AssetPaths><SoundXml>//depot/audio/assets/Objects/</SoundXml><WaveInput>//depot/audio/assets/Waves/</WaveInput></AssetPaths>" +
                "<LipsyncSettings><LipsyncAnimsBaseDir>//depot/anim/lipsync/</LipsyncAnimsBaseDir></LipsyncSettings>" +
                "<MetadataSettings><BackupWorkingPath>//depot/</BackupWorkingPath></MetadataSettings></ProjectSettings>");
            // No Watch element is given, so the shipped watches are removed and only a Report
            // element is added at the settings root.
            host.UseSettings(
                "<BuiltWavePath>//depot/audio/build/{platform}/packs/</BuiltWavePath>",
                "<PendingWavePath>//depot/audio/assets/PendingWaves/{platform}/</PendingWavePath>",
                "<Report>" + report + "</Report>");
            const string banks = "<Bank name=\"DA\"><Wave name=\"LINE_01.WAV\"/></Bank><Bank name=\"GUARD\"><Wave name=\"HI.WAV\"/></Bank>";
            // With no pendingSfx, MUSIC.xml is written in its place, so SFX.xml does not exist and
            // the report has to add it.
            host.Submit("Built SFX",
                "audio/build/PC/BuildInfo/BriraLia/SFX_PACK_FILE.XML", "<Pack name=\"SFX\"><BankFolder name=\"SPEECH\">" + banks + "<Bank name=\"NEW\"/></BankFolder></Pack>",
                "audio/build/PC/packs/SFX_pack_file.xml", "<Pack name=\"SFX\"><BankFolder name=\"SPEECH\">" + banks + "</BankFolder></Pack>",
                "audio/build/PC/SFX/SFX/DA.AWC", "built",
                "audio/build/PC/SFX/SFX/GUARD.AWC", "built",
                "audio/assets/PendingWaves/PC/" + (pendingSfx == null ? "MUSIC.xml" : "SFX.xml"), pendingSfx ?? "<PendingWaves/>");
            // Syncing puts the submitted files into the watcher's workspace under Root/ws.
            host.P4("-u commitwatcher -c commitwatcher sync");
            // Check-in times are whole seconds.
            Thread.Sleep(1100);
            return host;
        }

        internal static string PendingWaves(CommitWatcherHost host)
        {
            // print -q gives the file's text. A leading byte-order mark character is trimmed so
            // the text parses, and DisableFormatting removes indentation so Assert.Equal compares
            // only the content.
            return XElement.Parse(host.P4("print -q " + Pending).TrimStart('\uFEFF')).ToString(SaveOptions.DisableFormatting);
        }

        [Fact]
        public void BankWithAnimationsNewerThanItsAudioIsMarkedForRebuildInANewPendingWavesFile()
        {
            using (var host = Host("LipsyncAudioRebuildReport"))
            {
                // Animations for both DA and GUARD are newer than their AWCs at this point.
                var change = host.Submit("Lipsync",
                    "anim/lipsync/SFX/SPEECH/DA/LINE_01.anim", "anim",
                    "anim/lipsync/SFX/SPEECH/GUARD/HI.anim", "anim");
                // The pause puts the GUARD rebuild at a later second than the animations, so
                // GUARD's audio becomes newer again and only DA is expected.
                Thread.Sleep(1100);
                host.Submit("GUARD rebuilt", "audio/build/PC/SFX/SFX/GUARD.AWC", "built again");
                host.StartProgram();

                host.RunChange(change);
                Assert.Equal("<PendingWaves><Pack name=\"SFX\"><BankFolder name=\"SPEECH\"><Bank name=\"DA\"><Tag name=\"rebuild\" operation=\"add\" /></Bank></BankFolder></Pack></PendingWaves>",
                    PendingWaves(host));
                // The file is added at change+2 because change+1 is the GUARD rebuild submit.
                Assert.StartsWith(Pending + "#1 - add change " + (int.Parse(change) + 2), host.P4("files " + Pending));
                // changes -m 1 returns the latest change, which must be the watcher's own submit.
                Assert.Contains("by commitwatcher@commitwatcher 'Mark pack SFX for rebuild [PC]", host.P4("changes -m 1"));
            }
        }
    }
}
