/*
 * Defines two logical operator values, Or and And, for the search AST.
 */
namespace LORVIVIO.SearchLanguage.AST
{
    public enum LogicalOperatorType
    {
        Or,
        And
    }
}
