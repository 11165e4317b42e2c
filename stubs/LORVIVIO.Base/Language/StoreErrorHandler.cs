// Stand-in for LORVIVIO.Base.Language.StoreErrorHandler (maker's framework library, not available).
using System.Collections.Generic;

namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// Error handler that keeps every reported syntax error.
    /// </summary>
    public class StoreErrorHandler : IErrorHandler
    {
        private readonly List<ISyntaxError> _syntaxErrors = new List<ISyntaxError>();

        /// <summary>
        /// Errors reported so far, in order.
        /// </summary>
        public IEnumerable<ISyntaxError> SyntaxErrors
        {
            get { return _syntaxErrors; }
        }

        public void SyntaxError(ISyntaxError error)
        {
            _syntaxErrors.Add(error);
        }
    }
}
