/*
 * Reads the RecordedUpdate configuration: the dialogue config and wave paths, the SMTP host, the
 * sender, and the watches. A watch's depot path feeds both the dialogue parse and the report
 * recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Net.Mail;

namespace DstarRecordedCheckboxAutomation
{
    public class Settings
    {
        public string DStarConfigPath { get; private set; }
        public string DialogueWavesPath { get; private set; }
        public string SmtpHost { get; private set; }
        public MailAddress From { get; private set; }
        public Dictionary<string, List<MailAddress>> DialogueRecordedReportWatches { get; private set; }

        /// <summary>
        /// Element names are matched case-sensitively; unknown elements are ignored, and a repeated
        /// element overwrites the earlier value. An invalid Sender address throws FormatException
        /// from MailAddress, as does an invalid To.
        /// </summary>
        public Settings(XmlNode node)
        {
            DialogueRecordedReportWatches = new Dictionary<string, List<MailAddress>>();

            foreach (XmlNode _node in node.ChildNodes)
            {
                switch (_node.Name)
                {
                    case "DStarConfigPath": DStarConfigPath = _node.InnerText; break;
                    case "DialogueWavesPath": DialogueWavesPath = _node.InnerText; break;
                    case "SMTP": SmtpHost = _node.InnerText; break;
                    case "Sender": From = new MailAddress(_node.InnerText); break;
                    case "Watch": ParseWatchSettings(_node); break;
                }
            }
        }

        /// <summary>
        /// A watch needs at least one To, a non-empty DepotPath and at least one Report, or it
        /// throws. Only watches that list DialogueRecordedReport are kept.
        /// </summary>
        private void ParseWatchSettings(XmlNode node)
        {
            string depotPath = string.Empty;
            List<string> reports = new List<string>();
            List<MailAddress> addresses = new List<MailAddress>();

            foreach (XmlNode _node in node)
            {
                switch (_node.Name)
                {
                    case "To": addresses.Add(new MailAddress(_node.InnerText)); break;
                    case "DepotPath": depotPath = _node.InnerText; break;
                    case "Report": reports.Add(_node.InnerText); break;
                }
            }

            if (addresses.Count == 0
                || string.IsNullOrEmpty(depotPath)
                || !reports.Any())
            {
                throw new Exception("Invalid watch object");
            }

            // Dictionary.Add throws if two kept watches share the same depot path.
            if (reports.Contains("DialogueRecordedReport"))
                this.DialogueRecordedReportWatches.Add(depotPath, addresses);
        }
    }
}
