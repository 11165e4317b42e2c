// Stand-in for LORVIVIO.Base.Language.ISyntaxError and SyntaxError (maker's framework library, not available).
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// A syntax error found while parsing.
    /// </summary>
    public interface ISyntaxError
    {
        /// <summary>
        /// Where the error occurred; may be null.
        /// </summary>
        IPosition Position { get; }

        string Message { get; }
    }

    /// <summary>
    /// Plain syntax error record.
    /// </summary>
    public class SyntaxError : ISyntaxError
    {
        public SyntaxError(IPosition position, string message)
        {
            Position = position;
            Message = message;
        }

        public IPosition Position { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            if (null == Position)
                return Message;
            return string.Format("({0},{1}): {2}", Position.Line, Position.Column, Message);
        }
    }
}
