/*
 * Wraps one SearchSymbol with its source position so that a name can sit in the tree; the symbol
 * is stored as given, even when it is null.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{

    public class Identifier : AstNodeBase
    {

        #region Constructor(s)
        public Identifier(IPosition position, SearchSymbol symbol)
            : base(position)
        {
            this.Symbol = symbol;
        }
        #endregion // Constructor(s)

        #region Properties
        public SearchSymbol Symbol { get; private set; }
        #endregion // Properties
    }

} // LORVIVIO.SearchLanguage.AST namespace
