/*
 * Fixed record of one wave file in the depot: its full depot path, its name below the asset root,
 * and its last p4 action.
 */
using CommitWatcher.Enums;

namespace CommitWatcher.Data
{
    public class P4Wave
    {
        public readonly string AssetName;
        public readonly string DepotPath;
        public readonly P4State State;

        public P4Wave(string depotPath, string assetName, P4State state)
        {
            DepotPath = depotPath;
            State = state;
            AssetName = assetName;
        }
    }
}
