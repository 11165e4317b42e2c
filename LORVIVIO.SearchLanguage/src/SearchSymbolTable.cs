using System;
using System.Collections.Generic;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage
{

    /// <summary>
    /// A flat table with a single scope. Keys compare by SearchSymbol reference, so two symbols
    /// with the same name are separate entries.
    /// </summary>
    public class SearchSymbolTable : ISymbolTable<SearchSymbol>
    {

        #region Member Data
        /// <summary>
        /// Values are untyped, and null values are allowed.
        /// </summary>
        private IDictionary<SearchSymbol, Object> _symbols;
        #endregion // Member Data

        #region Constructor(s)
        public SearchSymbolTable()
        {
            _symbols = new Dictionary<SearchSymbol, Object>();
        }
        #endregion // Constructor(s)

        #region ISymbolTable Interface Methods
        /// <summary>
        /// Add a new symbol to the table.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// When symbol has already been defined for the current scope.
        /// </exception>
        public void Add(SearchSymbol sym, Object value)
        {
            // The check is made first so that a duplicate produces a message naming the symbol. A
            // null sym throws ArgumentNullException from the dictionary.
            if (_symbols.ContainsKey(sym))
            {
                throw (new ArgumentException(String.Format("Symbol {0} already defined.", sym.Name)));
            }
            else
            {
                _symbols.Add(sym, value);
            }
        }

        /// <exception cref="System.ArgumentException">
        /// When symbol has not been defined for the current scope.
        /// </exception>
        public void Remove(SearchSymbol sym)
        {
            // Removing an undefined symbol throws rather than being ignored. Use IsDefined first
            // when the symbol may be absent.
            if (!_symbols.ContainsKey(sym))
            {
                throw (new ArgumentException(String.Format("Cannot remove.  Symbol {0} not defined.", sym.Name)));
            }
            else
            {
                _symbols.Remove(sym);
            }
        }

        /// <exception cref="System.ArgumentException">
        /// When symbol has not been defined for the current scope.
        /// </exception>
        public Object Lookup(SearchSymbol sym)
        {
            // Lookup throws rather than returning null, because null is a legal stored value and
            // could not signal absence.
            if (!_symbols.ContainsKey(sym))
            {
                throw (new ArgumentException(String.Format("Cannot lookup.  Symbol {0} not defined.", sym.Name)));
            }

            return _symbols[sym];
        }

        public bool IsDefined(SearchSymbol sym)
        {
            return _symbols.ContainsKey(sym);
        }
        #endregion // ISymbolTable Interface Methods
    }

} // LORVIVIO.SearchLanguage namespace
