/*
 * Query node holding one identifier and a list of search-space identifiers, with no filter;
 * neither one is checked for null, and SearchQuery extends this with a where expression.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class SearchAll : SearchBase
    {
        #region Constructor(s)
        public SearchAll(IPosition position, Identifier identifier, IdentifierList spaces)
            : base(position)
        {
            this.ObjectIdentifier = identifier;
            this.SearchSpaces = spaces;
        }
        #endregion // Constructor(s)

        #region Properties
        public Identifier ObjectIdentifier { get; private set; }

        public IdentifierList SearchSpaces { get; private set; }
        #endregion // Properties
    }
}
