/*
 * Tests for services the audio tools share: the persisted project list, the lockdown status query,
 * registry settings and wave slot checker settings. The lockdown test runs a local HTTP server on
 * a free loopback port that answers every request with a fixed JSON map of branch to status. The
 * registry test adds and removes its own key. Node parses an XML string and hands its root element
 * to constructors that read from an XmlNode.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using rage;
using Xunit;

namespace Tests.Rage
{
    public class ServicesTests
    {
        private static XmlNode Node(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Projects are told apart by the name attribute of their underlying XML node.
        /// </summary>
        private static string Name(audProjectEntry entry)
        {
            return entry.Node.Attributes["name"].Value;
        }

        [Fact]
        public void KeepsAProjectList()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rage-" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(folder, "projects", "ProjectList.xml");
            try
            {
                // A missing file (and folder) gives a list holding one default project.
                var list = new audProjectList(path);
                var first = list.Projects.Single();
                Assert.Equal("New Project", Name(first));
                // Values set here must survive Save and reload, while the duplicate below must not
                // take them over.
                first.DepotRoot = "//depot/game";
                first.ProjectSettings = "x:/game/projectSettings.xml";

                // New names take the next free number: the default has none, then 2 and 3 follow.
                Assert.Equal("New Project2", Name(list.CreateProject()));
                var copy = list.DuplicateProject(first);
                Assert.Equal("New Project3", Name(copy));
                Assert.Equal(string.Empty, copy.DepotRoot);
                Assert.Equal(string.Empty, copy.ProjectSettings);

                // RemeberProject finds the name without regard to case and moves that project to
                // the front, as the reload order shows.
                list.RemeberProject("new project3");
                // Save creates the missing projects folder, since the reload below finds the file.
                list.Save();

                var loaded = new audProjectList(path);
                Assert.Equal(new[] { "New Project3", "New Project", "New Project2" }, loaded.Projects.Select(Name).ToArray());
                Assert.Equal("//depot/game", loaded.Projects[1].DepotRoot);
                Assert.Equal("x:/game/projectSettings.xml", loaded.Projects[1].ProjectSettings);
            }
            finally
            {
                // The folder exists only if Save reached it, so the cleanup checks first.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AsksTheLockdownTriggerForABranchStatus()
        {
            // Binding port 0 lets the system pick a free port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = "http://127.0.0.1:" + port + "/trigger/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var server = new Thread(() =>
                {
                    try
                    {
                        // Every request gets the same status map; GetContext throws once the
                        // listener stops, which ends the loop.
                        while (true)
                        {
                            var context = listener.GetContext();
                            byte[] body = Encoding.UTF8.GetBytes("{\"dev\": \"INLOCKDOWN\", \"devAssets\": \"INCRITICALLOCKDOWN\", \"release\": \"NOTINLOCKDOWN\"}");
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                }) { IsBackground = true };
                // A background thread, so it cannot keep the test process alive.
                server.Start();

                var status = new audLockdownStatus(Node("<LockdownStatusTrigger><TriggerUrl>" + url + "</TriggerUrl><Branch>dev</Branch></LockdownStatusTrigger>"));
                // dev reads INLOCKDOWN, and the dev assets status comes from the devAssets entry.
                Assert.Equal(audLockdownStatus.LockdownStatus.InLockdown, status.GetCurrentLockDownStatus());
                Assert.Equal(audLockdownStatus.LockdownStatus.InCriticalLockdown, status.GetDevAssetsLockdownStatus());
                Assert.Equal(audLockdownStatus.LockdownStatus.NotInLockdown, status.GetCurrentLockDownStatus("release"));
                // A branch the trigger does not know is an error, never taken for not in lockdown.
                Assert.Throws<Exception>(() => new audLockdownStatus(url, "other").GetCurrentLockDownStatus());
                listener.Stop();
            }

            // Without a TriggerUrl the constructor itself throws.
            Assert.Throws<Exception>(() => new audLockdownStatus(Node("<LockdownStatusTrigger><Branch>dev</Branch></LockdownStatusTrigger>")));
        }

        [Fact]
        public void ReadsTheAssetManagerTypeFromTheRegistry()
        {
            const string companyPath = "SOFTWARE\\Solvitra Games";
            const string keyPath = companyPath + "\\RAGE Audio\\Build Manager";
            // Mono keeps the registry in files (/etc/mono/registry); the test removes what it adds.
            Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
            try
            {
                // With no key present, the settings report that nothing was read rather than
                // throwing.
                var missing = new audRegistrySettings();
                Assert.False(missing.RegistryRead);

                using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    // Stored as a DWORD, which reads back as the integer 2.
                    key.SetValue("AssetManagerType", 2, RegistryValueKind.DWord);
                }
                var settings = new audRegistrySettings();
                Assert.True(settings.RegistryRead);
                Assert.Equal(2, settings.AssetManagerType);
            }
            finally
            {
                // Deleting from the top key also removes the parent keys CreateSubKey made; false
                // keeps a missing key from raising an error.
                Registry.LocalMachine.DeleteSubKeyTree(companyPath, false);
            }
        }

        [Fact]
        public void ReadsWaveSlotCheckerSettings()
        {
            // Recipients repeat one address, and the speech limit names PS3 and xenon with an
            // empty entry between them.
            var settings = new WaveSlotCheckerSettings(Node(@"<WaveSlotChecker>
  <NotificationRecipients><Recipient>a@example.com</Recipient><Recipient>a@example.com</Recipient><Recipient>b@example.com</Recipient></NotificationRecipients>
  <NotificationSender>checker@example.com</NotificationSender><SmtpHost>127.0.0.1</SmtpHost><SmtpPort>2525</SmtpPort>
  <Limits><Limit slot=""speech"" maxSize=""1024"" platform=""PS3;;xenon"" /><Limit slot=""music"" maxSize=""2048"" platform=""ps3"" /></Limits>
</WaveSlotChecker>"));

            // Duplicate recipients are collapsed; their order is not fixed, hence the sort.
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, settings.NotificationRecipients.OrderBy(r => r).ToArray());
            Assert.Equal("checker@example.com", settings.NotificationSender);
            Assert.Equal("127.0.0.1", settings.SmtpHost);
            Assert.Equal(2525, settings.SmtpPort);
            // Platforms are split on semicolons, empty entries are dropped and names are
            // uppercased.
            Assert.Equal(new[] { "PS3", "XENON" }, settings.WaveSlotLimits.Keys.OrderBy(k => k).ToArray());
            // Slot names are uppercased and limits for one platform keep file order; the lookup
            // with Ps3 ignores case.
            Assert.Equal(new[] { "SPEECH=1024", "MUSIC=2048" }, settings.WaveSlotLimits["Ps3"].Select(l => l.Key + "=" + l.Value).ToArray());

            // A limit without maxSize, a negative maxSize and a non-numeric SmtpPort are each
            // rejected.
            Assert.Throws<Exception>(() => new WaveSlotCheckerSettings(Node("<WaveSlotChecker><Limits><Limit slot=\"speech\" platform=\"PS3\" /></Limits></WaveSlotChecker>")));
            Assert.Throws<Exception>(() => new WaveSlotCheckerSettings(Node("<WaveSlotChecker><Limits><Limit slot=\"speech\" maxSize=\"-1\" platform=\"PS3\" /></Limits></WaveSlotChecker>")));
            Assert.Throws<Exception>(() => new WaveSlotCheckerSettings(Node("<WaveSlotChecker><SmtpPort>smtp</SmtpPort></WaveSlotChecker>")));
        }
    }
}
