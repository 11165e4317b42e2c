/*
 * Runs the metadata compiler over a small generated project in a per-test temporary folder, then
 * checks what WaveSlotDataGenerator builds from the compiled .dat file. Compile writes the project
 * settings, type definitions, slot objects and a one-pack pack list. It then runs the compiler,
 * asserts that its log reports no errors or exceptions, and returns the output path. The generator
 * takes the type definitions, the pack list and that path. The pack name passed to Compile decides
 * whether the WEAPONS static bank can be resolved, and Dispose removes the whole folder after each
 * test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WaveSlotDataLib;
using Xunit;

namespace Tests.WaveSlotDataLib
{
    /// <summary>
    /// Objects XML is compiled by the metadata compiler (started as WaveslotReport starts it) and
    /// the .dat it writes is read back by WaveSlotDataGenerator.
    /// </summary>
    public class WaveSlotDataGeneratorTests : IDisposable
    {
        /// <summary>
        /// A fresh folder name for each instance; xUnit builds a new instance for each test, so
        /// tests never share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "wsd-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Recursive, so the compiled build output and the generated XML go with the inputs.
            Directory.Delete(root, true);
        }

        private string Write(string relativePath, string text)
        {
            var path = Path.Combine(root, relativePath);
            // Parent folders are created first, so nested paths such as packs/PS3/... can be
            // written straight into an empty root.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Writes project settings, type definitions, slot objects and a pack list holding the
        /// given pack, runs the compiler and returns the .dat path.
        /// </summary>
        private string Compile(string packName)
        {
            // One big-endian PS3 platform and one AUDIOCONFIG metadata type: its definitions are
            // looked up under the SoundXml folder assets, its object files sit in assets/config,
            // and its output goes to config/audioconfig.dat beneath build/PS3.
            Write("project.xml",
                "<ProjectSettings name=\"Test\">" +
                "<PlatformSettings><Platform name=\"PS3\"><Tag>PS3</Tag><BigEndian>yes</BigEndian><BuildOutput>build/PS3</BuildOutput></Platform></PlatformSettings>" +
                "<AssetPaths><SoundXml>assets</SoundXml></AssetPaths>" +
                "<MetadataSettings>" +
                "<MetadataType><Type>AUDIOCONFIG</Type><ObjectDefinition><DefinitionsFile>types.xml</DefinitionsFile></ObjectDefinition></MetadataType>" +
                "<MetadataFile><Type>AUDIOCONFIG</Type><DataPath>config</DataPath><OutputFile>config/audioconfig.dat</OutputFile></MetadataFile>" +
                "</MetadataSettings></ProjectSettings>");
            // WaveSlotsList refers to slots through a repeated hash field, so the list carries
            // hashes of slot names, not the slots themselves; the schema version 7 is the same
            // digit the returned .dat path ends in.
            Write("assets/types.xml",
                "<TypeDefinitions version=\"7\">" +
                "<TypeDefinition name=\"WaveSlotsList\"><Field name=\"SlotRef\" type=\"hash\" repeat=\"true\"/></TypeDefinition>" +
                "<TypeDefinition name=\"Slot\"><Field name=\"LoadType\" type=\"u8\"/>" +
                "<Field name=\"MaxHeaderSize\" type=\"u32\"/><Field name=\"Size\" type=\"u32\"/><Field name=\"StaticBank\" type=\"hash\"/>" +
                "<Field name=\"MaxMetadataSize\" type=\"u32\"/><Field name=\"MaxDataSize\" type=\"u32\"/></TypeDefinition>" +
                "</TypeDefinitions>");
            // MUSIC_01 sets StaticBank to 0 and omits both Max fields; the list names MUSIC_01
            // before WEAPONS, the reverse of the object order, and the generator's output follows
            // the list order.
            Write("assets/config/slots.xml",
                "<Objects>" +
                "<Slot name=\"WEAPONS\"><LoadType>0</LoadType><MaxHeaderSize>2048</MaxHeaderSize><Size>409600</Size><StaticBank>SFX\\GUNS</StaticBank><MaxMetadataSize>16</MaxMetadataSize><MaxDataSize>8192</MaxDataSize></Slot>" +
                "<Slot name=\"MUSIC_01\"><LoadType>2</LoadType><MaxHeaderSize>512</MaxHeaderSize><Size>65536</Size><StaticBank>0</StaticBank></Slot>" +
                "<WaveSlotsList name=\"WAVESLOTSLIST\"><SlotRef>MUSIC_01</SlotRef><SlotRef>WEAPONS</SlotRef></WaveSlotsList>" +
                "</Objects>");
            // The pack list names a single pack file, so the static bank can only be found in the
            // pack given as packName.
            Write("packs/PS3/packlist.xml", "<PackFiles><PackFile>" + packName + ".xml</PackFile></PackFiles>");
            // GUNS sits inside folder F yet comes back as SFX\GUNS, so the bank path is made of
            // pack name and bank name only; CARS is not used by any slot.
            Write("packs/PS3/" + packName + ".xml", "<Pack name=\"" + packName + "\"><BankFolder name=\"F\"><Bank name=\"GUNS\"/></BankFolder><Bank name=\"CARS\"/></Pack>");

            // The compiler runs from the test binaries' folder with -workingpath set to root, so
            // every relative path above resolves inside the temporary folder; the XML log format
            // gives the Exceptions and Errors counts checked below.
            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MetadataCompiler.exe"),
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Arguments = "-project project.xml -metadata AUDIOCONFIG -platform PS3 -workingpath " + root + " -logformat XML -cl 5 -runtimemode dev",
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard output is read to its end before WaitForExit, since waiting first could
                // block for good once the redirected pipe's buffer fills.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The full log is the failure message, so a broken compile shows the compiler's
                // own report.
                Assert.True(output.Contains("<Exceptions>0</Exceptions>") && output.Contains("<Errors>0</Errors>"), output);
                Assert.Equal(0, process.ExitCode);
            }
            // BuildOutput build/PS3 joined with the OutputFile path, with a 7 appended to the
            // extension.
            return Path.Combine(root, "build/PS3/config/audioconfig.dat7");
        }

        [Fact]
        public void RunWritesListedSlotsWithStaticBanksResolvedThroughThePackList()
        {
            // Pack SFX holds GUNS, so the SFX\GUNS hash stored by WEAPONS can be resolved.
            var datPath = Compile("SFX");
            var outputPath = Path.Combine(root, "waveslots.xml");

            var doc = new WaveSlotDataGenerator(Path.Combine(root, "assets/types.xml"), Path.Combine(root, "packs/PS3/packlist.xml"), true, datPath, outputPath).Run();

            var slots = XDocument.Load(outputPath).Root.Elements("Slot").ToList();
            // The document Run returns and the file it writes must match exactly.
            Assert.Equal(doc.ToString(), XDocument.Load(outputPath).ToString());
            Assert.Equal(new[] { "MUSIC_01", "WEAPONS" }, slots.Select(s => s.Element("Name").Value));
            // Worked mapping from the source objects: LoadType 2 (MUSIC_01) becomes STREAM and 0
            // (WEAPONS) becomes BANK.
            Assert.Equal(new[] { "STREAM", "BANK" }, slots.Select(s => s.Element("LoadType").Value));
            // Sizes are written as value attributes, while Name, LoadType and StaticBank are
            // element text.
            Assert.Equal(new[] { "512", "2048" }, slots.Select(s => s.Element("MaxHeaderSize").Attribute("value").Value));
            Assert.Equal(new[] { "65536", "409600" }, slots.Select(s => s.Element("Size").Attribute("value").Value));
            Assert.Equal("16", slots[1].Element("MaxMetadataSize").Attribute("value").Value);
            Assert.Equal("8192", slots[1].Element("MaxDataSize").Attribute("value").Value);
            // A StaticBank of 0 means no bank, so MUSIC_01 gets no StaticBank element rather than
            // a lookup failure.
            Assert.Null(slots[0].Element("StaticBank"));
            Assert.Equal("SFX\\GUNS", slots[1].Element("StaticBank").Value);
        }

        [Fact]
        public void RunFailsOnAStaticBankNoPackHolds()
        {
            // The only pack is OTHER, whose banks are OTHER\GUNS and CARS, so nothing matches the
            // SFX\GUNS hash that WEAPONS stores.
            var datPath = Compile("OTHER");

            // Construction succeeds; the lookup failure only surfaces when Run reads the slots.
            var generator = new WaveSlotDataGenerator(Path.Combine(root, "assets/types.xml"), Path.Combine(root, "packs/PS3/packlist.xml"), true, datPath);

            var ex = Assert.Throws<Exception>(() => generator.Run());
            Assert.Contains("Failed to find static bank path for hash", ex.Message);
        }

        [Fact]
        public void ConstructorFailsOnAMissingInputFile()
        {
            var schema = Write("types.xml", "<TypeDefinitions version=\"1\"/>");
            var packList = Write("packlist.xml", "<PackFiles/>");
            var missing = Path.Combine(root, "audioconfig.dat1");

            // Schema and pack list exist, so the constructor's file check stops at the missing
            // .dat and names its full path.
            var ex = Assert.Throws<Exception>(() => new WaveSlotDataGenerator(schema, packList, false, missing));
            Assert.Equal("Failed to find file: " + missing, ex.Message);
        }
    }
}
