// Stand-in for LORVIVIO.Interop.Antlr.AntlrPosition (maker's ANTLR glue library, not available).
using Antlr4.Runtime;
using LORVIVIO.Base.Language;

namespace LORVIVIO.Interop.Antlr
{
    /// <summary>
    /// Source position taken from an ANTLR token, or copied from another position.
    /// </summary>
    public class AntlrPosition : IPosition
    {
        /// <summary>
        /// Position of the token's first character; a null token gives line 0, column 0.
        /// </summary>
        public AntlrPosition(IToken token)
        {
            if (null != token)
            {
                Line = token.Line;
                Column = token.Column;
            }
        }

        /// <summary>
        /// Copy of another position; a null position gives line 0, column 0.
        /// </summary>
        public AntlrPosition(IPosition position)
        {
            if (null != position)
            {
                Line = position.Line;
                Column = position.Column;
            }
        }

        public int Line { get; private set; }

        public int Column { get; private set; }
    }
}
