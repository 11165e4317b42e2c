/*
 * Runs the built DstarRecordedCheckboxAutomation executable under mono as a separate process. It
 * works against a Perforce depot served by the P4Stub Engine and a local SMTP sink, then checks
 * the depot, the workspace and the mail. The main test seeds a depot with two dialogue files and
 * four waves through a seed client, creates a ws client, and runs the program. It expects
 * projections with matching waves to be marked recorded, one new submitted change holding both
 * dialogue files, and a report mail listing the waves. Other tests check the usage output for an
 * incomplete option and the fallback sender address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DstarExtensions;
using LORVIVIO.Text.Model;
using P4Stub;
using Tests.CommitWatcher;
using Tests.LORVIVIOTextModel;
using Xunit;

namespace Tests.DstarRecordedCheckboxAutomation
{
    public class RecordedUpdateProgramTests : IDisposable
    {
        /// <summary>
        /// A GUID per instance gives each test its own depot, workspaces, settings and binaries.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "RecordedUpdate" + Guid.NewGuid().ToString("N"));

        public RecordedUpdateProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Resetting every file's attributes first keeps read-only files from stopping the
            // recursive delete.
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(folder, true);
        }

        [Fact]
        public void DepotRunMarksProjectionsWithWavesRecordedSubmitsAndMailsTheReport()
        {
            string depot = Path.Combine(folder, "depot");
            string seed = Path.Combine(folder, "seed");
            Directory.CreateDirectory(depot);
            // The stub engine takes the depot folder as its port. The seed client maps the whole
            // depot under the seed folder.
            Engine p4 = new Engine(new P4Settings { Port = depot, Client = "seed", User = "alice", Cwd = seed });
            // "client -i" reads the client spec from the input text.
            Run(p4, "client", new[] { "-i" }, "Client: seed\nRoot: " + seed + "\nView:\n\t//depot/... //seed/...\n");
            var files = new Dictionary<string, string>
            {
                { "dialogue/DLG1.dstar2", TextModelTests.DialogueXml },
                { "dialogue/DLG2.dstar2", TextModelTests.DialogueXml.Replace("DLG1", "DLG2") },
                { "audio/dialogue/DLG1/DLG1_AAAB_01.wav", "RIFF" },
                { "audio/dialogue/DLG1/DLG1_ABAA_01.wav", "RIFF" },
                { "audio/dialogue/DLG1/DLG1_ABAZ_01.wav", "RIFF" },
                { "audio/dialogue/DLG2/DLG2_AAAB_01.wav", "RIFF" },
            };
            // Each file is written under the seed root and opened for add. DLG1_ABAZ_01 matches no
            // projection, while the other three waves share names with projections.
            foreach (var file in files)
            {
                string local = Path.Combine(seed, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllText(local, file.Value);
                Run(p4, "add", new[] { local });
            }

            // A single submit puts all six files into the first change, so the program's update is
            // expected to be the second change.
            Run(p4, "submit", new[] { "-d", "seed" });
            string workspace = Path.Combine(folder, "ws");
            // The ws client's root folder is never created here. The dialogues read from
            // ws/dialogue below exist only after the program has fetched them.
            Run(p4, "client", new[] { "-i" }, "Client: ws\nRoot: " + workspace + "\nView:\n\t//depot/... //ws/...\n");

            using (SmtpSink sink = new SmtpSink())
            {
                // Passing true keeps the Sender setting, so the mail should come from
                // recorded-update@localhost.
                string output = RunProgram(sink.Port, true, "-P4Port", depot, "-P4Client", "ws", "-UserName", "alice", "-P4DepotRoot", "//depot");
                string mail = sink.Mails.Single();

                DialogueStarParser parser = new DialogueStarParser(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DialogueConfigurations.xml"));
                Dictionary<string, Dialogue> dialogues = parser.ParseToDictionary(Path.Combine(workspace, "dialogue"));
                // Recorded projections are compared by audio name in sorted order; the ABAZ wave
                // adds none.
                Assert.Equal(new[] { "DLG1_AAAA_01", "DLG1_AAAB_01", "DLG1_ABAA_01", "DLG2_AAAA_01", "DLG2_AAAB_01" },
                    dialogues.Values.SelectMany(d => d.Conversations).SelectMany(c => c.Lines).SelectMany(l => l.Projections)
                        .Where(p => p.Recorded).Select(p => p.AudioFilepath).OrderBy(n => n));
                // With "-s submitted -l" the result holds full descriptions. Records[0] is taken
                // to be the program's change.
                P4Result submitted = Run(p4, "changes", new[] { "-s", "submitted", "-l" });
                // Two changes in total: the seed submit and the program's update.
                Assert.Equal(2, submitted.Records.Count);
                Assert.Contains("Updated recorded property", submitted.Records[0]["desc"]);
                // Both dialogue files must have their head revision in the program's change.
                Assert.Equal(new[] { "//depot/dialogue/DLG1.dstar2", "//depot/dialogue/DLG2.dstar2" },
                    Run(p4, "files", new[] { "//depot/..." }).Records.Where(r => r["change"] == submitted.Records[0]["change"]).Select(r => r["depotFile"]).OrderBy(f => f));

                Assert.Contains("Subject: Processed Mastered Dialogue Files", mail);
                Assert.Contains("From: recorded-update@localhost", mail);
                // The trailing "\n" checks that the To header holds only that one address.
                Assert.Contains("To: audio@localhost\n", mail);
                // Report rows name each wave by its path under audio/dialogue.
                foreach (string wave in new[] { "DLG1/DLG1_AAAB_01.wav", "DLG1/DLG1_ABAA_01.wav", "DLG2/DLG2_AAAB_01.wav" })
                {
                    Assert.Contains("<td> " + wave + "</td>", mail);
                }

                // The misnamed wave is listed under the failed matches of its dialogue's folder.
                Assert.True(mail.IndexOf("Projection Missing (Dialogue Wave Folder Matched)") < mail.IndexOf("<td> DLG1/DLG1_ABAZ_01.wav</td>"), output + mail);
            }
        }

        [Fact]
        public void UnknownOptionPrintsTheMessageAndUsage()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                // -P4Port has no value. The run must still exit with code 0 (RunProgram asserts
                // this), print the message and the usage text, and send no mail.
                string output = RunProgram(sink.Port, true, "-P4Port");

                Assert.Contains("Missing value for option: -P4Port", output);
                Assert.Contains("-P4DepotRoot <value>\tPerforce Depot Root", output);
                Assert.Empty(sink.Mails);
            }
        }

        [Fact]
        public void WithoutASenderSettingTheMailGoesFromTheConfiguredAddress()
        {
            Directory.CreateDirectory(Path.Combine(folder, "depot"));
            using (SmtpSink sink = new SmtpSink())
            {
                // With sender set to false, the from address must come from the smtp element in
                // the .exe.config. The depot folder is empty, yet exactly one mail is still
                // expected.
                RunProgram(sink.Port, false, "-P4Port", Path.Combine(folder, "depot"), "-P4Client", "ws", "-UserName", "alice", "-P4DepotRoot", "//depot");

                Assert.Contains("From: config@localhost", sink.Mails.Single());
            }
        }

        private static P4Result Run(Engine p4, string command, string[] args, string input = null)
        {
            // Any stub error fails the test, with all error messages joined into the assertion
            // text.
            P4Result result = p4.Run(command, args, input);
            Assert.True(result.Errors.Count == 0, string.Join("\n", result.Errors));
            return result;
        }

        /// <summary>
        /// Runs the program from a copy of the test's output folder whose .exe.config points the
        /// mail at the sink and gives a sender, in a working folder holding settings.xml (with or
        /// without its Sender).
        /// </summary>
        private string RunProgram(int smtpPort, bool sender, params string[] args)
        {
            string bin = Path.Combine(folder, "bin");
            Directory.CreateDirectory(bin);
            string source = AppDomain.CurrentDomain.BaseDirectory;
            // Only .dll and .exe files are copied; the config file is written fresh below.
            foreach (string file in Directory.GetFiles(source).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }

            // The from address is config@localhost, and host and port point at the sink on the
            // loopback address.
            File.WriteAllText(Path.Combine(bin, "DstarRecordedCheckboxAutomation.exe.config"),
                "<configuration><system.net><mailSettings><smtp from=\"config@localhost\"><network host=\"127.0.0.1\" port=\"" + smtpPort + "\" /></smtp></mailSettings></system.net></configuration>");
            // settings.xml names DialogueConfigurations.xml by a relative path. Replacing it with
            // an absolute path into the test output lets the program run with the temporary folder
            // as its working folder.
            string settings = File.ReadAllText(Path.Combine(source, "settings.xml"))
                .Replace("<DStarConfigPath>DialogueConfigurations.xml", "<DStarConfigPath>" + Path.Combine(source, "DialogueConfigurations.xml"));
            if (!sender)
            {
                settings = settings.Replace("<Sender>recorded-update@localhost</Sender>", string.Empty);
            }

            File.WriteAllText(Path.Combine(folder, "settings.xml"), settings);

            // Each argument is wrapped in double quotes so paths containing spaces stay a single
            // argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "DstarRecordedCheckboxAutomation.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                // Closing stdin means any read of input gets end of stream instead of waiting.
                process.StandardInput.Close();
                string error = null;
                // Stderr is drained on a second thread while stdout is read here. Reading one
                // stream to the end first could block if the other stream's pipe buffer fills.
                Thread errors = new Thread(() => error = process.StandardError.ReadToEnd());
                errors.Start();
                string output = process.StandardOutput.ReadToEnd();
                errors.Join();
                // Waits at most 120 seconds for the process to exit.
                Assert.True(process.WaitForExit(120000));
                // A nonzero exit code fails the test, with both streams as the message.
                Assert.True(process.ExitCode == 0, output + error);
                return output + error;
            }
        }
    }
}
