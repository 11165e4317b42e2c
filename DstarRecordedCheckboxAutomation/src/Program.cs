/*
 * Entry point for the depot-wide pass. It parses the arguments, loads the RecordedUpdate section
 * of settings.xml from the working directory, and gathers every watch's addresses as recipients.
 * It then connects to Perforce and runs FindAndUpdateRecordedDialogueInDepot. Exceptions from the
 * connection or the update are emailed, not rethrown.
 */
using System;
using System.Collections.Generic;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.P4API;
using System.IO;
using System.Xml;
using System.Net.Mail;

namespace DstarRecordedCheckboxAutomation
{
    class Program
    {
        static void Main(string[] args)
        {
            CommandLineArguments cmdArgs;
            try
            {
                cmdArgs = new CommandLineArguments(args);
            }
            catch (CommandLineArguments.ParameterException e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.Usage);
                // Waits for Enter so the usage text stays visible in a console window.
                Console.ReadLine();
                return;
            }

            // Get settings from xml document: 
            string xmlConfigFile = "settings.xml";
            // Starts as an empty document. If no RecordedUpdate element exists, Settings sees no
            // children, every setting stays null, and there are no watches.
            XmlNode configNode = new XmlDocument();
            if (!File.Exists(xmlConfigFile))
            {
                Console.Write("no file");
                return;
            }
            XmlDocument configDocument = new XmlDocument();
            configDocument.Load(xmlConfigFile);
            foreach (XmlNode node in configDocument.DocumentElement.ChildNodes)
            {
                // The name match ignores case, and the first matching element wins.
                if (node.Name.Equals("RecordedUpdate", StringComparison.CurrentCultureIgnoreCase))
                {
                    configNode = node;
                    break;
                }
            }

            var settings = new Settings(configNode);

            List<MailAddress> recipients = new List<MailAddress>();
            foreach (var watchDepotPath in settings.DialogueRecordedReportWatches.Keys)
            {
                // Addresses from all watches are concatenated without removing duplicates.
                recipients.AddRange(settings.DialogueRecordedReportWatches[watchDepotPath]);
            }
            Emailer emailer = new Emailer(recipients, settings.From?.ToString(), settings.SmtpHost);

            // Failures while loading or parsing settings happen before this try, so they are not
            // emailed.
            try
            {
                // connect to perforce and update files:
                var p4 = new P4AssetManager(cmdArgs.P4Server, cmdArgs.P4Port, cmdArgs.P4Client, cmdArgs.UserName, cmdArgs.Password, cmdArgs.P4DepotRoot, !string.IsNullOrEmpty(cmdArgs.Password));
                var updater = new DstarRecordedUpdater(p4, settings);
                updater.FindAndUpdateRecordedDialogueInDepot(emailer);
            }

            catch (Exception e)
            {
                emailer.SendException(e);
            }
        }
    }
}
