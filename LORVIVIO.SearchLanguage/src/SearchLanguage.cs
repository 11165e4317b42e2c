using System.IO;
using LORVIVIO.Base.Language;
using Antlr4.Runtime;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Interop.Antlr;
using LORVIVIO.SearchLanguage.Antlr;

namespace LORVIVIO.SearchLanguage
{

    /// <summary>
    /// Search language parser entry point.
    /// </summary>
    public class SearchLanguage
    {
        
        /// <summary>
        /// Parses the specified search expression.
        /// </summary>
        public SearchParserResult Parse(string expression)
        {
            // A null handler leaves the parser's default error listeners in place, so errors still
            // reach the ANTLR console listener.
            return Parse(new AntlrInputStream(expression), null);
        }

        /// <summary>
        /// Parses the specified search expression, reporting errors to the log.
        /// </summary>
        public SearchParserResult Parse(string expression, IUniversalLog log)
        {
            // The log is wrapped as a handler so that all the string overloads share one parsing
            // path.
            return Parse(expression, new LogErrorHandler(log));
        }

        /// <summary>
        /// Parses the specified search expression, reporting errors to the handler.
        /// </summary>
        public SearchParserResult Parse(string expression, IErrorHandler handler)
        {
            return Parse(new AntlrInputStream(expression), handler);
        }

        /// <summary>
        /// Parses the search expression read from the stream.
        /// </summary>
        public SearchParserResult Parse(Stream stream)
        {
            return Parse(new AntlrInputStream(stream), null);
        }

        /// <summary>
        /// Parses the search expression read from the stream, reporting errors to the log.
        /// </summary>
        public SearchParserResult Parse(Stream stream, IUniversalLog log)
        {
            // The handler is built before the stream is read; both are handed to the shared
            // private overload.
            LogErrorHandler handler = new LogErrorHandler(log);
            AntlrInputStream inputStream = new AntlrInputStream(stream);
            return Parse(inputStream, handler);
        }

        /// <summary>
        /// Parses the search expression read from the stream, reporting errors to the handler.
        /// </summary>
        public SearchParserResult Parse(Stream stream, IErrorHandler handler)
        {
            return Parse(new AntlrInputStream(stream), handler);
        }

        /// <summary>
        /// All public overloads end here. Errors are still collected into the result whether or not
        /// a handler is supplied.
        /// </summary>
        private SearchParserResult Parse(AntlrInputStream stream, IErrorHandler handler)
        {
            SearchLanguageLexer lexer = new SearchLanguageLexer(stream);
            CommonTokenStream tokenStream = new CommonTokenStream(lexer);
            SearchLanguageParser parser = new SearchLanguageParser(tokenStream);
            // Only the AST built by grammar actions is needed, so ANTLR parse tree nodes are not
            // kept.
            parser.BuildParseTree = false;
            if (handler != null)
            {
                // A supplied handler replaces the default listeners rather than adding to them, so
                // errors are not printed to the console as well.
                parser.RemoveErrorListeners();
                parser.AddErrorListener(new AntlrErrorHandlerWrapper(handler));
            }

            // This listener is added after the optional handler in every case, so the result
            // always carries its own error list.
            StoreErrorHandler storeErrors = new StoreErrorHandler();
            parser.AddErrorListener(new AntlrErrorHandlerWrapper(storeErrors));
            // The query rule is parsed eagerly here. Its q value can be incomplete when syntax
            // errors occurred, so callers should check SyntaxErrors.
            return new SearchParserResult(parser.query().q, storeErrors.SyntaxErrors);
        }

    }

} // LORVIVIO.SearchLanguage namespace
