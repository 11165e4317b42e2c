// Stand-in for the maker's Solvitra.AssetManager.P4API: P4AssetManager, its changelists and assets,
// over the depot engine of the p4 stand-in (stubs/p4), so the p4 command line sees what it writes.
using System;
using System.Collections.Generic;
using System.Linq;
using P4Stub;
using Solvitra.AssetManager.Infrastructure;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;

namespace Solvitra.AssetManager.P4API
{
    /// <summary>
    /// An asset manager over one workspace of a depot. The depot is the folder named by port (or
    /// by server when port is empty, or by the P4PORT setting when both are); client and user fall
    /// back to P4CLIENT and P4USER. The workspace's view maps depot and local paths, so the
    /// depot root is not needed; the stand-in checks no password.
    /// </summary>
    public class P4AssetManager : IAssetManager
    {
        private readonly Engine engine;

        /// <summary>
        /// The login flag is ignored as well: no login command runs, even when the factory passes
        /// true for a non-empty password.
        /// </summary>
        public P4AssetManager(string server, string port, string client, string user, string password, string depotRoot, bool login)
        {
            var settings = P4Settings.Load();
            if (!string.IsNullOrEmpty(port))
                settings.Port = port;
            else if (!string.IsNullOrEmpty(server))
                settings.Port = server;
            if (!string.IsNullOrEmpty(client))
                settings.Client = client;
            if (!string.IsNullOrEmpty(user))
                settings.User = user;
            engine = new Engine(settings);
            RequestHandler = new RequestHandler(engine);
        }

        public string Root
        {
            get { return engine.ClientRoot; }
        }

        public RequestHandler RequestHandler { get; private set; }

        internal Engine Engine
        {
            get { return engine; }
        }

        /// <summary>True when the depot folder and the workspace exist.</summary>
        public bool Connect()
        {
            return engine.ClientRoot != null;
        }

        public string GetLocalPath(string path)
        {
            return engine.ToLocalPath(path);
        }

        public string GetDepotPath(string path)
        {
            return engine.ToDepotPath(path);
        }

        public bool GetLatest(string path, bool force = false, string changeListNumber = null)
        {
            var spec = engine.ToFileSpec(path);
            if (!string.IsNullOrEmpty(changeListNumber))
                spec += "@" + changeListNumber;
            return Sync(spec, force);
        }

        public bool GetLatest(IAsset asset, bool force)
        {
            return Sync(asset.DepotPath, force);
        }

        public bool GetRevision(string path, uint revision, bool force)
        {
            return Sync(engine.ToFileSpec(path) + "#" + revision, force);
        }

        public bool GetPrevious(string path, bool force)
        {
            var stat = Stat(path);
            if (stat == null)
                return false;
            int rev;
            if (!int.TryParse(stat.Get("haveRev"), out rev) && !int.TryParse(stat.Get("headRev"), out rev))
                return false;
            return Sync(stat["depotFile"] + "#" + Math.Max(rev - 1, 0), force);
        }

        public bool ExistsAsAsset(string path, bool includeDeleted = false)
        {
            var stat = Stat(path);
            return stat != null && stat.ContainsKey("headRev") && (includeDeleted || stat.Get("headAction") != "delete");
        }

        public DateTime GetLatestCheckinTime(string path)
        {
            var stat = Stat(path);
            long time;
            if (stat == null || !long.TryParse(stat.Get("headTime"), out time))
                return DateTime.MinValue;
            return DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime;
        }

        public IChangeList CreateChangeList(string description)
        {
            var result = engine.Run("change", new[] { "-i" }, Engine.ChangeSpec("new", description));
            if (result.Errors.Count > 0)
                return null;
            return new P4ChangeList(this, uint.Parse(result.Records[0]["change"]), true);
        }

        public IChangeList GetChangeList(string number, bool loadAssets)
        {
            uint value;
            return uint.TryParse(number, out value) ? GetChangeList(value, loadAssets) : null;
        }

        public IChangeList GetChangeList(uint number, bool loadAssets)
        {
            var changeList = new P4ChangeList(this, number, loadAssets);
            return changeList.Exists ? changeList : null;
        }

        public string GetUserEmailAddress(string user)
        {
            var result = engine.Run("user", new[] { "-o", user });
            return result.Records.Count > 0 ? result.Records[0].Get("Email") : null;
        }

        /// <summary>
        /// The files under the path that are not deleted, at head or at the given changelist
        /// (negative: head); with getLatest they are synced first.
        /// </summary>
        public IList<IAsset> GetAssets(string path, bool getLatest, int changeList = -1)
        {
            var spec = engine.ToFileSpec(path) + (changeList >= 0 ? "@" + changeList : string.Empty);
            if (getLatest)
                Sync(spec, false);
            return engine.Run("files", new[] { spec }).Records
                .Where(r => r.Get("action") != "delete")
                .Select(r => (IAsset)new P4Asset(this, null, r["depotFile"], int.Parse(r["rev"]), r["action"]))
                .ToList();
        }

        /// <summary>
        /// The action argument is ignored: every resolve runs with -at and takes the depot's
        /// version, whatever ResolveAction is passed.
        /// </summary>
        public bool Resolve(string path, ResolveAction action)
        {
            return engine.Run("resolve", new[] { "-at", path }).Errors.Count == 0;
        }

        /// <summary>Opens the target for branch or integrate from the source, in the given changelist.</summary>
        public bool IntegrateChanges(string sourcePath, string targetPath, int changeList)
        {
            var source = engine.ToFileSpec(sourcePath);
            var target = engine.ToFileSpec(targetPath);
            if (source.EndsWith("...") && !target.EndsWith("..."))
                target = target.TrimEnd('/', '\\') + "/...";
            var result = engine.Run("integrate", new[] { "-c", changeList.ToString(), source, target });
            return result.Errors.Count == 0;
        }

        internal P4Record Stat(string path)
        {
            var result = engine.Run("fstat", new[] { "-Ol", path });
            return result.Records.FirstOrDefault();
        }

        private bool Sync(string spec, bool force)
        {
            var result = engine.Run("sync", force ? new[] { "-f", spec } : new[] { spec });
            return result.Errors.Count == 0 && (result.Records.Count > 0 || result.Warnings.All(w => w.Contains("up-to-date")));
        }
    }

    /// <summary>
    /// A changelist; a pending one lists its opened files, a submitted one the revisions it made.
    /// </summary>
    public class P4ChangeList : IChangeList
    {
        private readonly P4AssetManager assetManager;
        private readonly bool loadAssets;
        private string description;
        private List<IAsset> assets = new List<IAsset>();

        public P4ChangeList(P4AssetManager assetManager, uint number, bool loadAssets)
        {
            this.assetManager = assetManager;
            this.loadAssets = loadAssets;
            Number = number;
            Refresh();
        }

        public uint Number { get; private set; }

        public string NumberAsString
        {
            get { return Number.ToString(); }
        }

        public string Username { get; private set; }
        public bool Exists { get; private set; }
        public bool Pending { get; private set; }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                if (Pending)
                    assetManager.Engine.Run("change", new[] { "-i" }, Engine.ChangeSpec(NumberAsString, value));
            }
        }

        public IAssetManager AssetManager
        {
            get { return assetManager; }
        }

        public IList<IAsset> Assets
        {
            get { return assets; }
        }

        public IEnumerable<string> AssetLocalPaths
        {
            get { return assets.Select(a => a.LocalPath); }
        }

        public IAsset GetAsset(string path)
        {
            var depotPath = assetManager.GetDepotPath(path);
            return assets.FirstOrDefault(a => string.Equals(a.DepotPath, depotPath, StringComparison.OrdinalIgnoreCase));
        }

        public IAsset CheckoutAsset(string path, bool lock_asset = false)
        {
            var engine = assetManager.Engine;
            if (engine.Run("edit", new[] { "-c", NumberAsString, path }).Errors.Count > 0)
                return null;
            if (lock_asset && engine.Run("lock", new[] { "-c", NumberAsString, path }).Errors.Count > 0)
                return null;
            Refresh();
            var asset = GetAsset(path);
            if (asset != null)
                return asset;
            // Opened in another changelist of this workspace: the checkout stands, this list stays empty.
            var stat = assetManager.Stat(path);
            if (stat == null || !stat.ContainsKey("action"))
                return null;
            return new P4Asset(assetManager, null, stat["depotFile"], int.Parse(stat.Get("workRev") ?? "0"), stat["action"]);
        }

        public IAsset MarkAssetForAdd(string path)
        {
            if (assetManager.Engine.Run("add", new[] { "-c", NumberAsString, path }).Errors.Count > 0)
                return null;
            Refresh();
            return GetAsset(path);
        }

        public bool RevertUnchanged()
        {
            var ok = assetManager.Engine.Run("revert", new[] { "-a", "-c", NumberAsString }).Errors.Count == 0;
            Refresh();
            return ok;
        }

        public bool Revert(bool deleteChangeList, bool keepLocalFiles = false)
        {
            var args = keepLocalFiles ? new[] { "-k", "-c", NumberAsString } : new[] { "-c", NumberAsString };
            var ok = assetManager.Engine.Run("revert", args).Errors.Count == 0;
            Refresh();
            return ok && (!deleteChangeList || Delete());
        }

        public bool Delete()
        {
            return assetManager.Engine.Run("change", new[] { "-d", NumberAsString }).Errors.Count == 0;
        }

        public bool Submit()
        {
            string number;
            return Submit(out number);
        }

        public bool Submit(out string submittedNumber)
        {
            submittedNumber = null;
            var result = assetManager.Engine.Run("submit", new[] { "-c", NumberAsString });
            if (result.Errors.Count > 0)
                return false;
            submittedNumber = result.Records.Last()["submittedChange"];
            Number = uint.Parse(submittedNumber);
            Refresh();
            return true;
        }

        public void Refresh()
        {
            var engine = assetManager.Engine;
            var result = engine.Run("describe", new[] { "-s", NumberAsString });
            Exists = result.Errors.Count == 0 && result.Records.Count > 0;
            assets = new List<IAsset>();
            if (!Exists)
                return;
            var record = result.Records[0];
            Username = record.Get("user");
            description = record.Get("desc");
            Pending = record.Get("status") == "pending";
            if (!loadAssets)
                return;
            for (int i = 0; record.ContainsKey("depotFile" + i); i++)
            {
                int rev;
                int.TryParse(record.Get("rev" + i), out rev);
                assets.Add(new P4Asset(assetManager, this, record["depotFile" + i], rev, record.Get("action" + i)));
            }
        }
    }

    /// <summary>
    /// One file of a changelist (or of the depot, for GetAssets).
    /// </summary>
    public class P4Asset : IAsset
    {
        private readonly P4AssetManager assetManager;
        private readonly P4ChangeList changeList;

        public P4Asset(P4AssetManager assetManager, P4ChangeList changeList, string depotPath, int revision, string action)
        {
            this.assetManager = assetManager;
            this.changeList = changeList;
            DepotPath = depotPath;
            Revision = revision;
            Action = action;
        }

        public string DepotPath { get; private set; }
        public int? Revision { get; private set; }
        public string Action { get; private set; }

        public string LocalPath
        {
            get { return assetManager.GetLocalPath(DepotPath); }
        }

        public bool Revert(bool refreshChangeList)
        {
            var ok = assetManager.Engine.Run("revert", new[] { DepotPath }).Errors.Count == 0;
            if (refreshChangeList && changeList != null)
                changeList.Refresh();
            return ok;
        }
    }
}
