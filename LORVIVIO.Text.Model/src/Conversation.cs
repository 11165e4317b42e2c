using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using LORVIVIO.Base.Language;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;
using LORVIVIO.SearchLanguage.AST;
using LORVIVIO.SearchLanguage.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The view model for the <see cref="IConversation"/> class.
    /// </summary>
    public class Conversation : ModelBase, ISearchable, IBooleanTermEvaluator
    {
        #region Fields
        /// <summary>
        /// The default value for the <see cref="Category"/> property.
        /// </summary>
        private const string DefaultConversationCategory = "Default";

        /// <summary>
        /// The private reference to the collection of lines.
        /// </summary>
        private readonly ModelCollection<ILine> _lines;

        /// <summary>
        /// The private read-only wrapper around the lines.
        /// </summary>
        private readonly ReadOnlyModelCollection<ILine> _readOnlyLines;

        /// <summary>
        /// The private field used for the <see cref="AllowRepeat"/> property.
        /// </summary>
        private bool _allowRepeat;

        /// <summary>
        /// The private field used for the <see cref="Focus"/> property.
        /// </summary>
        private bool _focus;

        /// <summary>
        /// The private field used for the <see cref="AudioFilepathIndex"/> property.
        /// </summary>
        private int _audioFilepathIndex;

        /// <summary>
        /// The private field used for the <see cref="Category"/> property.
        /// </summary>
        private string _category;

        /// <summary>
        /// The private field used for the <see cref="CutsceneSubtitles"/> property.
        /// </summary>
        private bool _cutsceneSubtitles;

        /// <summary>
        /// The private field used for the <see cref="Description"/> property.
        /// </summary>
        private string _description;

        /// <summary>
        /// The private field used for the <see cref="DontAbortForPedDeathOrInjury"/>
        /// property.
        /// </summary>
        private bool _dontAbortForPedDeathOrInjury;

        /// <summary>
        /// The private field used for the <see cref="Interruptible"/> property.
        /// </summary>
        private bool _interruptible;

        /// <summary>
        /// The private field used for the <see cref="IsPlaceholder"/> property.
        /// </summary>
        private bool _isPlaceholder;

        /// <summary>
        /// The private field used for the <see cref="IsRandom"/> property.
        /// </summary>
        private bool _isRandom;

        /// <summary>
        /// The private field used for the <see cref="IsTriggeredByAnimation"/> property.
        /// </summary>
        private bool _isTriggeredByAnimation;

        /// <summary>
        /// The private field used for the <see cref="LockedFilenames"/> property.
        /// </summary>
        private bool _lockedFilenames;

        /// <summary>
        /// The private field used for the <see cref="Root"/> property.
        /// </summary>
        private string _root;

        /// <summary>
        /// The private field used for the <see cref="SubtitleType"/> property.
        /// </summary>
        private Guid _subtitleType;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="Conversation"/> class.
        /// </summary>
        /// <param name="dialogue">
        /// The parent dialogue that this conversation will belong to.
        /// </param>
        internal Conversation(Dialogue dialogue)
            : base(dialogue)
        {
            if (dialogue == null)
            {
                throw new ArgumentNullException("dialogue");
            }

            this._lines = new ModelCollection<ILine>(this);
            this._lockedFilenames = false;
            this._readOnlyLines = new ReadOnlyModelCollection<ILine>(this._lines);

            this._audioFilepathIndex = -1;
            this._category = DefaultConversationCategory;
            this._cutsceneSubtitles = false;
            this._description = string.Empty;
            // Interruptible, IsPlaceholder and Focus start as true; the other flags start as
            // false.
            this._interruptible = true;
            this._isPlaceholder = true;
            this._allowRepeat = false;
            this._focus = true;
            this._dontAbortForPedDeathOrInjury = false;
            this._isRandom = false;
            this._isTriggeredByAnimation = false;
            this._root = string.Empty;
            this._subtitleType = Configurations.DefaultSubtitleTypeId;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Conversation"/> class.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="dialogue">
        /// The parent dialogue that this conversation will belong to.
        /// </param>
        internal Conversation(XmlReader reader, Dialogue dialogue, UndoEngine engine)
            : base(dialogue)
        {
            if (dialogue == null)
            {
                throw new ArgumentNullException("dialogue");
            }

            this._lines = new ModelCollection<ILine>();
            this._lockedFilenames = false;
            this._readOnlyLines = new ReadOnlyModelCollection<ILine>(this._lines);

            // These defaults stand for any element that the XML leaves out.
            this._audioFilepathIndex = -1;
            this._category = DefaultConversationCategory;
            this._cutsceneSubtitles = false;
            this._description = string.Empty;
            this._interruptible = true;
            this._isPlaceholder = true;
            this._allowRepeat = false;
            this._focus = true;
            this._dontAbortForPedDeathOrInjury = false;
            this._isRandom = false;
            this._isTriggeredByAnimation = false;
            this._root = string.Empty;
            this._subtitleType = Configurations.DefaultSubtitleTypeId;
            // Undo events are suspended while reading, so loading the fields and lines is not
            // recorded as edits.
            using (new SuspendUndoEngine(engine, SuspendUndoEngineMode.UndoEvents))
            {
                this.Deserialise(reader);
                // A SubtitleType element holding Guid.Empty parses successfully, so it is replaced
                // here with the configured default as well.
                if (this._subtitleType == Guid.Empty)
                {
                    this._subtitleType = Configurations.DefaultSubtitleTypeId;
                }
            }

            // The lines collection gets this conversation as its undo engine provider only after
            // loading. The lines added while reading are therefore added with no provider
            // attached.
            this._lines.SetUndoEngineProvider(this);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Conversation"/> class.
        /// </summary>
        /// <param name="other">
        /// The conversation to make the deep copy off.
        /// </param>
        /// <param name="dialogue">
        /// The parent dialogue that this conversation will belong to.
        /// </param>
        private Conversation(Conversation other, Dialogue dialogue)
            : base(dialogue)
        {
            if (dialogue == null)
            {
                throw new SmartArgumentNullException(() => dialogue);
            }

            if (other == null)
            {
                throw new SmartArgumentNullException(() => other);
            }

            this._category = other._category;
            this._lockedFilenames = other._lockedFilenames;
            this._cutsceneSubtitles = other._cutsceneSubtitles;
            this._description = other._description;
            this._interruptible = other._interruptible;
            this._isPlaceholder = other._isPlaceholder;
            this._allowRepeat = other._allowRepeat;
            this._focus = other._focus;
            this._dontAbortForPedDeathOrInjury = other._dontAbortForPedDeathOrInjury;
            this._isRandom = other._isRandom;
            this._isTriggeredByAnimation = other._isTriggeredByAnimation;
            this._root = other._root;
            this._subtitleType = other._subtitleType;
            // The clone starts unassigned instead of copying the source's index. It gets its own
            // audio file prefix when filenames are next generated rather than sharing the
            // source's.
            this._audioFilepathIndex = -1;
            List<ILine> lines = new List<ILine>();
            foreach (ILine line in other.Lines)
            {
                // Each line is cloned with this conversation as its owner.
                lines.Add(line.DeepClone(this));
            }

            this._lines = new ModelCollection<ILine>(this, lines);
            this._readOnlyLines = new ReadOnlyModelCollection<ILine>(this._lines);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this conversation is allowed to be
        /// repeated.
        /// </summary>
        public bool AllowRepeat
        {
            get { return this._allowRepeat; }
            set { this.SetProperty(ref this._allowRepeat, value, "AllowRepeat"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conversation has focus, that is: it is
        /// played, and not just queued to bring the conversation to the front of the queue.
        /// </summary>
        public bool Focus
        {
            get { return this._focus; }
            set { this.SetProperty(ref this._focus, value, "Focus"); }
        }

        /// <summary>
        /// Gets or sets the index of the next available file path path in this conversations
        /// dialogue's available list to help determine the audio file path prefix for this
        /// conversation.
        /// </summary>
        public int AudioFilepathIndex
        {
            get { return this._audioFilepathIndex; }
            set { this.SetProperty(ref this._audioFilepathIndex, value, "AudioFilepathIndex"); }
        }

        /// <summary>
        /// Gets or sets the category for this conversation; used in language file editing (to
        /// be able to filter between conversations).
        /// </summary>
        public string Category
        {
            get { return this._category; }
            set { this.SetProperty(ref this._category, value, "Category"); }
        }

        /// <summary>
        /// Gets the configurations object for this conversation.
        /// </summary>
        public DialogueConfigurations Configurations
        {
            get
            {
                // With no parent dialogue, each access returns a fresh default instance, so
                // changes made to it are not kept.
                if (this.Dialogue == null)
                {
                    return new DialogueConfigurations();
                }

                return this.Dialogue.Configurations;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conversations lines should be cut in
        /// altoid. A null value for gets implies that the lines do not share a common value.
        /// A null value on set has no effect.
        /// </summary>
        public bool? Cut
        {
            get
            {
                // No lines gives false, and one shared value is returned as is. Mixed values give
                // null, so lines cut as true, true, false give null.
                List<bool> distinctCutValues = this._lines.Select(l => l.Cut).Distinct().ToList();
                if (distinctCutValues.Count == 1)
                {
                    return distinctCutValues[0];
                }

                if (distinctCutValues.Count == 0)
                {
                    return false;
                }

                return null;
            }

            set
            {
                // The batch makes all per-line changes one undo step. A null value changes no line
                // but still raises the change notification.
                using (new UndoRedoBatch(this.UndoEngine))
                {
                    if (value != null)
                    {
                        bool cutValue = value.Value;
                        foreach (ILine line in this._lines)
                        {
                            line.Cut = cutValue;
                        }
                    }
                }

                this.NotifyPropertyChanged("Cut");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conversation be used as a cutscene
        /// subtitles and therefore will have every line display a different face.
        /// </summary>
        public bool CutsceneSubtitles
        {
            get { return this._cutsceneSubtitles; }
            set { this.SetProperty(ref this._cutsceneSubtitles, value, "CutsceneSubtitles"); }
        }

        /// <summary>
        /// Gets or sets the arbitrary description assigned to the conversation.
        /// </summary>
        public string Description
        {
            get { return this._description; }
            // Null is stored as an empty string.
            set { this.SetProperty(ref this._description, value ?? string.Empty, "Description"); }
        }

        /// <summary>
        /// Gets the dialogue object that this conversation is a child of.
        /// </summary>
        public Dialogue Dialogue
        {
            get { return this.Parent as Dialogue; }
        }

        public bool DontAbortForPedDeathOrInjury
        {
            get { return this._dontAbortForPedDeathOrInjury; }
            set { this.SetProperty(ref this._dontAbortForPedDeathOrInjury, value, "DontAbortForPedDeathOrInjury"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conversation is interruptible.
        /// </summary>
        public bool Interruptible
        {
            get { return this._interruptible; }
            set { this.SetProperty(ref this._interruptible, value, "Interruptible"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conversations lines face the
        /// player by default. A null value for gets implies that the lines do not share a
        /// common value. A null value on set has no effect.
        /// </summary>
        public bool? IsGestured
        {
            get
            {
                // No lines gives false, a shared value is returned, and mixed values give null.
                IEnumerable<bool> gestures = this._lines.Select(l => l.IsGestured).Distinct();
                bool[] ga = gestures as bool[] ?? gestures.ToArray();
                if (!ga.Any())
                {
                    return false;
                }

                if (ga.Length == 1)
                {
                    return ga.First();
                }

                return null;
            }

            set
            {
                using (new UndoRedoBatch(this.UndoEngine))
                {
                    if (value != null)
                    {
                        bool isGestured = value.Value;
                        foreach (ILine line in this._lines)
                        {
                            line.IsGestured = isGestured;
                        }
                    }
                }

                this.NotifyPropertyChanged("IsGestured");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this conversation is a placeholder
        /// and therefore lacks a parent conversation block.
        /// </summary>
        public bool IsPlaceholder
        {
            get
            {
                return this._isPlaceholder;
            }

            set
            {
                this.SetProperty(ref this._isPlaceholder, value, "IsPlaceholder");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this conversation is played randomly.
        /// </summary>
        public bool IsRandom
        {
            get { return this._isRandom; }
            set { this.SetProperty(ref this._isRandom, value, "IsRandom"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this conversation is triggered by an
        /// animation and, therefore, will always ignore the licencee's subtitle settings.
        /// </summary>
        public bool IsTriggeredByAnimation
        {
            get { return this._isTriggeredByAnimation; }
            set { this.SetProperty(ref this._isTriggeredByAnimation, value, "IsTriggeredByAnimation"); }
        }

        /// <summary>
        /// Gets the lines that belong to this conversation.
        /// </summary>
        public ReadOnlyModelCollection<ILine> Lines
        {
            get { return this._readOnlyLines; }
        }

        /// <summary>
        /// Gets a value indicating whether the filenames for the different variations of
        /// this conversation have been locked.
        /// </summary>
        public bool LockedFilenames
        {
            get { return this._lockedFilenames; }
            set { this.SetProperty(ref this._lockedFilenames, value, "LockedFilenames"); }
        }

        /// <summary>
        /// Gets or sets the root for the audio filenames of this conversations.
        /// </summary>
        public string Root
        {
            get { return this._root; }
            // Null is stored as an empty string, which Validate then reports as a missing root.
            set { this.SetProperty(ref this._root, value ?? string.Empty, "Root"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the audio for all playable variations of
        /// the line have been generated. A setter value of null has no meaning.
        /// </summary>
        public bool? Recorded
        {
            get
            {
                // Same rule over every projection of every line: none gives false and mixed values
                // give null.
                List<bool> distinctRecordedValues =
                    this._lines.SelectMany(l => l.Projections).Select(p => p.Recorded).Distinct().ToList();
                if (distinctRecordedValues.Count == 1)
                {
                    return distinctRecordedValues[0];
                }

                if (distinctRecordedValues.Count == 0)
                {
                    return false;
                }

                return null;
            }

            set
            {
                using (new UndoRedoBatch(this.UndoEngine))
                {
                    if (value != null)
                    {
                        bool recorded = value.Value;
                        // Sets every projection of every line, not just one per line.
                        foreach (LineProjection projection in this._lines.SelectMany(l => l.Projections))
                        {
                            projection.Recorded = recorded;
                        }
                    }
                }

                this.NotifyPropertyChanged("Recorded");
            }
        }

        /// <summary>
        /// Gets or sets the subtitle type for this conversation.
        /// </summary>
        public Guid SubtitleType
        {
            get { return this._subtitleType; }
            set { this.SetProperty(ref this._subtitleType, value, "SubtitleType"); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a clone of the specified line to this conversation.
        /// </summary>
        /// <param name="line">
        /// The line whose clone should be added to this conversation.
        /// </param>
        public void AddCloneLine(ILine line)
        {
            // The clone is owned by this conversation; the source line is not removed from its own
            // conversation.
            this._lines.Add(line.DeepClone(this));
        }

        /// <summary>
        /// Adds a clone of the specified line to this conversation.
        /// </summary>
        /// <param name="line">
        /// The line whose clone should be added to this conversation.
        /// </param>
        /// <param name="index">
        /// The index into this conversation where the new line should be added.
        /// </param>
        public void AddCloneLineAt(ILine line, int index)
        {
            this._lines.Insert(index, line.DeepClone(this));
        }

        /// <summary>
        /// Adds a new line to this conversation.
        /// </summary>
        /// <param name="reader"></param>
        public ILine AddDeserialisedLine(XmlReader reader)
        {
            // The Line constructor reads the line from the reader's current element.
            ILine line = new Line(reader, this, this.UndoEngine);
            this._lines.Add(line);
            return line;
        }

        /// <summary>
        /// Adds a new line to this conversation.
        /// </summary>
        /// <param name="reader"></param>
        public ILine AddDeserialisedLineAt(XmlReader reader, int index)
        {
            ILine line = new Line(reader, this, this.UndoEngine);
            this._lines.Insert(index, line);
            return line;
        }

        /// <summary>
        /// Adds a new line to this conversation.
        /// </summary>
        public ILine AddNewLine()
        {
            Line line = new Line(this, this.UndoEngine);
            this._lines.Add(line);
            return line;
        }

        /// <summary>
        /// Adds a new line to this conversation.
        /// </summary>
        /// <param name="index">
        /// The index into this conversation where the new line should be added.
        /// </param>
        public ILine AddNewLineAt(int index)
        {
            Line line = new Line(this, this.UndoEngine);
            this._lines.Insert(index, line);
            return line;
        }

        /// <summary>
        /// Computes the name of the cutscene music event set.
        /// </summary>
        /// <returns>A the cutscene music event set name for this conversation.</returns>
        public string ComputeMusicEventSetName()
        {
            // With Root "INTRO" this gives "CMES_INTRO"; an empty Root gives "CMES_".
            return "CMES_" + this.Root;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override object DeepClone()
        {
            return new Conversation(this, this.Dialogue);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public Conversation DeepClone(Dialogue dialogue)
        {
            return new Conversation(this, dialogue);
        }

        /// <summary>
        /// Evaluates the specified syntax tree against this conversation.
        /// </summary>
        /// <param name="astNode">The syntax tree to evaluate.</param>
        /// <param name="evaluator">
        /// The boolean term evaluator used to evaluate boolean terms.
        /// </param>
        /// <returns>
        /// True if the specified abstract syntax tree evaluates to true against this object.
        /// </returns>
        public bool Evaluate(IAstNode astNode, IBooleanTermEvaluator evaluator)
        {
            if (astNode is ExpressionComposite expressionComposite)
            {
                IAstNode left = expressionComposite.LeftHandExpression;
                IAstNode right = expressionComposite.RightHandExpression;
                return this.Evaluate(left, right, expressionComposite.Operator, evaluator);
            }

            if (astNode is BooleanCompositeExpression booleanComposite)
            {
                IAstNode left = booleanComposite.Term;
                IAstNode right = booleanComposite.Expression;
                return this.Evaluate(left, right, booleanComposite.Operator, evaluator);
            }

            if (astNode is BooleanTerm booleanTerm)
            {
                bool result = evaluator.EvaluateTerm(booleanTerm);
                // Equal to result XOR Invert: an inverted term matches when the evaluator returns
                // false.
                return (result && !booleanTerm.Invert) || (!result && booleanTerm.Invert);
            }
            
            // A node of any other type matches nothing.
            return false;
        }

        /// <summary>
        /// Evaluates the specified search term against the properties of this object.
        /// </summary>
        /// <param name="booleanTerm">
        /// The boolean term to evaluate.
        /// </param>
        /// <returns>
        /// True if the search term evaluates to true against this view model; otherwise false.
        /// </returns>
        public bool EvaluateTerm(BooleanTerm booleanTerm)
        {
            string name = booleanTerm.ObjectProperty.Property.Name;
            OperatorType operation = booleanTerm.Operation;
            // Property names match case-insensitively. A name not listed below yields false.
            if (string.Equals(name, "CutsceneSubtitles", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.CutsceneSubtitles.Evaluate(literal, operation);
            }

            if (string.Equals(name, "Description", StringComparison.OrdinalIgnoreCase))
            {
                ILiteralValue literal = booleanTerm.Literal;
                return this.Description.Evaluate(literal, operation);
            }

            if (string.Equals(name, "Interruptible", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.Interruptible.Evaluate(literal, operation);
            }

            if (string.Equals(name, "AllowRepeat", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.AllowRepeat.Evaluate(literal, operation);
            }

            if (string.Equals(name, "Focus", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.Focus.Evaluate(literal, operation);
            }

            if (string.Equals(name, "IsPlaceholder", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsPlaceholder.Evaluate(literal, operation);
            }

            if (string.Equals(name, "IsRandom", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsRandom.Evaluate(literal, operation);
            }

            if (string.Equals(name, "IsTriggeredByAnimation", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return this.IsTriggeredByAnimation.Evaluate(literal, operation);
            }

            if (string.Equals(name, "Root", StringComparison.OrdinalIgnoreCase))
            {
                ILiteralValue literal = booleanTerm.Literal;
                return this.Root.Evaluate(literal, operation);
            }

            if (string.Equals(name, "SubtitleType", StringComparison.OrdinalIgnoreCase))
            {
                // Matched against the configured subtitle type name, not the guid.
                string subtitle = this.Configurations.GetSubtitleTypeName(this.SubtitleType);
                ILiteralValue literal = booleanTerm.Literal;
                return subtitle.Evaluate(literal, operation);
            }

            if (string.Equals(name, "IsCut", StringComparison.OrdinalIgnoreCase))
            {
                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                // Mixed Cut values match nothing, whatever the operator or literal. A conversation
                // with no lines counts as not cut.
                if (this.Cut.HasValue)
                {
                    return this.Cut.Value.Evaluate(literal, operation);
                }

                return false;
            }

            if (string.Equals(name, "HasRecordedLines", StringComparison.OrdinalIgnoreCase))
            {
                // True once any projection of any line is recorded; the loop stops at the first
                // one.
                bool recordedLinesExist = false;
                foreach (ILine line in this.Lines)
                {
                    if (line.Projections.Any(projection => projection.Recorded))
                    {
                        recordedLinesExist = true;
                    }

                    if (recordedLinesExist)
                    {
                        break;
                    }
                }

                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return recordedLinesExist.Evaluate(literal, operation);
            }

            // Recorded isn't a boolean property which means we have to do a lot more here
            // as true isn't really a result that will be ever returned.
            if (string.Equals(name, "Recorded", StringComparison.OrdinalIgnoreCase))
            {
                // True when no projection is unrecorded, which includes a conversation with no
                // lines or no projections.
                bool allProjectionsRecorded =
                    !this.Lines.SelectMany(l => l.Projections, (l, p) => new { l, p })
                    .Where(c => c.p.Recorded == false)
                    .Select(c => c.p)
                    .Any();

                LiteralValue<bool> literal = booleanTerm.Literal as LiteralValue<bool>;
                return allProjectionsRecorded.Evaluate(literal, operation);
            }

            return false;
        }

        /// <summary>
        /// Finds all items in this model using the specified search expression where the
        /// results are
        /// </summary>
        /// <param name="astNode">
        /// The where expression used to find items within this model.
        /// </param>
        /// <returns>
        /// All of the results that where found inside this model for the search expression.
        /// </returns>
        public List<ISearchResult> FindAll(IAstNode astNode)
        {
            // A node that isn't a query, or a query with no where clause, yields an empty list.
            SearchQuery searchQuery = astNode as SearchQuery;
            if (searchQuery?.WhereExpression == null)
            {
                return new List<ISearchResult>();
            }

            List<ISearchResult> results = new List<ISearchResult>();
            foreach (Identifier searchSpace in searchQuery.SearchSpaces)
            {
                // Only search spaces whose name ends in "lines" (case-sensitive) are searched.
                // Each such space scans every line again, so two of them report a matching line
                // twice.
                if (searchSpace.Symbol.Name.EndsWith("lines"))
                {
                    foreach (ILine line in this.Lines)
                    {
                        // The line itself is passed as the term evaluator, so terms resolve
                        // against line properties, not this conversation's.
                        bool isResult = this.Evaluate(searchQuery.WhereExpression, line);
                        if (isResult)
                        {
                            results.Add(SearchResultLineItem.Create(line));
                        }
                    }
                } 
            }

            return results;
        }

        /// <summary>
        /// Generates all the filenames for the conversation lines if they are not manually
        /// set and have not already been generated.
        /// </summary>
        public void GenerateFilenames()
        {
            FilenameGenerator.Generate(this);
        }

        /// <summary>
        /// Gets the index into this conversation for the specified line.
        /// </summary>
        /// <param name="line">The line to get the index for.</param>
        /// <returns>
        /// The index into this conversation for the specified line if it exists; otherwise -1.
        /// </returns>
        public int GetLineIndex(ILine line)
        {
            return this._lines.IndexOf(line);
        }

        /// <summary>
        /// Moves the specified line from its current index into the specified new index.
        /// </summary>
        /// <param name="line">
        /// The line to move.
        /// </param>
        /// <param name="newIndex">
        /// The new index that the specified line should be moved to.
        /// </param>
        public void MoveLine(ILine line, int newIndex)
        {
            // The batch makes the remove and insert one undo step. newIndex counts positions after
            // the removal, so moving the first of [a, b, c] to 2 gives [b, c, a].
            using (new UndoRedoBatch(this.UndoEngine))
            {
                this._lines.Remove(line);
                this._lines.Insert(newIndex, line);
            }
        }

        /// <summary>
        /// Moves the line at the specified index into the specified new index.
        /// </summary>
        /// <param name="oldIndex">
        /// The position of the line to move.
        /// </param>
        /// <param name="newIndex">
        /// The new index that the specified line should be moved to.
        /// </param>
        public void MoveLine(int oldIndex, int newIndex)
        {
            ILine line = this._lines[oldIndex];
            using (new UndoRedoBatch(this.UndoEngine))
            {
                // As above, newIndex applies to the list after the removal.
                this._lines.RemoveAt(oldIndex);
                this._lines.Insert(newIndex, line);
            }
        }

        /// <summary>
        /// Removes a line from this conversation.
        /// </summary>
        /// <param name="line">
        /// The line to remove from this conversation.
        /// </param>
        public void RemoveLine(ILine line)
        {
            // A line not in this conversation is ignored, and no deleted filenames are recorded
            // for it.
            int index = this._lines.IndexOf(line);
            if (index == -1)
            {
                return;
            }

            this._lines.RemoveAt(index);
            foreach (LineProjection projection in line.Projections)
            {
                string audioFilepath = projection.AudioFilepath;
                if (!string.IsNullOrWhiteSpace(audioFilepath))
                {
                    // The filename generators treat deleted filenames as used, so neither this
                    // name nor its conversation index is handed out again.
                    this.Dialogue.DeletedFilenames.Add(audioFilepath);
                }
            }
        }

        /// <summary>
        /// Removes a line from this conversation.
        /// </summary>
        /// <param name="index">
        /// The index that the line to remove is at.
        /// </param>
        public void RemoveLineAt(int index)
        {
            // Out-of-range indices are ignored with no error.
            if (index > this._lines.Count - 1 || index < 0)
            {
                return;
            }

            ILine line = this._lines[index];
            this._lines.RemoveAt(index);
            foreach (LineProjection projection in line.Projections)
            {
                string audioFilepath = projection.AudioFilepath;
                if (!string.IsNullOrWhiteSpace(audioFilepath))
                {
                    this.Dialogue.DeletedFilenames.Add(audioFilepath);
                }
            }
        }

        /// <summary>
        /// Serialised this conversation into the specified xml writer.
        /// </summary>
        /// <param name="writer">
        /// The xml writer object that will perform the serialisation.
        /// </param>
        public void Serialise(XmlWriter writer)
        {
            // A null writer writes nothing and raises no error.
            if (writer == null)
            {
                return;
            }

            writer.WriteStartElement("AudioFilepathIndex");
            writer.WriteAttributeString("value", this._audioFilepathIndex.ToString());
            writer.WriteEndElement();

            writer.WriteElementString("Category", this._category);

            writer.WriteStartElement("CutsceneSubtitles");
            // bool.ToString writes "True" or "False", which bool.TryParse reads back.
            writer.WriteAttributeString("value", this._cutsceneSubtitles.ToString());
            writer.WriteEndElement();

            writer.WriteElementString("Description", this._description);

            writer.WriteStartElement("Interruptible");
            writer.WriteAttributeString("value", this._interruptible.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsPlaceholder");
            writer.WriteAttributeString("value", this._isPlaceholder.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("AllowRepeat");
            writer.WriteAttributeString("value", this._allowRepeat.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Focus");
            writer.WriteAttributeString("value", this._focus.ToString());
            writer.WriteEndElement();

            // This lower-case name must match the ordinal comparison in Deserialise. Changing
            // either side alone drops this value on load.
            writer.WriteStartElement("dontAbortForPedDeathOrInjury");
            writer.WriteAttributeString("value", this._dontAbortForPedDeathOrInjury.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsRandom");
            writer.WriteAttributeString("value", this._isRandom.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("IsTriggeredByAnimation");
            writer.WriteAttributeString("value", this._isTriggeredByAnimation.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("LockedFilenames");
            writer.WriteAttributeString("value", this._lockedFilenames.ToString());
            writer.WriteEndElement();

            writer.WriteElementString("Root", this._root);
            // Written with "D" because Deserialise reads it with Guid.TryParseExact in that format
            // only.
            writer.WriteElementString("SubtitleType", this._subtitleType.ToString("D"));
            writer.WriteStartElement("Lines");
            foreach (ILine line in this._lines)
            {
                // Each line is wrapped in an Item element, the only child name DeserialiseLines
                // reads.
                writer.WriteStartElement("Item");
                line.Serialise(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Performs the validation of this view model and returns a validation result object
        /// containing all of the broken rules and their type.
        /// </summary>
        /// <param name="recursive">
        /// Flag indicating whether the validation should be performed recursively.
        /// </param>
        /// <returns>
        /// A validation result object containing the broken rules with this view models
        /// self validation.
        /// </returns>
        public override ValidationResult Validate(bool recursive)
        {
            ValidationResult result = new ValidationResult();
            // Root is required, at most 15 characters long, free of whitespace and unique within
            // the dialogue. Each broken rule adds one error.
            if (string.IsNullOrEmpty(this.Root))
            {
                result.AddError("Root", Resources.StringTable.RootFieldMissing);
            }
            else
            {
                if (this.Root.Length > 15)
                {
                    result.AddError("Root", Resources.StringTable.RootFieldTooLong);
                }

                // A single error is added however many whitespace characters there are.
                for (int n = 0; n < this.Root.Length; n++)
                {
                    if (char.IsWhiteSpace(this.Root[n]))
                    {
                        result.AddError("Root", Resources.StringTable.RootFieldContainsSpaces);
                        break;
                    }
                }
            }

            if (this.Dialogue != null)
            {
                // Uniqueness ignores case, so "Intro" and "INTRO" clash. Empty roots are compared
                // too, so two conversations with no root also get a not-unique error.
                foreach (Conversation conversation in this.Dialogue.Conversations)
                {
                    if (conversation == this)
                    {
                        continue;
                    }

                    if (string.Equals(conversation.Root, this.Root, StringComparison.OrdinalIgnoreCase))
                    {
                        result.AddError("Root", Resources.StringTable.RootFieldNotUnique);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">
        /// The object to compare with the current object.
        /// </param>
        /// <returns>
        /// True if the objects are equal; otherwise, False.
        /// </returns>
        protected override bool EqualsCore(IModel other)
        {
            return false;
        }

        /// <summary>
        /// Deserialises the information for this conversation from the specified xml reader.
        /// </summary>
        /// <param name="reader">
        /// The XmlReader that represents this conversation.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element holds nothing, so every field keeps its constructor default.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (string.Equals("AudioFilepathIndex", reader.Name))
                {
                    // int.TryParse leaves 0 in the field on failure, so the field is reset to -1,
                    // the unassigned value. A missing attribute makes GetAttribute return null and
                    // takes the same path.
                    if (!int.TryParse(reader.GetAttribute("value"), out this._audioFilepathIndex))
                    {
                        this._audioFilepathIndex = -1;
                    }
                }
                else if (string.Equals("Category", reader.Name))
                {
                    this._category = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("CutsceneSubtitles", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._cutsceneSubtitles))
                    {
                        this._cutsceneSubtitles = false;
                    }
                }
                else if (string.Equals("Description", reader.Name))
                {
                    this._description = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("Interruptible", reader.Name))
                {
                    // bool.TryParse leaves false on failure, so this reset is what keeps the
                    // default of true.
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._interruptible))
                    {
                        this._interruptible = true;
                    }
                }
                else if (string.Equals("IsPlaceholder", reader.Name))
                {
                    // As for Interruptible, the reset keeps the default of true.
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._isPlaceholder))
                    {
                        this._isPlaceholder = true;
                    }
                }
                else if (string.Equals("AllowRepeat", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._allowRepeat))
                    {
                        this._allowRepeat = false;
                    }
                }
                else if (string.Equals("Focus", reader.Name))
                {
                    // As for Interruptible, the reset keeps the default of true.
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._focus))
                    {
                        this._focus = true;
                    }
                }
                else if (string.Equals("dontAbortForPedDeathOrInjury", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._dontAbortForPedDeathOrInjury))
                    {
                        this._dontAbortForPedDeathOrInjury = false;
                    }
                }
                else if (string.Equals("IsRandom", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._isRandom))
                    {
                        this._isRandom = false;
                    }
                }
                else if (string.Equals("IsTriggeredByAnimation", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._isTriggeredByAnimation))
                    {
                        this._isTriggeredByAnimation = false;
                    }
                }
                else if (string.Equals("LockedFilenames", reader.Name))
                {
                    if (!bool.TryParse(reader.GetAttribute("value"), out this._lockedFilenames))
                    {
                        this._lockedFilenames = false;
                    }
                }
                else if (string.Equals("Root", reader.Name))
                {
                    this._root = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("SubtitleType", reader.Name))
                {
                    // TryParseExact leaves Guid.Empty on failure, so the configured default is
                    // restored. Only the "D" format, the one Serialise writes, is accepted.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out this._subtitleType))
                    {
                        this._subtitleType = Configurations.DefaultSubtitleTypeId;
                    }
                    continue;
                }
                else if (string.Equals("Lines", reader.Name))
                {
                    this.DeserialiseLines(reader);
                    continue;
                }
                
                // For the attribute-only elements the reader is still on the element, so Skip
                // moves past it. Unknown elements are passed over the same way.
                reader.Skip();
            }

            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Deserialises the <see cref="Lines"/> for this conversation from the specified
        /// xml reader.
        /// </summary>
        /// <param name="reader">
        /// The XmlReader that represents this conversation.
        /// </param>
        private void DeserialiseLines(XmlReader reader)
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
                    // The Line constructor must consume the whole Item element; otherwise the loop
                    // would meet the same element again.
                    this._lines.Add(new Line(reader, this, this.UndoEngine));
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
        /// Evaluates two abstract syntax tree nodes against each other with a specified
        /// operator type.
        /// </summary>
        /// <param name="left">The left hand side.</param>
        /// <param name="right">The right hand side.</param>
        /// <param name="op">The operator type.</param>
        /// <param name="evaluator"></param>
        /// <returns>
        /// True if the statement is found to be true; otherwise false.
        /// </returns>
        private bool Evaluate(IAstNode left, IAstNode right, LogicalOperatorType op, IBooleanTermEvaluator evaluator)
        {
            // The right side is skipped when the left already decides: false under And, true under
            // Or. For any other operator, the right side alone gives the result.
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

        #region Filename generification
        /// <summary>
        /// Encapsulates the filename generation strategy, depending on the Random property.
        /// </summary>
        private abstract class FilenameGenerator
        {
            #region Fields
            private readonly Conversation _conversation;
            /// <summary>
            /// Null until Generate runs. Projections must only be read from
            /// GenerateFilenamesForSetProjections, which Generate calls after filling this list.
            /// </summary>
            private List<LineProjection> _projections;
            #endregion

            #region Constructors
            protected FilenameGenerator(Conversation conversation)
            {
                _conversation = conversation;
            }
            #endregion

            #region Properties
            protected IEnumerable<LineProjection> Projections
            {
                get { return _projections; }
            }
            #endregion

            #region Interface
            /// <summary>
            /// Generates the filenames for the conversation, if it needs to have them generated.
            /// </summary>
            /// <param name="conversation">The conversation to generate the filenames for</param>
            public static void Generate(Conversation conversation)
            {
                // IsRandom chooses the naming scheme. Random conversations number variants within
                // each projection type ("_01", "_02"). Other conversations give each projection
                // its own two-letter variant code, always followed by "_01".
                if (conversation.IsRandom)
                {
                    RandomFilenameGenerator.GenerateFilenames(conversation);
                }
                else
                {
                    NonRandomFilenameGenerator.GenerateFilenames(conversation);
                }
            }
            #endregion

            #region Template Methods

            protected abstract void GenerateFilenamesForSetProjections();
            #endregion

            #region Base Methods
            /// <summary>
            /// Gets the index of the audio file for this conversation as a string
            /// </summary>
            /// <returns>Two letters from A to Z representing the audio file for this conversation.</returns>
            protected string GetConversationAudioPathCode()
            {
                return AudioFilenameHelper.CodeFromIndex(EnsureConversationHasAudioFilepathIndex());
            }

            /// <summary>
            /// Generates a character pair from an index.
            /// </summary>
            /// <param name="index">The index for which to create the audiopath string.</param>
            /// <returns>A string containing two upper case letters.</returns>
            protected static string GetAudiopathStringFromIndex(int index)
            {
                // Same mapping as AudioFilenameHelper.CodeFromIndex: 0 gives "AA" and 27 gives
                // "BB".
                const int alphabetCount = 26;
                int secondLetter = index;
                int firstLetter = 0;

                while (secondLetter > alphabetCount - 1)
                {
                    secondLetter = secondLetter - alphabetCount;
                    firstLetter++;
                }

                return (string.Empty + ((char)('A' + firstLetter))) + ((char)('A' + secondLetter));
            }

            /// <summary>
            /// An AudioFilepathIndex of -1 means unassigned. The first time a code is needed, an
            /// index is chosen and stored on the conversation, so later runs reuse the same code.
            /// </summary>
            private int EnsureConversationHasAudioFilepathIndex()
            {
                if (!HasAudioFilePathSet())
                {
                    SetAudioFilePathIndex();
                }
                return _conversation.AudioFilepathIndex;
            }

            private bool HasAudioFilePathSet()
            {
                return _conversation.AudioFilepathIndex != -1;
            }

             private void SetAudioFilePathIndex()
            {
                SetAudioFilePathIndex(GetUsedAudioFilePathIndices());
            }

            /// <summary>
            /// Picks the smallest non-negative index not taken by any conversation in the dialogue
            /// or by any deleted filename. With used indices {0, 1, 3} the conversation gets 2.
            /// Unassigned conversations give -1, and deleted paths that don't match the filename
            /// pattern also give -1, so neither blocks a candidate.
            /// </summary>
            private void SetAudioFilePathIndex(HashSet<int> usedIndices)
            {
                _conversation.AudioFilepathIndex = 0;
                while (usedIndices.Contains(_conversation.AudioFilepathIndex))
                {
                    _conversation.AudioFilepathIndex += 1;
                }
            }

            private HashSet<int> GetUsedAudioFilePathIndices()
            {
                return new HashSet<int>(GetCurrentIndices().Concat(GetDeletedIndices()));
            }

            private IEnumerable<int> GetCurrentIndices()
            {
                return _conversation.Dialogue.Conversations.Select(IndexFromConversation);
            }

            private IEnumerable<int> GetDeletedIndices()
            {
                // An index that still appears in a deleted filename is not handed out again.
                return _conversation.Dialogue.DeletedFilenames.Select(IndexFromPath);
            }

            private static int IndexFromPath(string path)
            {
                return AudioFilenameHelper.ConversationIndexFromPath(path);
            }

            private static int IndexFromConversation(Conversation conversation)
            {
                return conversation.AudioFilepathIndex;
            }

            /// <summary>
            /// Only projections whose line isn't ManualFilename and whose AudioFilepath is blank
            /// get names. When none qualify, nothing is written and the conversation is not given
            /// an audio file path index.
            /// </summary>
            protected void Generate()
            {
                SetProjectionsToBeGenerated();
                GenerateIfNecessary();
            }

            private void GenerateIfNecessary()
            {
                if (_projections.Count > 0)
                {
                    GenerateFilenamesForSetProjections();
                }
            }

            private void SetProjectionsToBeGenerated()
            {
                IEnumerable<LineProjection> projections = GetProjections();
                _projections = projections.Where(ShouldProjectionBeGenerated).ToList();
            }

            private static bool ShouldLineBeGenerated(ILine line)
            {
                return !line.ManualFilename;
            }

            private static bool ShouldProjectionBeGenerated(LineProjection projection)
            {
                return ShouldLineBeGenerated(projection.Line) && string.IsNullOrWhiteSpace(projection.AudioFilepath);
            }

            private IEnumerable<LineProjection> GetProjections()
            {
                return _conversation._lines.SelectMany(GetProjections);
            }

            private static IEnumerable<LineProjection> GetProjections(ILine line)
            {
                return line.Projections;
            }
            #endregion
        }

        /// <summary>
        /// Encapsulates family of calls for generating random audio filenames
        /// </summary>
        private class RandomFilenameGenerator : FilenameGenerator
        {
            #region ProjectionSet
            private class ProjectionSet
            {
                private readonly List<LineProjection> _projections;
                private string _audioFilePathCode;

                public ProjectionSet()
                {
                    _projections = new List<LineProjection>();
                    _audioFilePathCode = null;
                }

                public string AudioFilePathCode
                {
                    get { return _audioFilePathCode; }
                    set { _audioFilePathCode = value; }
                }

                public void Add(LineProjection projection)
                {
                    _projections.Add(projection);
                }

                public void AttemptToSetAudioPathCode()
                {
                    _audioFilePathCode = CalculateAudioPathCode();
                }

                private string CalculateAudioPathCode()
                {
                    // The first projection whose path matches the filename pattern supplies the
                    // code. If none match, the code stays null and a new one is made later.
                    return _projections.Select(GetCode).FirstOrDefault(ValidCode);
                }

                private static string GetCode(LineProjection projection)
                {
                    return AudioFilenameHelper.CodeFromPath(projection.AudioFilepath);
                }

                private static bool ValidCode(string code)
                {
                    return code != null;
                }
            }
            #endregion
            private readonly Conversation _conversation;
             private readonly Dictionary<Guid, ProjectionSet> _projectionSets;
            private readonly HashSet<string> _allAudioFilePaths;

            private RandomFilenameGenerator(Conversation conversation)
                : base(conversation)
            {
                _conversation = conversation;
                _projectionSets = new Dictionary<Guid, ProjectionSet>();
                _allAudioFilePaths = new HashSet<string>();
                // The used-name set is filled once, before any name is made, from every projection
                // path in the dialogue plus the deleted filenames. Names made in this run are
                // added to it as they are assigned.
                CollectAllAudioFilePaths();
            }

            public static void GenerateFilenames(Conversation conversation)
            {
                RandomFilenameGenerator generator = new RandomFilenameGenerator(conversation);
                generator.Generate();
            }

             protected override void GenerateFilenamesForSetProjections()
             {
                 SetupProjectionSets();
                 EnsureProjectionSetsHaveAudioFilePathCodeSet();
                 GenerateFilenames();
             }

            private void GenerateFilenames()
            {
                foreach (var kvp in _projectionSets)
                {
                    // Numbering restarts at 1 for each projection type and skips numbers already
                    // in use. If "DLG1_ABAA_01" exists, the next new projection of that type gets
                    // "DLG1_ABAA_02". The counter carries on across the projections of the set.
                    // "D2" pads to two digits, and 100 and above print with three.
                    int index = 1;
                    string audioPathCode = kvp.Value.AudioFilePathCode;
                    // Only projections picked for generation are numbered. Named or manual
                    // projections of this type keep their paths.
                    foreach (LineProjection projection in Projections.Where(p => p.ProjectionType == kvp.Key))
                    {
                        string audioPath;
                        do
                        {
                            audioPath = audioPathCode + "_" + index++.ToString("D2");
                        } while (_allAudioFilePaths.Contains(audioPath));

                        projection.AudioFilepath = audioPath;
                        _allAudioFilePaths.Add(audioPath);
                    }
                }
            }

            private void CollectAllAudioFilePaths()
            {
                _allAudioFilePaths.UnionWith(GetCurrentAudioFilePaths());
                _allAudioFilePaths.UnionWith(GetDeletedAudioFilePaths());
            }

            private  IEnumerable<string> GetCurrentAudioFilePaths()
            {
                return _conversation.Dialogue.Conversations.SelectMany(GetCurrentAudioFilePaths);
            }

            private static IEnumerable<string> GetCurrentAudioFilePaths(Conversation conversation)
            {
                return conversation.Lines.SelectMany(GetCurrentAudioFilePaths);
            }

            private static IEnumerable<string> GetCurrentAudioFilePaths(ILine line)
            {
                // Null paths are left out; empty strings are kept.
                return line.Projections.Select(p => p.AudioFilepath).Where(s => s != null);
            }

            private  IEnumerable<string> GetDeletedAudioFilePaths()
            {
                return _conversation.Dialogue.DeletedFilenames;
            }

             private void SetupProjectionSets()
             {
                 // Sets are built from every projection of each type, including ones already
                 // named. A type that already has a matching name therefore keeps that name's
                 // code, and new variants continue under it.
                 CreateProjectionSets();
                 foreach (ProjectionSet set in _projectionSets.Values)
                 {
                     set.AttemptToSetAudioPathCode();
                 }
             }

            private void CreateProjectionSets()
            {
                foreach (LineProjection projection in GetAllProjections())
                {
                    Guid type = projection.ProjectionType;
                    EnsureProjectSetForTypeExists(type).Add(projection);
                }
            }

            private IEnumerable<LineProjection> GetAllProjections()
            {
                return _conversation.Lines.SelectMany(l => l.Projections);
            }

            private ProjectionSet EnsureProjectSetForTypeExists(Guid type)
            {
                if (!_projectionSets.ContainsKey(type))
                {
                    _projectionSets.Add(type, new ProjectionSet());
                }
                return _projectionSets[type];
            }

            private void EnsureProjectionSetsHaveAudioFilePathCodeSet()
            {
                // Only sets with no existing matching name need a new code. Only then is the
                // conversation index looked up, or assigned if missing.
                SetAudioFilePathCodeIfNecessary(_projectionSets.Values.Where(MissingCode));
            }

            private static bool MissingCode(ProjectionSet set)
            {
                return set.AudioFilePathCode == null;
            }

            private void SetAudioFilePathCodeIfNecessary(IEnumerable<ProjectionSet> sets)
            {
                List<ProjectionSet> list = sets.ToList();
                if (list.Count != 0)
                {
                    SetAudioFilePathCode(list);
                }
            }

            private void SetAudioFilePathCode(List<ProjectionSet> sets)
            {
                string conversationCode = GetConversationAudioPathCode();
                foreach (ProjectionSet set in sets)
                {
                    CreateAudioFilePathCode(set, conversationCode);
                }
            }

            private void CreateAudioFilePathCode(ProjectionSet set, string conversationCode)
            {
                // Tries type codes "AA", "AB" and so on until Dialogue.Id + "_" + conversation
                // code + type code is neither in the used set nor the code of a name in it. With
                // Id "DLG1" and conversation code "AB", the first try is "DLG1_ABAA".
                for (int typeIndex = 0; !AttemptToSetAudioFilePathCodeWithIndex(set, conversationCode, typeIndex); typeIndex++)
                {
                }

                // Recording the code stops a later set in this same run from getting it too.
                _allAudioFilePaths.Add(set.AudioFilePathCode);
            }

            private bool AttemptToSetAudioFilePathCodeWithIndex(ProjectionSet set, string conversationCode, int index)
            {
                string fixedString = _conversation.Dialogue.Id + "_" + conversationCode + "{0}";
                string inGameName = AudioFilenameHelper.CodeFromIndex(index);
                set.AudioFilePathCode = string.Format(fixedString, inGameName);
                return !_allAudioFilePaths.Any(p => p == set.AudioFilePathCode || p.StartsWith(set.AudioFilePathCode + "_"));
            }
        }

        private class NonRandomFilenameGenerator : FilenameGenerator
        {
            private readonly Conversation _conversation;

            private NonRandomFilenameGenerator(Conversation conversation)
                : base(conversation)
            {
                _conversation = conversation;
            }

            public static void GenerateFilenames(Conversation conversation)
            {
                var generator = new NonRandomFilenameGenerator(conversation);
                generator.Generate();
            }

            protected override void GenerateFilenamesForSetProjections()
            {
                // Names take the form Dialogue.Id + "_" + conversation code + variant code +
                // "_01". With Id "DLG1" and conversation index 1, the first candidate is
                // "DLG1_ABAA_01".
                string conversationCode = GetConversationAudioPathCode();
                string fixedPath = _conversation.Dialogue.Id + "_" + conversationCode;
                HashSet<string> owningDialogueFilenames = _conversation.Dialogue.AllAudioFilepaths;

                foreach (LineProjection lineProjection in Projections)
                {
                    // Each projection restarts the search at variant "AA", so the lowest free
                    // variant is taken first.
                    int index = 0;
                    string audioVariantPath = GetAudiopathStringFromIndex(index);
                    string audioPath = fixedPath + audioVariantPath + "_01";

                    while (owningDialogueFilenames.Contains(audioPath))
                    {
                        index = index + 1;
                        audioVariantPath = GetAudiopathStringFromIndex(index);
                        audioPath = fixedPath + audioVariantPath + "_01";
                    }

                    lineProjection.AudioFilepath = audioPath;
                    // Adding to the local set stops the next projection in this loop from getting
                    // the same name.
                    owningDialogueFilenames.Add(audioPath);
                }
            }
        }
        #endregion

        #region AudioFilenameHelper
        private static class AudioFilenameHelper
        {
            #region Fields
            private const char A = 'A';
            private const int AlphabetCount = 26;
            private const string CodeGroupName = "Code";
            private const string ConversationIndexGroupName = "ConversationIndex";
            private const string ProjectionIndexGroupName = "ProjectionIndex";
            private static readonly Regex Regex = new Regex(FilenamePattern());
            #endregion

            #region Methods
            /// <summary>
            /// Inverse of CodeFromIndex for upper-case codes: "BA" gives 26 * 1 + 0 = 26. The code
            /// must hold at least two characters.
            /// </summary>
            private static int IndexFromCode(string code)
            {
                int firstLetter = code[0] - A;
                int secondLetter = code[1] - A;
                return (AlphabetCount * firstLetter) + secondLetter;
            }

            public static int ConversationIndexFromPath(string path)
            {
                Match match = Regex.Match(path);
                if (!match.Success)
                {
                    return -1;
                }

                return IndexFromCode(match.Groups[ConversationIndexGroupName].Value);
            }

            /// <summary>
            /// Two-letter base 26: 0 gives "AA", 25 gives "AZ", 26 gives "BA" and 27 gives "BB".
            /// Only 0 to 675 ("ZZ") keep both letters within A to Z.
            /// </summary>
            public static string CodeFromIndex(int index)
            {
                int firstLetter = 0;
                int secondLetter = index;

                while (secondLetter > AlphabetCount - 1)
                {
                    secondLetter = secondLetter - AlphabetCount;
                    firstLetter = firstLetter + 1;
                }

                string code = GetCodeLetter(firstLetter) + GetCodeLetter(secondLetter);
                return code;
            }

            public static string CodeFromPath(string path)
            {
                Match match = Regex.Match(path);
                if (!match.Success)
                {
                    return null;
                }

                // Returns the whole match, prefix included, not just the Code group. The random
                // generator appends "_" and a two-digit number to it. For "DLG1_ABCD_01" this
                // gives "DLG1_ABCD", and new names in that set become "DLG1_ABCD_02" and so on.
                return match.Value;
            }

            private static string GetCodeLetter(int index)
            {
                return new string((char)(A + index), 1);
            }

            private static string FilenamePattern()
            {
                // The pattern is anchored only at the start: letters and digits, an underscore,
                // then four letters. The first letter pair is the conversation code and the second
                // is the projection code, and anything after them is allowed. For "DLG1_ABCD_01",
                // ConversationIndex is "AB", ProjectionIndex is "CD" and the whole match is
                // "DLG1_ABCD". After string.Format, the doubled braces become the {2} quantifier.
                return string.Format(
                    @"\A[a-zA-Z0-9]+_(?<{0}>(?<{1}>[a-zA-Z]{{2}})(?<{2}>[a-zA-Z]{{2}}))",
                    CodeGroupName,
                    ConversationIndexGroupName,
                    ProjectionIndexGroupName);
            }
            #endregion
        }
        #endregion
        #endregion
    }
} // LORVIVIO.Text.Model namespace
