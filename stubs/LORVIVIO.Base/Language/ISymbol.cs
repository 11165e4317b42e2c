// Stand-in for LORVIVIO.Base.Language.ISymbol<T> (maker's framework library, not available).
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// A named symbol of kind T.
    /// </summary>
    public interface ISymbol<T>
    {
        string Name { get; }

        T Type { get; }
    }
}
