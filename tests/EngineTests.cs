/*
 * Tests the update engine against a repository written to disk. WriteRepository lays down a
 * database.xml of Package elements plus package folders whose install.sh exits with a chosen code,
 * and it sets the machine type so that searches match. The tests that touch the disk run inside a
 * using block of TestData. They check which status lists the SDK returns after search, install,
 * decline and pause, often through a fresh SuSdk that reads the saved state. The last test checks
 * co-requisite ordering in memory.
 */
using System;
using System.IO;
using System.Linq;
using Tvsu.Beans;
using Tvsu.Coreq;
using Tvsu.Environment;
using Tvsu.Sdk;
using Tvt.FileDownloader;
using Tvt.Helpcenter.LocalRepositoryIndexProcessor;
using Tvt.XmlPackage;
using Xunit;

namespace Tvsu.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Writes database.xml with the given Package elements and a package folder for each
        /// id in folders, holding install.sh that exits with the given code.
        /// </summary>
        private static void WriteRepository(TestData data, string packages, params string[] folders)
        {
            // Files go to the repository location that EnvironmentManager reports.
            string repository = EnvironmentManager.Instance.RepositoryLocation;
            Directory.CreateDirectory(repository);
            File.WriteAllText(Path.Combine(repository, "database.xml"), "<Database>" + packages + "</Database>");
            foreach (string folder in folders)
            {
                // Each folder entry is "id:exit"; e.g. "bad:1" makes folder bad with install.sh
                // holding "exit 1", so that package's install fails.
                string[] idAndExit = folder.Split(':');
                Directory.CreateDirectory(Path.Combine(repository, idAndExit[0]));
                File.WriteAllText(Path.Combine(repository, idAndExit[0], "install.sh"), "exit " + idAndExit[1] + "\n");
            }
            // The machine type starts with 2241, the default MachineType of Package, so those
            // packages match and the one given 9999 does not.
            EnvironmentManager.Instance.MTM = "2241ABC";
        }

        /// <summary>
        /// Path equals the id, so a package's files are in the folder that WriteRepository made for
        /// that id.
        /// </summary>
        private static string Package(string id, string version = "1", string machineType = "2241", string extra = "")
        {
            return "<Package><Id>" + id + "</Id><Title>" + id + " title</Title><Version>" + version + "</Version>"
                + "<MachineTypes><MachineType>" + machineType + "</MachineType></MachineTypes>"
                + "<Path>" + id + "</Path><Command>/bin/sh install.sh</Command>" + extra + "</Package>";
        }

        private static string[] Ids(Update[] updates)
        {
            return updates.Select(u => u.Package.Id).ToArray();
        }

        [Fact]
        public void SearchKeepsThisMachinesUpdatesWithTheirStatus()
        {
            using (TestData data = new TestData())
            {
                // Only "installed" gets a folder; it is installed and "hidden" is declined before
                // the second search, which must keep both statuses.
                WriteRepository(data, Package("ready") + Package("other", machineType: "9999") + Package("installed")
                    + Package("hidden") + Package("expired", extra: "<Expires>2000-01-01T00:00:00</Expires>")
                    + Package("unsupported", extra: "<Os><Os>No such system</Os></Os>"), "installed:0");
                SuSdk sdk = new SuSdk();
                sdk.SearchUpdates();
                Update installed = sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL).Single(u => u.Package.Id == "installed");
                sdk.DownloadUpdate(installed);
                sdk.InstallUpdate(installed);
                sdk.DeclineUpdate(sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL).Single(u => u.Package.Id == "hidden"));

                sdk.SearchUpdates();

                // "other" is in none of the lists checked here, since its machine type does not
                // match.
                Assert.Equal(new[] { "ready" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL)));
                Assert.Equal(new[] { "expired" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED)));
                Assert.Equal(new[] { "unsupported" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.NOTSUPPORTED)));
                Assert.Equal(new[] { "hidden" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.HIDDEN)));
                Assert.Equal(new[] { "installed" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.INSTALLED)));

                // A new SuSdk reads the saved state, so the empty EXPIRED list shows that the
                // delete was stored.
                sdk.DeleteExpiredAndNotSupportedUpdates();
                Assert.Empty(new SuSdk().GetUpdatesByStatus(UpdateStatus.EXPIRED));
            }
        }

        [Fact]
        public void AMissingRepositoryOrIndexRaisesItsException()
        {
            using (TestData data = new TestData())
            {
                // With no repository written yet, the search must throw
                // ConnectionFailureException.
                Assert.Throws<ConnectionFailureException>(() => new SuSdk().SearchUpdates());
                WriteRepository(data, "");
                // database.xml is replaced by unclosed XML, which must raise
                // LocalRepositoryDatabaseException.
                File.WriteAllText(Path.Combine(EnvironmentManager.Instance.RepositoryLocation, "database.xml"), "<Database><Package>");
                Assert.Throws<LocalRepositoryDatabaseException>(() => new SuSdk().SearchUpdates());
            }
        }

        [Fact]
        public void InstallsLandInTheHistoryThatANewSdkReads()
        {
            using (TestData data = new TestData())
            {
                // "base" is a co-requisite of "good" with its own folder; it must end as
                // COREQUISITED, not INSTALLED.
                string coreq = "<Coreqs><Package><Id>base</Id><Title>base</Title><Path>base</Path><Command>/bin/sh install.sh</Command></Package></Coreqs>";
                // "missing" has no folder, so its download throws; "bad" installs, but its script
                // exits 1.
                WriteRepository(data, Package("good", extra: coreq) + Package("bad") + Package("missing"), "good:0", "bad:1", "base:0");
                SuSdk sdk = new SuSdk();
                sdk.SearchUpdates();
                // Ticks taken before any install; each recorded InstallDate must be at or after
                // this.
                long before = DateTime.Now.Ticks;
                foreach (Update update in new LoadCoreqsProcessor().ProcessUpdates(sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL)))
                {
                    if (update.Package.Id == "missing")
                    {
                        Assert.Throws<DownloadException>(() => sdk.DownloadUpdate(update));
                        continue;
                    }
                    sdk.DownloadUpdate(update);
                    sdk.InstallUpdate(update);
                }

                SuSdk next = new SuSdk();
                Assert.Equal(new[] { "good" }, Ids(next.GetUpdatesByStatus(UpdateStatus.INSTALLED)));
                Assert.Equal(new[] { "base" }, Ids(next.GetUpdatesByStatus(UpdateStatus.COREQUISITED)));
                Update[] failed = next.GetUpdatesByStatus(UpdateStatus.FAILED);
                // The failed download counts as FAILED too; its own status, DOWNLOAD_FAILED, is at
                // index 1 since "missing" comes after "bad".
                Assert.Equal(new[] { "bad", "missing" }, Ids(failed));
                Assert.Equal(UpdateStatus.DOWNLOAD_FAILED, failed[1].Status);
                Assert.All(next.GetUpdatesByStatus(UpdateStatus.INSTALLED).Concat(failed), u => Assert.True(u.InstallDate >= before));
            }
        }

        [Fact]
        public void DeclinedUpdatesAreRestored()
        {
            using (TestData data = new TestData())
            {
                WriteRepository(data, Package("one"));
                SuSdk sdk = new SuSdk();
                sdk.SearchUpdates();
                // Declining moves the update from READYTOINSTALL to HIDDEN; restoring the HIDDEN
                // list moves it back.
                sdk.DeclineUpdate(sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL)[0]);
                Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL));

                sdk.RestoreDeclinedUpdates(sdk.GetUpdatesByStatus(UpdateStatus.HIDDEN));

                Assert.Equal(new[] { "one" }, Ids(sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL)));
                Assert.Empty(sdk.GetUpdatesByStatus(UpdateStatus.HIDDEN));
            }
        }

        [Fact]
        public void PauseRecordsAreSavedThenDeleted()
        {
            using (TestData data = new TestData())
            {
                WriteRepository(data, Package("install") + Package("defer"));
                SuSdk sdk = new SuSdk();
                sdk.SearchUpdates();
                Update[] found = sdk.GetUpdatesByStatus(UpdateStatus.READYTOINSTALL);

                sdk.SavePauseUpdates(new[] { found[0] }, new[] { found[1] });

                SuSdk next = new SuSdk();
                // The saved install and defer lists come back as RESUMEINSTALL and RESUMEDEFERRED
                // in a new SuSdk.
                Assert.Equal(new[] { "install" }, Ids(next.GetUpdatesByStatus(UpdateStatus.RESUMEINSTALL)));
                Assert.Equal(new[] { "defer" }, Ids(next.GetUpdatesByStatus(UpdateStatus.RESUMEDEFERRED)));
                next.DeletePauseUpdates();
                Assert.Empty(new SuSdk().GetUpdatesByStatus(UpdateStatus.RESUMEINSTALL));
                Assert.Empty(new SuSdk().GetUpdatesByStatus(UpdateStatus.RESUMEDEFERRED));
            }
        }

        [Fact]
        public void CoRequisitesComeFirstAndOnce()
        {
            Package driver = new Package { Id = "driver" };
            Package shared = new Package { Id = "shared" };
            // Both app and tool need shared, and app also needs driver, which is itself in the
            // input as driverUpdate.
            Update app = new Update { Package = new Package { Id = "app", Coreqs = new[] { shared, driver } }, Status = UpdateStatus.DEFER };
            Update tool = new Update { Package = new Package { Id = "tool", Coreqs = new[] { shared } }, Status = UpdateStatus.DEFER };
            Update driverUpdate = new Update { Package = driver, Status = UpdateStatus.DEFER };

            Update[] processed = new LoadCoreqsProcessor().ProcessUpdates(new[] { app, tool, driverUpdate });

            // shared comes first and only once, though two updates need it; driver is not repeated
            // after app because the input's own driverUpdate fills that place.
            Assert.Equal(new[] { "shared", "driver", "app", "tool" }, Ids(processed));
            // The added shared update has IsSpecified false and carries the DEFER status of the
            // updates that need it.
            Assert.False(processed[0].IsSpecified);
            Assert.Equal(UpdateStatus.DEFER, processed[0].Status);
            Assert.Same(driverUpdate, processed[1]);
        }
    }
}
