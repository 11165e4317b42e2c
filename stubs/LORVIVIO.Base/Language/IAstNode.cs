// Stand-in for LORVIVIO.Base.Language.IAstNode (maker's framework library, not available).
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// A node of an abstract syntax tree.
    /// </summary>
    public interface IAstNode
    {
        /// <summary>
        /// Source position of the node; may be null.
        /// </summary>
        IPosition Position { get; }
    }
}
