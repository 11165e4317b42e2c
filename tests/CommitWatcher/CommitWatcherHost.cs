using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// A working folder for CommitWatcher.exe as its README starts it: the shipped Settings.xml and
    /// ProjectSettings.xml, a depot of the Perforce stand-in in "depot" holding the watcher's
    /// workspace and a user's, the watched folder "changes", and the program's files copied to
    /// "bin" with an .exe.config that points mail at the test's sink, and a p4 command that runs the
    /// stand-in's p4.exe.
    /// </summary>
    public sealed class CommitWatcherHost : IDisposable
    {
        private static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        public readonly string Root = Path.Combine(Path.GetTempPath(), "cw-" + Guid.NewGuid().ToString("N"));
        public readonly SmtpSink Mail = new SmtpSink();
        private readonly string stubsBin;
        private readonly ManualResetEventSlim started = new ManualResetEventSlim();
        private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();
        private Process program;

        /// <summary>What the program has printed so far.</summary>
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public CommitWatcherHost()
        {
            var bin = Directory.CreateDirectory(Path.Combine(Root, "bin")).FullName;
            foreach (var file in Directory.GetFiles(ProgramFolder).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith("NLog.config")))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            var config = XDocument.Load(Path.Combine(ProgramFolder, "CommitWatcher.exe.config"));
            config.Root.Add(XElement.Parse("<system.net><mailSettings><smtp><network host=\"127.0.0.1\" port=\"" + Mail.Port + "\" /></smtp></mailSettings></system.net>"));
            config.Save(Path.Combine(bin, "CommitWatcher.exe.config"));
            File.Copy(Path.Combine(ProgramFolder, "Settings.xml"), Path.Combine(Root, "Settings.xml"));
            // The p4 command on PATH, as stubs/bin/p4 runs it: the stand-in's p4.exe under Mono.
            stubsBin = Directory.CreateDirectory(Path.Combine(Root, "p4bin")).FullName;
            File.WriteAllText(Path.Combine(stubsBin, "p4"), "#!/bin/sh\nexec mono \"" + Path.Combine(bin, "p4.exe") + "\" \"$@\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(stubsBin, "p4") + "\"").WaitForExit();
            File.Copy(Path.Combine(ProgramFolder, "ProjectSettings.xml"), Path.Combine(Root, "ProjectSettings.xml"));

            Directory.CreateDirectory(Path.Combine(Root, "depot"));
            Directory.CreateDirectory(Path.Combine(Root, "changes"));
            Directory.CreateDirectory(Path.Combine(Root, "ws"));
            P4("-u commitwatcher client -i", "Client: commitwatcher\nRoot: " + Path.Combine(Root, "ws") + "\nView:\n\t//depot/... //commitwatcher/...\n");
            P4("-u alice client -i", "Client: alice-ws\nRoot: " + Path.Combine(Root, "userws") + "\nView:\n\t//depot/... //alice-ws/...\n");
        }

        /// <summary>Replaces the shipped watches of Settings.xml with the elements given (XML text), which may add other settings too.</summary>
        public void UseSettings(params string[] elements)
        {
            var path = Path.Combine(Root, "Settings.xml");
            var settings = XDocument.Load(path);
            settings.Root.Elements("Watch").Remove();
            settings.Root.Add(elements.Select(XElement.Parse));
            settings.Save(path);
        }

        /// <summary>Submits files (path under the depot root, text) as alice and returns the change number.</summary>
        public string Submit(string description, params string[] pathsAndTexts)
        {
            var paths = new List<string>();
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                var local = Path.Combine(Root, "userws", pathsAndTexts[i]);
                if (File.Exists(local))
                    P4("-u alice -c alice-ws edit \"//depot/" + pathsAndTexts[i] + "\"");
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                var added = !File.Exists(local);
                File.WriteAllText(local, pathsAndTexts[i + 1]);
                if (added)
                    P4("-u alice -c alice-ws add \"" + local + "\"");
            }
            var output = P4("-u alice -c alice-ws submit -d \"" + description + "\"");
            return output.Split(new[] { "Change ", " submitted" }, StringSplitOptions.None)[1];
        }

        public string P4(string args, string input = null)
        {
            var process = Start(Path.Combine(stubsBin, "p4"), "-p \"" + Path.Combine(Root, "depot") + "\" " + args);
            if (input != null)
                process.StandardInput.Write(input);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new Exception("p4 " + args + ": " + process.StandardError.ReadToEnd());
            return output;
        }

        /// <summary>Starts the program in the console mode and waits until it has run "p4 set".</summary>
        public void StartProgram()
        {
            program = Start("mono", "\"" + Path.Combine(Root, "bin", "CommitWatcher.exe") + "\" -CommandLine");
            DataReceivedEventHandler print = (s, e) =>
            {
                lock (output) output.AppendLine(e.Data);
                if (e.Data != null && e.Data.Trim() == "Command: p4 set")
                    started.Set();
            };
            program.OutputDataReceived += print;
            program.ErrorDataReceived += print;
            program.BeginOutputReadLine();
            program.BeginErrorReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(60)))
                throw new Exception("CommitWatcher did not start: " + Output);
            // Mono's file watcher takes its first look at the folder a moment after it is made;
            // a file already there then raises no event.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Drops a change file (as the submit trigger writes it) into the watched folder and waits
        /// until the program has processed and deleted it.
        /// </summary>
        public void RunChange(string change)
        {
            var path = Path.Combine(Root, "changes", change);
            File.WriteAllText(path, "alice:" + change);
            var stopwatch = Stopwatch.StartNew();
            while (File.Exists(path))
            {
                if (stopwatch.Elapsed.TotalSeconds > 60)
                    throw new Exception("Change " + change + " was not processed: " + Output);
                Thread.Sleep(100);
            }
        }

        private Process Start(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Root
            };
            info.EnvironmentVariables["PATH"] = stubsBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LANG"] = "C";
            info.EnvironmentVariables["P4ENVIRO"] = Path.Combine(Root, "p4enviro");
            return Process.Start(info);
        }

        public void Dispose()
        {
            if (program != null && !program.HasExited)
            {
                program.Kill();
                program.WaitForExit();
            }
            Mail.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
