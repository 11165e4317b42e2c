/*
 * Holds one comparison, made of an object property, an operator and a literal, plus an Invert
 * flag; the constructor stores all four as given without null checks.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class BooleanTerm : AstNodeBase
    {
        #region Constructor(s)
        public BooleanTerm(IPosition position, bool invert, ObjectProperty objectProperty, 
            OperatorType op, ILiteralValue literal)
            : base(position)
        {
            this.Invert = invert;
            this.ObjectProperty = objectProperty;
            this.Operation = op;
            this.Literal = literal;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// This class only stores the flag; nothing here negates a result.
        /// </summary>
        public bool Invert { get; private set; }

        public ObjectProperty ObjectProperty { get; private set; }

        public OperatorType Operation { get; private set; }

        public ILiteralValue Literal { get; private set; }
        #endregion // Properties
    }
}
