// Stand-in for LORVIVIO.Editor.SmartArgumentNullException (maker's editor framework, not available).
using System;
using System.Linq.Expressions;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// ArgumentNullException whose parameter name is taken from a lambda naming the argument,
    /// e.g. new SmartArgumentNullException(() => reader).
    /// </summary>
    public class SmartArgumentNullException : ArgumentNullException
    {
        public SmartArgumentNullException(Expression<Func<object>> argument)
            : base(GetName(argument))
        {
        }

        private static string GetName(Expression<Func<object>> argument)
        {
            Expression body = argument.Body;
            UnaryExpression convert = body as UnaryExpression;
            if (convert != null)
            {
                body = convert.Operand;
            }

            MemberExpression member = body as MemberExpression;
            return member != null ? member.Member.Name : body.ToString();
        }
    }
}
