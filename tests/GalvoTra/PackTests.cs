/*
 * Tests the GalvoTra pack model. The tests load pack XML through Loader, find banks, waves and
 * nodes by name or path, and check defaults for omitted wave attributes and the load failure when
 * a required attribute is missing. They also check tag values inherited from enclosing nodes and a
 * save that loads back to the same tree. PackXml nests Pack, BankFolder, Bank, WaveFolder, Wave
 * and Tag elements so that each lookup has a distinct answer. Each test writes into its own
 * temporary folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using GalvoTra;
using Xunit;

namespace Tests.GalvoTra
{
    public class PackTests : IDisposable
    {
        /// <summary>
        /// Voice tags sit on the pack, the bank folder, AB_CONV and EXTRA, but not on AB_OTHER or
        /// TOP, so tag lookups resolve at different depths.
        /// </summary>
        public const string PackXml =
            "<Pack name=\"SS_AB\"><Tag name=\"voice\" value=\"PACKVOICE\" />" +
            "<BankFolder name=\"SCRIPTED_SPEECH\"><Tag name=\"voice\" value=\"FOLDERVOICE\" />" +
            "<Bank name=\"AB_CONV\"><Tag name=\"voice\" value=\"BOB\" />" +
            "<Wave name=\"AB_01.WAV\" nameHash=\"1\" sourceSize=\"10\" sourceSampleRate=\"48000\" builtSampleRate=\"32000\" builtName=\"AB_01\" />" +
            "<WaveFolder name=\"EXTRA\"><Tag name=\"voice\" value=\"ANN\" /><Wave name=\"AB_02.WAV\" nameHash=\"2\" sourceSize=\"20\" sourceSampleRate=\"44100\" bitDepth=\"24\" numChannels=\"2\" builtSampleRate=\"32000\" builtName=\"AB_02\" builtSize=\"7\" /></WaveFolder></Bank>" +
            "<Bank name=\"AB_OTHER\"><Wave name=\"AB_03.WAV\" nameHash=\"3\" sourceSize=\"30\" sourceSampleRate=\"48000\" builtSampleRate=\"24000\" builtName=\"AB_03\" /></Bank>" +
            "</BankFolder>" +
            "<Bank name=\"TOP\"><Wave name=\"DNB.WAV\"><Tag name=\"DoNotBuild\" /></Wave></Bank></Pack>";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "GalvoTraTests" + Guid.NewGuid().ToString("N"));

        public PackTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string fileName, string xml)
        {
            var path = Path.Combine(folder, fileName);
            // Each written file gets an XML declaration placed before the given markup.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml);
            return path;
        }

        [Fact]
        public void LoadsPackAndFindsBanksWavesAndPaths()
        {
            var pack = Loader.GetPack(Write("SS_AB.xml", PackXml));

            Assert.Equal("SS_AB", pack.name);
            // Bank names match regardless of case.
            Assert.Equal("AB_OTHER", pack.GetBank("ab_other").name);
            Assert.Null(pack.GetBank("NONE"));
            // AB_02 sits inside WaveFolder EXTRA, yet the containing bank reported is AB_CONV.
            Assert.Equal("AB_CONV", pack.GetBankContainingWave("ab_02.wav").name);
            var wave = pack.GetWaves("AB_02.WAV").Single();
            // The array is nullable uint so it compares directly with the optional attributes:
            // nameHash, bitDepth, numChannels, builtSampleRate and builtSize.
            Assert.Equal(new uint?[] { 2, 24, 2, 32000, 7 }, new[] { wave.nameHash, wave.bitDepth, wave.numChannels, wave.builtSampleRate, wave.builtSize });
            // The count is two: AB_01 directly in the bank plus AB_02 inside EXTRA.
            Assert.Equal(2, pack.GetBank("AB_CONV").GetAllDescendantWaves().Count);
            // Waves that leave out bitDepth and numChannels get 16 bits and one channel.
            var defaults = pack.GetBank("AB_CONV").GetWave("AB_01.WAV");
            Assert.Equal(new uint?[] { 16, 1 }, new[] { defaults.bitDepth, defaults.numChannels });
            // A DoNotBuild wave needs only its name.
            Assert.Null(pack.GetWaves("DNB.WAV").Single().builtName);

            Write("SS_CD.xml", PackXml.Replace("SS_AB", "SS_CD"));
            Write("PS_AB.xml", PackXml.Replace("SS_AB", "PS_AB"));
            // The pattern picks SS_AB and SS_CD and skips PS_AB. The test expects SS_AB first.
            var packs = Loader.GetPackList(folder, "SS_*.xml");
            Assert.Equal(new[] { "SS_AB", "SS_CD" }, packs.Select(p => p.name));
            // Path segments are pack, bank folder and bank, and the pack name "ss_cd" matches
            // regardless of case.
            Assert.IsType<Bank>(packs.GetNodeFromPath("ss_cd/SCRIPTED_SPEECH/AB_CONV"));
            // Backslashes work as separators too, and a fourth segment reaches the wave folder.
            Assert.Equal("EXTRA", ((WaveFolder)packs.GetNodeFromPath("SS_CD\\SCRIPTED_SPEECH\\AB_CONV\\EXTRA")).name);
            Assert.Null(packs.GetNodeFromPath("SS_CD/SCRIPTED_SPEECH/NONE"));
        }

        [Fact]
        public void WaveWithoutRequiredAttributeFailsTheLoad()
        {
            // The wave lacks sourceSize but has every other attribute that the successful loads
            // use.
            var path = Write("BAD.xml", "<Pack name=\"BAD\"><Bank name=\"B\"><Wave name=\"X.WAV\" nameHash=\"1\" sourceSampleRate=\"1\" builtSampleRate=\"1\" builtName=\"X\" /></Bank></Pack>");
            var exception = Assert.ThrowsAny<Exception>(() => Loader.GetPack(path));
            // The error text names the missing attribute followed by the wave name in parentheses.
            Assert.Contains("sourceSize (X.WAV)", exception.ToString());
        }

        [Fact]
        public void TagValueComesFromTheNearestParent()
        {
            var pack = Loader.GetPack(Write("SS_AB.xml", PackXml));

            // AB_01 takes its value from its bank, AB_02 from EXTRA, AB_03 from the bank folder
            // (AB_OTHER has no tag), and DNB from the pack.
            Assert.Equal("BOB", pack.GetWaves("AB_01.WAV").Single().GetTagValue("voice", pack));
            Assert.Equal("ANN", pack.GetWaves("AB_02.WAV").Single().GetTagValue("voice", pack));
            Assert.Equal("FOLDERVOICE", pack.GetWaves("AB_03.WAV").Single().GetTagValue("voice", pack));
            Assert.Equal("PACKVOICE", pack.GetWaves("DNB.WAV").Single().GetTagValue("voice", pack));
            // When no enclosing node defines the tag, the result is null.
            Assert.Null(pack.GetWaves("DNB.WAV").Single().GetTagValue("missing", pack));
        }

        [Fact]
        public void SavedPackLoadsAgainUnchanged()
        {
            var pack = Loader.GetPack(Write("SS_AB.xml", PackXml));
            var path = Path.Combine(folder, "AGAIN.xml");
            using (var writer = XmlWriter.Create(path))
            {
                // The root element is written with the name "Pack".
                pack.Save(writer, "Pack");
            }

            var again = Loader.GetPack(path);
            // The trees are compared as text dumps rather than by object equality.
            Assert.Equal(Describe(pack), Describe(again));
        }

        /// <summary>
        /// Builds a text form of a node recursively. It starts with the type name. Tags add
        /// name=value and stop there. Waves add all nine attributes joined by commas. Any other
        /// node adds its name, read through dynamic. Each child is then appended in parentheses.
        /// </summary>
        private static string Describe(object node)
        {
            var text = new StringBuilder(node.GetType().Name);
            if (node is Tag tag)
                return text.Append(" ").Append(tag.name).Append("=").Append(tag.value).ToString();
            if (node is Wave wave)
                text.Append(string.Join(",", wave.name, wave.nameHash, wave.sourceSize, wave.sourceSampleRate, wave.bitDepth, wave.numChannels, wave.builtSampleRate, wave.builtName, wave.builtSize));
            else
                text.Append(" ").Append((string)((dynamic)node).name);
            // The cast requires every node that is not a Tag to be enumerable. Children appear in
            // enumeration order, so the comparison also checks their order.
            foreach (var child in (System.Collections.IEnumerable)node)
                text.Append("(").Append(Describe(child)).Append(")");
            return text.ToString();
        }
    }
}
