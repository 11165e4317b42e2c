using System.Collections.Generic;
using System.IO;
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
    /// which runs the runtime and the object commit report (each overrides Run) on the whole
    /// change; each of them mails only when the change holds files it reports.
    /// </summary>
    public class CommitReport
    {
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        protected readonly Settings settings;
        protected readonly IAssetManager assetManager;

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
            new RuntimeCommitReport(settings, assetManager).Run(changeList, mailAddresses);
            new ObjectCommitReport(settings, assetManager).Run(changeList, mailAddresses);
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
        /// The user of a header "Change 123 by user@workspace on 2020/01/01 10:00:00".
        /// </summary>
        protected string GetUserName(Data.P4ChangeList.ChangeList changeList)
        {
            return changeList.Header.Split(' ')[3].Split('@')[0];
        }

        /// <summary>
        /// One type definitions manager per metadata type of the project settings, loaded from the
        /// definition files the type names (relative to the project's sound XML path), each synced
        /// first; a file the depot doesn't hold is left out.
        /// </summary>
        protected Dictionary<audMetadataType, TypeDefinitionsManager> GetTypeDefinitionsManagers()
        {
            var managers = new Dictionary<audMetadataType, TypeDefinitionsManager>();
            var soundXmlPath = assetManager.GetLocalPath(settings.ProjectSettings.GetSoundXmlPath());
            foreach (var metadataType in settings.MetadataTypes)
            {
                var manager = new TypeDefinitionsManager();
                foreach (var objectDefinition in metadataType.ObjectDefinitions.Where(d => !string.IsNullOrEmpty(d.DefinitionsFile)))
                {
                    var definitionsPath = Path.Combine(soundXmlPath, objectDefinition.DefinitionsFile);
                    assetManager.GetLatest(definitionsPath, false);
                    if (File.Exists(definitionsPath))
                        manager.Load(definitionsPath);
                    else
                        logger.Warn("Type definitions not found: " + definitionsPath);
                }
                managers[metadataType] = manager;
            }
            return managers;
        }
    }
}
