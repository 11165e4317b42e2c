// Stand-in for the maker's Solvitra.AssetManager.Main: the factory the audio tools get an asset manager from.
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.P4API;

namespace Solvitra.AssetManager.Main
{
    public static class AssetManagerFactory
    {
        /// <summary>
        /// Makes an asset manager of the given type; it logs in when a password is given. Call
        /// Connect before use.
        /// </summary>
        public static IAssetManager GetInstance(AssetManagerType type, string server, string port, string client,
            string user, string password, string depotRoot)
        {
            switch (type)
            {
                case AssetManagerType.Perforce:
                    return new P4AssetManager(server, port, client, user, password, depotRoot, !string.IsNullOrEmpty(password));
                default:
                    return null;
            }
        }
    }
}
