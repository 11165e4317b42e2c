/*
 * Tests for the ReconcileFiles extension on a Perforce client, run against a local test depot. The
 * constructor submits three files and connects a client to the depot folder. Each test then
 * changes the workspace, reconciles and checks the returned file specs and, through fstat, what is
 * opened. Dispose removes the depot after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Perforce.P4;
using Solvitra.AssetManager.P4API.ReconcileExtensions;
using Tests.WaveImportLib;
using Xunit;

namespace Tests.SolvitraAssetManagerP4APIReconcileExtensions
{
    public class ReconcileCommandTests : IDisposable
    {
        private readonly TestDepot depot = new TestDepot();
        private readonly string root;
        private readonly Connection connection;
        private readonly Client client = new Client { Name = "ws" };

        public ReconcileCommandTests()
        {
            root = depot.Workspace;
            // Each file is submitted with content built from its own name.
            depot.Submit(new[] { "kept.xml", "edited.xml", "deleted.xml" }.ToDictionary(f => "//depot/" + f, f => Encoding.UTF8.GetBytes("<" + f + " />")));
            // The connection uses the depot folder path as its port and the workspace client named
            // in the field.
            connection = new Connection(new Server(new ServerAddress(Port))) { UserName = "bob", Client = client };
        }

        private string Port
        {
            get { return Path.Combine(depot.Folder, "depot"); }
        }

        /// <summary>The files opened in the workspace, as "depot path action".</summary>
        private IEnumerable<string> Opened()
        {
            // Only files opened in the workspace carry an action field in their fstat record, so
            // those records are the opened files.
            return depot.Engine.Run("fstat", new[] { "//depot/..." }).Records.Where(r => r.ContainsKey("action")).Select(r => r["depotFile"] + " " + r["action"]);
        }

        public void Dispose()
        {
            depot.Dispose();
        }

        [Fact]
        public void ReconcileOpensAddedEditedAndDeletedFiles()
        {
            File.WriteAllText(Path.Combine(root, "added.xml"), "<new />");
            // The attribute is reset so the workspace file can be written even if it was synced
            // read-only.
            File.SetAttributes(Path.Combine(root, "edited.xml"), FileAttributes.Normal);
            File.WriteAllText(Path.Combine(root, "edited.xml"), "<changed />");
            File.SetAttributes(Path.Combine(root, "deleted.xml"), FileAttributes.Normal);
            File.Delete(Path.Combine(root, "deleted.xml"));

            // -1 is passed where the preview test passes a changelist number.
            var files = client.ReconcileFiles(connection, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1));

            // Files come back ordered by depot path, each at revision 1, and the added file also
            // carries its local path.
            Assert.Equal(new[] { "//depot/added.xml", "//depot/deleted.xml", "//depot/edited.xml" }, files.Select(f => f.DepotPath.Path));
            Assert.Equal(Path.Combine(root, "added.xml"), files[0].LocalPath.Path);
            Assert.Equal(new[] { 1, 1, 1 }, files.Select(f => ((Revision)f.Version).Rev));
            Assert.Equal(new[] { "//depot/added.xml add", "//depot/deleted.xml delete", "//depot/edited.xml edit" }, Opened());
        }

        [Fact]
        public void PreviewOfAddsInAChangelistOpensNothing()
        {
            File.WriteAllText(Path.Combine(root, "added.xml"), "<new />");
            File.SetAttributes(Path.Combine(root, "edited.xml"), FileAttributes.Normal);
            File.WriteAllText(Path.Combine(root, "edited.xml"), "<changed />");
            var change = depot.AssetManager.CreateChangeList("reconcile").Number;
            var specs = new[] { new FileSpec(null, null, new LocalPath(root + "/..."), null) };

            // With Preview and Add, only the new file is reported and nothing is opened, even
            // though an edited file is also present.
            var files = client.ReconcileFiles(connection, specs, new ReconcileCmdOptions(ReconcileCmdFlags.Preview | ReconcileCmdFlags.Add, (int)change));

            Assert.Equal("//depot/added.xml", files.Single().DepotPath.Path);
            Assert.Empty(Opened());
        }

        [Fact]
        public void ReconcileOfAnUnchangedWorkspaceGivesNull()
        {
            // A workspace with nothing to reconcile gives null rather than an empty list.
            Assert.Null(client.ReconcileFiles(connection, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1)));
        }

        [Fact]
        public void FailingReconcileThrowsP4Exception()
        {
            // The connection names a client that does not exist in the depot, so the command
            // fails.
            var unknown = new Connection(new Server(new ServerAddress(Port))) { UserName = "bob", Client = new Client { Name = "nosuchclient" } };

            var e = Assert.Throws<P4Exception>(() => client.ReconcileFiles(unknown, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1)));

            // The failure surfaces as a P4Exception whose message carries the server's error text.
            Assert.Contains("unknown", e.Message);
        }
    }
}
