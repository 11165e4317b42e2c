/*
 * Links a string literal to a following expression through a logical operator, so chains can be
 * built by nesting; none of the three parts is checked, so the expression may be null.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class StringLiteralExpression : AstNodeBase
    {
        #region Constructor(s)
        public StringLiteralExpression(IPosition position,
            LiteralValue<string> literal, LogicalOperatorType op, IAstNode expression)
            : base(position)
        {
            this.Literal = literal;
            this.Operator = op;
            this.Expression = expression;
        }
        #endregion // Constructor(s)

        #region Properties
        public LiteralValue<string> Literal { get; private set; }

        public LogicalOperatorType Operator { get; private set; }

        public IAstNode Expression { get; private set; }
        #endregion // Properties
    }
}
