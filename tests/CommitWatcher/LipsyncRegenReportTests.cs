/*
 * Runs LipsyncRegenReport end to end on a depot with three speech configs, waves, custom and
 * generated animations, and a dialogue script. Each test submits a change, processes it, and reads
 * back the submitted regeneration files through RegenFiles. A mail is expected only when a changed
 * wave has a custom animation and its size differs.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// LipsyncRegenReport through the program: the lipsync banks touched by a change's waves,
    /// dialogue scripts and custom animations written to a new regeneration file and submitted; a
    /// changed wave that has a custom animation mailed.
    /// </summary>
    public class LipsyncRegenReportTests
    {
        /// <summary>
        /// A relative depot path, used both in the project settings and when submitting waves.
        /// </summary>
        private const string Waves = "audio/assets/Waves/";

        private static CommitWatcherHost Host()
        {
            var host = new CommitWatcherHost();
            // Two scripted speech configs and one ambient config are set, and each wave or
            // animation path starts with one of their names.
            File.WriteAllText(Path.Combine(host.Root, "ProjectSettings.xml"),
                "<ProjectSettings name=\"Audio\">" +
                "<PlatformSettings><Platform name=\"PC\"><Tag>PC</Tag></Platform></PlatformSettings>" +
                "<AssetPaths><SoundXml>//depot/audio/assets/Objects/</SoundXml><WaveInput>//depot/" + Waves + "</WaveInput></AssetPaths>" +
                "<LipsyncSettings><WavesBaseDir>//depot/" + Waves + "</WavesBaseDir><LipsyncAnimsBaseDir>//depot/anim/lipsync/</LipsyncAnimsBaseDir>" +
                "<CustomAnimationDir>//depot/anim/custom/</CustomAnimationDir>" +
                "<ScriptedSpeechConfig Path=\"SCRIPTED_SPEECH\" DialogueFilesFile=\"files.txt\" DialogueFile=\"dialogue.txt\"/>" +
                "<ScriptedSpeechConfig Path=\"DLC_SPEECH\" DialogueFilesFile=\"files.txt\" DialogueFile=\"dialogue.txt\"/><AmbientSpeechConfig Path=\"AMBIENT_SPEECH\"/>" +
                "</LipsyncSettings></ProjectSettings>");
            // Regeneration files are named from the regen_ prefix, and the watch sends .wav, .anim
            // and .dstar paths to the report.
            host.UseSettings(
                "<LipsyncUpdateFilePath>//depot/audio/lipsync/regen_</LipsyncUpdateFilePath>",
                "<Watch><To>lipsync@localhost</To><DepotPath>\\.(wav|anim|dstar)$</DepotPath><Report>LipsyncRegenReport</Report></Watch>");
            // DA has a custom animation at the same relative path as its wave, while GUARD has
            // none; TR has only a custom animation; MB, DX and DY have generated animations that
            // the script lines refer to.
            host.Submit("Speech",
                Waves + "SCRIPTED_SPEECH/DA/DA_1/DA_LINE_01.WAV", "wave one",
                Waves + "AMBIENT_SPEECH/GUARD/G_1/HELLO_01.WAV", "hello",
                "anim/custom/SCRIPTED_SPEECH/DA/DA_1/DA_LINE_01.ANIM", "custom anim",
                "anim/custom/SCRIPTED_SPEECH/TR/TR_1/TR_LINE_01.ANIM", "custom anim",
                "anim/lipsync/SCRIPTED_SPEECH/MB/MB_1/MB_1_01.anim", "generated anim",
                "anim/lipsync/DLC_SPEECH/DX/DX_1/DX_1_01.anim", "generated anim",
                "anim/lipsync/DLC_SPEECH/DY/DY_1/DY_1_01.anim", "generated anim",
                "dialogue/MB.dstar", Script("Hello"));
            return host;
        }

        private static string Script(string dialogue)
        {
            // SFX_BANG has an empty dialogue and has no animation anywhere in the depot.
            return "<MissionDialogue><Conversations><Conversation><Lines>\n" +
                "<Line filename=\"MB_1_01\" dialogue=\"" + dialogue + "\"/>\n<Line filename=\"SFX_BANG\" dialogue=\"\"/>\n" +
                "<Line filename=\"DX_1_01\" dialogue=\"Hey\"/>\n<Line filename=\"DY_1_01\" dialogue=\"Yo\"/>\n" +
                "</Lines></Conversation></Conversations></MissionDialogue>\n";
        }

        /// <summary>The regeneration files the watcher submitted, with their text.</summary>
        private static string[] RegenFiles(CommitWatcherHost host)
        {
            // Keeps the lines of files naming regen_, cuts each at '#' to get the depot path
            // without its revision, and prints that path's text.
            return host.P4("files //depot/audio/lipsync/...").Split('\n').Where(l => l.Contains("regen_"))
                .Select(l => host.P4("print -q " + l.Substring(0, l.IndexOf('#')))).ToArray();
        }

        [Fact]
        public void BanksOfChangedWavesAreSubmittedAndAChangedWaveWithCustomAnimationIsMailed()
        {
            using (var host = Host())
            {
                // Both waves change size: "wave one" (8 characters) becomes 24 characters, and
                // "hello" becomes "hullo" with the same length.
                var change = host.Submit("New takes",
                    Waves + "SCRIPTED_SPEECH/DA/DA_1/DA_LINE_01.WAV", "wave one, recorded again",
                    Waves + "AMBIENT_SPEECH/GUARD/G_1/HELLO_01.WAV", "hullo");
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.True(mail != null, host.Output);
                Assert.Contains("To: lipsync@localhost", mail);
                Assert.Contains("Subject: Custom Lipsync Alert - WAV file or files have changed.", mail);
                // The mailed path is the custom animation in the watcher's workspace, whose root
                // is Root/ws.
                Assert.Contains("\n" + Path.Combine(host.Root, "ws") + "/anim/custom/SCRIPTED_SPEECH/DA/DA_1/DA_LINE_01.ANIM<br />\n</body>", mail);
                // One file is written, with one bank per CRLF-ended line: the ambient GUARD bank
                // first, then the scripted DA bank.
                Assert.Equal(new[] { "AMBIENT_SPEECH/GUARD\r\nSCRIPTED_SPEECH/DA\r\n" }, RegenFiles(host));
                Assert.Contains("by commitwatcher@commitwatcher 'Updating Lipsync Regen File", host.P4("changes -m 1"));
            }
        }

        [Fact]
        public void ChangedDialogueInEachSpeechConfigAndCustomAnimationsNameTheirBanksAndASameSizeTakeIsNotMailed()
        {
            using (var host = Host())
            {
                // "wave two" has the same 8 characters as "wave one"; the MUSIC wave lies under no
                // speech config; TR changes only its custom animation; the script changes only
                // MB's dialogue.
                var change = host.Submit("Script and anims",
                    Waves + "SCRIPTED_SPEECH/DA/DA_1/DA_LINE_01.WAV", "wave two",
                    Waves + "MUSIC/SCORE/S_1/THEME.WAV", "no speech config",
                    "anim/custom/SCRIPTED_SPEECH/TR/TR_1/TR_LINE_01.ANIM", "custom anim, adjusted",
                    "dialogue/MB.dstar", Script("Hello there"));
                host.StartProgram();

                host.RunChange(change);
                // The script yields MB under SCRIPTED_SPEECH and DX and DY under DLC_SPEECH, where
                // their generated animations lie, while SFX_BANG yields nothing; DA comes from its
                // wave and TR from its custom animation.
                Assert.Equal(new[] { "SCRIPTED_SPEECH/DA\r\nSCRIPTED_SPEECH/MB\r\nDLC_SPEECH/DX\r\nDLC_SPEECH/DY\r\nSCRIPTED_SPEECH/TR\r\n" }, RegenFiles(host));
                // DA has a custom animation, but its new take is the same size, so no mail is
                // sent.
                Assert.Null(host.Mail.Next(1));
            }
        }
    }
}
