using System;
using LORVIVIO.SearchLanguage.AST;

namespace LORVIVIO.SearchLanguage.Model
{
	/// <summary>
    /// Model evaluation extension methods.
    /// </summary>
    public static class EvaluateExtensions
    {
        /// <summary>
        /// Compares with the overload for the literal's type: a string literal (CONTAINS, ==) or a
        /// regular expression (MATCHES). Any other literal gives false.
        /// </summary>
        public static bool Evaluate(this string lhs, LORVIVIO.Base.Language.ILiteralValue rhs, OperatorType op)
        {
            LiteralValue<string> stringLiteral = rhs as LiteralValue<string>;
            return stringLiteral != null ? lhs.Evaluate(stringLiteral, op) : lhs.Evaluate(rhs as LiteralValue<System.Text.RegularExpressions.Regex>, op);
        }

        /// <summary>
        /// Returns false for any null operand and for every operator other than StringContains and
        /// Equals. The comparison is ordinal and case-sensitive, so "Abc" does not contain "a".
        /// </summary>
        public static bool Evaluate(this string lhs, LiteralValue<string> rhs, OperatorType op)
        {
            if (null == lhs || null == rhs)
                return false;
            
            switch (op)
            {
                case OperatorType.Equals:
                    return lhs.Equals(rhs.Value);
                case OperatorType.StringContains:
                    // A null rhs.Value makes Contains throw ArgumentNullException.
                    return lhs.Contains(rhs.Value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns false for a null operand or for any operator other than Matches.
        /// </summary>
        public static bool Evaluate(this string lhs, LiteralValue<System.Text.RegularExpressions.Regex> rhs, OperatorType op)
        {
            if (null == lhs || null == rhs)
                return false;
            
            switch (op)
            {
                case OperatorType.Matches:
                    // A null rhs.Value throws NullReferenceException here.
                    return rhs.Value.IsMatch(lhs);
                default:
                    return false;
            }
        }

        /// <summary>
        /// lhs is a value type, so only rhs needs the null check. Only Equals is supported; any
        /// other operator gives false.
        /// </summary>
        public static bool Evaluate(this Boolean lhs, LiteralValue<Boolean> rhs, OperatorType op)
        {
            if (null == rhs)
                return false;

            switch (op)
            {
                case OperatorType.Equals:
                    return lhs.Equals(rhs.Value);
                default:
                    return false;
            }
        }
    } // EvaluateExtensions
}
