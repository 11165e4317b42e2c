/*
 * Represents a chain of boolean terms: a leading term, then a logical operator, then a right side
 * that is another chain, a single term or an expression composite.
 */
using System;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class BooleanCompositeExpression : AstNodeBase
    {
        #region Constructor(s)
        public BooleanCompositeExpression(IPosition position, BooleanTerm term, 
            LogicalOperatorType op, IAstNode rhs)
            : base(position)
        {
            // The right side is typed IAstNode, so its kind is checked at runtime; any other kind,
            // and null too, throws NotSupportedException before any property is set.
            if (!(rhs is BooleanCompositeExpression) && 
                !(rhs is BooleanTerm) && 
                !(rhs is ExpressionComposite))
                throw (new NotSupportedException("Right-hand side must be BooleanCompositeExpression or BooleanTerm or BooleanExpressionComposite."));

            this.Term = term;
            this.Operator = op;
            this.Expression = rhs;
        }
        #endregion // Constructor(s)

        #region Properties
        public BooleanTerm Term { get; private set; }

        public LogicalOperatorType Operator { get; private set; }

        public IAstNode Expression { get; private set; }
        #endregion // Properties
    }
}
