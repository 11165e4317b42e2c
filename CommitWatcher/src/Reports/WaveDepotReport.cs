/*
 * Checks that the waves listed in a platform's built pack file match the wave files in the depot,
 * and emails any mismatches. Run takes the platform from the pack file's depot path and syncs the
 * build data through the asset manager. It then reads the pack name from the local copy and calls
 * RunDepotCheck. RunDepotCheck lists the pack's wave folder with p4, compares it with the pack's
 * waves and fills errorList. SendReport reads that shared list once per address, so it must run
 * after the check. Run returns early, sending nothing, whenever a step finds no usable input.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using CommitWatcher.Data;

namespace CommitWatcher.Reports
{
    public class WaveDepotReport
    {
        private readonly Settings settings;
        private readonly Solvitra.AssetManager.Interfaces.IAssetManager assetManager;
        private readonly string buildPath;
        private readonly string waveRootPath;
        /// <summary>
        /// Replaced on each RunDepotCheck call and read by SendReport; it is null until the first
        /// check runs.
        /// </summary>
        private List<string> errorList;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public WaveDepotReport(Settings settings, Solvitra.AssetManager.Interfaces.IAssetManager assetManager)
        {
            this.settings = settings;
            this.assetManager = assetManager;

            // Local folder the synced build data goes to; Run looks for the pack file under it.
            buildPath = assetManager.GetLocalPath(settings.AssetBuildPath);
            waveRootPath = settings.WaveRootPath;
        }

        public void Run(string packListDepotPath, List<MailAddress> mailAddresses)
        {
            logger.Info("Running wave depot report on " + packListDepotPath);

            string fileName = Path.GetFileName(packListDepotPath);
            // Only pack list files go on; any other file returns at once. The test ignores case,
            // so 'Music_PACK_FILE.xml' passes.
            if (fileName == null || !fileName.ToLower().EndsWith("_pack_file.xml"))
            {
                return;
            }

            // The platform is the third segment from the end, e.g.
            // ".../PS4/BriraLia/x_pack_file.xml" gives "PS4"; a path with fewer than three
            // segments throws here.
            string[] parts = packListDepotPath.Split(new[] { '\\', '/' });
            string platform = parts[parts.Length - 3];

            if (string.IsNullOrEmpty(platform))
            {
                return;
            }

            if (!this.assetManager.GetLatest(this.buildPath, false))
            {
                // Can only really run depot checks if we can update from build data. If this fails there
                // is no recourse so just log the problem and get out.
                logger.Error("Failed to get latest build data: " + this.buildPath);
                return;
            }

            // Get the wave list
            string packListLocalPath = Path.Combine(buildPath, platform, "BriraLia", fileName);
            if (!File.Exists(packListLocalPath))
            {
                return;
            }

            XDocument packListXml = XDocument.Load(packListLocalPath);
            // The root element must be named Pack and carry a name attribute. That name picks the
            // depot wave folder to check and appears in the mail subject.
            XElement packElement = packListXml.Element("Pack");
            if (packElement == null)
            {
                return;
            }

            XAttribute packNameValue = packElement.Attribute("name");
            if (packNameValue == null)
            {
                return;
            }

            string packName = packNameValue.Value;

            // Run depot check
            this.RunDepotCheck(packListLocalPath, packName, platform);

            // Each address gets its own message, and none is sent when the check found no errors.
            foreach (MailAddress mailAddress in mailAddresses)
            {
                this.SendReport(mailAddress, packName, platform);
            }
        }

        private void RunDepotCheck(string packListPath, string packName, string platform)
        {
            errorList = new List<string>();

            // Builds a p4 wildcard for every file under the pack's folder, e.g. root
            // '//depot/audio/' and pack 'music' give '//depot/audio/music/...'. Backslashes that
            // Path.Combine adds are turned into depot slashes.
            string assetPath = Path.Combine(waveRootPath, packName, "...").Replace("\\", "/");
            string p4Output = Utils.RunCommand("p4", "files " + assetPath, true);

            // Names in this list are relative to waveRootPath, so lookups only match when GetWaves
            // builds names of the same form from the pack XML.
            P4WaveList p4WaveList = new P4WaveList(p4Output, waveRootPath);

            logger.Info("p4 fileList len: " + p4Output.Length);

            // Get all waves in the pack list
            List<string> waves = new List<string>();

            // Starts as every non-deleted wave under the pack folder. Each pack wave is removed in
            // the loop below, so only depot files missing from the pack remain.
            HashSet<string> p4AssetNames = p4WaveList.GetAssetNames();

            BuiltWaveList builtWaveList = new BuiltWaveList(packListPath);
            waves.AddRange(builtWaveList.GetWaves());

            logger.Info("Total " + platform + " waves: " + waves.Count);

            foreach (var wave in waves)
            {
                P4Wave p4Wave = p4WaveList.Find(wave);
                if (p4Wave == null)
                {
                    // The format arguments are swapped so the platform leads each line, e.g. 'PS4:
                    // Wave file not in perforce: music/a.wav'.
                    this.errorList.Add(string.Format("{1}: Wave file not in perforce: {0}", wave, platform));
                }
                else
                {
                    // Only delete and move/delete actions add an error; every other action counts
                    // as present.
                    switch (p4Wave.State)
                    {
                        case Enums.P4State.Delete:
                            this.errorList.Add(string.Format("{1}: Wave file deleted from perforce: {0}", wave, platform));
                            break;

                        case Enums.P4State.Move_Delete:
                            this.errorList.Add(string.Format("{1}: Wave file moved in perforce: {0}", wave, platform));
                            break;
                    }
                }
                // Runs for every pack wave, found or not; removing a name that is not in the set
                // does nothing.
                p4AssetNames.Remove(wave);
            }

            // If we are left with perforce files then it means they are not part of this pack.
            // Remove any that belong to a different platform before displaying the rest as errors.
            List<string> nonPlatformFiles = new List<string>();
            foreach (var assetName in p4AssetNames)
            {
                // The text after the last underscore is treated as a possible platform, e.g.
                // 'hit_XBOX.wav' gives 'XBOX'. Names with no underscore stay as errors.
                string name = Path.GetFileNameWithoutExtension(assetName);
                if (string.IsNullOrEmpty(name) || !name.Contains("_"))
                {
                    continue;
                }

                string possiblePlatform = name.Substring(name.LastIndexOf('_') + 1).ToUpper();
                // Compares with the platform exactly as it appears in the depot path. A match
                // leaves the file in the set, so it is reported as missing from this pack.
                if (possiblePlatform == platform)
                {
                    continue;
                }

                // Adds the asset once for each configured platform whose upper-cased name equals
                // the suffix. Files that belong to another known platform drop out of the report,
                // while unknown suffixes stay.
                nonPlatformFiles.AddRange(settings.Platforms
                    .Where(currPlatform => currPlatform.ToUpper() == possiblePlatform)
                    .Select(currPlatform => assetName));
            }

            // Removal waits until after the loop because p4AssetNames cannot change while it is
            // being enumerated.
            foreach (var nonPlatformFile in nonPlatformFiles)
                p4AssetNames.Remove(nonPlatformFile);

            if (p4AssetNames.Count > 0)
            {
                // A count line followed by one line per leftover asset name.
                this.errorList.Add(string.Format("{0} asset(s) in perforce not in {1} briralia:", p4AssetNames.Count, platform));
                this.errorList.AddRange(p4AssetNames);
            }

            if (this.errorList.Count > 0)
            {
                string msg = string.Format("Depot check completed; found {0} errors", this.errorList.Count);
                foreach (var line in this.errorList) msg += Environment.NewLine + line;

                logger.Warn(msg);
            }
            else
            {
                logger.Info("Depot check completed, no errors found");
            }
        }

        private void SendReport(MailAddress mailAddress, string pack, string platform)
        {
            // No errors means no mail.
            if (this.errorList.Count <= 0)
            {
                return;
            }

            // Send report email
            string subject = string.Format("[{0}] Wave Depot Report - {1} ({2})", settings.Project, pack, platform.ToUpper());
            MailMessage mail = new MailMessage()
            {
                From = settings.From,
                Subject = subject,
                IsBodyHtml = false
            };

            mail.To.Add(mailAddress);

            var sb = new StringBuilder();

            foreach (var error in errorList)
            {
                sb.AppendLine(error);
            }

            mail.Body = sb.ToString();

            // A new client is created and disposed for each address.
            using (var smtp = new SmtpClient(settings.SmtpHost))
            {
                // Send email
                smtp.Send(mail);
            }
        }
    }

}
