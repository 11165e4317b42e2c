using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;
using System.Xml.Linq;
using CommitWatcher.Data;
using NLog;
using rage;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Finds lip-sync animations checked in after the AWC bank built from their wave, then passes
    /// those banks to BankRebuilder for rebuild and submit.
    /// </summary>
    public class LipsyncAudioRebuildReport
    {
        /// <summary>
        /// LatestDataUpdate is the newest check-in time among the animations that map to WaveName.
        /// </summary>
        public class AudioRebuildInfo: PackBankInfo
        {
            public string WaveName;
            public DateTime LatestDataUpdate;

        }

        public class PackBankInfo
        {
            public string PackName;
            public string BankName;
            public string BankPath;
        }

        /// <summary>
        /// Caches the root element of each pack's BriraLia XML by pack name, so each pack file is
        /// loaded at most once per cacher.
        /// </summary>
        public class BriraLiaXmlCacher
        {
            IAssetManager assetManager;
            audProjectSettings projectSettings;

            Dictionary<string, XElement> rootElementPerPackLookupTable = new Dictionary<string, XElement>(); //pack name to packFileXmlElement

            public BriraLiaXmlCacher(IAssetManager assetManager, audProjectSettings projectSettings)
            {
                this.assetManager = assetManager;
                this.projectSettings = projectSettings;

            }

            //Get the pack name and the BriraLia path for the given wave
            public PackBankInfo GetPackAndBankName(string wavePath) 
            {
                string wavesLocalPath = assetManager.GetLocalPath(projectSettings.GetWaveInputPath());
                // Strips the local wave root from the path, so the first remaining folder is the
                // pack. For example, root\PACK\FOLDER\BANK\X.WAV gives PACK, then FOLDER, BANK,
                // X.WAV. A path outside the root is left whole.
                wavePath = wavePath.Replace(wavesLocalPath, "");

                //Build list of all directories
                List<string> waveFragmentsList = new List<string>(wavePath.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries)); 
                //Get pack name
                string packName = waveFragmentsList.First();
                waveFragmentsList.RemoveAt(0);

                if (!rootElementPerPackLookupTable.ContainsKey(packName)){
                    // The pack XML path is PACK_PACK_FILE.XML under BriraLia in the default
                    // platform's local build info folder. A missing file makes Load throw.
                    string packXmlPath = Path.Combine(assetManager.GetLocalPath(projectSettings.getDefaultPlatform().BuildInfo), "BriraLia", packName + "_PACK_FILE.XML");
                    XDocument packXml = XDocument.Load(packXmlPath);
                    rootElementPerPackLookupTable.Add(packName, packXml.Root);
                }

                XElement packElement = rootElementPerPackLookupTable[packName];
                string currentPath = "";
                foreach(string name in waveFragmentsList) {
                    // Walks down one child level per path segment, matching names without regard
                    // to case. A child without a name attribute throws on .Value.
                    packElement = packElement.Elements().FirstOrDefault(e => e.Attribute("name").Value.ToUpper() == name.ToUpper());
                    currentPath = Path.Combine(currentPath, name);
                    if (packElement ==  null)
                        throw new Exception("Failed to find element " + wavePath + " in BriraLia of " + packName);
                    // Returns at the first Bank element. BankPath is the pack plus the folders
                    // down to and including the bank, e.g. PACK\FOLDER\BANK.
                    if (packElement.Name.LocalName.Equals("Bank")) //get the bank name
                        return new PackBankInfo() { PackName = packName, BankName = packElement.Attribute("name").Value, BankPath = Path.Combine(packName, currentPath) };
                }
                // Also reached when the path ends before a Bank element is met.
                throw new Exception("Failed to find Bank name for " + wavePath);
            }
        }

        private readonly IAssetManager assetManager;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Settings settings;
        audProjectSettings projectSettings;

        string localLipsyncAnimsBaseDir;
        string localWavesBaseDir;

        public LipsyncAudioRebuildReport(Settings settings, IAssetManager assetManager)
        {
            this.assetManager = assetManager;
            this.settings = settings;
            this.projectSettings = settings.ProjectSettings;

            localLipsyncAnimsBaseDir = assetManager.GetLocalPath(projectSettings.LipsyncDialogueSettings.LipsyncAnimsBaseDir);
            localWavesBaseDir = assetManager.GetLocalPath(projectSettings.GetWaveInputPath());

        }

        /// <summary>
        /// Full scan: syncs every lip-sync animation and checks every file under the local
        /// animation folder.
        /// </summary>
        public void Run()
        {
            logger.Info("Running lipsync audio rebuild report - Checking for any outdated awc file");
            assetManager.GetLatest(localLipsyncAnimsBaseDir, false);

            var buildInfoLookupTable = new Dictionary<string, AudioRebuildInfo>();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            CreateBuildInfoLookupTableForAllFiles(localLipsyncAnimsBaseDir, buildInfoLookupTable, new BriraLiaXmlCacher(assetManager, projectSettings));
            sw.Stop();
            logger.Info(sw.Elapsed.ToString() + " needed to generate buildInfoLookupTable");

            BuildOutdatedAWCs(buildInfoLookupTable);
        }

        /// <summary>
        /// Only animations in the changelist are checked. The base folder is matched as a substring
        /// of the depot path, without regard to case.
        /// </summary>
        public void Run(P4ChangeList.ChangeListFile[] clFiles)
        {
            if (clFiles.Length == 0)
				return;            

            //add any lipsync anims from the changelist to the buildLookupTable
            List<string> lipsyncAnimsChanged = new List<string>();
            foreach (P4ChangeList.ChangeListFile clFile in clFiles)
            {
                if (clFile.File.ToUpper().Contains(projectSettings.LipsyncDialogueSettings.LipsyncAnimsBaseDir.ToUpper()))
                {
					lipsyncAnimsChanged.Add(clFile.File);
                }
            }
            if (lipsyncAnimsChanged.Count == 0)
                return;

            logger.Info("Running lipsync audio rebuild report - Checking newly submitted Lipsync animations");

            // The sync comes before the local paths are read, so their check-in times and the
            // local files match the depot.
            assetManager.GetLatest(localLipsyncAnimsBaseDir, false);

            var buildInfoLookupTable = new Dictionary<string, AudioRebuildInfo>();
            Stopwatch sw = new Stopwatch();
			sw.Start();
            BriraLiaXmlCacher briraLiaXmlCacher = new BriraLiaXmlCacher(assetManager, projectSettings);
            foreach (string lipsyncFilePath in lipsyncAnimsChanged)
            {
                AddBuildInfoLookupTableEntryforFile(assetManager.GetLocalPath(lipsyncFilePath), buildInfoLookupTable, briraLiaXmlCacher);
            }
            sw.Stop();
			logger.Info(sw.Elapsed.ToString() + " needed to generate buildInfoLookupTable");

            BuildOutdatedAWCs(buildInfoLookupTable);
        }

        //Determine which awc files are outdated based on all available virtual animation representations, and then mark them for rebuild on perforce
        public void BuildOutdatedAWCs(Dictionary<string, AudioRebuildInfo> buildInfoLookupTable)
        {
            Stopwatch gatherBanksTimer = new Stopwatch();
            gatherBanksTimer.Start();


            //find out which awc files are outdated by comparing awc file checkin date with last checkin date of the lipsync anim
            // banksToRebuild is a hashset to prevent duplicates
            HashSet<string> banksToRebuild = new HashSet<string>(); //possible of duplicates due to different virtual waves for singe lipsync anim file.
            foreach (KeyValuePair<string, AudioRebuildInfo> waveNameBuildInfoWave in buildInfoLookupTable)
            {
                foreach (PlatformSetting platformSetting in projectSettings.GetPlatformSettings())
                {
                    if (!platformSetting.IsActive)
                        continue;

                    if (banksToRebuild.Contains(waveNameBuildInfoWave.Value.BankPath))
                        continue;

                    //try to find the awc file that is generated for this virtual platform
                    string awcFileName = Path.Combine(settings.ProjectSettings.GetBackupWorkingPath() + platformSetting.BuildOutput, "SFX", waveNameBuildInfoWave.Value.PackName, waveNameBuildInfoWave.Value.BankName + ".AWC");

                    //If awc file is older than last checkin lipsyncFile, then mark for rebuild.
                    if (waveNameBuildInfoWave.Value.LatestDataUpdate > assetManager.GetLatestCheckinTime(awcFileName))
                        banksToRebuild.Add(waveNameBuildInfoWave.Value.BankPath);
                }
            }
            gatherBanksTimer.Stop();
            logger.Info(gatherBanksTimer.Elapsed.ToString() + " needed to find banks to rebuild");

            // All platform tags are passed, including inactive ones, even though only active
            // platforms decided which banks are outdated.
            List<String> platformsList = new List<string>();
            foreach (PlatformSetting platformSetting in projectSettings.GetPlatformSettings())
                platformsList.Add(platformSetting.PlatformTag);

            //sync banks, check them out, rebuild mark for rebuild, write wavexmls and submit.
            BankRebuilder.MarkBanksForRebuildAndSubmit(banksToRebuild.ToList(), platformsList, assetManager, settings);
        }

        //This function transverses all files within the directory to get the latest checkin datas
        private void CreateBuildInfoLookupTableForAllFiles(string directory, Dictionary<string, AudioRebuildInfo> buildInfoLookupTable, BriraLiaXmlCacher briraLiaXmlCacher)
        {
            foreach (var fileSystemEntry in Directory.GetFileSystemEntries(directory))
            {
                if (Directory.Exists(fileSystemEntry))
                {
                    CreateBuildInfoLookupTableForAllFiles(fileSystemEntry, buildInfoLookupTable, briraLiaXmlCacher);
                    continue;
                }
                AddBuildInfoLookupTableEntryforFile(fileSystemEntry, buildInfoLookupTable, briraLiaXmlCacher);
            }
        }

        private void AddBuildInfoLookupTableEntryforFile(string lipsyncFilePath, Dictionary<string, AudioRebuildInfo> buildInfoLookupTable, BriraLiaXmlCacher briraLiaXmlCacher)
        {
            //convert LipsyncAnim/pack/bank/wave.anim to Waves/pack/bank/wave.wav
            string waveFilePath = Path.Combine(Path.GetDirectoryName(lipsyncFilePath),
                Path.GetFileNameWithoutExtension(lipsyncFilePath) + ".WAV").Replace(localLipsyncAnimsBaseDir, localWavesBaseDir);

            DateTime latestCheckinTime = assetManager.GetLatestCheckinTime(lipsyncFilePath);

            //for each file create a Info object and put it in buildLookupTable or update the latestTime
            if (!buildInfoLookupTable.ContainsKey(waveFilePath))
            {
                AudioRebuildInfo buildInfo = new AudioRebuildInfo();
                PackBankInfo packBankInfo = briraLiaXmlCacher.GetPackAndBankName(waveFilePath);
                buildInfo.PackName = packBankInfo.PackName;
                buildInfo.BankName = packBankInfo.BankName;
                buildInfo.WaveName = waveFilePath;
                buildInfo.BankPath = packBankInfo.BankPath;
                buildInfo.LatestDataUpdate = latestCheckinTime;
                buildInfoLookupTable.Add(waveFilePath, buildInfo);
            }
            else
            {
                if (buildInfoLookupTable[waveFilePath].LatestDataUpdate < latestCheckinTime)
                {
                    buildInfoLookupTable[waveFilePath].LatestDataUpdate = latestCheckinTime;
                }
            }
        }
    }
}
