/*
 * Tests that WaveImportSettings reads the shared settings and the section of the chosen import
 * type from one settings XML. It also checks how P4CommandLineArguments parses its options. The
 * settings constructor also loads a project settings file from a fixed path. FixedProjectSettings
 * writes that file before each settings test and removes it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using rage.ToolLib.CmdLine;
using WaveImportLib;
using Xunit;

namespace Tests.WaveImportLib
{
    /// <summary>
    /// WaveImportSettings always loads the project settings from the fixed path its code names,
    /// which on this platform is a path below the current folder: the file is made there for the test.
    /// </summary>
    public sealed class FixedProjectSettings : IDisposable
    {
        /// <summary>
        /// This is the top folder of the fixed path, so deleting it in Dispose removes every file
        /// the constructor made.
        /// </summary>
        private readonly string root = Path.GetFullPath("x:");

        public FixedProjectSettings()
        {
            var path = Path.GetFullPath("x:/rdr3/audio/dev/projectSettings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A project named "game" with one active PC platform; only the name is checked, at the
            // end of the settings theory.
            File.WriteAllText(path, "<ProjectSettings name=\"game\"><PlatformSettings><Platform name=\"PC\"><Tag>PC</Tag><BigEndian>no</BigEndian>" +
                "<BuildOutput>build/pc/</BuildOutput><IsActive>yes</IsActive></Platform></PlatformSettings></ProjectSettings>");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }
    }

    [Collection("WaveImportLib")]
    public class SettingsTests
    {
        /// <summary>
        /// An XML declaration and a comment come before the root. The xbox build path is inside an
        /// XML comment, so only two build paths are read. Source paths are split on ";" and name
        /// suffixes on ",". The cutscene bug template has no CCUser, and BugstarSettings gives no
        /// Password.
        /// </summary>
        public const string SettingsXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<!-- import settings -->\n<Settings>" +
            "<WaveImportPath>//depot/audio/assets/waves/</WaveImportPath><SMTP>127.0.0.1</SMTP>" +
            "<BugstarSettings><RestService>file:///tmp/bugs</RestService><UserName>bob</UserName><Host>h</Host><Project>7</Project></BugstarSettings>" +
            "<PlatformBuildPaths><Path>//depot/audio/build/ps4</Path><!-- <Path>//depot/audio/build/xbox</Path> --><Path>//depot/audio/build/pc</Path></PlatformBuildPaths>" +
            "<CutsceneImport><AudioSourcePath>//depot/cut/a;//depot/cut/b</AudioSourcePath><Sender>cut@x.com</Sender><NameSuffixes>_A,_B</NameSuffixes>" +
            "<BugTemplate><Owner>bob</Owner><QaOwner>ann</QaOwner><Tag>audio</Tag><Tag>import</Tag><EstimatedTime>0.5</EstimatedTime><Workflow>Simple</Workflow></BugTemplate></CutsceneImport>" +
            "<PedImport><AudioSourcePath>//depot/ped</AudioSourcePath><Sender>ped@x.com</Sender></PedImport>" +
            "<ScriptedSpeechImport><AudioSourcePath>//depot/ss</AudioSourcePath><Sender>ss@x.com</Sender><RecipientsForWaveLists>a@x.com</RecipientsForWaveLists></ScriptedSpeechImport>" +
            "<DialogueImportConsistencyReport><DeliveredDialoguePaths>//d1 //d2</DeliveredDialoguePaths><Sender>dicr@x.com</Sender></DialogueImportConsistencyReport>" +
            "<RPMarkerRecovery><Sender>rp@x.com</Sender><RecipientsForErrors>e@x.com</RecipientsForErrors></RPMarkerRecovery>" +
            "</Settings>";

        /// <summary>
        /// The XML is parsed into an XmlDocument, because the settings constructor takes a document
        /// and an import type.
        /// </summary>
        public static WaveImportSettings Load(string xml, WaveImportSettings.ImportType importType)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return new WaveImportSettings(document, importType);
        }

        /// <summary>
        /// Each row picks one section; its Sender must be read, and its first source path must be
        /// read where the section has one. The consistency report and marker recovery sections have
        /// no AudioSourcePath, so AudioSourcePaths is null and ?.First() yields null.
        /// </summary>
        [Theory]
        [InlineData(WaveImportSettings.ImportType.Cutscene, "cut@x.com", "//depot/cut/a")]
        [InlineData(WaveImportSettings.ImportType.Ped, "ped@x.com", "//depot/ped")]
        [InlineData(WaveImportSettings.ImportType.ScriptedSpeech, "ss@x.com", "//depot/ss")]
        [InlineData(WaveImportSettings.ImportType.DialogueImportConsistencyReport, "dicr@x.com", null)]
        [InlineData(WaveImportSettings.ImportType.RPMarkerRecovery, "rp@x.com", null)]
        public void ReadsTheSectionOfTheImportType(WaveImportSettings.ImportType importType, string sender, string firstSourcePath)
        {
            // The constructor loads the fixed project settings file, so it must exist before Load
            // runs.
            using (new FixedProjectSettings())
            {
                var settings = Load(SettingsXml, importType);

                Assert.Equal(sender, settings.Sender.Address);
                Assert.Equal(firstSourcePath, settings.AudioSourcePaths?.First());
                // The shared values outside the import sections come out the same whatever section
                // is picked.
                Assert.Equal("//depot/audio/assets/waves/", settings.WaveImportPath);
                Assert.Equal("127.0.0.1", settings.SmtpHost);
                // Project is compared as an unsigned 7.
                Assert.Equal(7u, settings.Bugstar.Project);
                Assert.Equal(new[] { "//depot/audio/build/ps4", "//depot/audio/build/pc" }, settings.PlatformBuildPaths);
                Assert.Equal("game", settings.ProjectSettings.GetProjectName());
            }
        }

        [Fact]
        public void CutsceneSectionSplitsListsAndReadsTheBugTemplate()
        {
            using (new FixedProjectSettings())
            {
                var settings = Load(SettingsXml, WaveImportSettings.ImportType.Cutscene);

                Assert.Equal(new[] { "//depot/cut/a", "//depot/cut/b" }, settings.AudioSourcePaths);
                Assert.Equal(new[] { "_A", "_B" }, settings.CutsceneNameSuffixes);
                // The cutscene section is picked, so the delivered dialogue paths of another
                // section are not read and stay null.
                Assert.Null(settings.DeliveredDialoguePaths);
                var template = settings.BugTemplate;
                Assert.Equal(new[] { "bob", "ann", "Simple" }, new[] { template.Owner, template.QaOwner, template.Workflow });
                Assert.Equal(new[] { "audio", "import" }, template.Tags);
                // No CCUser element gives an empty list, not null.
                Assert.Empty(template.CcList);
                Assert.Equal(0f, template.EstimatedTime);
            }
        }

        [Fact]
        public void ParsesPerforceOptions()
        {
            // "-p4port" is lower case yet sets P4Port, so option names are matched ignoring case.
            // The client option is not given and stays null.
            var arguments = new P4CommandLineArguments(new[] { "-P4UserName", "bob", "-p4port", "/tmp/depot", "-P4DepotRoot", "//depot" });

            Assert.Equal(new[] { "bob", "/tmp/depot", "//depot", null }, new[] { arguments.P4UserName, arguments.P4Port, arguments.P4DepotRoot, arguments.P4Client });
            // An unknown option throws a ParameterException whose Usage text lists the known
            // options, including the client one.
            var exception = Assert.Throws<CommandLineConfiguration.ParameterException>(() => new P4CommandLineArguments(new[] { "-P4Workspace", "w" }));
            Assert.Contains("Perforce Client", exception.Usage);
        }
    }
}
