using System;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Represents the mapped voice and index for a dialogue character.
    /// </summary>
    public class CharacterMapping : ModelBase
    {
        #region Members
        /// <summary>
        /// The characters unique identifier that is mapped.
        /// </summary>
        private Guid _characterId;

        /// <summary>
        /// The string index that has speech markup related to the character.
        /// </summary>
        private int _speakerId;

        /// <summary>
        /// The voice unique identifier that the character is mapped to.
        /// </summary>
        private Guid _voiceId;
        #endregion Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMapping"/> class.
        /// </summary>
        /// <param name="mappings">
        /// The parent mappings.
        /// </param>
        public CharacterMapping(CharacterMappings mappings)
            : base(mappings)
        {
            // Starts with no character, so the CharacterId setter's default-voice lookup has not
            // run for this mapping.
            _characterId = Guid.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMapping"/> class.
        /// </summary>
        /// <param name="mappings">
        /// The parent mappings.
        /// </param>
        /// <param name="reader">
        /// The xml reader to deserialise from.
        /// </param>
        public CharacterMapping(CharacterMappings mappings, XmlReader reader)
            : base(mappings)
        {
            _characterId = Guid.Empty;
            // Reading assigns the fields directly and bypasses the CharacterId setter, so no
            // default voice is applied here. An absent SpeakerId element leaves the speaker at 0.
            this.Deserialise(reader);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the characters unique identifier that is mapped.
        /// </summary>
        public Guid CharacterId
        {
            get
            {
                return _characterId;
            }

            set
            {
                // The character's default voice replaces the current voice only when SetProperty
                // returns true. Callers wanting a specific voice must set VoiceId after
                // CharacterId.
                if (this.SetProperty(ref _characterId, value, "CharacterId"))
                {
                    // Throws if Parent is not a CharacterMappings. If GetCharacter finds no
                    // character, VoiceId is left unchanged.
                    DialogueCharacter character = (this.Parent as CharacterMappings).Configurations.GetCharacter(value);
                    if (character != null)
                    {
                        //// automatically assign the characters default voice when it's assigned
                        this.VoiceId = character.DefaultVoice;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the string index that has speech markup related to the character.
        /// </summary>
        public int SpeakerId
        {
            get
            {
                return _speakerId;
            }

            set
            {
                this.SetProperty(ref _speakerId, value, "SpeakerId");
            }
        }

        /// <summary>
        /// Gets or sets the voice unique identifier that the character is mapped to.
        /// </summary>
        public Guid VoiceId
        {
            get
            {
                // An unset voice reads as the mapped character's default voice. This getter can
                // therefore return a non-empty id while the stored field is still empty.
                if (_voiceId == Guid.Empty)
                {
                    DialogueCharacter character = (this.Parent as CharacterMappings).Configurations.GetCharacter(_characterId);
                    if (character != null)
                    {
                        return character.DefaultVoice;
                    }
                }

                return _voiceId;
            }

            set
            {
                this.SetProperty(ref _voiceId, value, "VoiceId");
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Deserialise this model from the given xml reader.
        /// </summary>
        /// <param name="reader">
        /// The reader that contains the serialised form of this model.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element has no fields, so the mapping keeps an empty character,
            // speaker 0 and an empty voice.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (String.Equals("CharacterId", reader.Name))
                {
                    Guid characterId;
                    // Only the hyphenated "D" form parses. Anything else becomes Guid.Empty, which
                    // CharacterMappings drops when reading.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out characterId))
                    {
                        _characterId = Guid.Empty;
                    }
                    else
                    {
                        _characterId = characterId;
                    }
                    continue;
                }
                else if (String.Equals("SpeakerId", reader.Name))
                {
                    // The speaker is held in a "value" attribute, so the reader stays on the
                    // element. TryParse writes 0 on failure, so 9 is restored explicitly. That is
                    // the same value the CharacterMappings lookups return when nothing matches.
                    if (!int.TryParse(reader.GetAttribute("value"), out _speakerId))
                    {
                        _speakerId = 9;
                    }
                }
                else if (String.Equals("VoiceId", reader.Name))
                {
                    Guid voiceId;
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out voiceId))
                    {
                        _voiceId = Guid.Empty;
                    }
                    else
                    {
                        _voiceId = voiceId;
                    }
                    continue;
                }

                reader.Skip();
            }

            // The end tag is consumed only when present, which leaves the reader after this
            // element.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion Methods
    } // LORVIVIO.Text.Model.CharacterMapping {Class}
} // LORVIVIO.Text.Model {Namespace}
