using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using DFA = Antlr4.Runtime.Dfa.DFA;

namespace LORVIVIO.SearchLanguage.Antlr {
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.5.3")]
[System.CLSCompliant(false)]
public class SearchLanguageLexer : Lexer {
	public const int
		FIND=1, FROM=2, WHERE=3, AND=4, OR=5, NOT=6, EQUALITY=7, LT=8, LTEQ=9, 
		GT=10, GTEQ=11, LPAREN=12, RPAREN=13, COMMA=14, PERIOD=15, CONTAINS=16, 
		MATCHES=17, IDENTIFIER=18, IDENTIFIER_NONDIGIT=19, DIGIT=20, IntegerLiteral=21, 
		FloatLiteral=22, TrueValue=23, FalseValue=24, RegularExpressionLiteral=25, 
		RegularExpressionEscape=26, StringLiteral=27;
	public static string[] modeNames = {
		"DEFAULT_MODE"
	};

	public static readonly string[] ruleNames = {
		"FIND", "FROM", "WHERE", "AND", "OR", "NOT", "EQUALITY", "LT", "LTEQ", 
		"GT", "GTEQ", "LPAREN", "RPAREN", "COMMA", "PERIOD", "CONTAINS", "MATCHES", 
		"IDENTIFIER", "IDENTIFIER_NONDIGIT", "DIGIT", "IntegerLiteral", "FloatLiteral", 
		"TrueValue", "FalseValue", "RegularExpressionLiteral", "RegularExpressionEscape", 
		"StringLiteral", "ESC", "StringCharacters", "StringCharacter"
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

	[NotNull]
	public override IVocabulary Vocabulary
	{
		get
		{
			return DefaultVocabulary;
		}
	}
#pragma warning disable 618
	[Obsolete("Use Vocabulary instead.")]
	public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

	private static string[] GenerateTokenNames(IVocabulary vocabulary, int length) {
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

	[Obsolete]
	public override string[] TokenNames
	{
		get
		{
			return tokenNames;
		}
	}
#pragma warning restore 618
#pragma warning restore 162
#pragma warning restore 219
	public static readonly string _serializedATN = "";

	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
	public SearchLanguageLexer(ICharStream input)
		: base(input)
	{
		_interp = new LexerATNSimulator(this,_ATN);
	}

	public override string GrammarFileName { get { return "SearchLanguage.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string[] ModeNames { get { return modeNames; } }
	public override string SerializedAtn { get { return _serializedATN; } }
}
} // namespace LORVIVIO.SearchLanguage.Antlr
