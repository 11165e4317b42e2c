// Stand-in for the maker's Solvitra.AssetManager.Interfaces: the members the audio tools call.
using System;
using System.Collections.Generic;
using Solvitra.AssetManager.Infrastructure;

namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// A connection to a version-control workspace. Paths may be given in depot syntax
    /// ("//depot/...") or as local paths under the workspace root; a folder path means every file
    /// below it.
    /// </summary>
    public interface IAssetManager
    {
        /// <summary>Local root folder of the workspace.</summary>
        string Root { get; }
        /// <summary>Runs raw commands against the server.</summary>
        RequestHandler RequestHandler { get; }

        bool Connect();
        string GetLocalPath(string path);
        /// <summary>Syncs the path to head, or to the given changelist number when one is given.</summary>
        bool GetLatest(string path, bool force = false, string changeListNumber = null);
        bool GetLatest(IAsset asset, bool force);
        /// <summary>Syncs the path to the given revision.</summary>
        bool GetRevision(string path, uint revision, bool force);
        /// <summary>Syncs the path to the revision before the one in the workspace.</summary>
        bool GetPrevious(string path, bool force);
        /// <summary>True when the file is in the depot and not deleted at head (or at all, with includeDeleted).</summary>
        bool ExistsAsAsset(string path, bool includeDeleted = false);
        /// <summary>Time of the head revision's submit; DateTime.MinValue for a file not in the depot.</summary>
        DateTime GetLatestCheckinTime(string path);
        IChangeList CreateChangeList(string description);
        IChangeList GetChangeList(string number, bool loadAssets);
        IChangeList GetChangeList(uint number, bool loadAssets);
    }

    /// <summary>
    /// A pending or submitted changelist and the files in it.
    /// </summary>
    public interface IChangeList
    {
        uint Number { get; }
        string NumberAsString { get; }
        string Username { get; }
        string Description { get; set; }
        IAssetManager AssetManager { get; }
        IList<IAsset> Assets { get; }
        IEnumerable<string> AssetLocalPaths { get; }

        /// <summary>The file of this changelist with the given local or depot path, or null.</summary>
        IAsset GetAsset(string path);
        /// <summary>Opens the file for edit in this changelist (and locks it); null when that failed.</summary>
        IAsset CheckoutAsset(string path, bool lock_asset = false);
        /// <summary>Opens the file for add in this changelist; null when that failed.</summary>
        IAsset MarkAssetForAdd(string path);
        /// <summary>Reverts the files of this changelist whose content is unchanged.</summary>
        bool RevertUnchanged();
        /// <summary>Reverts every file of this changelist, then deletes the changelist when asked.</summary>
        bool Revert(bool deleteChangeList, bool keepLocalFiles = false);
        /// <summary>Deletes the (empty) pending changelist.</summary>
        bool Delete();
        bool Submit();
        bool Submit(out string submittedNumber);
        /// <summary>Reloads the file list from the server.</summary>
        void Refresh();
    }

    /// <summary>
    /// One file of a changelist.
    /// </summary>
    public interface IAsset
    {
        string DepotPath { get; }
        string LocalPath { get; }
        int? Revision { get; }
        /// <summary>The file's action in its changelist: add, edit, delete, branch, integrate.</summary>
        string Action { get; }
        /// <summary>Reverts the file; with refreshChangeList its changelist's file list is reloaded.</summary>
        bool Revert(bool refreshChangeList);
    }
}
