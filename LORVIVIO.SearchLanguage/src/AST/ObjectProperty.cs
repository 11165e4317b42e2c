/*
 * Names a property on an object and prints it as object name, a dot, then property name; the
 * constructor rejects only a null property symbol.
 */
using System;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class ObjectProperty : AstNodeBase
    {
        #region Constructor(s)
        public ObjectProperty(IPosition position, SearchSymbol obj, SearchSymbol property)
            : base(position)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            this.Object = obj;
            this.Property = property;
        }
        #endregion // Constructor(s)

        #region Properties
        public SearchSymbol Object { get; private set; }

        public SearchSymbol Property { get; private set; }
        #endregion // Properties

        public override string ToString()
        {
            // For example, symbols named a and b give "a.b"; both symbols' names are read here.
            return String.Format("{0}.{1}", Object.Name, Property.Name);
        }
    }
}
