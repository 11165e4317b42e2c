/*
 * Keeps an ordered list of literal values, built from one value or from a copied sequence, and
 * exposes it read-only through enumeration.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{

    public class LiteralList : AstNodeBase, IEnumerable<ILiteralValue>
    {

        #region Member Data
        private readonly List<ILiteralValue> _literals;
        #endregion // Member Data

        #region Constructor(s)
        public LiteralList(IPosition position, ILiteralValue literal)
            : base(position)
        {
            _literals = new List<ILiteralValue>();
            // A single null literal is still added, which gives a list with one null entry.
            _literals.Add(literal);
        }

        public LiteralList(IPosition position, IEnumerable<ILiteralValue> literals)
            : base(position)
        {
            _literals = new List<ILiteralValue>(literals);
        }
        #endregion // Constructor(s)

        #region IEnumerable<T> Interface Methods
		public IEnumerator<ILiteralValue> GetEnumerator()
		{
            return _literals.GetEnumerator();
		}

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both walk the same list.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion // IEnumerable<T> Interface Methods
    }

} // LORVIVIO.SearchLanguage.AST namespace
