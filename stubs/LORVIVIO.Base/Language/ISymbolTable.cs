// Stand-in for LORVIVIO.Base.Language.ISymbolTable<T> (maker's framework library, not available).
using System;

namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// A table mapping symbols to values.
    /// </summary>
    public interface ISymbolTable<T>
    {
        void Add(T sym, Object value);

        void Remove(T sym);

        Object Lookup(T sym);

        bool IsDefined(T sym);
    }
}
