/*
 * Loads the watcher's configuration from an XML document in one constructor pass. Each child of
 * the root element is dispatched by its name either to a property assignment or to a private Parse
 * helper that reads that element's own children. Watch elements fill report-specific dictionaries
 * that map a depot path to a recipient list, and Report elements switch on two run flags. A
 * ProjectSettingsPath element loads a project settings object at once, and the MetadataTypes and
 * MetadataFiles getters read from it. Every property setter is private and the two path fields are
 * readonly, so values come only from the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Xml;

using rage;

namespace CommitWatcher
{
    /// <summary>
    /// Settings are read once from an XML document, one child element of the root per setting.
    /// Unknown elements are ignored, and a repeated element overwrites the earlier value, except
    /// where values are added to a list.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Initializes Settings using an XmlDocument.
        /// </summary>
        /// <param name="doc">XML document with settings data.</param>
        public Settings(XmlDocument doc)
        {
            // Every watch dictionary is created here before parsing, so a report with no Watch
            // entries gives an empty dictionary, never null.
            CommitReportWatches = new Dictionary<string, List<MailAddress>>();
            PedPsoReportWatches = new Dictionary<string, List<MailAddress>>();
            ContentXmlWatches = new Dictionary<string, List<MailAddress>>();
            WaveDepotReportWatches = new Dictionary<string, List<MailAddress>>();
            CollisionSettingsReportWatches = new Dictionary<string, List<MailAddress>>();
            WaveslotReportWatches = new Dictionary<string, List<MailAddress>>();
            MetadataObjectSizesReportWatches = new Dictionary<string, List<MailAddress>>();
            LipsyncRegenReportWatches = new Dictionary<string, List<MailAddress>>();
            PendingWaveReportWatches = new Dictionary<string, List<MailAddress>>();
            MissingDialogueReportWatches = new Dictionary<string, List<MailAddress>>();
            DeliveredDialogueReportWatches = new Dictionary<string, List<MailAddress>>();
            // These two lists are created before parsing so FilePath and Path entries can append
            // to them. Platforms and WaveBankGroups are not created here and stay null unless
            // their elements appear.
            FilePaths = new List<string>();
            GameObjectsPaths = new List<string>();

            // parse xml document
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                // XmlNode.Name is also "#comment", "#text" and so on for non-element children, and
                // those fall through the switch unmatched.
                string nodeName = node.Name;

                // Element names are matched exactly and case-sensitively, so "filepath" is ignored
                // rather than treated as "FilePath".
                switch (nodeName)
                {
                    case "Platforms":
                        ParsePlatformSettings(node);
                        break;
                    case "FilePath":
                        // Every FilePath element is appended, in document order, and none replaces
                        // an earlier one.
                        FilePaths.Add(node.InnerText);
                        break;
                    case "Project":
                        // InnerText is used as it stands, without trimming, so surrounding spaces
                        // inside the element become part of the value.
                        Project = node.InnerText;
                        break;
                    case "SMTP":
                        SmtpHost = node.InnerText;
                        break;
                    case "Sender":
                        // The MailAddress constructor throws FormatException on an empty or
                        // malformed address, which aborts the whole load.
                        From = new MailAddress(node.InnerText);
                        break;
                    case "AssetManager":
                        ParseAssetSettings(node);
                        break;
                    case "Watch":
                        ParseWatchSettings(node);
                        break;
                    case "Report":
                        ParseReportSettings(node);
                        break;
                    case "AssetBuildPath":
                        AssetBuildPath = node.InnerText;
                        break;
                    case "WaveRootPath":
                        WaveRootPath = node.InnerText;
                        break;
                    case "GameObjectsPaths":
                        foreach(XmlNode child in node.ChildNodes)
                        {
                            // Equals here is an ordinal, case-sensitive comparison, and any child
                            // not named "Path" is skipped.
                            if (child.Name.Equals("Path")) GameObjectsPaths.Add(child.InnerText);
                        }
                        break;
                    case "ModelAudioCollisionList":
                        ModelAudioCollisionListPath = node.InnerText;
                        break;
                    case "LipsyncUpdateFilePath":
                        LipsyncUpdateFilePath = node.InnerText;
                        break;
                    case "ProjectSettingsPath":
                        // The path is stored before the file is loaded, so the property is already
                        // set when InitProjectSettings throws, although the exception ends the
                        // constructor.
                        ProjectSettingsPath = node.InnerText;
                        // The project settings file is loaded at once and must already exist, so a
                        // bad path throws while the settings are being read.
                        InitProjectSettings(node.InnerText);
                        break;
                    case "WorkingPath":
                        WorkingPath = node.InnerText;
                        break;
                    case "BuiltWavePath":
                        // Stored as a template. BankRebuilder replaces a "{platform}" token,
                        // ignoring case, with each platform name and appends
                        // "<pack>_pack_file.xml" to the resolved local path.
                        BuiltWavePath = node.InnerText;
                        break;
                    case "PendingWavePath":
                        // Also a "{platform}" template, resolved the same way in BankRebuilder,
                        // which appends "<pack>.xml" to name the pending-waves file for a pack.
                        PendingWavePath = node.InnerText;
                        break;
                    case "AudioConfigDataPath":
                        AudioConfigDataPath = node.InnerText;
                        break;
                    case "AudioDefinitionsPath":
                        AudioDefinitionsPath = node.InnerText;
                        break;
                    case "SimpleTypesDefinitionsPath":
                        SimpleTypesDefinitionsPath = node.InnerText;
                        break;
                    case "RuntimeConfigPath":
                        RuntimeConfigPath = node.InnerText;
                        break;
                    case "RuntimeSfxPath":
                        RuntimeSfxPath = node.InnerText;
                        break;
                    case "MetadataCompilerExePath":
                        MetadataCompilerExePath = node.InnerText;
                        break;
                    case "WaveSlotSettingsPath":
                        WaveSlotSettingsPath = node.InnerText;
                        break;
                    case "GenericBriraLiaPackListFilePath":
                        GenericBriraLiaPackListFilePath = node.InnerText;
                        break;
                    case "ObjectSizeReportPath":
                        ObjectSizeReportPath = node.InnerText;
                        break;
                    case "BankSizePath":
                        BankSizePath = node.InnerText;
                        break;
                    case "WaveBankGroups":
                        ParseWaveBankGroups(node);
                        break;
                    case "GrabP4ApplicationPath":
                        GrabP4ApplicationPath = node.InnerText;
                        break;
                    case "DialogueDeliveryPath":
                        DialogueDeliveryPath = node.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Any platforms we are generating data for.
        /// </summary>
        public ISet<string> Platforms
        {
            // Null until a Platforms element is read. GetPlatfromFromFile iterates this set, so a
            // document without Platforms makes that call throw a NullReferenceException.
            get;
            private set;
        }

        public IList<string> FilePaths
        {
            get;
            private set;
        }

        public MailAddress From
        {
            get;
            private set;
        }

        public string Project
        {
            get;
            private set;
        }

        public rage.audProjectSettings ProjectSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null rather than an empty sequence when no ProjectSettingsPath was given.
        /// </summary>
        public IEnumerable<rage.audMetadataType> MetadataTypes
        {
            get { return ProjectSettings != null ? ProjectSettings.GetMetadataTypes() : null; }
        }

        public IEnumerable<rage.audMetadataFile> MetadataFiles
        {
            // Like MetadataTypes, this returns null when no project settings were loaded, and
            // otherwise asks the loaded settings on each access.
            get { return ProjectSettings != null ? ProjectSettings.GetMetadataSettings() : null; }
        }

        /// <summary>
        /// Readonly fields are assignable only in the constructor, which is where these two are
        /// set.
        /// </summary>
        public readonly string AssetBuildPath;

        public readonly string WaveRootPath;

        public string SmtpHost
        {
            get;
            private set;
        }

        public List<string> GameObjectsPaths
        {
            get;
            private set;
        } 

        public string ModelAudioCollisionListPath
        {
            get;
            private set;
        }

        public string LipsyncUpdateFilePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Each of the P4 values is null unless the AssetManager element contains a child with
        /// exactly that name.
        /// </summary>
        public string P4Host
        {
            get;
            private set;
        }

        public string P4Port
        {
            get;
            private set;
        }

        public string P4Workspace
        {
            get;
            private set;
        }

        public string P4User
        {
            get;
            private set;
        }

        public string P4Password
        {
            get;
            private set;
        }

        public string P4DepotRoot
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> CommitReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> PedPsoReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> ContentXmlWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> WaveDepotReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> CollisionSettingsReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> WaveslotReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> MissingDialogueReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> DeliveredDialogueReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> MetadataObjectSizesReportWatches
        {
            get;
            private set;
        }

        public Dictionary<string, List<MailAddress>> LipsyncRegenReportWatches
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts false and is only ever set to true, by ParseReportSettings when a matching Report
        /// element is read.
        /// </summary>
        private bool runLipsyncAudioRebuildReport = false;

        public bool RunLipsyncAudioRebuildReport
        {
            get
            {
                return runLipsyncAudioRebuildReport;
            }
            private set
            {
                runLipsyncAudioRebuildReport = value;
            }
        }

        private bool runGestureAudioRebuildReport = false;

        public bool RunGestureAudioRebuildReport
        {
            get
            {
                return runGestureAudioRebuildReport;
            }
            private set
            {
                runGestureAudioRebuildReport = value;
            }
        }

        public Dictionary<string, List<MailAddress>> PendingWaveReportWatches
        {
            get;
            private set;
        }

        public string ProjectSettingsPath
        {
            get;
            private set;
        }

        public string WorkingPath
        {
            get;
            private set;
        }

        public string BuiltWavePath
        {
            get;
            private set;
        }

        public string PendingWavePath
        {
            get;
            private set;
        }

        public string AudioConfigDataPath
        {
            get;
            private set;
        }

        public string AudioDefinitionsPath
        {
            get;
            private set;
        }

        public string SimpleTypesDefinitionsPath
        {
            get;
            private set;
        }

        public string RuntimeConfigPath
        {
            get;
            private set;
        }
        public string RuntimeSfxPath
        {
            get;
            private set;
        }

        public string MetadataCompilerExePath
        {
            get;
            private set;
        }

        public string WaveSlotSettingsPath
        {
            get;
            private set;
        }

        public string ObjectSizeReportPath
        {
            get;
            private set;
        }
        public string BankSizePath
        {
            get;
            private set;
        }

        public string GenericBriraLiaPackListFilePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Null when the document has no WaveBankGroups element, not an empty dictionary.
        /// </summary>
        public IDictionary<string, IList<string>> WaveBankGroups
        {
            get;
            private set;
        }

        public string GrabP4ApplicationPath
        {
            get;
            private set;
        }

        public string DialogueDeliveryPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Parses the platform settings.
        /// </summary>
        /// <param name="node">Node to parse.</param>
        private void ParsePlatformSettings(XmlNode node)
        {
            // A new set is made on every call, so when the document has several Platforms elements
            // only the last one's platforms are kept.
            Platforms = new HashSet<String>();

            foreach (XmlNode platform in node.ChildNodes)
            {
                string nodeName = platform.Name;

                switch (nodeName)
                {
                    case "Platform":
                        // HashSet uses the default case-sensitive string comparison, so a repeated
                        // name is stored once but "PS4" and "ps4" are kept as two platforms.
                        Platforms.Add(platform.InnerText);
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the asset settings.
        /// </summary>
        /// <param name="node">Node to parse.</param>
        private void ParseAssetSettings(XmlNode node)
        {
            foreach (XmlNode settingNode in node.ChildNodes)
            {
                string nodeName = settingNode.Name;

                switch (nodeName)
                {
                    case "P4Host":
                        // A repeated AssetManager element overwrites only the P4 values it
                        // contains, and the rest keep what an earlier element set.
                        P4Host = settingNode.InnerText;
                        break;
                    case "P4Port":
                        P4Port = settingNode.InnerText;
                        break;
                    case "P4Workspace":
                        P4Workspace = settingNode.InnerText;
                        break;
                    case "P4User":
                        P4User = settingNode.InnerText;
                        break;
                    case "P4Password":
                        P4Password = settingNode.InnerText;
                        break;
                    case "P4DepotRoot":
                        P4DepotRoot = settingNode.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the report settings.
        /// </summary>
        /// <param name="node">Node to parse</param>
        private void ParseReportSettings(XmlNode node)
        {
            // InnerText concatenates all text below the node, so a Report element with nested
            // children is tested against their joined text.
            string reportName = node.InnerText;

            // A substring test, so any text containing the report name turns the flag on. Flags
            // are never turned off, and a text containing both names sets only the lipsync flag.
            if (reportName.Contains("LipsyncAudioRebuildReport"))
            {
                RunLipsyncAudioRebuildReport = true;
            }
            else if (reportName.Contains("GestureAudioRebuildReport"))
            {
                RunGestureAudioRebuildReport = true;
            }
        }
        
        /// <summary>
        /// A Watch needs at least one To, a DepotPath and at least one Report, otherwise the load
        /// throws. The last DepotPath wins. One recipient list is shared by every report type the
        /// watch names.
        /// </summary>
        private void ParseWatchSettings(XmlNode node)
        {
            // Starting from an empty string makes a Watch with no DepotPath child fail the
            // validity check below.
            string depotPath = string.Empty;
            List<string> reportTypes = new List<string>();
            List<MailAddress> recipients = new List<MailAddress>();

            foreach (XmlNode watchSettingNode in node.ChildNodes)
            {
                string nodeName = watchSettingNode.Name;

                switch (nodeName)
                {
                    case "To":
                        // A malformed To address throws FormatException from the MailAddress
                        // constructor here, before the "Invalid watch object" check is reached.
                        recipients.Add(new MailAddress(watchSettingNode.InnerText));
                        break;
                    case "DepotPath":
                        depotPath = watchSettingNode.InnerText;
                        break;
                    case "Report":
                        // Duplicate Report names in one Watch are harmless, because each report
                        // type below is tested once with Contains.
                        reportTypes.Add(watchSettingNode.InnerText);
                        break;
                }
            }

            // Report names the code does not recognise still pass this check, but register
            // nothing.
            if (recipients.Count == 0 || string.IsNullOrEmpty(depotPath) || reportTypes.Any() == false)
            {
                throw new Exception("Invalid watch object");
            }

            // List.Contains compares exactly, so "commitreport" registers nothing. The same
            // recipients list instance is stored in every dictionary this watch names, so changing
            // it through one report's entry changes it for the others too.
            if (reportTypes.Contains("CommitReport"))
            {
                // Dictionary.Add throws ArgumentException when a second Watch uses the same depot
                // path for the same report type.
                CommitReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("PedPsoReport"))
            {
                PedPsoReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("ContentXmlReport"))
            {
               ContentXmlWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("WaveDepotReport"))
            {
                WaveDepotReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("CollisionSettingsReport"))
            {
                CollisionSettingsReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("WaveslotReport"))
            {
                WaveslotReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("MetadataObjectSizesReport"))
            {
                MetadataObjectSizesReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("LipsyncRegenReport"))
            {
                LipsyncRegenReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("PendingWaveReport"))
            {
                PendingWaveReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("MissingDialogueReport"))
            {
                MissingDialogueReportWatches.Add(depotPath, recipients);
            }

            if (reportTypes.Contains("DeliveredDialogueReport"))
            {
                DeliveredDialogueReportWatches.Add(depotPath, recipients);
            }
        }

        /// <summary>
        /// Parses the wave bank group definitions
        /// </summary>
        /// <param name="node">Node to parse.</param>
        private void ParseWaveBankGroups(XmlNode node)
        {
            // The group name attribute is required, and a missing one throws a
            // NullReferenceException. A repeated name replaces the earlier patterns.
            WaveBankGroups = new Dictionary<string, IList<string>>();

            // The dictionary is replaced on each call, so with several WaveBankGroups elements
            // only the groups in the last one survive.
            foreach (XmlNode groupNode in node.ChildNodes)
            {
                string nodeName = groupNode.Name;

                switch (nodeName)
                {
                    case "Group":
                        string name = groupNode.Attributes["name"].Value;
                        List<string> patterns = new List<string>();

                        // Patterns keep their document order, and a Group with no Pattern children
                        // is still registered with an empty list.
                        foreach (XmlNode child in groupNode.ChildNodes)
                        {
                            string childName = child.Name;

                            switch (childName)
                            {
                                case "Pattern":
                                    patterns.Add(child.InnerText);
                                    break;
                            }
                        }

                        WaveBankGroups[name] = patterns;
                        break;
                }
            }
        }

        /// <summary>
        /// Throws if the file is missing, so ProjectSettings is never set from a missing path.
        /// </summary>
        private void InitProjectSettings(string projectSettingsPath)
        {
            // File.Exists returns false rather than throwing for an empty or invalid path, so an
            // empty ProjectSettingsPath element also ends in this exception. A relative path is
            // checked against the process's current directory.
            if (!File.Exists(projectSettingsPath))
            {
                throw new Exception("Failed to find project settings file: " + projectSettingsPath);
            }

            ProjectSettings = new rage.audProjectSettings(projectSettingsPath);
        }
    }
}
