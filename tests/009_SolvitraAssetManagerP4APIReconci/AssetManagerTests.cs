using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Perforce;
using Xunit;

namespace Tests.SolvitraAssetManagerP4APIReconci
{
    /// <summary>
    /// The asset-manager path that CommitWatcher and DstarRecordedCheckboxAutomation take: a
    /// workspace synced, files checked out and submitted, unchanged files reverted.
    /// </summary>
    public class AssetManagerTests : IDisposable
    {
        private readonly TestDepot depot = new TestDepot();
        private readonly string root;
        private readonly IAssetManager assetManager;

        public AssetManagerTests()
        {
            depot.Workspace("seed");
            depot.Submit("seed", "audio/a.xml", "audio/b.xml", "audio/sub/c.xml");
            root = depot.Workspace("ws");
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, "", depot.Port, "ws", TestDepot.User, "", "//depot/");
            Assert.True(assetManager.Connect());
        }

        public void Dispose()
        {
            depot.Dispose();
        }

        [Fact]
        public void GetLatestSyncsAFolderIntoTheWorkspace()
        {
            Assert.True(assetManager.GetLatest("//depot/audio/", false));

            Assert.Equal(Path.Combine(root, "audio", "sub", "c.xml"), assetManager.GetLocalPath("//depot/audio/sub/c.xml"));
            Assert.Equal("<Item name=\"audio/sub/c.xml\" />\n", File.ReadAllText(assetManager.GetLocalPath("//depot/audio/sub/c.xml")));
            Assert.False(assetManager.GetLatest("//depot/nothing/here.xml", false));
        }

        [Fact]
        public void CheckoutAndSubmitIsReportedByDescribe()
        {
            assetManager.GetLatest("//depot/audio/", false);
            var local = assetManager.GetLocalPath("//depot/audio/a.xml");
            var added = Path.Combine(root, "audio", "new.xml");
            var changeList = assetManager.CreateChangeList("Mark pack for rebuild");

            Assert.NotNull(changeList.CheckoutAsset(local, lock_asset: true));
            File.WriteAllText(local, "<Item name=\"edited\" />\n");
            File.WriteAllText(added, "<Item />\n");
            Assert.NotNull(changeList.MarkAssetForAdd(added));
            string number;
            Assert.True(changeList.Submit(out number));

            var described = depot.P4("ws", "describe -s " + number);
            Assert.StartsWith("Change " + number + " by alice@ws on ", described);
            Assert.Contains("\r\n\tMark pack for rebuild\r\n", described);
            Assert.Contains("\r\n... //depot/audio/a.xml#2 edit\r\n... //depot/audio/new.xml#1 add\r\n", described);
            Assert.Equal(new[] { "add", "edit" }, assetManager.GetChangeList(number, true).Assets.Select(a => a.Action).OrderBy(a => a));
        }

        [Fact]
        public void RevertUnchangedLeavesOnlyEditedFiles()
        {
            assetManager.GetLatest("//depot/audio/", false);
            var changeList = assetManager.CreateChangeList("Update recorded property");
            var edited = assetManager.GetLocalPath("//depot/audio/a.xml");
            changeList.CheckoutAsset(edited);
            changeList.CheckoutAsset("//depot/audio/b.xml");
            File.WriteAllText(edited, "<Item name=\"recorded\" />\n");

            Assert.True(changeList.RevertUnchanged());

            Assert.Equal("//depot/audio/a.xml", changeList.Assets.Single().DepotPath);
            var fstat = new P4RunCmdRequest("fstat", new List<string> { "//depot/audio/b.xml" });
            assetManager.RequestHandler.ActionRequest(fstat);
            Assert.Equal(RequestStatus.Succeeded, fstat.Status);
            Assert.Equal("", fstat.RecordSet.Records[0].Fields["action"]);
            Assert.True(changeList.Submit());
        }
    }
}
