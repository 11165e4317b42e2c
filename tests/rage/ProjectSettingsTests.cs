/*
 * Tests the audProjectSettings loader against one settings document, as well as the audEpisode
 * reader and TypeDefinitionsManager. Each document is written through Write into a per-instance
 * temporary folder. That folder is created in the constructor and deleted with everything in it by
 * Dispose. The settings are read back through the same getters the reports call.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using rage;
using rage.Fields;
using rage.Types;
using Xunit;

namespace Tests.Rage
{
    public class ProjectSettingsTests : IDisposable
    {
        /// <summary>
        /// Unique per instance, and xUnit makes one instance per test, so files of different tests
        /// never collide.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rage-" + Guid.NewGuid().ToString("N"));

        public ProjectSettingsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, string xml)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// Two platforms: PS3 is big-endian with a BuildInfo path and IsActive, PC has
        /// BuildEnabled; each remaining section feeds one group of getters in the test below.
        /// </summary>
        private const string Settings = @"<ProjectSettings name=""Game"">
  <PlatformSettings>
    <Platform name=""PlayStation 3""><Tag>PS3</Tag><BigEndian>yes</BigEndian><BuildOutput>build/ps3/</BuildOutput><BuildInfo>info/ps3/</BuildInfo><IsActive>yes</IsActive></Platform>
    <Platform name=""PC""><Tag>PC</Tag><BigEndian>no</BigEndian><BuildOutput>build/pc/</BuildOutput><BuildEnabled>yes</BuildEnabled></Platform>
  </PlatformSettings>
  <AssetPaths><SoundXml>assets/objects/</SoundXml><WaveInput>assets/waves/</WaveInput></AssetPaths>
  <MetadataSettings>
    <BackupWorkingPath>x:/backup/</BackupWorkingPath>
    <MetadataFile><Type>SOUNDS</Type><DataPath>Sounds</DataPath><OutputFile>sounds.dat</OutputFile></MetadataFile>
    <MetadataType><Type>SOUNDS</Type><ObjectDefinition><DefinitionsFile>Definitions/Sounds.xml</DefinitionsFile></ObjectDefinition></MetadataType>
  </MetadataSettings>
  <LipsyncSettings>
    <WavesBaseDir>//depot/audio/waves</WavesBaseDir><CustomAnimationDir>//depot/anims/custom</CustomAnimationDir><LipsyncAnimsBaseDir>//depot/anims</LipsyncAnimsBaseDir>
    <ScriptedSpeechConfig Path=""SCRIPTED"" DialogueFilesFile=""files.txt"" DialogueFile=""dialogue.txt"" />
    <AmbientSpeechConfig Path=""AMBIENT"" />
  </LipsyncSettings>
  <WaveSlotChecker><Limits><Limit slot=""speech"" maxSize=""1024"" platform=""PS3"" /></Limits></WaveSlotChecker>
</ProjectSettings>";

        [Fact]
        public void LoadsProjectSettingsThroughTheGettersTheReportsUse()
        {
            var settings = new audProjectSettings(Write("projectSettings.xml", Settings));

            Assert.Equal("Game", settings.GetProjectName());
            Assert.Equal(new[] { "PS3", "PC" }, settings.GetPlatformSettings().Cast<PlatformSetting>().Select(p => p.PlatformTag));
            // The first platform with BuildEnabled is the current one.
            Assert.Equal("PC", settings.GetPlatformTag());
            Assert.False(settings.IsBigEndian());
            Assert.Equal("build/pc/", settings.GetBuildOutputPath());

            // Switching by exact tag changes which platform the endianness and path getters read
            // from.
            Assert.True(settings.SetCurrentPlatformByTag("PS3"));
            Assert.True(settings.IsBigEndian());
            Assert.Equal("info/ps3/", settings.GetBuildInfoPath());
            // SetCurrentPlatformByTag matches the tag with case, so ps3 fails, while
            // GetPlatformByTag ignores case and throws for an unknown tag.
            Assert.False(settings.SetCurrentPlatformByTag("ps3"));
            Assert.True(settings.GetPlatformByTag("ps3").IsActive);
            Assert.Throws<Exception>(() => settings.GetPlatformByTag("XENON"));

            Assert.Equal("assets/waves/", settings.GetWaveInputPath());
            Assert.Equal("assets/objects/", settings.GetSoundXmlPath());
            Assert.Equal("x:/backup/", settings.GetBackupWorkingPath());

            var file = settings.GetMetadataSettings().Single();
            Assert.Equal(new[] { "SOUNDS", "Sounds", "sounds.dat" }, new[] { file.Type, file.DataPath, file.OutputFile });
            var type = settings.GetMetadataTypes().Single();
            Assert.Equal("SOUNDS", type.Type);
            Assert.Equal("Definitions/Sounds.xml", type.ObjectDefinitions.Single().DefinitionsFile);

            var lipsync = settings.LipsyncDialogueSettings;
            Assert.Equal("//depot/audio/waves", lipsync.WavesBaseDir);
            Assert.Equal("//depot/anims/custom", lipsync.CustomAnimationDir);
            Assert.Equal("//depot/anims", lipsync.LipsyncAnimsBaseDir);
            Assert.Equal("dialogue.txt", lipsync.ScriptedSpeechConfigs.Single().DialogueFile);
            Assert.Equal("AMBIENT", lipsync.AmbientSpeechConfigs.Single().Path);

            // The limits are keyed by platform without regard to case, so ps3 finds the PS3 entry.
            Assert.Equal(1024u, settings.WaveSlotCheckerSettings.WaveSlotLimits["ps3"].Single().Value);
        }

        [Fact]
        public void RefusesFilesThatAreNotProjectSettings()
        {
            // The root element must be ProjectSettings and it must carry a name.
            Assert.Throws<Exception>(() => new audProjectSettings(Write("other.xml", "<Settings name=\"Game\" />")));
            Assert.Throws<Exception>(() => new audProjectSettings(Write("noname.xml", "<ProjectSettings />")));
            // Booleans are yes or no only.
            Assert.Throws<FormatException>(() => new audProjectSettings(Write("bool.xml", Settings.Replace("<BigEndian>no", "<BigEndian>false"))));
        }

        [Fact]
        public void ReadsAnEpisodeWithItsMetadataFilesAndReferences()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Episode name=\"EP1\"><MetadataFile><Type>SOUNDS</Type><DataPath>Sounds/{EpisodeName}</DataPath>"
                + "<OutputFile>{EpisodeName}_sounds.dat</OutputFile></MetadataFile><References><Reference>EP0</Reference></References></Episode>");

            // The {EpisodeName} placeholder in DataPath and OutputFile is replaced by the
            // episode's name when read.
            var episode = new audEpisode(doc.DocumentElement);

            Assert.Equal("EP1", episode.Name);
            var file = episode.MetadataFiles.Single();
            Assert.Equal("Sounds/EP1", file.DataPath);
            Assert.Equal("EP1_sounds.dat", file.OutputFile);
            // Allowed references are the episode itself, then Base, then each listed Reference in
            // order.
            Assert.Equal(new[] { "EP1", "Base", "EP0" }, episode.AllowedReferences);
        }

        [Fact]
        public void FindsTypeDefinitionsWithInheritedAndCompositeFields()
        {
            // SimpleSound is defined before the Sound it inherits from, so inheritance must
            // resolve regardless of definition order; unit names arrive in mixed case.
            string path = Write("Sounds.xml", @"<TypeDefinitions version=""3"">
  <TypeDefinition name=""SimpleSound"" inheritsFrom=""Sound"">
    <Field name=""Envelope""><Field name=""Attack"" type=""u16"" units=""milliseconds"" /></Field>
  </TypeDefinition>
  <TypeDefinition name=""Sound""><Field name=""Volume"" type=""s16"" units=""Decibels"" /><Field name=""Flags"" type=""u32"" /></TypeDefinition>
</TypeDefinitions>");
            var manager = new TypeDefinitionsManager();
            manager.Load(path);

            ITypeDefinition simple = manager.FindTypeDefinition("SimpleSound");
            // AllFields on SimpleSound holds only its own Envelope; the inherited Volume and Flags
            // are reached through InheritsFrom.
            var envelope = Assert.IsAssignableFrom<ICompositeFieldDefinition>(simple.AllFields.Single());
            // A composite field exposes its nested fields both directly and through its own
            // TypeDefinition.
            Assert.Equal(Units.cMilliseconds, envelope.AllFields.Single().Unit);
            Assert.Equal("Attack", envelope.TypeDefinition.AllFields.Single().Name);
            // Flags has no units attribute and so reads as Units.cNone.
            Assert.Equal(new[] { Units.cDecibels, Units.cNone }, simple.InheritsFrom.AllFields.Select(f => f.Unit).ToArray());
            Assert.Null(manager.FindTypeDefinition("Unknown"));
        }
    }
}
