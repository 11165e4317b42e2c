/*
 * Starts the watcher as a console process when the first argument is "-CommandLine" in any letter
 * case, and as a Windows service otherwise; the watcher is built with true in the first case and
 * false in the second.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace CommitWatcher
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0 && string.Compare(args[0], "-CommandLine", StringComparison.OrdinalIgnoreCase) == 0)
            {
                Console.Out.WriteLine("Running in command line mode");

                global::CommitWatcher.CommitWatcher.CommitWatcher commitWatcher = new global::CommitWatcher.CommitWatcher.CommitWatcher(true);

                // Nothing after this loop ever runs, so command line mode ends only when the
                // process is stopped.
                commitWatcher.Run();

                // keep main thread alive
                while (true)
                    Thread.Sleep(100);
            }
            else
            {
                // set working directory to same directory as executable
                string filename = Assembly.GetExecutingAssembly().Location;
                string path = Path.GetDirectoryName(filename);
                // A service does not start in the executable's folder, so relative paths would
                // otherwise resolve elsewhere.
                Directory.SetCurrentDirectory(path);

                // run as a service
                ServiceBase[] ServicesToRun = new ServiceBase[]
                {
                    new global::CommitWatcher.CommitWatcher.CommitWatcher(false)
                };

                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
