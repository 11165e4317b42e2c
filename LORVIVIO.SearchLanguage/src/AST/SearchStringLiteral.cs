/*
 * Search node that wraps a single expression of any AST node type, with no check on its kind and
 * no check for null.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class SearchStringLiteral : SearchBase
    {
        #region Constructor(s)
        public SearchStringLiteral(IPosition position, IAstNode expr)
            : base(position)
        {
            this.Expression = expr;
        }
        #endregion // Constructor(s)

        #region Properties
        public IAstNode Expression { get; private set; }
        #endregion // Properties
    }
}
