/*
 * Holds the Perforce connection settings (user, password, client, server, port and depot root) as
 * string properties, and leaves all parsing of the raw arguments to the CommandLineConfiguration
 * base constructor.
 */
using System.ComponentModel;
using rage.ToolLib.CmdLine;

namespace WaveImportLib
{
    public class P4CommandLineArguments : CommandLineConfiguration
    {
        [Description("Perforce username")]
        public string P4UserName { get; set; }

        [Description("Perforce password")]
        public string P4Password { get; set; }

        [Description("Perforce Client")]
        public string P4Client { get; set; }

        [Description("Perforce Server")]
        public string P4Server { get; set; }

        [Description("Perforce Port")]
        public string P4Port { get; set; }

        [Description("Perforce Depot Root")]
        public string P4DepotRoot { get; set; }

        public P4CommandLineArguments(string[] args)
            : base(args)
        { }
    }
}
