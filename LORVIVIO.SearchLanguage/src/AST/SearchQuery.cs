/*
 * Adds a required where expression to SearchAll's identifier and search spaces; a null where
 * throws ArgumentNullException after the base constructor has already run.
 */
using System;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class SearchQuery : SearchAll
    {
        #region Constructor(s)
        public SearchQuery(IPosition position, 
            Identifier identifier, IdentifierList spaces, 
            IAstNode where)
            : base(position, identifier, spaces)
        {
            if (null == where)
                throw new ArgumentNullException("where");

            this.WhereExpression = where;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Typed IAstNode, so a node of any kind may be stored here.
        /// </summary>
        public IAstNode WhereExpression { get; private set; }
        #endregion // Properties
    }
}
