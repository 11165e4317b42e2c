namespace LORVIVIO.Text.Model
{
    using LORVIVIO.SearchLanguage.Model;

    /// <summary>
    /// Represents a single dialogue that has been found as result of a search.
    /// </summary>
    public class SearchResultDialogueItem : ISearchResult
    {
        #region Fields
        /// <summary>
        /// The underlying dialogue that this item represents.
        /// </summary>
        private Dialogue _dialogue;

        /// <summary>
        /// The full file path of the dialogue the user found.
        /// </summary>
        private string _path;
        #endregion

        #region Constructor / Factory Methods
        /// <summary>
        /// Initializes a new instance of the SearchResultDialogueItem class.
        /// </summary>
        private SearchResultDialogueItem(Dialogue dialogue)
        {
            // The path is captured once, so a later change to BaseURI is not reflected here.
            this._dialogue = dialogue;
            this._path = dialogue.BaseURI;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the underlying dialogue that this search result item is for.
        /// </summary>
        public Dialogue Dialogue
        {
            get
            {
                return this._dialogue;
            }
        }

        /// <summary>
        /// Gets the full file path of the dialogue the user found.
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
                // A dialogue result is shown as its file path alone.
                return this._path;
            }
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Creates a new instance of the search result item by using the specified dialogue
        /// object as the underlying dialogue being wrapped.
        /// </summary>
        /// <param name="dialogue">
        /// The underlying dialogue object that the returned search result item will wrap.
        /// </param>
        /// <returns>
        /// A new instance of the search result item that wraps the specified dialogue.
        /// </returns>
        internal static SearchResultDialogueItem Create(Dialogue dialogue)
        {
            return new SearchResultDialogueItem(dialogue);
        }
        #endregion
    } // LORVIVIO.Text.Model.SearchResultDialogueItem {Class}
} // LORVIVIO.Text.Model {Namespace}
