/*
 * Runs the missing dialogue report on a PC pack list and one pack file, then checks the table it
 * mails. The expected rows are built with Row and compared against the mail's base64 body once it
 * is decoded.
 */
using System;
using System.Text;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// MissingDialogueReport through the program: on a watched change, each platform's built pack
    /// list is read and the gaps in the numbered waves of each voice are mailed.
    /// </summary>
    public class MissingDialogueReportTests
    {
        private const string PackList = "//depot/audio/build/PC/BriraLia/DIALOGUE_pack_list.xml";

        /// <summary>
        /// Each row is a tab followed by columns padded to 30, 5, 5, 30, 10 and 10 characters,
        /// ending in a newline.
        /// </summary>
        private static string Row(string wave, int min, int max, string missing, string packFiles, string bank)
        {
            return string.Format("\t{0,-30}{1,-5}{2,-5}{3,-30}{4,-10}{5,-10}\n", wave, min, max, missing, packFiles, bank);
        }

        [Fact]
        public void GapsInEachVoicesNumberedWavesAreMailed()
        {
            using (var host = new CommitWatcherHost())
            {
                // The {platform} part of the pack list path is PC for the file submitted here.
                host.UseSettings(
                    "<GenericBriraLiaPackListFilePath>//depot/audio/build/{platform}/BriraLia/DIALOGUE_pack_list.xml</GenericBriraLiaPackListFilePath>",
                    "<Watch><To>dialogue@localhost</To><DepotPath>_pack_list\\.xml$</DepotPath><Report>MissingDialogueReport</Report></Watch>");
                // GONE_PACK_FILE.xml is listed in the pack list but never submitted, and no second
                // mail arrives for it.
                var change = host.Submit("Dialogue built",
                    "audio/build/PC/BriraLia/DIALOGUE_pack_list.xml", "<PackList><PackFile>DIALOGUE_PACK_FILE.xml</PackFile><PackFile>GONE_PACK_FILE.xml</PackFile></PackList>",
                    "audio/build/PC/BriraLia/DIALOGUE_PACK_FILE.xml",
                    "<Pack name=\"DIALOGUE\">" +
                    "<Bank name=\"GUARD_BANK\"><Tag name=\"voice\" value=\"GUARD\"/>" +
                    "<Wave name=\"HELLO_01.WAV\"/><Wave name=\"HELLO_03.WAV\"/><Wave name=\"HELLO_04.WAV\"><Tag name=\"DoNotBuild\"/></Wave>" +
                    "<Wave name=\"HI.WAV\" builtName=\"HELLO_05.wav\"/><Wave name=\"BYE_01.WAV\"/><Wave name=\"BYE_02.WAV\"/></Bank>" +
                    "<Bank name=\"COP_BANK\"><Tag name=\"voice\" value=\"COP\"/><Wave name=\"STOP_02.WAV\"/></Bank>" +
                    "<Bank name=\"COP_BANK2\"><Tag name=\"voice\" value=\"COP\"/><Wave name=\"STOP_04.WAV\"/></Bank>" +
                    "<Bank name=\"SFX_BANK\"><Wave name=\"CLANG_03.WAV\"/></Bank>" +
                    "<WaveFolder name=\"LOOSE\"><Tag name=\"voice\" value=\"NPC\"/><Wave name=\"SHOUT_02.WAV\"/></WaveFolder></Pack>");
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                Assert.Contains("To: dialogue@localhost", mail);
                Assert.Contains("Subject: [Audio] Missing Dialogue Report - PC (" + PackList + ")", mail);
                // The body sits base64-encoded after the first blank line and decodes as UTF-8.
                var body = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\n\n") + 2)));
                Assert.Contains("Missing Dialogue Report for " + PackList + "\n", body);
                // HELLO has 01 and 03, skips 04 for its DoNotBuild tag, and counts HI.WAV as 05
                // through builtName, so 2 and 4 are missing up to 5. STOP has 02 and 04 in two
                // banks of one voice, and gaps count from 1, so 1 and 3 are missing. SHOUT_02 sits
                // in a wave folder rather than a bank, which shows as ???. BYE has no gap and
                // CLANG's bank has no voice tag, so neither gets a row.
                Assert.Contains("------\n" + Row("HELLO", 1, 5, "2,4", " DIALOGUE", "GUARD_BANK") + Row("STOP", 2, 4, "1,3", " DIALOGUE", "In 2 banks") +
                    Row("SHOUT", 2, 2, "1", " DIALOGUE", "???") + "\t------", body);
                // 2 + 2 + 1 = 5 missing waves.
                Assert.Contains("Total missing : 5\n", body);
                Assert.StartsWith("<pre>", body);
                Assert.Null(host.Mail.Next(1));
            }
        }
    }
}
