/*
 * Joins two expressions with a logical operator so that chains can nest on both sides. The two
 * constructors differ only in the type of the left operand, a chain or another composite. Both
 * accept a right side only when it is a chain or a composite.
 */
using System;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class ExpressionComposite : AstNodeBase
    {
        #region Constructor(s)
        public ExpressionComposite(IPosition position,
            BooleanCompositeExpression lhs, LogicalOperatorType op, IAstNode rhs)
            : base(position)
        {
            // A bare BooleanTerm or null on the right throws NotSupportedException, unlike
            // BooleanCompositeExpression, which also accepts a term in that place.
            if (!(rhs is BooleanCompositeExpression) && !(rhs is ExpressionComposite))
                throw (new NotSupportedException("Right-hand side must be BooleanCompositeExpression or BooleanExpressionComposite."));

            this.LeftHandExpression = lhs;
            this.Operator = op;
            this.RightHandExpression = rhs;
        }

        public ExpressionComposite(IPosition position,
            ExpressionComposite lhs, LogicalOperatorType op, IAstNode rhs)
            : base(position)
        {
            if (!(rhs is BooleanCompositeExpression) && !(rhs is ExpressionComposite))
                throw (new NotSupportedException("Right-hand side must be BooleanCompositeExpression or BooleanExpressionComposite."));

            this.LeftHandExpression = lhs;
            this.Operator = op;
            this.RightHandExpression = rhs;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Typed IAstNode because it holds either kind of left operand.
        /// </summary>
        public IAstNode LeftHandExpression { get; private set; }

        public LogicalOperatorType Operator { get; private set; }

        public IAstNode RightHandExpression { get; private set; }
        #endregion // Properties
    }
}
