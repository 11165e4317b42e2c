// Stand-in for LORVIVIO.Base.Language.IErrorHandler (maker's framework library, not available).
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// Receives the syntax errors a parser reports.
    /// </summary>
    public interface IErrorHandler
    {
        void SyntaxError(ISyntaxError error);
    }
}
