/*
 * Tests the LORVIVIO search language. It covers parsing FIND queries into search spaces and a
 * where-expression tree, parsing plain string searches, and reporting syntax errors to an error
 * handler or a log. It also covers evaluating single terms on strings and booleans, and the symbol
 * table. Most tests go through Parse, which uses a fresh SearchLanguage and StoreErrorHandler for
 * each query, or ParseTerm, which wraps a condition in a fixed FIND query and returns its single
 * term.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Language;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.SearchLanguage;
using LORVIVIO.SearchLanguage.AST;
using LORVIVIO.SearchLanguage.Model;
using Xunit;

namespace Tests.LORVIVIOSearchLanguage
{
    public class SearchLanguageTests
    {
        /// <summary>
        /// Formats each error message with its arguments and keeps it, so a test can check what the
        /// parser sent to the log.
        /// </summary>
        private class ListLog : IUniversalLog
        {
            public readonly List<string> Errors = new List<string>();

            public void Error(string message, params object[] args)
            {
                Errors.Add(String.Format(message, args));
            }
        }

        private static SearchParserResult Parse(string query)
        {
            return new LORVIVIO.SearchLanguage.SearchLanguage().Parse(query, new StoreErrorHandler());
        }

        private static BooleanTerm ParseTerm(string condition)
        {
            // The wrapper makes a complete query. The test then requires no syntax errors and a
            // where part that is a single BooleanTerm rather than a composite.
            SearchParserResult result = Parse("FIND Line FROM Lines WHERE " + condition);
            Assert.Empty(result.SyntaxErrors);
            return Assert.IsType<BooleanTerm>(((SearchQuery)result.Query).WhereExpression);
        }

        [Fact]
        public void Parse_FindQuery_BuildsSpacesAndWhereTree()
        {
            // The query has two search spaces, NOT, AND, CONTAINS, OR and a parenthesized MATCHES
            // with a regex literal.
            SearchParserResult result = Parse(
                "FIND Line FROM Dialogue.Conversations.Lines, Other WHERE NOT Line.Recorded AND " +
                "Line.Character.Name CONTAINS \"Bob\" OR (Line.Filename MATCHES /^a\\/b[0-9]+$/)");

            Assert.Empty(result.SyntaxErrors);
            SearchQuery query = Assert.IsType<SearchQuery>(result.Query);
            Assert.Equal("Line", query.ObjectIdentifier.Symbol.Name);
            // A dotted path stays one symbol name.
            Assert.Equal(new[] { "Dialogue.Conversations.Lines", "Other" }, query.SearchSpaces.Select(i => i.Symbol.Name));
            Assert.All(query.SearchSpaces, i => Assert.Equal(SearchSymbolType.SearchSpace, i.Symbol.Type));

            // NOT on a bare property becomes "== FALSE"; the chain nests to the right.
            BooleanCompositeExpression and = Assert.IsType<BooleanCompositeExpression>(query.WhereExpression);
            Assert.Equal(LogicalOperatorType.And, and.Operator);
            Assert.Equal("Line.Recorded", and.Term.ObjectProperty.ToString());
            Assert.False(and.Term.Invert);
            Assert.Equal(OperatorType.Equals, and.Term.Operation);
            Assert.False(Assert.IsType<LiteralValue<bool>>(and.Term.Literal).Value);

            // The OR node is the AND's right side and holds the CONTAINS term and the MATCHES
            // term.
            BooleanCompositeExpression or = Assert.IsType<BooleanCompositeExpression>(and.Expression);
            Assert.Equal(LogicalOperatorType.Or, or.Operator);
            // The property name leaves out the leading object identifier "Line.".
            Assert.Equal("Character.Name", or.Term.ObjectProperty.Property.Name);
            Assert.Equal(OperatorType.StringContains, or.Term.Operation);
            Assert.Equal("Bob", Assert.IsType<LiteralValue<string>>(or.Term.Literal).Value);

            BooleanTerm matches = Assert.IsType<BooleanTerm>(or.Expression);
            Assert.Equal(OperatorType.Matches, matches.Operation);
            // The escaped slash in /^a\/b[0-9]+$/ matches "/", and [0-9]+ needs at least one
            // digit, so "a/b12" matches and "a/b" does not.
            Regex regex = Assert.IsType<LiteralValue<Regex>>(matches.Literal).Value;
            Assert.Matches(regex, "a/b12");
            Assert.DoesNotMatch(regex, "a/b");
        }

        [Fact]
        public void Parse_BareProperty_IsEqualsTrue()
        {
            BooleanTerm term = ParseTerm("Line.Fallback");

            Assert.Equal("Fallback", term.ObjectProperty.Property.Name);
            Assert.Equal(OperatorType.Equals, term.Operation);
            Assert.True(Assert.IsType<LiteralValue<bool>>(term.Literal).Value);
        }

        [Theory]
        [InlineData("NOT Line.Take == 12", OperatorType.Equals, true, 12)]
        [InlineData("Line.Take < -30", OperatorType.LessThan, false, -30)]
        [InlineData("Line.Take <= 1.5", OperatorType.LessThanOrEqual, false, 1.5f)]
        [InlineData("Line.Take > \"x y\"", OperatorType.GreaterThan, false, "x y")]
        [InlineData("Line.Take >= TRUE", OperatorType.GreaterThanOrEqual, false, true)]
        [InlineData("NOT NOT Line.Take == FALSE", OperatorType.Equals, true, false)]
        public void Parse_Comparison_SetsOperatorAndTypedLiteral(string condition, OperatorType op, bool invert, object value)
        {
            // Numbers read the same under a culture whose decimal separator is a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            BooleanTerm term;
            // The finally restores the culture even if parsing throws, so other tests are not left
            // under de-DE.
            try
            {
                term = ParseTerm(condition);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(op, term.Operation);
            Assert.Equal(invert, term.Invert);
            // dynamic reaches Value on whichever LiteralValue<T> was built. Boxing lets Equal
            // compare type as well as value, so 12 must come back as int and 1.5 as float.
            dynamic literal = term.Literal;
            Assert.Equal(value, (object)literal.Value);
        }

        [Fact]
        public void Parse_PlainStrings_BuildsStringLiteralQuery()
        {
            // Adjacent strings join with AND, and OR joins explicitly. The parenthesized "bang"
            // ends the chain as a bare literal.
            SearchParserResult result = Parse("\"gun\" \"shot\" OR (\"bang\")");

            Assert.Empty(result.SyntaxErrors);
            SearchStringLiteral query = Assert.IsType<SearchStringLiteral>(result.Query);
            StringLiteralExpression first = Assert.IsType<StringLiteralExpression>(query.Expression);
            Assert.Equal("gun", first.Literal.Value);
            Assert.Equal(LogicalOperatorType.And, first.Operator);
            StringLiteralExpression second = Assert.IsType<StringLiteralExpression>(first.Expression);
            Assert.Equal("shot", second.Literal.Value);
            Assert.Equal(LogicalOperatorType.Or, second.Operator);
            Assert.Equal("bang", Assert.IsType<LiteralValue<string>>(second.Expression).Value);
        }

        [Fact]
        public void Parse_Stream_WithoutWhere_GivesSearchAll()
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes("FIND Conversation FROM Dialogue")))
            {
                // Parse also accepts a stream; the query text here is UTF-8 bytes.
                SearchParserResult result = new LORVIVIO.SearchLanguage.SearchLanguage().Parse(stream, new StoreErrorHandler());

                Assert.Empty(result.SyntaxErrors);
                // Without a WHERE clause the result is SearchAll rather than SearchQuery.
                SearchAll query = Assert.IsType<SearchAll>(result.Query);
                Assert.Equal("Conversation", query.ObjectIdentifier.Symbol.Name);
                Assert.Equal("Dialogue", query.SearchSpaces.Single().Symbol.Name);
            }
        }

        [Fact]
        public void Parse_SyntaxError_ReachesHandlerLogAndResult()
        {
            StoreErrorHandler handler = new StoreErrorHandler();
            ListLog log = new ListLog();
            LORVIVIO.SearchLanguage.SearchLanguage language = new LORVIVIO.SearchLanguage.SearchLanguage();

            // "FIND Line Lines" has no FROM. The same text is parsed twice, once with a handler
            // and once with a log.
            SearchParserResult handled = language.Parse("FIND Line Lines", handler);
            SearchParserResult logged = language.Parse("FIND Line Lines", log);

            ISyntaxError error = Assert.Single(handled.SyntaxErrors);
            Assert.Equal(error.Message, Assert.Single(handler.SyntaxErrors).Message);
            Assert.Equal(1, error.Position.Line);
            // A query with a syntax error yields no query object.
            Assert.Null(handled.Query);
            Assert.Single(logged.SyntaxErrors);
            // The logged text contains the error message, possibly with more around it.
            Assert.Contains(error.Message, Assert.Single(log.Errors));
        }

        [Fact]
        public void Evaluate_PrimitiveTerms()
        {
            // StringContains is case-sensitive: "lo w" is found but "hello" is not. Equals needs
            // the whole string.
            Assert.True("Hello world".Evaluate(new LiteralValue<string>(null, "lo w"), OperatorType.StringContains));
            Assert.False("Hello world".Evaluate(new LiteralValue<string>(null, "hello"), OperatorType.StringContains));
            Assert.False("Hello world".Evaluate(new LiteralValue<string>(null, "lo w"), OperatorType.Equals));

            LiteralValue<Regex> regex = new LiteralValue<Regex>(null, new Regex("^H.*d$"));
            Assert.True("Hello world".Evaluate(regex, OperatorType.Matches));
            Assert.False("Hello".Evaluate(regex, OperatorType.Matches));
            // A null string never matches a regex.
            Assert.False(((string)null).Evaluate(regex, OperatorType.Matches));

            Assert.True(true.Evaluate(new LiteralValue<bool>(null, true), OperatorType.Equals));
            Assert.False(true.Evaluate(new LiteralValue<bool>(null, false), OperatorType.Equals));
            // GreaterThan on true against true gives false.
            Assert.False(true.Evaluate(new LiteralValue<bool>(null, true), OperatorType.GreaterThan));
        }

        [Fact]
        public void SymbolTable_AddLookupRemove()
        {
            SearchSymbolTable table = new SearchSymbolTable();
            SearchSymbol line = new SearchSymbol("Line", SearchSymbolType.Object);
            SearchSymbol sameName = new SearchSymbol("Line", SearchSymbolType.Object);

            table.Add(line, 42);

            // Lookup returns the value stored by Add.
            Assert.Equal(42, table.Lookup(line));
            // Symbols are not found by name and type: a second symbol with the same values counts
            // as undefined.
            Assert.False(table.IsDefined(sameName));
            // Adding a symbol twice throws, as do Lookup and Remove after the symbol has been
            // removed.
            Assert.Throws<ArgumentException>(() => table.Add(line, 1));
            table.Remove(line);
            Assert.False(table.IsDefined(line));
            Assert.Throws<ArgumentException>(() => table.Lookup(line));
            Assert.Throws<ArgumentException>(() => table.Remove(line));
        }
    }
}
