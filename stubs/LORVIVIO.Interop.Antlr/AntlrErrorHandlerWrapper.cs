// Stand-in for LORVIVIO.Interop.Antlr.AntlrErrorHandlerWrapper (maker's ANTLR glue library, not available).
using Antlr4.Runtime;
using LORVIVIO.Base.Language;

namespace LORVIVIO.Interop.Antlr
{
    /// <summary>
    /// ANTLR error listener that hands each syntax error on to an IErrorHandler.
    /// </summary>
    public class AntlrErrorHandlerWrapper : IAntlrErrorListener<IToken>
    {
        private readonly IErrorHandler _handler;

        public AntlrErrorHandlerWrapper(IErrorHandler handler)
        {
            _handler = handler;
        }

        public void SyntaxError(IRecognizer recognizer, IToken offendingSymbol, int line,
            int charPositionInLine, string msg, RecognitionException e)
        {
            _handler.SyntaxError(new SyntaxError(new AntlrPosition(offendingSymbol), msg));
        }
    }
}
