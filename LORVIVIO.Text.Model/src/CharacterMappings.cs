using System;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Represents the collection of character mappings defined for a dialogue.
    /// </summary>
    public class CharacterMappings : ModelBase
    {
        #region Members
        /// <summary>
        /// The modifiable collection of mappings.
        /// </summary>
        private ModelCollection<CharacterMapping> _internal;

        /// <summary>
        /// The read-only view of the mappings.
        /// </summary>
        private ReadOnlyModelCollection<CharacterMapping> _mappings;
        #endregion Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMappings"/> class.
        /// </summary>
        /// <param name="dialogue">
        /// The parent dialogue.
        /// </param>
        public CharacterMappings(Dialogue dialogue)
            : base(dialogue)
        {
            _internal = new ModelCollection<CharacterMapping>();
            _mappings = new ReadOnlyModelCollection<CharacterMapping>(_internal);

            using (new SuspendUndoEngine(this.UndoEngine, SuspendUndoEngineMode.PropertyChanged))
            {
                // Default seeding for the character mappings.
                for (int i = 0; i < 100; i++)
                {
                    // Seeds slots 0 to 99 except 9, giving 99 mappings with no character. Every
                    // failed lookup below returns 9, so no seeded slot ever has that speaker.
                    if (i == 9)
                    {
                        continue;
                    }

                    // Seeded mappings have Guid.Empty as character. A lookup that does not exclude
                    // an empty id matches the first of them.
                    _internal.Add(new CharacterMapping(this)
                    {
                        SpeakerId = i
                    });
                }
            }

            // The undo provider is attached only after the initial items are in place.
            _internal.SetUndoEngineProvider(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterMappings"/> class.
        /// </summary>
        /// <param name="reader">
        /// The xml reader to deserialise from.
        /// </param>
        /// <param name="dialogue">
        /// The parent dialogue.
        /// </param>
        public CharacterMappings(Dialogue dialogue, XmlReader reader)
            : base(dialogue)
        {
            _internal = new ModelCollection<CharacterMapping>();
            _mappings = new ReadOnlyModelCollection<CharacterMapping>(_internal);

            using (new SuspendUndoEngine(this.UndoEngine, SuspendUndoEngineMode.PropertyChanged))
            {
                // Default seeding for the character mappings.
                for (int i = 0; i < 100; i++)
                {
                    if (i == 9)
                    {
                        continue;
                    }

                    _internal.Add(new CharacterMapping(this)
                    {
                        SpeakerId = i
                    });
                }
            }

            // Reading runs after seeding and outside the suspension. Each stored item overwrites
            // the seeded slot with the same speaker, or is appended when no slot has it.
            this.Deserialise(reader);
            // Attached after reading, so neither the seeded nor the loaded items are added through
            // the provider.
            _internal.SetUndoEngineProvider(this);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the configurations that are defined by the dialogue.
        /// </summary>
        public DialogueConfigurations Configurations
        {
            get
            {
                // Without a parent dialogue, each call returns a new empty configuration. Lookups
                // still run, but nothing set on it is kept.
                if (Dialogue == null)
                {
                    return new DialogueConfigurations();
                }

                return Dialogue.Configurations;
            }
        }

        /// <summary>
        /// Gets the parent dialogue.
        /// </summary>
        public Dialogue Dialogue
        {
            // Null when the parent is not a Dialogue.
            get { return Parent as Dialogue; }
        }

        /// <summary>
        /// Gets the mappings that make up this model.
        /// </summary>
        public ReadOnlyModelCollection<CharacterMapping> Mappings
        {
            get { return _mappings; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a new mapping or modifies an existing one to have the specified voice.
        /// </summary>
        /// <param name="characterId">
        /// The unique identifier for the character in a configuration whose voice we want to map.
        /// </param>
        /// <param name="speakerId">
        /// The index of the dialogue entry that will be given the mapping.
        /// </param>
        /// <param name="voiceId">
        /// The new voice the mapping needs to have.
        /// </param>
        public void AddOrModifyMapping(Guid characterId, int speakerId, Guid voiceId)
        {
            foreach (CharacterMapping mapping in _mappings)
            {
                // Slots are keyed by speaker, and only the first mapping with that speaker is
                // changed.
                if (object.Equals(speakerId, mapping.SpeakerId))
                {
                    // CharacterId must be set before VoiceId because its setter replaces the voice
                    // with the character's default. The reverse order would discard the requested
                    // voice.
                    mapping.CharacterId = characterId;
                    mapping.SpeakerId = speakerId;
                    mapping.VoiceId = voiceId;
                    return;
                }
            }

            // No slot has this speaker, so a new mapping is appended, using the same
            // character-then-voice order.
            CharacterMapping newMapping = new CharacterMapping(this);
            newMapping.CharacterId = characterId;
            newMapping.VoiceId = voiceId;
            newMapping.SpeakerId = speakerId;
            _internal.Add(newMapping);
        }

        /// <summary>
        /// Get the speaker index for the dialogue entry that has the specified character
        /// as its speaker id.
        /// </summary>
        /// <param name="characterId">
        /// The character id in the dialogue configurations for the character.
        /// </param>
        /// <returns>
        /// The index that the dialogue entry based in the script file has the specified
        /// character as its speaker based on its id.
        /// </returns>
        public int GetSpeakerFromCharacterId(Guid characterId)
        {
            foreach (CharacterMapping mapping in _mappings)
            {
                // Guid.Empty is not excluded here, so it matches the first mapping with no
                // character assigned.
                if (object.Equals(mapping.CharacterId, characterId))
                {
                    return mapping.SpeakerId;
                }
            }

            // 9 is never a seeded slot. It is also the fallback of TryToGetIndexFromId.
            return 9;
        }

        /// <summary>
        /// Get the voice id for the dialogue entry that has the specified character
        /// as its id.
        /// </summary>
        /// <param name="characterId">
        /// The character id in the dialogue configurations for the character.
        /// </param>
        /// <returns>
        /// The voice id in the dialogue configurations for the character the specified
        /// character id is mapped to; or <see cref="Guid.Empty"/> if the character has
        /// no mapping.
        /// </returns>
        public Guid GetVoiceIdFromCharacterId(Guid characterId)
        {
            foreach (CharacterMapping mapping in _mappings)
            {
                if (object.Equals(mapping.CharacterId, characterId))
                {
                    // Returns the effective voice, which falls back to the character's default
                    // when no voice was stored.
                    return mapping.VoiceId;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Determines whether a mapping with the specified character id has been
        /// assigned.
        /// </summary>
        /// <param name="characterId">
        /// The character id to check for existing mappings.
        /// </param>
        /// <returns>
        /// True if there is a mapping that has the specified character id; otherwise, false.
        /// </returns>
        public bool IsCharacterMapped(Guid characterId)
        {
            // Without this check, an empty id would count as mapped while any seeded slot is still
            // unassigned.
            if (characterId == Guid.Empty)
            {
                return false;
            }

            foreach (CharacterMapping mapping in _mappings)
            {
                if (object.Equals(mapping.CharacterId, characterId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a mapping with the specified voice id has been
        /// assigned.
        /// </summary>
        /// <param name="voiceId">
        /// The voice id to check for existing mappings.
        /// </param>
        /// <returns>
        /// True if there is a mapping that has the specified voice id; otherwise, false.
        /// </returns>
        public bool IsVoiceMapped(Guid voiceId)
        {
            if (voiceId == Guid.Empty)
            {
                return false;
            }

            // Compares the effective voice. A character's default voice counts as mapped even when
            // no voice was stored.
            return _mappings.Any((CharacterMapping mapping) => mapping.VoiceId.Equals(voiceId));
        }

        /// <summary>
        /// Tries to retrieve the speaker index for the mapping that has the specified
        /// character id.
        /// </summary>
        /// <param name="characterId">
        /// The character id to retrieve the speaker index for.
        /// </param>
        /// <param name="index">
        /// The index found.
        /// </param>
        /// <returns>
        /// True if this mappings has a mapping that has the specified character id; otherwise,
        /// false.
        /// </returns>
        public bool TryToGetIndexFromId(Guid characterId, out int index)
        {
            if (characterId == Guid.Empty)
            {
                // 9 matches the fallback of GetSpeakerFromCharacterId.
                index = 9;
                return false;
            }

            foreach (CharacterMapping mapping in _mappings)
            {
                if (object.Equals(mapping.CharacterId, characterId))
                {
                    index = mapping.SpeakerId;
                    return true;
                }
            }

            index = 9;
            return false;
        }

        /// <summary>
        /// Try to find the id for the character that has the specified voice id.
        /// </summary>
        /// <param name="voiceId">
        /// The voice id to search for.
        /// </param>
        /// <param name="characterId">
        /// When this method returns, the character id for the character that is mapped to the
        /// specified voice id.
        /// </param>
        /// <returns>
        /// True if this model has a configuration for the specific voice id; otherwise, false.
        /// </returns>
        public bool TryToGetCharacterIdFromVoiceId(Guid voiceId, out Guid characterId)
        {
            characterId = Guid.Empty;
            if (voiceId == Guid.Empty)
            {
                return false;
            }

            foreach (CharacterMapping mapping in _mappings)
            {
                // The first mapping in collection order wins when several characters share a
                // voice. Default voices are included through the VoiceId getter.
                if (mapping.VoiceId.Equals(voiceId))
                {
                    characterId = mapping.CharacterId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deserialise this model from the given xml reader.
        /// </summary>
        /// <param name="reader">
        /// The reader that contains the serialised form of this model.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (String.Equals("Item", reader.Name))
                {
                    // A temporary mapping is read, and its values are copied into a slot. The
                    // temporary itself is never added.
                    CharacterMapping mapping = new CharacterMapping(this, reader);
                    // Items whose CharacterId is missing or fails to parse are dropped.
                    if (mapping.CharacterId != Guid.Empty)
                    {
                        // VoiceId here is the effective voice, so a stored empty voice can arrive
                        // as the character's default.
                        this.AddOrModifyMapping(mapping.CharacterId, mapping.SpeakerId, mapping.VoiceId);
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            // The end tag is consumed only when present.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion Methods
    } // LORVIVIO.Text.Model.CharacterMappings {Class}
} // LORVIVIO.Text.Model {Namespace}
