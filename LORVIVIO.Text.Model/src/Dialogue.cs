using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Xml;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using LORVIVIO.SearchLanguage.AST;
using LORVIVIO.SearchLanguage.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The main model object for the dialogue editor tools.
    /// </summary>
    public class Dialogue : ModelBase, ISearchable, IBooleanTermEvaluator
    {
        #region Static Variables

        /// <summary>
        /// A static guid that is used to represent the non-specified listener.
        /// </summary>
        public static Guid NonSpecifiedListener = Guid.Parse("FF20AEBF-224D-43DC-A6F5-5FFAFB908313");

        /// <summary>
        /// A static guid that is used to represent the player listener.
        /// </summary>
        public static Guid PlayerListener = Guid.Parse("A9150118-6A86-429F-8E60-137F5E435300");

        #endregion Static Variables
        #region Member Data

        /// <summary>
        /// The private field used for the <see cref="AmbientFile"/> property.
        /// </summary>
        private bool _ambientFile;

        /// <summary>
        /// The private field used to store the base uri the dialogue was loaded from.
        /// </summary>
        private readonly string _baseUri;

        /// <summary>
        /// The private field used for the <see cref="CharacterMappings"/> property.
        /// </summary>
        private CharacterMappings _characterMappings;

        /// <summary>
        /// The private field used for the <see cref="Conversations"/> property.
        /// </summary>
        private readonly ModelCollection<Conversation> _conversations;

        /// <summary>
        /// The private field used to store the Dialogue configurations.
        /// </summary>
        private readonly DialogueConfigurations _configurations;

        /// <summary>
        /// The private field used for the <see cref="DeletedFilenames"/> property.
        /// </summary>
        private readonly ModelCollection<string> _deletedFilenames;

        /// <summary>
        /// The private field used for the <see cref="Id"/> property.
        /// </summary>
        private string _id;

        /// <summary>
        /// The private field used for the <see cref="Multiplayer"/> property.
        /// </summary>
        private bool _multiplayer;

        /// <summary>
        /// The private field used for the <see cref="Name"/> property.
        /// </summary>
        private string _name;

        /// <summary>
        /// The private field used for the <see cref="Conversations"/> property.
        /// </summary>
        private readonly ReadOnlyModelCollection<Conversation> _readOnlyConversations;

        /// <summary>
        /// The private field used for the <see cref="SubtitleId"/> property.
        /// </summary>
        private string _subtitleId;

        /// <summary>
        /// The private field used for the <see cref="Type"/> property.
        /// </summary>
        private string _type;

        /// <summary>
        /// The private field used to store the undo engine that is used when a change to anything in the
        /// dialogue sub-tree is made.
        /// </summary>
        private readonly UndoEngine _undoEngine;

        /// <summary>
        /// Field storing the finalised time for this dialogue.
        /// </summary>
        private DateTime _finalisedTime;

        #endregion Member Data
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="Dialogue"/> class.
        /// </summary>
        /// <param name="engine">
        /// The undo engine that is to be used when a change to anything in this objects sub-tree is made.
        /// </param>
        public Dialogue(UndoEngine engine, DialogueConfigurations configurations)
        {
            // A dialogue built this way has no base uri and an empty character map.
            this._characterMappings = new CharacterMappings(this);
            this._ambientFile = false;
            this._id = System.String.Empty;
            this._multiplayer = false;
            this._name = System.String.Empty;
            this._subtitleId = System.String.Empty;
            this._type = System.String.Empty;
            this._finalisedTime = DateTime.MinValue;
            this._undoEngine = engine;
            this._configurations = configurations;
            this._conversations = new ModelCollection<Conversation>(this);
            this._deletedFilenames = new ModelCollection<string>(this);
            this._readOnlyConversations = new ReadOnlyModelCollection<Conversation>(this._conversations);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Dialogue"/> class as a deep clone of the
        /// given instance.
        /// </summary>
        /// <param name="other">
        /// The instance to create a copy of.
        /// </param>
        public Dialogue(Dialogue other)
        {
            if (other == null)
            {
                throw new SmartArgumentNullException(() => other);
            }

            // The finalised time is not copied, so the clone starts as not finalised.
            this._finalisedTime = DateTime.MinValue;
            // Character mappings start empty and are not copied from the source dialogue.
            this._characterMappings = new CharacterMappings(this);
            this._ambientFile = other._ambientFile;
            this._id = other._id;
            this._multiplayer = other._multiplayer;
            this._name = other._name;
            this._subtitleId = other._subtitleId;
            this._type = other._type;
            // Configurations and the undo engine are shared with the source, not copied, so edits
            // to the clone are recorded in the same undo history.
            this._configurations = other._configurations;
            this._undoEngine = other._undoEngine;

            List<Conversation> conversations = new List<Conversation>();
            foreach (Conversation conversation in other.Conversations)
            {
                // Each conversation is deep cloned, so edits to the clone never reach the source's
                // conversations.
                conversations.Add(conversation.DeepClone(this));
            }

            this._conversations = new ModelCollection<Conversation>(this, conversations);
            this._readOnlyConversations = new ReadOnlyModelCollection<Conversation>(this._conversations);
            this._deletedFilenames = new ModelCollection<string>();
            foreach (string deletedFile in other._deletedFilenames)
            {
                this._deletedFilenames.Add(deletedFile.Clone() as string);
            }

            // Attached after the loop, so the copied names go in before this dialogue becomes the
            // collection's undo provider.
            this._deletedFilenames.SetUndoEngineProvider(this);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Dialogue"/> class from the
        /// specified xml reader.
        /// </summary>
        /// <param name="reader">
        /// The xml reader object to be used when deserialising this element.
        /// </param>
        public Dialogue(XmlReader reader, DialogueConfigurations configurations)
        {
            this._finalisedTime = DateTime.MinValue;
            // Kept as the dialogue's source location; the Filename search term matches against it.
            this._baseUri = reader.BaseURI;
            this._ambientFile = false;
            this._id = System.String.Empty;
            this._multiplayer = false;
            this._name = System.String.Empty;
            this._subtitleId = System.String.Empty;
            this._type = System.String.Empty;
            this._configurations = configurations;
            this._deletedFilenames = new ModelCollection<string>();
            this._conversations = new ModelCollection<Conversation>();
            this._readOnlyConversations = new ReadOnlyModelCollection<Conversation>(this._conversations);
            // Deserialise reads the enclosing element itself, so the reader must be positioned on,
            // or just before, the dialogue's own element.
            this.Deserialise(reader);
            this._conversations.SetUndoEngineProvider(this);
            this._deletedFilenames.SetUndoEngineProvider(this);
            if (this._characterMappings == null)
            {
                this.CreateCharacterMappings();
            }

            this.ReevaluateListenerValues();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Dialogue"/> class from the
        /// specified xml reader.
        /// </summary>
        /// <param name="reader">
        /// The xml reader object to be used when deserialising this element.
        /// </param>
        /// <param name="engine">
        /// The undo engine that is to be used when a change to anything in this objects sub-tree is made.
        /// </param>
        public Dialogue(XmlReader reader, UndoEngine engine, DialogueConfigurations configurations)
        {
            this._finalisedTime = DateTime.MinValue;
            this._baseUri = reader.BaseURI;
            this._ambientFile = false;
            this._id = System.String.Empty;
            this._multiplayer = false;
            this._name = System.String.Empty;
            this._subtitleId = System.String.Empty;
            this._type = System.String.Empty;
            this._undoEngine = engine;
            this._configurations = configurations;
            this._deletedFilenames = new ModelCollection<string>();
            this._conversations = new ModelCollection<Conversation>();
            this._readOnlyConversations = new ReadOnlyModelCollection<Conversation>(this._conversations);

            // Loading is not recorded as undoable steps, so the first undo after opening cannot
            // unpick the file contents.
            using (new SuspendUndoEngine(engine, SuspendUndoEngineMode.Undo | SuspendUndoEngineMode.Redo))
            {
                this.Deserialise(reader);
            }

            // The undo provider is attached only after loading, so the deserialised items are
            // added before this dialogue provides their undo engine.
            this._conversations.SetUndoEngineProvider(this);
            this._deletedFilenames.SetUndoEngineProvider(this);
            // Mappings must exist before listener ids are resolved, because the resolution below
            // looks listener indices up in them.
            if (this._characterMappings == null)
            {
                this.CreateCharacterMappings();
            }

            this.ReevaluateListenerValues();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets a hashset of filepaths for the lines associated with this dialogue.
        /// </summary>
        public HashSet<string> AllAudioFilepaths
        {
            get
            {
                // A new set is built on every read, so changes to it do not affect the dialogue.
                // Paths compare case-sensitively, so names that differ only in case count
                // separately.
                HashSet<string> filepaths = new HashSet<string>();
                foreach (Conversation conv in this._conversations)
                {
                    foreach (ILine line in conv.Lines)
                    {
                        foreach (LineProjection projection in line.Projections)
                        {
                            // Null or blank projection paths are not filtered here, unlike in the
                            // removal methods.
                            filepaths.Add(projection.AudioFilepath);
                        }
                    }
                }

                // Deleted files are included, so the set covers the audio of removed lines as well
                // as current ones.
                foreach (string filepath in this._deletedFilenames)
                {
                    filepaths.Add(filepath);
                }

                return filepaths;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this dialogue is the ambient dialogue file.
        /// </summary>
        public bool AmbientFile
        {
            get
            {
                return this._ambientFile;
            }

            set
            {
                this.SetProperty(ref this._ambientFile, value, "AmbientFile");
            }
        }

        /// <summary>
        /// Gets the base uri the dialogue was loaded from.
        /// </summary>
        public string BaseURI
        {
            get
            {
                return this._baseUri;
            }
        }

        /// <summary>
        /// Gets the object that maps unique character ids to numeric speaker ids.
        /// </summary>
        public CharacterMappings CharacterMappings
        {
            get
            {
                return this._characterMappings;
            }
        }

        /// <summary>
        /// Gets the configuration data that is attached to this configuration file.
        /// </summary>
        ///
        /// Allow the get accessor to return a null configuration file so that we can
        /// build the data model without any external files present.
        public DialogueConfigurations Configurations
        {
            // When no configurations were given, each access returns a different new instance, so
            // settings changed on it are not kept.
            get { return this._configurations ?? new DialogueConfigurations(); }
        }

        /// <summary>
        /// Gets the collection of conversation instances that belong to this dialogue
        /// instance.
        /// </summary>
        public ReadOnlyModelCollection<Conversation> Conversations
        {
            get
            {
                return this._readOnlyConversations;
            }
        }

        /// <summary>
        /// Gets the collection of audio filenames that have been deleted from this dialogue
        /// instance.
        /// </summary>
        public ModelCollection<string> DeletedFilenames
        {
            get
            {
                return this._deletedFilenames;
            }
        }

        /// <summary>
        /// Gets or sets the finalised time of this dialogue instance.
        /// </summary>
        public DateTime FinalisedTime
        {
            get
            {
                return this._finalisedTime;
            }

            set
            {
                this.SetProperty(ref this._finalisedTime, value, "FinalisedTime");
            }
        }

        /// <summary>
        /// Gets or sets the mission id that this dialogue instance is for.
        /// </summary>
        public string Id
        {
            get
            {
                return this._id;
            }

            set
            {
                this.SetProperty(ref this._id, value, "Id");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this mission is a multi-player mission.
        /// </summary>
        public bool Multiplayer
        {
            get
            {
                return this._multiplayer;
            }

            set
            {
                this.SetProperty(ref this._multiplayer, value, "Multiplayer");
            }
        }

        /// <summary>
        /// Gets or sets the name of the mission this dialogue instance is for.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this.SetProperty(ref this._name, value, "Name");
            }
        }

        /// <summary>
        /// Gets or sets the subtitle id used by the dialogue for subtitle groups within
        /// the mission this dialogue instance is for.
        /// </summary>
        public string SubtitleId
        {
            get
            {
                return this._subtitleId;
            }

            set
            {
                this.SetProperty(ref this._subtitleId, value, "SubtitleId");
            }
        }

        /// <summary>
        /// Gets or sets the type of this dialogue.
        /// </summary>
        public string Type
        {
            get
            {
                return this._type;
            }

            set
            {
                this.SetProperty(ref this._type, value, "Type");
            }
        }

        /// <summary>
        /// Gets the instance of the undo engine that this model uses to perform undo/redo operations.
        /// </summary>
        public override UndoEngine UndoEngine
        {
            get
            {
                return this._undoEngine;
            }
        }

        #endregion Properties

        #region Methods

        #region Listener Methods

        /// <summary>
        /// Determines whether the specified id is a special listener.
        /// </summary>
        /// <param name="id">
        /// The id that needs to be checked.
        /// </param>
        /// <returns>
        /// True if the specified id is a special listener or false otherwise.
        /// </returns>
        public static bool IsSpecialListenerId(Guid id)
        {
            return id == Dialogue.NonSpecifiedListener || id == Dialogue.PlayerListener;
        }

        /// <summary>
        /// Determines whether the specified index is a special listener.
        /// </summary>
        /// <param name="index">
        /// The index that needs to be checked.
        /// </param>
        /// <returns>
        /// True if the specified index is a special listener or false otherwise.
        /// </returns>
        public static bool IsSpecialListenerIndex(int index)
        {
            if (index == GetSpecialListenerIndex(Dialogue.NonSpecifiedListener))
            {
                return true;
            }

            if (index == GetSpecialListenerIndex(Dialogue.PlayerListener))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the default listener id for this dialogue.
        /// </summary>
        /// <returns>
        /// The default listener id.
        /// </returns>
        public static Guid GetDefaultListenerId()
        {
            return Dialogue.NonSpecifiedListener;
        }

        /// <summary>
        /// Gets the default listener index for this dialogue.
        /// </summary>
        /// <returns>
        /// The default listener index.
        /// </returns>
        public static int GetDefaultListenerIndex()
        {
            return GetSpecialListenerIndex(Dialogue.NonSpecifiedListener);
        }

        /// <summary>
        /// Gets the character a specialised listener based on the specified guid.
        /// </summary>
        /// <param name="id">
        /// The id to find the specialised character for.
        /// </param>
        /// <returns>
        /// A listener character or null if no match could be found.
        /// </returns>
        public static DialogueCharacter GetSpecialListenerCharacter(Guid id)
        {
            if (id == Dialogue.PlayerListener)
            {
                // Only the player has a character; the non-specified listener gives null.
                return new DialogueCharacter(id, "Player");
            }

            return null;
        }

        /// <summary>
        /// Gets the voice a specialised listener based on the specified guid.
        /// </summary>
        /// <param name="id">
        /// The id to find the specialised voice for.
        /// </param>
        /// <returns>
        /// A listener voice or null if no match could be found.
        /// </returns>
        public static DialogueVoice GetSpecialListenerVoice(Guid id)
        {
            // Need to construct an actual voice here for the player id so a new guid has
            // to be generated.
            if (id == Dialogue.PlayerListener)
            {
                // Each call returns a voice with a different id, so the ids of two results always
                // differ.
                return new DialogueVoice(Guid.NewGuid(), "Player");
            }

            return null;
        }

        /// <summary>
        /// Gets the specialised listener name for the specified listener id.
        /// </summary>
        /// <param name="id">
        /// The listener id.
        /// </param>
        /// <returns>
        /// The name of the specialised listener if it exists; otherwise, empty string.
        /// </returns>
        public static string GetSpecialListenerName(Guid id)
        {
            if (Object.Equals(id, Dialogue.NonSpecifiedListener))
            {
                return "Non-specific Listener";
            }

            if (Object.Equals(id, Dialogue.PlayerListener))
            {
                return "Player Listener";
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets a array containing the listener ids for all of the dialogues special listeners.
        /// </summary>
        /// <returns>
        /// An array containing all of the dialogues special listeners.
        /// </returns>
        public static Guid[] GetSpecialListenerIds()
        {
            return new Guid[] { Dialogue.NonSpecifiedListener, Dialogue.PlayerListener };
        }

        /// <summary>
        /// Gets the special listener id for the specified index.
        /// </summary>
        /// <param name="id">
        /// The ordinal id to find the index for.
        /// </param>
        /// <returns>
        /// The index for the id.
        /// </returns>
        public static int GetSpecialListenerIndex(Guid id)
        {
            if (Object.Equals(id, Dialogue.NonSpecifiedListener))
            {
                // These fixed numbers are the listener indices for the two special listeners, and
                // any other guid gives -1. IsSpecialListenerIndex, GetSpecialListenerId and
                // listener resolution on load all depend on them.
                return 9;
            }

            if (Object.Equals(id, Dialogue.PlayerListener))
            {
                return 100;
            }

            return -1;
        }

        /// <summary>
        /// Gets the special listener ordinal id for the specified listener index.
        /// </summary>
        /// <param name="index">
        /// The index to find the ordinal id for.
        /// </param>
        /// <returns>
        /// The id for the index.
        /// </returns>
        public static Guid GetSpecialListenerId(int index)
        {
            if (Object.Equals(GetSpecialListenerIndex(Dialogue.NonSpecifiedListener), index))
            {
                return Dialogue.NonSpecifiedListener;
            }

            if (Object.Equals(GetSpecialListenerIndex(Dialogue.PlayerListener), index))
            {
                return Dialogue.PlayerListener;
            }

            // Any index that is not special gives Guid.Empty.
            return Guid.Empty;
        }
        #endregion

        /// <summary>
        /// Adds a conversation to this dialogue that has been deserialised.
        /// </summary>
        /// <param name="reader">
        /// The XmlReader containing the conversation element to deserialise.
        /// </param>
        /// <returns>
        /// The instance of the conversation object that was deserialised.
        /// </returns>
        public Conversation AddDeserialisedConversation(XmlReader reader)
        {
            // Built with this dialogue's undo engine and appended at the end.
            Conversation conversation = new Conversation(reader, this, this.UndoEngine);
            this._conversations.Add(conversation);
            return conversation;
        }

        /// <summary>
        /// Adds a conversation to this dialogue that has been deserialised at the specified index.
        /// </summary>
        /// <param name="reader">
        /// The XmlReader containing the conversation element to deserialise.
        /// </param>
        /// <param name="index">
        /// The index where the new conversation should be inserted into the dialogue.
        /// </param>
        /// <returns>
        /// The instance of the conversation object that was deserialised.
        /// </returns>
        public Conversation AddDeserialisedConversationAt(XmlReader reader, int index)
        {
            Conversation conversation = new Conversation(reader, this, this.UndoEngine);
            // Inserted at index, which must lie from 0 to Count.
            this._conversations.Insert(index, conversation);
            return conversation;
        }

        /// <summary>
        /// Adds a new conversation to this dialogue.
        /// </summary>
        /// <returns>
        /// The instance of the new conversation object that was created.
        /// </returns>
        public Conversation AddNewConversation()
        {
            Conversation conversation = new Conversation(this);
            this._conversations.Add(conversation);
            return conversation;
        }

        /// <summary>
        /// Adds a new conversation to this dialogue at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index where the new conversation should be inserted into the dialogue.
        /// </param>
        /// <returns>
        /// The instance of the new conversation object that was created.
        /// </returns>
        public Conversation AddNewConversationAt(int index)
        {
            Conversation conversation = new Conversation(this);
            this._conversations.Insert(index, conversation);
            return conversation;
        }

        /// <summary>
        /// Clones a conversation the the dialogue
        /// </summary>
        /// <param name="conversation">
        /// The conversation to deep clone to the dialogue.
        /// </param>
        public void AddCloneConversation(Conversation conversation)
        {
            // The clone is made with this dialogue as its owner; the source conversation is
            // neither changed nor moved.
            this._conversations.Add(conversation.DeepClone(this));
        }

        /// <summary>
        /// Clones a conversation the the dialogue at the specified index
        /// </summary>
        /// <param name="conversation">
        /// The conversation to deep clone to the dialogue.
        /// </param>
        /// <param name="index">
        /// The index where the new conversation should be inserted into the dialogue.
        /// </param>
        public void AddCloneConversationAt(Conversation conversation, int index)
        {
            this._conversations.Insert(index, conversation.DeepClone(this));
        }

        /// <summary>
        /// Returns a deep clone of the current object; that means that all properties get cloned
        /// too.
        /// </summary>
        /// <returns>
        /// A new instance containing the clone data.
        /// </returns>
        public override object DeepClone()
        {
            return new Dialogue(this);
        }

        /// <summary>
        /// Evaluates the specified abstract syntax tree node using the logic
        /// from the specified evaluator instance.
        /// </summary>
        /// <param name="astNode">
        /// The abstract syntax tree node instance the evaluate.
        /// </param>
        /// <param name="evaluator">
        /// The evaluator class that should use to actually evaluate the abstract syntax nodes
        /// terms.
        /// </param>
        /// <returns>
        /// True if the conditional expression evaluates to true; false otherwise.
        /// </returns>
        public bool Evaluate(LORVIVIO.Base.Language.IAstNode astNode, IBooleanTermEvaluator evaluator)
        {
            // Node types are tested in this order, and any other node type evaluates to false.
            ExpressionComposite expression = astNode as ExpressionComposite;
            if (expression != null)
            {
                LORVIVIO.Base.Language.IAstNode leftNode = expression.LeftHandExpression;
                LORVIVIO.Base.Language.IAstNode rightNode = expression.RightHandExpression;
                return this.Evaluate(leftNode, rightNode, expression.Operator, evaluator);
            }

            BooleanCompositeExpression composite = astNode as BooleanCompositeExpression;
            if (composite != null)
            {
                LORVIVIO.Base.Language.IAstNode leftNode = composite.Term;
                LORVIVIO.Base.Language.IAstNode rightNode = composite.Expression;
                return this.Evaluate(leftNode, rightNode, composite.Operator, evaluator);
            }

            BooleanTerm term = astNode as BooleanTerm;
            if (term != null)
            {
                bool result = evaluator.EvaluateTerm(term);
                // This is result XOR Invert: an inverted term matches exactly when the underlying
                // term does not.
                return (result && !term.Invert) || (!result && term.Invert);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified boolean expression term evaluates to true for
        /// the search filters defined on this dialogue instance.
        /// </summary>
        /// <param name="booleanTerm">
        /// The boolean expression term to evaluate.
        /// </param>
        /// <returns>
        /// True if the specified term evaluates to true given the current search filters.
        /// </returns>
        public bool EvaluateTerm(BooleanTerm booleanTerm)
        {
            string property = booleanTerm.ObjectProperty.Property.Name;
            OperatorType operation = booleanTerm.Operation;

            // Property names are matched ignoring case. Filename is tested against the base uri
            // the dialogue was read from, which is null for dialogues not read from XML, including
            // clones.
            if (String.Equals(property, "Filename", StringComparison.OrdinalIgnoreCase))
            {
                // The literal is a string (CONTAINS, ==) or a regular expression (MATCHES), and
                // Evaluate compares by its type.
                LORVIVIO.Base.Language.ILiteralValue literal = booleanTerm.Literal;
                return EvaluateExtensions.Evaluate(this.BaseURI, literal, operation);
            }

            if (String.Equals(property, "MissionId", StringComparison.OrdinalIgnoreCase))
            {
                LORVIVIO.Base.Language.ILiteralValue literal = booleanTerm.Literal;
                return EvaluateExtensions.Evaluate(this.Id, literal, operation);
            }

            if (String.Equals(property, "SubtitleId", StringComparison.OrdinalIgnoreCase))
            {
                LORVIVIO.Base.Language.ILiteralValue literal = booleanTerm.Literal;
                return EvaluateExtensions.Evaluate(this.SubtitleId, literal, operation);
            }

            if (String.Equals(property, "MissionName", StringComparison.OrdinalIgnoreCase))
            {
                LORVIVIO.Base.Language.ILiteralValue literal = booleanTerm.Literal;
                return EvaluateExtensions.Evaluate(this.Name, literal, operation);
            }

            // An unrecognised property never matches, so an inverted term on such a property
            // matches every dialogue.
            return false;
        }

        /// <summary>
        /// Returns a list of objects that match the specified filters.
        /// </summary>
        /// <param name="astNode">
        /// The search query to evaluate against this dialogue.
        /// </param>
        /// <returns>
        /// The list of matching search results.
        /// </returns>
        public List<ISearchResult> FindAll(LORVIVIO.Base.Language.IAstNode astNode)
        {
            SearchQuery query = astNode as SearchQuery;
            // A query without a where clause returns nothing rather than everything.
            if (query == null || query.WhereExpression == null)
            {
                return new List<ISearchResult>();
            }

            List<ISearchResult> results = new List<ISearchResult>();
            foreach (Identifier identifier in query.SearchSpaces)
            {
                // Search spaces are matched by a case-sensitive suffix. An identifier that ends in
                // none of the three is ignored, and naming the same space twice adds its results
                // twice.
                if (identifier.Symbol.Name.EndsWith("conversations"))
                {
                    foreach (Conversation conversation in this._conversations)
                    {
                        // The conversation itself is passed as the term evaluator, so terms are
                        // read against its properties while this dialogue only walks the tree.
                        // Lines and the dialogue are handled the same way below.
                        if (this.Evaluate(query.WhereExpression, conversation))
                        {
                            results.Add(SearchResultConversationItem.Create(conversation));
                        }
                    }
                }
                else if (identifier.Symbol.Name.EndsWith("lines"))
                {
                    foreach (Conversation conversation in this._conversations)
                    {
                        foreach (ILine line in conversation.Lines)
                        {
                            if (this.Evaluate(query.WhereExpression, line))
                            {
                                results.Add(SearchResultLineItem.Create(line));
                            }
                        }
                    }
                }
                else if (identifier.Symbol.Name.EndsWith("dialogues"))
                {
                    if (this.Evaluate(query.WhereExpression, this))
                    {
                        results.Add(SearchResultDialogueItem.Create(this));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Moves the specified conversation within this dialogue.
        /// </summary>
        /// <param name="conversation">
        /// The conversation to move.
        /// </param>
        /// <param name="newIndex">
        /// The new index for the conversation.
        /// </param>
        public void MoveConversation(Conversation conversation, int newIndex)
        {
            // Remove and insert are batched, so one undo puts the conversation back rather than
            // leaving it removed.
            using (new UndoRedoBatch(this.UndoEngine))
            {
                // newIndex is applied after the removal, so it addresses the shortened list.
                this._conversations.Remove(conversation);
                this._conversations.Insert(newIndex, conversation);
            }
        }

        /// <summary>
        /// Moves the specified conversation within this dialogue.
        /// </summary>
        /// <param name="oldIndex">
        /// The index of the conversation to move.
        /// </param>
        /// <param name="newIndex">
        /// The new index for the conversation.
        /// </param>
        public void MoveConversation(int oldIndex, int newIndex)
        {
            // The conversation is read before removal. newIndex then counts positions in the list
            // without it. Example: in A,B,C, moving 0 to 2 removes A to leave B,C, and inserting
            // at 2 gives B,C,A.
            Conversation conversation = this._conversations[oldIndex];
            using (new UndoRedoBatch(this.UndoEngine))
            {
                this._conversations.RemoveAt(oldIndex);
                this._conversations.Insert(newIndex, conversation);
            }
        }

        /// <summary>
        /// Moves the specified conversations directly above the target conversation.
        /// </summary>
        /// <param name="sources">
        /// The conversations that are going to be moved.
        /// </param>
        /// <param name="target">
        /// The conversations that the sources will be placed above.
        /// </param>
        public void MoveConversations(List<Conversation> sources, Conversation target)
        {
            // Dropping a block onto one of its own members does nothing. The target's position
            // would otherwise be lost when the sources are removed.
            if (sources.Contains(target))
            {
                return;
            }

            // Sorting by current index keeps the moved block in its existing relative order,
            // whatever order the caller passed. sources must hold at least one conversation,
            // because the first sorted item is read below.
            List<Conversation> sortedSources =
                sources.OrderBy(i => this.Conversations.IndexOf(i)).ToList();
            sortedSources.Remove(target);
            // All removals and inserts form a single undo step, so one undo restores the original
            // order.
            using (new UndoRedoBatch(this.UndoEngine))
            {
                int newIndex = this.Conversations.IndexOf(target);
                // The direction of the move depends only on the first source in list order. When
                // that source sits above the target, the block goes in after the target; otherwise
                // it goes in before it. Example: in A,B,C,D, moving [A] onto C gives B,C,A,D,
                // while moving [D] onto B gives A,D,B,C.
                int addOffset = (this.Conversations.IndexOf(sortedSources[0]) < newIndex) ? 1 : 0;

                foreach (Conversation source in sources)
                {
                    this._conversations.Remove(source);
                }

                // The target is looked up again because removing sources above it has shifted its
                // index. Example: a target at 4 with two sources above it moves to 2, and the
                // offset is then added.
                newIndex = this.Conversations.IndexOf(target) + addOffset;
                // Clamps the index so that an insert after the last conversation appends rather
                // than going past the end of the collection.
                newIndex = Math.Min(newIndex, this._conversations.Count);
                foreach (Conversation source in sortedSources)
                {
                    this._conversations.Insert(newIndex++, source);
                }
            }
        }

        /// <summary>
        /// Removes the specified conversation from this dialogue.
        /// </summary>
        /// <param name="conversation">
        /// The conversation that should be removed from this dialogue.
        /// </param>
        public void RemoveConversation(Conversation conversation)
        {
            int index = this._conversations.IndexOf(conversation);
            // A conversation that is not in this dialogue is ignored.
            if (index == -1)
            {
                return;
            }

            // The conversation is removed first, and its audio paths are then recorded as deleted.
            // They therefore still appear in AllAudioFilepaths and are written to the file.
            this._conversations.RemoveAt(index);
            foreach (ILine line in conversation.Lines)
            {
                foreach (LineProjection projection in line.Projections)
                {
                    string filepath = projection.AudioFilepath;
                    // Blank paths are not recorded.
                    if (!String.IsNullOrWhiteSpace(filepath))
                    {
                        this.DeletedFilenames.Add(filepath);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the conversation at the specified index from this dialogue.
        /// </summary>
        /// <param name="index">
        /// The index of the conversation that should be removed.
        /// </param>
        public void RemoveConversationAt(int index)
        {
            // An index outside the collection is ignored rather than throwing.
            if (index > this._conversations.Count - 1 || index < 0)
            {
                return;
            }

            Conversation conversation = this._conversations[index];
            this._conversations.RemoveAt(index);
            foreach (ILine line in conversation.Lines)
            {
                foreach (LineProjection projection in line.Projections)
                {
                    string filepath = projection.AudioFilepath;
                    if (!String.IsNullOrWhiteSpace(filepath))
                    {
                        this.DeletedFilenames.Add(filepath);
                    }
                }
            }
        }

        /// <summary>
        /// Serialises this part of the model out to the specified xml writer.
        /// </summary>
        /// <param name="writer">
        /// The xml writer the data is written to.
        /// </param>
        public void Serialise(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            // Only child elements are written here. The caller writes the enclosing dialogue
            // element, which Deserialise expects to find and read.
            writer.WriteStartElement("AmbientFile");
            // bool.ToString writes True or False, which bool.TryParse reads back ignoring case.
            writer.WriteAttributeString("value", this._ambientFile.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("Id", this._id);
            writer.WriteStartElement("Multiplayer");
            writer.WriteAttributeString("value", this._multiplayer.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("Name", this._name);
            writer.WriteElementString("SubtitleId", this._subtitleId);
            writer.WriteElementString("Type", this._type);

            // MinValue stands for "not finalised" and is left out of the file. Reading a file with
            // no such element also gives MinValue.
            if (this._finalisedTime != DateTime.MinValue)
            {
                // Uses a fixed en-GB format of day, full month name, year and 24-hour time, so the
                // text does not vary with the machine's culture. It is read back with
                // DateTime.TryParse.
                string finalisedTimeString =
                this._finalisedTime.ToString(
                "dd MMMM yyyy HH:mm:ss",
                CultureInfo.CreateSpecificCulture("en-GB"));
                writer.WriteElementString("FinalisedTime", finalisedTimeString);
            }

            writer.WriteStartElement("Conversations");
            foreach (Conversation conversation in this._conversations)
            {
                writer.WriteStartElement("Item");
                conversation.Serialise(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("DeletedFilenames");
            foreach (string filename in this._deletedFilenames)
            {
                writer.WriteElementString("Item", filename);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("CharacterMappings");
            foreach (CharacterMapping mapping in this._characterMappings.Mappings)
            {
                // A mapping with neither a character id nor a voice id is not written.
                if (!Object.Equals(mapping.CharacterId, Guid.Empty) ||
                    !Object.Equals(mapping.VoiceId, Guid.Empty))
                {
                    writer.WriteStartElement("Item");
                    writer.WriteElementString("CharacterId", mapping.CharacterId.ToString());
                    writer.WriteStartElement("SpeakerId");
                    writer.WriteAttributeString("value", mapping.SpeakerId.ToString());
                    writer.WriteEndElement();
                    writer.WriteElementString("VoiceId", mapping.VoiceId.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement(); // </CharacterMappings>
        }

        /// <summary>
        /// Attempts to retrieve the character id for the specified voice id.
        /// </summary>
        /// <param name="voiceId">
        /// The voice id which character id is being searched for.
        /// </param>
        /// <param name="characterId">
        /// The character id if found; otherwise empty guid.
        /// </param>
        /// <returns>
        /// True if a mapping could be found for the specified voice id; otherwise, false.
        /// </returns>
        public bool TryToGetCharacterIdFromVoiceId(Guid voiceId, out Guid characterId)
        {
            return this.CharacterMappings.TryToGetCharacterIdFromVoiceId(voiceId, out characterId);
        }

        /// <summary>
        /// Determines if two models are equal to each other.
        /// </summary>
        /// <param name="other">
        /// The model to check if it is equal to.
        /// </param>
        /// <returns>
        /// True if the two models are equal; otherwise, false.
        /// </returns>
        protected override bool EqualsCore(IModel other)
        {
            // Any two Dialogue instances are equal here; their content is not compared.
            if (!(other is Dialogue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the character map that gets serialised out with this dialogue.
        /// </summary>
        private void CreateCharacterMappings()
        {
            // Mappings read from the file take precedence; this only builds mappings from the
            // lines when none were read.
            if (this._characterMappings != null)
            {
                return;
            }

            Dictionary<int, HashSet<Guid>> speakerCharacterIds = new Dictionary<int, HashSet<Guid>>();
            Dictionary<Guid, HashSet<int>> characterIdSpeakers = new Dictionary<Guid, HashSet<int>>();
            this._characterMappings = new CharacterMappings(this);
            foreach (Conversation conversation in this._conversations)
            {
                foreach (ILine line in conversation.Lines)
                {
                    // Lines with no character id take no part in the pairing, so a speaker that
                    // also has such lines can still be mapped.
                    if (!Object.Equals(line.CharacterId, Guid.Empty))
                    {
                        HashSet<Guid> characterIds;
                        if (!speakerCharacterIds.TryGetValue(line.Speaker, out characterIds))
                        {
                            characterIds = new HashSet<Guid>();
                            speakerCharacterIds.Add(line.Speaker, characterIds);
                        }

                        characterIds.Add(line.CharacterId);

                        HashSet<int> speakerIds;
                        if (!characterIdSpeakers.TryGetValue(line.CharacterId, out speakerIds))
                        {
                            speakerIds = new HashSet<int>();
                            characterIdSpeakers.Add(line.CharacterId, speakerIds);
                        }

                        speakerIds.Add(line.Speaker);
                    }
                }
            }

            // Only undo recording is suspended while the map is built; redo is left as it is.
            using (new SuspendUndoEngine(this.UndoEngine, SuspendUndoEngineMode.Undo))
            {
                foreach (KeyValuePair<Guid, HashSet<int>> pair in characterIdSpeakers)
                {
                    // A mapping is only made for a one-to-one pairing: the character is used with
                    // exactly one speaker, and that speaker with no other character. Example: if
                    // speaker 3 only ever voices character X and X only appears as speaker 3, X
                    // maps to 3. If speaker 3 also voices Y, neither X nor Y is mapped.
                    if (pair.Value.Count == 1)
                    {
                        int speakerId = pair.Value.First();
                        if (speakerCharacterIds[speakerId].Count == 1)
                        {
                            // Mappings built here carry no voice id.
                            this._characterMappings.AddOrModifyMapping(pair.Key, speakerId, Guid.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserialises the current element instance from the specified xml reader instance.
        /// </summary>
        /// <param name="reader">
        /// The reader to be used when deserialising.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // An empty root element leaves every field at its default.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // Child elements may come in any order, since each one is matched by name.
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (string.Equals("AmbientFile", reader.Name))
                {
                    // A missing or unparsable value reads as false.
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._ambientFile))
                    {
                        this._ambientFile = false;
                    }
                }
                else if (string.Equals("Id", reader.Name))
                {
                    this._id = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("Multiplayer", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._multiplayer))
                    {
                        this._multiplayer = false;
                    }
                }
                else if (string.Equals("Name", reader.Name))
                {
                    this._name = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("FinalisedTime", reader.Name))
                {
                        // An unparsable time falls back to MinValue, the "not finalised" value.
                        if(!DateTime.TryParse(reader.ReadElementContentAsString(), out this._finalisedTime))
                    {
                        this._finalisedTime = DateTime.MinValue;
                    }
                    continue;
                }
                else if (string.Equals("SubtitleId", reader.Name))
                {
                    this._subtitleId = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("Type", reader.Name))
                {
                    this._type = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("Conversations", reader.Name))
                {
                    this.DeserialiseConversations(reader);
                    continue;
                }
                else if (string.Equals("DeletedFilenames", reader.Name))
                {
                    this.DeserialiseDeletedFilenames(reader);
                    continue;
                }
                else if (string.Equals("CharacterMappings", reader.Name))
                {
                    // A second CharacterMappings element replaces the first.
                    this.DeserialiseCharacterMappings(reader);
                    continue;
                }

                // AmbientFile and Multiplayer only read an attribute, so this is what moves the
                // reader past them. Unknown elements are skipped here too.
                reader.Skip();
            }

            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Deserialises the conversations to the reference of this model.
        /// </summary>
        /// <param name="reader">
        /// The reader to be used when deserialising.
        /// </param>
        private void DeserialiseConversations(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (string.Equals("Item", reader.Name))
                {
                    // Conversations are added while the collection has no undo provider yet; the
                    // constructors attach it after loading.
                    this._conversations.Add(new Conversation(reader, this, this.UndoEngine));
                }
                else
                {
                    // Anything other than Item is skipped, so unknown children do not stop the
                    // load.
                    reader.Skip();
                }
            }

            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Deserialises the deleted filenames to the reference of this model.
        /// </summary>
        /// <param name="reader">
        /// The reader to be used when deserialising.
        /// </param>
        private void DeserialiseDeletedFilenames(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (string.Equals("Item", reader.Name))
                {
                    // Names are taken as written, with no filtering.
                    this._deletedFilenames.Add(reader.ReadElementContentAsString());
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
        /// Deserialises the character mappings to the reference of this model.
        /// </summary>
        /// <param name="reader">
        /// The reader to be used when deserialising.
        /// </param>
        private void DeserialiseCharacterMappings(XmlReader reader)
        {
            // Replaces any mappings already held, so CreateCharacterMappings later finds them and
            // builds none.
            this._characterMappings = new CharacterMappings(this, reader);
        }

        /// <summary>
        /// Evaluates the left hand and right hand nodes using the specified logical operator and evaluator instance.
        /// </summary>
        /// <param name="left">
        /// The left hand side node.
        /// </param>
        /// <param name="right">
        /// The right hand side node.
        /// </param>
        /// <param name="op">
        /// The logical operator that the left and right hand nodes should be evaluated with.
        /// </param>
        /// <param name="evaluator">
        /// The evaluator class that should use to actually evaluate the abstract syntax nodes
        /// terms.
        /// </param>
        /// <returns>
        /// True if the conditional expression evaluates to true; false otherwise.
        /// </returns>
        private bool Evaluate(
            LORVIVIO.Base.Language.IAstNode left,
            LORVIVIO.Base.Language.IAstNode right,
            LogicalOperatorType op,
            IBooleanTermEvaluator evaluator)
        {
            // And with a false left side, and Or with a true left side, return without evaluating
            // the right side. In every other case the right side alone decides the result.
            bool result = this.Evaluate(left, evaluator);
            if (!result && op == LogicalOperatorType.And)
            {
                return false;
            }

            if (result && op == LogicalOperatorType.Or)
            {
                return true;
            }

            return this.Evaluate(right, evaluator);
        }

        /// <summary>
        /// In some list listener id's parsed from and old scheme need to be replaced with new id's.
        /// This function reevaluates listener ids within each of the dialogue lines.
        /// </summary>
        private void ReevaluateListenerValues()
        {
            foreach (Conversation conversation in this._conversations)
            {
                foreach (ILine line in conversation.Lines)
                {
                    // Only lines without a listener id are touched, so ids already present in the
                    // file are never overwritten.
                    if (line.ListenerId == System.Guid.Empty)
                    {
                        // Special indices (9 and 100) map to their fixed guids before mappings are
                        // consulted, so a mapping that uses one of those speaker ids is never
                        // applied as a listener.
                        if (Dialogue.IsSpecialListenerIndex(line.Listener))
                        {
                            line.ListenerId = Dialogue.GetSpecialListenerId(line.Listener);
                            continue;
                        }

                        // The first mapping whose speaker id equals the line's listener index
                        // wins. If none match, the listener id is left unset.
                        foreach (CharacterMapping map in this.CharacterMappings.Mappings)
                        {
                            if (line.Listener == map.SpeakerId)
                            {
                                line.ListenerId = map.CharacterId;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion Methods
    }
} // LORVIVIO.Text.Model namespace
