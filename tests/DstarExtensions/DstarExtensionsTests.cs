/*
 * Exercises DialogueStarParser and RaveInterop against dialogue files written into a temporary
 * folder. The tests parse a single file or a whole folder, save a changed dialogue and read it
 * back, and find conversations whose lines are all recorded. They also read line lookup names,
 * filter lines, and match lines to waves in pack XML. Each test gets its own folder holding two
 * dialogue files built from TextModelTests.DialogueXml and one unrelated text file, and Dispose
 * deletes the folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DstarExtensions;
using LORVIVIO.Text.Model;
using Tests.LORVIVIOTextModel;
using Xunit;

namespace Tests.DstarExtensions
{
    public class DstarExtensionsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps repeated or parallel runs apart. xUnit builds a fresh
        /// instance for each test, so every test starts with the same three files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DstarExtensionsTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The parser reads its configuration from DialogueConfigurations.xml in the test
        /// assembly's folder.
        /// </summary>
        private readonly DialogueStarParser parser = new DialogueStarParser(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DialogueConfigurations.xml"));
        private readonly string first;
        private readonly string second;

        public DstarExtensionsTests()
        {
            Directory.CreateDirectory(folder);
            first = Write("DLG1.dstar2", TextModelTests.DialogueXml);
            // Renaming every "DLG1" gives a second dialogue with id DLG2 and the same two
            // conversations.
            second = Write("DLG2.dstar2", TextModelTests.DialogueXml.Replace("DLG1", "DLG2"));
            // A non-dialogue file in the folder; the folder counts below expect it to add nothing.
            Write("notes.txt", "not a dialogue");
        }

        public void Dispose()
        {
            // The recursive delete removes the folder along with every file written into it.
            Directory.Delete(folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ParsesAFileOrAFolderIntoConversationsAndDialogues()
        {
            Assert.Equal(new[] { "INTRO", "OUTRO" }, parser.Parse(first).Select(c => c.Root));
            // Two dialogue files with two conversations each (INTRO and OUTRO) give four.
            Assert.Equal(4, parser.Parse(folder).Count);
            Assert.Equal(new[] { "DLG1", "DLG2" }, parser.ParseToList(folder).Select(d => d.Id).OrderBy(i => i));
            // Dictionary keys are the file paths exactly as Write built them.
            Assert.Equal("DLG2", parser.ParseToDictionary(folder)[second].Id);
            Assert.Equal(new[] { first }, parser.ParseToDictionary(first).Keys);
            Assert.Equal("DLG1", parser.ParseToDialogue(first).Id);
        }

        [Fact]
        public void SavedDialogueParsesBackWithItsChanges()
        {
            Dialogue dialogue = parser.ParseToDialogue(first);
            dialogue.Conversations[0].Lines[1].Recorded = true;
            // File.Create truncates the existing file, so the saved XML replaces the old content
            // completely.
            using (FileStream stream = File.Create(first))
            {
                parser.Save(dialogue, stream);
            }

            Assert.True(parser.ParseToDialogue(first).Conversations[0].Lines[1].Recorded);
        }

        [Fact]
        public void CompletedConversationsHaveEveryLineRecorded()
        {
            List<Conversation> conversations = parser.Parse(first);
            // At first only OUTRO is complete, because INTRO's second line is unrecorded. Marking
            // that line recorded makes both conversations complete.
            Assert.Equal(new[] { "OUTRO" }, DialogueStarParser.GetCompleted(conversations).Select(c => c.Root));

            conversations[0].Lines[1].Recorded = true;
            Assert.Equal(2, DialogueStarParser.GetCompleted(conversations).Count);
        }

        [Fact]
        public void LineLookupsAndFiltersUseTheirOwnTables()
        {
            List<Conversation> conversations = parser.Parse(first);
            ILine franklin = conversations[0].Lines[0];

            Assert.Equal("Franklin", franklin.GetCharacterName());
            Assert.Equal("None", franklin.GetSpecialName());
            Assert.Equal("Shouted", franklin.GetAudabilityName());
            Assert.Equal("Scripted", franklin.GetAudioTypeName());
            // The filters match names regardless of case: "none", "SHOUTED", "scripted" and
            // "lamar" all find lines.
            Assert.Equal(2, conversations.GetLinesWithSpecial("none").Count());
            Assert.Same(franklin, conversations.GetLinesWithAudability("SHOUTED").Single());
            Assert.Equal(2, conversations.GetLinesWithAudType("scripted").Count());
            // AudioFilepath holds the wave's base name, with no folder or extension.
            Assert.Equal("DLG1_ABAA_01", conversations.GetLinesWithRaveVoice("lamar").Single().AudioFilepath);
        }

        [Fact]
        public void RaveInteropFindsTheWavesAndBankOfDialogueLines()
        {
            // Template for one wave element: {0} is both the wave name stem and the built name,
            // and {1} is the voice tag value.
            const string wave = "<Wave name=\"{0}.WAV\" nameHash=\"1\" sourceSize=\"10\" sourceSampleRate=\"48000\" builtSampleRate=\"32000\" builtName=\"{0}\"><Tag name=\"voice\" value=\"{1}\" /></Wave>";
            // The SS_DLG pack holds bank DLG1 under SCRIPTED_SPEECH with both INTRO waves. The
            // second wave is tagged with voice SOMEONE.
            Write("SS_DLG.xml", "<Pack name=\"SS_DLG\"><BankFolder name=\"SCRIPTED_SPEECH\"><Bank name=\"DLG1\">" +
                string.Format(wave, "DLG1_AAAA_01", "FRANKLIN") + string.Format(wave, "DLG1_ABAA_01", "SOMEONE") + "</Bank></BankFolder></Pack>");
            // The PS_DLG pack has a PLACEHOLDER bank holding a second wave of the same name,
            // tagged LAMAR.
            Write("PS_DLG.xml", "<Pack name=\"PS_DLG\"><Bank name=\"PLACEHOLDER\">" + string.Format(wave, "DLG1_ABAA_01", "LAMAR") + "</Bank></Pack>");
            RaveInterop rave = new RaveInterop(folder);
            List<Conversation> conversations = parser.Parse(first);
            Conversation intro = conversations[0];

            Assert.Single(rave.GetWaves(intro.Lines[0]));
            Assert.Single(rave.GetWaves(intro.Lines[1]));
            // With true as the second argument, the search also counts the same-named wave in
            // PS_DLG, giving two matches instead of one.
            Assert.Equal(2, rave.GetWaves(intro.Lines[1], true).Count());
            Assert.Equal("DLG1", rave.GetBank(intro.Dialogue).Item1.name);
            Assert.Same(intro.Lines[0], rave.GetLinesInRave(intro).Single());
            // INTRO has a line that GetLinesInRave leaves out, so INTRO is not all in RAVE, while
            // OUTRO is.
            Assert.False(rave.IsAllInRave(intro));
            Assert.True(rave.IsAllInRave(conversations[1]));
            // Wave paths are matched by file name alone, ignoring the folder and letter case.
            Assert.Same(intro, rave.GetConversationContainingWaveFile("X/dlg1_abaa_01.wav", conversations));
            Assert.Same(intro.Lines[1], rave.GetLineContainingWavfile("X/DLG1_ABAA_01.WAV", conversations));
        }
    }
}
