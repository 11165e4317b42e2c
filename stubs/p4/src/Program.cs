// Stand-in for the Perforce command-line client "p4": global options (-p port, -c client, -u user,
// -d directory), "p4 set", and every other command answered by the depot engine.
// Text goes to standard output with CRLF line ends; warnings and errors go to standard error, and
// errors make the exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace P4Stub
{
    public static class Program
    {
        private static readonly string[] SettingNames = { "P4CLIENT", "P4PORT", "P4USER" };

        public static int Main(string[] args)
        {
            var settings = P4Settings.Load();
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("-"); i++)
            {
                switch (args[i])
                {
                    case "-p": settings.Port = args[++i]; break;
                    case "-c": settings.Client = args[++i]; break;
                    case "-u": settings.User = args[++i]; break;
                    case "-d": settings.Cwd = Path.GetFullPath(args[++i]); break;
                    default: Console.Error.WriteLine("Invalid option: " + args[i]); return 1;
                }
            }
            if (i >= args.Length)
            {
                Console.WriteLine("Usage: p4 [-p port -c client -u user -d dir] command [args...]");
                return 0;
            }

            var stdout = Console.OpenStandardOutput();
            var command = args[i];
            var commandArgs = args.Skip(i + 1).ToList();
            if (command == "set")
                return Set(commandArgs, stdout);

            string input = null;
            if (commandArgs.Contains("-i"))
                input = Console.In.ReadToEnd();
            var result = new Engine(settings).Run(command, commandArgs, input);
            foreach (var output in result.Output)
            {
                if (output.Key == OutputKind.Data)
                    stdout.Write((byte[])output.Value, 0, ((byte[])output.Value).Length);
                else if (output.Key != OutputKind.Info)
                    Console.Error.Write(output.Value + "\r\n");
                else
                    Write(stdout, output.Value + "\r\n");
            }
            stdout.Flush();
            return result.Errors.Count > 0 ? 1 : 0;
        }

        /// <summary>"set NAME=value" stores a setting in the settings file; "set" prints the settings in effect.</summary>
        private static int Set(List<string> args, Stream stdout)
        {
            if (args.Count > 0)
            {
                int eq = args[0].IndexOf('=');
                if (eq <= 0)
                {
                    Console.Error.Write("Usage: set [ var=[value] ]\r\n");
                    return 1;
                }
                P4Settings.WriteEnviro(args[0].Substring(0, eq), args[0].Substring(eq + 1));
                return 0;
            }
            foreach (var name in SettingNames)
            {
                string origin;
                var value = P4Settings.Get(name, out origin);
                if (value != null)
                    Write(stdout, name + "=" + value + " (" + origin + ")\r\n");
            }
            stdout.Flush();
            return 0;
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = new UTF8Encoding(false).GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
