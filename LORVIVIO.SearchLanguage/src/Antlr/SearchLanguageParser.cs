using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;

using LORVIVIO.Base.Language;
using LORVIVIO.Interop.Antlr;
using LORVIVIO.SearchLanguage.AST;

namespace LORVIVIO.SearchLanguage.Antlr {
/// <summary>
/// Parser for the search language grammar; builds the query syntax tree
/// while parsing.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.5.3")]
[System.CLSCompliant(false)]
public class SearchLanguageParser : Parser
{
    #region Constants
    public const int
        FIND = 1, FROM = 2, WHERE = 3, AND = 4, OR = 5, NOT = 6, EQUALITY = 7,
        LT = 8, LTEQ = 9, GT = 10, GTEQ = 11, LPAREN = 12, RPAREN = 13,
        COMMA = 14, PERIOD = 15, CONTAINS = 16, MATCHES = 17, IDENTIFIER = 18,
        IDENTIFIER_NONDIGIT = 19, DIGIT = 20, IntegerLiteral = 21,
        FloatLiteral = 22, TrueValue = 23, FalseValue = 24,
        RegularExpressionLiteral = 25, RegularExpressionEscape = 26,
        StringLiteral = 27;
    public const int
        RULE_query = 0, RULE_string_literal_expression = 1, RULE_find_query = 2,
        RULE_object_identifier = 3, RULE_search_spaces = 4,
        RULE_search_space_identifier = 5, RULE_search_condition = 6,
        RULE_boolean_value_expression = 7, RULE_boolean_term = 8,
        RULE_object_property = 9, RULE_property = 10, RULE_operator = 11,
        RULE_string_operator = 12, RULE_regularexpression_operator = 13,
        RULE_logical_operator = 14, RULE_literal_value = 15;
    #endregion // Constants

    #region Grammar Data
    public static readonly string[] ruleNames = {
        "query", "string_literal_expression", "find_query", "object_identifier",
        "search_spaces", "search_space_identifier", "search_condition",
        "boolean_value_expression", "boolean_term", "object_property",
        "property", "operator", "string_operator", "regularexpression_operator",
        "logical_operator", "literal_value"
    };

    private static readonly string[] _LiteralNames = {
        null, "'FIND'", "'FROM'", "'WHERE'", "'AND'", "'OR'", "'NOT'", "'=='",
        "'<'", "'<='", "'>'", "'>='", "'('", "')'", "','", "'.'", "'CONTAINS'",
        "'MATCHES'", null, null, null, null, null, "'TRUE'", "'FALSE'", null,
        "'\\/'"
    };
    private static readonly string[] _SymbolicNames = {
        null, "FIND", "FROM", "WHERE", "AND", "OR", "NOT", "EQUALITY", "LT",
        "LTEQ", "GT", "GTEQ", "LPAREN", "RPAREN", "COMMA", "PERIOD", "CONTAINS",
        "MATCHES", "IDENTIFIER", "IDENTIFIER_NONDIGIT", "DIGIT", "IntegerLiteral",
        "FloatLiteral", "TrueValue", "FalseValue", "RegularExpressionLiteral",
        "RegularExpressionEscape", "StringLiteral"
    };
    public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

    [Obsolete("Use Vocabulary instead.")]
    public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

    public static readonly string _serializedATN =
        "\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\x1D\xD8\x4\x2\t"+
        "\x2\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x4\a\t\a\x4\b\t\b\x4\t"+
        "\t\t\x4\n\t\n\x4\v\t\v\x4\f\t\f\x4\r\t\r\x4\xE\t\xE\x4\xF\t\xF\x4\x10"+
        "\t\x10\x4\x11\t\x11\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x5\x2)\n\x2\x3"+
        "\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
        "\x3\x3\x3\x3\x3\x3\x3\x3\x5\x3;\n\x3\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3"+
        "\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4K\n\x4\x3\x5"+
        "\x3\x5\x3\x5\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6\x5\x6X\n"+
        "\x6\x3\a\x3\a\x3\a\x3\a\x3\a\x3\a\x3\a\x5\a\x61\n\a\x3\b\x3\b\x3\b\x3"+
        "\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\x3"+
        "\t\x3\t\x3\t\x3\t\x5\tx\n\t\x3\n\a\n{\n\n\f\n\xE\n~\v\n\x3\n\x3\n\x3\n"+
        "\x3\n\x3\n\x3\n\a\n\x86\n\n\f\n\xE\n\x89\v\n\x3\n\x3\n\x3\n\x3\n\x3\n"+
        "\x3\n\a\n\x91\n\n\f\n\xE\n\x94\v\n\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\a\n\x9C"+
        "\n\n\f\n\xE\n\x9F\v\n\x3\n\x3\n\x3\n\x5\n\xA4\n\n\x3\v\x3\v\x3\v\x3\v"+
        "\x3\v\x3\f\x3\f\x3\f\x3\f\x3\f\x3\f\x3\f\x5\f\xB2\n\f\x3\r\x3\r\x3\r\x3"+
        "\r\x3\r\x3\r\x3\r\x3\r\x3\r\x3\r\x5\r\xBE\n\r\x3\xE\x3\xE\x3\xE\x3\xF"+
        "\x3\xF\x3\xF\x3\x10\x3\x10\x3\x10\x3\x10\x5\x10\xCA\n\x10\x3\x11\x3\x11"+
        "\x3\x11\x3\x11\x3\x11\x3\x11\x3\x11\x3\x11\x3\x11\x3\x11\x5\x11\xD6\n"+
        "\x11\x3\x11\x2\x2\x2\x12\x2\x2\x4\x2\x6\x2\b\x2\n\x2\f\x2\xE\x2\x10\x2"+
        "\x12\x2\x14\x2\x16\x2\x18\x2\x1A\x2\x1C\x2\x1E\x2 \x2\x2\x2\xE2\x2(\x3"+
        "\x2\x2\x2\x4:\x3\x2\x2\x2\x6J\x3\x2\x2\x2\bL\x3\x2\x2\x2\nW\x3\x2\x2\x2"+
        "\f`\x3\x2\x2\x2\xE\x62\x3\x2\x2\x2\x10w\x3\x2\x2\x2\x12\xA3\x3\x2\x2\x2"+
        "\x14\xA5\x3\x2\x2\x2\x16\xB1\x3\x2\x2\x2\x18\xBD\x3\x2\x2\x2\x1A\xBF\x3"+
        "\x2\x2\x2\x1C\xC2\x3\x2\x2\x2\x1E\xC9\x3\x2\x2\x2 \xD5\x3\x2\x2\x2\"#"+
        "\x5\x4\x3\x2#$\b\x2\x1\x2$)\x3\x2\x2\x2%&\x5\x6\x4\x2&\'\b\x2\x1\x2\'"+
        ")\x3\x2\x2\x2(\"\x3\x2\x2\x2(%\x3\x2\x2\x2)\x3\x3\x2\x2\x2*+\a\x1D\x2"+
        "\x2+;\b\x3\x1\x2,-\a\xE\x2\x2-.\x5\x4\x3\x2./\a\xF\x2\x2/\x30\b\x3\x1"+
        "\x2\x30;\x3\x2\x2\x2\x31\x32\a\x1D\x2\x2\x32\x33\x5\x4\x3\x2\x33\x34\b"+
        "\x3\x1\x2\x34;\x3\x2\x2\x2\x35\x36\a\x1D\x2\x2\x36\x37\x5\x1E\x10\x2\x37"+
        "\x38\x5\x4\x3\x2\x38\x39\b\x3\x1\x2\x39;\x3\x2\x2\x2:*\x3\x2\x2\x2:,\x3"+
        "\x2\x2\x2:\x31\x3\x2\x2\x2:\x35\x3\x2\x2\x2;\x5\x3\x2\x2\x2<=\a\x3\x2"+
        "\x2=>\x5\b\x5\x2>?\a\x4\x2\x2?@\x5\n\x6\x2@\x41\b\x4\x1\x2\x41K\x3\x2"+
        "\x2\x2\x42\x43\a\x3\x2\x2\x43\x44\x5\b\x5\x2\x44\x45\a\x4\x2\x2\x45\x46"+
        "\x5\n\x6\x2\x46G\a\x5\x2\x2GH\x5\xE\b\x2HI\b\x4\x1\x2IK\x3\x2\x2\x2J<"+
        "\x3\x2\x2\x2J\x42\x3\x2\x2\x2K\a\x3\x2\x2\x2LM\a\x14\x2\x2MN\b\x5\x1\x2"+
        "N\t\x3\x2\x2\x2OP\x5\f\a\x2PQ\b\x6\x1\x2QX\x3\x2\x2\x2RS\x5\f\a\x2ST\a"+
        "\x10\x2\x2TU\x5\n\x6\x2UV\b\x6\x1\x2VX\x3\x2\x2\x2WO\x3\x2\x2\x2WR\x3"+
        "\x2\x2\x2X\v\x3\x2\x2\x2YZ\a\x14\x2\x2Z\x61\b\a\x1\x2[\\\a\x14\x2\x2\\"+
        "]\a\x11\x2\x2]^\x5\f\a\x2^_\b\a\x1\x2_\x61\x3\x2\x2\x2`Y\x3\x2\x2\x2`"+
        "[\x3\x2\x2\x2\x61\r\x3\x2\x2\x2\x62\x63\x5\x10\t\x2\x63\x64\b\b\x1\x2"+
        "\x64\xF\x3\x2\x2\x2\x65\x66\a\xE\x2\x2\x66g\x5\x12\n\x2gh\a\xF\x2\x2h"+
        "i\b\t\x1\x2ix\x3\x2\x2\x2jk\x5\x12\n\x2kl\b\t\x1\x2lx\x3\x2\x2\x2mn\x5"+
        "\x12\n\x2no\a\a\x2\x2op\x5\x10\t\x2pq\b\t\x1\x2qx\x3\x2\x2\x2rs\x5\x12"+
        "\n\x2st\a\x6\x2\x2tu\x5\x10\t\x2uv\b\t\x1\x2vx\x3\x2\x2\x2w\x65\x3\x2"+
        "\x2\x2wj\x3\x2\x2\x2wm\x3\x2\x2\x2wr\x3\x2\x2\x2x\x11\x3\x2\x2\x2y{\a"+
        "\b\x2\x2zy\x3\x2\x2\x2{~\x3\x2\x2\x2|z\x3\x2\x2\x2|}\x3\x2\x2\x2}\x7F"+
        "\x3\x2\x2\x2~|\x3\x2\x2\x2\x7F\x80\x5\x14\v\x2\x80\x81\x5\x18\r\x2\x81"+
        "\x82\x5 \x11\x2\x82\x83\b\n\x1\x2\x83\xA4\x3\x2\x2\x2\x84\x86\a\b\x2\x2"+
        "\x85\x84\x3\x2\x2\x2\x86\x89\x3\x2\x2\x2\x87\x85\x3\x2\x2\x2\x87\x88\x3"+
        "\x2\x2\x2\x88\x8A\x3\x2\x2\x2\x89\x87\x3\x2\x2\x2\x8A\x8B\x5\x14\v\x2"+
        "\x8B\x8C\x5\x1A\xE\x2\x8C\x8D\a\x1D\x2\x2\x8D\x8E\b\n\x1\x2\x8E\xA4\x3"+
        "\x2\x2\x2\x8F\x91\a\b\x2\x2\x90\x8F\x3\x2\x2\x2\x91\x94\x3\x2\x2\x2\x92"+
        "\x90\x3\x2\x2\x2\x92\x93\x3\x2\x2\x2\x93\x95\x3\x2\x2\x2\x94\x92\x3\x2"+
        "\x2\x2\x95\x96\x5\x14\v\x2\x96\x97\x5\x1C\xF\x2\x97\x98\a\x1B\x2\x2\x98"+
        "\x99\b\n\x1\x2\x99\xA4\x3\x2\x2\x2\x9A\x9C\a\b\x2\x2\x9B\x9A\x3\x2\x2"+
        "\x2\x9C\x9F\x3\x2\x2\x2\x9D\x9B\x3\x2\x2\x2\x9D\x9E\x3\x2\x2\x2\x9E\xA0"+
        "\x3\x2\x2\x2\x9F\x9D\x3\x2\x2\x2\xA0\xA1\x5\x14\v\x2\xA1\xA2\b\n\x1\x2"+
        "\xA2\xA4\x3\x2\x2\x2\xA3|\x3\x2\x2\x2\xA3\x87\x3\x2\x2\x2\xA3\x92\x3\x2"+
        "\x2\x2\xA3\x9D\x3\x2\x2\x2\xA4\x13\x3\x2\x2\x2\xA5\xA6\a\x14\x2\x2\xA6"+
        "\xA7\a\x11\x2\x2\xA7\xA8\x5\x16\f\x2\xA8\xA9\b\v\x1\x2\xA9\x15\x3\x2\x2"+
        "\x2\xAA\xAB\a\x14\x2\x2\xAB\xB2\b\f\x1\x2\xAC\xAD\a\x14\x2\x2\xAD\xAE"+
        "\a\x11\x2\x2\xAE\xAF\x5\x16\f\x2\xAF\xB0\b\f\x1\x2\xB0\xB2\x3\x2\x2\x2"+
        "\xB1\xAA\x3\x2\x2\x2\xB1\xAC\x3\x2\x2\x2\xB2\x17\x3\x2\x2\x2\xB3\xB4\a"+
        "\t\x2\x2\xB4\xBE\b\r\x1\x2\xB5\xB6\a\f\x2\x2\xB6\xBE\b\r\x1\x2\xB7\xB8"+
        "\a\r\x2\x2\xB8\xBE\b\r\x1\x2\xB9\xBA\a\n\x2\x2\xBA\xBE\b\r\x1\x2\xBB\xBC"+
        "\a\v\x2\x2\xBC\xBE\b\r\x1\x2\xBD\xB3\x3\x2\x2\x2\xBD\xB5\x3\x2\x2\x2\xBD"+
        "\xB7\x3\x2\x2\x2\xBD\xB9\x3\x2\x2\x2\xBD\xBB\x3\x2\x2\x2\xBE\x19\x3\x2"+
        "\x2\x2\xBF\xC0\a\x12\x2\x2\xC0\xC1\b\xE\x1\x2\xC1\x1B\x3\x2\x2\x2\xC2"+
        "\xC3\a\x13\x2\x2\xC3\xC4\b\xF\x1\x2\xC4\x1D\x3\x2\x2\x2\xC5\xC6\a\a\x2"+
        "\x2\xC6\xCA\b\x10\x1\x2\xC7\xC8\a\x6\x2\x2\xC8\xCA\b\x10\x1\x2\xC9\xC5"+
        "\x3\x2\x2\x2\xC9\xC7\x3\x2\x2\x2\xCA\x1F\x3\x2\x2\x2\xCB\xCC\a\x17\x2"+
        "\x2\xCC\xD6\b\x11\x1\x2\xCD\xCE\a\x18\x2\x2\xCE\xD6\b\x11\x1\x2\xCF\xD0"+
        "\a\x1D\x2\x2\xD0\xD6\b\x11\x1\x2\xD1\xD2\a\x19\x2\x2\xD2\xD6\b\x11\x1"+
        "\x2\xD3\xD4\a\x1A\x2\x2\xD4\xD6\b\x11\x1\x2\xD5\xCB\x3\x2\x2\x2\xD5\xCD"+
        "\x3\x2\x2\x2\xD5\xCF\x3\x2\x2\x2\xD5\xD1\x3\x2\x2\x2\xD5\xD3\x3\x2\x2"+
        "\x2\xD6!\x3\x2\x2\x2\x11(:JW`w|\x87\x92\x9D\xA3\xB1\xBD\xC9\xD5";

    public static readonly ATN _ATN = new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());

    private static string[] GenerateTokenNames(IVocabulary vocabulary, int length)
    {
        string[] names = new string[length];
        for (int i = 0; i < names.Length; i++) {
            names[i] = vocabulary.GetLiteralName(i);
            if (names[i] == null) {
                names[i] = vocabulary.GetSymbolicName(i);
            }

            if (names[i] == null) {
                names[i] = "<INVALID>";
            }
        }
        return names;
    }
    #endregion // Grammar Data

    #region Properties
    [Obsolete]
    public override string[] TokenNames
    {
        get { return tokenNames; }
    }

    [NotNull]
    public override IVocabulary Vocabulary
    {
        get { return DefaultVocabulary; }
    }

    public override string GrammarFileName { get { return "SearchLanguage.g4"; } }

    public override string[] RuleNames { get { return ruleNames; } }

    public override string SerializedAtn { get { return _serializedATN; } }
    #endregion // Properties

    #region Fields
    /// <summary>
    /// Symbol table for object references within the same Searchable Attribute
    /// Search Query
    /// </summary>
    private SearchSymbolTable SymbolTable = new SearchSymbolTable();
    #endregion // Fields

    #region Constructor(s)
    /// <summary>
    /// Initializes a new instance of the <see cref="SearchLanguageParser"/> class.
    /// </summary>
    /// <param name="input">
    /// The <see cref="ITokenStream"/> to read tokens from.
    /// </param>
    public SearchLanguageParser(ITokenStream input)
        : base(input)
    {
        _interp = new ParserATNSimulator(this, _ATN);
    }
    #endregion // Constructor(s)

    #region Grammar Rules
    [RuleVersion(0)]
    public QueryContext query()
    {
        QueryContext _localctx = new QueryContext(_ctx, State);
        EnterRule(_localctx, 0, RULE_query);
        try {
            State = 38;
            switch (_input.La(1)) {
                case FIND:
                    EnterOuterAlt(_localctx, 2);
                    {
                    State = 35;
                    _localctx._find_query = find_query();
                    _localctx.q = _localctx._find_query.qf;
                    }
                    break;
                case LPAREN:
                case StringLiteral:
                    EnterOuterAlt(_localctx, 1);
                    {
                    State = 32;
                    _localctx._string_literal_expression = string_literal_expression();
                    IPosition pos = new AntlrPosition(_localctx._string_literal_expression.qs.Position);
                    _localctx.q = new SearchStringLiteral(pos, _localctx._string_literal_expression.qs);
                    }
                    break;
                default:
                    throw new NoViableAltException(this);
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public String_literal_expressionContext string_literal_expression()
    {
        String_literal_expressionContext _localctx = new String_literal_expressionContext(_ctx, State);
        EnterRule(_localctx, 2, RULE_string_literal_expression);
        try {
            State = 56;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,1,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 40;
                _localctx.s = Match(StringLiteral);
                IPosition p = new AntlrPosition(_localctx.s);
                string val = (_localctx.s != null ? _localctx.s.Text : null).TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                _localctx.qs = new LiteralValue<string>(p, val);
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 42;
                Match(LPAREN);
                State = 43;
                _localctx.exp = string_literal_expression();
                State = 44;
                Match(RPAREN);
                _localctx.qs = _localctx.exp.qs;
                }
                break;
            case 3:
                EnterOuterAlt(_localctx, 3);
                {
                State = 47;
                _localctx.s = Match(StringLiteral);
                State = 48;
                _localctx.lhs = string_literal_expression();
                IPosition p = new AntlrPosition(_localctx.s);
                string val = (_localctx.s != null ? _localctx.s.Text : null).TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                LiteralValue<string> v = new LiteralValue<string>(p, val);
                _localctx.qs = new StringLiteralExpression(
                    p,
                    v,
                    LogicalOperatorType.And,
                    _localctx.lhs.qs
                    );
                }
                break;
            case 4:
                EnterOuterAlt(_localctx, 4);
                {
                State = 51;
                _localctx.s = Match(StringLiteral);
                State = 52;
                _localctx._logical_operator = logical_operator();
                State = 53;
                _localctx.e = string_literal_expression();
                IPosition p = new AntlrPosition(_localctx.s);
                string val = (_localctx.s != null ? _localctx.s.Text : null).TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                LiteralValue<string> v = new LiteralValue<string>(p, val);
                _localctx.qs = new StringLiteralExpression(
                    p,
                    v,
                    _localctx._logical_operator.o,
                    _localctx.e.qs
                    );
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Find_queryContext find_query()
    {
        Find_queryContext _localctx = new Find_queryContext(_ctx, State);
        EnterRule(_localctx, 4, RULE_find_query);
        try {
            State = 72;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,2,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 58;
                _localctx._FIND = Match(FIND);
                State = 59;
                _localctx.id = object_identifier();
                State = 60;
                Match(FROM);
                State = 61;
                _localctx.ss = search_spaces();
                IPosition p = new AntlrPosition(_localctx._FIND);
                Identifier id = _localctx.id.i;
                IdentifierList ss = _localctx.ss.ss;
                _localctx.qf = new SearchAll(p, id, ss);
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 64;
                _localctx._FIND = Match(FIND);
                State = 65;
                _localctx.id = object_identifier();
                State = 66;
                Match(FROM);
                State = 67;
                _localctx.ss = search_spaces();
                State = 68;
                Match(WHERE);
                State = 69;
                _localctx._search_condition = search_condition();
                IPosition p = new AntlrPosition(_localctx._FIND);
                Identifier id = _localctx.id.i;
                IdentifierList ss = _localctx.ss.ss;
                _localctx.qf = new SearchQuery(p, id, ss, _localctx._search_condition.expr);
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Object_identifierContext object_identifier()
    {
        Object_identifierContext _localctx = new Object_identifierContext(_ctx, State);
        EnterRule(_localctx, 6, RULE_object_identifier);
        try {
            EnterOuterAlt(_localctx, 1);
            {
            State = 74;
            _localctx._IDENTIFIER = Match(IDENTIFIER);
            IPosition p = new AntlrPosition(_localctx._IDENTIFIER);
            SearchSymbol sym = new SearchSymbol(_localctx._IDENTIFIER != null ? _localctx._IDENTIFIER.Text : null, SearchSymbolType.Object);
            _localctx.i = new Identifier(p, sym);
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Search_spacesContext search_spaces()
    {
        Search_spacesContext _localctx = new Search_spacesContext(_ctx, State);
        EnterRule(_localctx, 8, RULE_search_spaces);
        try {
            State = 85;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,3,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 77;
                _localctx.id = search_space_identifier();
                IPosition p = new AntlrPosition(_localctx.id.i.Position);
                Identifier id = _localctx.id.i;
                _localctx.ss = new IdentifierList(p, id);
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 80;
                _localctx.id = search_space_identifier();
                State = 81;
                Match(COMMA);
                State = 82;
                _localctx.list = search_spaces();
                IPosition p = new AntlrPosition(_localctx.id.i.Position);
                List<Identifier> idrc = new List<Identifier>();
                Identifier id = _localctx.id.i;
                idrc.Add(id);
                idrc.AddRange(_localctx.list.ss);

                _localctx.ss = new IdentifierList(p, idrc);
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Search_space_identifierContext search_space_identifier()
    {
        Search_space_identifierContext _localctx = new Search_space_identifierContext(_ctx, State);
        EnterRule(_localctx, 10, RULE_search_space_identifier);
        try {
            State = 94;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,4,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 87;
                _localctx._IDENTIFIER = Match(IDENTIFIER);
                IPosition p = new AntlrPosition(_localctx._IDENTIFIER);
                SearchSymbol sym = new SearchSymbol(_localctx._IDENTIFIER != null ? _localctx._IDENTIFIER.Text : null, SearchSymbolType.SearchSpace);
                _localctx.i = new Identifier(p, sym);
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 89;
                _localctx._IDENTIFIER = Match(IDENTIFIER);
                State = 90;
                Match(PERIOD);
                State = 91;
                _localctx.rhs = search_space_identifier();
                IPosition p = new AntlrPosition(_localctx._IDENTIFIER);
                SearchSymbol sym = new SearchSymbol((_localctx._IDENTIFIER != null ? _localctx._IDENTIFIER.Text : null) + "." + _localctx.rhs.i.Symbol.Name, SearchSymbolType.SearchSpace);
                _localctx.i = new Identifier(p, sym);
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Search_conditionContext search_condition()
    {
        Search_conditionContext _localctx = new Search_conditionContext(_ctx, State);
        EnterRule(_localctx, 12, RULE_search_condition);
        try {
            EnterOuterAlt(_localctx, 1);
            {
            State = 96;
            _localctx._boolean_value_expression = boolean_value_expression();
            _localctx.expr = _localctx._boolean_value_expression.expr;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Boolean_value_expressionContext boolean_value_expression()
    {
        Boolean_value_expressionContext _localctx = new Boolean_value_expressionContext(_ctx, State);
        EnterRule(_localctx, 14, RULE_boolean_value_expression);
        try {
            State = 117;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,5,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 99;
                Match(LPAREN);
                State = 100;
                _localctx._boolean_term = boolean_term();
                State = 101;
                Match(RPAREN);
                _localctx.expr = _localctx._boolean_term.term;
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 104;
                _localctx._boolean_term = boolean_term();
                _localctx.expr = _localctx._boolean_term.term;
                }
                break;
            case 3:
                EnterOuterAlt(_localctx, 3);
                {
                State = 107;
                _localctx._boolean_term = boolean_term();
                State = 108;
                Match(OR);
                State = 109;
                _localctx.be = boolean_value_expression();
                IPosition p = new AntlrPosition(_localctx._boolean_term.term.Position);
                IAstNode e = _localctx.be.expr;
                _localctx.expr = new BooleanCompositeExpression(p, _localctx._boolean_term.term, LogicalOperatorType.Or, e);
                }
                break;
            case 4:
                EnterOuterAlt(_localctx, 4);
                {
                State = 112;
                _localctx._boolean_term = boolean_term();
                State = 113;
                Match(AND);
                State = 114;
                _localctx.be = boolean_value_expression();
                IPosition p = new AntlrPosition(_localctx._boolean_term.term.Position);
                IAstNode e = _localctx.be.expr;
                _localctx.expr = new BooleanCompositeExpression(p, _localctx._boolean_term.term, LogicalOperatorType.And, e);
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Boolean_termContext boolean_term()
    {
        Boolean_termContext _localctx = new Boolean_termContext(_ctx, State);
        EnterRule(_localctx, 16, RULE_boolean_term);
        int _la;
        try {
            State = 161;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,10,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 122;
                _errHandler.Sync(this);
                _la = _input.La(1);
                while (_la==NOT) {
                    {
                    {
                    State = 119;
                    _localctx._NOT = Match(NOT);
                    }
                    }
                    State = 124;
                    _errHandler.Sync(this);
                    _la = _input.La(1);
                }
                State = 125;
                _localctx._object_property = object_property();
                State = 126;
                _localctx._operator = @operator();
                State = 127;
                _localctx._literal_value = literal_value();
                IPosition p = new AntlrPosition(_localctx._object_property.prop.Position);
                bool not = _localctx._NOT != null;
                _localctx.term = new BooleanTerm(p, not, _localctx._object_property.prop, _localctx._operator.o, _localctx._literal_value.l);
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 133;
                _errHandler.Sync(this);
                _la = _input.La(1);
                while (_la==NOT) {
                    {
                    {
                    State = 130;
                    _localctx._NOT = Match(NOT);
                    }
                    }
                    State = 135;
                    _errHandler.Sync(this);
                    _la = _input.La(1);
                }
                State = 136;
                _localctx._object_property = object_property();
                State = 137;
                _localctx._string_operator = string_operator();
                State = 138;
                _localctx._StringLiteral = Match(StringLiteral);
                IPosition p = new AntlrPosition(_localctx._object_property.prop.Position);
                bool not = _localctx._NOT != null;
                IPosition svp = new AntlrPosition(_localctx._StringLiteral);
                string val = (_localctx._StringLiteral != null ? _localctx._StringLiteral.Text : null).TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                ILiteralValue lv = new LiteralValue<String>(svp, val);
                _localctx.term = new BooleanTerm(p, not, _localctx._object_property.prop, _localctx._string_operator.o, lv);
                }
                break;
            case 3:
                EnterOuterAlt(_localctx, 3);
                {
                State = 144;
                _errHandler.Sync(this);
                _la = _input.La(1);
                while (_la==NOT) {
                    {
                    {
                    State = 141;
                    _localctx._NOT = Match(NOT);
                    }
                    }
                    State = 146;
                    _errHandler.Sync(this);
                    _la = _input.La(1);
                }
                State = 147;
                _localctx._object_property = object_property();
                State = 148;
                _localctx._regularexpression_operator = regularexpression_operator();
                State = 149;
                _localctx._RegularExpressionLiteral = Match(RegularExpressionLiteral);
                IPosition p = new AntlrPosition(_localctx._object_property.prop.Position);
                bool not = _localctx._NOT != null;
                IPosition re_p = new AntlrPosition(_localctx._RegularExpressionLiteral);
                string val = (_localctx._RegularExpressionLiteral != null ? _localctx._RegularExpressionLiteral.Text : null).TrimStart(new char[] { '/' }).TrimEnd(new char[] { '/' });
                ILiteralValue re = new LiteralValue<Regex>(re_p, new Regex(val));
                _localctx.term = new BooleanTerm(p, not, _localctx._object_property.prop, _localctx._regularexpression_operator.o, re);
                }
                break;
            case 4:
                EnterOuterAlt(_localctx, 4);
                {
                State = 155;
                _errHandler.Sync(this);
                _la = _input.La(1);
                while (_la==NOT) {
                    {
                    {
                    State = 152;
                    _localctx._NOT = Match(NOT);
                    }
                    }
                    State = 157;
                    _errHandler.Sync(this);
                    _la = _input.La(1);
                }
                State = 158;
                _localctx._object_property = object_property();
                IPosition p = new AntlrPosition(_localctx._object_property.prop.Position);
                if (_localctx._NOT != null) {
                    _localctx.term = new BooleanTerm(
                        p, false, _localctx._object_property.prop, OperatorType.Equals,
                        new LiteralValue<bool>(p, false)
                        );
                } else {
                    _localctx.term = new BooleanTerm(
                        p, false, _localctx._object_property.prop, OperatorType.Equals,
                        new LiteralValue<bool>(p, true)
                        );
                }
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Object_propertyContext object_property()
    {
        Object_propertyContext _localctx = new Object_propertyContext(_ctx, State);
        EnterRule(_localctx, 18, RULE_object_property);
        try {
            EnterOuterAlt(_localctx, 1);
            {
            State = 163;
            _localctx._IDENTIFIER = Match(IDENTIFIER);
            State = 164;
            Match(PERIOD);
            State = 165;
            _localctx._property = property();
            IPosition p = new AntlrPosition(_localctx._IDENTIFIER);
            SearchSymbol sym = new SearchSymbol(_localctx._IDENTIFIER != null ? _localctx._IDENTIFIER.Text : null, SearchSymbolType.Object);
            _localctx.prop = new ObjectProperty(p, sym, _localctx._property.sym);
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public PropertyContext property()
    {
        PropertyContext _localctx = new PropertyContext(_ctx, State);
        EnterRule(_localctx, 20, RULE_property);
        try {
            State = 175;
            _errHandler.Sync(this);
            switch ( Interpreter.AdaptivePredict(_input,11,_ctx) ) {
            case 1:
                EnterOuterAlt(_localctx, 1);
                {
                State = 168;
                _localctx._IDENTIFIER = Match(IDENTIFIER);
                IPosition p = new AntlrPosition(_localctx._IDENTIFIER);
                _localctx.sym = new SearchSymbol(_localctx._IDENTIFIER != null ? _localctx._IDENTIFIER.Text : null, SearchSymbolType.Property);
                }
                break;
            case 2:
                EnterOuterAlt(_localctx, 2);
                {
                State = 170;
                _localctx._IDENTIFIER = Match(IDENTIFIER);
                State = 171;
                Match(PERIOD);
                State = 172;
                _localctx.trail = property();
                IPosition p = new AntlrPosition(_localctx._IDENTIFIER);
                string val = String.Format("{0}.{1}", (_localctx._IDENTIFIER != null ? _localctx._IDENTIFIER.Text : null), _localctx.trail.sym.Name);
                _localctx.sym = new SearchSymbol(val, SearchSymbolType.Property);
                }
                break;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public OperatorContext @operator()
    {
        OperatorContext _localctx = new OperatorContext(_ctx, State);
        EnterRule(_localctx, 22, RULE_operator);
        try {
            State = 187;
            switch (_input.La(1)) {
            case EQUALITY:
                EnterOuterAlt(_localctx, 1);
                {
                State = 177;
                Match(EQUALITY);
                _localctx.o = OperatorType.Equals;
                }
                break;
            case GT:
                EnterOuterAlt(_localctx, 2);
                {
                State = 179;
                Match(GT);
                _localctx.o = OperatorType.GreaterThan;
                }
                break;
            case GTEQ:
                EnterOuterAlt(_localctx, 3);
                {
                State = 181;
                Match(GTEQ);
                _localctx.o = OperatorType.GreaterThanOrEqual;
                }
                break;
            case LT:
                EnterOuterAlt(_localctx, 4);
                {
                State = 183;
                Match(LT);
                _localctx.o = OperatorType.LessThan;
                }
                break;
            case LTEQ:
                EnterOuterAlt(_localctx, 5);
                {
                State = 185;
                Match(LTEQ);
                _localctx.o = OperatorType.LessThanOrEqual;
                }
                break;
            default:
                throw new NoViableAltException(this);
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public String_operatorContext string_operator()
    {
        String_operatorContext _localctx = new String_operatorContext(_ctx, State);
        EnterRule(_localctx, 24, RULE_string_operator);
        try {
            EnterOuterAlt(_localctx, 1);
            {
            State = 189;
            Match(CONTAINS);
            _localctx.o = OperatorType.StringContains;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Regularexpression_operatorContext regularexpression_operator()
    {
        Regularexpression_operatorContext _localctx = new Regularexpression_operatorContext(_ctx, State);
        EnterRule(_localctx, 26, RULE_regularexpression_operator);
        try {
            EnterOuterAlt(_localctx, 1);
            {
            State = 192;
            Match(MATCHES);
            _localctx.o = OperatorType.Matches;
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Logical_operatorContext logical_operator()
    {
        Logical_operatorContext _localctx = new Logical_operatorContext(_ctx, State);
        EnterRule(_localctx, 28, RULE_logical_operator);
        try {
            State = 199;
            switch (_input.La(1)) {
            case OR:
                EnterOuterAlt(_localctx, 1);
                {
                State = 195;
                Match(OR);
                _localctx.o = LogicalOperatorType.Or;
                }
                break;
            case AND:
                EnterOuterAlt(_localctx, 2);
                {
                State = 197;
                Match(AND);
                _localctx.o = LogicalOperatorType.And;
                }
                break;
            default:
                throw new NoViableAltException(this);
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }

    [RuleVersion(0)]
    public Literal_valueContext literal_value()
    {
        Literal_valueContext _localctx = new Literal_valueContext(_ctx, State);
        EnterRule(_localctx, 30, RULE_literal_value);
        try {
            State = 211;
            switch (_input.La(1)) {
            case IntegerLiteral:
                EnterOuterAlt(_localctx, 1);
                {
                State = 201;
                _localctx.literal = Match(IntegerLiteral);
                IPosition p = new AntlrPosition(_localctx.literal);
                int v = 0;
                if (Int32.TryParse(_localctx.literal != null ? _localctx.literal.Text : null, out v)) {
                    _localctx.l = new LiteralValue<int>(p, v);
                } else {
                    NotifyErrorListeners(_localctx.literal, "Integer literal not recognised.", null);
                    _localctx.l = new LiteralValue<int>(p, 0);
                }
                }
                break;
            case FloatLiteral:
                EnterOuterAlt(_localctx, 2);
                {
                State = 203;
                _localctx.literal = Match(FloatLiteral);
                IPosition p = new AntlrPosition(_localctx.literal);
                float v = 0.0f;
                if (Single.TryParse(_localctx.literal != null ? _localctx.literal.Text : null, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) {
                    _localctx.l = new LiteralValue<float>(p, v);
                } else {
                    NotifyErrorListeners(_localctx.literal, "Float literal not recognised.", null);
                    _localctx.l = new LiteralValue<float>(p, 0.0f);
                }
                }
                break;
            case StringLiteral:
                EnterOuterAlt(_localctx, 3);
                {
                State = 205;
                _localctx.literal = Match(StringLiteral);
                IPosition p = new AntlrPosition(_localctx.literal);
                string val = (_localctx.literal != null ? _localctx.literal.Text : null).TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                _localctx.l = new LiteralValue<string>(p, val);
                }
                break;
            case TrueValue:
                EnterOuterAlt(_localctx, 4);
                {
                State = 207;
                _localctx.literal = Match(TrueValue);
                IPosition p = new AntlrPosition(_localctx.literal);
                _localctx.l = new LiteralValue<bool>(p, true);
                }
                break;
            case FalseValue:
                EnterOuterAlt(_localctx, 5);
                {
                State = 209;
                _localctx.literal = Match(FalseValue);
                IPosition p = new AntlrPosition(_localctx.literal);
                _localctx.l = new LiteralValue<bool>(p, false);
                }
                break;
            default:
                throw new NoViableAltException(this);
            }
        }
        catch (RecognitionException re) {
            _localctx.exception = re;
            _errHandler.ReportError(this, re);
            _errHandler.Recover(this, re);
        }
        finally {
            ExitRule();
        }
        return _localctx;
    }
    #endregion // Grammar Rules

    #region Contexts
    public class QueryContext : ParserRuleContext {
        public SearchBase q;
        public String_literal_expressionContext _string_literal_expression;
        public String_literal_expressionContext string_literal_expression() {
            return GetRuleContext<String_literal_expressionContext>(0);
        }
        public Find_queryContext _find_query;
        public Find_queryContext find_query() {
            return GetRuleContext<Find_queryContext>(0);
        }
        public QueryContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_query; } }
    }

    public class String_literal_expressionContext : ParserRuleContext {
        public IAstNode qs;
        public IToken s;
        public ITerminalNode StringLiteral() { return GetToken(SearchLanguageParser.StringLiteral, 0); }
        public ITerminalNode LPAREN() { return GetToken(SearchLanguageParser.LPAREN, 0); }
        public String_literal_expressionContext exp;
        public ITerminalNode RPAREN() { return GetToken(SearchLanguageParser.RPAREN, 0); }
        public String_literal_expressionContext lhs;
        public String_literal_expressionContext string_literal_expression() {
            return GetRuleContext<String_literal_expressionContext>(0);
        }
        public Logical_operatorContext _logical_operator;
        public Logical_operatorContext logical_operator() {
            return GetRuleContext<Logical_operatorContext>(0);
        }
        public String_literal_expressionContext e;
        public String_literal_expressionContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_string_literal_expression; } }
    }

    public class Find_queryContext : ParserRuleContext {
        public SearchBase qf;
        public IToken _FIND;
        public ITerminalNode FIND() { return GetToken(SearchLanguageParser.FIND, 0); }
        public Object_identifierContext id;
        public ITerminalNode FROM() { return GetToken(SearchLanguageParser.FROM, 0); }
        public Object_identifierContext object_identifier() {
            return GetRuleContext<Object_identifierContext>(0);
        }
        public Search_spacesContext ss;
        public Search_spacesContext search_spaces() {
            return GetRuleContext<Search_spacesContext>(0);
        }
        public ITerminalNode WHERE() { return GetToken(SearchLanguageParser.WHERE, 0); }
        public Search_conditionContext _search_condition;
        public Search_conditionContext search_condition() {
            return GetRuleContext<Search_conditionContext>(0);
        }
        public Find_queryContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_find_query; } }
    }

    public class Object_identifierContext : ParserRuleContext {
        public Identifier i;
        public IToken _IDENTIFIER;
        public ITerminalNode IDENTIFIER() { return GetToken(SearchLanguageParser.IDENTIFIER, 0); }
        public Object_identifierContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_object_identifier; } }
    }

    public class Search_spacesContext : ParserRuleContext {
        public IdentifierList ss;
        public Search_space_identifierContext id;
        public Search_space_identifierContext search_space_identifier() {
            return GetRuleContext<Search_space_identifierContext>(0);
        }
        public ITerminalNode COMMA() { return GetToken(SearchLanguageParser.COMMA, 0); }
        public Search_spacesContext list;
        public Search_spacesContext search_spaces() {
            return GetRuleContext<Search_spacesContext>(0);
        }
        public Search_spacesContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_search_spaces; } }
    }

    public class Search_space_identifierContext : ParserRuleContext {
        public Identifier i;
        public IToken _IDENTIFIER;
        public ITerminalNode IDENTIFIER() { return GetToken(SearchLanguageParser.IDENTIFIER, 0); }
        public ITerminalNode PERIOD() { return GetToken(SearchLanguageParser.PERIOD, 0); }
        public Search_space_identifierContext rhs;
        public Search_space_identifierContext search_space_identifier() {
            return GetRuleContext<Search_space_identifierContext>(0);
        }
        public Search_space_identifierContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_search_space_identifier; } }
    }

    public class Search_conditionContext : ParserRuleContext {
        public IAstNode expr;
        public Boolean_value_expressionContext _boolean_value_expression;
        public Boolean_value_expressionContext boolean_value_expression() {
            return GetRuleContext<Boolean_value_expressionContext>(0);
        }
        public Search_conditionContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_search_condition; } }
    }

    public class Boolean_value_expressionContext : ParserRuleContext {
        public IAstNode expr;
        public Boolean_termContext _boolean_term;
        public ITerminalNode LPAREN() { return GetToken(SearchLanguageParser.LPAREN, 0); }
        public Boolean_termContext boolean_term() {
            return GetRuleContext<Boolean_termContext>(0);
        }
        public ITerminalNode RPAREN() { return GetToken(SearchLanguageParser.RPAREN, 0); }
        public ITerminalNode OR() { return GetToken(SearchLanguageParser.OR, 0); }
        public Boolean_value_expressionContext be;
        public Boolean_value_expressionContext boolean_value_expression() {
            return GetRuleContext<Boolean_value_expressionContext>(0);
        }
        public ITerminalNode AND() { return GetToken(SearchLanguageParser.AND, 0); }
        public Boolean_value_expressionContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_boolean_value_expression; } }
    }

    public class Boolean_termContext : ParserRuleContext {
        public BooleanTerm term;
        public Object_propertyContext _object_property;
        public OperatorContext _operator;
        public Literal_valueContext _literal_value;
        public IToken _NOT;
        public Object_propertyContext object_property() {
            return GetRuleContext<Object_propertyContext>(0);
        }
        public OperatorContext @operator() {
            return GetRuleContext<OperatorContext>(0);
        }
        public Literal_valueContext literal_value() {
            return GetRuleContext<Literal_valueContext>(0);
        }
        public ITerminalNode[] NOT() { return GetTokens(SearchLanguageParser.NOT); }
        public ITerminalNode NOT(int i) {
            return GetToken(SearchLanguageParser.NOT, i);
        }
        public String_operatorContext _string_operator;
        public IToken _StringLiteral;
        public String_operatorContext string_operator() {
            return GetRuleContext<String_operatorContext>(0);
        }
        public ITerminalNode StringLiteral() { return GetToken(SearchLanguageParser.StringLiteral, 0); }
        public Regularexpression_operatorContext _regularexpression_operator;
        public IToken _RegularExpressionLiteral;
        public Regularexpression_operatorContext regularexpression_operator() {
            return GetRuleContext<Regularexpression_operatorContext>(0);
        }
        public ITerminalNode RegularExpressionLiteral() { return GetToken(SearchLanguageParser.RegularExpressionLiteral, 0); }
        public Boolean_termContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_boolean_term; } }
    }

    public class Object_propertyContext : ParserRuleContext {
        public ObjectProperty prop;
        public IToken _IDENTIFIER;
        public ITerminalNode IDENTIFIER() { return GetToken(SearchLanguageParser.IDENTIFIER, 0); }
        public ITerminalNode PERIOD() { return GetToken(SearchLanguageParser.PERIOD, 0); }
        public PropertyContext _property;
        public PropertyContext property() {
            return GetRuleContext<PropertyContext>(0);
        }
        public Object_propertyContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_object_property; } }
    }

    public class PropertyContext : ParserRuleContext {
        public SearchSymbol sym;
        public IToken _IDENTIFIER;
        public ITerminalNode IDENTIFIER() { return GetToken(SearchLanguageParser.IDENTIFIER, 0); }
        public ITerminalNode PERIOD() { return GetToken(SearchLanguageParser.PERIOD, 0); }
        public PropertyContext trail;
        public PropertyContext property() {
            return GetRuleContext<PropertyContext>(0);
        }
        public PropertyContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_property; } }
    }

    public class OperatorContext : ParserRuleContext {
        public OperatorType o;
        public ITerminalNode EQUALITY() { return GetToken(SearchLanguageParser.EQUALITY, 0); }
        public ITerminalNode GT() { return GetToken(SearchLanguageParser.GT, 0); }
        public ITerminalNode GTEQ() { return GetToken(SearchLanguageParser.GTEQ, 0); }
        public ITerminalNode LT() { return GetToken(SearchLanguageParser.LT, 0); }
        public ITerminalNode LTEQ() { return GetToken(SearchLanguageParser.LTEQ, 0); }
        public OperatorContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_operator; } }
    }

    public class String_operatorContext : ParserRuleContext {
        public OperatorType o;
        public ITerminalNode CONTAINS() { return GetToken(SearchLanguageParser.CONTAINS, 0); }
        public String_operatorContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_string_operator; } }
    }

    public class Regularexpression_operatorContext : ParserRuleContext {
        public OperatorType o;
        public ITerminalNode MATCHES() { return GetToken(SearchLanguageParser.MATCHES, 0); }
        public Regularexpression_operatorContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_regularexpression_operator; } }
    }

    public class Logical_operatorContext : ParserRuleContext {
        public LogicalOperatorType o;
        public ITerminalNode OR() { return GetToken(SearchLanguageParser.OR, 0); }
        public ITerminalNode AND() { return GetToken(SearchLanguageParser.AND, 0); }
        public Logical_operatorContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_logical_operator; } }
    }

    public class Literal_valueContext : ParserRuleContext {
        public ILiteralValue l;
        public IToken literal;
        public ITerminalNode IntegerLiteral() { return GetToken(SearchLanguageParser.IntegerLiteral, 0); }
        public ITerminalNode FloatLiteral() { return GetToken(SearchLanguageParser.FloatLiteral, 0); }
        public ITerminalNode StringLiteral() { return GetToken(SearchLanguageParser.StringLiteral, 0); }
        public ITerminalNode TrueValue() { return GetToken(SearchLanguageParser.TrueValue, 0); }
        public ITerminalNode FalseValue() { return GetToken(SearchLanguageParser.FalseValue, 0); }
        public Literal_valueContext(ParserRuleContext parent, int invokingState)
            : base(parent, invokingState)
        {
        }
        public override int RuleIndex { get { return RULE_literal_value; } }
    }

    #endregion // Contexts
}
} // LORVIVIO.SearchLanguage.Antlr
