using LORVIVIO.Base.Language;
using LORVIVIO.SearchLanguage.Model;

namespace LORVIVIO.SearchLanguage.AST
{
    /// <summary>
    /// Abstract base class for all Search queries.
    /// </summary>
    public abstract class SearchBase : AstNodeBase
    {
        #region Constructor(s)
        /// <summary>
        /// The root type returned in SearchParserResult.Query.
        /// </summary>
        protected SearchBase(IPosition position)
            : base(position)
        {
        }
        #endregion // Constructor(s)
    }
}
