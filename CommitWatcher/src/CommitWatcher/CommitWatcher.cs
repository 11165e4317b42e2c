/*
 * Runs as a Windows service that watches configured directories for change files, one per Perforce
 * changelist, and sends email reports about what each changelist touched. Run loads Settings.xml,
 * connects the Perforce asset manager, builds every report object, sets the p4 command-line
 * environment, turns the watchers on and then handles files already waiting. Each file, from the
 * startup scan or a Created event, goes through ProcessFile. ProcessFile holds a workspace lock
 * file while processFileImpl loads the changelist, runs each report whose watch patterns match its
 * files, and deletes the change file. The reports share one Settings object and one asset manager,
 * so Run must finish its setup before any file is handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using NLog;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;
using CommitWatcher.Reports;
using static CommitWatcher.Data.P4ChangeList;
using System.Linq;
using System.Net.Mail;

namespace CommitWatcher.CommitWatcher
{
    /// <summary>
    /// Can run as a service, where OnStart starts Run, or be driven directly by calling Run when
    /// commandLineMode is true.
    /// </summary>
    public class CommitWatcher : ServiceBase
    {
        /// <summary>
        /// Shared by all instances and by the static watcher error handler.
        /// </summary>
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #region Private Members

        /// <summary>
        /// Only changes logging: when true, the settings path is also written to the log.
        /// </summary>
        private readonly bool commandLineMode;
        /// <summary>
        /// One watcher per configured directory that existed at startup; they stay disabled until
        /// Run enables them.
        /// </summary>
        private readonly IList<FileSystemWatcher> fileSystemWatchers;
        private Settings settings;
        private string settingsPath;

        private CommitReport commitReport;
        private PedPsoReport pedpsoReport;
        private ContentXmlReport contentXmlReport;
        private WaveDepotReport waveDepotReport;
        private CollisionSettingsReport collisionSettingsReport;
        private LipSyncReport lipsyncReport;
        private LipsyncRegenReport lipsyncRegenReport;
        private LipsyncAudioRebuildReport lipsyncAudioRebuildReport;
        private GestureAudioRebuildReport gestureAudioRebuildReport;
        private PendingWaveReport pendingWaveReport;
        private WaveslotReport waveslotReport;
        private MetadataObjectSizeReport metadataObjectSizeReport;
        private MissingDialogueReport missingDialogueReport;
        private DeliveredDialogueReport deliveredDialogueReport;
        private IAssetManager assetManager;
        /// <summary>
        /// The same existing directories as the watchers; the startup scan in ProcessPendingFiles
        /// reads them.
        /// </summary>
        private IList<string> filePaths;
        private System.ComponentModel.IContainer components = null;

        #endregion // Private Members

        #region Constructor

        /// <summary>
        /// Registers a process-wide handler, so any unhandled exception on any thread is logged as
        /// fatal and ends the process.
        /// </summary>
        public CommitWatcher(bool commandLineMode)
        {
            this.commandLineMode = commandLineMode;
            this.fileSystemWatchers = new List<FileSystemWatcher>();
            this.ServiceName = "Commit Watcher";

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			logger.Fatal(e.ExceptionObject.ToString());
            // Exit code -1 tells the service host that the process failed rather than stopped
            // normally.
            Environment.Exit(-1);
		}

		#endregion // Constructor

		#region Private Methods

		/// <summary>
		/// Each Init step logs its own error and returns false, so on failure Run returns quietly
		/// with no watchers enabled and no reports created.
		/// </summary>
		public void Run()
        {
            logger.Info("Running the CommitWatcher service");
            #region Initialization
            if (!InitSettings())
                return;
            if (!InitAssetManager())
                return;

            commitReport = new CommitReport(settings, assetManager);
            pedpsoReport = new PedPsoReport(settings, assetManager);
            contentXmlReport = new ContentXmlReport(settings, assetManager);
            waveDepotReport = new WaveDepotReport(settings, assetManager);
            collisionSettingsReport = new CollisionSettingsReport(settings, assetManager);
            lipsyncReport = new LipSyncReport(settings, assetManager);
            lipsyncRegenReport = new LipsyncRegenReport(settings, assetManager);
            lipsyncAudioRebuildReport = new LipsyncAudioRebuildReport(settings, assetManager);
            gestureAudioRebuildReport = new GestureAudioRebuildReport(settings, assetManager);
            pendingWaveReport = new PendingWaveReport(settings, assetManager);
            waveslotReport = new WaveslotReport(settings, assetManager);
            metadataObjectSizeReport = new MetadataObjectSizeReport(settings, assetManager);
            missingDialogueReport = new MissingDialogueReport(settings, assetManager);
            deliveredDialogueReport = new DeliveredDialogueReport(settings, assetManager);
            InitP4EnvVars();
            // The watchers set up in InitSettings raise events only from here on, once the asset
            // manager and the reports exist.
            foreach (var fileSystemWatcher in fileSystemWatchers)
                fileSystemWatcher.EnableRaisingEvents = true;
            // This handles change files that arrived while the service was not running or was
            // still starting. Files that arrive later are handled by the watchers.
            ProcessPendingFiles();
            #endregion // Initialization
        }

        protected override void OnStart(string[] args)
        {
            // Run goes on in its own thread, so the service has started before settings, the
            // Perforce connection and the startup scan are done.
            new Thread(Run).Start();
        }

        protected override void OnStop()
        {
        }

        private static void FileSystemWatcherError(object sender, ErrorEventArgs e)
        {
            logger.Error("Commit Watch Error! " + e.GetException().Message);
        }

        /// <summary>
        /// Settings.xml is a relative path, so it is resolved against the process's current working
        /// directory, not the executable's folder.
        /// </summary>
        private bool InitSettings()
        {
            if (!File.Exists("Settings.xml"))
            {
                logger.Error("No settings.xml for commit watcher found");
                return false;
            }
            try
            {
                settingsPath = "Settings.xml";

                if (commandLineMode)
                    logger.Info("Settings path " + settingsPath);
            
                var settingsXmlDocument = new XmlDocument();
                settingsXmlDocument.Load(settingsPath);

                settings = new Settings(settingsXmlDocument);

				filePaths = new List<string>();
				// A missing directory is skipped with a warning rather than failing startup, so
				// the service can run with fewer watchers, or none, than configured.
				foreach (var filePath in settings.FilePaths)
				{
					if (!Directory.Exists(filePath))
					{
						logger.Warn("Path doesn't exist, unable to initialize file watcher: " + filePath);
						continue;
					}

					filePaths.Add(filePath);
					logger.Info("Initializing file watcher for " + filePath);
					var fileSystemWatcher = new TimeOutFileSystemWatcher(1000);
					// BeginInit and EndInit wrap the property setup; EnableRaisingEvents is left
					// off here and set only in Run.
					fileSystemWatcher.BeginInit();
					fileSystemWatcher.Path = filePath;
					fileSystemWatcher.Created += FileSystemWatcher_FileCreated;
					fileSystemWatcher.Error += FileSystemWatcherError;
					fileSystemWatcher.EndInit();
					fileSystemWatchers.Add(fileSystemWatcher);
				}
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The asset manager is created only when none exists yet, so a repeated call only
        /// reconnects; success needs both a non-null instance and a true result from Connect.
        /// </summary>
        private bool InitAssetManager()
        {
            if (assetManager == null)
            {
                assetManager =
                    AssetManagerFactory.GetInstance(
                        AssetManagerType.Perforce,
                        settings.P4Host, settings.P4Port, settings.P4Workspace, settings.P4User, settings.P4Password,
                        settings.P4DepotRoot);
            }
			bool success = (assetManager != null && assetManager.Connect());
            if (!success)
                logger.Error("Asset manager could not be initialised.");
			return success;
        }

        /// <summary>
        /// Passes the service's Perforce user, workspace and port to p4 set, so command-line p4
        /// calls use the same connection values as the asset manager; the last call runs p4 set
        /// with no arguments.
        /// </summary>
        private void InitP4EnvVars()
        {
            #region Command Line Runner
            Utils.RunCommand("p4", "set P4USER=" + settings.P4User, false);
            Utils.RunCommand("p4", "set P4CLIENT=" + settings.P4Workspace, false);
            Utils.RunCommand("p4", "set P4PORT=" + settings.P4Port, false);
            Utils.RunCommand("p4", "set", false);
            #endregion // Command Line Runner
        }

        /// <summary>
        /// Only the top level of each directory is scanned, and files are handled one by one on the
        /// Run thread while the watchers may already be delivering new files.
        /// </summary>
        private void ProcessPendingFiles()
        {
            foreach (var filePath in filePaths)
            {
                var files = Directory.GetFiles(filePath);
                foreach (var file in files)
                {
                    ProcessFile(file);
                }
            }
        }

        /// <summary>
        /// Called on a watcher thread; anything thrown here reaches the unhandled exception handler
        /// and ends the process.
        /// </summary>
        private void FileSystemWatcher_FileCreated(object sender, FileSystemEventArgs e)
        {
            var fsWatcher = sender as FileSystemWatcher;
            if (fsWatcher == null)
                throw new Exception("Sender not of expected type: FileSystemWatcher");

            Debug.WriteLine(fsWatcher.InternalBufferSize);
            Debug.WriteLine(e.FullPath);

            // Created fires as soon as the file appears, possibly before its writer has finished,
            // so processing waits one second first.
            Thread.Sleep(1000);

            ProcessFile(e.FullPath);
        }

        /// <summary>
        /// Serialises processing across threads and processes through a lock file in the workspace
        /// root, retrying every second until the lock can be taken.
        /// </summary>
        private void ProcessFile(string filePath)
        {
            bool success = false;

            string lockFilePath;
            // Avoids a doubled separator: a root of C:\ws and a root of C:\ws\ both give
            // C:\ws\workspace.lock.
            if (!assetManager.Root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                lockFilePath = assetManager.Root + Path.DirectorySeparatorChar.ToString() + "workspace.lock";
            else
                lockFilePath = assetManager.Root + "workspace.lock";

            while (!success)
            {
                try
                {
                    // FileShare.Delete lets no other open read or write the file, so a second
                    // opener, in this process or another, gets an IOException and waits one
                    // second; the share mode still lets this holder delete the file.
                    using (FileStream fs = new FileStream(lockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete))
                    {
                        try
                        {
                            processFileImpl(filePath);
                        }
                        finally
                        {
                            // The lock file is removed and the loop ends even when processing
                            // throws, so a failing change file is not retried here.
                            File.Delete(lockFilePath);
                            success = true;
                        }
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// lock(this) also keeps the startup scan and watcher events from running reports at the
        /// same time in this process.
        /// </summary>
        private void processFileImpl(string filePath)
        {
			lock (this)
			{
				logger.Info("Processing file " + filePath);
				var fileName = Path.GetFileName(filePath);

				ChangeList changeList;
				try
				{
					// The changelist is looked up by the change file's name alone, without its
					// directory.
					changeList = Utils.RetrieveChangeList(fileName);
				}
				catch(Exception exc)
				{
					logger.Error("Failed to retrieve change list: " + exc.Message);
					// Returning here skips the delete below, so the change file stays in the
					// directory and is handled again by the startup scan the next time Run
					// executes.
					return;
				}

				try
				{
					// The reports run in this order inside one try, so an exception in one skips
					// all later ones; the change file is still deleted afterwards.
					RunCommitReport(changeList, filePath);
					RunPedPsoReport(changeList);
					RunContentXmlReport(changeList);
					RunWaveDepotReport(changeList);
					RunCollisionSettingsReport(changeList);
					RunLipsyncRegenReport(changeList);
					RunPendingWaveReport(changeList);
					RunWaveslotReport(changeList, filePath);
					RunMetadataObjectSizesReport(changeList);
					RunMissingDialogueReport(changeList, filePath, settings.Platforms.ToArray());
					RunDeliveredDialogueReport(changeList);

					// These two rebuild reports use no watch patterns and receive every file in
					// the changelist whenever their setting is on.
					if (settings.RunLipsyncAudioRebuildReport)
						lipsyncAudioRebuildReport.Run(changeList.Files);
					if (settings.RunGestureAudioRebuildReport)
						gestureAudioRebuildReport.Run(changeList.Files);					
				}
				catch (Exception exc)
				{
					logger.Error("Error while processing reports for changelist " + fileName + ": " + exc.ToString());
				}

				logger.Info("Deleting processed file " + filePath);
				try
				{
					File.Delete(filePath);
				}
				catch (Exception exc)
				{
					logger.Error("Failed to delete file " + filePath + ": " + exc.Message);
				}
			}
        }

        /// <summary>
        /// Pairs every changelist file with every watch and matches the watch key as a
        /// case-insensitive regex against the file path. Addresses from all matching pairs go into
        /// one set, so two files matching the same watch with addresses a and b still give just a
        /// and b.
        /// </summary>
        private void RunCommitReport(ChangeList changeList, string filePath)
        {
            var notificationSet = new HashSet<MailAddress>();
            foreach (var kvp in changeList.Files
                .SelectMany(file => settings.CommitReportWatches, 
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
                foreach (var mailAddress in kvp.Value)
                {
                    notificationSet.Add(mailAddress);
                }
            }
            // A match whose watch has no addresses adds nothing, so the report runs only when at
            // least one address was collected.
            if (notificationSet.Any())
            {
                commitReport.Run(filePath, changeList, notificationSet.ToList());
            }
        }

        /// <summary>
        /// Collects each matching file at most once, using the processed flag, and only when a
        /// matching watch has at least one address. Example: a file matching watch A with no
        /// addresses and watch B with x is added once and notifies x.
        /// </summary>
        private void RunPedPsoReport(ChangeList changeList)
        {
            var notificationSet = new HashSet<MailAddress>();
            var changeListFiles = new List<ChangeListFile>();
            foreach (var changeListFile in changeList.Files)
            {
                var processed = false;
                foreach (var kvp in settings.PedPsoReportWatches)
                {
                    if (!Regex.IsMatch(changeListFile.File, kvp.Key, RegexOptions.IgnoreCase))
                        continue;

                    if (kvp.Value.Any() &&
                        !processed)
                    {
                        changeListFiles.Add(changeListFile);
                        processed = true;
                    }

                    foreach (var mailAddress in kvp.Value)
                        notificationSet.Add(mailAddress);
                }
            }
            if (notificationSet.Any())
            {
                pedpsoReport.Run(changeListFiles.ToArray(), notificationSet.ToList());
            }
        }

        /// <summary>
        /// Same selection rule as RunPedPsoReport, using the content XML watches: each file at most
        /// once, only through a watch with at least one address.
        /// </summary>
        private void RunContentXmlReport(ChangeList changeList)
        {
            var notificationSet = new HashSet<MailAddress>();
            var changeListFiles = new List<ChangeListFile>();
            foreach (var changeListFile in changeList.Files)
            {
                var processed = false;
                foreach (var kvp in settings.ContentXmlWatches)
                {
                    if (!Regex.IsMatch(changeListFile.File, kvp.Key, RegexOptions.IgnoreCase))
                        continue;

                    if (kvp.Value.Any() &&
                        !processed)
                    {
                        changeListFiles.Add(changeListFile);
                        processed = true;
                    }

                    foreach (var mailAddress in kvp.Value)
                        notificationSet.Add(mailAddress);
                }
            }
            if (notificationSet.Any())
            {
                contentXmlReport.Run(changeListFiles.ToArray(), notificationSet.ToList());
            }
        }

        /// <summary>
        /// Uses a case-insensitive substring test, not a regex. Each watch key whose text occurs in
        /// any file path runs the report once with the whole changelist; the break stops further
        /// runs for that key.
        /// </summary>
        private void RunDeliveredDialogueReport(ChangeList changeList)
        {
            foreach (var keyValuePair in settings.DeliveredDialogueReportWatches)
            {
                foreach (ChangeListFile file in changeList.Files)
                {
                    if (file.File.ToUpper().Contains(keyValuePair.Key.ToUpper()))
                    {
                        deliveredDialogueReport.Run(changeList, keyValuePair.Value, keyValuePair.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses a case-insensitive prefix test rather than a regex, and runs the report once per
        /// matching file and watch pair. Example: key //depot/audio/ matches //Depot/Audio/a.wav,
        /// and two such files give two runs.
        /// </summary>
        private void RunWaveDepotReport(ChangeList changeList)
        {
            foreach (var changeListFile in changeList.Files)
            {
                var lowerCaseFile = changeListFile.File.ToLower();
                foreach (var kvp in settings.WaveDepotReportWatches)
                {
                    var lowerCasePattern = kvp.Key.ToLower();
                    if (lowerCaseFile.StartsWith(lowerCasePattern))
                    {
                        waveDepotReport.Run(changeListFile.File, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike RunCommitReport, send becomes true on any match, so the report also runs when the
        /// matching watches list no addresses and the set is empty.
        /// </summary>
        private void RunCollisionSettingsReport(ChangeList changeList)
        {
            var send = false;
            var notificationSet = new HashSet<MailAddress>();
            foreach (var kvp in changeList.Files
                .SelectMany(file => settings.CollisionSettingsReportWatches,
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
                send = true;
                foreach (var mailAddress in kvp.Value)
                {
                    notificationSet.Add(mailAddress);
                }
            }
            if (send)
                collisionSettingsReport.Run(notificationSet.ToList());
        }

        /// <summary>
        /// Runs on any pattern match, even with an empty address set, and passes every changelist
        /// file plus the configured lipsync update path.
        /// </summary>
        private void RunLipsyncRegenReport(ChangeList changeList)
        {
            var send = false;
            var notificationSet = new HashSet<MailAddress>();
            foreach (var kvp in changeList.Files
                .SelectMany(file => settings.LipsyncRegenReportWatches,
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
                send = true;
                foreach (var mailAddress in kvp.Value)
                {
                    notificationSet.Add(mailAddress);
                }
            }
            if (send)
                lipsyncRegenReport.Run(changeList.Files, settings.LipsyncUpdateFilePath, notificationSet.ToList());
        }

        /// <summary>
        /// Runs on any pattern match, even with an empty address set, and also passes the
        /// changelist number and the configured platforms.
        /// </summary>
        private void RunPendingWaveReport(ChangeList changeList)
        {
			bool send = false;
			HashSet<MailAddress> notificationSet = new HashSet<MailAddress>();
			foreach (var kvp in changeList.Files
                .SelectMany(file => settings.PendingWaveReportWatches,
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
				send = true;
				foreach (var mailAddress in kvp.Value)
				{
					notificationSet.Add(mailAddress);
				}
            }
            if (send)
                pendingWaveReport.Run(changeList.Files, notificationSet.ToList(), changeList.ChangeListNumber, 
                    settings.Platforms.ToArray());
        }

        /// <summary>
        /// Needs at least one address from the matching watches; the report receives the change
        /// file path as well as the changelist.
        /// </summary>
        private void RunWaveslotReport(ChangeList changeList, string filePath)
        {
            var notificationSet = new HashSet<MailAddress>();
            foreach (var kvp in changeList.Files
                .SelectMany(file => settings.WaveslotReportWatches,
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
                foreach (var mailAddress in kvp.Value)
                {
                    notificationSet.Add(mailAddress);
                }
            }
            if (!notificationSet.Any())
                return;
            waveslotReport.Run(filePath, changeList, notificationSet.ToList());
        }

        /// <summary>
        /// Needs at least one collected address; the report receives the HashSet itself rather than
        /// a list.
        /// </summary>
        private void RunMetadataObjectSizesReport(ChangeList changeList)
        {
            var notificationSet = new HashSet<MailAddress>();
            foreach (var kvp in changeList.Files
                .SelectMany(file => settings.MetadataObjectSizesReportWatches,
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
                foreach (var mailAddress in kvp.Value)
                {
                    notificationSet.Add(mailAddress);
                }
            }
            if (!notificationSet.Any())
                return;
            metadataObjectSizeReport.Run(changeList, notificationSet);
        }

        /// <summary>
        /// Needs at least one address. The report then runs once per platform-specific pack list
        /// and once for the template itself.
        /// </summary>
        private void RunMissingDialogueReport(ChangeList changeList, string filePath, String[] platforms)
        {
            var notificationSet = new HashSet<MailAddress>();
            foreach (var kvp in changeList.Files
                .SelectMany(file => settings.MissingDialogueReportWatches,
                    (file, kvp) => new { file, kvp })
                .Where(b => Regex.IsMatch(b.file.File, b.kvp.Key, RegexOptions.IgnoreCase))
                .Select(b => b.kvp))
            {
                foreach (var mailAddress in kvp.Value)
                {
                    notificationSet.Add(mailAddress);
                }
            }

            if (!notificationSet.Any())
                return;

			string waveListTemplate = settings.GenericBriraLiaPackListFilePath;
			ICollection<string> platformSpecificBuiltWaveListPaths = new List<string>();
			foreach (String platf in platforms)
			{
				// Each platform replaces the {platform} placeholder. Example: template
				// lists/{platform}/pack.txt with platforms PS and XB gives lists/PS/pack.txt and
				// lists/XB/pack.txt. A template without the placeholder yields the same path for
				// every platform.
				platformSpecificBuiltWaveListPaths.Add(waveListTemplate.Replace("{platform}", platf));
			}

			foreach (String filename in platformSpecificBuiltWaveListPaths)
			{
				missingDialogueReport.Run(filename, notificationSet.ToList());
			}
            // This extra run uses the unreplaced template path, so with two platforms the report
            // runs three times.
            missingDialogueReport.Run(settings.GenericBriraLiaPackListFilePath, notificationSet.ToList());
        }

        #endregion // Private Methods

        /// <summary>
        /// Standard service disposal: releases components when disposing explicitly, then lets
        /// ServiceBase release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
