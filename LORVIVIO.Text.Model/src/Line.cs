using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using LORVIVIO.Base.Language;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using LORVIVIO.SearchLanguage;
using LORVIVIO.SearchLanguage.AST;
using LORVIVIO.SearchLanguage.Model;
using LORVIVIO.Text.Model.Resources;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// An individual line within a conversation from the conversation editor.
    /// </summary>
    [DebuggerDisplay("{CharacterName} - {_dialogue}")]
    internal class Line : ModelBase, ILine, IBooleanTermEvaluator
    {
        #region Fields
        private bool _addBlip;
        private bool _alwaysSubtitled;
        private Guid _audibility;
        private string _audioFilepath;
        private Guid _audioType;
        private Guid _characterId;
        private string _dialogue;
        private bool _dontInterruptForSpecialAbility;
        private bool _ducksRadio;
        private bool _ducksScore;
        private bool _ducksSfx;
        private bool _ducksSpeech;
        private bool _headsetSubmix;
        private bool _ignoreOcclusion;
        private bool _interruptible;
        private bool _isGestured;
        private bool _isMutedDuringBlackScreen;
        private bool _isMutedDuringSlowMo;
        private bool _isPitchedDuringSlowMo;
        private DateTime _lastModifiedTime;
        private int _listener;
        private Guid _listenerId;
        private bool _manualFilename;
        private bool _padSpeaker;
        private readonly ModelCollection<LineProjection> _projections;
        private readonly ReadOnlyModelCollection<LineProjection> _readOnlyProjections;
        private bool _recorded;
        private SegueRestartLineMode _segueRestartLineMode;
        private bool _sentForRecording;
        private int _speaker;
        private Guid _special;
        private int _suspendModifiedTimeUpdaterCount = 0;
        private bool _cut;

        private DateTime _creationTime;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="conversation">
        /// The conversation this line should be created within.
        /// </param>
        /// <param name="engine">
        /// The undo engine that is suspended while the default projection is added.
        /// </param>
        internal Line(Conversation conversation, UndoEngine engine)
            : base(conversation)
        {
            if (conversation == null)
            {
                throw new ArgumentNullException(nameof(conversation));
            }

            _projections = new ModelCollection<LineProjection>(this);
            _readOnlyProjections = new ReadOnlyModelCollection<LineProjection>(_projections);
            // A new line records its creation in UTC, which is compared against the dialogue's
            // finalised time.
            _creationTime = DateTime.UtcNow;
            _addBlip = false;
            _alwaysSubtitled = false;
            _audibility = Configurations.DefaultAudibilityId;
            _audioFilepath = string.Empty;
            _audioType = Configurations.DefaultAudioTypeId;
            _characterId = Guid.Empty;
            _dontInterruptForSpecialAbility = false;
            _ducksRadio = true;
            _ducksScore = false;
            _ducksSfx = true;
            _ducksSpeech = true;
            _headsetSubmix = false;
            _ignoreOcclusion = false;
            _interruptible = true;
            _isGestured = false;
            _isMutedDuringBlackScreen = true;
            _isMutedDuringSlowMo = true;
            _isPitchedDuringSlowMo = true;
            _lastModifiedTime = DateTime.Now.ToUniversalTime();
            _listener = LORVIVIO.Text.Model.Dialogue.GetDefaultListenerIndex();
            _listenerId = LORVIVIO.Text.Model.Dialogue.GetDefaultListenerId();
            _manualFilename = false;
            _padSpeaker = false;
            _recorded = false;
            _sentForRecording = false;
            // Speaker index fallback. The same value appears in the Speaker and Listener getters
            // and in ValidateSpeakerMapping.
            _speaker = 9;
            _special = Configurations.DefaultSpecialId;
            _dialogue = string.Empty;
            _cut = false;
            _segueRestartLineMode = SegueRestartLineMode.Current;
            // Adding the initial projection is excluded from undo history. Otherwise undoing could
            // remove the only projection and break the [0] accessors.
            using (new SuspendUndoEngine(engine, SuspendUndoEngineMode.Everything))
            {
                this.AddDefaultProjection();
            }

            // The handler is attached only after the initial projection is added, so construction
            // raises no property-change notifications.
            _projections.CollectionChanged += this.OnProjectionsChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="reader">
        /// The XML reader to deserialise this line from.
        /// </param>
        /// <param name="conversation">
        /// The conversation this line should be created within.
        /// </param>
        /// <param name="engine">
        /// The undo engine that is suspended while the line is deserialised.
        /// </param>
        internal Line(XmlReader reader, Conversation conversation, UndoEngine engine)
            : base(conversation)
        {
            if (conversation == null)
            {
                throw new ArgumentNullException(nameof(conversation));
            }

            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Assign static/local values
            _creationTime = DateTime.MinValue;
            _projections = new ModelCollection<LineProjection>(this);
            _readOnlyProjections = new ReadOnlyModelCollection<LineProjection>(_projections);
            _addBlip = false;
            _alwaysSubtitled = false;
            _audibility = Configurations.DefaultAudibilityId;
            _audioFilepath = string.Empty;
            _audioType = Configurations.DefaultAudioTypeId;
            _characterId = Guid.Empty;
            _dontInterruptForSpecialAbility = false;
            _ducksRadio = true;
            _ducksScore = false;
            _ducksSfx = true;
            _ducksSpeech = true;
            _headsetSubmix = false;
            _ignoreOcclusion = false;
            _interruptible = true;
            _isGestured = false;
            _isMutedDuringBlackScreen = true;
            _isMutedDuringSlowMo = true;
            _isPitchedDuringSlowMo = true;
            _lastModifiedTime = DateTime.Now.ToUniversalTime();
            _listener = LORVIVIO.Text.Model.Dialogue.GetDefaultListenerIndex();
            _listenerId = LORVIVIO.Text.Model.Dialogue.GetDefaultListenerId();
            _manualFilename = false;
            _padSpeaker = false;
            _recorded = false;
            _sentForRecording = false;
            _speaker = 9;
            _special = Configurations.DefaultSpecialId;
            _dialogue = string.Empty;
            _cut = false;
            _segueRestartLineMode = SegueRestartLineMode.Current;

            using (new SuspendUndoEngine(engine, SuspendUndoEngineMode.Everything))
            {
                // Deserialise runs inside the suspension, so the projections it adds and the
                // fields it sets create no undo entries.
                this.Deserialise(reader);
                // An element holding an empty guid parses successfully, so the TryParse fallbacks
                // do not catch it. These checks replace an empty guid with the configured default.
                if (_audibility == Guid.Empty)
                {
                    _audibility = Configurations.DefaultAudibilityId;
                }
                if (_audioType == Guid.Empty)
                {
                    _audioType = Configurations.DefaultAudioTypeId;
                }
                if (_special == Guid.Empty)
                {
                    _special = Configurations.DefaultSpecialId;
                }
            }

            _projections.CollectionChanged += this.OnProjectionsChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="other">
        /// The instance that this object should be a copy of.
        /// </param>
        /// <param name="conversation">
        /// The conversation this line should be created within.
        /// </param>
        internal Line(Line other, Conversation conversation)
            : base(conversation)
        {
            if (conversation == null)
            {
                throw new SmartArgumentNullException(() => conversation);
            }

            if (other == null)
            {
                throw new SmartArgumentNullException(() => other);
            }

            // The copy counts as newly created, which affects the CreatedAfterFinalisation search
            // term.
            _creationTime = DateTime.UtcNow;
            _addBlip = other._addBlip;
            _alwaysSubtitled = other._alwaysSubtitled;
            _audibility = other._audibility;
            _audioFilepath = other._audioFilepath;
            _audioType = other._audioType;
            _characterId = other._characterId;
            _dontInterruptForSpecialAbility = other._dontInterruptForSpecialAbility;
            _ducksRadio = other._ducksRadio;
            _ducksScore = other._ducksScore;
            _ducksSfx = other._ducksSfx;
            _ducksSpeech = other._ducksSpeech;
            _headsetSubmix = other._headsetSubmix;
            _ignoreOcclusion = other._ignoreOcclusion;
            _interruptible = other._interruptible;
            _isGestured = other._isGestured;
            _isMutedDuringBlackScreen = other._isMutedDuringBlackScreen;
            _isMutedDuringSlowMo = other._isMutedDuringSlowMo;
            _isPitchedDuringSlowMo = other._isPitchedDuringSlowMo;
            _listener = other._listener;
            _listenerId = other._listenerId;
            _manualFilename = other._manualFilename;
            _padSpeaker = other._padSpeaker;
            // A copy starts as neither recorded nor sent for recording. Its projections are
            // cloned, though, and the Recorded and SentForRecording getters read projection 0, so
            // those getters can still report the source's state.
            _recorded = false;
            _sentForRecording = false;
            _speaker = other._speaker;
            _special = other._special;
            _dialogue = other._dialogue;
            _cut = other._cut;
            _segueRestartLineMode = other._segueRestartLineMode;

            List<LineProjection> projections = new List<LineProjection>();
            foreach (LineProjection projection in other.Projections)
            {
                // Each projection is deep-cloned with this new line as its owner. The clone shares
                // no projection instances with the source.
                projections.Add(projection.DeepClone(this));
            }

            _projections = new ModelCollection<LineProjection>(this, projections);
            _readOnlyProjections = new ReadOnlyModelCollection<LineProjection>(_projections);
            _projections.CollectionChanged += this.OnProjectionsChanged;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs whenever the CharacterId property changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<Guid>> CharacterIdChanged;

        /// <summary>
        /// Occurs whenever the ListenerId property changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<Guid>> ListenerIdChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether to add a detonator/blip click over the start of this line.
        /// </summary>
        public bool AddBlip
        {
            get { return _addBlip; }
            set { SetProperty(ref _addBlip, value, "AddBlip"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to always start subtitles before this line, regardless
        /// of the time of the previous subtitle string.
        /// </summary>
        public bool AlwaysSubtitled
        {
            get { return _alwaysSubtitled; }
            set { SetProperty(ref _alwaysSubtitled, value, "AlwaysSubtitled"); }
        }

        /// <summary>
        /// Gets or sets the audibility of this line in a numeric form.
        /// </summary>
        public Guid Audibility
        {
            get
            {
                return _audibility;
            }

            set
            {
                SetProperty(ref _audibility, value, "Audibility");
            }
        }

        /// <summary>
        /// Gets or sets the file name for the audio file that corresponds to this line.
        /// </summary>
        public string AudioFilepath
        {
            get
            {
                // Projection 0 is the main projection and holds the value that is read. The
                // _audioFilepath field is only the copy written by Serialise. Every constructor
                // adds at least one projection, so index 0 exists.
                return _projections[0].AudioFilepath;
            }

            set
            {
                // Both the main projection and the field are written. Serialise reads the field,
                // so updating only the projection would leave the saved value stale.
                _projections[0].AudioFilepath = value;
                _audioFilepath = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the audio, this defines the export destination of
        /// the associated audio file.
        /// </summary>
        public Guid AudioType
        {
            get
            {
                // The value is read from the main projection. The _audioType field is the copy
                // that gets serialised and the fallback used by AddProjection.
                return _projections[0].AudioType;
            }

            set
            {
                _projections[0].AudioType = value;
                _audioType = value;
            }
        }

        /// <summary>
        /// Gets or sets the character id for this line.
        /// </summary>
        public Guid CharacterId
        {
            get
            {
                return _characterId;
            }

            set
            {
                using (new UndoRedoBatch(this.UndoEngine))
                {
                    Guid oldValue = _characterId;
                    // A CharacterId change also reports ManualFilename and Speaker as changed,
                    // since both are derived from it. The outer batch groups the change and any
                    // handler edits into one undo step.
                    if (SetProperty(ref _characterId, value, "CharacterId", "ManualFilename", "Speaker"))
                    {
                        // The event fires only when the value actually changed, after the property
                        // notifications.
                        this.CharacterIdChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldValue, value));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the character name for this line.
        /// </summary>
        public string CharacterName
        {
            get
            {
                return this.Configurations.GetCharacterName(this.CharacterId);
            }
        }

        /// <summary>
        /// Gets the key under which the configuration object for this line
        /// is available from.
        /// </summary>
        public DialogueConfigurations Configurations
        {
            get
            {
                // A line without a conversation gets a fresh, empty configuration each time.
                // Lookups then resolve against defaults, and nothing set on the returned object
                // persists.
                if (this.Conversation == null)
                {
                    return new DialogueConfigurations();
                }

                return this.Conversation.Configurations;
            }
        }

        /// <summary>
        /// Gets the conversation that this line is a part of.
        /// </summary>
        public Conversation Conversation
        {
            get
            {
                return this.Parent as Conversation;
            }
        }

        /// <summary>
        /// Gets the date and time of when this line was first created.
        /// </summary>
        public DateTime CreationTime
        {
            get { return _creationTime; }
        }

        /// <summary>
        /// Gets or sets the value of the dialogue for this line.
        /// </summary>
        public string Dialogue
        {
            get
            {
                return _projections[0].Dialogue;
            }

            set
            {
                // Both are updated. AddProjection seeds new projections from _dialogue, and
                // Serialise writes _dialogue.
                _projections[0].Dialogue = value;
                _dialogue = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line defines a
        /// line that can ducks and can defer a special ability.
        /// </summary>
        public bool DontInterruptForSpecialAbility
        {
            get { return _dontInterruptForSpecialAbility; }
            set { SetProperty(ref _dontInterruptForSpecialAbility, value, "DontInterruptForSpecialAbility"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line causes the dialogue
        /// to duck the radio.
        /// </summary>
        public bool DucksRadio
        {
            get { return _ducksRadio; }
            set { SetProperty(ref _ducksRadio, value, "DucksRadio"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line causes the dialogue
        /// to duck the score.
        /// </summary>
        public bool DucksScore
        {
            get { return _ducksScore; }
            set { SetProperty(ref _ducksScore, value, "DucksScore"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line causes the dialogue
        /// to duck the sfx.
        /// </summary>
        public bool DucksSfx
        {
            get { return _ducksSfx; }
            set { SetProperty(ref _ducksSfx, value, "DucksSfx"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line causes the dialogue
        /// to duck the speech.
        /// </summary>
        public bool DucksSpeech
        {
            get { return _ducksSpeech; }
            set { SetProperty(ref _ducksSpeech, value, "DucksSpeech"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line causes sets the headset
        /// submix preset.
        /// </summary>
        public bool HeadsetSubmix
        {
            get { return _headsetSubmix; }
            set { SetProperty(ref _headsetSubmix, value, "HeadsetSubmix"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line ignores occlusion.
        /// </summary>
        public bool IgnoreOcclusion
        {
            get { return _ignoreOcclusion; }
            set { SetProperty(ref _ignoreOcclusion, value, "IgnoreOcclusion"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line causes causes the script to interrupt
        /// the current line.
        /// </summary>
        public bool Interruptible
        {
            get { return _interruptible; }
            set { SetProperty(ref _interruptible, value, "Interruptible"); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the speaker will be gestured
        /// while they're speaking for this particular line.
        /// </summary>
        public bool IsGestured
        {
            get
            {
                return _isGestured;
            }

            set
            {
                if (SetProperty(ref _isGestured, value, "IsGestured"))
                {
                    // The conversation is told as well, so views that summarise gestures across
                    // lines refresh. This requires Conversation to be set.
                    this.Conversation.NotifyPropertyChanged("IsGestured");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the line is muted during the black screen part of slowmo.
        /// </summary>
        public bool IsMutedDuringBlackScreen
        {
            get { return _isMutedDuringBlackScreen; }
            set { SetProperty(ref _isMutedDuringBlackScreen, value, "IsMutedDuringBlackScreen"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the line is muted during when using slowmotion.
        /// </summary>
        public bool IsMutedDuringSlowMo
        {
            get { return _isMutedDuringSlowMo; }
            set { SetProperty(ref _isMutedDuringSlowMo, value, "IsMutedDuringSlowMo"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the lines pitch is increased when slowmo is used.
        /// </summary>
        public bool IsPitchedDuringSlowMo
        {
            get { return _isPitchedDuringSlowMo; }
            set { SetProperty(ref _isPitchedDuringSlowMo, value, "IsPitchedDuringSlowMo"); }
        }

        /// <summary>
        /// Gets or sets the last time that this line was modified.
        /// </summary>
        public DateTime LastModifiedTime
        {
            get
            {
                return _lastModifiedTime;
            }

            set
            {
                // This goes through the IEnumerable overload. The stamping inside SetProperty
                // therefore reaches the same override when it assigns this property.
                IEnumerable<string> propertyNames = Enumerable.Repeat("LastModifiedTime", 1);
                SetProperty(ref _lastModifiedTime, value, propertyNames);
            }
        }

        /// <summary>
        /// Gets or sets the listener for this line.
        /// </summary>
        public int Listener
        {
            get
            {
                // This assumes the line belongs to a conversation with a dialogue. With no
                // mappings, the same fallback index is returned that the constructors use.
                CharacterMappings mappings = this.Conversation.Dialogue.CharacterMappings;
                if (mappings == null)
                {
                    return 9;
                }

                // check if a special listener (zero, player or any)
                if (LORVIVIO.Text.Model.Dialogue.IsSpecialListenerId(_listenerId))
                {
                    return LORVIVIO.Text.Model.Dialogue.GetSpecialListenerIndex(_listenerId);
                }

                // When the id has no mapping, the stored numeric index is used instead.
                int speaker;
                if (!mappings.TryToGetIndexFromId(_listenerId, out speaker))
                {
                    return _listener;
                }

                return speaker;
            }
        }

        /// <summary>
        /// Gets or sets the listener id for this line.
        /// </summary>
        public Guid ListenerId
        {
            get { return _listenerId; }
            set
            {
                Guid oldValue = _listenerId;
                // Listener is derived from ListenerId, so both are reported as changed.
                if (SetProperty(ref _listenerId, value, "ListenerId", "Listener"))
                {
                    this.ListenerIdChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldValue, value));
                }
            }
        }

        /// <summary>
        /// Gets the voice id from the characters character id.
        /// </summary>
        public Guid ListenerVoiceId
        {
            get
            {
                CharacterMappings mappings = this.Conversation.Dialogue.CharacterMappings;
                if (mappings == null)
                {
                    return Guid.Empty;
                }

                return mappings.GetVoiceIdFromCharacterId(this.ListenerId);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether this line is created from a custom
        /// filename definition.
        /// </summary>
        public bool ManualFilename
        {
            get
            {
                // A character configured for manual filenames forces this to true whatever the
                // stored flag says. The setter only changes the stored flag.
                DialogueCharacter character = this.Configurations.GetCharacter(_characterId);
                if (character != null && character.UsesManualFilenames)
                {
                    return true;
                }

                return _manualFilename;
            }

            set { SetProperty(ref _manualFilename, value, "ManualFilename"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to always pad this line.
        /// (Adds an extra trigger no matter if the speaker has just stopped speaking)
        /// </summary>
        public bool PadSpeaker
        {
            get { return _padSpeaker; }
            set { SetProperty(ref _padSpeaker, value, "PadSpeaker"); }
        }

        /// <summary>
        /// Gets the collection of projections that exist for this line.
        /// </summary>
        public ReadOnlyModelCollection<LineProjection> Projections
        {
            get
            {
                return _readOnlyProjections;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line has been recorded.
        /// </summary>
        public bool Recorded
        {
            get
            {
                // Recorded lives on the main projection. The field mirrors it for serialisation.
                return _projections[0].Recorded;
            }

            set
            {
                _projections[0].Recorded = value;
                _recorded = value;
            }
        }

        /// <summary>
        /// Gets the iLine defined within the conversation that is associated with the <see cref="SegueRestartLine"/> property
        /// </summary>
        public ILine SegueRestartLine
        {
            get
            {
                switch (this.SegueRestartLineMode)
                {
                    case SegueRestartLineMode.Previous:
                        // IndexOf returns -1 for a line not in the collection, which gives -2
                        // here, and the range check returns null.
                        int prevIndex = this.Conversation.Lines.IndexOf(this) - 1;
                        // The first line has no previous line, so the result is null.
                        if (prevIndex < 0 || prevIndex > (this.Conversation.Lines.Count - 1))
                        {
                            return null;
                        }
                        return this.Conversation.Lines[prevIndex];
                    case SegueRestartLineMode.Current:
                        return this;
                    case SegueRestartLineMode.Next:
                        int nextIndex = this.Conversation.Lines.IndexOf(this) + 1;
                        // The last line has no next line, so the result is null. A line not in the
                        // collection gives 0 here and would resolve to the first line.
                        if (nextIndex < 0 || nextIndex > (this.Conversation.Lines.Count - 1))
                        {
                            return null;
                        }
                        return this.Conversation.Lines[nextIndex];
                    case SegueRestartLineMode.None:
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating what mode to use to restart after using the "->" segue flag
        /// </summary>
        public SegueRestartLineMode SegueRestartLineMode
        {
            get { return _segueRestartLineMode; }
            set
            {
                SetProperty(ref _segueRestartLineMode, value, "SegueRestartLineMode");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line has been sent for recording.
        /// </summary>
        public bool SentForRecording
        {
            get
            {
                return _projections[0].SentForRecording;
            }

            set
            {
                // As with Recorded, the main projection holds the value and the field keeps the
                // serialised copy in step.
                _projections[0].SentForRecording = value;
                _sentForRecording = value;
            }
        }

        /// <summary>
        /// Gets the speaker for this line.
        /// </summary>
        public int Speaker
        {
            get
            {
                // Speaker resolves through the mappings first and falls back to the stored index
                // when the character is unmapped.
                CharacterMappings mappings = this.Conversation.Dialogue.CharacterMappings;
                if (mappings == null)
                {
                    return 9;
                }

                int speaker;
                if (!mappings.TryToGetIndexFromId(_characterId, out speaker))
                {
                    return _speaker;
                }

                return speaker;
            }
        }

        /// <summary>
        /// Gets or sets the special id for this line.
        /// </summary>
        public Guid Special
        {
            get
            {
                return _special;
            }

            set
            {
                SetProperty(ref _special, value, "Special");
            }
        }

        /// <summary>
        /// Gets the voice id from the characters character id.
        /// </summary>
        public Guid VoiceId
        {
            get
            {
                CharacterMappings mappings = this.Conversation.Dialogue.CharacterMappings;
                if (mappings == null)
                {
                    return Guid.Empty;
                }

                return mappings.GetVoiceIdFromCharacterId(this.CharacterId);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this line has been cut from the conversation.
        /// </summary>
        public bool Cut
        {
            get
            {
                return _cut;
            }

            set
            {
                if (SetProperty(ref _cut, value, "Cut"))
                {
                    // Changing Cut also notifies the conversation. A cut line is skipped entirely
                    // by Validate.
                    this.Conversation.NotifyPropertyChanged("Cut");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a new projection to this instance.
        /// </summary>
        /// <param name="type">
        /// The type for the new projection.
        /// </param>
        public void AddProjection(Guid type)
        {
            LineProjection projection = new LineProjection(type, this);
            DialogueProjectionType projectionType = this.Configurations.GetProjectionType(type);
            // A projection type with a configured default audio type uses it. Otherwise the new
            // projection inherits the line's audio type.
            if (projectionType != null && projectionType.DefaultAudioType != Guid.Empty)
            {
                projection.AudioType = projectionType.DefaultAudioType;
            }
            else
            {
                projection.AudioType = _audioType;
            }

            // The new projection starts with the line-level dialogue copy and is always exported.
            projection.Dialogue = _dialogue;
            projection.Export = true;
            _projections.Add(projection);
        }

        /// <summary>
        /// Creates a deep clone of this object and returns its result as
        /// an object so that it can be cloned to a new object automatically.
        /// </summary>
        /// <returns>
        /// A deep clone of this object.
        /// </returns>
        public override object DeepClone()
        {
            // The clone stays in this line's conversation. Use the overload to attach it to
            // another one.
            return new Line(this, this.Conversation);
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <param name="conversation">
        /// The parent conversation that the cloned line should be added to.
        /// </param>
        /// <returns>
        /// A new object that is a deep clone of this instance.
        /// </returns>
        public ILine DeepClone(Conversation conversation)
        {
            return new Line(this, conversation);
        }

        /// <summary>
        /// Evaluates the specified boolean term against this line.
        /// </summary>
        /// <param name="booleanTerm">
        /// The boolean term to evaluate.
        /// </param>
        /// <returns>
        /// true if this instance matches the specified boolean term; otherwise, false.
        /// </returns>
        public bool EvaluateTerm(BooleanTerm booleanTerm)
        {
            // Property names match case-insensitively. A name not handled below evaluates to
            // false.
            string propertyName = booleanTerm.ObjectProperty.Property.Name;
            OperatorType op = booleanTerm.Operation;

            if (string.Equals(propertyName, "AddBlip", StringComparison.OrdinalIgnoreCase))
            {
                // The "as" cast yields null when the literal has a different type. How null is
                // handled is up to Evaluate.
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.AddBlip.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "AlwaysSubtitled", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.AlwaysSubtitled.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "Audibility", StringComparison.OrdinalIgnoreCase))
            {
                string audibilityName = this.Configurations.GetAudibilityName(this.Audibility);
                ILiteralValue test = booleanTerm.Literal;
                return audibilityName.Evaluate(test, op);
            }

            if (string.Equals(propertyName, "AudioFilepath", StringComparison.OrdinalIgnoreCase))
            {
                ILiteralValue literal = booleanTerm.Literal;
                // AudioFilepath and NeedsRerecording match if any projection matches, not just the
                // main one.
                return _projections.Any(p => p.AudioFilepath.Evaluate(literal, op));
            }

            if (string.Equals(propertyName, "AudioType", StringComparison.OrdinalIgnoreCase))
            {
                string typeName = this.Configurations.GetAudioTypeName(this.AudioType);
                ILiteralValue test = booleanTerm.Literal;
                return typeName.Evaluate(test, op);
            }

            if (string.Equals(propertyName, "Speaker", StringComparison.OrdinalIgnoreCase))
            {
                string characterName = this.Configurations.GetCharacterName(this.CharacterId);
                ILiteralValue test = booleanTerm.Literal;
                return characterName.Evaluate(test, op);
            }

            if (string.Equals(propertyName, "Dialogue", StringComparison.OrdinalIgnoreCase))
            {
                ILiteralValue test = booleanTerm.Literal;
                return this.Dialogue.Evaluate(test, op);
            }

            if (string.Equals(propertyName, "DontInterruptForSpecialAbility", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.DontInterruptForSpecialAbility.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "CutsceneSubtitle", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.Conversation.CutsceneSubtitles.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "DucksRadio", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.DucksRadio.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "DucksScore", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.DucksScore.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "DucksSfx", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.DucksSfx.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "DucksSpeech", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.DucksSpeech.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "HeadsetSubmix", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.HeadsetSubmix.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "Interruptible", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.Interruptible.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "IsGestured", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsGestured.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "IsMutedDuringBlackScreen", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsMutedDuringBlackScreen.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "IsMutedDuringSlowMo", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsMutedDuringSlowMo.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "IsPitchedDuringSlowMo", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsPitchedDuringSlowMo.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "Listener", StringComparison.OrdinalIgnoreCase))
            {
                string characterName = this.Configurations.GetCharacterName(this.ListenerId);
                ILiteralValue test = booleanTerm.Literal;
                return characterName.Evaluate(test, op);
            }

            if (string.Equals(propertyName, "PadSpeaker", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.PadSpeaker.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "Recorded", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.Recorded.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "SentForRecording", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.SentForRecording.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "NeedsRerecording", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return _projections.Any(p => p.NeedsRerecording.Evaluate(literal, op));
            }

            if (string.Equals(propertyName, "Special", StringComparison.OrdinalIgnoreCase))
            {
                string specialName = this.Configurations.GetSpecialName(this.Special);
                ILiteralValue test = booleanTerm.Literal;
                return specialName.Evaluate(test, op);
            }

            if (string.Equals(propertyName, "Cut", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return this.Cut.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "IsPlaceholder", StringComparison.OrdinalIgnoreCase))
            {
                bool placeholder = this.Conversation.IsPlaceholder;
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return placeholder.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "IsRandom", StringComparison.OrdinalIgnoreCase))
            {
                bool random = this.Conversation.IsRandom;
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return random.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "UnmappedCharacter", StringComparison.OrdinalIgnoreCase))
            {
                // A speaker counts as unmapped when no voice id resolves, including when the
                // dialogue has no mappings.
                bool isUnmapped = this.VoiceId == Guid.Empty;
                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return isUnmapped.Evaluate(testValue, op);
            }

            if (string.Equals(propertyName, "CreatedAfterFinalisation", StringComparison.OrdinalIgnoreCase))
            {
                bool createdAfter = false;
                // When either time is unknown (MinValue), the line counts as not created after
                // finalisation.
                if (this.Conversation.Dialogue.FinalisedTime != DateTime.MinValue && this.CreationTime != DateTime.MinValue)
                {
                    createdAfter = this.CreationTime > this.Conversation.Dialogue.FinalisedTime;
                }

                LiteralValue<bool> testValue = booleanTerm.Literal as LiteralValue<bool>;
                return createdAfter.Evaluate(testValue, op);
            }

            return false;
        }

        /// <summary>
        /// Gets called whenever the mappings for this dialogue gets modified.
        /// </summary>
        public void OnCharacterMapChanged()
        {
            // Only lines without a listener id are resolved. The first mapping whose speaker index
            // equals Listener supplies the id, and later matches are ignored.
            if (_listenerId == Guid.Empty)
            {
                foreach (CharacterMapping mapping in this.Conversation.Dialogue.CharacterMappings.Mappings)
                {
                    if (this.Listener == mapping.SpeakerId)
                    {
                        this.ListenerId = mapping.CharacterId;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a projection from this line.
        /// </summary>
        /// <param name="projection">
        /// The projection to remove.
        /// </param>
        public void RemoveProjection(LineProjection projection)
        {
            int projectionIndex = _projections.IndexOf(projection);
            if (projectionIndex == -1)
            {
                return;
            }

            // The last projection cannot be removed, because the main-projection accessors need
            // index 0. A projection that is not in the collection is ignored before this check.
            if (_projections.Count == 1)
            {
                throw new NotSupportedException("Cannot remove the last projection");
            }

            _projections.RemoveAt(projectionIndex);

            // The audio file of a removed projection is recorded in the dialogue's deleted list.
            // Blank paths are not recorded.
            string filepath = projection.AudioFilepath;
            if (!string.IsNullOrWhiteSpace(filepath))
            {
                this.Conversation.Dialogue.DeletedFilenames.Add(filepath);
            }
        }

        /// <summary>
        /// Removes the projection at the specified index inside this instance.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the projection to remove.
        /// </param>
        public void RemoveProjectionAt(int index)
        {
            // An out-of-range index is ignored silently rather than throwing.
            if (index > _projections.Count - 1 || index < 0)
            {
                return;
            }

            if (_projections.Count == 1)
            {
                throw new NotSupportedException("Cannot remove the last projection");
            }

            // The projection is captured before removal so its file path can still be read
            // afterwards.
            var projection = _projections[index];
            _projections.RemoveAt(index);

            string filepath = projection.AudioFilepath;
            if (!string.IsNullOrWhiteSpace(filepath))
            {
                this.Conversation.Dialogue.DeletedFilenames.Add(filepath);
            }
        }
        
        /// <summary>
        /// Serialises the entire current state of this instance into the specified
        /// xml writer.
        /// </summary>
        /// <param name="writer">
        /// The xml writer instance to use when serialising.
        /// </param>
        public void Serialise(XmlWriter writer)
        {
            writer.WriteStartElement("AddBlip");
            // Booleans are written as "True" or "False". bool.TryParse accepts these
            // case-insensitively.
            writer.WriteAttributeString("value", _addBlip.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("AlwaysSubtitle");
            writer.WriteAttributeString("value", _alwaysSubtitled.ToString());
            writer.WriteEndElement();

            // Guids are written in "D" format to match the TryParseExact calls in Deserialise.
            writer.WriteElementString("Audibility", _audibility.ToString("D"));
            writer.WriteElementString("AudioFilepath", _audioFilepath);
            writer.WriteElementString("AudioType", _audioType.ToString("D"));
            writer.WriteElementString("CharacterId", _characterId.ToString("D"));

            // An unknown creation time is not written, so a reload keeps it unknown rather than
            // turning it into a real date.
            if (_creationTime != DateTime.MinValue)
            {
                // Written with a fixed en-GB culture and read back with the same culture, so the
                // round trip does not depend on the machine's locale. Seconds are the finest unit
                // kept. For example, 14:03:07.900 reloads as 14:03:07.
                string convertedTime = _creationTime.ToString("dd MMMM yyyy HH:mm:ss", CultureInfo.CreateSpecificCulture("en-GB"));
                writer.WriteElementString("CreationTime", convertedTime);
            }

            writer.WriteElementString("Dialogue", _dialogue);

            writer.WriteStartElement("DontInterruptForSpecialAbility");
            writer.WriteAttributeString("value", _dontInterruptForSpecialAbility.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("DucksRadio");
            writer.WriteAttributeString("value", _ducksRadio.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("DucksScore");
            writer.WriteAttributeString("value", _ducksScore.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("DucksSfx");
            writer.WriteAttributeString("value", _ducksSfx.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("DucksSpeech");
            writer.WriteAttributeString("value", _ducksSpeech.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("HeadsetSubmix");
            writer.WriteAttributeString("value", _headsetSubmix.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IgnoreOcclusion");
            writer.WriteAttributeString("value", _ignoreOcclusion.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Interruptible");
            writer.WriteAttributeString("value", _interruptible.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsGestured");
            writer.WriteAttributeString("value", _isGestured.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsMutedDuringBlackScreen");
            writer.WriteAttributeString("value", _isMutedDuringBlackScreen.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsMutedDuringSlowMo");
            writer.WriteAttributeString("value", _isMutedDuringSlowMo.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsPitchedDuringSlowMo");
            writer.WriteAttributeString("value", _isPitchedDuringSlowMo.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("LastModifiedTime");
            // Stored as raw ticks and read back as UTC, so the full precision is kept. For
            // example, 636000000000000000 ticks becomes a UTC DateTime with exactly those ticks.
            writer.WriteAttributeString("value", _lastModifiedTime.Ticks.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Listener");
            writer.WriteAttributeString("value", _listener.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("ListenerId", _listenerId.ToString("D"));
                        
            writer.WriteStartElement("ManualFilename");
            writer.WriteAttributeString("value", _manualFilename.ToString());
            writer.WriteEndElement();
            
            writer.WriteStartElement("PadSpeaker");
            writer.WriteAttributeString("value", _padSpeaker.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Recorded");
            writer.WriteAttributeString("value", _recorded.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("SentForRecording");
            writer.WriteAttributeString("value", _sentForRecording.ToString());
            writer.WriteEndElement();
            
            writer.WriteStartElement("Speaker");
            writer.WriteAttributeString("value", _speaker.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("Special", _special.ToString("D"));

            writer.WriteStartElement("Cut");
            writer.WriteAttributeString("value", _cut.ToString());
            writer.WriteEndElement();

            // Written as the enum member name, which Enum.TryParse reads back.
            writer.WriteElementString("SegueRestartLineMode", _segueRestartLineMode.ToString());

            writer.WriteStartElement("Cut");
            writer.WriteAttributeString("value", _cut.ToString());
            writer.WriteEndElement();

            // Each projection is written in its own Item element, in collection order.
            // DeserialiseProjections reads Item elements in order, so projection 0 stays the main
            // one.
            writer.WriteStartElement("Projections");
            foreach (LineProjection item in _projections)
            {
                writer.WriteStartElement("Item");
                item.Serialise(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates a disposable object that will suspend the marking of the modified
        /// time to reflect change happening inside this instance. This does not stack.
        /// </summary>
        /// <returns>
        /// A disposable object that suspends the modified time updates while it's forpace.
        /// </returns>
        public DisposableObject SuspendModifiedTimeUpdater()
        {
            // Each call adds one to the suspension count. Dispose the returned object, normally in
            // a using block, to restore stamping.
            return new ModifiedTimeSuspender(this);
        }

        /// <summary>
        /// Goes through all of the projections and refreshes the values that exist
        /// at a conversation/line level with those in the main projection.
        /// This is only used to keep the backwards compatibility in sync.
        /// </summary>
        public void SyncProjectionValues()
        {
            // This copies the main projection's values back into the line-level fields so
            // Serialise writes them. It has to run after projections are loaded, otherwise the
            // fields keep whatever the line-level elements said.
            _audioFilepath = this.Projections[0].AudioFilepath;
            // A loaded main projection with no audio type inherits the line-level type. Otherwise
            // the projection's type wins and overwrites the field.
            if (this.Projections[0].AudioType == Guid.Empty)
            {
                this.Projections[0].AudioType = _audioType;
            }
            else
            {
                _audioType = this.Projections[0].AudioType;
            }

            _dialogue = this.Projections[0].Dialogue;
            _recorded = this.Projections[0].Recorded;
            _sentForRecording = this.Projections[0].SentForRecording;
        }

        /// <summary>
        /// Returns a value indicating whether the contents of this object are valid.
        /// </summary>
        /// <param name="recursive">
        /// A value indicating whether the validation should also validate any
        /// descendants of this object.
        /// </param>
        /// <returns>
        /// A value indicating whether the data contained within this instance
        /// is valid.
        /// </returns>
        public override ValidationResult Validate(bool recursive)
        {
            ValidationResult result = new ValidationResult();

            // Cut lines are never validated and always return an empty result.
            if (this.Cut)
            {
                return result;
            }

            this.ValidateCharacterIdPresence(result);
            this.ValidateSpeakerMapping(result);
            this.ValidateListenerIdPresence(result);
            this.ValidateListenerMapping(result);

            return result;
        }

        /// <summary>
        /// A strongly typed version of the SetProperty method to set a value to a field and raise
        /// the property changed event if the value is different from the previous value that the
        /// field stored.
        /// </summary>
        /// <param name="field">
        /// The field to update.
        /// </param>
        /// <param name="value">
        /// The new value that should be stored inside the specified field and fired inside the
        /// raised event.
        /// </param>
        /// <param name="comparer">
        /// The comparer used to determine whether the value has changed.
        /// </param>
        /// <param name="names">
        /// The property names used to raise the PropertyChanged event.
        /// </param>
        /// <returns>
        /// True if the field has been updated; otherwise, false.
        /// </returns>
        protected override bool SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, IEnumerable<string> names)
        {
            UndoEngine engine = this.UndoEngine;
            UndoRedoBatch commandBatcher = null;
            // A batch is opened only when an engine exists and is not replaying an event. A
            // property change and the LastModifiedTime change it triggers are then recorded as one
            // undoable step.
            if (engine != null && !engine.PerformingEvent)
            {
                commandBatcher = new UndoRedoBatch(engine);
            }

            // If the value did not change, the batch is closed without stamping a time. Setting a
            // property to its current value never alters LastModifiedTime.
            if (!base.SetProperty(ref field, value, comparer, names))
            {
                if (commandBatcher != null)
                {
                    commandBatcher.Dispose();
                }

                return false;
            }

            // The modified time is stamped only for edits made directly, not while the undo engine
            // is replaying an undo or redo. Replaying history therefore leaves LastModifiedTime as
            // it was before the replayed change.
            if (engine == null || !engine.PerformingEvent)
            {
                // ModifiedTimeSuspender increments and decrements this counter. Any count above
                // zero blocks stamping, so nested suspenders keep stamping off until the outermost
                // one is disposed.
                if (_suspendModifiedTimeUpdaterCount <= 0)
                {
                    // This assignment goes back through SetProperty. The suspender keeps the
                    // nested call from stamping the time again.
                    using (new ModifiedTimeSuspender(this))
                    {
                        this.LastModifiedTime = DateTime.Now.ToUniversalTime();
                    }
                }
            }

            if (commandBatcher != null)
            {
                commandBatcher.Dispose();
            }

            return true;
        }
        #endregion

        #region Methods
        private void AddDefaultProjection()
        {
            // The initial projection is built from the line-level fields. After deserialisation
            // those hold whatever was read, so older data that stores only line-level values is
            // carried into the projection.
            LineProjection projection = new LineProjection(Configurations.DefaultProjectionType, this)
                {
                    AudioFilepath = _audioFilepath,
                    AudioType = _audioType,
                    Dialogue = _dialogue,
                    Recorded = _recorded,
                    SentForRecording = _sentForRecording
                };

            // Only the first projection added is marked for export. A default projection added
            // after others would keep Export at its default.
            if (_projections.Count == 0)
            {
                projection.Export = true;
            }

            _projections.Add(projection);
        }

        /// <summary>
        /// Deserialises an instance of this class from the specified reader.
        /// </summary>
        /// <param name="reader">
        /// The XML reader to deserialise from.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // An empty element such as <Line/> has no children. It is skipped, every field keeps
            // its constructor default, and the line gets the default projection.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                this.AddDefaultProjection();
                return;
            }

            // The reader is expected to be on the line's start element. After ReadStartElement the
            // loop walks the child elements until the closing tag.
            reader.ReadStartElement();
            bool foundListenerId = false;
            bool foundProjections = false;
            // MoveToContent skips whitespace and comments. The loop ends at the parent's end tag
            // or at the end of input.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (string.Equals("AddBlip", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _addBlip))
                    {
                        _addBlip = false;
                    }
                }
                else if (string.Equals("AlwaysSubtitle", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _alwaysSubtitled))
                    {
                        _alwaysSubtitled = false;
                    }
                }
                else if (string.Equals("Audibility", reader.Name))
                {
                    // Guids are read in the hyphenated "D" format that Serialise writes. Any other
                    // format falls back to the default.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _audibility))
                    {
                        _audibility = Configurations.DefaultAudibilityId;
                    }
                    continue;
                }
                else if (string.Equals("AudioFilepath", reader.Name))
                {
                    _audioFilepath = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("AudioType", reader.Name))
                {
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _audioType))
                    {
                        _audioType = Configurations.DefaultAudioTypeId;
                    }
                    continue;
                }
                else if (string.Equals("CharacterId", reader.Name))
                {
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _characterId))
                    {
                        _characterId = Guid.Empty;
                    }
                    continue;
                }
                else if (string.Equals("CreationTime", reader.Name))
                {
                    // This is parsed with the same en-GB culture that Serialise uses. Failure
                    // leaves the time unknown.
                    if (!DateTime.TryParse(reader.ReadElementContentAsString(), CultureInfo.CreateSpecificCulture("en-GB"), DateTimeStyles.None, out _creationTime))
                    {
                        _creationTime = DateTime.MinValue;
                    }
                    continue;
                }
                else if (string.Equals("Dialogue", reader.Name))
                {
                    _dialogue = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("DontInterruptForSpecialAbility", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _dontInterruptForSpecialAbility))
                    {
                        _dontInterruptForSpecialAbility = false;
                    }
                }
                else if (string.Equals("DucksRadio", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _ducksRadio))
                    {
                        _ducksRadio = true;
                    }
                }
                else if (string.Equals("DucksScore", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _ducksScore))
                    {
                        _ducksScore = false;
                    }
                }
                else if (string.Equals("DucksSfx", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _ducksSfx))
                    {
                        _ducksSfx = true;
                    }
                }
                else if (string.Equals("DucksSpeech", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _ducksSpeech))
                    {
                        _ducksSpeech = true;
                    }
                }
                else if (string.Equals("HeadsetSubmix", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _headsetSubmix))
                    {
                        _headsetSubmix = false;
                    }
                }
                else if (string.Equals("IgnoreOcclusion", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _ignoreOcclusion))
                    {
                        _ignoreOcclusion = true;
                    }
                }
                else if (string.Equals("Interruptible", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _interruptible))
                    {
                        _interruptible = true;
                    }
                }
                else if (string.Equals("IsGestured", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _isGestured))
                    {
                        _isGestured = true;
                    }
                }
                else if (string.Equals("IsMutedDuringBlackScreen", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _isMutedDuringBlackScreen))
                    {
                        _isMutedDuringBlackScreen = true;
                    }
                }
                else if (string.Equals("IsMutedDuringSlowMo", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _isMutedDuringSlowMo))
                    {
                        _isMutedDuringSlowMo = true;
                    }
                }
                else if (string.Equals("IsPitchedDuringSlowMo", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _isPitchedDuringSlowMo))
                    {
                        _isPitchedDuringSlowMo = true;
                    }
                }
                else if (string.Equals("LastModifiedTime", reader.Name))
                {
                    long ticks;
                    if (long.TryParse(reader.GetAttribute("value"), out ticks))
                    {
                        // Ticks are taken as UTC because LastModifiedTime is always assigned in
                        // universal time.
                        _lastModifiedTime = new DateTime(ticks, DateTimeKind.Utc);
                    }
                    else
                    {
                        _lastModifiedTime = DateTime.Now.ToUniversalTime();
                    }
                }
                else if (string.Equals("Listener", reader.Name))
                {
                    // A listener index that fails to parse falls back to the same value the
                    // constructors use for the speaker index.
                    if (!int.TryParse(reader.GetAttribute("value"), out _listener))
                    {
                        _listener = 9;
                    }
                }
                else if (string.Equals("ListenerId", reader.Name))
                {
                    foundListenerId = true;
                    // The presence of the element is flagged even when its value fails to parse,
                    // so the index-to-id conversion after the loop is skipped.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _listenerId))
                    {
                        _listenerId = LORVIVIO.Text.Model.Dialogue.GetDefaultListenerId();
                    }
                    continue;
                }
                else if (string.Equals("ManualFilename", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _manualFilename))
                    {
                        _manualFilename = false;
                    }
                }
                else if (string.Equals("PadSpeaker", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _padSpeaker))
                    {
                        _padSpeaker = false;
                    }
                }
                else if (string.Equals("Recorded", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _recorded))
                    {
                        _recorded = false;
                    }
                }
                else if (string.Equals("SentForRecording", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _sentForRecording))
                    {
                        _sentForRecording = false;
                    }
                }
                else if (string.Equals("Speaker", reader.Name))
                {
                    if (!int.TryParse(reader.GetAttribute("value"), out _speaker))
                    {
                        _speaker = 9;
                    }
                }
                else if (string.Equals("Special", reader.Name))
                {
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out _special))
                    {
                        _special = Configurations.DefaultSpecialId;
                    }
                    continue;
                }
                else if (string.Equals("Cut", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out _cut))
                    {
                        _cut = false;
                    }
                }
                else if (string.Equals("SegueRestartLineMode", reader.Name))
                {
                    // A missing or unrecognised mode falls back to Current, the constructor
                    // default.
                    if (!Enum.TryParse<SegueRestartLineMode>(reader.ReadElementContentAsString(),out _segueRestartLineMode))
                    {
                        _segueRestartLineMode = SegueRestartLineMode.Current;
                    }
                    continue;
                }
                else if (string.Equals("Projections", reader.Name))
                {
                    foundProjections = true;
                    this.DeserialiseProjections(reader);
                    // An empty Projections element still leaves the line with one projection. The
                    // main-projection accessors index [0] and would fail on an empty collection.
                    if (_projections.Count == 0)
                    {
                        this.AddDefaultProjection();
                    }
                    else if (_projections.All(p => !p.Export))
                    {
                        _projections[0].Export = true;
                    }
                    continue;
                }

                // Skip passes the elements still under the reader: attribute-only and unknown ones.
                // Handlers that consumed their element with ReadElementContentAsString or
                // DeserialiseProjections continue the loop instead.
                reader.Skip();
            }

            // The end tag is consumed only if the reader is actually on it. This leaves the reader
            // after this line for the caller.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }

            // Map/convert the old speaker/listener indices into their counter
            // part guid values
            if (!foundListenerId)
            {
                if (_listener == LORVIVIO.Text.Model.Dialogue.GetDefaultListenerIndex())
                {
                    _listenerId = LORVIVIO.Text.Model.Dialogue.GetDefaultListenerId();
                }
                else if (this._listenerId == LORVIVIO.Text.Model.Dialogue.GetDefaultListenerId())
                {
                    _listenerId = Guid.Empty;
                }
            }

            if (!foundProjections)
            {
                // Data without a Projections element gets a default projection built from the
                // line-level fields that were just read. That is why this call must come after the
                // read loop.
                this.AddDefaultProjection();
            }
            else
            {
                // When projections were loaded, they are the source of truth, so the line-level
                // fields are refreshed from projection 0.
                this.SyncProjectionValues();
            }
        }

        /// <summary>
        /// Deserialises all of the projections for this line from the specified reader.
        /// </summary>
        /// <param name="reader">
        /// The instance of the XML reader that is contains the projections information.
        /// </param>
        private void DeserialiseProjections(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // Only Item children become projections. Any other child element is skipped.
                if (string.Equals("Item", reader.Name))
                {
                    // The LineProjection constructor consumes the Item element, so the loop moves
                    // on without calling Skip.
                    _projections.Add(new LineProjection(reader, this));
                }
                else
                {
                    reader.Skip();
                }
            }

            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Handles the projections collection changing.
        /// </summary>
        /// <param name="sender">
        /// The sender that triggered this event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnProjectionsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Several line properties read projection 0. Any add, remove or reorder of projections
            // may change what they return, so all of them are reported as changed.
            this.NotifyPropertyChanged("AudioFilepath");
            this.NotifyPropertyChanged("AudioType");
            this.NotifyPropertyChanged("Dialogue");
            this.NotifyPropertyChanged("Recorded");
            this.NotifyPropertyChanged("SentForRecording");
        }

        /// <summary>
        /// Checks to make sure the character id has been set.
        /// </summary>
        /// <param name="result">
        /// The result instance where errors and warnings should be recorded with.
        /// </param>
        private void ValidateCharacterIdPresence(ValidationResult result)
        {
            if (this.CharacterId == Guid.Empty)
            {
                result.AddError("CharacterId", StringTable.MissingCharacter);
            }
        }

        /// <summary>
        /// Checks to make sure the listener id has been set.
        /// </summary>
        /// <param name="result">
        /// The result instance where errors and warnings should be recorded with.
        /// </param>
        private void ValidateListenerIdPresence(ValidationResult result)
        {
            if (this.ListenerId == Guid.Empty)
            {
                result.AddError("ListenerId", StringTable.MissingListenerCharacter);
            }
        }

        /// <summary>
        /// Checks to make sure the listener id has been successfully mapped.
        /// </summary>
        /// <param name="result">
        /// The result instance where errors and warnings should be recorded with.
        /// </param>
        private void ValidateListenerMapping(ValidationResult result)
        {
            // Empty ids are reported by the presence check, and special listener ids need no
            // mapping, so both are excluded here.
            if (this.ListenerId != Guid.Empty && !LORVIVIO.Text.Model.Dialogue.IsSpecialListenerId(_listenerId) && !this.Conversation.Dialogue.CharacterMappings.IsCharacterMapped(this.ListenerId))
            {
                result.AddError("ListenerId", StringTable.ListenerNotMapped);
            }
        }

        /// <summary>
        /// Checks to make sure the speaker has been successfully mapped.
        /// </summary>
        /// <param name="result">
        /// The result instance where errors and warnings should be recorded with.
        /// </param>
        private void ValidateSpeakerMapping(ValidationResult result)
        {
            // Speaker mapping is checked only when a character is set and the stored speaker index
            // differs from the fallback value.
            if (this.CharacterId != Guid.Empty && _speaker != 9)
            {
                if (!this.Conversation.Dialogue.CharacterMappings.IsCharacterMapped(this.CharacterId))
                {
                    result.AddError("CharacterId", StringTable.SpeakerNotMapped);
                }
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// Represents the object that gets returned from the SuspendModifiedTimeUpdater
        /// used to handle the increment and decrement of the counter used.
        /// </summary>
        private class ModifiedTimeSuspender : DisposableObject
        {
            #region Fields
            private readonly Line _line;
            #endregion

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <seealso cref="ModifiedTimeSuspender"/> class.
            /// </summary>
            /// <param name="line">
            /// The instance that has been suspended.
            /// </param>
            public ModifiedTimeSuspender(Line line)
            {
                _line = line;
                // The count goes up on construction and down on disposal. A suspender that is
                // never disposed leaves time stamping off for the rest of this line's life.
                _line._suspendModifiedTimeUpdaterCount++;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Handles the release of managed resources which are derived from this instance
            /// of the Disposable class.
            /// </summary>
            protected override void DisposeManagedResources()
            {
                _line._suspendModifiedTimeUpdaterCount--;
            }
            #endregion
        } // LORVIVIO.Text.Model.Line.ModifiedTimeSuspender {Class}
        #endregion
    } // LORVIVIO.Text.Model.Line {Class}
} // LORVIVIO.Text.Model {Namespace}
