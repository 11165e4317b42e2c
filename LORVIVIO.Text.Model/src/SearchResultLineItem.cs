namespace LORVIVIO.Text.Model
{
    using LORVIVIO.SearchLanguage.Model;

    /// <summary>
    /// Represents a single line that has been found as result of a search.
    /// </summary>
    public class SearchResultLineItem : ISearchResult
    {
        #region Fields
        /// <summary>
        /// The underlying line that this item represents.
        /// </summary>
        private ILine _line;

        /// <summary>
        /// The audio filepath of the line this object represents.
        /// </summary>
        private string _audioFilepath;

        /// <summary>
        /// The index the conversation this line belongs to in the dialogue it's found in.
        /// </summary>
        private int _conversationIndex;

        /// <summary>
        /// The root identifier for the conversation this line belongs to.
        /// </summary>
        private string _conversationRoot;

        /// <summary>
        /// The full dialogue for the line this object represents.
        /// </summary>
        private string _lineDialogue;

        /// <summary>
        /// The index the line this search results represents has within the conversation it
        /// belongs to.
        /// </summary>
        private int _lineIndex;

        /// <summary>
        /// The file path of the dialogue the line was found in.
        /// </summary>
        private string _path;
        #endregion

        #region Constructor / Factory Methods
        /// <summary>
        /// Initializes a new instance of the SearchResultLineItem class.
        /// </summary>
        private SearchResultLineItem(ILine line)
        {
            // Values are snapshotted when the result is created. The line must belong to a
            // conversation that belongs to a dialogue.
            this._audioFilepath = line.AudioFilepath;
            // Either index is -1 if the item is not found in its parent list.
            this._conversationIndex = line.Conversation.Dialogue.Conversations.IndexOf(line.Conversation);
            this._conversationRoot = line.Conversation.Root;
            this._lineIndex = line.Conversation.Lines.IndexOf(line);
            this._path = line.Conversation.Dialogue.BaseURI;
            this._lineDialogue = line.Dialogue;
            this._line = line;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the audio filepath of the line this object represents.
        /// </summary>
        public string AudioFilepath
        {
            get
            {
                return this._audioFilepath;
            }
        }

        /// <summary>
        /// Gets the index the conversation this line belongs to in the dialogue it's found
        /// in.
        /// </summary>
        public int ConversationIndex
        {
            get
            {
                return this._conversationIndex;
            }
        }

        /// <summary>
        /// Gets the root identifier for the conversation this line belongs to.
        /// </summary>
        public string ConversationRoot
        {
            get
            {
                return this._conversationRoot;
            }
        }

        /// <summary>
        /// Gets the underlying line that this search result item is for.
        /// </summary>
        public ILine Line
        {
            get
            {
                return this._line;
            }
        }

        /// <summary>
        /// Gets the full dialogue for the line this object represents.
        /// </summary>
        public string LineDialogue
        {
            get
            {
                return this._lineDialogue;
            }
        }

        /// <summary>
        /// Gets the index the line this search results represents has within the
        /// conversation it belongs to.
        /// </summary>
        public int LineIndex
        {
            get
            {
                return this._lineIndex;
            }
        }

        /// <summary>
        /// Gets the file path of the dialogue the line was found in.
        /// </summary>
        public string Path
        {
            get
            {
                return this._path;
            }
        }

        /// <summary>
        /// Gets the text that should be show to the user for this search result.
        /// </summary>
        public string Text
        {
            get
            {
                // Shown as the path, the conversation root in brackets, then the audio file name,
                // for example "path [ROOT].file".
                return this._path + " [" + this.ConversationRoot + "]." + this.AudioFilepath;
            }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Creates a new instance of the search result item by using the specified line
        /// object as the underlying line being wrapped.
        /// </summary>
        /// <param name="line">
        /// The underlying line object that the returned search result item will wrap.
        /// </param>
        /// <returns>
        /// A new instance of the search result item that wraps the specified line.
        /// </returns>
        internal static SearchResultLineItem Create(ILine line)
        {
            return new SearchResultLineItem(line);
        }
        #endregion
    } // LORVIVIO.Text.Model.SearchResultLineItem {Class}
} // LORVIVIO.Text.Model {Namespace}
