// Stand-in for LORVIVIO.Base.Language.IPosition (maker's framework library, not available).
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// A position in a parsed source text.
    /// </summary>
    public interface IPosition
    {
        /// <summary>
        /// Line number (1-based).
        /// </summary>
        int Line { get; }

        /// <summary>
        /// Character position within the line (0-based).
        /// </summary>
        int Column { get; }
    }
}
