using System.Collections.Generic;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.Model
{
    /// <summary>
    /// Defines a search space that implements this interface.
    /// </summary>
    public interface ISearchable
    {
        /// <summary>
        /// Finds all results in the search space for the given AST node.
        /// </summary>
        List<ISearchResult> FindAll(IAstNode astNode);
    }
}
