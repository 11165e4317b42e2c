/*
 * Builds an HTML email that reports how wave slot sizes changed in a committed change list, for
 * each affected platform. Run reads the committer, writes the mail header and calls
 * DescribeWaveslotChanges. That method picks platforms from the changed file paths and fills the
 * two shared path dictionaries through InitPaths, which must run before GetLatestData and
 * GenerateMetadata read them. It then syncs data at the change list, rebuilds and submits audio
 * config metadata, and compares freshly generated wave slot XML with the copy saved by the
 * previous run. The report goes out only when some slot changed, and slot size limit breaches are
 * mailed separately.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static CommitWatcher.Data.WaveSlot;
using static CommitWatcher.Data.P4ChangeList;
using NLog;
using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Both dictionaries are cleared and refilled by InitPaths on every run, so they only hold
    /// paths for the platforms of the most recent run.
    /// </summary>
    public class WaveslotReport
    {
        private readonly Settings settings;
        private readonly IAssetManager assetManager;
        /// <summary>
        /// Keyed by upper-case platform tag. The value is the full local path of the versioned
        /// audioconfig.dat file built by GetAudioConfigPath.
        /// </summary>
        private readonly IDictionary<string, string> audioConfigPaths;
        /// <summary>
        /// Uses the same keys as audioConfigPaths, and each value is that audio config path with
        /// ".nametable" appended.
        /// </summary>
        private readonly IDictionary<string, string> nameTablePaths;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public WaveslotReport(Settings settings, IAssetManager assetManager)
        {
            this.settings = settings;
            this.assetManager = assetManager;

            audioConfigPaths = new Dictionary<string, string>();
            nameTablePaths = new Dictionary<string, string>();
        }

        /// <summary>
        /// An empty recipient list ends the run before anything is read or synced. Every exception
        /// below is logged and swallowed, so a failed run sends no report and does not throw to the
        /// caller.
        /// </summary>
        public void Run(string filePath, ChangeList changeList, IList<MailAddress> mailAddresses)
        {
            if (!mailAddresses.Any())
                return;

            logger.Info("Running waveslot report on " + filePath);

            try
            {
                var fileStream = new StreamReader(filePath);
                // Only the first line of the file is read, and the text before its first colon is
                // taken as the committer, e.g. "user1:workspace" gives "user1".
                var line = fileStream.ReadLine().Split(':');
                fileStream.Close();

                var username = line[0];
                // Don't send email if the committer is the watcher's own user
                if (username.ToUpper() != settings.P4User.ToUpper())
                {
                    var sb = new StringBuilder();

                    // Recipients and subject are set now, but the body is only attached once the
                    // changes have been described and found non-empty.
                    var msg = new MailMessage
                              {
                                  From = settings.From,
                                  Subject = string.Format("[{0}] Rave Commit by {1}", settings.Project, username),
                                  IsBodyHtml = true
                              };

                    foreach (var address in mailAddresses)
                    {
                        msg.To.Add(address);
                    }

                    sb.AppendLine("<html>");
                    sb.AppendLine("<header>");

                    // add some style to the report
                    sb.AppendLine("<style type=\"text/css\">");
                    sb.AppendLine("<!--");
                    sb.AppendLine("body, table");
                    sb.AppendLine("{");
                    sb.AppendLine("font: 11px/24px Verdana, Arial, Helvetica, sans-serif;");
                    sb.AppendLine("}");
                    sb.AppendLine("div.indented");
                    sb.AppendLine("{");
                    sb.AppendLine("padding-left: 50pt;");
                    sb.AppendLine("padding-right: 50pt;");
                    sb.AppendLine("}");
                    sb.AppendLine("table");
                    sb.AppendLine("{");
                    sb.AppendLine("border-collapse: collapse;");
                    sb.AppendLine("margin: 8px 0px;");
                    sb.AppendLine("}");
                    sb.AppendLine("table td, table th");
                    sb.AppendLine("{");
                    sb.AppendLine("padding: 2px 15px;");
                    sb.AppendLine("}");
                    sb.AppendLine("table th");
                    sb.AppendLine("{");
                    sb.AppendLine("border-top: 1px solid #FB7A31;");
                    sb.AppendLine("border-bottom: 1px solid #FB7A31;");
                    sb.AppendLine("background: #FFC;");
                    sb.AppendLine("font-weight: bold;");
                    sb.AppendLine("}");
                    sb.AppendLine("table td");
                    sb.AppendLine("{");
                    sb.AppendLine("border-bottom: 1px solid #CCC;");
                    sb.AppendLine("padding: 0 0.5em;");
                    sb.AppendLine("}");
                    sb.AppendLine("-->");
                    sb.AppendLine("</style>");

                    sb.AppendLine("</header>");
                    sb.AppendLine("<body>");

                    // The change list header and comment are inserted as they are, above the
                    // per-platform tables that DescribeWaveslotChanges appends.
                    sb.AppendLine("<p>");
                    sb.AppendLine("<strong>" + changeList.Header + "</strong>");
                    sb.AppendLine("</p>");

                    sb.AppendLine("<p>");
                    sb.AppendLine(changeList.Comment);
                    sb.AppendLine("</p>");

                    bool changes;
                    // The method returns false if syncing, the metadata build or the diff fails,
                    // and the mail is dropped. Otherwise changes is true when at least one
                    // platform produced slot changes.
                    if (!DescribeWaveslotChanges(filePath, changeList, sb, mailAddresses, out changes))
                    {
                        logger.Error("Failed to describe wave slot changes");
                        return;
                    }

                    // Don't send an email if there are no relevant changes
                    if (!changes)
                        return;

                    // The closing tags are only written on the path that actually sends the mail.
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");

                    msg.Body = sb.ToString();

                    // Create an instance of the STMPClient object and just set the hostname
                    using (var smtpClient = new SmtpClient(settings.SmtpHost))
                    {
                        // Send the email off...
                        smtpClient.Send(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// A null document yields an empty list. The method walks the children of the WaveSlots
        /// root and keeps only Slot elements, reading Name, the value attribute of MaxHeaderSize
        /// and the value attribute of Size. Other tags are ignored, and a missing tag leaves that
        /// field at its default.
        /// </summary>
        private static List<WaveslotInfo> ParseWaveslots(XDocument doc)
        {
            var slots = new List<WaveslotInfo>();

            if (doc == null)
                return slots;

            var waveSlots = doc.Element("WaveSlots");

            var slotsElements = waveSlots.Elements();

            foreach (var element in slotsElements)
            {
                // Ignore irrelevant elements
                if (! element.Name.LocalName.Equals("Slot"))
                    continue;

                var waveslotInfo = new WaveslotInfo();

                var infoElements = element.Elements();

                foreach (var infoElement in infoElements)
                {
                    var tagName = infoElement.Name.LocalName;

                    switch (tagName)
                    {
                        case "Name":
                            waveslotInfo.Name = infoElement.Value;
                            break;

                        case "MaxHeaderSize":
                            // int.Parse throws on a malformed number. In the report path that
                            // exception is caught by the diff step, which then returns false.
                            waveslotInfo.HeaderSizeBytes = int.Parse(infoElement.Attribute("value").Value);
                            break;

                        case "Size":
                            waveslotInfo.SizeBytes = int.Parse(infoElement.Attribute("value").Value);
                            break;
                    }
                }

                slots.Add(waveslotInfo);
            }

            return slots;
        }

        /// <summary>
        /// A slot present only in oldSlots becomes Deleted, and one present in both with a
        /// different size or header becomes Existing. A slot present only in newSlots becomes New.
        /// Unchanged slots produce no entry. Changed and deleted entries come first in old order,
        /// then added entries in new order.
        /// </summary>
        private static IEnumerable<WaveslotChange> ComputeWaveslotChanges(IEnumerable<WaveslotInfo> oldSlots, IEnumerable<WaveslotInfo> newSlots)
        {
            var slotChanges = new List<WaveslotChange>();

            // Find the changed and deleted slots
            foreach (var oldSlot in oldSlots)
            {
                // Slots are matched by exact, case-sensitive name through FindSlot, which is a
                // linear scan, so the comparison grows with old count times new count.
                var newSlot = FindSlot(newSlots, oldSlot.Name);

                // Handle deleted slots
                if (!newSlot.HasValue)
                {
                    // Deltas are the negated old values, e.g. an old slot of size 200 and header
                    // 16 gives -200 and -16. SizeBytes is left at its default because the slot no
                    // longer exists.
                    var changeSlot = new WaveslotChange
                    {
                        SlotName = oldSlot.Name,
                        HeaderSizeDeltaBytes = -oldSlot.HeaderSizeBytes,
                        SizeDeltaBytes = -oldSlot.SizeBytes,
                        State = WaveslotChange.ChangeState.Deleted
                    };

                    slotChanges.Add(changeSlot);
                }
                else
                {
                    var foundSlot = newSlot.Value;

                    // Find changed slots
                    if (foundSlot.SizeBytes != oldSlot.SizeBytes || foundSlot.HeaderSizeBytes != oldSlot.HeaderSizeBytes)
                    {
                        var changeSlot = new WaveslotChange
                        {
                            SlotName = oldSlot.Name,
                            HeaderSizeDeltaBytes = foundSlot.HeaderSizeBytes - oldSlot.HeaderSizeBytes,
                            SizeDeltaBytes = foundSlot.SizeBytes - oldSlot.SizeBytes,
                            State = WaveslotChange.ChangeState.Existing,
                            SizeBytes = foundSlot.SizeBytes
                        };

                        slotChanges.Add(changeSlot);
                    }
                }
            }

            // Find the added slots
            foreach (var newSlot in newSlots)
            {
                var foundSlot = FindSlot(oldSlots, newSlot.Name);

                if (!foundSlot.HasValue)
                {
                    // For an added slot the deltas equal its full size and header, since it grows
                    // from nothing.
                    var changeSlot = new WaveslotChange
                    {
                        SlotName = newSlot.Name,
                        HeaderSizeDeltaBytes = newSlot.HeaderSizeBytes,
                        SizeDeltaBytes = newSlot.SizeBytes,
                        SizeBytes = newSlot.SizeBytes,
                        State = WaveslotChange.ChangeState.New
                    };

                    slotChanges.Add(changeSlot);
                }
            }

            return slotChanges;
        }

        /// <summary>
        /// Returns the first slot with the exact name, so with duplicate names the earlier one
        /// wins. Returns null when nothing matches.
        /// </summary>
        private static WaveslotInfo? FindSlot(IEnumerable<WaveslotInfo> slots, string name)
        {
            foreach (var slot in slots.Where(slot => slot.Name.Equals(name)))
            {
                return slot;
            }

            return null;
        }

        /// <summary>
        /// Maps a change state to the label shown in the Action column. Any other state gives an
        /// empty cell.
        /// </summary>
        private static string GetActionFromState(WaveslotChange.ChangeState state)
        {
            switch (state)
            {
                case WaveslotChange.ChangeState.Existing:
                    return "Modified";

                case WaveslotChange.ChangeState.New:
                    return "Added";

                case WaveslotChange.ChangeState.Deleted:
                    return "Deleted";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Collects platforms from the changed files, resolves and syncs their paths, then handles
        /// each platform in turn: regenerate metadata, diff the slots and append a table. Returns
        /// false to abort the whole report. newChanges is true only if some platform reported slot
        /// changes.
        /// </summary>
        private bool DescribeWaveslotChanges(string filePath, ChangeList changeList, StringBuilder sb, IList<MailAddress> mailAddresses, out bool newChanges)
        {
            // Default output variable
            newChanges = false;

            // Store the platforms we need to check in a set
            var platformsToParse = new HashSet<string>();

            // Figure out which platforms to check
            foreach (var file in changeList.Files)
            {
                var fileName = file.File.ToUpper();

                // Any changed path containing WAVESLOTSETTINGS.XML, in any case, selects every
                // configured platform, since that settings file is not tied to one platform.
                if (fileName.Contains("WAVESLOTSETTINGS.XML"))
                {
                    // We don't know which platform this change was for, so describe all of them
                    foreach (var platform in settings.Platforms)
                        platformsToParse.Add(platform.ToUpper());
                    continue;
                }

                // Otherwise a platform is selected when its upper-cased tag appears anywhere in
                // the upper-cased path. Matching is by substring, not by path segment.
                foreach (var platform in settings.Platforms)
                {
                    if (fileName.Contains(platform.ToUpper()))
                        platformsToParse.Add(platform.ToUpper());
                }
            }

            // InitPaths must run before GetLatestData, which reads the per-platform audio config
            // and name table paths from the dictionaries it fills.
            if (!InitPaths(platformsToParse))
                return false;

            // The change list number is the bare file name of the report file, e.g. a file named
            // 12345 gives "12345". It is used as the sync point for every asset fetch and for the
            // metadata build.
            var changeListNumber = Path.GetFileName(filePath);

            if (!GetLatestData(changeListNumber, platformsToParse))
                return false;

            foreach (var platform in platformsToParse)
            {
                // A platform the project settings do not know is skipped with a warning instead of
                // failing the run. Setting it also makes it the current platform for the steps
                // below.
                if (!settings.ProjectSettings.SetCurrentPlatformByTag(platform))
                {
                    // If we're unable to find a platform setting for a platform we skip it and continue with the others, since we may be
                    // generating data for previous changes, which do not have the platform installed yet
                    logger.Warn("Failed to set platform by tag: " + platform);
                    continue;
                }

                var newDocPath = audioConfigPaths[platform];

                if (string.IsNullOrEmpty(newDocPath))
                {
                    return false;
                }

                // After the sync, a platform whose audio config file is missing locally is skipped
                // rather than aborting the other platforms.
                if (!File.Exists(newDocPath))
                {
                    logger.Warn("Failed to find audio config file: " + newDocPath);
                    continue;
                }

                // Generate metadata for the new change-list
                if (!GenerateMetadata(platform, changeListNumber))
                    return false;
                
                // Get the new waveslot data and compare it to what we already have.
                var prettyName = Utils.MakePrettyFileName(newDocPath);

                bool hasChanges;
                if (!DescribeWaveslotChanges(platform, newDocPath, prettyName, sb, mailAddresses, out hasChanges))
                    return false;

                // The values are ORed, so a single platform with changes is enough for Run to send
                // the email.
                newChanges |= hasChanges;
            }
            
            return true;
        }

        /// <summary>
        /// Fetches, at the given change list, every input the metadata build and wave slot
        /// generator need: the built wave data for each platform, then the shared config,
        /// definitions, asset build and wave slot settings. The per-platform audio config and name
        /// tables come last. Any failed fetch returns false, except the project settings sync.
        /// </summary>
        private bool GetLatestData(string changeListNumber, IEnumerable<string> platforms)
        {
            foreach (var platform in platforms)
            {
                // The {platform} token is replaced case-insensitively, e.g. "x:/{Platform}/built"
                // with PC gives "x:/PC/built".
                var builtWavePath = Regex.Replace(settings.BuiltWavePath, "{platform}", platform, RegexOptions.IgnoreCase);
                if (!assetManager.GetLatest(builtWavePath, false, changeListNumber))
                {
                    logger.Error("Failed to get latest briralia data: " + builtWavePath);
                    return false;
                }
            }
            
            // We don't really care what we get here, but there must always be a local copy or the metadata compiler build might break
            assetManager.GetLatest(settings.ProjectSettingsPath.Replace("d:", "x:"), false);
            
            // IMPORTANT! Get everything we need from Perforce to regenerate the metadata at the current change-list, before doing anything else.
            if (!assetManager.GetLatest(settings.AudioConfigDataPath, false, changeListNumber))
            {
                logger.Error("Failed to get latest audio config data: " + settings.AudioConfigDataPath);
                return false;
            }

            if (!assetManager.GetLatest(settings.AudioDefinitionsPath, false, changeListNumber))
            {
                logger.Error("Failed to get latest audio definitions data: " + settings.AudioDefinitionsPath);
                return false;
            }

            if (!assetManager.GetLatest(settings.AssetBuildPath, false, changeListNumber))
            {
                logger.Error("Failed to get latest asset build data: " + settings.AssetBuildPath);
                return false;
            }

            if (!assetManager.GetLatest(settings.WaveSlotSettingsPath, false, changeListNumber))
            {
                logger.Error("Failed to get latest waveslot settings file: " + settings.WaveSlotSettingsPath);
                return false;
            }

            foreach (var platform in platforms)
            {
                // Only platforms that InitPaths filled are fetched, so the sync of each audio
                // config matches the paths later used by GenerateMetadata.
                if (audioConfigPaths.ContainsKey(platform))
                {
                    if (!assetManager.GetLatest(audioConfigPaths[platform], false, changeListNumber))
                    {
                        logger.Error("Failed to get latest audio config path: " + audioConfigPaths[platform]);
                        return false;
                    }
                }
            }

            foreach (var platform in platforms)
            {
                if (nameTablePaths.ContainsKey(platform))
                {
                    // A name table is only synced if it already exists as an asset, so a table the
                    // build has not created yet does not fail the run.
                    if (assetManager.ExistsAsAsset(nameTablePaths[platform], true) && !assetManager.GetLatest(nameTablePaths[platform], false, changeListNumber))
                    {
                        logger.Error("Failed to get latest name table path: " + nameTablePaths[platform]);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false at the first platform whose path cannot be resolved. The dictionaries then
        /// hold only the platforms handled before it.
        /// </summary>
        private bool InitPaths(IEnumerable<string> platforms)
        {
            audioConfigPaths.Clear();
            nameTablePaths.Clear();

            foreach (var platform in platforms)
            {
                string path = GetAudioConfigPath(platform);

                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                audioConfigPaths[platform] = path;
                // Example: ".../audioconfig.dat12" gives ".../audioconfig.dat12.nametable".
                nameTablePaths[platform] = path + ".nametable";
            }

            return true;
        }

        /// <summary>
        /// The version attribute of the TypeDefinitions root in the simple types definitions file
        /// is appended to the file name, e.g. version "12" gives "audioconfig.dat12" under the
        /// platform's runtime config folder. Returns null if the element or attribute is missing. A
        /// missing or unreadable XML file throws, and the exception reaches Run's catch.
        /// </summary>
        private string GetAudioConfigPath(string platform)
        {
            var simpleTypeDefinitionsPath = assetManager.GetLocalPath(settings.SimpleTypesDefinitionsPath);

            var simpleTypesDefinitionsDoc = XDocument.Load(simpleTypeDefinitionsPath);
            var typeDefinitions = simpleTypesDefinitionsDoc.Element("TypeDefinitions");

            if (typeDefinitions == null)
            {
                logger.Error("Failed to find TypeDefinitions element in XML: " + simpleTypeDefinitionsPath);
                return null;
            }

            var attr = typeDefinitions.Attribute("version");

            if (attr == null)
            {
                logger.Error("Failed to find version attribute in TypeDefinitions Element: " + simpleTypeDefinitionsPath);
                return null;
            }

            var version = attr.Value;

            // Find the configured audioConfig path
            var runtimeConfigPath = Regex.Replace(settings.RuntimeConfigPath, "{platform}", platform, RegexOptions.IgnoreCase);
            // The configured runtime path, with the platform substituted, is mapped to a local
            // folder by the asset manager before the file name is combined.
            var expandedConfigPath = assetManager.GetLocalPath(runtimeConfigPath);

            // Append the audioconfing filename along with the version
            return Path.Combine(expandedConfigPath, "audioconfig.dat" + version);
        }

        /// <summary>
        /// Every path out of this method either submits, deletes or reverts the change list it
        /// creates. The existing audio config and name table are checked out, the compiler runs, a
        /// new audio config is marked for add, untouched files are reverted, and the list is
        /// submitted if anything is left or deleted otherwise. A failed submit only logs a warning
        /// and still returns true.
        /// </summary>
        private bool GenerateMetadata(string platform, string changeListSyncAt)
        {
            // Get the new xml file path
            var newDocPath = audioConfigPaths[platform];
            var nameTablePath = nameTablePaths[platform];

            // VERY IMPORTANT! Create a CL and make sure it's gone at the end by at least marking it for revert.
            var generatedMetadataCl = assetManager.CreateChangeList(settings.Project + "  " + platform + " AudioConfig Data Build @ CL " + changeListSyncAt);

            // Records whether the audio config must be marked for add after the build creates it,
            // since a file that is not yet an asset cannot be checked out.
            var doesntExistYet = false;

            // If the file already exists, check it out.
            if (assetManager.ExistsAsAsset(newDocPath, false))
            {
                // VERY IMPORTANT! We need to make sure we have the required files because the file isn't checked in yet.
                if (generatedMetadataCl.CheckoutAsset(newDocPath, true) == null)
                {
                    logger.Error("Failed to checkout audio config file: " + newDocPath);
                    generatedMetadataCl.Revert(true, false);
                    return false;
                }
            }
            else
            {
                doesntExistYet = true;
            }

            // The name table is checked on the local disk rather than as an asset, and is only
            // checked out when it is already present.
            if (File.Exists(nameTablePath))
            {
                if (generatedMetadataCl.CheckoutAsset(nameTablePath, true) == null)
                {
                    logger.Error("Failed to checkout audio config nametable file: " + nameTablePath);
                    generatedMetadataCl.Revert(true, false);
                    return false;
                }
            }

            // If we complain that we failed to run the metadata build, we need to revert and delete the Perforce CL!
            if (!RunMetadataBuild(platform, changeListSyncAt))
            {
                generatedMetadataCl.Revert(true, false);
                return false;
            }

            // Add the file to the CL
            if (doesntExistYet)
            {
                generatedMetadataCl.MarkAssetForAdd(newDocPath);
            }

            // Revert unchanged - we don't care about these
            generatedMetadataCl.RevertUnchanged();

            // Submit the CL if there's anything in it. Otherwise delete it, because we don't really care if there's nothing to add/edit.
            if (generatedMetadataCl.Assets.Any())
            {
                if (!generatedMetadataCl.Submit())
                {
                    logger.Warn("Failed to commit pending change list " + generatedMetadataCl.NumberAsString);
                }
            }
            else
            {
                generatedMetadataCl.Delete();
            }

            return true;
        }

        /// <summary>
        /// Runs the metadata compiler from its own folder and waits for it to finish. The result
        /// depends only on the exit code: 0 returns true. The XML counters in stdout only decide
        /// whether the output is logged as info or as an error. A failure to start the process
        /// returns false.
        /// </summary>
        private bool RunMetadataBuild(string platform, string changeListNumber)
        {
            var localPath = assetManager.GetLocalPath(settings.MetadataCompilerExePath);

            // The MetaDataTargetLib reader doesn't appreciate it when the path is relative to the working path
            //          -  so it will go looking in the wrong place.  This is easier to fix here than find 
            //              out why it doesnt work.  
            var projectSettingsPath = settings.ProjectSettingsPath;
            // A settings path under the working path is made relative to it, case-insensitively.
            // Example: working path "x:/proj/" and "x:/proj/tools/settings.xml" give
            // "tools/settings.xml".
            if (projectSettingsPath.ToUpper().StartsWith(settings.WorkingPath.ToUpper()))
            {
                projectSettingsPath = projectSettingsPath.Substring(settings.WorkingPath.Length);
            }

            // Example: "-project tools/settings.xml -metadata AUDIOCONFIG -platform PC
            // -workingpath x:/proj/ -logformat XML -cl 12345 -runtimemode dev".
            string arguments =
                string.Format("-project {0} -metadata AUDIOCONFIG -platform {1} -workingpath {2} -logformat XML -cl {3} -runtimemode dev", projectSettingsPath, platform, settings.WorkingPath, changeListNumber);

            try
            {
                var startInfo = new ProcessStartInfo {
                                                         FileName = localPath,
                                                         WorkingDirectory = Path.GetDirectoryName(localPath),
                                                         RedirectStandardOutput = true,
                                                         RedirectStandardError = true,
                                                         UseShellExecute = false,
                                                         Arguments = arguments
                                                     };

                var childProcess = Process.Start(startInfo);

                // Stdout is read to the end before WaitForExit, so the whole output is captured
                // before the exit code is checked.
                var stdOutput = childProcess.StandardOutput.ReadToEnd().Trim();
                childProcess.WaitForExit();

                // Both counters must read zero for the output to be logged as info. This does not
                // affect the return value.
                if (stdOutput.Contains("<Exceptions>0</Exceptions>") && stdOutput.Contains("<Errors>0</Errors>"))
                {
                    logger.Info(stdOutput);
                }
                else
                {
                    logger.Error("Metadata build failed" + Environment.NewLine + stdOutput);
                }
                
                if (childProcess.ExitCode != 0)
                {
                    // Stderr is only read and logged when the exit code is non-zero.
                    logger.Info(childProcess.StandardError.ReadToEnd().Trim());
                    logger.Error("Failed to run metadata build - exit code " + childProcess.ExitCode.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to run metadata build: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The previous run's generated slots for this platform are kept in the temp folder under
        /// LocalMetadataBuild/&lt;Project&gt;/&lt;platform&gt;/waveslots.xml and serve as the
        /// baseline. The first run for a platform only saves a baseline and reports nothing. Later
        /// runs diff against it, append a table and replace the baseline with the new data.
        /// </summary>
        private bool DescribeWaveslotChanges(string platform, string newDocPath, string fileName, StringBuilder sb, IList<MailAddress> mailAddresses, out bool newChanges)
        {
            // Get the temp xml path
            var tempPath = Path.Combine(Path.GetTempPath(), "LocalMetadataBuild", settings.Project, platform, "waveslots.xml");

            // We may have no changes
            newChanges = false;

            // These checks throw rather than return false, so a missing setting surfaces through
            // Run's catch and no report is sent.
            if (string.IsNullOrEmpty(settings.SimpleTypesDefinitionsPath))
                throw new Exception("SimpleTypesDefinitionsPath is not configured");

            if (string.IsNullOrEmpty(settings.GenericBriraLiaPackListFilePath))
                throw new Exception("GenericBriraLiaPackListFilePath is not configured");

            // Big-endian is the default when no platform setting matches the tag. With several
            // matches the last one wins.
            bool bigEndian = true;
            foreach (rage.PlatformSetting settingsPlatform in settings.ProjectSettings.GetPlatformSettings())
            {
                if (settingsPlatform.PlatformTag.ToUpper().Equals(platform.ToUpper()))
                {
                    bigEndian = settingsPlatform.IsBigEndian;
                }
            }

            // Try to generate the data
            var expander = new WaveSlotDataLib.WaveSlotDataGenerator(
                assetManager.GetLocalPath(settings.SimpleTypesDefinitionsPath),
                assetManager.GetLocalPath(settings.GenericBriraLiaPackListFilePath.Replace("{platform}", platform)),
                bigEndian,
                newDocPath,
                null);

            var doc = expander.Run();
            // The limit check runs on every call, including the first one that only saves a
            // baseline, and sends its own email whether or not any slot changed.
            CheckWaveSlotSizes(doc, platform, mailAddresses);
        
            // If there is no previous data, then just save the one we just created.
            if (!File.Exists(tempPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
                
                // Ensure write permissions
                if (File.Exists(tempPath))
                {
                    var fileInfo = new FileInfo(tempPath);
                    fileInfo.IsReadOnly = false;
                }

                doc.Save(tempPath);
            }
            else
            {
                // The saved baseline is read before the new document overwrites it in the finally
                // block below.
                var oldDoc = XDocument.Load(tempPath);

                // Ensure we always copy the new file to the tempPath location, regardless if we have changes or not.
                try
                {
                    // A table is written for every platform that has a baseline, even when it has
                    // no rows. It appears in the mail whenever another platform's changes cause
                    // the report to be sent.
                    sb.AppendLine("<p>Waveslot Changes:</p>");

                    sb.AppendLine("<div class=\"indented\">");
                    sb.AppendLine("<table>");
                    sb.AppendLine("<tr>");
                    sb.AppendLine("<th>Slot Name</th>");
                    sb.AppendLine("<th>Action</th>");
                    sb.AppendLine("<th>Platform</th>");
                    sb.AppendLine("<th>File Name</th>");
                    // &#916; is the HTML entity for the Greek capital delta.
                    sb.AppendLine("<th>Size &#916;</th>"); // Delta is the Greek letter 'delta', which means 'change'
                    sb.AppendLine("<th>Header &#916;</th>"); // Delta is the Greek letter 'delta', which means 'change'
                    sb.AppendLine("</tr>");

                    // Sums the signed size deltas, e.g. +50 for one slot and -200 for another give
                    // -150.
                    var totalSizeDeltaBytes = 0;

                    var oldSlots = ParseWaveslots(oldDoc);
                    var newSlots = ParseWaveslots(doc);

                    var changes = ComputeWaveslotChanges(oldSlots, newSlots).ToList();

                    if (changes.Any())
                    {
                        newChanges = true;
                    }

                    // Output all of the changes to our string builder!
                    foreach (var change in changes)
                    {
                        totalSizeDeltaBytes += change.SizeDeltaBytes;

                        var action = GetActionFromState(change.State);

                        sb.AppendLine("<tr>");
                        sb.AppendLine("<td>" + change.SlotName + "</td>");
                        sb.AppendLine("<td>" + action + "</td>");
                        sb.AppendLine("<td>" + platform + "</td>");
                        sb.AppendLine("<td>" + fileName + "</td>");
                        // A zero delta is shown as "-", e.g. a change that only touched the header
                        // shows "-" under Size.
                        if (change.SizeDeltaBytes != 0)
                            sb.AppendLine("<td>" + Utils.FormatBytes(change.SizeDeltaBytes) + "</td>");
                        else
                            sb.AppendLine("<td>-</td>");
                        if (change.HeaderSizeDeltaBytes != 0)
                            sb.AppendLine("<td>" + Utils.FormatBytes(change.HeaderSizeDeltaBytes) + "</td>");
                        else
                            sb.AppendLine("<td>-</td>");
                        sb.AppendLine("</tr>");
                    }

                    sb.AppendLine("</table>");
                    sb.AppendLine("</div>");

                    sb.AppendLine("<p>Total <strong>" + platform + "</strong> waveslot size change: " + Utils.FormatBytes(totalSizeDeltaBytes));

                    // This total covers every new slot, not just the changed ones, and leaves out
                    // any slot named exactly "TEST".
                    var totalSizeBytes = newSlots.Where(slot => slot.Name != "TEST").Sum(slot => slot.SizeBytes);
                    sb.AppendLine("<p> Total <strong>" + platform + "</strong> waveslot size: " + Utils.FormatBytes(totalSizeBytes));
                }
                catch (Exception ex)
                {
                    // A parse or diff failure goes only to debug output and returns false, which
                    // ends the report without mail. The finally block still saves the new data.
                    Debug.WriteLine(ex.ToString());
                    return false;
                }
                finally
                {
                    // Ensure write permissions
                    if (File.Exists(tempPath))
                    {
                        var fileInfo = new FileInfo(tempPath);
                        fileInfo.IsReadOnly = false;
                    }

                    doc.Save(tempPath);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Each Slot descendant is mapped to a fileset name and looked up in the limits for the
        /// platform. Every slot whose size is above its limit adds a warning line, and all warnings
        /// go out in one email per call. A missing Name or Size, an unparsable size or a platform
        /// without configured limits throws, and that exception leaves the report run.
        /// </summary>
        private void CheckWaveSlotSizes(XDocument doc, string platform, IList<MailAddress> mailAddresses)
        {
            // If we find errors, we store them in this string
            var errors = string.Empty;

            

            var slotsElements = doc.Descendants("Slot");

            foreach (var element in slotsElements)
            {
                var name = element.Element("Name");
                if (name == null)
                {
                    throw new Exception("Failed to find Name element");
                }
                var nameValue = name.Value.ToUpper();

                // Strips trailing digits, then trailing underscores, from the upper-cased name,
                // e.g. "STREAM_12" gives "STREAM".
                var filesetName = Regex.Replace(nameValue, @"\d*$", string.Empty).TrimEnd('_');

                var sizeElement = element.Element("Size");
                if (sizeElement == null)
                {
                    throw new Exception("Failed to find Size element");
                }

                uint size;

                if (!uint.TryParse(sizeElement.Attribute("value").Value, out size))
                {
                    throw new Exception("Failed to parse Size value: " + sizeElement.Value);
                }
                // This lookup runs for every slot, so a platform without limits fails on its first
                // slot even if no slot has a limit.
                if (!settings.ProjectSettings.WaveSlotCheckerSettings.WaveSlotLimits.ContainsKey(platform.ToUpper()))
                {
                    throw new Exception("There is no Wave slot limit configured in the project settings for platform " + platform.ToUpper());
                }

                // Check each limit agaisnt this slot name
                foreach (var item in settings.ProjectSettings.WaveSlotCheckerSettings.WaveSlotLimits[platform.ToUpper()])
                {
                    // Keys are compared after upper-casing, and the first matching key decides the
                    // limit. Slots with no matching key are not checked.
                    if (item.Key.ToUpper() != filesetName) continue;

                    // Only strictly greater sizes are flagged: a size equal to the limit passes.
                    if (size > item.Value)
                    {
                        errors += "WARNING! Slot size has been exceeded. Slot: " + nameValue + " Limit: " + item.Value + " Size: " + size + Environment.NewLine;
                    }

                    break; //Once found the correct limit no need to keep iterating 
                }
            }

            // No email is sent when no slot exceeded its limit.
            if (!string.IsNullOrEmpty(errors))
            {
                errors += Environment.NewLine + "Check the Wave Slot Inspector for further info";
                var subject = string.Format("Audio Wave Slot Limit(s) Exceeded! - {0}", platform);
                EmailErrors(errors, subject, mailAddresses);
            }
        }

        /// <summary>
        /// Sends the warning text as an HTML mail to the same recipients and SMTP host as the main
        /// report. Send failures are not caught here and reach the caller's handler.
        /// </summary>
        private void EmailErrors(string errors, string subject, IEnumerable<MailAddress> mailAddresses)
        {
            var msg = new MailMessage
                          {
                              From = settings.From,
                              Subject = subject,
                              IsBodyHtml = true
                          };

            foreach (var address in mailAddresses)
            {
                msg.To.Add(address);
            }

            // Each line break becomes "<br />", so the one-warning-per-line text keeps its lines
            // in the HTML body.
            var htmlErrors = Regex.Replace(errors, "\n", "<br />");

            msg.Body = htmlErrors;

            //  Create an instance of the STMPClient object and just set the hostname
            using (var smtpClient = new SmtpClient(settings.SmtpHost))
            {
                //Send the email off...
                smtpClient.Send(msg);
            }
        }
    }
}
