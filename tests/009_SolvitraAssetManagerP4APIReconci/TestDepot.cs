using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Tests.SolvitraAssetManagerP4APIReconci
{
    /// <summary>
    /// A depot folder and its workspaces, made with the p4 stand-in the way a run makes them
    /// (client -i, add, submit). Settings go on each p4 command line, so no test changes the
    /// process's P4 settings; only stubs/bin is put on PATH.
    /// </summary>
    internal sealed class TestDepot : IDisposable
    {
        public const string User = "alice";

        public TestDepot()
        {
            Folder = Path.Combine(Path.GetTempPath(), "p4-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Port);
            PutStubsOnPath();
        }

        public string Folder { get; private set; }

        /// <summary>The depot folder, what P4PORT names.</summary>
        public string Port
        {
            get { return Path.Combine(Folder, "depot"); }
        }

        /// <summary>Makes a workspace mapping //depot/... to a new folder and returns that folder.</summary>
        public string Workspace(string name)
        {
            var root = Path.Combine(Folder, name);
            Directory.CreateDirectory(root);
            P4(name, "client -i", "Client: " + name + "\nRoot: " + root + "\nView:\n\t//depot/... //" + name + "/...\n");
            return root;
        }

        /// <summary>Writes the files into the workspace and submits them as added.</summary>
        public void Submit(string client, params string[] relativePaths)
        {
            foreach (var path in relativePaths)
            {
                var local = Path.Combine(Folder, client, path);
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllText(local, "<Item name=\"" + path + "\" />\n");
                P4(client, "add " + local);
            }
            P4(client, "submit -d \"seed\"");
        }

        /// <summary>Runs p4 (the stand-in found on PATH) in the workspace and returns its output.</summary>
        public string P4(string client, string args, string input = null)
        {
            var info = new ProcessStartInfo("p4", "-p " + Port + " -c " + client + " -u " + User + " -d " + Path.Combine(Folder, client) + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception("p4 " + args + " failed: " + error);
                return output;
            }
        }

        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Folder, true);
        }

        private static void PutStubsOnPath([CallerFilePath] string here = "")
        {
            var bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "bin"));
            var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (!path.Split(Path.PathSeparator).Contains(bin))
                Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        }
    }
}
