/*
 * Tests how PendingWavesUpdater records wave changes against a pack loaded from XML. Each change
 * is given as a file path below the pack's wave folder. It becomes an element with an operation of
 * "add", "modify" or "remove", and every enclosing folder or bank is marked "modify".
 * RemoveEmptyBanks then tidies banks. The last test runs the same updates from a depot changelist
 * and checks the saved pending file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GalvoTra;
using WaveImportLib;
using Xunit;

namespace Tests.WaveImportLib
{
    [Collection("WaveImportLib")]
    public class PendingWavesUpdaterTests
    {
        /// <summary>
        /// The shared attribute tail closes each Wave element, so every wave in PackXml carries the
        /// same built data.
        /// </summary>
        private const string Built = " nameHash=\"1\" sourceSize=\"1\" sourceSampleRate=\"1\" builtSampleRate=\"1\" builtName=\"X\" />";
        /// <summary>
        /// Pack layout: SCRIPTED_SPEECH holds AB_CONV (AB_01, plus AB_02 inside EXTRA) and AB_OTHER
        /// (AB_03). Its sub-folder SUB holds the empty bank HOLLOW. TOP (T_01) sits at the pack
        /// root.
        /// </summary>
        public const string PackXml = "<Pack name=\"SS_AB\"><BankFolder name=\"SCRIPTED_SPEECH\">" +
            "<Bank name=\"AB_CONV\"><Wave name=\"AB_01.WAV\"" + Built + "<WaveFolder name=\"EXTRA\"><Wave name=\"AB_02.WAV\"" + Built + "</WaveFolder></Bank>" +
            "<Bank name=\"AB_OTHER\"><Wave name=\"AB_03.WAV\"" + Built + "</Bank><BankFolder name=\"SUB\"><Bank name=\"HOLLOW\" /></BankFolder></BankFolder>" +
            "<Bank name=\"TOP\"><Wave name=\"T_01.WAV\"" + Built + "</Bank></Pack>";
        /// <summary>
        /// Paths passed to the updater start with this root; the segments after SS_AB are matched
        /// against the pack's folders, banks and waves.
        /// </summary>
        private const string Waves = "c:/game/audio/assets/waves/SS_AB/";

        /// <summary>
        /// Loader.GetPack reads from a file path, so the XML is written to a temp file and deleted
        /// once loaded.
        /// </summary>
        private static Pack LoadPack()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, PackXml);
            var pack = Loader.GetPack(path);
            File.Delete(path);
            return pack;
        }

        /// <summary>
        /// Each test starts from a pending document that holds only the empty Pack element for
        /// SS_AB.
        /// </summary>
        private static XDocument NewPending()
        {
            return new XDocument(new XElement("PendingWaves", new XElement("Pack", new XAttribute("name", "SS_AB"))));
        }

        [Fact]
        public void RecordsAddedModifiedAndRemovedEntries()
        {
            var pack = LoadPack();
            var pending = NewPending();

            // The path is lower case but matches AB_01.WAV, so the wave is recorded as "modify"
            // under its name as stored in the pack.
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "scripted_speech/ab_conv/ab_01.wav", false);
            // Backslash separators are also accepted. NEW.WAV is unknown inside the existing
            // folder EXTRA, so it is added and EXTRA becomes "modify".
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves.Replace('/', '\\') + "SCRIPTED_SPEECH\\AB_CONV\\EXTRA\\NEW.WAV", false);
            // A last segment without a wave extension under a bank is recorded as an added
            // WaveFolder.
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "SCRIPTED_SPEECH/AB_CONV/NEWFOLDER", false);
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "SCRIPTED_SPEECH/AB_OTHER/AB_03.WAV", true);
            // HOLLOW has no waves in the pack yet still counts as an existing bank, so WF is added
            // inside it.
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "SCRIPTED_SPEECH/SUB/HOLLOW/WF", false);
            // Removing a wave the pack never held returns null, though the expected output still
            // shows TOP marked "modify".
            Assert.Null(PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "TOP/NEVER_BUILT.WAV", true));
            // A name directly under the pack root that the pack lacks becomes an added Bank. The
            // wave added next is nested inside that bank's element.
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "NEWBANK", false);
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "NEWBANK/N_01.WAV", false);
            // Tags go on the bank reached through the folder and bank names given. "mood" is added
            // and then removed, so the expected output shows no trace of it.
            PendingWavesUpdater.AddRemoveTag(ref pending, pack, "voice", "ANN", false, "SCRIPTED_SPEECH", "AB_CONV");
            PendingWavesUpdater.AddRemoveTag(ref pending, pack, "mood", "sad", false, "SCRIPTED_SPEECH", "AB_CONV");
            PendingWavesUpdater.AddRemoveTag(ref pending, pack, "mood", null, true, "SCRIPTED_SPEECH", "AB_CONV");
            // A path below another pack's folder (SS_CD) is rejected with an exception.
            Assert.Contains("is not part of pack SS_AB", Assert.Throws<Exception>(() => PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, "c:/game/audio/assets/waves/SS_CD/B/W.WAV", false)).Message);

            // Elements appear in the order they were first touched, and each ancestor of a change
            // is listed once with "modify".
            Assert.Equal(
                "<PendingWaves><Pack name=\"SS_AB\">" +
                "<BankFolder name=\"SCRIPTED_SPEECH\" operation=\"modify\">" +
                "<Bank name=\"AB_CONV\" operation=\"modify\"><Wave name=\"AB_01.WAV\" operation=\"modify\" />" +
                "<WaveFolder name=\"EXTRA\" operation=\"modify\"><Wave name=\"NEW.WAV\" operation=\"add\" /></WaveFolder>" +
                "<WaveFolder name=\"NEWFOLDER\" operation=\"add\" /><Tag name=\"voice\" operation=\"add\" value=\"ANN\" /></Bank>" +
                "<Bank name=\"AB_OTHER\" operation=\"modify\"><Wave name=\"AB_03.WAV\" operation=\"remove\" /></Bank>" +
                "<BankFolder name=\"SUB\" operation=\"modify\"><Bank name=\"HOLLOW\" operation=\"modify\"><WaveFolder name=\"WF\" operation=\"add\" /></Bank></BankFolder></BankFolder>" +
                "<Bank name=\"TOP\" operation=\"modify\" />" +
                "<Bank name=\"NEWBANK\" operation=\"add\"><Wave name=\"N_01.WAV\" operation=\"add\" /></Bank>" +
                "</Pack></PendingWaves>",
                pending.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// EMPTY is added with nothing below it and is dropped. NEWBANK holds a wave in a folder
        /// and stays. AB_OTHER loses its only wave, so the whole bank becomes "remove". AB_CONV
        /// loses AB_01 but still has AB_02 in EXTRA, so it stays "modify".
        /// </summary>
        [Fact]
        public void DropsEmptyAddedBanksAndRemovesBanksWithEveryWaveRemoved()
        {
            var pack = LoadPack();
            var pending = NewPending();
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "EMPTY", false);
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "NEWBANK/WF/N_01.WAV", false);
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "SCRIPTED_SPEECH/SUB/HOLLOW/WF/H_01.WAV", false);
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "SCRIPTED_SPEECH/AB_OTHER/AB_03.WAV", true);
            PendingWavesUpdater.UpdatePendingLocation(ref pending, pack, Waves + "SCRIPTED_SPEECH/AB_CONV/AB_01.WAV", true);

            PendingWavesUpdater.RemoveEmptyBanks(ref pending, pack);

            var packElement = pending.Root.Element("Pack");
            Assert.Equal(new[] { "NEWBANK" }, packElement.Elements("Bank").Select(b => (string)b.Attribute("name")));
            var banks = packElement.Element("BankFolder").Elements("Bank").ToDictionary(b => (string)b.Attribute("name"), b => (string)b.Attribute("operation"));
            Assert.Equal("remove", banks["AB_OTHER"]);
            Assert.Equal("modify", banks["AB_CONV"]);
            // HOLLOW gained a wave, so it stays "modify" inside SUB.
            Assert.Equal("modify", (string)packElement.Element("BankFolder").Element("BankFolder").Element("Bank").Attribute("operation"));
        }

        [Fact]
        public void AppliesAChangelistsWavesAndSavesThePendingFileThroughTheAssetManager()
        {
            using (var depot = new TestDepot())
            {
                // The pack file sits in the folder later passed to ApplyFromChangelist. The
                // existing pending file already holds a TOP entry, and AB_03 is submitted so it
                // can be deleted.
                depot.Submit(new Dictionary<string, byte[]>
                {
                    { "//depot/AUDIO/BRIRALIA/SS_AB_PACK_FILE.XML", Encoding.UTF8.GetBytes(PackXml) },
                    { "//depot/AUDIO/PendingWaves/SS_AB.XML", Encoding.UTF8.GetBytes("<PendingWaves><Pack name=\"SS_AB\"><Bank name=\"TOP\" operation=\"modify\"><Wave name=\"T_01.WAV\" operation=\"modify\" /></Bank></Pack></PendingWaves>") },
                    { "//depot/AUDIO/assets/waves/SS_AB/SCRIPTED_SPEECH/AB_OTHER/AB_03.WAV", TestDepot.Wave(1, 16) },
                });
                // notes.txt is opened for add with the wave, and the expected pending file has no
                // entry for it.
                var changeList = depot.Open(new Dictionary<string, byte[]>
                {
                    { "//depot/AUDIO/assets/waves/SS_AB/SCRIPTED_SPEECH/AB_CONV/NEW.WAV", TestDepot.Wave(1, 16) },
                    { "//depot/AUDIO/assets/waves/SS_AB/SCRIPTED_SPEECH/AB_CONV/notes.txt", new byte[1] },
                });
                // The submitted AB_03 is opened for delete in the same pending changelist by its
                // number.
                depot.Engine.Run("delete", new[] { "-c", changeList.NumberAsString, "//depot/AUDIO/assets/waves/SS_AB/SCRIPTED_SPEECH/AB_OTHER/AB_03.WAV" });
                // The changelist is refreshed so it sees the delete that was run straight on the
                // engine.
                changeList.Refresh();

                PendingWavesUpdater.ApplyFromChangelist(changeList, "//depot/AUDIO/BRIRALIA");

                changeList.Refresh();
                // The pending file was already submitted, so saving it through the asset manager
                // opens it for edit in this changelist.
                Assert.Equal("edit", changeList.GetAsset("//depot/AUDIO/PendingWaves/SS_AB.XML").Action);
                // The old TOP entry keeps its place, and the new add and remove entries are
                // appended after it.
                Assert.Equal(
                    "<PendingWaves><Pack name=\"SS_AB\"><Bank name=\"TOP\" operation=\"modify\"><Wave name=\"T_01.WAV\" operation=\"modify\" /></Bank>" +
                    "<BankFolder name=\"SCRIPTED_SPEECH\" operation=\"modify\"><Bank name=\"AB_CONV\" operation=\"modify\"><Wave name=\"NEW.WAV\" operation=\"add\" /></Bank>" +
                    "<Bank name=\"AB_OTHER\" operation=\"modify\"><Wave name=\"AB_03.WAV\" operation=\"remove\" /></Bank></BankFolder></Pack></PendingWaves>",
                    XDocument.Load(depot.Local("//depot/AUDIO/PendingWaves/SS_AB.XML")).ToString(SaveOptions.DisableFormatting));
            }
        }
    }
}
