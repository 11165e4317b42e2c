/*
 * Loads a settings XML document into read-only properties for one kind of import run. The
 * constructor walks the direct children of the root element. Shared elements are read for every
 * import type, but each section element (CutsceneImport, PedImport and so on) is handed to its
 * helper method only when it matches the requested ImportType. Several helpers assign the same
 * shared properties, such as Sender and the recipient lists. The project settings are loaded last,
 * and any property whose element is absent stays null, or default for Bugstar.
 */
using rage;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Xml;

namespace WaveImportLib
{
    public class WaveImportSettings
    {
        /// <summary>
        /// Chooses which one section element the constructor reads; each value corresponds to one
        /// section element name in the switch below.
        /// </summary>
        public enum ImportType
        {
            Cutscene,
            Ped,
            ScriptedSpeech,
            DialogueImportConsistencyReport,
            RPMarkerRecovery
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WaveImportSettings(XmlDocument SettingsXml, ImportType importType)
        {
            // Only a null document is rejected here; a loaded document is expected to have a root
            // element, since its DocumentElement is enumerated next.
            if (SettingsXml == null)
            {
                throw new System.Exception("Settings XML is empty");
            }

            // Only direct children of the root element are read. Unknown element names are
            // ignored.
            foreach (XmlNode node in SettingsXml.DocumentElement.ChildNodes)
            {
                // Names are matched exactly and case-sensitively, and if an element appears twice
                // the later one overwrites what the earlier one set.
                switch (node.Name)
                {
                    case "WaveImportPath":
                        WaveImportPath = node.InnerText;
                        break;
                    case "SMTP":
                        SmtpHost = node.InnerText;
                        break;
                    case "SpeechExcelSheetsPath":
                        SpeechExcelSheetsPath = node.InnerText;
                        break;
                    case "DStarConfigPath":
                        DStarConfigPath = node.InnerText;
                        break;
                    case "DStarFilesPath":
                        DStarFilesPath = node.InnerText;
                        break;
                    case "SSBankFolders":
                        // Consecutive separators yield empty entries, for example "A; B" splits
                        // into "A", "" and "B", and newlines or tabs are not separators so they
                        // stay inside entries.
                        SSBankFolders = node.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "BugstarSettings":
                        // Bugstar settings are read whatever the import type.
                        ParseBugstarSettings(node);
                        break;
                    case "RPMarkerRecovery":
                        // A section for another import type is skipped entirely, so the properties
                        // it alone sets (such as DeliveredDialoguePaths or CutsceneNameSuffixes)
                        // remain null.
                        if (importType == ImportType.RPMarkerRecovery)
                        {
                            ParseMarkerRecoverySettings(node);
                        }
                        break;
                    case "CutsceneImport":
                        if (importType == ImportType.Cutscene)
                        {
                            ParseCutsceneSettings(node);
                        }
                        break;
                    case "PedImport":
                        if (importType == ImportType.Ped)
                        {
                            ParsePedSettings(node);
                        }
                        break;
                    case "ScriptedSpeechImport":
                        if (importType == ImportType.ScriptedSpeech)
                        {
                            ParseScriptedSpeechSettings(node);
                        }
                        break;
                    case "DialogueImportConsistencyReport":
                        if (importType == ImportType.DialogueImportConsistencyReport)
                        {
                            ParseDialogueImportConsistencyReportSettings(node);
                        }
                        break;
                    case "PlatformBuildPaths":
                        ParsePlatformBuildPaths(node);
                        break;
                }
            }
            // This path is fixed rather than read from SettingsXml, and it is loaded only after
            // every element has been processed.
            ProjectSettings = new audProjectSettings("x:/rdr3/audio/dev/projectSettings.xml");
        }

        private void ParseBugstarSettings(XmlNode node)
        {
            // Built locally and stored only at the end, so Bugstar keeps its default value until a
            // BugstarSettings element is seen; unknown child names are ignored and missing ones
            // stay null or zero.
            BugstarSettings settings = new BugstarSettings();
            foreach (XmlNode child in node)
            {
                switch (child.Name)
                {
                    case "RestService":
                        settings.RestService = child.InnerText;
                        break;
                    case "UserName":
                        settings.UserName = child.InnerText;
                        break;
                    case "Password":
                        settings.Password = child.InnerText;
                        break;
                    case "Host":
                        settings.Host = child.InnerText;
                        break;
                    case "Project":
                        // uint.Parse throws on text that is not a non-negative whole number up to
                        // 4294967295, and that exception propagates out of the constructor.
                        settings.Project = uint.Parse(child.InnerText);
                        break;
                }
            }
            Bugstar = settings;
        }

        private void ParseMarkerRecoverySettings(XmlNode node)
        {
            foreach (XmlNode child in node)
            {
                switch (child.Name)
                {
                    case "Sender":
                        // MailAddress throws on empty or malformed address text, which aborts
                        // construction.
                        Sender = new MailAddress(child.InnerText);
                        break;
                    case "RecipientsForErrors":
                        RecipientsForErrors = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                }
            }
        }

        private void ParseCutsceneSettings(XmlNode node)
        {
            foreach (XmlNode child in node)
            {
                switch (child.Name)
                {
                    case "AudioSourcePath":
                        // The single AudioSourcePath element holds several paths, split with the
                        // same separators as the root-level lists.
                        AudioSourcePaths = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "APAudioImportPath":
                        APCutsceneAudioImportPath = child.InnerText;
                        break;
                    case "QZAudioImportPath":
                        QZCutsceneAudioImportPath = child.InnerText;
                        break;
                    case "MasteredAudioImportPath":
                        MasteredCutsceneAudioImportPath = child.InnerText;
                        break;
                    case "MPMasteredAudioImportPath":
                        MPMasteredCutsceneAudioImportPath = child.InnerText;
                        break;
                    case "Sender":
                        Sender = new MailAddress(child.InnerText);
                        break;
                    case "RecipientsForErrors":
                        RecipientsForErrors = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "RecipientsForWaveLists":
                        RecipientsForWaveLists = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "NameSuffixes":
                        CutsceneNameSuffixes = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "BugTemplate":
                        // The BugTemplate element node itself is passed on for deserialization.
                        BugTemplate = WaveImportLib.BugTemplate.Deserialize(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the same shared keys as the cutscene section but none of the cutscene import paths
        /// or name suffixes.
        /// </summary>
        private void ParsePedSettings(XmlNode node)
        {
            foreach (XmlNode child in node)
            {
                switch (child.Name)
                {
                    case "AudioSourcePath":
                        AudioSourcePaths = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "Sender":
                        Sender = new MailAddress(child.InnerText);
                        break;
                    case "RecipientsForErrors":
                        RecipientsForErrors = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "RecipientsForWaveLists":
                        RecipientsForWaveLists = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "BugTemplate":
                        BugTemplate = WaveImportLib.BugTemplate.Deserialize(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads exactly the same child names as the ped section, writing the same properties.
        /// </summary>
        private void ParseScriptedSpeechSettings(XmlNode node)
        {
            foreach (XmlNode child in node)
            {
                switch (child.Name)
                {
                    case "AudioSourcePath":
                        AudioSourcePaths = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "Sender":
                        Sender = new MailAddress(child.InnerText);
                        break;
                    case "RecipientsForErrors":
                        RecipientsForErrors = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "RecipientsForWaveLists":
                        RecipientsForWaveLists = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "BugTemplate":
                        BugTemplate = WaveImportLib.BugTemplate.Deserialize(child);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the other sections, this reads DeliveredDialoguePaths instead of AudioSourcePaths
        /// and has no BugTemplate.
        /// </summary>
        private void ParseDialogueImportConsistencyReportSettings(XmlNode node)
        {
            foreach (XmlNode child in node)
            {
                switch (child.Name)
                {
                    case "DeliveredDialoguePaths":
                        DeliveredDialoguePaths = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "Sender":
                        Sender = new MailAddress(child.InnerText);
                        break;
                    case "RecipientsForErrors":
                        RecipientsForErrors = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                    case "RecipientsForWaveLists":
                        RecipientsForWaveLists = child.InnerText.Split(new char[] { ';', ',', ' ' });
                        break;
                }
            }
        }

        /// <summary>
        /// Every child element is taken as a path, whatever its element name. A later
        /// PlatformBuildPaths element replaces the whole list rather than appending to it.
        /// </summary>
        private void ParsePlatformBuildPaths(XmlNode node)
        {
            // A fresh list is made on each call, so an empty PlatformBuildPaths element leaves an
            // empty list, while a missing one leaves the property null.
            PlatformBuildPaths = new List<string>();
            foreach (XmlNode child in node.ChildNodes)
            {
                // Comment nodes and whitespace nodes among the children are also child nodes, so
                // only elements are taken.
                if (child.NodeType == XmlNodeType.Element)
                    PlatformBuildPaths.Add(child.InnerText);
            }
        }

        #region Properties
        /// <summary>
        /// Private setters mean every property is fixed once the constructor returns.
        /// </summary>
        public audProjectSettings ProjectSettings { get; private set; }
        public List<string> PlatformBuildPaths { get; private set; }
        public string WaveImportPath { get; private set; }
        public string SmtpHost { get; private set; }
        public BugstarSettings Bugstar { get; private set; }
        public string[] AudioSourcePaths { get; private set; }
        /// <summary>
        /// Sender and the recipient lists are written by whichever section helper ran for this
        /// import type, so their meaning depends on the ImportType given.
        /// </summary>
        public MailAddress Sender { get; private set; }
        public string[] RecipientsForErrors { get; private set; }
        public string[] RecipientsForWaveLists { get; private set; }
        public BugTemplate BugTemplate { get; private set; }

        //Cutscene settings
        public string APCutsceneAudioImportPath { get; private set; }
        /// <summary>
        /// Cutscene-only paths, set only when the import type is Cutscene and the CutsceneImport
        /// section contains them.
        /// </summary>
        public string QZCutsceneAudioImportPath { get; private set; }
        public string MasteredCutsceneAudioImportPath { get; private set; }
        public string MPMasteredCutsceneAudioImportPath { get; private set; }
        public string[] CutsceneNameSuffixes { get; private set; }

        //Script Speech settings
        public string SpeechExcelSheetsPath { get; private set; }
        /// <summary>
        /// Although grouped with scripted speech, these are read from root-level elements for every
        /// import type, not from the ScriptedSpeechImport section.
        /// </summary>
        public string DStarConfigPath { get; private set; }
        public string DStarFilesPath { get; private set; }

        //Additional paths to check for delievered audio
        public string[] DeliveredDialoguePaths {get; private set;}

        //Additional paths to check for Scripted Speech Bank folders
        public string[] SSBankFolders { get; private set; }
        #endregion

        /// <summary>
        /// A struct, so the Bugstar property hands out a copy: changing fields on the returned
        /// value does not change the stored settings, and Project is zero when no Project element
        /// was given.
        /// </summary>
        public struct BugstarSettings
        {
            public string RestService { get; set; }
            public string UserName;
            public string Password;
            public string Host;
            public uint Project;
        }
    }
}
