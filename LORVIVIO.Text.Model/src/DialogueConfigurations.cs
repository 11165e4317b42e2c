using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The configured characters, audibilities, audio types, specials, subtitle types and
    /// projection types that dialogue lines refer to by id. The file holds one list element per
    /// kind, each with one Item element per entry, written as the entry's Serialise writes it:
    /// <code>
    /// &lt;DialogueConfigurations&gt;
    ///   &lt;Characters&gt;&lt;Item&gt;&lt;Name&gt;..&lt;/Name&gt;&lt;Id&gt;..&lt;/Id&gt;&lt;/Item&gt;&lt;/Characters&gt;
    ///   &lt;Audibilities&gt;..&lt;/Audibilities&gt; &lt;AudioTypes&gt;..&lt;/AudioTypes&gt; &lt;Specials&gt;..&lt;/Specials&gt;
    ///   &lt;SubtitleTypes&gt;..&lt;/SubtitleTypes&gt; &lt;ProjectionTypes&gt;..&lt;/ProjectionTypes&gt;
    /// &lt;/DialogueConfigurations&gt;
    /// </code>
    /// The first entry of each list is its default.
    /// </summary>
    public class DialogueConfigurations
    {
        #region Fields
        private readonly List<DialogueCharacter> _characters = new List<DialogueCharacter>();
        private readonly List<DialogueAudibility> _audibilities = new List<DialogueAudibility>();
        private readonly List<DialogueAudioType> _audioTypes = new List<DialogueAudioType>();
        private readonly List<DialogueSpecial> _specials = new List<DialogueSpecial>();
        private readonly List<DialogueSubtitleType> _subtitleTypes = new List<DialogueSubtitleType>();
        private readonly List<DialogueProjectionType> _projectionTypes = new List<DialogueProjectionType>();
        #endregion

        #region Properties
        public ReadOnlyCollection<DialogueCharacter> Characters
        {
            get { return _characters.AsReadOnly(); }
        }

        public Guid DefaultAudibilityId
        {
            get { return _audibilities.Select(a => a.Id).FirstOrDefault(); }
        }

        public Guid DefaultAudioTypeId
        {
            get { return _audioTypes.Select(a => a.Id).FirstOrDefault(); }
        }

        public Guid DefaultSpecialId
        {
            get { return _specials.Select(s => s.Id).FirstOrDefault(); }
        }

        public Guid DefaultSubtitleTypeId
        {
            get { return _subtitleTypes.Select(s => s.Id).FirstOrDefault(); }
        }

        public Guid DefaultProjectionType
        {
            get { return _projectionTypes.Select(p => p.Id).FirstOrDefault(); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the held entries with those of the file.
        /// </summary>
        public void LoadConfigurations(string path)
        {
            _characters.Clear();
            _audibilities.Clear();
            _audioTypes.Clear();
            _specials.Clear();
            _subtitleTypes.Clear();
            _projectionTypes.Clear();

            using (XmlReader reader = XmlReader.Create(path))
            {
                reader.MoveToContent();
                reader.ReadStartElement();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    string list = reader.Name;
                    if (reader.IsEmptyElement)
                    {
                        reader.Skip();
                        continue;
                    }

                    reader.ReadStartElement();
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        // Each entry's constructor reads its Item element through the end tag.
                        switch (list)
                        {
                            case "Characters": _characters.Add(new DialogueCharacter(reader)); break;
                            case "Audibilities": _audibilities.Add(new DialogueAudibility(reader)); break;
                            case "AudioTypes": _audioTypes.Add(new DialogueAudioType(reader)); break;
                            case "Specials": _specials.Add(new DialogueSpecial(reader)); break;
                            case "SubtitleTypes": _subtitleTypes.Add(new DialogueSubtitleType(reader)); break;
                            case "ProjectionTypes": _projectionTypes.Add(new DialogueProjectionType(reader)); break;
                            default: reader.Skip(); break;
                        }
                    }

                    reader.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Null when no character has the id.
        /// </summary>
        public DialogueCharacter GetCharacter(Guid id)
        {
            return _characters.FirstOrDefault(c => c.Id == id);
        }

        public DialogueProjectionType GetProjectionType(Guid id)
        {
            return _projectionTypes.FirstOrDefault(p => p.Id == id);
        }

        // The name lookups give null for an id that is not configured.
        public string GetCharacterName(Guid id)
        {
            return GetCharacter(id)?.Name;
        }

        public string GetAudibilityName(Guid id)
        {
            return _audibilities.FirstOrDefault(a => a.Id == id)?.Name;
        }

        public string GetAudioTypeName(Guid id)
        {
            return _audioTypes.FirstOrDefault(a => a.Id == id)?.Name;
        }

        public string GetSpecialName(Guid id)
        {
            return _specials.FirstOrDefault(s => s.Id == id)?.Name;
        }

        public string GetSubtitleTypeName(Guid id)
        {
            return _subtitleTypes.FirstOrDefault(s => s.Id == id)?.Name;
        }
        #endregion
    } // LORVIVIO.Text.Model.DialogueConfigurations {Class}
} // LORVIVIO.Text.Model {Namespace}
