/*
 * Runs the metadata object size report end to end on a host whose project settings define one
 * metadata type, SOUNDS, with objects under Sounds that build to config/sounds.dat. Host seeds the
 * depot with the type's definitions, objects in two top entries (Weapons/Guns.xml and
 * Ambience.xml) and a CSV with one row. DatFile writes built files in the layout the report reads.
 * One test checks that a build appends a row and submits the CSV. The other checks that files the
 * report cannot read end up in one failure mail while the CSV stays at its first revision.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// MetadataObjectSizeReport through the program: a built metadata file in a change adds a row
    /// to its type's CSV (the size of the objects under each top folder of the type's objects, as
    /// the .dat holds them) and submits it; what fails is mailed.
    /// </summary>
    public class MetadataObjectSizeReportTests
    {
        /// <summary>
        /// Depot path of the CSV for SOUNDS on PC: the report path from the settings, then the
        /// platform tag, then the type name.
        /// </summary>
        private const string Csv = "//depot/audio/reports/objectsizes/PC/SOUNDS.csv";

        private static CommitWatcherHost Host()
        {
            var host = new CommitWatcherHost();
            // SoundXml is a local path under the host root's ws folder, unlike WaveInput, which is
            // a depot path.
            File.WriteAllText(Path.Combine(host.Root, "ProjectSettings.xml"),
                "<ProjectSettings name=\"Audio\">" +
                "<PlatformSettings><Platform name=\"PC\"><Tag>PC</Tag><BigEndian>no</BigEndian></Platform></PlatformSettings>" +
                "<AssetPaths><SoundXml>" + Path.Combine(host.Root, "ws") + "/audio/assets/Objects/</SoundXml><WaveInput>//depot/audio/assets/Waves/</WaveInput></AssetPaths>" +
                "<LipsyncSettings><LipsyncAnimsBaseDir>//depot/anim/lipsync/</LipsyncAnimsBaseDir></LipsyncSettings>" +
                "<MetadataSettings><MetadataType><Type>SOUNDS</Type><ObjectDefinition><DefinitionsFile>Definitions/Sounds.xml</DefinitionsFile></ObjectDefinition></MetadataType>" +
                "<MetadataFile><Type>SOUNDS</Type><DataPath>Sounds</DataPath><OutputFile>config/sounds.dat</OutputFile></MetadataFile></MetadataSettings>" +
                "</ProjectSettings>");
            // The watch pattern matches depot files ending in .dat followed by any digits, such as
            // sounds.dat3.
            host.UseSettings(
                "<ObjectSizeReportPath>//depot/audio/reports/objectsizes/</ObjectSizeReportPath>",
                "<Watch><To>sizes@localhost</To><DepotPath>\\.dat\\d*$</DepotPath><Report>MetadataObjectSizesReport</Report></Watch>");
            // The seed CSV already has a Weapons and an Ambience column and one old row, and each
            // row ends with a comma after its last value. NOT_BUILT is among the objects but gets
            // no size in the built files below.
            host.Submit("Sounds",
                "audio/assets/Objects/Definitions/Sounds.xml", "<TypeDefinitions version=\"3\"><TypeDefinition name=\"Sound\"/></TypeDefinitions>",
                "audio/assets/Objects/Sounds/Weapons/Guns.xml", "<Objects><Sound name=\"GUN_A\"/><Sound name=\"GUN_B\"/></Objects>",
                "audio/assets/Objects/Sounds/Ambience.xml", "<Objects><Sound name=\"AMB\"/><Sound name=\"NOT_BUILT\"/></Objects>",
                "audio/reports/objectsizes/PC/SOUNDS.csv", "Timestamp,Weapons,Ambience\n21-01-01 00:00:00,10,20,\n");
            return host;
        }

        /// <summary>A little-endian metadata file of version 3: each object's name and data size.</summary>
        private static string DatFile(params object[] namesAndSizes)
        {
            // The header is the version (3 here, matching the definitions) and then the object
            // count, which is half the arguments because they come as name and size pairs.
            var dat = new StringBuilder(UInt(3) + UInt(namesAndSizes.Length / 2));
            for (int i = 0; i < namesAndSizes.Length; i += 2)
            {
                var name = (string)namesAndSizes[i];
                // Each object is written as its name's length, the name, its size, and then that
                // many zero chars as its data. GUN_A with 16 adds 4 + 5 + 4 + 16 = 29 chars.
                dat.Append(UInt(name.Length)).Append(name).Append(UInt((int)namesAndSizes[i + 1])).Append('\0', (int)namesAndSizes[i + 1]);
            }
            return dat.ToString();
        }

        private static string UInt(int value)
        {
            // Four chars: the value, then three zeros. This is the layout of a little-endian
            // 32-bit integer when each char becomes one byte, so the value has to fit in the first
            // char.
            return new string(new[] { (char)value, '\0', '\0', '\0' });
        }

        [Fact]
        public void SizesOfTheTopFoldersAreAppendedToTheTypesCsvAndSubmitted()
        {
            using (var host = Host())
            {
                // A top folder new to the CSV gets a column whose earlier rows stay empty.
                var change = host.Submit("Sounds built", "audio/assets/Objects/Sounds/Music/Score.xml", "<Objects><Sound name=\"SCORE\"/></Objects>",
                    "audio/build/PC/config/sounds.dat3", DatFile("GUN_A", 16, "GUN_B", 12, "AMB", 24, "SCORE", 32));
                host.StartProgram();

                // Expected new row: Weapons is GUN_A 16 + GUN_B 12 = 28. Ambience is AMB's 24,
                // because NOT_BUILT has no size in the file. The new Music column gets SCORE's 32.
                // The old row gains an empty cell, and the CSV comes back with CRLF line ends.
                host.RunChange(change);
                var csv = host.P4("print -q " + Csv);
                Assert.Matches(new Regex(@"^Timestamp,Weapons,Ambience,Music\r\n21-01-01 00:00:00,10,20,,\r\n\d\d-\d\d-\d\d \d\d:\d\d:\d\d,28,24,32,\r\n$"), csv);
                // The report's own submit becomes revision 2 in the change right after the watched
                // one, and it leaves no pending change behind.
                Assert.StartsWith(Csv + "#2 - edit change " + (int.Parse(change) + 1), host.P4("files " + Csv));
                Assert.Equal(string.Empty, host.P4("changes -s pending"));
                // A successful run sends no mail.
                Assert.Null(host.Mail.Next(1));
            }
        }

        [Fact]
        public void FilesThatCannotBeMeasuredAreMailedAndOtherTypesIgnored()
        {
            using (var host = Host())
            {
                var change = host.Submit("Built",
                    "audio/build/PC/config/sounds.dat3", "not metadata",
                    "audio/build/PC/config/game.dat3", DatFile("CAR", 8),
                    "audio/build/PC/config/audioconfig.dat7", DatFile("SLOT", 8));
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.True(mail != null, host.Output);
                Assert.Contains("To: sizes@localhost", mail);
                Assert.Contains("Subject: Metadata Object Size Report Failure", mail);
                // The body follows the first blank line, with one error per line. GAME has no
                // metadata type in the project settings, sounds.dat3 holds text that is not a
                // metadata file, and audioconfig.dat7 adds no line.
                var errors = mail.Substring(mail.IndexOf("\n\n") + 2).Trim().Split('\n').Select(l => l.Trim()).ToArray();
                Assert.Equal(new[] { "Failed to get schema path for type GAME", "Failed to update data from file: //depot/audio/build/PC/config/sounds.dat3" }, errors);
                // Nothing was appended, so the CSV is still at its first revision.
                Assert.StartsWith(Csv + "#1 - add", host.P4("files " + Csv));
            }
        }
    }
}
