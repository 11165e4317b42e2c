/*
 * Provides the shared workflow for importing audio waves from a version-control depot. A concrete
 * importer gets its assets either from one submitted changelist or from every configured source
 * path, and does the import itself through the abstract members. The helpers here integrate waves
 * into a destination changelist, resolve it by accepting the incoming side, and revert waves in an
 * unsupported format. On an empty run they revert and delete the changelist and waive its bug.
 * Per-wave errors collect in wavesWithErrors and are emailed and noted on the bug by
 * ReportWavesWithErrors.
 */
using System;
using System.Collections.Concurrent;
using Solvitra.AssetManager.P4API;
using Rave.SpeechWaves;
using Solvitra.AssetManager.Interfaces;
using LORVIVIO.Interop.Bugstar;
using System.Collections.Generic;
using GalvoTra;
using System.Linq;
using System.IO;
using System.Text;
using Solvitra.AssetManager.Infrastructure.Enums;
using Wavelib;

namespace WaveImportLib
{
	public abstract class AudioImporter
	{
		/// <summary>
		/// Shared by every importer instance; keys compare ignoring case under the current culture,
		/// so "A.WAV" and "a.wav" are one entry.
		/// </summary>
		protected static readonly ConcurrentDictionary<string, SpeechWave> ExistingWaves = new ConcurrentDictionary<string, SpeechWave>(StringComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Keyed by platform build path to that platform's built pack file paths;
		/// GetBankNameIfItExists reads the entry for the last configured platform, so that key must
		/// be present before it is called.
		/// </summary>
		protected static Dictionary<string, List<string>> builtWavePacksPerPlatform = new Dictionary<string, List<string>>();
		protected readonly P4AssetManager assetManager;
		protected readonly WaveImportSettings settings;
		protected readonly BugStarConnection bugStarConnection;
		protected readonly Emailer emailer;
		/// <summary>
		/// Each entry is a wave path and its error joined by a newline; filled by
		/// AddWaveWithErrorToList and sent by ReportWavesWithErrors.
		/// </summary>
		protected readonly List<string> wavesWithErrors = new List<string>();

		public AudioImporter(P4AssetManager assetManager, WaveImportSettings settings, BugStarConnection bugStarConnection, Emailer emailer)
		{
			this.assetManager = assetManager;
			this.settings = settings;
			this.bugStarConnection = bugStarConnection;
			this.emailer = emailer;
		}

		public void ImportAudioFromSubmittedChangeList(string changeListNumber)
		{
			var changelist = assetManager.GetChangeList(changeListNumber, true);
			// The submitter joins the wave-list recipients before importing, so the error list
			// mailed later also reaches them.
			emailer.AddUserAddressToRecipients(assetManager.GetUserEmailAddress(changelist.Username));
			try
			{
				ImportAudio(changelist.Assets.ToList(), changeListNumber);
			}
			catch (Exception exception)
			{
				// The failure is mailed to the error recipients first; the rethrown exception
				// carries only the message, not the original type or stack trace.
				emailer.SendException(exception);
				throw new Exception(exception.Message);
			}
		}

		public void ImportAudioFromDepot()
		{
			var assets = new List<IAsset>();
			foreach (var path in settings.AudioSourcePaths)
			{
				assets.AddRange(assetManager.GetAssets(path, true, -1).ToList());
			}
			// A null changelist number is what makes CreateBug choose the depot-wide summary and
			// description.
			ImportAudio(assets, null);
		}

		protected abstract void ImportAudio(List<IAsset> assets, string changeListNumber);

		protected abstract bool FileIsValidForImport(string filePath);

		protected abstract void IntegrateWaveFilesAndAddThemToChangelist(string waveSourcePath, IChangeList importedAudioCL);

		protected abstract void UpdatePendingWavesXml(IChangeList importedAudioCL);

		protected Bug CreateBug(string audioType, string changeListNumber, List<IAsset> assets)
		{
			string summary;
			var description = new StringBuilder();
			// Example: with 49 assets the description lists every valid path in upper case, one
			// per line; with 50 or more it stays empty and only the summary names the changelist.
			if (!string.IsNullOrEmpty(changeListNumber))
			{
				summary = string.Format("[{0} Audio Import] {0} Audio Import Automation For Changelist: ", audioType) + changeListNumber;

				//If less than 50 assets were submited append them to the bug's description
				if (assets.Count < 50)
				{
					foreach (var asset in assets)
					{
						if (FileIsValidForImport(asset.DepotPath.ToUpper()))
						{
							description.Append(asset.DepotPath.ToUpper());
							description.Append("\n");
						}
					}
				}
			}
			else
			{
				summary = string.Format("[{0} Audio Import] Automated {0} Audio Import From Depot", audioType);
				description.Append(string.Format("Will automatically import any for {0} audio wave files to RAVE, that have not been previously imported", audioType));
			}
			return bugStarConnection.CreateBug(settings.BugTemplate, summary, description.ToString());
		}

		/// <summary>
		/// Finds the first built pack for the last configured platform whose path contains
		/// packName, ignoring case, and takes the bank holding waveName. That bank's name is
		/// returned only when its voice tag matches voiceName, ignoring case. Otherwise the
		/// caller's bankName comes back unchanged, so a wave keeps its existing bank only for the
		/// same voice.
		/// </summary>
		protected string GetBankNameIfItExists(string packName, string waveName, string voiceName, string bankName)
		{
			//Check if it already exists in a different built pack
			var existingBank = GalvoTra.Loader.GetPack(builtWavePacksPerPlatform[settings.PlatformBuildPaths.Last()].FirstOrDefault(p => p.ToUpper().Contains(packName.ToUpper()))).GetBankContainingWave(waveName);

			if (existingBank != null && string.Equals(existingBank.GetTagValue<BankElement>("voice", existingBank), voiceName, StringComparison.CurrentCultureIgnoreCase))
			{
				return existingBank.name;
			}

			return bankName;
		}

		protected virtual void DeleteChangelistAndWaiveBug(IChangeList importedAudioCL, string clNumber, uint bugId, string comment = "No new waves to import. ")
		{
			// Local paths of XML files opened for add are captured before the revert, while their
			// action still reads as add; after the revert they are deleted from disk so no new XML
			// is left behind.
			var xmlAssets = importedAudioCL.Assets.Where(asset => asset.DepotPath.ToUpper().EndsWith(".XML")).ToList();
			var xmlFilesToBeDeleted = new List<string>();
			foreach (var asset in xmlAssets)
			{
				if (asset.Action.ToLower().Contains("add") && File.Exists(asset.LocalPath))
				{
					xmlFilesToBeDeleted.Add(asset.LocalPath);
				}
			}

			if (!importedAudioCL.Revert(false, false))
			{
				throw new Exception(String.Format("Failed to revert changelist: {0}", importedAudioCL.NumberAsString));
			}

			foreach (var file in xmlFilesToBeDeleted)
			{
				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}

			// The changelist is deleted only after its files are reverted, since a changelist with
			// open files cannot be deleted.
			if (!importedAudioCL.Delete())
			{
				throw new Exception(String.Format("Failed to delete changelist: {0}", importedAudioCL.NumberAsString));
			}

			// Only this exact text, with its trailing space and full stop, marks the run as having
			// imported nothing.
			if (comment == "No new waves to import. ")
			{
				ReportWavesWithErrors(bugId, clNumber, true);
			}
			else
			{
				ReportWavesWithErrors(bugId, clNumber);
			}

			// Waiving is skipped when there is no bug connection; any failure here is rethrown
			// with the caller's comment as a prefix.
			try
			{
				if (bugStarConnection != null)
				{
					bugStarConnection.WaiveBug(bugId);
					bugStarConnection.AddCommentToBug(bugId, comment + "Bug waived.");
				}
			}
			catch (Exception exception)
			{
				throw new Exception(comment + "Failed to waive bug. Exception: " + exception.Message);
			}
		}

		protected void ResolveFilesInChangelist(IChangeList importedAudioCL, bool updatedPendingWaves)
		{
			// The changelist is fetched again by number so the asset list reflects its current
			// contents rather than the passed object's.
			var audioChangeList = assetManager.GetChangeList(importedAudioCL.Number, true);
			try
			{
				foreach (var asset in audioChangeList.Assets)
				{
					assetManager.Resolve(asset.DepotPath, ResolveAction.AcceptTheirs);
				}
			}
			catch (Exception exception)
			{
				// The message tells which stage failed: before or after the pending-waves XML was
				// updated.
				if (!updatedPendingWaves)
				{
					throw new Exception("Wave files integrated but before updating pending waves xml, failed to resolve files in changelist: "
											+ importedAudioCL.Number + ".  Exception: " + exception.Message);
				}

				throw new Exception("Audio imported but failed to resolve files in changelist: " + importedAudioCL.Number + ".  Exception: " + exception.Message);
			}
		}

		protected void IntegrateWaveFileToRaveAssetPath(string waveImportSourcePath, string waveImportDestinationPath, IChangeList importedAudioChangeList)
		{
			// An empty destination skips integration; the changelist number must parse as an Int32
			// or Convert throws.
			if (waveImportDestinationPath != string.Empty)
			{
				assetManager.IntegrateChanges(waveImportSourcePath, waveImportDestinationPath, Convert.ToInt32(importedAudioChangeList.Number));
			}
		}

		protected void AddWaveWithErrorToList(string wave, string error)
		{
			var wavePath = assetManager.GetDepotPath(wave);
			// Each configured source path, upper-cased, is removed from the depot path to shorten
			// the reported name.
			foreach (var path in settings.AudioSourcePaths)
			{
				wavePath = wavePath.Replace(path.ToUpper(), string.Empty);
			}

			string waveWithError = wavePath + Environment.NewLine + error;

			// Duplicates are judged on the whole path-plus-error text, so one wave with two
			// different errors gives two entries.
			if (!wavesWithErrors.Contains(waveWithError))
			{
				wavesWithErrors.Add(waveWithError);
			}
		}

		protected string GetWavePathWithOutImportPath(string waveDestinationPath)
		{
			var waveImportPath = assetManager.GetLocalPath(settings.WaveImportPath);
			// The result is upper case, which matters wherever it is used as a key, as in
			// listAffectedByRevertedWaves.
			return waveDestinationPath.ToUpper().Replace(waveImportPath.ToUpper(), string.Empty);
		}

		protected string GetWavePathWithOutSourcePath(string waveSourcePath)
		{
			// Starts from the upper-cased input and strips each source path in turn; with no
			// source paths configured the loop never runs and an empty string is returned.
			var path = string.Empty;
			var first = true;
			foreach (var pathToRemove in settings.AudioSourcePaths)
			{
				path = (first ? waveSourcePath.ToUpper() : path).Replace(pathToRemove.ToUpper(), string.Empty);
				first = false;
			}
			return path;
		}

		protected IEnumerable<string> GetPackLocationsFromBriraLiaPackList(string platformPath)
		{
			// Pack lists are the XML files directly inside the platform's BriraLia folder;
			// subfolders are not searched.
			var packDirectory = new DirectoryInfo(assetManager.GetLocalPath(platformPath + @"\BriraLia\"));
			// GetFiles throws DirectoryNotFoundException when the folder is absent; the sequence
			// yields full local paths.
			return packDirectory.GetFiles("*.xml").Select(file => file.FullName);
		}

		protected void RevertWavesWithTooManyChannelsOrBitsPerSample(IChangeList importedAudioCL, List<string> listAffectedByRevertedWaves)
		{
			var unsupportedWaves = new List<string>();

			foreach (var path in importedAudioCL.AssetLocalPaths)
			{
				// Assets opened for delete are skipped, so only files being added or edited have
				// their headers read.
				if (!importedAudioCL.GetAsset(path).Action.ToLower().Contains("delete"))
				{
					var wave = new bwWaveFile(assetManager.GetLocalPath(path));
					// Only mono waves pass: a stereo file has NumChannels 2 and is flagged. More
					// than 32 significant bits is flagged separately.
					if (wave.Format.NumChannels > 1)
					{
						AddWaveWithErrorToList(path, "has too many channels");
						unsupportedWaves.Add(path);
					}

					if (wave.Format.SignificantBitsPerSample > 32)
					{
						AddWaveWithErrorToList(path, "is over 32 bit");
						unsupportedWaves.Add(path);
					}
				}
			}

			// Reverting starts only after the scan, so AssetLocalPaths is not changed while it is
			// enumerated; each reverted wave is also dropped from listAffectedByRevertedWaves
			// under its upper-cased, import-relative path.
			foreach (var wave in unsupportedWaves)
			{
				var wavePath = GetWavePathWithOutImportPath(wave);
				if (listAffectedByRevertedWaves.Contains(wavePath))
				{
					listAffectedByRevertedWaves.Remove(wavePath);
				}

				importedAudioCL.GetAsset(wave).Revert(true);
			}
		}

		protected void ReportWavesWithErrors(uint bugId, string clNumber, bool noAudioImported = false)
		{
			if (wavesWithErrors.Count > 0)
			{
				// The email goes to the wave-list recipients, who include the submitter when the
				// run came from a changelist.
				emailer.SendListOfWaves(wavesWithErrors, "waves with errors.", "When importing audio for cl: " + clNumber + " some waves could not be imported as they have errors.  ");

				if (bugStarConnection != null)
				{
					if (!noAudioImported)
					{
						bugStarConnection.AddCommentToBug(bugId, "Audio imported successfully but some waves had errors. A list of these waves has been emailed to you.");
					}
					else
					{
						bugStarConnection.AddCommentToBug(bugId, "No audio imported as all new/updated waves had errors. A list of these waves has been emailed to you.");
					}
				}
			}
		}
	}
}
