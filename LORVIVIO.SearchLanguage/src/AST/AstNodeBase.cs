/*
 * Base for the syntax-tree nodes here: it stores the source position given at construction, and
 * subclasses cannot change it later.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public abstract class AstNodeBase : IAstNode
    {
        #region Constructor(s)
        protected AstNodeBase(IPosition position)
        {
            this.Position = position;
        }
        #endregion // Constructor(s)

        #region Properties
        public IPosition Position { get; private set; }
        #endregion // Properties
    }
}
