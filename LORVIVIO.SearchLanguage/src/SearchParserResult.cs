using System.Collections.Generic;
using LORVIVIO.Base.Language;
using LORVIVIO.SearchLanguage.AST;

namespace LORVIVIO.SearchLanguage
{

    /// <summary>
    /// Search language parser result object class.  Holds the root AST node and
    /// the list of syntax errors that occurred during parsing.
    /// </summary>
    public class SearchParserResult
    {

        /// <summary>
        /// Initialises a new instance of the <see cref="LORVIVIO.SearchLanguage.SearchParserResult"/> class.
        /// </summary>
        /// <param name="query">
        /// Abstract syntax tree (AST) root node.
        /// </param>
        /// <param name="syntaxErrors">
        /// Sequence of syntax errors that occurred during parsing.
        /// </param>
        public SearchParserResult(SearchBase query, IEnumerable<ISyntaxError> syntaxErrors)
        {
            // Query may be null when parsing failed.
            Query = query;
            // The errors are copied into a new list, so later changes to the source sequence do
            // not affect this result. A null sequence throws ArgumentNullException.
            SyntaxErrors = new List<ISyntaxError>(syntaxErrors);
        }

        /// <summary>
        /// Abstract Syntax Tree.
        /// </summary>
        public SearchBase Query { get; private set; }

        /// <summary>
        /// Sequence of syntax errors encountered when parsing.
        /// </summary>
        public IEnumerable<ISyntaxError> SyntaxErrors { get; private set; }
    }

} // LORVIVIO.SearchLanguage namespace
