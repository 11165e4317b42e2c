/*
 * Contract that reduces one AST BooleanTerm to a true or false result.
 */
namespace LORVIVIO.SearchLanguage.Model
{
    public interface IBooleanTermEvaluator
    {
        bool EvaluateTerm(AST.BooleanTerm booleanTerm);
    }
}
