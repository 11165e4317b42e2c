/*
 * Immutable pair of a name and a symbol type; it defines no equality, so a dictionary keyed on it,
 * such as SearchSymbolTable's, matches only the same instance.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage
{
    
    public class SearchSymbol : ISymbol<SearchSymbolType>
    {

        public SearchSymbol(string name, SearchSymbolType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public SearchSymbolType Type { get; private set; }
    }

} // LORVIVIO.SearchLanguage namespace
