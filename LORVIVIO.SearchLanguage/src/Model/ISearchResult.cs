namespace LORVIVIO.SearchLanguage.Model
{
    /// <summary>
    /// The result of a search that had a valid match.
    /// </summary>
    public interface ISearchResult
    {
        /// <summary>
        /// Gets the result of the search, this is the list of results outputed as a string.
        /// </summary>
        string Text { get; }
    }
}
