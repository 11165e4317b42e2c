/*
 * Search language grammar: the source of the serialized ATNs in SearchLanguageLexer.cs and
 * SearchLanguageParser.cs (C# target of Antlr4.CodeGenerator 4.6.6, runtime Antlr4.Runtime 4.6.6).
 *
 *   FIND obj FROM space[, space...] [WHERE condition]
 *   "text" [AND|OR] "text" ...
 *
 * Only the _serializedATN strings of the two C# files are taken from the generated output:
 *   java -jar antlr4-csharp-4.6.6-complete.jar -Dlanguage=CSharp_v4_5 \
 *     -package LORVIVIO.SearchLanguage.Antlr -no-listener -no-visitor -o <temp folder> SearchLanguage.g4
 * (the jar is in the tools folder of the Antlr4.CodeGenerator 4.6.6 NuGet package).
 *
 * The token and rule numbering is that of the C# files, which have no whitespace rule: the lexer
 * reports each blank as a token recognition error (console listener) and drops it.
 */
grammar SearchLanguage;

@parser::header {
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using LORVIVIO.Base.Language;
using LORVIVIO.Interop.Antlr;
using LORVIVIO.SearchLanguage.AST;
}

@parser::members {
/// <summary>
/// Symbol table for object references within the same Searchable Attribute
/// Search Query
/// </summary>
private SearchSymbolTable SymbolTable = new SearchSymbolTable();
}

// Parser rules

query returns [SearchBase q]
    : string_literal_expression
      {
        IPosition pos = new AntlrPosition($string_literal_expression.qs.Position);
        $q = new SearchStringLiteral(pos, $string_literal_expression.qs);
      }
    | find_query { $q = $find_query.qf; }
    ;

string_literal_expression returns [IAstNode qs]
    : s=StringLiteral
      {
        IPosition p = new AntlrPosition($s);
        string val = $s.text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
        $qs = new LiteralValue<string>(p, val);
      }
    | LPAREN exp=string_literal_expression RPAREN { $qs = $exp.qs; }
    | s=StringLiteral lhs=string_literal_expression
      {
        IPosition p = new AntlrPosition($s);
        string val = $s.text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
        LiteralValue<string> v = new LiteralValue<string>(p, val);
        $qs = new StringLiteralExpression(p, v, LogicalOperatorType.And, $lhs.qs);
      }
    | s=StringLiteral logical_operator e=string_literal_expression
      {
        IPosition p = new AntlrPosition($s);
        string val = $s.text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
        LiteralValue<string> v = new LiteralValue<string>(p, val);
        $qs = new StringLiteralExpression(p, v, $logical_operator.o, $e.qs);
      }
    ;

find_query returns [SearchBase qf]
    : FIND id=object_identifier FROM ss=search_spaces
      {
        IPosition p = new AntlrPosition($FIND);
        Identifier id = $id.i;
        IdentifierList ss = $ss.ss;
        $qf = new SearchAll(p, id, ss);
      }
    | FIND id=object_identifier FROM ss=search_spaces WHERE search_condition
      {
        IPosition p = new AntlrPosition($FIND);
        Identifier id = $id.i;
        IdentifierList ss = $ss.ss;
        $qf = new SearchQuery(p, id, ss, $search_condition.expr);
      }
    ;

object_identifier returns [Identifier i]
    : IDENTIFIER
      {
        IPosition p = new AntlrPosition($IDENTIFIER);
        SearchSymbol sym = new SearchSymbol($IDENTIFIER.text, SearchSymbolType.Object);
        $i = new Identifier(p, sym);
      }
    ;

search_spaces returns [IdentifierList ss]
    : id=search_space_identifier
      {
        IPosition p = new AntlrPosition($id.i.Position);
        Identifier id = $id.i;
        $ss = new IdentifierList(p, id);
      }
    | id=search_space_identifier COMMA list=search_spaces
      {
        IPosition p = new AntlrPosition($id.i.Position);
        List<Identifier> idrc = new List<Identifier>();
        Identifier id = $id.i;
        idrc.Add(id);
        idrc.AddRange($list.ss);
        $ss = new IdentifierList(p, idrc);
      }
    ;

search_space_identifier returns [Identifier i]
    : IDENTIFIER
      {
        IPosition p = new AntlrPosition($IDENTIFIER);
        SearchSymbol sym = new SearchSymbol($IDENTIFIER.text, SearchSymbolType.SearchSpace);
        $i = new Identifier(p, sym);
      }
    | IDENTIFIER PERIOD rhs=search_space_identifier
      {
        IPosition p = new AntlrPosition($IDENTIFIER);
        SearchSymbol sym = new SearchSymbol($IDENTIFIER.text + "." + $rhs.i.Symbol.Name, SearchSymbolType.SearchSpace);
        $i = new Identifier(p, sym);
      }
    ;

search_condition returns [IAstNode expr]
    : boolean_value_expression { $expr = $boolean_value_expression.expr; }
    ;

boolean_value_expression returns [IAstNode expr]
    : LPAREN boolean_term RPAREN { $expr = $boolean_term.term; }
    | boolean_term { $expr = $boolean_term.term; }
    | boolean_term OR be=boolean_value_expression
      {
        IPosition p = new AntlrPosition($boolean_term.term.Position);
        IAstNode e = $be.expr;
        $expr = new BooleanCompositeExpression(p, $boolean_term.term, LogicalOperatorType.Or, e);
      }
    | boolean_term AND be=boolean_value_expression
      {
        IPosition p = new AntlrPosition($boolean_term.term.Position);
        IAstNode e = $be.expr;
        $expr = new BooleanCompositeExpression(p, $boolean_term.term, LogicalOperatorType.And, e);
      }
    ;

boolean_term returns [BooleanTerm term]
    : NOT* object_property operator literal_value
      {
        IPosition p = new AntlrPosition($object_property.prop.Position);
        bool not = $NOT != null;
        $term = new BooleanTerm(p, not, $object_property.prop, $operator.o, $literal_value.l);
      }
    | NOT* object_property string_operator StringLiteral
      {
        IPosition p = new AntlrPosition($object_property.prop.Position);
        bool not = $NOT != null;
        IPosition svp = new AntlrPosition($StringLiteral);
        string val = $StringLiteral.text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
        ILiteralValue lv = new LiteralValue<String>(svp, val);
        $term = new BooleanTerm(p, not, $object_property.prop, $string_operator.o, lv);
      }
    | NOT* object_property regularexpression_operator RegularExpressionLiteral
      {
        IPosition p = new AntlrPosition($object_property.prop.Position);
        bool not = $NOT != null;
        IPosition re_p = new AntlrPosition($RegularExpressionLiteral);
        string val = $RegularExpressionLiteral.text.TrimStart(new char[] { '/' }).TrimEnd(new char[] { '/' });
        ILiteralValue re = new LiteralValue<Regex>(re_p, new Regex(val));
        $term = new BooleanTerm(p, not, $object_property.prop, $regularexpression_operator.o, re);
      }
    | NOT* object_property
      {
        IPosition p = new AntlrPosition($object_property.prop.Position);
        if ($NOT != null) {
            $term = new BooleanTerm(p, false, $object_property.prop, OperatorType.Equals, new LiteralValue<bool>(p, false));
        } else {
            $term = new BooleanTerm(p, false, $object_property.prop, OperatorType.Equals, new LiteralValue<bool>(p, true));
        }
      }
    ;

object_property returns [ObjectProperty prop]
    : IDENTIFIER PERIOD property
      {
        IPosition p = new AntlrPosition($IDENTIFIER);
        SearchSymbol sym = new SearchSymbol($IDENTIFIER.text, SearchSymbolType.Object);
        $prop = new ObjectProperty(p, sym, $property.sym);
      }
    ;

property returns [SearchSymbol sym]
    : IDENTIFIER
      {
        IPosition p = new AntlrPosition($IDENTIFIER);
        $sym = new SearchSymbol($IDENTIFIER.text, SearchSymbolType.Property);
      }
    | IDENTIFIER PERIOD trail=property
      {
        IPosition p = new AntlrPosition($IDENTIFIER);
        string val = String.Format("{0}.{1}", $IDENTIFIER.text, $trail.sym.Name);
        $sym = new SearchSymbol(val, SearchSymbolType.Property);
      }
    ;

operator returns [OperatorType o]
    : EQUALITY { $o = OperatorType.Equals; }
    | GT { $o = OperatorType.GreaterThan; }
    | GTEQ { $o = OperatorType.GreaterThanOrEqual; }
    | LT { $o = OperatorType.LessThan; }
    | LTEQ { $o = OperatorType.LessThanOrEqual; }
    ;

string_operator returns [OperatorType o]
    : CONTAINS { $o = OperatorType.StringContains; }
    ;

regularexpression_operator returns [OperatorType o]
    : MATCHES { $o = OperatorType.Matches; }
    ;

logical_operator returns [LogicalOperatorType o]
    : OR { $o = LogicalOperatorType.Or; }
    | AND { $o = LogicalOperatorType.And; }
    ;

literal_value returns [ILiteralValue l]
    : literal=IntegerLiteral
      {
        IPosition p = new AntlrPosition($literal);
        int v = 0;
        if (Int32.TryParse($literal.text, out v)) {
            $l = new LiteralValue<int>(p, v);
        } else {
            NotifyErrorListeners($literal, "Integer literal not recognised.", null);
            $l = new LiteralValue<int>(p, 0);
        }
      }
    | literal=FloatLiteral
      {
        IPosition p = new AntlrPosition($literal);
        float v = 0.0f;
        if (Single.TryParse($literal.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) {
            $l = new LiteralValue<float>(p, v);
        } else {
            NotifyErrorListeners($literal, "Float literal not recognised.", null);
            $l = new LiteralValue<float>(p, 0.0f);
        }
      }
    | literal=StringLiteral
      {
        IPosition p = new AntlrPosition($literal);
        string val = $literal.text.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
        $l = new LiteralValue<string>(p, val);
      }
    | literal=TrueValue
      {
        IPosition p = new AntlrPosition($literal);
        $l = new LiteralValue<bool>(p, true);
      }
    | literal=FalseValue
      {
        IPosition p = new AntlrPosition($literal);
        $l = new LiteralValue<bool>(p, false);
      }
    ;

// Lexer rules

FIND : 'FIND' ;
FROM : 'FROM' ;
WHERE : 'WHERE' ;
AND : 'AND' ;
OR : 'OR' ;
NOT : 'NOT' ;
EQUALITY : '==' ;
LT : '<' ;
LTEQ : '<=' ;
GT : '>' ;
GTEQ : '>=' ;
LPAREN : '(' ;
RPAREN : ')' ;
COMMA : ',' ;
PERIOD : '.' ;
CONTAINS : 'CONTAINS' ;
MATCHES : 'MATCHES' ;

// IDENTIFIER comes before TrueValue and FalseValue, so it spells out every name but TRUE and FALSE.
IDENTIFIER
    : [a-zA-EG-SU-Z_] (IDENTIFIER_NONDIGIT | DIGIT)*
    | 'T' ( | [a-zA-QS-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
          | 'R' ( | [a-zA-TV-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
                | 'U' ( | [a-zA-DF-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
                      | 'E' (IDENTIFIER_NONDIGIT | DIGIT)+ ) ) )
    | 'F' ( | [a-zB-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
          | 'A' ( | [a-zA-KM-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
                | 'L' ( | [a-zA-RT-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
                      | 'S' ( | [a-zA-DF-Z_0-9] (IDENTIFIER_NONDIGIT | DIGIT)*
                            | 'E' (IDENTIFIER_NONDIGIT | DIGIT)+ ) ) ) )
    ;
IDENTIFIER_NONDIGIT : [a-zA-Z_] ;
// Not a fragment (the generated files give it token type 20), so a lone digit lexes as DIGIT, not
// as IntegerLiteral: a one-digit number is written with a leading zero (05).
DIGIT : [0-9] ;
IntegerLiteral : '-'? DIGIT+ ;
FloatLiteral : '-'? DIGIT+ '.' DIGIT+ ;
TrueValue : 'TRUE' ;
FalseValue : 'FALSE' ;
RegularExpressionLiteral : '/' (RegularExpressionEscape | ~[/\r\n])* '/' ;
RegularExpressionEscape : '\\/' ;
StringLiteral : '"' StringCharacters? '"' ;

fragment ESC : '\\' [btnfr"'\\] ;
fragment StringCharacters : StringCharacter+ ;
fragment StringCharacter : ~["\\] | ESC ;
