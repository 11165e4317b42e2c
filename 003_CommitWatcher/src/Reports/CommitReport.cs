using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using NLog;
using rage;
using rage.Types;
using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Mails a commit report on a change list. The program hands the change to Run(filePath, ...),
    /// which runs the runtime and the object commit report; each of them mails only when the
    /// change holds files of its kind.
    /// </summary>
    public class CommitReport
    {
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        protected readonly Settings settings;
        protected readonly IAssetManager assetManager;

        private IList<CommitReport> reports;

        public CommitReport(Settings settings, IAssetManager assetManager)
        {
            this.settings = settings;
            this.assetManager = assetManager;
        }

        public void Run(string changeFilePath, Data.P4ChangeList.ChangeList changeList, IList<MailAddress> mailAddresses)
        {
            logger.Info("Running commit report on " + changeFilePath);
            Run(changeList, mailAddresses);
        }

        public virtual void Run(Data.P4ChangeList.ChangeList changeList, IList<MailAddress> mailAddresses)
        {
            // The reports are made here, not in the constructor, because each of them is itself a
            // CommitReport.
            if (reports == null)
            {
                reports = new List<CommitReport>
                {
                    new RuntimeCommitReport(settings, assetManager),
                    new ObjectCommitReport(settings, assetManager)
                };
            }

            foreach (var report in reports)
            {
                report.Run(changeList, mailAddresses);
            }
        }

        /// <summary>
        /// The opening of a report mail: html and header with the style of the tables; the caller
        /// writes the body.
        /// </summary>
        protected string CreateHtmlHeader()
        {
            var sb = new StringBuilder();
            sb.AppendLine("<html>");
            sb.AppendLine("<header>");
            sb.AppendLine("<style type=\"text/css\">");
            sb.AppendLine("<!--");
            sb.AppendLine("body, table { font: 11px/24px Verdana, Arial, Helvetica, sans-serif; }");
            sb.AppendLine("div.indented { padding-left: 50pt; padding-right: 50pt; }");
            sb.AppendLine("table { border-collapse: collapse; margin: 8px 0px; }");
            sb.AppendLine("table td, table th { padding: 2px 15px; }");
            sb.AppendLine("table th { border-top: 1px solid #FB7A31; border-bottom: 1px solid #FB7A31; background: #FFC; font-weight: bold; }");
            sb.AppendLine("table td { border-bottom: 1px solid #CCC; padding: 0 0.5em; }");
            sb.AppendLine("-->");
            sb.AppendLine("</style>");
            sb.AppendLine("</header>");
            return sb.ToString();
        }

        /// <summary>
        /// The user of a header "Change 123 by user@workspace on 2020/01/01 10:00:00"; the header
        /// itself when it has no "by user@workspace".
        /// </summary>
        protected string GetUserName(Data.P4ChangeList.ChangeList changeList)
        {
            var tokens = (changeList.Header ?? string.Empty).Split(' ');
            var byIndex = Array.IndexOf(tokens, "by");
            if (byIndex < 0 || byIndex + 1 >= tokens.Length)
                return changeList.Header;

            var user = tokens[byIndex + 1];
            var at = user.IndexOf('@');
            return at > 0 ? user.Substring(0, at) : user;
        }

        /// <summary>
        /// One type definitions manager per metadata type of the project settings, loaded from the
        /// definition files the type names.
        /// </summary>
        protected Dictionary<audMetadataType, TypeDefinitionsManager> GetTypeDefinitionsManagers()
        {
            var managers = new Dictionary<audMetadataType, TypeDefinitionsManager>();
            if (settings.MetadataTypes == null)
                return managers;

            foreach (var metadataType in settings.MetadataTypes)
            {
                var manager = new TypeDefinitionsManager();
                foreach (var objectDefinition in metadataType.ObjectDefinitions)
                {
                    manager.Load(assetManager.GetLocalPath(objectDefinition.DefinitionsFile));
                }
                managers[metadataType] = manager;
            }
            return managers;
        }
    }
}
