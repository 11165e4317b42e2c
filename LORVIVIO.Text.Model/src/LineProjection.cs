using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using LORVIVIO.Text.Model.Resources;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A specific representation of a Line with additional fields editable.
    /// </summary>
    public class LineProjection : ModelBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LineProjection"/> class.
        /// </summary>
        /// <param name="type">The type to use when creating the projection.</param>
        /// <param name="line">The parent line passed down to the base class</param>
        public LineProjection(Guid type, ILine line)
            : base(line)
        {
            // Starts as an unrecorded, not-yet-sent projection with empty text. The audio type
            // comes from Configurations, which still returns defaults when there is no parent
            // line.
            this._audioFilepath = String.Empty;
            this._audioType = Configurations.DefaultAudioTypeId;
            this._recorded = false;
            this._sentForRecording = false;
            this._dialogue = String.Empty;
            this._projectionType = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineProjection"/> class.
        /// </summary>
        /// <param name="reader">Reader that has the data for deserialisation on it.</param>
        /// <param name="line">The parent line passed down to the base class</param>
        internal LineProjection(XmlReader reader, ILine line)
            : base(line)
        {
            this._audioFilepath = String.Empty;
            this._audioType = Configurations.DefaultAudioTypeId;
            this._recorded = false;
            this._sentForRecording = false;
            this._dialogue = String.Empty;
            this._initialRecordedState = false;
            // The undo engine is suspended so that loading the saved state does not add entries to
            // the undo history.
            using (SuspendUndoEngine suspender = new SuspendUndoEngine(this.UndoEngine, SuspendUndoEngineMode.Both))
            {
                this.Deserialise(reader);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineProjection"/> class.
        /// </summary>
        /// <param name="other">The other line projection to take all the properties from.</param>
        /// <param name="line">The parent line passed down to the base class</param>
        internal LineProjection(LineProjection other, ILine line)
            : base(line)
        {
            // A copy keeps the type, dialogue, export flag and audio type. It does not keep the
            // file path or any recording flags, so it has to be named and recorded again.
            this._audioFilepath = String.Empty;
            this._audioType = other._audioType;
            this._projectionType = other._projectionType;
            this._recorded = false;
            this._sentForRecording = false;
            this._needsRerecording = false;
            this._dialogue = other._dialogue;
            this._export = other._export;
            // The initial recorded state is copied even though Recorded itself is reset to false.
            this._initialRecordedState = other._initialRecordedState;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// The Filename of the audio clip that has been or should be exported.
        /// </summary>
        public String AudioFilepath
        {
            get
            {
                return _audioFilepath;
            }
            set
            {
                // Null is stored as an empty string, so validation and serialisation always see a
                // string.
                SetProperty(ref _audioFilepath, value != null ? value : String.Empty, "AudioFilepath");
            }
        }
        private String _audioFilepath;

        /// <summary>
        /// The way the audio type has been determined
        /// </summary>
        public Guid AudioType
        {
            get
            {
                return _audioType;
            }
            set
            {
                SetProperty(ref _audioType, value, "AudioType");
            }
        }
        private Guid _audioType;

        /// <summary>
        /// Gets the dialogue configurations of the line this projection belongs to.
        /// </summary>
        public DialogueConfigurations Configurations
        {
            get
            {
                // Without a parent line, a fresh DialogueConfigurations is returned so that
                // default values can still be read.
                if (this.Line == null)
                {
                    return new DialogueConfigurations();
                }
                return this.Line.Configurations;
            }
        }

        /// <summary>
        /// The dialogue that is intended to be recorded for the projection.
        /// </summary>
        public String Dialogue
        {
            get
            {
                return _dialogue;
            }
            set
            {
                SetProperty(ref _dialogue, value != null ? value : String.Empty, "Dialogue");
            }
        }
        private String _dialogue;

        /// <summary>
        /// A flag indicating whether or not the line should be exported for this line.
        /// </summary>
        public bool Export
        {
            get
            {
                return _export;
            }
            set
            {
                SetProperty(ref _export, value, "Export");
            }
        }
        private bool _export;

        /// <summary>
        /// Gets a value indicating the initial status of the Recorded property after deserialising.
        /// </summary>
        public bool InitialRecordedState
        {
            get
            {
                return _initialRecordedState;
            }
        }
        private bool _initialRecordedState;

        /// <summary>
        /// Gets the line this projection belongs to.
        /// </summary>
        public ILine Line
        {
            get
            {
                return this.Parent as ILine;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line needs rerecording.
        /// </summary>
        public bool NeedsRerecording
        {
            get
            {
                return _needsRerecording;
            }
            set
            {
                SetProperty(ref _needsRerecording, value, "NeedsRerecording");
            }
        }
        private bool _needsRerecording;

        /// <summary>
        /// The type of this projection.
        /// </summary>
        public Guid ProjectionType
        {
            get
            {
                return _projectionType;
            }
            set
            {
                SetProperty(ref _projectionType, value, "ProjectionType");
            }
        }
        private Guid _projectionType;

        /// <summary>
        /// Gets or sets a value indicating whether or not this projection is recorded.
        /// </summary>
        public bool Recorded
        {
            get
            {
                return _recorded;
            }
            set
            {
                // The conversation is told only when the value actually changed. This path needs
                // Line and its Conversation to be set.
                if (this.SetProperty(ref _recorded, value, "Recorded"))
                {
                    this.Line.Conversation.NotifyPropertyChanged("Recorded");
                }
            }
        }
        private bool _recorded;

        /// <summary>
        /// Gets or sets a value indicating whether or not this projection has been sent for recording.
        /// </summary>
        public bool SentForRecording
        {
            get
            {
                return _sentForRecording;
            }
            set
            {
                SetProperty(ref _sentForRecording, value, "SentForRecording");
            }
        }
        private bool _sentForRecording;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates a deep clone of this projection which has the new parent line.
        /// </summary>
        /// <returns>
        /// A deep clone of this projection that has its parent supplied by the given line.
        /// </returns>
        public override Object DeepClone()
        {
            // The copy keeps the current parent line. Use the overload below to put it under
            // another line.
            return new LineProjection(this, this.Line);
        }

        /// <summary>
        /// Moves the given line projection from its current parent to the new line.
        /// </summary>
        /// <param name="line">The new parent line.</param>
        /// <returns>
        /// A deep clone of this projection that has its parent supplied by the given line.
        /// </returns>
        public LineProjection DeepClone(ILine line)
        {
            return new LineProjection(this, line);
        }

        /// <summary>
        /// Serialises this line projection to the given xml writer.
        /// </summary>
        /// <param name="writer">The Xml writer we are writing to.</param>
        public void Serialise(XmlWriter writer)
        {
            // Guids are written in "D" format to match the TryParseExact "D" calls in Deserialise.
            // Booleans are written as "True"/"False" in a value attribute, which Boolean.TryParse
            // reads back.
            writer.WriteElementString("ProjectionType", this._projectionType.ToString("D"));
            writer.WriteElementString("AudioFilepath", this._audioFilepath);
            writer.WriteElementString("AudioType", this._audioType.ToString("D"));
            writer.WriteElementString("Dialogue", this._dialogue);

            writer.WriteStartElement("Export");
            writer.WriteAttributeString("value", this._export.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Recorded");
            writer.WriteAttributeString("value", this._recorded.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("NeedsRerecording");
            writer.WriteAttributeString("value", this._needsRerecording.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("SentForRecording");
            writer.WriteAttributeString("value", this._sentForRecording.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Validater method that goes through all validated properties and checks whether they are
        /// all valid or not.
        /// </summary>
        /// <param name="recursive">
        /// A flag indicating whether the validate should traverse deeper than just this
        /// object.
        /// </param>
        /// <returns>True if all validated properties are valid; otherwise, false.</returns>
        public override ValidationResult Validate(bool recursive)
        {
            ValidationResult result = new ValidationResult();

            // Cut lines are never validated, so they report no missing or duplicate file names.
            if (this.Line.Cut)
            {
                return result;
            }

            // An empty path fails the presence check. Other empty paths in the same dialogue can
            // then also fail the uniqueness check.
            ValidateAudiopathPresence(result);
            ValidateAudiopathUniqueness(result);
            return result;
        }

        /// <summary>
        /// Optional virtual method for setting properties. Can be overridden in derived classes for
        /// special handling of certain properties.
        /// </summary>
        /// <typeparam name="T">The value type of the property.</typeparam>
        /// <param name="field">The field to set the value for.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="comparer">The comparer passed down into the default implementation.</param>
        /// <param name="names">The names passed into the set.</param>
        /// <returns>
        /// True if the <paramref name="value"/> was set to <paramref name="field"/>, passed
        /// down to the base implementation; otherwise false.
        /// </returns>
        protected override bool SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, IEnumerable<String> names)
        {
            if (base.SetProperty(ref field, value, comparer, names))
            {
                // Only the first projection of a line mirrors its values onto the line itself, and
                // the line raises a change for each property name.
                if (this.Line.Projections.IndexOf(this) == 0)
                {
                    foreach (String name in names)
                    {
                        // ProjectionType and Export belong to each projection and are never
                        // mirrored to the line.
                        if (String.Equals(name, "ProjectionType") || String.Equals(name, "Export"))
                        {
                            continue;
                        }
                        // Values are synced again for every name passed in.
                        this.Line.SyncProjectionValues();
                        this.Line.NotifyPropertyChanged(name);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serialises this line from the xml reader provided.
        /// </summary>
        /// <param name="reader">Reader that has the data for deserialisation on it.</param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element is consumed and every field keeps its constructor default.
            // ProjectionType stays Guid.Empty in that case.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            // Each child element is matched by name. Unknown elements fall through to the Skip
            // below.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (String.Equals("ProjectionType", reader.Name))
                {
                    // An unreadable type becomes Guid.Empty rather than failing the load.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out this._projectionType))
                    {
                        this._projectionType = Guid.Empty;
                    }
                    continue;
                }
                else if (String.Equals("AudioFilepath", reader.Name))
                {
                    this._audioFilepath = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("AudioType", reader.Name))
                {
                    // An unreadable audio type falls back to the configured default.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out this._audioType))
                    {
                        this._audioType = Configurations.DefaultAudioTypeId;
                    }
                    continue;
                }
                else if (String.Equals("Dialogue", reader.Name))
                {
                    this._dialogue = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("Export", reader.Name))
                {
                    // The flags are read from the value attribute while the reader is still on the
                    // element, before the Skip moves past it.
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out this._export))
                    {
                        this._export = false;
                    }
                }
                else if (String.Equals("Recorded", reader.Name))
                {
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out this._recorded))
                    {
                        this._recorded = false;
                    }

                    // Keeps the Recorded value as loaded from the file, so later changes can be
                    // compared against it.
                    this._initialRecordedState = this._recorded;
                }
                else if (String.Equals("NeedsRerecording", reader.Name))
                {
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out this._needsRerecording))
                    {
                        this._needsRerecording = false;
                    }
                }
                else if (String.Equals("SentForRecording", reader.Name))
                {
                    if (!Boolean.TryParse(reader.GetAttribute("value"), out this._sentForRecording))
                    {
                        this._sentForRecording = false;
                    }
                }

                reader.Skip();
            }

            // Consumes the parent's closing tag so the caller's reader continues after this
            // projection.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        private void ValidateAudiopathPresence(ValidationResult result)
        {
            // A path made only of whitespace counts as missing.
            if (String.IsNullOrWhiteSpace(this.AudioFilepath))
            {
                result.AddError("AudioFilepath", StringTable.MissingFilename);
            }
        }

        private void ValidateAudiopathUniqueness(ValidationResult result)
        {
            ILine line = this.Line;
            if (line == null)
            {
                return;
            }

            DialogueCharacter character = this.Configurations.GetCharacter(this.Line.CharacterId);
            // Characters that use manual filenames are exempt from the uniqueness check.
            if (character != null && character.UsesManualFilenames)
            {
                return;
            }

            Dialogue dialogue = line.Conversation?.Dialogue;
            if (dialogue == null)
            {
                return;
            }

            String filepath = this.AudioFilepath;

            // The conversations and lines are copied into arrays first, so the loops do not
            // enumerate the live collections directly.
            Conversation[] conversations = new Conversation[dialogue.Conversations.Count];
            dialogue.Conversations.CopyTo(conversations, 0);
            foreach (Conversation conversation in conversations)
            {
                ILine[] lines = new ILine[conversation.Lines.Count];
                conversation.Lines.CopyTo(lines, 0);
                foreach (ILine thisLine in lines)
                {
                    LineProjection[] projections = new LineProjection[thisLine.Projections.Count];
                    thisLine.Projections.CopyTo(projections, 0);
                    foreach (LineProjection projection in thisLine.Projections)
                    {
                        if (Object.ReferenceEquals(projection, this))
                        {
                            continue;
                        }

                        // File names are compared ignoring case, so "Line01.wav" and "LINE01.WAV"
                        // clash. The projection being validated is skipped by reference.
                        if (String.Equals(projection.AudioFilepath, filepath, StringComparison.OrdinalIgnoreCase))
                        {
                            // At most one error is added per other line that holds a clashing
                            // name.
                            String message = StringTable.FilenameNotUnique;
                            message = message.FormatCurrent(this.AudioFilepath);
                            result.AddError("AudioFilepath", message);
                            break;
                        }
                    }
                }
            }
        }
        #endregion Methods
    }


} // LORVIVIO.Text.Model namespace
