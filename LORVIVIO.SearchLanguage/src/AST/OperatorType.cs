/*
 * Defines seven comparison kinds for the AST: equality, ordering, pattern matching and string
 * containment.
 */
namespace LORVIVIO.SearchLanguage.AST
{
    public enum OperatorType
    {
        Equals,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Matches,
        StringContains,
    }
} 
