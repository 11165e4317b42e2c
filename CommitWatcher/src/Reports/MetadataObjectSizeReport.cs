/*
 * Keeps per-platform CSV histories of metadata object sizes, one file per metadata type, and adds
 * a row for each qualifying .DAT file in a submitted changelist. Run takes each file through a
 * fixed order. LoadData reads the existing CSV into the shared fields. UpdateData syncs the data
 * file, schema and XML asset folder, parses the data file, and appends one size per top-level
 * asset folder plus a timestamp. SaveData then writes the CSV back and submits it in its own
 * changelist. A failure on one file is recorded and the loop moves on; all failures are logged and
 * mailed at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using static CommitWatcher.Data.P4ChangeList;
using rage;
using MetadataLib;
using NLog;
using Solvitra.AssetManager.Interfaces;
using rage.ToolLib.DataStructures;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Holds one type and platform's CSV in its fields at a time; LoadData rebuilds those fields
    /// for each file, so Run must keep the Load, Update, Save order.
    /// </summary>
    public class MetadataObjectSizeReport
    {
        /// <summary>
        /// Resolves the project's sound XML folder to a local path once, with alternate separators
        /// replaced by the primary one; GetSchemaPath and GetAssetPath build on it.
        /// </summary>
        public MetadataObjectSizeReport(Settings settings, IAssetManager assetManager)
        {
            this.settings = settings;
            this.assetManager = assetManager;

            objectXmlPath = this.assetManager.GetLocalPath(this.settings.ProjectSettings.GetSoundXmlPath()).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// If the report folder cannot be synced, the run ends with nothing logged or mailed.
        /// runTimeStamp is taken once, so every row added in one run carries the same time.
        /// </summary>
        public void Run(ChangeList changeList, IEnumerable<MailAddress> mailAddresses)
        {
            if (!InitPaths())
            {
                return;
            }

            var errors = new StringBuilder();
            runTimeStamp = DateTime.Now;

            // Process submitted changelist files
            foreach (ChangeListFile file in changeList.Files)
            {
                // Only files whose extension starts with .DAT and whose upper-cased name is in
                // typesToProcess go on; for example GAME.DAT15 gives GAME and is processed, while
                // GAME.XML gives null and is skipped.
                var typeName = GetTypeNameFromPath(file.File);
                if (typeName == null || !typesToProcess.Contains(typeName.ToUpper()))
                {
                    continue;
                }

                var platform = Utils.GetPlatfromFromFile(file, this.settings);
                if (string.IsNullOrEmpty(platform))
                {
                    errors.AppendLine("Failed to parse platform from file path: " + file.File);
                    continue;
                }

                // LoadData must come first, since it resets the shared fields that UpdateData
                // appends to and SaveData writes out.
                if (!LoadData(typeName, platform))
                {
                    errors.AppendLine(string.Format("Failed to load data for type {0} on platform {1}", typeName, platform));
                    continue;
                }

                var localPath = assetManager.GetLocalPath(file.File);
                var schemaPath = GetSchemaPath(typeName);
                if (string.IsNullOrEmpty(schemaPath))
                {
                    errors.AppendLine(string.Format("Failed to get schema path for type {0}", typeName));
                    continue;
                }

                var assetPath = GetAssetPath(typeName);
                if (string.IsNullOrEmpty(assetPath))
                {
                    errors.AppendLine(string.Format("Failed to get asset path for type {0}", typeName));
                    continue;
                }

                if (!UpdateData(localPath, platform, schemaPath, assetPath, changeList.ChangeListNumber))
                {
                    errors.AppendLine(string.Format("Failed to update data from file: {0}", file.File));
                    continue;
                }

                if (!SaveData(typeName, platform))
                {
                    errors.AppendLine(string.Format("Failed to save data for type {0} on platform {1}", typeName, platform));
                    continue;
                }
            }

            // If there were any errors, log them and optionally email them
            if (errors.Length > 0)
            {
                // Each failure added one line and skipped that file's later steps, so the message
                // holds at most one problem per file.
                logger.Warn(errors);
                EmailError(errors, mailAddresses);
            }
        }

        private void EmailError(StringBuilder errors, IEnumerable<MailAddress> mailAddresses)
        {
            // With no recipients the errors are only logged.
            if (!mailAddresses.Any())
                return;

            // Set up mail
            var subject = "Metadata Object Size Report Failure";
            var message = new MailMessage { From = settings.From, Subject = subject, IsBodyHtml = false };
            foreach (MailAddress mailAddress in mailAddresses)
            {
                message.To.Add(mailAddress);
            }

            // Build email body
            message.Body = errors.ToString();

            // Send mail
            using (var smtp = new SmtpClient(settings.SmtpHost))
            {
                smtp.Send(message);
            }
        }

        /// <summary>
        /// Works on the upper-cased path, so both the extension check and the returned name are
        /// upper case.
        /// </summary>
        private static string GetTypeNameFromPath(string filePath)
        {
            var typeName = filePath.ToUpper();
            var extension = Path.GetExtension(typeName);

            if (string.IsNullOrEmpty(extension) || !extension.StartsWith(".DAT"))
            {
                return null;
            }

            return Path.GetFileNameWithoutExtension(typeName);
        }

        /// <summary>
        /// Syncs the report folder and records its local path; LoadData and SaveData build every
        /// CSV path from objectSizeReportPath, so Run stops when this fails.
        /// </summary>
        private bool InitPaths()
        {
            if (!assetManager.GetLatest(settings.ObjectSizeReportPath, false))
            {
                return false;
            }

            objectSizeReportPath = assetManager.GetLocalPath(settings.ObjectSizeReportPath);

            return true;
        }

        /// <summary>
        /// Returns false on any sync, existence or parse failure before the shared fields are
        /// touched; values are appended only after a successful parse.
        /// </summary>
        private bool UpdateData(string datFilePath, string platform, string schemaPath, string assetPath, string changeListNumber)
        {
            var projectSettings = settings.ProjectSettings;
            // The platform is set on the shared project settings first, so the endianness read
            // next belongs to this file's platform; it stays set after the method returns.
            projectSettings.SetCurrentPlatformByTag(platform);
            var bigEndian = projectSettings.IsBigEndian();

            // Retrieve files that are needed to create metadata file
            if (!assetManager.GetLatest(datFilePath, true, changeListNumber) ||
                !assetManager.GetLatest(schemaPath, true, changeListNumber) ||
                !assetManager.GetLatest(assetPath, true, changeListNumber))
            {
                return false;
            }

            // Parse metadata file
            if (!File.Exists(datFilePath))
            {
                return false;
            }

            // A name table at the data file's path plus .nametable is synced only when it exists
            // as an asset; if it exists but cannot be synced, the update fails.
            var nameTablePath = datFilePath + ".nametable";
            if (assetManager.ExistsAsAsset(nameTablePath, false) && !assetManager.GetLatest(nameTablePath, true, changeListNumber))
            {
                return false;
            }

            MetadataFile metadataFile;
            // Any exception while parsing becomes a false result, which Run reports as an update
            // failure.
            try
            {
                metadataFile = new MetadataFile(datFilePath, bigEndian, schemaPath);
            }
            catch (Exception)
            {
                return false;
            }

            // Parse the asset folder to get directory structure
            var rootNode = BuildDataTree(metadataFile, assetPath);
            // Only the top-level folders under the asset path become CSV columns; a folder seen
            // for the first time gets a new list with an empty value for each earlier row.
            foreach(TreeNode<ObjectSizeInfo> child in rootNode.Children)
            {
                var folderName = child.Data.Name;
                var folderSize = child.Data.Size;
                if (!folderSizes.ContainsKey(folderName))
                {
                    // Example: after 3 earlier rows, a new folder X gets three empty strings and
                    // then this run's size, so its value lines up with the fourth timestamp.
                    folderSizes[folderName] = Enumerable.Repeat(string.Empty, rowTimestamps.Count).ToList();
                }
                folderSizes[folderName].Add(folderSize.ToString(CultureInfo.InvariantCulture));
            }

            // One timestamp per successful update, in yy-MM-dd HH:mm:ss form, which LoadData later
            // reads back from column 0.
            rowTimestamps.Add(runTimeStamp.ToString("yy-MM-dd HH:mm:ss"));

            return true;
        }

        /// <summary>
        /// Recursively mirrors the asset folder: subfolders first, then the .xml files in each
        /// folder, each one becoming a child of parent. A folder's size is the sum of its
        /// children's sizes, and a file's size is the sum of its objects. The first call, with no
        /// parent, makes a root node whose Data stays default and returns it; UpdateData reads only
        /// the root's children.
        /// </summary>
        private TreeNode<ObjectSizeInfo> BuildDataTree(MetadataFile metadataFile, string path, 
            TreeNode<ObjectSizeInfo> parent = null)
        {
            if (parent == null)
            {
                var root = new TreeNode<ObjectSizeInfo>(null);
                return BuildDataTree(metadataFile, path, root);
            }

            foreach (string directory in Directory.GetDirectories(path))
            {
                // The name is taken after the last separator: the listing joins the backslashed
                // asset path and the folder name with the platform's separator.
                string name = directory.Substring(directory.LastIndexOfAny(new[] { '\\', '/' }) + 1);

                var node = new TreeNode<ObjectSizeInfo>(parent);
                parent.Children.Add(node);
                // The recursion must finish before the sum below, because each child's Data is set
                // only after its own subtree is built.
                BuildDataTree(metadataFile, directory, node);

                uint size = node.Children.Aggregate(0U, (current, childNode) => current + childNode.Data.Size);
                var info = new ObjectSizeInfo { Name = name, Size = size };
                node.Data = info;
            }

            foreach (string file in Directory.GetFiles(path, "*.xml"))
            {
                var name = Path.GetFileNameWithoutExtension(file);

                var node = new TreeNode<ObjectSizeInfo>(parent);
                parent.Children.Add(node);
                AddObjects(file, node, metadataFile);

                uint size = node.Children.Aggregate(0U, (current, childNode) => current + childNode.Data.Size);
                var info = new ObjectSizeInfo { Name = name, Size = size };
                node.Data = info;
            }

            return parent;
        }

        /// <summary>
        /// Adds one child for each element directly under the XML root, named by its name
        /// attribute. An object absent from the parsed data file's ObjectLookup counts as size 0
        /// and adds nothing to file or folder totals.
        /// </summary>
        private void AddObjects(string fileName, TreeNode<ObjectSizeInfo> parent, MetadataFile metadataFile)
        {
            XDocument doc = XDocument.Load(fileName);

            foreach (XElement element in doc.Root.Elements())
            {
                var node = new TreeNode<ObjectSizeInfo>(parent);
                string objectName = element.Attribute("name").Value;
                parent.Children.Add(node);

                uint size = 0;
                if (metadataFile.ObjectLookup.ContainsKey(objectName))
                {
                    size = metadataFile.ObjectLookup[objectName].Size;
                }
                var info = new ObjectSizeInfo { Name = objectName, Size = size };
                node.Data = info;
            }
        }

        // Load the object size report CSV file into memory for the specified type, stored as class members
        private bool LoadData(string typeName, string platform)
        {
            // The path is the report folder, then the platform subfolder, then the type name with
            // .csv, such as GAME.csv.
            var filePath = Path.Combine(objectSizeReportPath, platform, typeName);
            filePath += ".csv";

            // Initialise class members in case data source for this object type doesn't exist yet
            rowTimestamps = new List<string>();
            folderNames = new List<string>();
            folderSizes = new Dictionary<string, IList<string>>();

            // A missing CSV leaves the fields empty and counts as success, so the first report for
            // a type and platform starts from nothing.
            if (!File.Exists(filePath))
            {
                return true;
            }
            
            using (var sr = new StreamReader(filePath))
            {
                string line;
                var isFirstLine = true;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == string.Empty)
                    {
                        continue;
                    }

                    // Example: header Timestamp,A,B gives folderNames A and B; the row ts,120,,
                    // then adds ts to rowTimestamps, 120 to A and an empty value to B, and drops
                    // its fourth token at column 3.
                    var lineTokens = line.Split(',');
                    var column = 0;
                    foreach (string token in lineTokens)
                    {
                        if (isFirstLine)
                        {
                            // Column 0 of the header is the Timestamp label, not a folder.
                            if(column > 0)
                            {
                                folderNames.Add(token);
                                folderSizes[token] = new List<string>();
                            }
                        }
                        else
                        {
                            if (column == 0)
                            {
                                rowTimestamps.Add(token);
                            }
                            else
                            {
                                // Empty cells of the header's columns are stored too, so each
                                // value keeps its row; the empty cell after a row's trailing comma
                                // is skipped.
                                if (!string.IsNullOrEmpty(token) || column <= folderNames.Count)
                                {
                                    string folder = folderNames[column - 1];
                                    folderSizes[folder].Add(token);
                                }
                            }
                        }
                        column++;
                    }

                    isFirstLine = false;
                }
            }
            
            return true;
        }

        // Save the contents of the object size report class members to CSV format on disk
        private bool SaveData(string typeName, string platform)
        {
            var activeDataFolder = Path.Combine(objectSizeReportPath, platform);
            var filePath = Path.Combine(activeDataFolder, typeName);
            filePath += ".csv";
            // This changelist is either submitted, when the CSV is new or changed, or deleted
            // below.
            var changelist = assetManager.CreateChangeList(string.Format("[Commit Watcher] Metadata object size report for {0}", typeName));

            // An existing CSV that is already an asset is checked out before it is overwritten;
            // for a new CSV, the platform folder is created here and the file is marked for add
            // after writing.
            if (File.Exists(filePath))
            {
                if (assetManager.ExistsAsAsset(filePath, false))
                {
                    changelist.CheckoutAsset(filePath, true);
                }
            }
            else
            {
                if (!Directory.Exists(activeDataFolder))
                {
                    Directory.CreateDirectory(activeDataFolder);
                }
            }

            using (var sw = new StreamWriter(filePath, false))
            {
                // Write first line with the folder names
                sw.Write("Timestamp,");
                // Columns follow folderSizes.Keys, not folderNames. The header has no trailing
                // comma while each data row does, and LoadData accepts both shapes.
                sw.WriteLine(string.Join(",", folderSizes.Keys));

                // Write the data for each folder on each time stamp
                int rows = folderSizes.Values.Select(values => values.Count).Concat(new[] { 0 }).Max();
                for (int i = 0; i < rows; i++)
                {
                    sw.Write(string.Format("{0},", rowTimestamps[i]));
                    foreach (IList<string> values in folderSizes.Values)
                    {
                        // A list shorter than the row count leaves an empty cell between the
                        // commas, which keeps later columns in place.
                        if (values.Count > i)
                        {
                            sw.Write(values[i]);
                        }
                        sw.Write(",");
                    }
                    sw.WriteLine();
                }
            }

            if (!assetManager.ExistsAsAsset(filePath, false))
            {
                changelist.MarkAssetForAdd(filePath);
            }

            // Reverting unchanged files drops a checked-out CSV whose content is the same, so an
            // identical report submits nothing.
            changelist.RevertUnchanged();

            // If the CSV file is still in the changelist do edit and add operations, check it in
            if (changelist.Assets.Any())
            {
                if (!changelist.Submit())
                {
                    return false;
                }
            }
            else
            {
                // Nothing is left to submit, so the empty changelist is deleted.
                changelist.Delete();
            }

            return true;
        }

        /// <summary>
        /// Finds the type's metadata file settings, then the first metadata type with the same Type
        /// compared upper-case, and joins that type's first object definition's DefinitionsFile to
        /// objectXmlPath. If that first definition has no file, null is returned without trying
        /// later types.
        /// </summary>
        private string GetSchemaPath(string typeName)
        {
            var metadataFileSettings = GetMetadataFileSettings(typeName);

            if (metadataFileSettings != null)
            {
                var metadataType = metadataFileSettings.Type.ToUpper();
                foreach (audMetadataType type in settings.MetadataTypes)
                {
                    if (type.Type.ToUpper() == metadataType)
                    {
                        audObjectDefinition objectDef = type.ObjectDefinitions.FirstOrDefault();
                        if (objectDef != null && !string.IsNullOrEmpty(objectDef.DefinitionsFile))
                        {
                            return Path.Combine(objectXmlPath, objectDef.DefinitionsFile);
                        }

                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Example: a DataPath of Objects/Game becomes objectXmlPath\Objects\Game\ after trimming,
        /// turning forward slashes into backslashes and adding the trailing backslash.
        /// </summary>
        private string GetAssetPath(string typeName)
        {
            var metadataFileSettings = GetMetadataFileSettings(typeName);

            if (metadataFileSettings != null)
            {
                var assetPath = Path.Combine(objectXmlPath, metadataFileSettings.DataPath);
                assetPath = assetPath.Trim().Replace('/', '\\');
                if (!assetPath.EndsWith("\\"))
                {
                    assetPath += "\\";
                }
                return assetPath;
            }

            return null;
        }

        /// <summary>
        /// Matches the first settings entry whose OutputFile, without folder or extension and
        /// upper-cased, equals the upper-cased type name; entries without an OutputFile are
        /// skipped.
        /// </summary>
        private audMetadataFile GetMetadataFileSettings(string typeName)
        {
            var upperCaseTypeName = typeName.ToUpper();
            foreach (audMetadataFile file in settings.MetadataFiles)
            {
                if (string.IsNullOrEmpty(file.OutputFile))
                    continue;

                var outputFile = Path.GetFileNameWithoutExtension(file.OutputFile).ToUpper();
                if (outputFile == upperCaseTypeName)
                {
                    return file;
                }
            }

            return null;
        }
        
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly Settings settings;
        private readonly IAssetManager assetManager;
        private readonly string objectXmlPath;
        private string objectSizeReportPath;
        /// <summary>
        /// Header folder order, used only to map row columns to folders while LoadData parses.
        /// </summary>
        private IList<string> folderNames;
        private IList<string> rowTimestamps;
        /// <summary>
        /// Each folder's list is index-aligned with rowTimestamps, with empty strings filling the
        /// rows where that folder had no value.
        /// </summary>
        private IDictionary<string, IList<string>> folderSizes;
        private DateTime runTimeStamp;
        /// <summary>
        /// Upper-case type names, compared with the upper-cased name from GetTypeNameFromPath.
        /// </summary>
        private readonly string[] typesToProcess = { "GAME", "SOUNDS", "OPTAMP", "DYNAMIX" };

        /// <summary>
        /// Name and size of one tree node; folder and file nodes carry the sum of their children's
        /// sizes.
        /// </summary>
        public struct ObjectSizeInfo
        {
            public string Name { get; set; }
            public uint Size { get; set; }
        }
    }
}
