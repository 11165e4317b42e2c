/*
 * Collects the name attribute of every ModelAudioCollisionSettings element in the XML files under
 * the configured game object paths, and writes the names, sorted, to a two-column CSV that is
 * submitted through an asset manager change list. Run drives the steps in order: it syncs the
 * sources and the existing CSV, loads the names with LoadData, then writes them with WriteToCsv.
 * Each failure goes through LogError into an error list that lives for the run. EmailError sends
 * that list to the given recipients. Run clears the list first, so a mail holds only the current
 * run's errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using NLog;
using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    public class CollisionSettingsReport
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Settings settings;
        private readonly IAssetManager assetManager;
        /// <summary>
        /// Filled by LogError and read by EmailError; it is cleared at the start of each Run.
        /// </summary>
        private readonly IList<string> errors; 

        public CollisionSettingsReport(Settings settings, IAssetManager assetManager)
        {
            this.settings = settings;
            this.assetManager = assetManager;
            errors = new List<string>();
        }

        /// <summary>
        /// Each failure below logs, emails the errors of this run and stops.
        /// </summary>
        public void Run(IList<MailAddress> mailAddresses)
        {
            logger.Info("Running collision settings report");
            errors.Clear();
            ICollection<string> gameObjectsPaths = settings.GameObjectsPaths;
            string outputPath = settings.ModelAudioCollisionListPath;
            // With no game object paths configured, the report does nothing: it does not sync the
            // CSV and sends no mail.
            if (gameObjectsPaths.Count == 0) return;

            // Get latest
            foreach (var path in gameObjectsPaths)
            {
                if (!assetManager.GetLatest(path, false))
                {
                    LogError("Failed to get latest game object data " + path);
                    EmailError(mailAddresses);
                    return;
                }
            }
            // The CSV is synced only when it already exists as an asset; on a first run there is
            // nothing to fetch, and WriteToCsv later marks the file for add.
            if (assetManager.ExistsAsAsset(outputPath, false)) 
                if (!assetManager.GetLatest(outputPath, false))
                {
                    LogError("Failed to get latest CSV file: " + outputPath);
                    EmailError(mailAddresses);
                    return;
                }

            // Load the data sets
            HashSet<string> gameObjects = new HashSet<string>();
            // Names from all paths go into one set, so a name found in several files or folders
            // appears only once in the CSV.
            foreach (var path in gameObjectsPaths)
            {
                string localPath = assetManager.GetLocalPath(path);
                if (string.IsNullOrEmpty(localPath))
                {
                    LogError("Failed to get local path: " + path);
                    EmailError(mailAddresses);
                    return;
                }

                // Load the game objects
                try
                {
                    gameObjects.UnionWith(LoadData(localPath));
                }
                catch (Exception e)
                {
                    LogError("Failed to load data from " + localPath + Environment.NewLine + e.ToString());
                    EmailError(mailAddresses);
                    return;
                }
            }

            // Write to CSV file
            try
            {
                // WriteToCsv reports most failures by returning false after logging them.
                if (!WriteToCsv(outputPath, gameObjects))
                    EmailError(mailAddresses);
            }
            catch (Exception e)
            {
                // The exception message is logged as its own entry before the summary line, so
                // both appear in the email body.
                LogError(e.Message);
                LogError("Failed to write data to " + outputPath);
                EmailError(mailAddresses);
            }
        }

        /// <summary>
        /// Searches every *.xml file below the folder, recursively, and gathers the name attributes
        /// into a set, so repeated names collapse. A file without a root element, or a matching
        /// element without a name attribute, throws. Run turns that into one logged and emailed
        /// failure that stops the whole report.
        /// </summary>
        private HashSet<string> LoadData(string gameObjectsPath)
        {
            HashSet<string> gameObjectsNames = new HashSet<string>();
            
            // Find all *.xml files below the game objects path
            string[] xmlFiles = Directory.GetFiles(gameObjectsPath, "*.xml", SearchOption.AllDirectories);
            foreach (string gameObjectsFile in xmlFiles)
            {
                XDocument doc =  XDocument.Load(gameObjectsFile);

                if (doc.Root == null)
                {
                    throw new Exception("Invalid game object XML file: " + gameObjectsFile);
                }

                // Finds all <ModelAudioCollisionSettings> elements
                IEnumerable<XElement> elements = doc.Root.Descendants("ModelAudioCollisionSettings");
                foreach (var element in elements)
                {
                    XAttribute name = element.Attribute("name");
                    if (name != null)
                    {
                        gameObjectsNames.Add(name.Value);
                    }
                    else
                    {
                        throw new Exception("Failed to find name attribute in element: " + element.Name.LocalName);
                    }
                }
            }
            return gameObjectsNames;
        }

        /// <summary>
        /// Writes the data to the CSV file
        /// </summary>
        private bool WriteToCsv(string path, ICollection<string> gameObjects)
        {
            try
            {
                string localPath = assetManager.GetLocalPath(path);

                // Create change list
                IChangeList changeList = assetManager.CreateChangeList("ModelAudioCollisionSettings List");

                // Check out & open for edit
                bool isNew = true;
                // A file already under asset control must be checked out into the new change list
                // before it is rewritten; otherwise it counts as new and is marked for add after
                // writing.
                if (assetManager.ExistsAsAsset(localPath, false))
                {
                    isNew = false;
                    if (changeList.CheckoutAsset(localPath, true) == null)
                    {
                        LogError("Failed to checkout CSV output file: " + localPath);
                        changeList.Revert(true);
                        return false;
                    }
                }

                // Checkout can succeed and still leave the change list empty; the logged message
                // points to the file being held in another change list. In that case the empty
                // change list is deleted instead of reverted.
                if (!isNew && !changeList.Assets.Any())
                {
                    LogError("Failed to checkout CSV output file into change list - is it already checked out in another change list?");
                    changeList.Delete();
                    return false;
                }
            
                // Make the file writable and recreate it
                if (File.Exists(localPath))
                {
                    FileInfo info = new FileInfo(localPath);
                    // A synced file can be read-only, and FileMode.Create throws on a read-only
                    // file, so the flag is cleared first.
                    info.IsReadOnly = false;
                }
                // Creates the output folder on a first run; an existing folder is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                // FileMode.Create truncates the file, so the CSV is rebuilt from scratch each run
                // and never appended to.
                var stream = new FileStream(localPath, FileMode.Create); 
                StreamWriter writer = new StreamWriter(stream);
    
                writer.WriteLine("Game Name,RAVE Name");
                List<string> objects = gameObjects.ToList();
                // Sorting keeps the row order stable between runs, so unchanged data gives an
                // identical file that RevertUnchanged can drop.
                objects.Sort();
                foreach (string ravename in objects)
                {
                    string gameName = ravename;
                    // A leading MOD_ prefix is removed from the game name, in any case:
                    // "mod_Barrel" writes "Barrel,mod_Barrel", while "Crate" writes "Crate,Crate".
                    if (gameName.ToUpper().StartsWith("MOD_"))
                    {
                        gameName = ravename.Substring(4);
                    }

                    writer.WriteLine(gameName + "," + ravename);
                }
          
                writer.Close();
                stream.Close();

                if (isNew)
                {
                    changeList.MarkAssetForAdd(localPath);
                }

                // When the new CSV matches the depot copy, RevertUnchanged empties the change
                // list. The list is then deleted and the write still counts as success, so no mail
                // is sent.
                changeList.RevertUnchanged();
                if (!changeList.Assets.Any())
                {
                    changeList.Delete();
                    return true;
                }
                // Submit's result decides whether Run emails the collected errors.
                return changeList.Submit();
            }
            catch (Exception e)
            {
                // Catching here turns failures in this method into a false return, which Run then
                // reports by email.
                LogError("Failed to write collision settings report to file: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends one plain-text mail from settings.From through settings.SmtpHost, with each
        /// collected error on its own line. With no recipients it returns without sending.
        /// </summary>
        private void EmailError(IList<MailAddress> mailAddresses)
        {
            if (!mailAddresses.Any()) return;

            string subject = "Audio Collision Settings Failure";
            var msg = new MailMessage
            {
                From = settings.From,
                Subject = subject,
                IsBodyHtml = false
            };
            foreach (var mailAddress in mailAddresses)
            {
                msg.To.Add(mailAddress);
            }
            var sb = new StringBuilder();
            foreach (string error in errors)
            {
                sb.AppendLine(error);
            }
            
            msg.Body = sb.ToString();

            using (var smtp = new SmtpClient(settings.SmtpHost))
            {
                smtp.Send(msg);
            }
        }

        /// <summary>
        /// Each error goes to the class logger and to the list that EmailError sends.
        /// </summary>
        private void LogError(string error)
        {
            logger.Error(error);
            errors.Add(error);
        }
    }
}
