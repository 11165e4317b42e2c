/*
 * Tests for the dialogue text model: loading a dialogue from XML and writing it back, editing
 * conversations, lines and projections, generating audio filenames, searching, validation,
 * character mappings and reading a recording track listing. Load, Save and Configurations are
 * shared by the tests. Load and each new Dialogue get a fresh configuration read from
 * DialogueConfigurations.xml in the test binary folder. Save wraps Serialise in the Dialogue root
 * element that Load reads, so saved text can be loaded again. Apart from the static ids and XML,
 * each test builds its own dialogue, so tests share no model state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using LORVIVIO.SearchLanguage.Model;
using LORVIVIO.Text.Model;
using Xunit;

namespace Tests.LORVIVIOTextModel
{
    public class TextModelTests
    {
        // Ids of the configuration file shipped with the part (DialogueConfigurations.xml).
        internal static readonly Guid Franklin = new Guid("6f1c1a52-8d2b-4a0e-9a57-2b0f3c7d9e01");
        internal static readonly Guid FranklinVoice = new Guid("0d3e7a41-5b6c-4f8e-8a1d-3c2b1a0f9e02");
        internal static readonly Guid Lamar = new Guid("b7a4e2c9-1f3d-4c5b-8e6a-7d9c0b1a2e03");
        internal static readonly Guid Shouted = new Guid("4b0e6d82-3f5a-4c7b-8d9e-2f1a3b4c5d06");
        internal static readonly Guid Ambient = new Guid("6d2a8f04-5b7c-4e9d-8f1a-4b3c5d6e7f08");
        /// <summary>
        /// A line loaded without projections, or stored as an empty element, gets a single
        /// projection of this type, as the first two tests show.
        /// </summary>
        internal static readonly Guid MainProjection = new Guid("a15e2348-9f1a-4c3b-8d5e-8f7a9b0c1d12");
        internal static readonly Guid AltProjection = new Guid("b26f3459-0a2b-4d4c-9e6f-9a8b0c1d2e13");

        // Written without whitespace between elements, as any XmlWriter without indenting writes it.
        internal static readonly string DialogueXml =
            "<Dialogue><AmbientFile value=\"False\" /><Id>DLG1</Id><Name>Mission One</Name><SubtitleId>SUB1</SubtitleId><Type>Scripted</Type>" +
            "<Conversations><Item><Category>Default</Category><Description>Intro talk</Description><Root>INTRO</Root><Lines>" +
            "<Item><CharacterId>" + Franklin + "</CharacterId><Audibility>" + Shouted + "</Audibility><Dialogue>Hello there</Dialogue>" +
            "<Speaker value=\"3\" /><Projections>" +
            "<Item><ProjectionType>" + MainProjection + "</ProjectionType><AudioFilepath>DLG1_AAAA_01</AudioFilepath><Dialogue>Hello there</Dialogue><Export value=\"True\" /><Recorded value=\"True\" /></Item>" +
            "<Item><ProjectionType>" + AltProjection + "</ProjectionType><AudioFilepath>DLG1_AAAB_01</AudioFilepath><Dialogue>Hello there</Dialogue></Item>" +
            "</Projections></Item>" +
            "<Item><CharacterId>" + Lamar + "</CharacterId><AudioFilepath>DLG1_ABAA_01</AudioFilepath><Dialogue>Later</Dialogue></Item>" +
            "</Lines></Item>" +
            "<Item><Root>OUTRO</Root><IsRandom value=\"True\" /><Lines /></Item></Conversations>" +
            "<DeletedFilenames><Item>DLG1_ZZAA_01</Item></DeletedFilenames>" +
            "<CharacterMappings><Item><CharacterId>" + Franklin + "</CharacterId><SpeakerId value=\"3\" /><VoiceId>" + FranklinVoice + "</VoiceId></Item></CharacterMappings>" +
            "</Dialogue>";

        internal static DialogueConfigurations Configurations()
        {
            // A new instance is built on each call, so edits made through one dialogue's
            // configuration never reach another test.
            DialogueConfigurations configurations = new DialogueConfigurations();
            // The path is relative to the test binary folder, so the configuration file has to be
            // copied there for any of these tests to run.
            configurations.LoadConfigurations(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DialogueConfigurations.xml"));
            return configurations;
        }

        internal static Dialogue Load(string xml)
        {
            // The reader is disposed when the using block ends, so the Dialogue constructor has to
            // read everything it needs before it returns.
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return new Dialogue(reader, Configurations());
            }
        }

        internal static string Save(Dialogue dialogue)
        {
            StringBuilder text = new StringBuilder();
            // Leaving out the declaration keeps the text to the Dialogue element alone, so it can
            // be passed straight back to Load and compared as a string.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // Serialise writes only the dialogue's content, so the enclosing element is
                // written here to match the root that Load reads.
                writer.WriteStartElement("Dialogue");
                dialogue.Serialise(writer);
                writer.WriteEndElement();
            }

            return text.ToString();
        }

        [Fact]
        public void LoadReadsConversationsLinesAndProjectionsAndSaveReloadsUnchanged()
        {
            Dialogue dialogue = Load(DialogueXml);

            Assert.Equal("DLG1", dialogue.Id);
            Assert.Equal("Mission One", dialogue.Name);
            // Conversations keep their file order, and the second one reads its IsRandom flag from
            // the value attribute.
            Assert.Equal(new[] { "INTRO", "OUTRO" }, dialogue.Conversations.Select(c => c.Root));
            Assert.True(dialogue.Conversations[1].IsRandom);
            ILine first = dialogue.Conversations[0].Lines[0];
            // The names come from the configuration lookups, so this checks both the stored ids
            // and the configuration file.
            Assert.Equal("Franklin", first.Configurations.GetCharacterName(first.CharacterId));
            Assert.Equal("Shouted", first.Configurations.GetAudibilityName(first.Audibility));
            Assert.Equal(new[] { "DLG1_AAAA_01", "DLG1_AAAB_01" }, first.Projections.Select(p => p.AudioFilepath));
            // The line reports Recorded true from its XML, while the second projection has no
            // Recorded element and reads false.
            Assert.True(first.Recorded);
            Assert.False(first.Projections[1].Recorded);
            // A line saved before projections existed gets one from its own fields.
            ILine second = dialogue.Conversations[0].Lines[1];
            Assert.Equal("DLG1_ABAA_01", second.AudioFilepath);
            // The line's own AudioFilepath and Dialogue become its single projection, with the
            // main projection type.
            Assert.Equal(MainProjection, second.Projections.Single().ProjectionType);
            Assert.Equal("Later", second.Dialogue);
            Assert.Equal(new[] { "DLG1_ZZAA_01" }, dialogue.DeletedFilenames);
            Assert.Equal(3, first.Speaker);
            // Loaded conversations point back to the dialogue that owns them.
            Assert.Same(dialogue, dialogue.Conversations[0].Dialogue);

            // The check is that a second round trip changes nothing. The first save therefore need
            // not match DialogueXml text for text.
            string saved = Save(dialogue);
            Assert.Equal(saved, Save(Load(saved)));
        }

        [Fact]
        public void ALineStoredAsAnEmptyElementGetsTheDefaultProjection()
        {
            // The line element has no children at all, yet loading still gives a usable line.
            ILine line = Load("<Dialogue><Conversations><Item><Lines><Item /></Lines></Item></Conversations></Dialogue>").Conversations[0].Lines.Single();

            Assert.Equal(MainProjection, line.Projections.Single().ProjectionType);
            // The filename is the empty string rather than null.
            Assert.Equal(string.Empty, line.AudioFilepath);
        }

        [Fact]
        public void CharactersAndVoicesReadBackWhatSerialiseWrote()
        {
            // Each entry type writes itself with Serialise and reads itself back through its
            // XmlReader constructor; only the Id is compared.
            Assert.Equal(Franklin, ReadBack(new DialogueCharacter(Franklin, "Franklin").Serialise, r => new DialogueCharacter(r)).Id);
            Assert.Equal(FranklinVoice, ReadBack(new DialogueVoice(FranklinVoice, "Franklin").Serialise, r => new DialogueVoice(r)).Id);
            Assert.Equal(FranklinVoice, ReadBack(new DialoguePlaceholderVoice(FranklinVoice, "Franklin").Serialise, r => new DialoguePlaceholderVoice(r)).Id);
        }

        // Writes the entry into an Item element, without whitespace, and reads it back.
        private static T ReadBack<T>(Action<XmlWriter> serialise, Func<XmlReader, T> read)
        {
            // The entry is written into an Item element, as DialogueXml writes list entries.
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Item");
                serialise(writer);
                writer.WriteEndElement();
            }

            // The reader is handed over before any Read call, still at its initial position.
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                return read(reader);
            }
        }

        [Fact]
        public void AnEditStampsTheLinesModifiedTimeOnce()
        {
            // Building with an UndoEngine makes a new, empty editable dialogue, unlike the
            // XmlReader constructor used by Load.
            ILine line = new Dialogue(new UndoEngine(), Configurations()).AddNewConversation().AddNewLine();
            List<string> changes = new List<string>();
            line.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // One property set raises two notifications, first the property itself and then
            // LastModifiedTime, each exactly once.
            line.Cut = true;

            Assert.Equal(new[] { "Cut", "LastModifiedTime" }, changes);
        }

        [Fact]
        public void ConversationsAndLinesAreAddedClonedMovedAndRemoved()
        {
            // The Id becomes the prefix of every filename that GenerateFilenames produces below.
            Dialogue dialogue = new Dialogue(new UndoEngine(), Configurations()) { Id = "DLG2" };
            Conversation conversation = dialogue.AddNewConversation();
            conversation.Root = "TALK";
            ILine line = conversation.AddNewLine();
            line.CharacterId = Franklin;
            line.Dialogue = "First";
            // The line now has two projections, the default one at index 0 and the added one at
            // index 1.
            line.AddProjection(AltProjection);
            // The alternate projection type names its own default audio type.
            Assert.Equal(Ambient, line.Projections[1].AudioType);
            // The clone is appended at index 1 and copies both projections.
            conversation.AddCloneLine(line);
            ILine clone = conversation.Lines[1];
            Assert.Same(conversation, clone.Conversation);
            Assert.Equal(2, clone.Projections.Count);
            clone.Dialogue = "Second";
            // Moving index 0 to index 1 puts the clone first and the original line second.
            conversation.MoveLine(0, 1);
            Assert.Equal(new[] { "Second", "First" }, conversation.Lines.Select(l => l.Dialogue));

            // In a conversation that is not random, each projection gets the next code with suffix
            // _01, in line order and then projection order. The clone's two projections get AAAA
            // and AAAB, and the original line's get AAAC and AAAD.
            conversation.GenerateFilenames();
            Assert.Equal(new[] { "DLG2_AAAA_01", "DLG2_AAAB_01", "DLG2_AAAC_01", "DLG2_AAAD_01" },
                conversation.Lines.SelectMany(l => l.Projections).Select(p => p.AudioFilepath));

            // Removing the clone's second projection leaves one; removing that last one throws, so
            // a line keeps at least one projection.
            clone.RemoveProjectionAt(1);
            Assert.Throws<NotSupportedException>(() => clone.RemoveProjectionAt(0));
            // DeletedFilenames lists names in the order they were dropped: first the removed
            // projection's DLG2_AAAB_01, then DLG2_AAAA_01 from the removed line's remaining
            // projection.
            conversation.RemoveLine(clone);
            Assert.Same(line, conversation.Lines.Single());
            Assert.Equal(new[] { "DLG2_AAAB_01", "DLG2_AAAA_01" }, dialogue.DeletedFilenames);

            // The cloned conversation is appended at index 1 and owned by the same dialogue.
            dialogue.AddCloneConversation(conversation);
            Assert.Same(dialogue, dialogue.Conversations[1].Dialogue);
            // Moving index 1 to 0 puts the clone first, so the original ends at index 1.
            dialogue.MoveConversation(1, 0);
            Assert.Equal(1, dialogue.Conversations.IndexOf(conversation));
            dialogue.RemoveConversation(conversation);
            Assert.Single(dialogue.Conversations);

            // A cloned dialogue owns its cloned conversations.
            Dialogue copy = new Dialogue(dialogue);
            Assert.Same(copy, copy.Conversations.Single().Dialogue);
            Assert.NotSame(dialogue.Conversations[0], copy.Conversations[0]);
        }

        [Fact]
        public void ARandomConversationsNewProjectionTypeGetsACodeOfItsOwn()
        {
            Dialogue dialogue = new Dialogue(new UndoEngine(), Configurations()) { Id = "DLG3" };
            Conversation conversation = dialogue.AddNewConversation();
            // In a random conversation the lines share one code and differ by suffix. The first
            // generation gives the two lines DLG3_AAAA_01 and DLG3_AAAA_02.
            conversation.IsRandom = true;
            ILine first = conversation.AddNewLine();
            conversation.AddNewLine();
            conversation.GenerateFilenames();

            // The second generation keeps both existing names and gives the added projection type
            // the next code, AAAB, with suffix _01. In line-then-projection order this reads
            // AAAA_01, AAAB_01, AAAA_02.
            first.AddProjection(AltProjection);
            conversation.GenerateFilenames();

            Assert.Equal(new[] { "DLG3_AAAA_01", "DLG3_AAAB_01", "DLG3_AAAA_02" },
                conversation.Lines.SelectMany(l => l.Projections).Select(p => p.AudioFilepath));
        }

        /// <summary>
        /// Line results are named by their first projection's filename. The MATCHES /AAAB/ query
        /// therefore matches the first line through its second projection and reports DLG1_AAAA_01,
        /// and Speaker compares against the character name.
        /// </summary>
        [Theory]
        [InlineData("FIND l FROM lines WHERE l.Speaker == \"Franklin\"", "DLG1_AAAA_01")]
        [InlineData("FIND l FROM lines WHERE l.Dialogue CONTAINS \"ate\"", "DLG1_ABAA_01")]
        [InlineData("FIND l FROM lines WHERE l.AudioFilepath MATCHES /AAAB/", "DLG1_AAAA_01")]
        [InlineData("FIND l FROM lines WHERE NOT l.Recorded", "DLG1_ABAA_01")]
        [InlineData("FIND c FROM conversations WHERE c.Root == \"OUTRO\" OR c.IsRandom", "OUTRO")]
        [InlineData("FIND d FROM dialogues WHERE d.MissionName CONTAINS \"One\" AND d.SubtitleId MATCHES /^SUB/", "DLG1")]
        public void SearchFindsWhatTheQueryNames(string query, string expected)
        {
            Dialogue dialogue = Load(DialogueXml);
            // Parse errors are collected by the handler rather than thrown, so the test checks the
            // list to fail clearly on a bad query.
            LORVIVIO.SearchLanguage.SearchParserResult parsed = new LORVIVIO.SearchLanguage.SearchLanguage().Parse(query, new LORVIVIO.Base.Language.StoreErrorHandler());
            Assert.Empty(parsed.SyntaxErrors);

            // The FROM clause picks the kind of result: lines, conversations or dialogues.
            List<ISearchResult> results = dialogue.FindAll(parsed.Query);

            Assert.Equal(new[] { expected }, results.Select(Describe));
        }

        private static string Describe(ISearchResult result)
        {
            SearchResultLineItem line = result as SearchResultLineItem;
            if (line != null)
            {
                return line.AudioFilepath;
            }

            SearchResultConversationItem conversation = result as SearchResultConversationItem;
            // A result that is neither a line nor a conversation is cast to a dialogue result; any
            // other type throws InvalidCastException.
            return conversation != null ? conversation.ConversationRoot : ((SearchResultDialogueItem)result).Dialogue.Id;
        }

        [Fact]
        public void ValidationReportsRootCharacterAndFilenameFaults()
        {
            Dialogue dialogue = new Dialogue(new UndoEngine(), Configurations());
            Conversation missing = dialogue.AddNewConversation();
            Conversation spaced = dialogue.AddNewConversation();
            // This root has 21 characters and contains spaces, so it gets two messages, length
            // first.
            spaced.Root = "A ROOT LONGER THAN 15";
            Conversation twin = dialogue.AddNewConversation();
            twin.Root = "SAME";
            // This root differs from SAME only in case, yet the twin conversation is reported as
            // not unique, so roots are compared without regard to case.
            dialogue.AddNewConversation().Root = "same";
            ILine line = twin.AddNewLine();
            line.AudioFilepath = "DLG_AAAA_01";
            ILine other = twin.AddNewLine();
            other.CharacterId = Lamar;
            // The two filenames also differ only in case, and the first line's projection is
            // reported as not unique.
            other.AudioFilepath = "dlg_aaaa_01";

            Assert.Equal(new[] { "Root field missing." }, Messages(missing));
            Assert.Equal(new[] { "Root field too long. Cannot exceed a maximum of 16 characters.", "Root field can not contain spaces." }, Messages(spaced));
            Assert.Equal(new[] { "Root field is not unique." }, Messages(twin));
            // A duplicate filename is reported on the projection, not on the line, so the line's
            // only fault is its unset character.
            Assert.Equal(new[] { "Character not set." }, Messages(line));
            Assert.Empty(Messages(other));
            Assert.Equal(new[] { "Audio filename is not unique." }, Messages(line.Projections[0]));
            // A filename of only whitespace counts as not set, and that message replaces the
            // uniqueness message.
            line.AudioFilepath = " ";
            Assert.Equal(new[] { "Filename not set." }, Messages(line.Projections[0]));

            // Cut lines are not validated.
            line.Cut = true;
            Assert.Empty(Messages(line));
        }

        // Line is internal: a line is validated through its ModelBase.
        private static IEnumerable<string> Messages(object model)
        {
            // Messages are returned in the order Validate reports them, and the assertions above
            // compare that order.
            return ((ModelBase)model).Validate(true).Errors.Select(e => e.Value);
        }

        [Fact]
        public void CharacterMappingsMapCharactersToSpeakersAndVoices()
        {
            Dialogue dialogue = new Dialogue(new UndoEngine(), Configurations());
            CharacterMappings mappings = dialogue.CharacterMappings;
            Conversation conversation = dialogue.AddNewConversation();
            ILine line = conversation.AddNewLine();
            line.CharacterId = Franklin;
            // An unmapped character gives the speaker and voice asserted here, the voice being the
            // empty id.
            Assert.Equal(9, line.Speaker);
            Assert.Equal(Guid.Empty, line.VoiceId);

            // No voice given: the character's default voice from the configuration is used.
            mappings.AddOrModifyMapping(Franklin, 4, Guid.Empty);

            // The new mapping shows up on the existing line at once, without touching the line.
            Assert.Equal(4, line.Speaker);
            Assert.Equal(FranklinVoice, line.VoiceId);
            Assert.True(mappings.IsCharacterMapped(Franklin));
            Assert.False(mappings.IsCharacterMapped(Lamar));
            Guid character;
            Assert.True(mappings.TryToGetCharacterIdFromVoiceId(FranklinVoice, out character));
            Assert.Equal(Franklin, character);
            Guid voice = Guid.NewGuid();
            // Mapping a second character to the same speaker 4 replaces the first mapping, so the
            // first character is no longer mapped.
            mappings.AddOrModifyMapping(Lamar, 4, voice);
            Assert.Equal(4, mappings.GetSpeakerFromCharacterId(Lamar));
            Assert.Equal(voice, mappings.GetVoiceIdFromCharacterId(Lamar));
            Assert.False(mappings.IsCharacterMapped(Franklin));
        }

        [Fact]
        public void RecordingFileTrackListingGivesTracksAndClips()
        {
            // A unique temporary file keeps parallel runs apart, and the finally block deletes it
            // even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // Times are read in full and short forms: 00:00:01.000 gives 1000 ms, 0:03.250 gives
            // 3250 and 0:04.5 gives 4500. The blank row is skipped, the second track's
            // three-column header still yields its clip, and the row under the markers heading
            // yields no clip.
            File.WriteAllLines(path, new[]
            {
                "SESSION NAME:\tDLG1",
                "T R A C K  L I S T I N G",
                "TRACK NAME:\tFranklin",
                "COMMENTS:\tBooth A",
                "USER DELAY:\t12 Samples",
                "CHANNEL \tEVENT \tCLIP NAME \tSTART TIME \tEND TIME \tDURATION \tSTATE",
                "1\t1\tDLG1_AAAA_01\t00:00:01.000\t00:00:02.500\t00:00:01.500\tUnmuted",
                "",
                "1\t2\tDLG1_AAAB_01\t0:03.250\t0:04.5\t0:00.750\tMuted",
                "TRACK NAME:\tLamar",
                "CHANNEL \tEVENT \tCLIP NAME",
                "1\t1\tDLG1_ABAA_01",
                "M A R K E R S  L I S T I N G",
                "1\t1\tNOT_A_CLIP",
            });
            try
            {
                TrackListings listings = new TrackListings();
                listings.LoadRecordingFile(path);

                Assert.Equal(new[] { "Franklin", "Lamar" }, listings.Tracks.Select(t => t.Name));
                Track franklin = listings.Tracks[0];
                Assert.Equal("Booth A", franklin.Comments);
                Assert.Equal(12, franklin.UserDelaySamples);
                Assert.Equal(new[] { "DLG1_AAAA_01", "DLG1_AAAB_01" }, franklin.RecordedData.Select(c => c.ClipName));
                Assert.Equal(new uint?[] { 1000, 3250 }, franklin.RecordedData.Select(c => c.StartTimeMilliseconds));
                Assert.Equal(new uint?[] { 2500, 4500 }, franklin.RecordedData.Select(c => c.EndTimeMilliseconds));
                Assert.Equal("Muted", franklin.RecordedData[1].State);
                Assert.Equal(new[] { "DLG1_ABAA_01" }, listings.Tracks[1].RecordedData.Select(c => c.ClipName));

                // A record without a clip name sorts first.
                List<LineRecordedData> clips = new[] { new LineRecordedData() }.Concat(franklin.RecordedData.Reverse()).ToList();
                // LineRecordedData compares by clip name, so after sorting the record with a null
                // name comes first and the two named clips follow in order.
                clips.Sort();
                Assert.Equal(new[] { null, "DLG1_AAAA_01", "DLG1_AAAB_01" }, clips.Select(c => c.ClipName));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
