/*
 * Marks dialogue lines as recorded once their mastered wave files are in Perforce. Either a
 * submitted changelist's assets or every asset under the configured wave root goes to
 * FindAndUpdateRecordedDialogue. That method parses all watched dialogue files, filters the assets
 * down to wave files, and for each wave searches the dialogue for a line projection whose audio
 * file name equals the wave name. Changed dialogue files are rewritten locally and collected in a
 * new changelist, which is then submitted or deleted; matches and misses go to Emailer as a
 * report. The mode flag and the miss dictionary are static, so they are shared across instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.P4API;
using LORVIVIO.Text.Model;
using DstarExtensions;
using LORVIVIO.Base.Extensions;
using System.ComponentModel;
using System.Reflection;

namespace DstarRecordedCheckboxAutomation
{
    public class DstarRecordedUpdater
    {
        private readonly P4AssetManager assetManager;
        private readonly Settings settings;
        /// <summary>
        /// This number is quoted in the submit description and passed to the report. In depot mode
        /// it stays "No changelist", which does not parse as a number, so the report uses its
        /// generic subject.
        /// </summary>
        private string _changelistContainingWavFiles = "No changelist";
        /// <summary>
        /// True checks out every parsed dialogue file up front; false checks a file out only when a
        /// projection in it changes. Once the changelist entry point sets it false, nothing here
        /// sets it back, so later runs in the same process use per-file checkout.
        /// </summary>
        private static bool updatingAllDialogueFiles = true;

        /// <summary>
        /// Reset at the start of each FindAndUpdateRecordedDialogue call and keyed by the wave's
        /// depot path with the wave root removed.
        /// </summary>
        private static Dictionary<string, DialogueFileToWavFailedMatch> wavsWithoutMatchingDStarFileOrLineProjection;
        /// <summary>
        /// Holds waves whose projection was found, whether or not it was already recorded. It is
        /// never cleared, so repeated runs on one instance accumulate entries.
        /// </summary>
        private List<string> processedWavFiles = new List<string>();

        /// <summary>
        /// Only three of the four combinations of dialogue matched and projection found are listed;
        /// a wave with both gets no entry here.
        /// </summary>
        public enum DialogueFileToWavFailedMatch
        {
            [Description("Line projection is missing, dialogue was found.")]
            DIALOGUE_MATCHED_LINE_PROJECTION_MISSING,
            [Description("Dialogue file could not be found.")]
            DIALOGUE_NOT_MATCHED_LINE_PROJECTION_MISSING,
            [Description("Line projection was found, misnamed dialogue file.")]
            DIALOGUE_NOT_MATCHED_LINE_PROJECTION_FOUND
        }

        public DstarRecordedUpdater(P4AssetManager assetManager, Settings settings)
        {
            this.assetManager = assetManager;
            this.settings = settings;
        }

        /// <summary>
        /// Reads the DescriptionAttribute on the enum member by reflection. For example,
        /// DIALOGUE_NOT_MATCHED_LINE_PROJECTION_MISSING gives "Dialogue file could not be found.";
        /// a member without the attribute yields its own name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }

            return value.ToString();
        }

        public void FindAndUpdateRecordedDialogueInSubmittedChangeList(string changeListNumber, Emailer emailer)
        {
            this._changelistContainingWavFiles = changeListNumber;
            IChangeList submittedChangeList = assetManager.GetChangeList(changeListNumber, true);
            // Switches to per-file checkout before any processing, so only dialogue files that
            // actually change enter the changelist.
            updatingAllDialogueFiles = false;
            // The submitter's address joins the recipients, so they get the report and any later
            // exception email from this Emailer.
            emailer.AddUserAddressToRecipients(new MailAddress(assetManager.GetUserEmailAddress(submittedChangeList.Username)));
            FindAndUpdateRecordedDialogue(submittedChangeList.Assets.ToList(), emailer);
        }

        public void FindAndUpdateRecordedDialogueInDepot(Emailer emailer)
        {
            foreach (var watch in settings.DialogueRecordedReportWatches.Keys)
            {
                assetManager.GetLatest(watch, true);
            }
            // Lists every asset under the wave root; FindAndUpdateRecordedDialogue still filters
            // them down to wave files.
            List<IAsset> entireDepotOfWaveFiles = assetManager.GetAssets(settings.DialogueWavesPath, false).ToList();
            FindAndUpdateRecordedDialogue(entireDepotOfWaveFiles, emailer);
        }

        public void FindAndUpdateRecordedDialogue(List<IAsset> assets, Emailer emailer)
        {
            DialogueStarParser dialogueStarParser = new DialogueStarParser(settings.DStarConfigPath);
            Dictionary<string, Dialogue> allDialogue = new Dictionary<string, Dialogue>();

            // Each watched path is synced and parsed, and the results are merged into one
            // dictionary. Its keys are the paths later used for checkout and for saving.
            foreach (var watch in settings.DialogueRecordedReportWatches.Keys)
            {
                assetManager.GetLatest(watch, true);
                allDialogue.AddRange(dialogueStarParser.ParseToDictionary(assetManager.GetLocalPath(watch)));
            }

            // This changelist collects the dialogue edits.
            // SubmitChangesAndSendSuccessOrFailedMatchesEmail later reverts untouched files and
            // either submits or deletes it.
            IChangeList updatedDstarCL = assetManager.CreateChangeList("Update recorded property for delivered dialogue");

            // check out all files in the dstar depot that will be updated
            if (updatingAllDialogueFiles)
            {
                foreach (string depotPath in allDialogue.Keys)
                {
                    updatedDstarCL.CheckoutAsset(depotPath);
                }
            }

            wavsWithoutMatchingDStarFileOrLineProjection = new Dictionary<string, DialogueFileToWavFailedMatch>();
            bool changelistContainsWaves = false;

            foreach (IAsset file in assets)
            {
                // A case-insensitive filter: the path must contain the wave root, end in .wav, and
                // contain neither /AI/ nor /RE/. For example, .../Waves/SCENE_A/LINE_01.WAV
                // passes, while .../AI/x.wav does not.
                if (file.DepotPath.ToUpper().Contains(settings.DialogueWavesPath.ToUpper()) 
                    && file.DepotPath.ToUpper().EndsWith(".WAV")
                    && !file.DepotPath.ToUpper().Contains("/AI/")
                    && !file.DepotPath.ToUpper().Contains("/RE/"))
                {
                    FindDialogueFile(file, allDialogue, updatedDstarCL, dialogueStarParser);
                    // Set only if at least one asset passed the filter; with none, the changelist
                    // is deleted rather than submitted.
                    changelistContainsWaves = true;
                }
            }
            SubmitChangesAndSendSuccessOrFailedMatchesEmail(emailer, updatedDstarCL, changelistContainsWaves);
        }

        /// <summary>
        /// Takes the wave name and its parent folder from the depot path; for example,
        /// //depot/Waves/SCENE_A/LINE_01.wav gives waveName LINE_01 and folder SCENE_A. A dialogue
        /// whose file name without extension equals the folder counts as matched.
        /// </summary>
        private void FindDialogueFile(IAsset file, Dictionary<string, Dialogue> dialogues, IChangeList updatedDstarCL, DialogueStarParser dialogueStarParser)
        {
            bool dialogueMatched = false;
            bool lineProjectionFound = false;
            List<string> filepath = file.DepotPath.Split('/').ToList();
            string waveName = filepath[filepath.Count - 1];
            waveName = Path.GetFileNameWithoutExtension(waveName);
            filepath.Remove(filepath[filepath.Count - 1]);
            string waveFolderName = filepath[filepath.Count - 1];

            // Every dialogue is searched whether or not its name matches the folder, so a
            // projection can turn up in a differently named file. The loop stops at the first
            // dialogue containing the projection. dialogueMatched stays true once any name
            // matched, while lineProjectionFound reflects only the last dialogue searched.
            foreach (var dialogue in dialogues)
            {
                List<string> dialoguePathParts = dialogue.Key.Split('/').ToList();
                if (Path.GetFileNameWithoutExtension(dialoguePathParts[dialoguePathParts.Count - 1]) == waveFolderName)
                {
                    dialogueMatched = true;
                    lineProjectionFound = FindLineProjectionAndUpdateRecordedProperty(dialogue, waveName, dialogueStarParser, updatedDstarCL);
                }
                else
                {
                    lineProjectionFound = FindLineProjectionAndUpdateRecordedProperty(dialogue, waveName, dialogueStarParser, updatedDstarCL);
                }

                if (lineProjectionFound)
                {
                    break;
                }
            }

            // string.Replace is case-sensitive, while the filter above is not. If the path's case
            // differs from the configured root, the full path is kept.
            string depotPathWithoutWaveFolder = file.DepotPath.Replace(settings.DialogueWavesPath, string.Empty);

            // When the dialogue matched and the projection was found, no warning is added and the
            // wave is only listed as processed.
            if (dialogueMatched && !lineProjectionFound)
            {
                wavsWithoutMatchingDStarFileOrLineProjection.Add(depotPathWithoutWaveFolder, DialogueFileToWavFailedMatch.DIALOGUE_MATCHED_LINE_PROJECTION_MISSING);
            }
            else if (!dialogueMatched && !lineProjectionFound)
            {
                wavsWithoutMatchingDStarFileOrLineProjection.Add(depotPathWithoutWaveFolder, DialogueFileToWavFailedMatch.DIALOGUE_NOT_MATCHED_LINE_PROJECTION_MISSING);
            }
            else if (!dialogueMatched &&  lineProjectionFound)
            {
                wavsWithoutMatchingDStarFileOrLineProjection.Add(depotPathWithoutWaveFolder, DialogueFileToWavFailedMatch.DIALOGUE_NOT_MATCHED_LINE_PROJECTION_FOUND);
            }

            if (lineProjectionFound)
            {
                processedWavFiles.Add(depotPathWithoutWaveFolder);
            }
        }

        /// <summary>
        /// Compares each projection's AudioFilepath to the wave name exactly, including case. After
        /// the first line containing a match, both outer loops stop, but every projection in that
        /// line is still checked. The file is saved only if some projection went from unrecorded to
        /// recorded. The method returns true even when the match was already recorded.
        /// </summary>
        private static bool FindLineProjectionAndUpdateRecordedProperty(KeyValuePair<string, Dialogue> dialogue, string waveName, DialogueStarParser dialogueStarParser, IChangeList updatedDstarCL)
        {
            bool dialoguePropertyUpdated = false;
            bool projectionFound = false;

            foreach (Conversation _conversation in dialogue.Value.Conversations)
            {
                foreach (var _line in _conversation.Lines)
                {
                    foreach (LineProjection _lineProjection in _line.Projections)
                    {
                        if (_lineProjection.AudioFilepath == waveName)
                        {
                            projectionFound = true;
                            if (!_lineProjection.Recorded)
                            {
                                // In all-files mode the file was already checked out before the
                                // wave loop.
                                if (!updatingAllDialogueFiles)
                                {
                                    updatedDstarCL.CheckoutAsset(dialogue.Key);
                                }
                                _lineProjection.Recorded = true;
                                dialoguePropertyUpdated = true;
                            }
                        }
                    }
                    if (projectionFound)
                    {
                        break;
                    }
                }
                if (projectionFound)
                {
                    break;
                }
            }

            if (dialoguePropertyUpdated)
            {
                // The read-only flag is cleared before File.Create truncates the file and the
                // parser writes the whole updated dialogue back.
                FileInfo file = new FileInfo(dialogue.Key);
                file.IsReadOnly = false;
                using (FileStream stream = File.Create(dialogue.Key))
                {
                    dialogueStarParser.Save(dialogue.Value, stream);
                }
            }
            return projectionFound;
        }

        private void SubmitChangesAndSendSuccessOrFailedMatchesEmail(Emailer emailer, IChangeList updatedDstarCL, bool changeListContainsWaves)
        {
            // Files that were checked out but not rewritten are reverted first, so the asset count
            // below reflects only real edits. A failure throws, and Main emails the exception.
            if (!updatedDstarCL.RevertUnchanged())
            {
                throw new Exception(string.Format("Failed to revert unchanged files in changelist: {0}", updatedDstarCL.NumberAsString));
            }
            string submittedChangelistNumber = "0";
            // The non-short-circuit & evaluates both sides. A submit needs at least one edited
            // file and at least one wave that passed the filter.
            if (updatedDstarCL.Assets.Count > 0 & changeListContainsWaves)
            {
                updatedDstarCL.Description = 
                    "Updated recorded property to true for mastered dialogue wave files submitted in changelist " + _changelistContainingWavFiles.ToString() + Environment.NewLine
                    + "This is a submission by an automated process."
                    + Environment.NewLine + "buddy: none" + Environment.NewLine + "Authorization: J Doe";
                if (!updatedDstarCL.Submit(out submittedChangelistNumber))
                {
                    // The changelist is reverted, with argument true, before the exception is
                    // thrown.
                    updatedDstarCL.Revert(true);
                    throw new Exception(string.Format("Failed to submit changelist: {0}", updatedDstarCL.NumberAsString));
                }
            }
            else
            {
                // This branch is also taken when files remain but no wave passed the filter.
                if(!updatedDstarCL.Delete())
                {
                    throw new Exception(string.Format("Failed to delete empty changelist: {0}", updatedDstarCL.NumberAsString));
                }
                // The report then receives a null changelist, and submittedChangelistNumber is
                // still "0".
                updatedDstarCL = null;
            }

            emailer.SendEmailReport(_changelistContainingWavFiles, wavsWithoutMatchingDStarFileOrLineProjection, processedWavFiles, updatedDstarCL, submittedChangelistNumber);
        }
    }
}
