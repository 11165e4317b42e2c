/*
 * Reads .dstar2 XML files into Dialogue objects and writes a Dialogue back out as indented XML.
 * Each public parse method first loads a fresh DialogueConfigurations from the path given at
 * construction, then passes it with an XmlReader to the Dialogue constructor. Parse, ParseToList
 * and ParseToDictionary accept either a directory, meaning every top-level *.dstar2 file in it, or
 * a single file path. Their results are a flat list of conversations, a list of Dialogue objects,
 * or a dictionary keyed by file path. GetCompleted is a separate filter over already-parsed
 * conversations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LORVIVIO.Text.Model;

namespace DstarExtensions
{
    public class DialogueStarParser
    {
        /// <summary>
        /// Read again on every parse call, so the configurations are reloaded each time rather than
        /// cached.
        /// </summary>
        string ConfigurationPath { get; set; }

        public DialogueStarParser(string configurationPath)
        {
            ConfigurationPath = configurationPath;
        }

        /// <summary>
        /// Keeps a conversation only if every one of its lines is Recorded; a conversation with no
        /// lines passes, because All is true on an empty sequence. FindAll returns a new list and
        /// leaves the input unchanged.
        /// </summary>
        public static List<Conversation> GetCompleted(List<Conversation> conversations)
        {
            return conversations.FindAll(conversation => conversation.Lines.All(p => p.Recorded));
        }

        /// <summary>
        /// CloseOutput keeps its default of false, so disposing the writer flushes it but leaves
        /// the caller's stream open.
        /// </summary>
        public void Save(Dialogue dialogue, Stream stream)
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                ConformanceLevel = ConformanceLevel.Document
            };

            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Dialogue");
                // Serialise writes inside the Dialogue root element, so it must not write a root
                // of its own.
                dialogue.Serialise(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The directory check comes first; any path that is not an existing directory is opened as
        /// a single file.
        /// </summary>
        public List<Conversation> Parse(string dstarPath)
        {
            var configuration = new DialogueConfigurations();

            configuration.LoadConfigurations(ConfigurationPath);

            if (Directory.Exists(dstarPath))
            {
                var conversations = new List<Conversation>();

                // Only files directly in the folder are read, not subfolders, and in the order the
                // file system returns them.
                foreach (var filepath in Directory.GetFiles(dstarPath, "*.dstar2"))
                {
                    conversations.AddRange(ParseDstarFile(filepath, configuration));
                }

                return conversations;
            }

            return ParseDstarFile(dstarPath, configuration);
        }

        /// <summary>
        /// Has no directory check, so dstarPath must name a file.
        /// </summary>
        public Dialogue ParseToDialogue(string dstarPath)
        {
            var configuration = new DialogueConfigurations();

            configuration.LoadConfigurations(ConfigurationPath);

            return ParseDstarFileToDialogue(dstarPath, configuration);
        }

        public List<Dialogue> ParseToList(string dstarPath)
        {
            var configuration = new DialogueConfigurations();

            configuration.LoadConfigurations(ConfigurationPath);

            if (Directory.Exists(dstarPath))
            {
                var dialogueList = new List<Dialogue>();

                foreach (var filepath in Directory.GetFiles(dstarPath, "*.dstar2"))
                {
                    dialogueList.Add(ParseDstarFileToDialogue(filepath, configuration));
                }

                return dialogueList;
            }

            return new List<Dialogue> { ParseDstarFileToDialogue(dstarPath, configuration) };
        }

        /// <summary>
        /// In the directory case the keys are the paths returned by GetFiles, which include the
        /// folder prefix. A single file is keyed by dstarPath exactly as passed.
        /// </summary>
        public Dictionary<string, Dialogue> ParseToDictionary(string dstarPath)
        {
            var configuration = new DialogueConfigurations();

            configuration.LoadConfigurations(ConfigurationPath);

            if (Directory.Exists(dstarPath))
            {
                var dialogues = new Dictionary<string, Dialogue>();

                foreach (var filepath in Directory.GetFiles(dstarPath, "*.dstar2"))
                {
                    dialogues.Add(filepath, ParseDstarFileToDialogue(filepath, configuration));
                }

                return dialogues;
            }

            return new Dictionary<string, Dialogue> { { dstarPath, ParseDstarFileToDialogue(dstarPath, configuration) } };
        }
        static List<Conversation> ParseDstarFile(string dstarPath, DialogueConfigurations configuration)
        {
            using (var xmlReader = XmlReader.Create(dstarPath))
            {
                // The reader is disposed when the using block exits, so Dialogue must read
                // everything it needs inside its constructor.
                var dialogue = new Dialogue(xmlReader, configuration);

                // ToList copies the conversations into a list that the caller owns.
                return dialogue.Conversations.ToList();
            }
        }

        static Dialogue ParseDstarFileToDialogue(string dstarPath, DialogueConfigurations configuration)
        {
            using (var xmlReader = XmlReader.Create(dstarPath))
            {
                return new Dialogue(xmlReader, configuration);
            }
        }
    }
}
