/*
 * Holds an ordered list of identifiers, built from a single one or from a sequence, and exposes it
 * only through enumeration, so callers cannot add or remove entries after construction.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{

    public class IdentifierList : AstNodeBase, IEnumerable<Identifier>
    {

        #region Member Data
        private readonly List<Identifier> _identifiers;
        #endregion // Member Data

        #region Constructor(s)
        public IdentifierList(IPosition position, Identifier identifier)
            : base(position)
        {
            _identifiers = new List<Identifier>();
            _identifiers.Add(identifier);
        }

        public IdentifierList(IPosition position, IEnumerable<Identifier> identifiers)
            : base(position)
        {
            // The sequence is copied into a new list, so later changes to the caller's collection
            // do not show here; a null sequence throws ArgumentNullException.
            _identifiers = new List<Identifier>(identifiers);
        }
        #endregion // Constructor(s)

        #region IEnumerable<T> Interface Methods
		public IEnumerator<Identifier> GetEnumerator()
		{
            return _identifiers.GetEnumerator();
		}

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion // IEnumerable<T> Interface Methods
    }

} // LORVIVIO.SearchLanguage.AST namespace
