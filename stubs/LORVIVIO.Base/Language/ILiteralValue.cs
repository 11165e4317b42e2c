// Stand-in for LORVIVIO.Base.Language.ILiteralValue (maker's framework library, not available).
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// An AST node holding a literal value.
    /// </summary>
    public interface ILiteralValue : IAstNode
    {
    }
}
