using System;

namespace LORVIVIO.SearchLanguage
{
    /// <summary>
    /// Kinds of symbol a search query can name: an object, one of its properties, a method call on
    /// it, or a whole search space.
    /// </summary>
    public enum SearchSymbolType
    {
        /// <summary>
        /// This represents an object symbol.
        /// </summary>
        Object,

        /// <summary>
        /// This represents a property symbol.
        /// </summary>
        Property,

        /// <summary>
        /// This represents a method call symbol.
        /// </summary>
        MethodCall,

        /// <summary>
        /// This represents a search space symbol.
        /// </summary>
        SearchSpace
    }
}
