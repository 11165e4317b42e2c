/*
 * Represents a method call on a named object with literal arguments, and formats itself back as
 * text. The short constructor gives an empty argument list, so ToString prints empty parentheses,
 * as in "a.m()".
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Language;

namespace LORVIVIO.SearchLanguage.AST
{
    public class ObjectMethodCall : AstNodeBase
    {
        #region Constructor(s)
        public ObjectMethodCall(IPosition position,
            SearchSymbol obj, SearchSymbol method) 
            : base(position)
        {
            this.Object = obj;
            this.Method = method;
            // An empty array rather than null lets ToString join the arguments without a check.
            this.Parameters = new ILiteralValue[0];
        }

        public ObjectMethodCall(IPosition position, 
            SearchSymbol obj, SearchSymbol method, IEnumerable<ILiteralValue> parameters) 
            : base(position)
        {
            this.Object = obj;
            this.Method = method;
            // The sequence is stored by reference and not copied; a null sequence makes ToString
            // throw.
            this.Parameters = parameters;
        }
        #endregion // Constructor(s)

        #region Properties
        public SearchSymbol Object { get; private set; }

        public SearchSymbol Method { get; private set; }

        public IEnumerable<ILiteralValue> Parameters { get; private set; }

        public override string ToString()
        {
            // Parameters are joined with ", " and use each literal's ToString. A null Object or
            // Method throws NullReferenceException here.
            return String.Format("{0}.{1}({2})", Object.Name, Method.Name, String.Join(", ", Parameters));
        }
        #endregion // Properties
    }
}
