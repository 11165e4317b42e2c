/*
 * Checks a built pack list for gaps in numbered dialogue wave files and mails the result. Run
 * validates the depot path, syncs the build output through the asset manager, then loads the local
 * pack list and each pack file it names. From those files it collects wave built names ending in a
 * two-digit index, grouped by "voice" tag value and by base name, along with the pack files and
 * banks that hold each base name. A second pass marks which indices from 1 up to the highest found
 * are absent and writes one table row per base name with gaps. The table is logged and then handed
 * to SendReport once per address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;

using NLog;

using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;

namespace CommitWatcher.Reports
{
    // Report that will run on pack_list files in build.  The build must have run
    // first to make sure the contents of the packs is up-to-date.
    public class MissingDialogueReport
    {
        // Constructor
        public MissingDialogueReport(Settings settings, IAssetManager assetManager)
        {
            // The build path is resolved to a local path once here, so every later Run syncs and
            // reads the same local folder.
            this.settings = settings;
            this.assetManager = assetManager;

            buildPath = assetManager.GetLocalPath(settings.AssetBuildPath);
            waveRootPath = settings.WaveRootPath;
        }

        // Main report entry-point and main function
        public void Run(string packListDepotPath, List<MailAddress> mailAddresses)
        {
            int totalMissing = 0;
            logger.Info("Running missing dialogue report on " + packListDepotPath);

            // Sanity checks
            string fn = Path.GetFileName(packListDepotPath);
            // Only names ending in "_pack_list.xml", in any letter case, go further; anything else
            // returns quietly with no log entry and no mail.
            if (null == fn || !fn.ToLower().EndsWith("_pack_list.xml"))
            {
                return;
            }

            // pack_list must be contained in a named folder eg. "report/pack_list.xml" or "report/pc/pack_list.xml".
            string[] components = packListDepotPath.Split('\\', '/');            
            // The container is taken as the folder two levels above the file, which matches the
            // local layout container/BriraLia/file built below. The same value becomes the
            // platform name in the mail subject.
            string containerFolder = components[components.Length - 3];
            // A doubled separator can leave an empty component here: "a//sub/x_pack_list.xml"
            // splits into a, "", sub and the file name, so the run stops.
            if (String.IsNullOrEmpty(containerFolder))
                return;

            // Do a sync on the build results for this branch
            {
                // A failed sync ends the run before any file is read, so no report or mail goes
                // out.
                if (false == assetManager.GetLatest(buildPath, false))
                {
                    logger.Error("Failed to get latest build data: " + buildPath);
                    return;
                }
            }

            // The local pack list is expected at buildPath/container/BriraLia/filename; if it is
            // absent after the sync, the run ends with no log entry and no mail.
            string packListLocalPath = Path.Combine(buildPath, containerFolder, "BriraLia", fn);
            if (!File.Exists(packListLocalPath))
            {
                return;
            }

            XDocument xmlPackListDoc = XDocument.Load(packListLocalPath);
            // Holds only the pack files that exist locally, in document order.
            ICollection<string> packFileLocalPaths = new List<string>();
            foreach (XElement xeValue in xmlPackListDoc.Descendants("PackFile"))
            {
                // Each PackFile element's text is resolved against the pack list's own folder;
                // Path.Combine returns the text unchanged if it is already rooted.
                string packFileFolderLocalPath = Path.GetDirectoryName(packListLocalPath);
                string packFileLocalPath = Path.Combine(packFileFolderLocalPath, xeValue.Value);

                if (!File.Exists(packFileLocalPath))
                {
                    // A missing pack file is logged and skipped, so the report still covers the
                    // rest.
                    logger.Error("Error: Pack file missing: " + packFileLocalPath);
                    continue;
                }
                packFileLocalPaths.Add(packFileLocalPath);
            }

            // Dictionaries keep a track of the Packfiles referenced for each possible damaged pack
            // and the bank it is contained.
            IDictionary<string, ICollection<string>> waveBuiltNames = new Dictionary<string, ICollection<string>>();
            // Keyed by base name, meaning the text before the final _NN. Each key holds a HashSet,
            // so each pack file is listed once however many waves of that base it holds.
            IDictionary<string, ICollection<string>> packFilesContainingWaveBuiltNames
                = new Dictionary<string, ICollection<string>>();
            // Also keyed by base name, but filled from every Wave inside any Bank across all pack
            // files, whether or not it is tagged DoNotBuild. Duplicate bank names are filtered by
            // hand.
            IDictionary<string, ICollection<string>> banksContainingWaveBuiltNames
                = new Dictionary<string, ICollection<string>>();


            // Group 1 is the base name and group 2 the two-digit index: "greet_07.wav" gives
            // "greet" and 7. Names without exactly two digits before the final "wav" are ignored
            // in every pass, and matching ignores case.
            Regex builtNameMatcher = new Regex(@"^(.*)_(\d\d).wav$", RegexOptions.IgnoreCase);

            // First, build a map of wave files that are NOT tagged DoNotBuild
            foreach (var packFileLocalPath in packFileLocalPaths)
            {                
                XDocument xmlPackFile = XDocument.Load(packFileLocalPath);
                // Selects Tag elements named "voice" that carry a value attribute. The query is
                // lazy and runs only in the loop below, after the bank pass.
                var xeDatumTags = from x in xmlPackFile.Root.Descendants("Tag")
                                  where x.Attribute("name").Value == "voice" &&
                                  x.Attribute("value") != null
                                  select x;

                // Loop through banks
                var xeBanks = xmlPackFile.Root.Descendants("Bank");
                foreach (var xeBank in xeBanks)
                {
                    // The bank name is recorded against every matching wave inside it, whatever
                    // its voice tag.
                    string sBankName = xeBank.Attribute("name").Value;

                    // Loop through wave files in each bank
                    var xeWaveFiles = xeBank.Descendants("Wave");
                    foreach (var xeWave in xeWaveFiles)
                    {
                        string builtName;
                        {
                            // A builtName attribute takes precedence over name.
                            if (null != xeWave.Attribute("builtName"))
                            {
                                builtName = xeWave.Attribute("builtName").Value;
                            }
                            else
                            {
                                builtName = xeWave.Attribute("name").Value;
                            }
                        }

                        Match matcher = builtNameMatcher.Match(builtName);
                        // This pattern always yields three groups (the whole match plus two), so
                        // Success alone decides.
                        if (matcher.Success && (matcher.Groups.Count == 3))
                        {
                            string sWaveDatum = matcher.Groups[1].Value;
                            if (banksContainingWaveBuiltNames.ContainsKey(sWaveDatum))
                            {
                                // Only add unique bank names
                                if (!banksContainingWaveBuiltNames[sWaveDatum].Contains(sBankName))
                                {
                                    banksContainingWaveBuiltNames[sWaveDatum].Add(sBankName);
                                }
                            }
                            else
                            {
                                banksContainingWaveBuiltNames.Add(sWaveDatum,
                                    new List<string>(new string[] { sBankName }));
                            }
                        }
                    }
                }
                
                // Add any found "voice" tags to our master lists.
                foreach (var xeDatumTag in xeDatumTags)
                {
                    string sDatum = xeDatumTag.Attribute("value").Value;

                    // Waves are taken from the tag's parent and everything below it, so every Wave
                    // beside or beneath the voice tag is counted under that voice value.
                    var xeWaveFiles = xeDatumTag.Parent.Descendants("Wave");
                    
                    foreach (var xeWave in xeWaveFiles)
                    {
                        var xeTags = from x in xeWave.Descendants("Tag")
                                     where x.Attribute("name").Value == "DoNotBuild"
                                     select x;
                        // A wave with a DoNotBuild tag anywhere beneath it is left out. If its
                        // index falls inside the found range, it is reported missing like an
                        // absent file.
                        if (xeTags.Count() > 0)
                            continue;

                        string builtName;
                        {
                            // Same choice as in the bank pass, so both maps key on the same base
                            // name.
                            if (null != xeWave.Attribute("builtName"))
                            {
                                builtName = xeWave.Attribute("builtName").Value;
                            }
                            else
                            {
                                builtName = xeWave.Attribute("name").Value;
                            }
                        }

                        Match matcher = builtNameMatcher.Match(builtName);
                        if (matcher.Success && (matcher.Groups.Count == 3))
                        {
                            if (waveBuiltNames.ContainsKey(sDatum))
                            {
                                // Lists allow duplicates; a built name met twice just sets the
                                // same index flag twice later.
                                waveBuiltNames[sDatum].Add(builtName);
                            }
                            else
                            {
                                waveBuiltNames.Add(sDatum, new List<string>(new string[] { builtName }));
                            }

                            string sWaveDatum = matcher.Groups[1].Value;
                            if (packFilesContainingWaveBuiltNames.ContainsKey(sWaveDatum))
                            {
                                // The HashSet ignores a pack file already recorded for this base
                                // name.
                                packFilesContainingWaveBuiltNames[sWaveDatum].Add(packFileLocalPath);
                            }
                            else
                            {
                                packFilesContainingWaveBuiltNames.Add(sWaveDatum,
                                    new HashSet<string>(new string[] { packFileLocalPath }));
                            }
                        }
                    }                
                } // foreach (var xeDatumTag in xeDatumTags)
            }

            // Second, count wavename ranges and identify missing pieces.
            string sFormatString = "\t{0,-30}{1,-5}{2,-5}{3,-30}{4,-10}{5,-10}\n";

            StringBuilder txtBuilder = new StringBuilder();
            txtBuilder.AppendFormat("\n===========================================================================================================================================\n");
            txtBuilder.AppendFormat("Missing Dialogue Report for {0}\n", packListDepotPath);
            txtBuilder.AppendFormat("\t----------------------------------------------------------------------------------------------------------------------------------\n");
            // The header uses the same format string as the rows. Columns are left-aligned at
            // widths 30, 5, 5, 30, 10 and 10, and longer values push later columns right rather
            // than being cut.
            txtBuilder.AppendFormat(sFormatString, "Wav", "Min", "Max", "Missing", "Packfile", "Bank");
            txtBuilder.AppendFormat("\t----------------------------------------------------------------------------------------------------------------------------------\n");

            // One pass per voice value. A base name found under two voice values is checked, and
            // can be reported, once for each.
            foreach (KeyValuePair<string, ICollection<string>> item in waveBuiltNames)
            {
                IEnumerable<string> waveFileCollection = item.Value;

                IDictionary<string, ICollection<int>> waveWithIndices
                    = new Dictionary<string, ICollection<int>>();

                // Build dictionary of found wave filenames merged with their indices.
                foreach (string s in waveFileCollection)
                {
                    Match matcher = builtNameMatcher.Match(s);
                    if (matcher.Success && (matcher.Groups.Count == 3))
                    {
                        String sWaveDatum = matcher.Groups[1].Value;
                        // Parse cannot fail here because the group is exactly two digits, giving 0
                        // to 99.
                        Int32 idx = Int32.Parse(matcher.Groups[2].Value);

                        if (waveWithIndices.ContainsKey(sWaveDatum))
                        {
                            waveWithIndices[sWaveDatum].Add(idx);
                        }
                        else
                        {
                            waveWithIndices.Add(sWaveDatum,
                                new List<int>(new int[] { idx }));
                        }
                    }
                }

                // Create report information for each datum/wavename
                foreach (var waveIndices in waveWithIndices)
                {
                    // Calculate indices into wav names and produce ranges

                    Int32 iMin = Int32.MaxValue;
                    Int32 iMax = Int32.MinValue;
                    String sBaseWave = waveIndices.Key;
                    IEnumerable<Int32> iIndices = waveIndices.Value;
                    // One flag per possible index 0 to 99, matching the two-digit range, so
                    // indexing stays inside the array.
                    bool[] presentWaves = new bool[100];

                    for (int i = 0; i < 100; i++)
                        presentWaves[i] = false;

                    // Each list starts with its first index, so it is never empty and iMin and
                    // iMax always end up as real values.
                    foreach (Int32 iJ in iIndices)
                    {
                        presentWaves[iJ] = true;

                        if (iJ > iMax)
                        {
                            iMax = iJ;
                        }
                        if (iJ < iMin)
                        {
                            iMin = iJ;
                        }
                    }

                    // idx starts at 1 and Skip(1) drops slot 0, keeping idx equal to the array
                    // position; index 0 is never reported missing. Indices 01, 02 and 05 give iMin
                    // 1, iMax 5, missing "3,4" and a count of 2. Indices 00 and 03 give missing
                    // "1,2".
                    int idx = 1;
                    StringBuilder missingFilesBuilder = new StringBuilder();
                    int missingFilesCount = 0;
                    foreach (bool present in presentWaves.Skip(1))
                    {
                        // Nothing above the highest index is checked, so only gaps inside the
                        // found range are counted.
                        if (idx > iMax) break; // don't check after max wave

                        if (!present)
                        {
                            if (missingFilesCount >= 1)
                                missingFilesBuilder.Append(',');
                            missingFilesBuilder.Append(idx);
                            missingFilesCount++;
                        }

                        idx++;
                    }

                    // Base names without gaps produce no row and add nothing to the total.
                    if (missingFilesCount > 0)
                    {
                        totalMissing += missingFilesCount;

                        // Report on pack files and banks involved
                        StringBuilder sbPackFile = new StringBuilder();
                        // Every base name reaching here was added to this map in the same step as
                        // its index, so the lookup finds it.
                        ICollection<string> packFiles = packFilesContainingWaveBuiltNames[sBaseWave];
                        foreach (string sPackFile in packFiles)
                        {
                            // Shows the file name without its extension, with the case-sensitive
                            // text "_PACK_FILE" removed: "intro_PACK_FILE.xml" shows as "intro".
                            // Each name is prefixed by a space.
                            string sPackFileShort = System.IO.Path.GetFileNameWithoutExtension(sPackFile)
                                .Replace("_PACK_FILE", "");
                            sbPackFile.Append(' ' + sPackFileShort);
                        }
                        // "???" is shown when no bank was recorded for the base name, as for
                        // waves outside any Bank element.
                        string bankReference = "???";
                        var banks = banksContainingWaveBuiltNames.ContainsKey(sBaseWave)
                            ? banksContainingWaveBuiltNames[sBaseWave] : new List<string>();
                        // With more than one bank, a count such as "In 3 banks" replaces the
                        // names.
                        if (banks.Count > 1)
                        {
                            bankReference = String.Format("In {0} banks", banks.Count);
                        }
                        else if (banks.Count == 1)
                        {
                            bankReference = banks.First();
                        }

                        txtBuilder.AppendFormat(sFormatString, sBaseWave, iMin, iMax,
                            missingFilesBuilder.ToString(), sbPackFile.ToString(), bankReference);
                    }
                }
            }
            txtBuilder.AppendFormat("\t----------------------------------------------------------------------------------------------------------------------------------\n");
            txtBuilder.AppendFormat("\n===========================================================================================================================================\n", totalMissing);
            // The total sums the gap counts of all printed rows.
            txtBuilder.AppendFormat("Total missing : {0}\n", totalMissing);
            txtBuilder.AppendFormat("===========================================================================================================================================\n");
            // The whole table is written to the log before any mail is sent.
            logger.Info(txtBuilder);


            // Notify people by email
            foreach (MailAddress mailAddress in mailAddresses)
            {
                // The same text is mailed separately to each address; an empty list means the
                // report is only logged. The container folder serves as the platform shown in the
                // subject.
                SendReport(mailAddress, txtBuilder.ToString(), containerFolder, packListDepotPath);
            }
        }

        // Utility methods
        // Send out a report based on the given message
        private void SendReport(MailAddress mailAddress, String message, String platform, String packListDepotPath)
        {
            // For project "Proj" and container "pc", the subject reads "[Proj] Missing Dialogue
            // Report - PC (depot path)".
            string subject = string.Format("[{0}] Missing Dialogue Report - {1} ({2})",
                settings.Project, platform.ToUpper(), packListDepotPath);

            // Create and configure the report email
            MailMessage email = new MailMessage
            {
                From = settings.From,
                Subject = subject,
                IsBodyHtml = true,
                BodyEncoding = Encoding.UTF8
            };
            // Each message has a single recipient.
            email.To.Add(mailAddress);
            // Built from stdout, escape whitespace.
            email.Body = string.Format("<pre>{0}</pre>", message);

            // Actually send it
            using (SmtpClient client = new SmtpClient(settings.SmtpHost))
            {
                // A new client is created and disposed for each message. An exception from Send is
                // not caught here, so it leaves Run and the remaining addresses receive nothing.
                client.Send(email);
            }
        }

        // Private members
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly string[] platformTags = { "PC", "PS3", "360", "XBOX360" };
        private readonly Settings settings;
        private readonly IAssetManager assetManager;
        private readonly string buildPath;
        private readonly string waveRootPath;
        private List<String> errorList;
    }
}
