/*
 * Tests the wave importer end to end against a test depot, a tracker folder and a local SMTP sink.
 * TestImporter derives AudioImporter and chains its protected steps into one import run. Runner
 * lives in the sink's app domain, builds the settings, bug connection and mailer, and submits a
 * pack file and a source changelist. The tests call Runner methods across the domain and split the
 * returned text by line, reading each part at a fixed index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.P4API;
using Tests.CommitWatcher;
using WaveImportLib;
using Xunit;

namespace Tests.WaveImportLib
{
    /// <summary>
    /// A minimal importer, as the importer program derives one: files a bug, integrates the source
    /// waves below the import path, resolves, reverts unsupported waves, records the rest in the
    /// pending waves and submits them, or deletes the changelist and waives the bug when none is left.
    /// </summary>
    public class TestImporter : AudioImporter
    {
        /// <summary>
        /// Set while an import runs and read back by Runner: first the new changelist's number,
        /// then the submitted number.
        /// </summary>
        public string ImportChangeList;
        public uint BugId;

        public TestImporter(P4AssetManager assetManager, WaveImportSettings settings, BugStarConnection bugStarConnection, Emailer emailer)
            : base(assetManager, settings, bugStarConnection, emailer)
        {
        }

        protected override void ImportAudio(List<IAsset> assets, string changeListNumber)
        {
            // The bug is filed before anything is integrated, so its id is at hand for waiving or
            // resolving whichever way the run ends.
            BugId = CreateBug("Speech", changeListNumber, assets).Id;
            var importedAudioCL = assetManager.CreateChangeList("Imported audio");
            ImportChangeList = importedAudioCL.NumberAsString;
            // Paths are upper-cased before the check, which compares case-sensitively against
            // .WAV; this drops notes.txt.
            foreach (var asset in assets.Where(a => FileIsValidForImport(a.DepotPath.ToUpper())))
            {
                IntegrateWaveFilesAndAddThemToChangelist(asset.DepotPath, importedAudioCL);
            }
            ResolveFilesInChangelist(importedAudioCL, false);
            // The changelist is refreshed after resolving so AssetLocalPaths lists what was
            // actually opened.
            importedAudioCL.Refresh();
            var imported = importedAudioCL.AssetLocalPaths.Select(GetWavePathWithOutImportPath).ToList();
            // The count test below reads this list after the revert call has received it, and it
            // decides between submitting and waiving.
            RevertWavesWithTooManyChannelsOrBitsPerSample(importedAudioCL, imported);
            importedAudioCL.Refresh();
            if (imported.Count == 0)
            {
                // With nothing left to import, the changelist is deleted and the bug waived
                // instead of submitted.
                DeleteChangelistAndWaiveBug(importedAudioCL, changeListNumber, BugId);
                return;
            }
            UpdatePendingWavesXml(importedAudioCL);
            string submitted;
            // Submit gives back the submitted number, which replaces the pending one and is the
            // number the bug is resolved with.
            importedAudioCL.Submit(out submitted);
            ImportChangeList = submitted;
            ReportWavesWithErrors(BugId, changeListNumber);
            bugStarConnection.ResolveBug(BugId, uint.Parse(submitted));
        }

        protected override bool FileIsValidForImport(string filePath)
        {
            return filePath.EndsWith(".WAV");
        }

        protected override void IntegrateWaveFilesAndAddThemToChangelist(string waveSourcePath, IChangeList importedAudioCL)
        {
            // The target keeps the path below the source folder, so
            // //depot/SOURCE/SS_AB/AB_CONV/NEW.WAV becomes
            // //depot/AUDIO/assets/waves/SS_AB/AB_CONV/NEW.WAV.
            IntegrateWaveFileToRaveAssetPath(waveSourcePath, settings.WaveImportPath + GetWavePathWithOutSourcePath(waveSourcePath), importedAudioCL);
        }

        protected override void UpdatePendingWavesXml(IChangeList importedAudioCL)
        {
            // The pending waves are updated from the changelist against the pack files under this
            // depot folder.
            PendingWavesUpdater.ApplyFromChangelist(importedAudioCL, "//depot/AUDIO/BRIRALIA");
        }

        public void DeleteChangelistAndWaiveBug(IChangeList importedAudioCL, uint bugId)
        {
            DeleteChangelistAndWaiveBug(importedAudioCL, "5", bugId, "Nothing to import. ");
        }
    }

    /// <summary>
    /// The collection keeps these tests from running in parallel with others in the same
    /// collection.
    /// </summary>
    [Collection("WaveImportLib")]
    public class AudioImporterTests
    {
        /// <summary>
        /// Runs the importer in the mail sink's app domain; every method gives back plain text.
        /// </summary>
        public class Runner : MarshalByRefObject, IDisposable
        {
            private readonly TestDepot depot = new TestDepot();
            private readonly TrackerFolder tracker = new TrackerFolder();
            private readonly FixedProjectSettings projectSettings = new FixedProjectSettings();
            private readonly WaveImportSettings settings;
            private readonly BugStarConnection bugStar = new BugStarConnection();
            private readonly Emailer emailer;
            public string SourceChangeList;

            public Runner()
            {
                var document = new XmlDocument();
                // The settings name the SMTP host the sink listens on, the tracker service from
                // the tracker folder, the source and import paths, and the mail recipients.
                document.LoadXml("<?xml version=\"1.0\"?><Settings><WaveImportPath>//depot/AUDIO/assets/waves/</WaveImportPath><SMTP>127.0.0.1</SMTP>" +
                    "<BugstarSettings><RestService>" + tracker.Settings.RestService + "</RestService><UserName>bob</UserName><Project>7</Project></BugstarSettings>" +
                    "<ScriptedSpeechImport><AudioSourcePath>//depot/SOURCE/</AudioSourcePath><Sender>tool@x.com</Sender><RecipientsForErrors>errors@x.com</RecipientsForErrors>" +
                    "<RecipientsForWaveLists>lists@x.com</RecipientsForWaveLists><BugTemplate><Owner>bob</Owner><QaOwner>ann</QaOwner><Workflow>Simple</Workflow></BugTemplate></ScriptedSpeechImport></Settings>");
                settings = new WaveImportSettings(document, WaveImportSettings.ImportType.ScriptedSpeech);
                bugStar.ConnectToBugstar(settings.Bugstar);
                emailer = new Emailer(settings.RecipientsForErrors, settings.RecipientsForWaveLists, settings.Sender.Address, settings.SmtpHost);
                // The pack file and a placeholder are submitted first, so the import has a pack to
                // update and the PendingWaves folder already exists.
                depot.Submit(new Dictionary<string, byte[]>
                {
                    { "//depot/AUDIO/BRIRALIA/SS_AB_PACK_FILE.XML", System.Text.Encoding.UTF8.GetBytes(PendingWavesUpdaterTests.PackXml) },
                    { "//depot/AUDIO/PendingWaves/placeholder.txt", new byte[1] },
                });
                // The source waves differ in channel and bit counts, so one is imported,
                // STEREO.WAV is reverted for too many channels and WIDE.WAV for being over 32 bit;
                // notes.txt is not a wave.
                SourceChangeList = depot.Submit(new Dictionary<string, byte[]>
                {
                    { "//depot/SOURCE/SS_AB/AB_CONV/NEW.WAV", TestDepot.Wave(1, 16) },
                    { "//depot/SOURCE/SS_AB/AB_CONV/STEREO.WAV", TestDepot.Wave(2, 16) },
                    { "//depot/SOURCE/SS_AB/AB_CONV/WIDE.WAV", TestDepot.Wave(1, 64) },
                    { "//depot/SOURCE/SS_AB/notes.txt", new byte[1] },
                });
            }

            private TestImporter NewImporter()
            {
                return new TestImporter(depot.AssetManager, settings, bugStar, emailer);
            }

            private string Describe(TestImporter importer)
            {
                var bug = tracker.GetBug(importer.BugId);
                var files = depot.AssetManager.GetAssets("//depot/AUDIO/", false).Select(a => a.DepotPath + "#" + a.Revision);
                var changeList = depot.AssetManager.GetChangeList(importer.ImportChangeList, true);
                // Parts are joined with newlines, and a multi-line description moves every later
                // index, so the tests locate the state, changelist and file list by where the
                // description ends.
                return string.Join("\n", new[] { bug["Summary"], bug["Description"], bug["State"], bug["Changelists"], bug["Comments"],
                    changeList == null ? "no changelist" : changeList.NumberAsString, string.Join(",", files) });
            }

            public string ImportFromChangeList()
            {
                var importer = NewImporter();
                importer.ImportAudioFromSubmittedChangeList(SourceChangeList);
                // The pending waves XML is read from the local copy after the run and appended for
                // checking.
                return Describe(importer) + "\n" + File.ReadAllText(depot.Local("//depot/AUDIO/PendingWaves/SS_AB.XML"));
            }

            public string ImportFromDepot()
            {
                var importer = NewImporter();
                importer.ImportAudioFromDepot();
                return Describe(importer);
            }

            public string DeleteChangelistWithAddedXml()
            {
                var importer = NewImporter();
                // A bug is created directly, since this path skips ImportAudio, where the bug is
                // normally filed.
                importer.BugId = bugStar.CreateBug(settings.BugTemplate, "s", "d").Id;
                var changeList = depot.Open(new Dictionary<string, byte[]> { { "//depot/AUDIO/PendingWaves/NEW.xml", new byte[1] } });
                importer.DeleteChangelistAndWaiveBug(changeList, importer.BugId);
                // The deleted changelist's number is stored so Describe looks it up and finds no
                // changelist.
                importer.ImportChangeList = changeList.NumberAsString;
                return Describe(importer) + "\n" + File.Exists(depot.Local("//depot/AUDIO/PendingWaves/NEW.xml"));
            }

            public void Dispose()
            {
                depot.Dispose();
                tracker.Dispose();
                projectSettings.Dispose();
            }
        }

        [Fact]
        public void ImportsFromASubmittedChangelistAndFromTheDepotRevertingUnsupportedWaves()
        {
            using (var sink = new SmtpSink())
            using (var mailDomain = new MailDomain(sink))
            {
                var runner = mailDomain.Create<Runner>();
                try
                {
                    var fromChangeList = runner.ImportFromChangeList().Split('\n');
                    Assert.Equal("[Speech Audio Import] Speech Audio Import Automation For Changelist: " + runner.SourceChangeList, fromChangeList[0]);
                    Assert.Equal("//DEPOT/SOURCE/SS_AB/AB_CONV/NEW.WAV", fromChangeList[1]);
                    Assert.Equal("//DEPOT/SOURCE/SS_AB/AB_CONV/WIDE.WAV", fromChangeList[3]);
                    Assert.Equal("Closed", fromChangeList[5]);
                    Assert.Equal("Audio imported successfully but some waves had errors. A list of these waves has been emailed to you.", fromChangeList[7]);
                    Assert.Equal(fromChangeList[6], fromChangeList[8]);
                    // Only NEW.WAV reaches the import path; the generated SS_AB.XML is added at
                    // revision 1 beside the placeholder.
                    Assert.Equal("//depot/AUDIO/assets/waves/SS_AB/AB_CONV/NEW.WAV#1,//depot/AUDIO/BRIRALIA/SS_AB_PACK_FILE.XML#1,//depot/AUDIO/PendingWaves/placeholder.txt#1,//depot/AUDIO/PendingWaves/SS_AB.XML#1", fromChangeList[9]);
                    Assert.Contains("<Bank name=\"AB_CONV\" operation=\"modify\">\n      <Wave name=\"NEW.WAV\" operation=\"add\" />", string.Join("\n", fromChangeList.Skip(10)));
                    Assert.DoesNotContain("STEREO", string.Join("\n", fromChangeList.Skip(10)));
                    // The run sends exactly one mail, the wave list with the reverted waves, which
                    // is taken from the sink here.
                    var mail = sink.Next(0);
                    Assert.Empty(sink.Mails);
                    Assert.Contains("To: lists@x.com, bob@x.com\n", mail);
                    Assert.Contains("<td>//depot/AUDIO/assets/waves/SS_AB/AB_CONV/STEREO.WAV<br>has too many channels</td>", mail);
                    Assert.Contains("<td>//depot/AUDIO/assets/waves/SS_AB/AB_CONV/WIDE.WAV<br>is over 32 bit</td>", mail);

                    // The depot run finds only the reverted waves, so it waives the bug, creates
                    // no changelist and leaves the depot file list as it was.
                    var fromDepot = runner.ImportFromDepot().Split('\n');
                    Assert.Equal("[Speech Audio Import] Automated Speech Audio Import From Depot", fromDepot[0]);
                    Assert.Equal("Waived", fromDepot[2]);
                    // The two bug comments are joined by a bar into this single line.
                    Assert.Equal("No audio imported as all new/updated waves had errors. A list of these waves has been emailed to you.|No new waves to import. Bug waived.", fromDepot[4]);
                    Assert.Equal("no changelist", fromDepot[5]);
                    Assert.Equal(fromChangeList[9], fromDepot[6]);
                    // The depot run sends one more mail, the error list.
                    Assert.Single(sink.Mails);
                }
                finally
                {
                    // Dispose is called across the domain so the depot, tracker and settings
                    // folders are removed even when an assertion fails.
                    runner.Dispose();
                }
            }
        }

        [Fact]
        public void DeletingTheChangelistRemovesItsAddedXmlFiles()
        {
            using (var sink = new SmtpSink())
            using (var mailDomain = new MailDomain(sink))
            {
                var runner = mailDomain.Create<Runner>();
                try
                {
                    // The description is one line here, so the state is at 2, the comment at 4,
                    // the changelist at 5 and the file-exists flag at 7.
                    var result = runner.DeleteChangelistWithAddedXml().Split('\n');
                    Assert.Equal("Waived", result[2]);
                    Assert.Equal("Nothing to import. Bug waived.", result[4]);
                    Assert.Equal("no changelist", result[5]);
                    // Deleting the changelist also removed the XML file it had opened for add from
                    // the workspace.
                    Assert.Equal("False", result[7]);
                    Assert.Empty(sink.Mails);
                }
                finally
                {
                    runner.Dispose();
                }
            }
        }
    }
}
