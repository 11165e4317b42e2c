namespace LORVIVIO.Text.Model
{
    using System;
    using System.ComponentModel;
    using LORVIVIO.Editor;
    using LORVIVIO.Editor.Model;
    using LORVIVIO.SearchLanguage.Model;

    /// <summary>
    /// Defines the special flags.
    /// </summary>
    [Flags]
    public enum DialogueSpecialFlags
    {
        /// <summary>
        /// These values are bit flags and can be combined.
        /// </summary>
        None = 0,

        /// <summary>
        /// Headset and PadSpeaker have separate bits, so both can be set at once.
        /// </summary>
        Headset = 1,

        /// <summary>
        /// The next flag added should use 4, the next free bit.
        /// </summary>
        PadSpeaker = 2,
    }

    /// <summary>
    /// Defines the different restart line modes.
    /// </summary>
    public enum SegueRestartLineMode
    {
        /// <summary>
        /// Jump to the previous line.
        /// </summary>
        Previous,

        /// <summary>
        /// Jump to the current line.
        /// </summary>
        Current,

        /// <summary>
        /// Jump to the next line.
        /// </summary>
        Next,

        /// <summary>
        /// No restart line.
        /// </summary>
        None
    }

    /// <summary>
    /// Represents a single line of dialogue within a conversation.
    /// </summary>
    public interface ILine : IModel, INotifyPropertyChanged, ICloneable, IEquatable<IModel>, IUndoEngineProvider, IBooleanTermEvaluator
    {
        /// <summary>
        /// Occurs when the value of the <see cref="ILine.CharacterId"/> property has
        /// changed.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<Guid>> CharacterIdChanged;

        /// <summary>
        /// Occurs when the value of the <see cref="ILine.ListenerId"/> property has
        /// changed.
        /// </summary>
        event EventHandler<ValueChangedEventArgs<Guid>> ListenerIdChanged;

        /// <summary>
        /// Gets or sets a value indicating whether to play a beep or blip.
        /// </summary>
        bool AddBlip { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line is supposed always to be
        /// subtitled.
        /// </summary>
        bool AlwaysSubtitled { get; set; }

        /// <summary>
        /// Gets or sets the voice and effects to use when playing out the line.
        /// </summary>
        Guid Audibility { get; set; }

        /// <summary>
        /// The Filename of the audio clip that has been or should be exported.
        /// </summary>
        String AudioFilepath { get; set; }

        /// <summary>
        /// The way the audio type has been determined
        /// </summary>
        Guid AudioType { get; set; }

        /// <summary>
        /// The line sid value.
        /// </summary>
        Guid CharacterId { get; set; }

        /// <summary>
        /// Gets the instance that this line belongs to.
        /// </summary>
        DialogueConfigurations Configurations { get; }

        /// <summary>
        /// Gets the conversation that this line belongs to..
        /// </summary>
        Conversation Conversation { get; }

        /// <summary>
        /// Gets the time at which this line was created.
        /// </summary>
        DateTime CreationTime { get; }

        /// <summary>
        /// Gets or sets the text or sentence that is comprised of the dialogue.
        /// </summary>
        String Dialogue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line is supposed to be ignored for the
        /// dialogue interruption stuff.
        /// </summary>
        bool DontInterruptForSpecialAbility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line causes the radio to be ducked.
        /// </summary>
        bool DucksRadio { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line causes the music/score to be
        /// ducked.
        /// </summary>
        bool DucksScore { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line causes the sound-effects to be
        /// ducked.
        /// </summary>
        bool DucksSfx { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line causes the other speech to be
        /// ducked.
        /// </summary>
        bool DucksSpeech { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the headset mix is supposed to be used
        /// for this line.
        /// </summary>
        bool HeadsetSubmix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line should always be played fully
        /// 3D.
        /// </summary>
        bool IgnoreOcclusion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this line is interruptible.
        /// </summary>
        bool Interruptible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line has gesturing with it.
        /// </summary>
        bool IsGestured { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line is supposed to be muted during
        /// the black screen audio effect.
        /// </summary>
        bool IsMutedDuringBlackScreen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line is supposed to be muted during
        /// slow-mo.
        /// </summary>
        bool IsMutedDuringSlowMo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the line is supposed to be pitched
        /// during slow-mo.
        /// </summary>
        bool IsPitchedDuringSlowMo { get; set; }

        /// <summary>
        /// Gets or sets the time at which this line was last modified.
        /// </summary>
        DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// The ordered number of the listener within the conversation. This doubles as an
        /// enumeration.
        /// </summary>
        int Listener { get; }

        /// <summary>
        /// The listener id that represents the character saying this line.
        /// </summary>
        Guid ListenerId { get; set; }

        /// <summary>
        /// Gets the voice ID that belongs to the listener of this line if one is set.
        /// </summary>
        Guid ListenerVoiceId { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the filename is being entered manually or
        /// automatically generated by the tool.
        /// </summary>
        bool ManualFilename { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this line is supposed to be said from
        /// the mouth of the character supposed to play it or if it's supposed to be played
        /// out of the painted area on their pad.
        /// </summary>
        bool PadSpeaker { get; set; }

        /// <summary>
        /// Gets the collection of line projections for this line.
        /// </summary>
        ReadOnlyModelCollection<LineProjection> Projections { get; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this line is recorded.
        /// </summary>
        bool Recorded { get; set; }

        /// <summary>
        /// The line to restart from on a segue failure.
        /// </summary>
        ILine SegueRestartLine { get; }

        /// <summary>
        /// The mode to use when selecting the restart line.
        /// </summary>
        SegueRestartLineMode SegueRestartLineMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this line has been sent for
        /// recording.
        /// </summary>
        bool SentForRecording { get; set; }

        /// <summary>
        /// The ordered number of the speaker within the conversation. This doubles as an
        /// enumeration.
        /// </summary>
        int Speaker { get; }

        /// <summary>
        /// The line special value.
        /// </summary>
        Guid Special { get; set; }

        /// <summary>
        /// Gets the voice ID that belongs to the speaker of this line if one is set.
        /// </summary>
        Guid VoiceId { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this line is cut.
        /// </summary>
        bool Cut { get; set; }

        /// <summary>
        /// Method to add a new projection for the given type.
        /// </summary>
        /// <param name="type">The type to add the projection for.</param>
        void AddProjection(Guid type);

        /// <summary>
        /// Method to clone the line and also all it's children.
        /// </summary>
        /// <param name="conversation">The new parent.</param>
        /// <returns>A deep clone of this line model.</returns>
        ILine DeepClone(Conversation conversation);

        /// <summary>
        /// Method called when the character map that this model is bound to has been
        /// changed.
        /// </summary>
        void OnCharacterMapChanged();

        /// <summary>
        /// Method to remove the given projection at a specific position.
        /// </summary>
        /// <param name="projection">The projection to remove.</param>
        void RemoveProjection(LineProjection projection);

        /// <summary>
        /// Method to remove a projection at a specific index.
        /// </summary>
        /// <param name="index">The index used to remove the specific line.</param>
        void RemoveProjectionAt(int index);

        /// <summary>
        /// Serialises the data for this line into the given writer.
        /// </summary>
        /// <param name="writer">The writer the data is serialised into.</param>
        void Serialise(System.Xml.XmlWriter writer);

        /// <summary>
        /// Method to suspend the last modified time next time it's changed
        /// </summary>
        /// <returns>The disposable object to restore the suspension state.</returns>
        DisposableObject SuspendModifiedTimeUpdater();

        /// <summary>
        /// Method called by the project values to syncrhonize the values between
        /// projections.
        /// </summary>
        void SyncProjectionValues();
    } // LORVIVIO.Text.Model.ILine {Interface}
} // LORVIVIO.Text.Model {Namespace}
