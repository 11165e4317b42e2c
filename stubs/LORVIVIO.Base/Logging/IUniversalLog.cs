// Stand-in for LORVIVIO.Base.Logging.Universal.IUniversalLog (maker's framework library, not available).
namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// A log that messages are written to.
    /// </summary>
    public interface IUniversalLog
    {
        void Error(string message, params object[] args);
    }
}
