/*
 * Holds one dialogue character's identity, names, voice ids and export flags, with each settable
 * property routed through the base class's SetProperty. A character comes from one of the value
 * constructors or from an XmlReader positioned on its element, which Deserialise consumes in full.
 * Serialise writes only the child elements, so the caller writes the enclosing element. Guids
 * travel in the "D" format and flags in a "value" attribute. Optional elements are left out when
 * empty or false, and reading falls back to Guid.Empty or false when one is absent or unparsable.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Represents a single character that can speak lines of dialogue.
    /// </summary>
    [DebuggerDisplay("{_name}")]
    public sealed class DialogueCharacter : ModelBase
    {
        #region Fields
        private System.Guid _defaultVoice;
        private string _displayName;
        private bool _dontExport;
        private bool _dontExportDisplayName;
        /// <summary>
        /// Set only by a constructor or by Deserialise, since Id has no setter.
        /// </summary>
        private System.Guid _id;
        private bool _multiplayerCharacter;
        private string _name;
        private bool _usesManualFilenames;
        private System.Guid _voice;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Both voice ids start as Guid.Empty, which Serialise treats as unset and leaves out.
        /// </summary>
        public DialogueCharacter(Guid id, string name)
        {
            _id = id;
            _name = name;
            _voice = System.Guid.Empty;
            _defaultVoice = System.Guid.Empty;
        }

        public DialogueCharacter(Guid id, string name, Guid voice, Guid defaultVoice)
        {
            _id = id;
            _name = name;
            _voice = voice;
            _defaultVoice = defaultVoice;
        }

        /// <summary>
        /// The reader must sit on the character's own element; Deserialise reads through its end
        /// tag.
        /// </summary>
        public DialogueCharacter(XmlReader reader)
        {
            if (reader == null)
            {
                throw new SmartArgumentNullException(() => reader);
            }

            Deserialise(reader);
        }
        #endregion // Constructors

        #region Properties
        public Guid DefaultVoice
        {
            get { return _defaultVoice; }
            set { SetProperty(ref _defaultVoice, value, "DefaultVoice"); }
        }

        public String DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value, "DisplayName"); }
        }

        public Boolean DontExport
        {
            get { return _dontExport; }
            set { SetProperty(ref _dontExport, value, "DontExport"); }
        }

        public Boolean DontExportDisplayName
        {
            get { return _dontExportDisplayName; }
            set { SetProperty(ref _dontExportDisplayName, value, "DontExportDisplayName"); }
        }

        public Guid Id
        {
            get { return _id; }
        }

        public Boolean MultiplayerCharacter
        {
            get { return _multiplayerCharacter; }
            set { SetProperty(ref _multiplayerCharacter, value, "MultiplayerCharacter"); }
        }

        public String Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public Boolean UsesManualFilenames
        {
            get { return _usesManualFilenames; }
            set { SetProperty(ref _usesManualFilenames, value, "UsesManualFilenames"); }
        }

        public Guid Voice
        {
            get { return _voice; }
            set { SetProperty(ref _voice, value, "Voice"); }
        }
        #endregion // Properties

        #region Methods
        public override object DeepClone()
        {
            // Any call throws, so a character can't be copied through DeepClone.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serialises this dialogue character to the specified xml writer.
        /// </summary>
        public void Serialise(XmlWriter writer)
        {
            // A null writer makes this a no-op rather than an error.
            if (writer == null)
            {
                return;
            }

            // Name and Id are always written; the other text and guid elements depend on their
            // values.
            writer.WriteElementString("Name", _name);

            // A display name that is only whitespace is dropped, so reading the result back leaves
            // _displayName null.
            if (!String.IsNullOrWhiteSpace(_displayName))
            {
                writer.WriteElementString("DisplayName", _displayName);
            }

            writer.WriteElementString("Id", _id.ToString("D"));

            // A Guid.Empty voice is omitted; Deserialise then keeps the field's default, which is
            // also Guid.Empty, so the value survives a round trip.
            if (_voice != Guid.Empty)
            {
                writer.WriteElementString("Voice", _voice.ToString("D"));
            }

            if (_defaultVoice != Guid.Empty)
            {
                writer.WriteElementString("DefaultVoice", _defaultVoice.ToString("D"));
            }

            // Boolean.ToString gives "True" or "False", which Boolean.TryParse reads back
            // regardless of case.
            writer.WriteStartElement("DontExport");
            writer.WriteAttributeString("value", _dontExport.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("UsesManualFilenames");
            writer.WriteAttributeString("value", _usesManualFilenames.ToString());
            writer.WriteEndElement();

            // Written only when true; a missing Multiplayer element reads back as false.
            if (_multiplayerCharacter)
            {
                writer.WriteStartElement("Multiplayer");
                writer.WriteAttributeString("value", _multiplayerCharacter.ToString());
                writer.WriteEndElement();
            }

            if (DontExportDisplayName)
            {
                writer.WriteStartElement("DontExportDisplayName");
                writer.WriteAttributeString("value", _dontExportDisplayName.ToString());
                writer.WriteEndElement();
            }
        }

        private void Deserialise(XmlReader reader)
        {
            // For an empty element such as a self-closing tag, every field keeps its default,
            // leaving a null name and an Id of Guid.Empty.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Children may come in any order, and unknown elements fall through to the Skip below.
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (String.Equals("Name", reader.Name))
                {
                    // ReadElementContentAsString already moves past the element, so continue
                    // bypasses the Skip, which would otherwise skip the next sibling too.
                    _name = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("Id", reader.Name))
                {
                    // Only the hyphenated "D" form parses; a value wrapped in braces fails and
                    // leaves Id as Guid.Empty.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _id))
                    {
                        _id = Guid.Empty;
                    }
                    continue;
                }
                else if (String.Equals("Voice", reader.Name))
                {
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _voice))
                    {
                        _voice = Guid.Empty;
                    }
                    continue;
                }
                else if (String.Equals("DefaultVoice", reader.Name))
                {
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _defaultVoice))
                    {
                        _defaultVoice = Guid.Empty;
                    }
                    continue;
                }
                else if (String.Equals("DontExport", reader.Name))
                {
                    // GetAttribute doesn't move the reader, so these flag branches rely on the
                    // Skip below to advance. A missing attribute returns null, which TryParse
                    // rejects, giving false.
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out _dontExport))
                    {
                        _dontExport = false;
                    }
                }
                else if (String.Equals("UsesManualFilenames", reader.Name))
                {
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out _usesManualFilenames))
                    {
                        _usesManualFilenames = false;
                    }
                }
                else if (String.Equals("DisplayName", reader.Name))
                {
                    _displayName = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("Multiplayer", reader.Name))
                {
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out _multiplayerCharacter))
                    {
                        _multiplayerCharacter = false;
                    }
                }
                else if (String.Equals("DontExportDisplayName", reader.Name))
                {
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out _dontExportDisplayName))
                    {
                        _dontExportDisplayName = false;
                    }
                }

                // Steps over the current element and all its children to reach the next sibling.
                reader.Skip();
            }

            // When the loop ends on the closing tag, consuming it leaves the reader just past this
            // character's element.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion // Methods

    } // LORVIVIO.Text.Model.DialogueCharacter {Class}
} // LORVIVIO.Text.Model {Namespace}
