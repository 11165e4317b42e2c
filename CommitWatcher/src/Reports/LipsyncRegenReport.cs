/*
 * Turns a changelist's files into a list of lipsync banks to regenerate, and emails the paths of
 * custom lipsync animations whose source wave has changed. Run screens the files by extension,
 * then WriteToLipsyncTextFile syncs the lipsync and custom animation folders and runs the wave,
 * dialogue-star and custom animation checks in turn. Each check appends bank paths to one list,
 * skipping duplicates. Only the wave check also fills the alteredCustomAnimFiles field, which Run
 * reads afterwards to build the HTML alert and clears at the end. The bank list is written to a
 * new text file and submitted in its own changelist, unless the file's content matches the depot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;
using static CommitWatcher.Data.P4ChangeList;
using rage;
using NLog;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Holds per-run state in the alteredCustomAnimFiles field, which WriteToLipsyncTextFile fills
    /// through CheckForWaveFiles and Run empties after mailing, so calls to Run must not overlap on
    /// one instance.
    /// </summary>
    public class LipsyncRegenReport
    {
        // Logger
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // Lipsync animations which were changed
        private List<string> alteredCustomAnimFiles = new List<string>();

        /// <summary>
        /// Used for syncing folders, mapping depot paths to workspace paths, running fstat requests
        /// and creating the changelist that submits the regen file.
        /// </summary>
        private readonly IAssetManager assetManager;
        private readonly Settings settings;

        public LipsyncRegenReport(Settings settings, IAssetManager assetManager)
        {
            this.assetManager = assetManager;
            this.settings = settings;
        }

        /// <summary>
        /// Reports only when at least one file is a wave, dialogue-star or custom animation; the
        /// regen file is written before the alert so the alert list is complete when it is read.
        /// </summary>
        public void Run(ChangeListFile[] clFiles, string lipsyncTextPath, IList<MailAddress> mailAddresses)
        {
            if (clFiles.Length == 0)
            {
                // No media so stop execution
                return;
            }

            // Stops before any syncing or changelist work when no relevant extension is present.
            if (!RequiresRun(clFiles))
            {
                return;
            }

            logger.Info("Running lipsync regen report");

            // Appending the current file time makes each run's regen file name distinct, e.g.
            // prefix "X/regen_" gives "X/regen_<number>.txt"; a write failure is only logged and
            // the alert step still runs.
            if (!WriteToLipsyncTextFile(clFiles, (lipsyncTextPath + DateTime.Now.ToFileTime() + ".txt")))
            {
                logger.Error("Failed to write output to lipsync text file");
            }

            // The list is non-empty only when CheckForWaveFiles found a changed wave that has a
            // matching custom animation on disk, even if writing the regen file failed afterwards.
            if (alteredCustomAnimFiles.Count() > 0)
            {
                try
                {
                    StringBuilder mailBody = new StringBuilder();

                    MailMessage message = new MailMessage
                    {
                        From = this.settings.From,
                        Subject = string.Format("Custom Lipsync Alert - WAV file or files have changed."),
                        IsBodyHtml = true
                    };
                    // Each address is added as a direct recipient; an empty list leaves the
                    // message with no recipients.
                    foreach (MailAddress mailAddress in mailAddresses)
                    {
                        message.To.Add(mailAddress);
                    }
                    // Builds a fixed HTML document with embedded styles, then appends one
                    // animation path per line.
                    mailBody.AppendLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">");
                    mailBody.AppendLine("<html>");
                    mailBody.AppendLine("<head>");
                    mailBody.AppendLine("<style type=\"text/css\">");
                    mailBody.AppendLine("<!--");
                    mailBody.AppendLine("body, table");
                    mailBody.AppendLine("{");
                    mailBody.AppendLine("font: 11px/24px Verdana, Arial, Helvetica, sans-serif;");
                    mailBody.AppendLine("}");
                    mailBody.AppendLine("div.indented");
                    mailBody.AppendLine("{");
                    mailBody.AppendLine("padding-left: 50pt;");
                    mailBody.AppendLine("padding-right: 50pt;");
                    mailBody.AppendLine("}");
                    mailBody.AppendLine("table");
                    mailBody.AppendLine("{");
                    mailBody.AppendLine("border-collapse: collapse;");
                    mailBody.AppendLine("margin: 8px 0px;");
                    mailBody.AppendLine("}");
                    mailBody.AppendLine("table td, table th");
                    mailBody.AppendLine("{");
                    mailBody.AppendLine("padding: 2px 15px;");
                    mailBody.AppendLine("}");
                    mailBody.AppendLine("table th");
                    mailBody.AppendLine("{");
                    mailBody.AppendLine("border-top: 1px solid #FB7A31;");
                    mailBody.AppendLine("border-bottom: 1px solid #FB7A31;");
                    mailBody.AppendLine("background: #FFC;");
                    mailBody.AppendLine("font-weight: bold;");
                    mailBody.AppendLine("}");
                    mailBody.AppendLine("table td");
                    mailBody.AppendLine("{");
                    mailBody.AppendLine("border-bottom: 1px solid #CCC;");
                    mailBody.AppendLine("padding: 0 0.5em;");
                    mailBody.AppendLine("}");
                    mailBody.AppendLine("-->");
                    mailBody.AppendLine("</style>");
                    mailBody.AppendLine("</head>");
                    mailBody.AppendLine("<body>");
                    mailBody.AppendLine("<p>");
                    mailBody.AppendLine("The following wave files with custom lipsync have changed and may need adjusting:");
                    mailBody.AppendLine("</p>");
                    // One anim path a line of the HTML body.
                    foreach (string alteredCustomAnimFile in alteredCustomAnimFiles) mailBody.AppendLine(alteredCustomAnimFile + "<br />");
                    mailBody.AppendLine("</body>");
                    mailBody.AppendLine("</html>");
                    message.Body = mailBody.ToString();
                    // The client is disposed after the single send; any failure while building or
                    // sending is caught below and logged, so Run never throws from the mail step.
                    using (SmtpClient client = new SmtpClient(this.settings.SmtpHost))
                    {
                        client.Send(message);
                    }
                } catch(Exception ex)
                {
                    // The full exception text is logged and the report carries on to clear its
                    // state.
                    logger.Error(ex.ToString());
                }
            }

            // Clearing here keeps paths from this run out of the next run's alert.
            alteredCustomAnimFiles.Clear();
        }

        /// <summary>
        /// Checks each file's extension case-insensitively; files without an extension never count.
        /// </summary>
        private bool RequiresRun(ChangeListFile[] clFiles)
        {
            bool wavesFound = clFiles.Select(file => Path.GetExtension(file.File)).Any(ext => !String.IsNullOrEmpty(ext) && ext.ToUpper() == ".WAV");
            bool dStarsFound = clFiles.Select(file => Path.GetExtension(file.File)).Any(ext => !String.IsNullOrEmpty(ext) && ext.ToUpper() == ".DSTAR");
            bool customAnimFilesFound = clFiles.Select(file => Path.GetExtension(file.File)).Any(ext => !String.IsNullOrEmpty(ext) && ext.ToUpper() == ".ANIM");

            // Any single match is enough; the detailed checks later decide whether a bank is
            // actually affected.
            return wavesFound || dStarsFound || customAnimFilesFound;
        }

        /// <summary>
        /// Returns true when nothing needs regenerating, when the written file matches the depot,
        /// or after a successful submit; returns false on any exception or a failed submit.
        /// </summary>
        private bool WriteToLipsyncTextFile(IEnumerable<ChangeListFile> clFiles, string path)
        {
            try
            {
                logger.Info("Lipysnc regen update path: " + path);
                List<string> banksToAdd = new List<string>();

                // Get latest for needed directories
                assetManager.GetLatest(settings.ProjectSettings.LipsyncDialogueSettings.LipsyncAnimsBaseDir, false);
                // The local copies must be current because the checks below test for files and
                // list folders in the workspace.
                assetManager.GetLatest(settings.ProjectSettings.LipsyncDialogueSettings.CustomAnimationDir, false);

                // Scripted configs with their own custom animation folder need that folder synced
                // too; empty values are skipped.
                foreach (audScriptedSpeechConfig scriptedSpeechConfig in settings.ProjectSettings.LipsyncDialogueSettings.ScriptedSpeechConfigs)
                {
                    if (!string.IsNullOrEmpty(scriptedSpeechConfig.CustomAnimationDir)) assetManager.GetLatest(scriptedSpeechConfig.CustomAnimationDir, false);
                }

                // Check for different file types
                CheckForWaveFiles(clFiles, banksToAdd, alteredCustomAnimFiles);
                // Each check runs over every file in the changelist and ignores the extensions it
                // does not handle.
                CheckForDStarFiles(clFiles, banksToAdd);
                CheckForCustomAnimFiles(clFiles, banksToAdd);
                // No file is written and no changelist is created when no bank was found.
                if(!banksToAdd.Any())
                {
                    logger.Info("No Bank with Lipsync relevant changes found. Nothing needs to be regenerated");
                    //Nothing needs to be regenerated
                    return true;
                }

                // The target depot path is mapped into the workspace, and its folder is created if
                // missing so File.Create can succeed.
                string localPath = assetManager.GetLocalPath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                FileStream fs = File.Create(localPath);
                StreamWriter sw = new StreamWriter(fs);

                // One bank path per line, in the order the checks found them.
                foreach (string bank in banksToAdd)
                {
                    sw.WriteLine(bank);
                }
                // Both writer and stream are closed before the file is added, so its content is
                // flushed to disk.
                sw.Close(); fs.Close();

                // this might fail if the file is not edited due to no new bank needing to be built
                IChangeList changeList = assetManager.CreateChangeList("Updating Lipsync Regen File");

                changeList.MarkAssetForAdd(localPath);
                // Reverting unchanged files drops the regen file when its content equals the depot
                // copy, which leaves the changelist empty.
                changeList.RevertUnchanged();

                // An empty changelist is deleted so no empty submit is attempted.
                if (!changeList.Assets.Any())
                {
                    logger.Info("Lipysnc regen report: No Lipsync changes present - update file will not be created.");
                    changeList.Delete();
                }
                else
                {
                    // The submit result becomes the method's result.
                    return changeList.Submit();
                }
            }
            catch (Exception ex)
            {
                logger.Error("Exception while generating lipsync regen file: " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Get's the project settings speech config for a wave depot path. Returns null if no ScriptedSpeechConfig found.
        /// </summary>
        /// <param name="waveDepotPath"></param>
        /// <returns></returns>
        public static audScriptedSpeechConfig GetScriptedSpeechConfigForWaveDepotPath(string waveDepotPath, Settings settings)
        {
            // Configs are tried in order and the first whose base-plus-Path, uppercased, occurs
            // anywhere in the uppercased depot path wins, so a config with a shorter Path listed
            // earlier can shadow a more specific one.
            return settings.ProjectSettings.LipsyncDialogueSettings.ScriptedSpeechConfigs
                            .FirstOrDefault(scriptedSpeechConfig =>
                                waveDepotPath.ToUpper().Contains(Path.Combine(settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir, scriptedSpeechConfig.Path).ToUpper()));
        }

        /// <summary>
        ///     Get's the project settings speech config for a wave depot path. Returns null if no AmbientSpeechConfig found.
        /// </summary>
        /// <param name="waveDepotPath"></param>
        /// <returns></returns>
        public static audAmbientSpeechConfig GetAmbientSpeechConfigForWaveDepotPath(string waveDepotPath, Settings settings)
        {
            // Same substring match as the scripted lookup but over the ambient configs.
            return settings.ProjectSettings.LipsyncDialogueSettings.AmbientSpeechConfigs
                            .FirstOrDefault(ambientSpeechConfig =>
                                waveDepotPath.ToUpper().Contains(Path.Combine(settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir, ambientSpeechConfig.Path).ToUpper()));
        }

        /// <summary>
        /// Handles waves under the waves base folder: flags changed waves that have a custom
        /// animation and adds the wave's bank to banksToAdd.
        /// </summary>
        private void CheckForWaveFiles(IEnumerable<ChangeListFile> clFiles, List<string> banksToAdd, List<string> alteredCustomAnimFiles)
        {
            foreach (var clFile in clFiles)
            {
                // Extension test is case-insensitive, so "x.wav" and "X.WAV" both pass.
                if (Path.GetExtension(clFile.File).ToUpper() != ".WAV")
                {
                    continue;
                }

                // Waves outside the configured waves base folder are ignored, matched as an
                // uppercase substring.
                if(!clFile.File.ToUpper().Contains(settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir.ToUpper()))
                {
                    continue;
                }

                // Both lookups run; when both match, the scripted config's Path and custom folder
                // take precedence below.
                audScriptedSpeechConfig scriptedSpeechConfig = GetScriptedSpeechConfigForWaveDepotPath(clFile.File, settings);
                audAmbientSpeechConfig ambientSpeechConfig = GetAmbientSpeechConfigForWaveDepotPath(clFile.File, settings);

                if (ambientSpeechConfig == null && scriptedSpeechConfig == null)
                {
                    logger.Warn("No scripted speech configuration or ambient speech configuration found for " + clFile.File);
                    logger.Warn("Please check the LipsyncSettings section in projectSettings.xml");
                    continue;
                }

                // Check for custom animations.
                string relativeWaveDir = Path.GetDirectoryName(assetManager.GetLocalPath(clFile.File)).ToUpper().Replace(assetManager.GetLocalPath(settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir).ToUpper(), "");
                string customAnimationDir = settings.ProjectSettings.LipsyncDialogueSettings.CustomAnimationDir;
                // A scripted config's own custom animation folder overrides the global one.
                if (scriptedSpeechConfig != null && !string.IsNullOrEmpty(scriptedSpeechConfig.CustomAnimationDir)) customAnimationDir = scriptedSpeechConfig.CustomAnimationDir;
                // The animation has the wave's file name with ".ANIM", e.g. "A_01.wav" maps to
                // "A_01.ANIM" in the mirrored sub-folder.
                string animPath = Path.Combine(Path.Combine(assetManager.GetLocalPath(customAnimationDir), relativeWaveDir), Path.GetFileNameWithoutExtension(clFile.File) + ".ANIM");
                if (File.Exists(animPath))
                {
                    // Custom animation exists. See if the input has changed
                    if (clFile.Revision > 1)
                    {
                        // More than one version of the file exists. Check if the filesizes are different
                        List<string> AssetManagerCmdOpts = new List<string>();
                        // "-Ol" makes fstat report the file size, which is compared between this
                        // revision and the previous one.
                        AssetManagerCmdOpts.Add("-Ol");
                        AssetManagerCmdOpts.Add(clFile.File + "#" + clFile.Revision.ToString());
                        var fileStatOutputNew = new P4RunCmdRequest("fstat", AssetManagerCmdOpts);
                        assetManager.RequestHandler.ActionRequest(fileStatOutputNew);

                        AssetManagerCmdOpts.Clear();
                        AssetManagerCmdOpts.Add("-Ol");
                        AssetManagerCmdOpts.Add(clFile.File + "#" + (clFile.Revision - 1).ToString());
                        var fileStatOutputOld = new P4RunCmdRequest("fstat", AssetManagerCmdOpts);
                        assetManager.RequestHandler.ActionRequest(fileStatOutputOld);

                        // If either request failed or returned no records, the animation is not
                        // flagged.
                        if (fileStatOutputNew.Status != RequestStatus.Failed && fileStatOutputOld.Status != RequestStatus.Failed)
                        {
                            if (fileStatOutputNew.RecordSet.Records.Length > 0 && fileStatOutputOld.RecordSet.Records.Length > 0)
                            {
                                // Only a size difference flags the animation; a content change
                                // that keeps the size is not caught.
                                if (fileStatOutputNew.RecordSet.Records[0].Fields["fileSize"] != fileStatOutputOld.RecordSet.Records[0].Fields["fileSize"])
                                {
                                    alteredCustomAnimFiles.Add(animPath);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A revision of 1 or less means the wave is new, so its existing custom
                        // animation is flagged.
                        alteredCustomAnimFiles.Add(animPath);
                    }
                }

                // Scripted wins over ambient; at least one is non-null here because the both-null
                // case continued above.
                string speechConfigPath = scriptedSpeechConfig != null ? scriptedSpeechConfig.Path : ambientSpeechConfig.Path;
                if (string.IsNullOrEmpty(speechConfigPath))
                {
                    logger.Warn("No Path attribute specified in speech configuration. Bank of file " + clFile.File + " could not be determined and won't be added to the report.");
                    continue;
                }

                // Determine bank
                var relativeSpeechConfigWaveDir = new DirectoryInfo(assetManager.GetLocalPath(settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir + (settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir.EndsWith("/") ? "" : "/") + speechConfigPath));
                // Starts from the parent of the wave's folder, so for base B, config path S and a
                // wave at B/S/A/C/D/x.wav it starts at B/S/A/C.
                DirectoryInfo waveDir = Directory.GetParent(Path.GetDirectoryName(assetManager.GetLocalPath(clFile.File)));

                // If the walk never meets the config folder, Parent eventually becomes null and
                // the exception is caught, e.g. a wave at B/S/A/x.wav starts at B/S and walks past
                // it.
                try
                {
                    // Get the bank directory from now relative speech config sub path (e.g. SCRIPT/DA/DA_1).
                    // Walk up the directory tree until the parent directory is the speech config as the base:
                    while(!waveDir.Parent.FullName.Equals(relativeSpeechConfigWaveDir.FullName))
                    {
                        // In the example, B/S/A/C steps up to B/S/A, whose parent is B/S, so the
                        // bank is B/S/A and the stored path is the uppercased "/S/A" part after
                        // removing the local base.
                        waveDir = waveDir.Parent;
                    }

                    // Get path relative to lipsync base directory path
                    string relBankPath = waveDir.FullName.ToUpper().Replace(assetManager.GetLocalPath(settings.ProjectSettings.LipsyncDialogueSettings.WavesBaseDir).ToUpper(), "");

                    // Bank paths are compared as exact uppercase strings, so each bank is listed
                    // once.
                    if (!banksToAdd.Contains(relBankPath))
                    {
                        banksToAdd.Add(relBankPath);
                    }
                }
                catch(Exception)
                {
                    // The file is skipped with a warning and the remaining files still get
                    // processed.
                    logger.Warn("Bank of file " + clFile.File + " could not be determined using " + relativeSpeechConfigWaveDir.FullName + " as base directory. Bank won't be added to the report.");
                    continue;
                }
            }
        }

        /// <summary>
        /// Adds banks for dialogue-star files whose diff against the previous revision shows a line
        /// with changed dialogue text.
        /// </summary>
        private void CheckForDStarFiles(IEnumerable<ChangeListFile> clFiles, List<string> banksToAdd)
        {
            foreach (var clFile in clFiles)
            {
                string file = clFile.File;
                if (Path.GetExtension(file).ToUpper() != ".DSTAR")
                {
                    continue;
                }

                XmlDocument doc = new XmlDocument();
                // Without a resolver, loading the document does not fetch external resources such
                // as DTDs referenced by the file.
                doc.XmlResolver = null;
                // Files the asset manager does not know as existing assets are skipped.
                if (!assetManager.ExistsAsAsset(file, false))
                {
                    continue;
                }

                // First revisions have nothing to diff against, so they add no bank.
                if (clFile.Revision > 1)
                {
                    // Update working copy in order to be able to diff it.
                    assetManager.GetLatest(file, true);

                    bool foundChange = false;

                    // Runs the command-line p4 client directly, with output captured and no
                    // window.
                    ProcessStartInfo p4DiffInfo = new ProcessStartInfo("p4");
                    p4DiffInfo.RedirectStandardOutput = true;
                    p4DiffInfo.UseShellExecute = false;
                    p4DiffInfo.CreateNoWindow = true;
                    p4DiffInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    int revNum = clFile.Revision;
                    int prevRevNum = clFile.Revision - 1;
                    // Removing double quotes keeps the path from ending the quoted argument early.
                    string quotedFile = (file ?? string.Empty).Replace("\"", string.Empty);
                    // Compares this revision with the previous one, e.g. "p4 diff2 \"f#5\"
                    // \"f#4\"".
                    p4DiffInfo.Arguments = "diff2 \"" + quotedFile + "#" + revNum.ToString() + "\" \"" + quotedFile + "#" + prevRevNum.ToString() + "\"";
                    Process p4Diff = new Process();
                    p4Diff.StartInfo = p4DiffInfo;
                    p4Diff.Start();

                    // Output is read fully before waiting, so a full output buffer cannot block
                    // the child process while this method waits on it.
                    string output = p4Diff.StandardOutput.ReadToEnd();

                    p4Diff.WaitForExit();

                    // Only "\r\n" separates lines; output with bare "\n" stays as one line.
                    string[] lines = System.Text.RegularExpressions.Regex.Split(output, "\r\n");
                    // Maps each matched filename attribute text to the first dialogue attribute
                    // text seen with it.
                    Dictionary<string, string> checkedLinesMap = new Dictionary<string, string>();
                    foreach (string line in lines)
                    {
                        Match filenameMatch = Regex.Match(line, "filename=\".*?\"");
                        Match dialogueMatch = Regex.Match(line, "dialogue=\".*?\"");
                        if (filenameMatch.Success && dialogueMatch.Success)
                        {
                            // A filename seen twice in the diff is a line present on both sides,
                            // so differing dialogue text for it means a changed line.
                            if (checkedLinesMap.ContainsKey(filenameMatch.Value))
                            {
                                // Lines that were only added or removed appear once and never set
                                // foundChange.
                                if (string.Compare(checkedLinesMap[filenameMatch.Value], dialogueMatch.Value) != 0)
                                {
                                    foundChange = true;
                                    break;
                                }
                            }
                            else
                                checkedLinesMap.Add(filenameMatch.Value, dialogueMatch.Value);
                        }
                    }

                    if (foundChange)
                    {
                        // The workspace copy was synced above, so the newest revision is parsed.
                        doc.Load(assetManager.GetLocalPath(file));
                        XmlNodeList lineNodes = doc.SelectNodes("/MissionDialogue/Conversations/Conversation/Lines/Line");
                        foreach (XmlElement line in lineNodes)
                        {
                            string filenameValue = line.GetAttribute("filename");
                            // Sound-effect lines starting with "SFX_" (any case) have no lipsync
                            // and are skipped.
                            if (filenameValue.ToUpper().StartsWith("SFX_"))
                            {
                                continue;
                            }
                            string[] filenameParts = filenameValue.Split('_');
                            if (filenameParts.Length == 0)
                            {
                                continue;
                            }
                            // The voice is the text before the first underscore, e.g.
                            // "ABC_LINE_01" gives "ABC".
                            string lineVoice = filenameParts[0];
                            bool foundSpeechConfig = false;

                            // Determine bank by starting at LipsyncAnimsBaseDir and locate directories with lineVoice name
                            foreach (audScriptedSpeechConfig speechConfig in settings.ProjectSettings.LipsyncDialogueSettings.ScriptedSpeechConfigs)
                            {
                                // Only scripted configs are searched, in order, listing folders
                                // under the anims base folder plus each config's Path.
                                foreach (string directory in Directory.GetDirectories(assetManager.GetLocalPath(Path.Combine(settings.ProjectSettings.LipsyncDialogueSettings.LipsyncAnimsBaseDir, speechConfig.Path))))
                                {
                                    // A case-sensitive suffix match on the full folder path; the
                                    // first matching folder gives the bank.
                                    if (directory.EndsWith(lineVoice))
                                    {
                                        // Here the bank is stored relative to the lipsync anims
                                        // base folder, not the waves base folder.
                                        string relBankPath = directory.ToUpper().Replace(assetManager.GetLocalPath(settings.ProjectSettings.LipsyncDialogueSettings.LipsyncAnimsBaseDir).ToUpper(), "");
                                        if (!banksToAdd.Contains(relBankPath))
                                        {
                                            banksToAdd.Add(relBankPath);
                                        }
                                        foundSpeechConfig = true;
                                        break;
                                    }
                                }
                                // One bank per dialogue line; later configs are not searched once
                                // a folder matched.
                                if (foundSpeechConfig)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each scripted config is matched against its own custom animation folder when set,
        /// otherwise the global one; first match wins.
        /// </summary>
        private audScriptedSpeechConfig getScriptedSpeechConfigForCustomAnimDepotPath(string animDepotPath)
        {
            return settings.ProjectSettings.LipsyncDialogueSettings.ScriptedSpeechConfigs
                            .FirstOrDefault(scriptedSpeechConfig =>
                                !string.IsNullOrEmpty(scriptedSpeechConfig.CustomAnimationDir) ?
                                animDepotPath.ToUpper().Contains(Path.Combine(scriptedSpeechConfig.CustomAnimationDir, scriptedSpeechConfig.Path).ToUpper()) :
                                animDepotPath.ToUpper().Contains(Path.Combine(settings.ProjectSettings.LipsyncDialogueSettings.CustomAnimationDir, scriptedSpeechConfig.Path).ToUpper()));
        }

        /// <summary>
        /// Ambient configs always use the global custom animation folder.
        /// </summary>
        private audAmbientSpeechConfig getAmbientSpeechConfigForCustomAnimDepotPath(string animDepotPath)
        {
            return settings.ProjectSettings.LipsyncDialogueSettings.AmbientSpeechConfigs
                            .FirstOrDefault(ambientSpeechConfig =>
                                animDepotPath.ToUpper().Contains(Path.Combine(settings.ProjectSettings.LipsyncDialogueSettings.CustomAnimationDir, ambientSpeechConfig.Path).ToUpper()));
        }

        /// <summary>
        /// Adds the bank of each changed custom animation, resolved like the wave bank but under
        /// the custom animation folders.
        /// </summary>
        private void CheckForCustomAnimFiles(IEnumerable<ChangeListFile> clFiles, List<string> banksToAdd)
        {
            foreach (var clFile in clFiles)
            {
                string extension = Path.GetExtension(clFile.File);
                // Files without an extension are skipped before any comparison.
                if (String.IsNullOrEmpty(extension) || extension.ToUpper() != ".ANIM")
                {
                    continue;
                }

                // Scripted takes precedence over ambient, as in the wave check.
                audScriptedSpeechConfig scriptedSpeechConfig = getScriptedSpeechConfigForCustomAnimDepotPath(clFile.File);
                audAmbientSpeechConfig ambientSpeechConfig = getAmbientSpeechConfigForCustomAnimDepotPath(clFile.File);

                if (ambientSpeechConfig == null && scriptedSpeechConfig == null)
                {
                    logger.Warn("No scripted speech configuration or ambient speech configuration found for " + clFile.File);
                    logger.Warn("Please check the LipsyncSettings section in projectSettings.xml");
                    continue;
                }

                string speechConfigPath = scriptedSpeechConfig != null ? scriptedSpeechConfig.Path : ambientSpeechConfig.Path;
                if (string.IsNullOrEmpty(speechConfigPath))
                {
                    logger.Warn("No Path attribute specified in speech configuration. Bank of file " + clFile.File + " could not be determined and won't be added to the report.");
                    continue;
                }

                // Keeps the file only if its path contains the global custom animation folder, or
                // the matched scripted config has its own folder and the path contains that.
                if (!clFile.File.ToUpper().Contains(settings.ProjectSettings.LipsyncDialogueSettings.CustomAnimationDir.ToUpper()) &&
                    (!(scriptedSpeechConfig != null && !string.IsNullOrEmpty(scriptedSpeechConfig.CustomAnimationDir)) || !clFile.File.ToUpper().Contains(scriptedSpeechConfig.CustomAnimationDir.ToUpper())))
                {
                    continue;
                }

                // Determine bank
                string customAnimationDir = settings.ProjectSettings.LipsyncDialogueSettings.CustomAnimationDir;
                // The bank base is the same folder the scripted lookup matched on, so the walk
                // below can reach it.
                if (scriptedSpeechConfig != null && !string.IsNullOrEmpty(scriptedSpeechConfig.CustomAnimationDir)) customAnimationDir = scriptedSpeechConfig.CustomAnimationDir;
                var relativeSpeechConfigAnimDir = new DirectoryInfo(assetManager.GetLocalPath(customAnimationDir + (customAnimationDir.EndsWith("/") ? "" : "/") + speechConfigPath));
                // Starts two folder levels above the file, as in the wave check, so an animation
                // less than two levels below the config folder ends in the catch.
                DirectoryInfo animDir = Directory.GetParent(Path.GetDirectoryName(assetManager.GetLocalPath(clFile.File)));

                try
                {
                    // Get the bank directory from now relative speech config sub path (e.g. SCRIPT/DA/DA_1).
                    // Walk up the directory tree until the parent directory is the speech config as the base:
                    while (!animDir.Parent.FullName.Equals(relativeSpeechConfigAnimDir.FullName))
                    {
                        // Stops at the folder directly under the config folder; that folder is the
                        // bank.
                        animDir = animDir.Parent;
                    }

                    // Get path relative to custom animation directory path
                    string relBankPath = animDir.FullName.ToUpper().Replace(assetManager.GetLocalPath(customAnimationDir).ToUpper(), "");

                    // Stored relative to the chosen custom animation folder and deduplicated with
                    // banks from the other checks.
                    if (!banksToAdd.Contains(relBankPath))
                    {
                        banksToAdd.Add(relBankPath);
                    }
                }
                catch (Exception)
                {
                    // A bank that cannot be resolved only produces a warning; other files are
                    // still processed.
                    logger.Warn("Bank of file " + clFile.File + " could not be determined using " + relativeSpeechConfigAnimDir.FullName + " as base directory. Bank won't be added to the report.");
                    continue;
                }
            }
        }
    }
}
