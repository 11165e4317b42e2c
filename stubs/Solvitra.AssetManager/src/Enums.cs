// Stand-in for the maker's Solvitra.AssetManager.Infrastructure.Enums: the values the audio tools use.
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum AssetManagerType
    {
        Perforce
    }

    /// <summary>Outcome of a raw command request.</summary>
    public enum RequestStatus
    {
        NotRun,
        Succeeded,
        Failed
    }

    /// <summary>How a file opened for integrate is resolved.</summary>
    public enum ResolveAction
    {
        AcceptTheirs
    }
}
