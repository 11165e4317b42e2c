/*
 * Finds audio banks whose built AWC files were checked in before the latest check-in of the
 * gesture files that feed them, and passes those banks to BankRebuilder. One Run overload scans
 * the whole wave input folder; the other looks only at .gesture files in a submitted change list.
 * Both fill a lookup table keyed by the wave path next to each gesture, holding its pack, bank,
 * bank path and newest gesture check-in time. BuildOutdatedAWCs then compares that time against
 * each active platform's AWC check-in time. A single BriraLiaXmlCacher is passed through the
 * helpers for the pack and bank lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Solvitra.AssetManager.Interfaces;
using rage;
using NLog;

namespace CommitWatcher.Reports
{
    public class GestureAudioRebuildReport
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IAssetManager assetManager;
        private readonly rage.audProjectSettings projectSettings;
        private readonly Settings settings;
        /// <summary>
        /// The local path of the project's wave input folder, resolved once in the constructor; it
        /// is the root of the full scan.
        /// </summary>
        private string localWavesBaseDir;

        public GestureAudioRebuildReport(Settings settings, IAssetManager assetManager)
        {
            this.assetManager = assetManager;
            this.settings = settings;
            this.projectSettings = settings.ProjectSettings;
            localWavesBaseDir = assetManager.GetLocalPath(projectSettings.GetWaveInputPath());
        }

        /// <summary>
        /// Builds banks for gestures whose date is newer than the existing banks from the scanner
        /// </summary>
        public void Run()
        {
            logger.Info("Running Gesture audio rebuild report - Checking for any outdated awc file");

            // Syncs the wave input tree so the scan sees current gesture files.
            assetManager.GetLatest(localWavesBaseDir, false);
            Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo> buildInfoLookupTable = new Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo>();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // One cacher is shared across the whole scan so briralia data can be reused between
            // files.
            CreateBuildInfoLookupTableForAllFiles(localWavesBaseDir, buildInfoLookupTable, new LipsyncAudioRebuildReport.BriraLiaXmlCacher(assetManager,projectSettings));
            stopwatch.Stop();
            logger.Info(stopwatch.Elapsed.ToString() + " needed to generate buildInfoLookupTable");

            BuildOutdatedAWCs(buildInfoLookupTable);
        }

        /// <summary>
        /// Builds banks for gestures submitted in the changelist, but only if their date is newer than the date of the existing banks.
        /// </summary>
        public void Run(global::CommitWatcher.Data.P4ChangeList.ChangeListFile[] clFiles)
        {
            if (clFiles.Length == 0)
                return;

            List<string> changelistValidGestures = new List<string>();
            foreach (global::CommitWatcher.Data.P4ChangeList.ChangeListFile file in clFiles)
            {
                // The same extension test as the full directory scan, on the upper-cased path.
                if (file.File.ToUpper().EndsWith(".GESTURE"))
                {
                    changelistValidGestures.Add(file.File);
                }
            }
            // A change list with no gesture files returns before any logging or bank work.
            if (changelistValidGestures.Count == 0) return;

            logger.Info("Running gesture audio rebuild report - Checking newly submitted gesture files");

            Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo> buildInfoLookupTable = new Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo>();

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            LipsyncAudioRebuildReport.BriraLiaXmlCacher briraLiaXmlCacher = new LipsyncAudioRebuildReport.BriraLiaXmlCacher(assetManager, projectSettings);
            foreach (string gestureFile in changelistValidGestures)
            {
                // Each file is resolved through GetLocalPath, so the table keys are local paths,
                // the same form the full scan produces.
                AddBuildInfoLookupTableEntryforFile(assetManager.GetLocalPath(gestureFile), buildInfoLookupTable, briraLiaXmlCacher);
            }
            stopwatch.Stop();
            logger.Info(stopwatch.Elapsed.ToString() + " needed to generate buildInfoLookupTable");

            BuildOutdatedAWCs(buildInfoLookupTable);
        }

        /// <summary>
        /// Add build information for each .gesture file to the lookup table.
        /// </summary>
        private void CreateBuildInfoLookupTableForAllFiles(string directory, Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo> buildInfoLookupTable, LipsyncAudioRebuildReport.BriraLiaXmlCacher briraLiaXmlCacher)
        {
            // Recurses into every subfolder; files whose names do not end in .gesture, in any
            // case, are ignored.
            foreach (string path in Directory.GetFileSystemEntries(directory))
            {
                if (Directory.Exists(path))
                {
                    CreateBuildInfoLookupTableForAllFiles(path, buildInfoLookupTable, briraLiaXmlCacher);
                    continue;
                }
                if (path.ToUpper().EndsWith(".GESTURE"))
                {
                    AddBuildInfoLookupTableEntryforFile(path, buildInfoLookupTable, briraLiaXmlCacher);
                }
            }
        }

        /// <summary>
        /// This adds a entry to our buildInfoLookupTable. 
        /// <param name="gestureFilePath">Path to a .gesture file</param>
        /// </summary>
        private void AddBuildInfoLookupTableEntryforFile(string gestureFilePath, Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo> buildInfoLookupTable, LipsyncAudioRebuildReport.BriraLiaXmlCacher briraLiaXmlCacher)
        {
            // The key is the wave file next to the gesture, with the same base name:
            // "C:\w\a\hi.gesture" gives "C:\w\a\hi.WAV".
            string waveName = Path.Combine(Path.GetDirectoryName(gestureFilePath), Path.GetFileNameWithoutExtension(gestureFilePath) + ".WAV");
            DateTime date = assetManager.GetLatestCheckinTime(gestureFilePath);
            // The first gesture for a wave creates its entry, with pack, bank and bank path from
            // the cacher; later gestures for the same wave only raise the stored date.
            if (!buildInfoLookupTable.ContainsKey(waveName))
            {
                LipsyncAudioRebuildReport.AudioRebuildInfo buildInfo = new LipsyncAudioRebuildReport.AudioRebuildInfo();
                LipsyncAudioRebuildReport.PackBankInfo packBankInfo = briraLiaXmlCacher.GetPackAndBankName(waveName);
                buildInfo.PackName = packBankInfo.PackName;
                buildInfo.BankName = packBankInfo.BankName;
                                
                buildInfo.WaveName = waveName;
                buildInfo.BankPath = packBankInfo.BankPath;
                buildInfo.LatestDataUpdate = date;
                buildInfoLookupTable.Add(waveName, buildInfo);
                return;
            }

            // Note: A wavesFile can be used by more than one gesture file, so check the date and update the lookup table for a particular wavesfile to the most recent date that any gesture uses it
            if (buildInfoLookupTable[waveName].LatestDataUpdate < date)
            {
                buildInfoLookupTable[waveName].LatestDataUpdate = date;
            }
        }

        /// <summary>
        /// For each wave and each active platform, the AWC path is built from the backup working
        /// path and the platform's build output, then SFX, the pack, and the bank name plus .AWC.
        /// If the wave's newest gesture check-in is later than that AWC's check-in, the bank path
        /// is queued.
        /// </summary>
        public void BuildOutdatedAWCs(Dictionary<string, LipsyncAudioRebuildReport.AudioRebuildInfo> buildInfoLookupTable)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            HashSet<string> bankRebuildList = new HashSet<string>();

            foreach (KeyValuePair<string, LipsyncAudioRebuildReport.AudioRebuildInfo> entry in buildInfoLookupTable)
            {
                foreach (PlatformSetting setting in projectSettings.GetPlatformSettings())
                {
                    if (!setting.IsActive)
                        continue;

                    // Once any wave or platform has queued this bank, further checks are skipped,
                    // so waves that share a bank add it only once.
                    if (bankRebuildList.Contains(entry.Value.BankPath))
                    {
                        continue;
                    }

                    // GetBackupWorkingPath and BuildOutput are joined by plain string
                    // concatenation before Combine, so any separator between them has to come from
                    // the settings values.
                    string awcPath = Path.Combine(settings.ProjectSettings.GetBackupWorkingPath() + setting.BuildOutput, "SFX", entry.Value.PackName, entry.Value.BankName + ".AWC");
                    if (entry.Value.LatestDataUpdate > assetManager.GetLatestCheckinTime(awcPath))
                        bankRebuildList.Add(entry.Value.BankPath);
                }
            }

            stopwatch.Stop();
            logger.Info(stopwatch.Elapsed.ToString() + " needed to find banks to rebuild");

            // Unlike the staleness check above, this list includes inactive platforms, so the
            // rebuild request names every configured platform tag.
            List<string> platforms = new List<string>();
            foreach (PlatformSetting setting in projectSettings.GetPlatformSettings())
                platforms.Add(setting.PlatformTag);

            // Called even when no bank is out of date, in which case it receives an empty list.
            BankRebuilder.MarkBanksForRebuildAndSubmit(bankRebuildList.ToList(), platforms, assetManager, settings);
        }
    }
}
