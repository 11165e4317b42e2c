// Stand-in for LORVIVIO.Base.Language.LogErrorHandler (maker's framework library, not available).
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// Error handler that writes each syntax error to a log as an error; a null log drops them.
    /// </summary>
    public class LogErrorHandler : IErrorHandler
    {
        private readonly IUniversalLog _log;

        public LogErrorHandler(IUniversalLog log)
        {
            _log = log;
        }

        public void SyntaxError(ISyntaxError error)
        {
            if (null != _log)
                _log.Error("Syntax error: {0}", error);
        }
    }
}
