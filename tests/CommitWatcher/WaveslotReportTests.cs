/*
 * Runs the wave slot report end to end for PC. Host writes project settings with one metadata
 * type, AUDIOCONFIG, and a MUSIC limit, and points the watcher at a workspace folder and a
 * metadata compiler under the host root. It also seeds the depot with the type definitions, two
 * slots, an earlier built file, a pack list and a pack. SlotObjects writes slot objects plus the
 * list that refers to them, and Cleanup removes the local build cache named after the project. One
 * test follows two builds through to their mails and submits; the other two make the build fail
 * and expect no mail and no pending change.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// WaveslotReport through the program: a change to the wave slot settings runs the metadata
    /// compiler stand-in on the watcher's workspace, submits the audio config it builds, turns it
    /// into wave slot data (WaveSlotDataLib), mails the slots over their limits and the slot changes
    /// against the last build.
    /// </summary>
    public class WaveslotReportTests
    {
        private const string Slots = "audio/assets/Objects/Config/WaveSlotSettings.xml";
        private const string Dat = "//depot/audio/build/PC/config/audioconfig.dat7";

        private static CommitWatcherHost Host(string project)
        {
            var host = new CommitWatcherHost();
            // The workspace path ends in a slash because SoundXml and WorkingPath join it directly
            // to relative paths.
            var ws = Path.Combine(host.Root, "ws") + "/";
            File.WriteAllText(Path.Combine(host.Root, "ProjectSettings.xml"),
                "<ProjectSettings name=\"Audio\">" +
                "<PlatformSettings><Platform name=\"PC\"><Tag>PC</Tag><BigEndian>no</BigEndian><BuildOutput>audio/build/PC</BuildOutput></Platform></PlatformSettings>" +
                "<AssetPaths><SoundXml>" + ws + "audio/assets/Objects/</SoundXml><WaveInput>//depot/audio/assets/Waves/</WaveInput></AssetPaths>" +
                "<LipsyncSettings><LipsyncAnimsBaseDir>//depot/anim/lipsync/</LipsyncAnimsBaseDir></LipsyncSettings>" +
                "<MetadataSettings><MetadataType><Type>AUDIOCONFIG</Type><ObjectDefinition><DefinitionsFile>Definitions/AudioConfig.xml</DefinitionsFile></ObjectDefinition></MetadataType>" +
                "<MetadataFile><Type>AUDIOCONFIG</Type><DataPath>Config</DataPath><OutputFile>config/audioconfig.dat</OutputFile></MetadataFile></MetadataSettings>" +
                "<WaveSlotChecker><Limits><Limit slot=\"MUSIC\" maxSize=\"100000\" platform=\"PC\"/></Limits></WaveSlotChecker>" +
                "</ProjectSettings>");
            // Each test passes a fresh project name, which also names the local build cache and
            // shows up in the build's change description and mail subject.
            host.UseSettings(
                "<Project>" + project + "</Project>",
                "<ProjectSettingsPath>" + Path.Combine(host.Root, "ProjectSettings.xml") + "</ProjectSettingsPath>",
                "<WorkingPath>" + ws + "</WorkingPath>",
                "<MetadataCompilerExePath>" + Path.Combine(host.Root, "bin", "MetadataCompiler.exe") + "</MetadataCompilerExePath>",
                "<SimpleTypesDefinitionsPath>//depot/audio/assets/Objects/Definitions/AudioConfig.xml</SimpleTypesDefinitionsPath>",
                "<GenericBriraLiaPackListFilePath>//depot/audio/build/{platform}/packs/packlist.xml</GenericBriraLiaPackListFilePath>",
                "<RuntimeConfigPath>//depot/audio/build/{platform}/config/</RuntimeConfigPath>",
                "<BuiltWavePath>//depot/audio/build/{platform}/packs/</BuiltWavePath>",
                "<AudioConfigDataPath>//depot/audio/assets/Objects/Config/</AudioConfigDataPath>",
                "<AudioDefinitionsPath>//depot/audio/assets/Objects/Definitions/</AudioDefinitionsPath>",
                "<WaveSlotSettingsPath>//depot/" + Slots + "</WaveSlotSettingsPath>",
                "<Watch><To>slots@localhost</To><DepotPath>WaveSlotSettings\\.xml$</DepotPath><Report>WaveslotReport</Report></Watch>");
            // Version 7 of the definitions matches the .dat7 suffix of the built file. The earlier
            // built file starts the depot history at revision 1, so each build becomes an edit.
            host.Submit("Audio config",
                "audio/assets/Objects/Definitions/AudioConfig.xml",
                "<TypeDefinitions version=\"7\"><TypeDefinition name=\"WaveSlotsList\"><Field name=\"SlotRef\" type=\"hash\" repeat=\"true\"/></TypeDefinition>" +
                "<TypeDefinition name=\"Slot\"><Field name=\"LoadType\" type=\"u8\"/><Field name=\"MaxHeaderSize\" type=\"u32\"/>" +
                "<Field name=\"Size\" type=\"u32\"/><Field name=\"StaticBank\" type=\"hash\"/><Field name=\"MaxMetadataSize\" type=\"u32\"/><Field name=\"MaxDataSize\" type=\"u32\"/>" +
                "</TypeDefinition></TypeDefinitions>",
                Slots, SlotObjects("<Slot name=\"MUSIC_01\"><Size>65536</Size></Slot>", "<Slot name=\"SPEECH\"><MaxHeaderSize>1024</MaxHeaderSize><Size>4096</Size></Slot>"),
                "audio/build/PC/config/audioconfig.dat7", "built before",
                "audio/build/PC/packs/packlist.xml", "<PackFiles><PackFile>SFX.xml</PackFile></PackFiles>",
                "audio/build/PC/packs/SFX.xml", "<Pack name=\"SFX\"><Bank name=\"GUNS\"/></Pack>");
            // The watcher's workspace as an earlier run left it: the type definitions are read
            // before anything is synced.
            host.P4("-u commitwatcher -c commitwatcher sync");
            return host;
        }

        private static string SlotObjects(params string[] slots)
        {
            // Each slot's name attribute becomes a SlotRef, so the list refers to exactly the
            // slots passed, in order.
            var list = string.Empty;
            foreach (var slot in slots)
                list += "<SlotRef>" + XElement.Parse(slot).Attribute("name").Value + "</SlotRef>";
            return "<Objects>" + string.Concat(slots) + "<WaveSlotsList name=\"WAVESLOTSLIST\">" + list + "</WaveSlotsList></Objects>";
        }

        private static void Cleanup(string project)
        {
            // The cache lives in the system temp folder under the project name, so a unique name
            // per test keeps runs apart.
            var cache = Path.Combine(Path.GetTempPath(), "LocalMetadataBuild", project);
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
        }

        [Fact]
        public void BuildIsSubmittedAndSlotsOverLimitAndSlotChangesSinceTheLastBuildAreMailed()
        {
            // WS plus 32 hex digits is unique per run, and its first ten characters are checked in
            // the build's change description.
            var project = "WS" + Guid.NewGuid().ToString("N");
            // finally removes the cache even when an assertion fails.
            try
            {
                using (var host = Host(project))
                {
                    // The slots are the same as the seed's plus a trailing newline, so the file
                    // changes while its slots do not.
                    var first = host.Submit("Same slots", Slots, SlotObjects("<Slot name=\"MUSIC_01\"><Size>65536</Size></Slot>", "<Slot name=\"SPEECH\"><MaxHeaderSize>1024</MaxHeaderSize><Size>4096</Size></Slot>") + "\n");
                    host.StartProgram();

                    // The first build has no earlier one to compare with and no slot over its limit.
                    host.RunChange(first);
                    // MUSIC_01 grows from 65536 to 200000, SPEECH is dropped and WEAPONS is added.
                    var second = host.Submit("Bigger music", Slots, SlotObjects("<Slot name=\"MUSIC_01\"><Size>200000</Size></Slot>", "<Slot name=\"WEAPONS\"><MaxHeaderSize>16</MaxHeaderSize><Size>2048</Size></Slot>"));
                    // Revision 1 of the built file is the seeded one and the first build is
                    // revision 2, so this build becomes revision 3, in the change right after this
                    // one.
                    host.RunChange(second);

                    // The limit mail comes first, because MUSIC_01's 200000 is over the 100000
                    // MUSIC limit.
                    var limits = host.Mail.Next(60);
                    // host.Output is the assertion message, so a missing mail shows what the
                    // program printed.
                    Assert.True(limits != null, host.Output);
                    Assert.Contains("To: slots@localhost", limits);
                    Assert.Contains("Subject: Audio Wave Slot Limit(s) Exceeded! - PC", limits);
                    Assert.Contains("WARNING! Slot size has been exceeded. Slot: MUSIC_01 Limit: 100000 Size: 200000", limits);
                    // The change mail counts KB as 1024 bytes and shows two decimals.
                    var changes = host.Mail.Next(30);
                    Assert.True(changes != null, host.Output);
                    Assert.Contains("Subject: [" + project + "] Rave Commit by alice", changes);
                    // MUSIC_01: 200000 - 65536 = 134464 bytes, which is 131.31KB. Its header size
                    // did not change, shown as -.
                    Assert.Contains("<td>MUSIC_01</td>\n<td>Modified</td>\n<td>PC</td>\n<td>audioconfig.dat7</td>\n<td>131.31KB</td>\n<td>-</td>", changes);
                    // SPEECH: size -4096 = -4.00KB and header -1024 = -1.00KB.
                    Assert.Contains("<td>SPEECH</td>\n<td>Deleted</td>\n<td>PC</td>\n<td>audioconfig.dat7</td>\n<td>-4.00KB</td>\n<td>-1.00KB</td>", changes);
                    // WEAPONS: size 2048 = 2.00KB and header 16 = 0.015625KB, rounded to 0.02KB.
                    Assert.Contains("<td>WEAPONS</td>\n<td>Added</td>\n<td>PC</td>\n<td>audioconfig.dat7</td>\n<td>2.00KB</td>\n<td>0.02KB</td>", changes);
                    // The total of the new build's slots is 200000 + 2048 = 202048 bytes, which is
                    // 197.31KB.
                    Assert.Contains("waveslot size: 197.31KB", changes);

                    // Each build was submitted by the watcher, pinned to the change it was built at.
                    Assert.Contains(Dat + "#3 - edit change " + (int.Parse(second) + 1), host.P4("files " + Dat));
                    // The watcher's submit has a description starting with the project name, and
                    // only its first ten characters are checked.
                    Assert.Contains("by commitwatcher@commitwatcher '" + project.Substring(0, 10), host.P4("changes -m 1 " + Dat));
                    // No change that the watcher opened is left pending.
                    Assert.Equal(string.Empty, host.P4("changes -s pending"));
                }
            }
            finally
            {
                Cleanup(project);
            }
        }

        [Fact]
        public void FailedMetadataBuildIsLoggedWithItsExitCodeAndItsChangeListDropped()
        {
            var project = "WS" + Guid.NewGuid().ToString("N");
            try
            {
                using (var host = Host(project))
                {
                    // lots is not a number for the u32 Size field, and the test expects the build
                    // to exit with code 1.
                    var change = host.Submit("Broken slot", Slots, SlotObjects("<Slot name=\"MUSIC_01\"><Size>lots</Size></Slot>"));
                    host.StartProgram();

                    host.RunChange(change);
                    // After the failed build the report cannot describe slot changes either, and
                    // it sends no mail.
                    Assert.Contains("Failed to run metadata build - exit code 1", host.Output);
                    Assert.Contains("Failed to describe wave slot changes", host.Output);
                    Assert.Null(host.Mail.Next(1));
                    // The built file stays at its seeded revision, and the build's change list is
                    // gone.
                    Assert.Contains(Dat + "#1 - add", host.P4("files " + Dat));
                    Assert.Equal(string.Empty, host.P4("changes -s pending"));
                }
            }
            finally
            {
                Cleanup(project);
            }
        }

        [Fact]
        public void NameTableThatCannotBeCheckedOutDropsTheBuildsChangeList()
        {
            var project = "WS" + Guid.NewGuid().ToString("N");
            try
            {
                using (var host = Host(project))
                {
                    // A name table beside the built audio config that the depot does not hold.
                    File.WriteAllText(Path.Combine(host.Root, "ws", "audio/build/PC/config/audioconfig.dat7.nametable"), "names");
                    // MUSIC_01 is over its limit again, yet no mail follows the failed checkout.
                    var change = host.Submit("Bigger music", Slots, SlotObjects("<Slot name=\"MUSIC_01\"><Size>200000</Size></Slot>"));
                    host.StartProgram();

                    host.RunChange(change);
                    Assert.Contains("Failed to checkout audio config nametable file", host.Output);
                    Assert.Equal(string.Empty, host.P4("changes -s pending"));
                    Assert.Null(host.Mail.Next(1));
                }
            }
            finally
            {
                Cleanup(project);
            }
        }
    }
}
