/*
 * Carries one typed literal; the Evaluate extensions choose their comparison by its exact type
 * argument, such as string, Regex or Boolean.
 */
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class LiteralValue<T> : AstNodeBase, ILiteralValue
    {
        #region Constructor(s)
        public LiteralValue(IPosition position, T value)
            : base(position)
        {
            Value = value;
        }
        #endregion // Constructor(s)

        #region Properties
        public T Value { get; private set; }
        #endregion // Properties
    }
}
