namespace LORVIVIO.Text.Model
{
    using LORVIVIO.SearchLanguage.Model;

    /// <summary>
    /// Represents a single conversation that has been found as result of a search.
    /// </summary>
    public class SearchResultConversationItem : ISearchResult
    {
        #region Fields
        /// <summary>
        /// The underlying conversation that this item represents.
        /// </summary>
        private Conversation _conversation;

        /// <summary>
        /// The description of the conversation this line belongs to.
        /// </summary>
        private string _conversationDescription;

        /// <summary>
        /// The index the conversation this line belongs to in the dialogue it's found in.
        /// </summary>
        private int _conversationIndex;

        /// <summary>
        /// The root identifier for the conversation this line belongs to.
        /// </summary>
        private string _conversationRoot;

        /// <summary>
        /// The file path of the dialogue the line was found in.
        /// </summary>
        private string _path;
        #endregion

        #region Constructor / Factory Methods
        /// <summary>
        /// Initializes a new instance of the SearchResultConversationItem class.
        /// </summary>
        private SearchResultConversationItem(Conversation conversation)
        {
            // All values are captured when the result is created and do not follow later edits.
            // The conversation must belong to a dialogue.
            this._conversation = conversation;
            // This is -1 if the conversation is not found in its dialogue's list.
            this._conversationIndex = conversation.Dialogue.Conversations.IndexOf(conversation);
            this._conversationRoot = conversation.Root;
            this._conversationDescription = conversation.Description;
            this._path = conversation.Dialogue.BaseURI;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the underlying conversation that this search result item is for.
        /// </summary>
        public Conversation Conversation
        {
            get
            {
                return this._conversation;
            }
        }

        /// <summary>
        /// Gets the description of the conversation this line belongs to.
        /// </summary>
        public string ConversationDescription
        {
            get
            {
                return this._conversationDescription;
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
                // Shown as the path followed by the root in brackets, for example "path [ROOT]".
                return this._path + " [" + this._conversationRoot + "]";
            }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Creates a new instance of the search result item by using the specified
        /// conversation object as the underlying conversation being wrapped.
        /// </summary>
        /// <param name="conversation">
        /// The underlying conversation object that the returned search result item will
        /// wrap.
        /// </param>
        /// <returns>
        /// A new instance of the search result item that wraps the specified conversation.
        /// </returns>
        internal static SearchResultConversationItem Create(Conversation conversation)
        {
            // This is the only way to construct the item, because the constructor is private.
            return new SearchResultConversationItem(conversation);
        }
        #endregion
    } // LORVIVIO.Text.Model.SearchResultConversationItem {Class}
} // LORVIVIO.Text.Model {Namespace}
