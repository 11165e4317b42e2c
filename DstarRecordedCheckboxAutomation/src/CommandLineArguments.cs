/*
 * Declares the Perforce connection options the tool accepts, each with a description. The raw args
 * go straight to the CommandLineConfiguration constructor, and Program catches its
 * ParameterException to print the message and usage.
 */
using System.Net.Mail;
using rage.ToolLib.CmdLine;
using System.ComponentModel;

namespace DstarRecordedCheckboxAutomation
{
    class CommandLineArguments : CommandLineConfiguration
    {
        [DescriptionAttribute("Perforce username")]
        public string UserName { get; set; }
        
        [DescriptionAttribute("Perforce password")]
        public string Password { get; set; }
        
        [DescriptionAttribute("Perforce Client")]
        public string P4Client { get; set; }
        
        [DescriptionAttribute("Perforce Server")]
        public string P4Server { get; set; }
        
        [DescriptionAttribute("Perforce Port")]
        public string P4Port { get; set; }
        
        [DescriptionAttribute("Perforce Depot Root")]
        public string P4DepotRoot { get; set; }

        /// <summary>
        /// The body is empty, so all handling of args happens in the base constructor. An empty
        /// Password makes Program pass false as the last P4AssetManager argument.
        /// </summary>
        public CommandLineArguments(string[] args) 
            : base(args)
        {
        }
    }
}
