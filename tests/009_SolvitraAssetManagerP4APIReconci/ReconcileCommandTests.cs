using System;
using System.IO;
using System.Linq;
using Perforce.P4;
using Solvitra.AssetManager.P4API.ReconcileExtensions;
using Xunit;

namespace Tests.SolvitraAssetManagerP4APIReconci
{
    public class ReconcileCommandTests : IDisposable
    {
        private readonly TestDepot depot = new TestDepot();
        private readonly string root;
        private readonly Connection connection;
        private readonly Client client = new Client { Name = "ws" };

        public ReconcileCommandTests()
        {
            root = depot.Workspace("ws");
            depot.Submit("ws", "kept.xml", "edited.xml", "deleted.xml");
            connection = new Connection(new Server(new ServerAddress(depot.Port))) { UserName = TestDepot.User, Client = client };
        }

        public void Dispose()
        {
            depot.Dispose();
        }

        [Fact]
        public void ReconcileOpensAddedEditedAndDeletedFiles()
        {
            File.WriteAllText(Path.Combine(root, "added.xml"), "<new />");
            File.SetAttributes(Path.Combine(root, "edited.xml"), FileAttributes.Normal);
            File.WriteAllText(Path.Combine(root, "edited.xml"), "<changed />");
            File.SetAttributes(Path.Combine(root, "deleted.xml"), FileAttributes.Normal);
            File.Delete(Path.Combine(root, "deleted.xml"));

            var files = client.ReconcileFiles(connection, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1));

            Assert.Equal(new[] { "//depot/added.xml", "//depot/deleted.xml", "//depot/edited.xml" }, files.Select(f => f.DepotPath.Path));
            Assert.Equal(Path.Combine(root, "added.xml"), files[0].LocalPath.Path);
            Assert.Equal(new[] { 1, 1, 1 }, files.Select(f => ((Revision)f.Version).Rev));
            var opened = depot.P4("ws", "opened");
            Assert.Contains("//depot/added.xml#1 - add default change", opened);
            Assert.Contains("//depot/edited.xml#1 - edit default change", opened);
            Assert.Contains("//depot/deleted.xml#1 - delete default change", opened);
        }

        [Fact]
        public void PreviewOfAddsInAChangelistOpensNothing()
        {
            File.WriteAllText(Path.Combine(root, "added.xml"), "<new />");
            File.SetAttributes(Path.Combine(root, "edited.xml"), FileAttributes.Normal);
            File.WriteAllText(Path.Combine(root, "edited.xml"), "<changed />");
            var change = depot.P4("ws", "change -i", "Change: new\nDescription:\n\treconcile\n").Split(' ')[1];
            var specs = new[] { new FileSpec(null, null, new LocalPath(root + "/..."), null) };

            var files = client.ReconcileFiles(connection, specs, new ReconcileCmdOptions(ReconcileCmdFlags.Preview | ReconcileCmdFlags.Add, int.Parse(change)));

            Assert.Equal("//depot/added.xml", files.Single().DepotPath.Path);
            Assert.Equal("", depot.P4("ws", "opened"));
        }

        [Fact]
        public void ReconcileOfAnUnchangedWorkspaceGivesNull()
        {
            Assert.Null(client.ReconcileFiles(connection, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1)));
        }

        [Fact]
        public void FailingReconcileThrowsP4Exception()
        {
            var unknown = new Connection(new Server(new ServerAddress(depot.Port))) { UserName = TestDepot.User, Client = new Client { Name = "nosuchclient" } };

            var e = Assert.Throws<P4Exception>(() => client.ReconcileFiles(unknown, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1)));

            Assert.Contains("unknown", e.Message);
        }
    }
}
