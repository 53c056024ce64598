/*
 * Gives each test its own folder under the temp path and points the shared EnvironmentManager's
 * data and repository locations into it. Disposing closes the logger and deletes the whole folder.
 * Tests run one at a time because these settings live on shared instances.
 */
using System;
using System.IO;
using Tvsu.Environment;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tvsu.Tests
{
    /// <summary>
    /// A temporary folder that the test's repository and data directory live in.
    /// </summary>
    public sealed class TestData : IDisposable
    {
        public TestData()
        {
            Root = Path.Combine(Path.GetTempPath(), "tvsu-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // Only Root is created here; the data and repository paths under it are just assigned.
            EnvironmentManager.Instance.DataDirectory = Path.Combine(Root, "data");
            EnvironmentManager.Instance.RepositoryLocation = Path.Combine(Root, "repository");
        }

        public string Root { get; private set; }

        public void Dispose()
        {
            // The log file sits inside Root, so the logger is closed before the folder is deleted.
            Tvsu.Util.Log.TvsuLogger.Instance.Close();
            Directory.Delete(Root, true);
        }
    }
}
