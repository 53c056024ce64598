/*
 * Tests for the command launcher and the client executor, plus a round trip over a named pipe,
 * each run inside a fresh TestData folder where needed. The launcher test calls the entry point
 * with arguments it expects to be refused, then reads the log in the data directory. The executor
 * test runs real programs through /bin/sh and checks the exit code, the working directory and
 * failure on a missing program. The pipe test plays the server side itself so the client can be
 * checked without a running service.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Tvsu.Environment;
using Tvsu.Service.Client;
using Tvsu.Service.Client.CommandExecutor;
using Tvsu.Service.Common.NamedPipes;
using Xunit;

namespace Tvsu.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void ACallerThatIsNotValidIsRefusedAndLogged()
        {
            using (TestData data = new TestData())
            {
                // A refused call is expected to return -1 rather than run the program.
                Assert.Equal(-1, CommandLauncher.TvsuCommandLauncherMain(new[] { "/execute", "/bin/true" }));
                // Closes the logger before reading tvsu.log, so the file is read only after the
                // logger has finished with it.
                Tvsu.Util.Log.TvsuLogger.Instance.Close();
                string log = File.ReadAllText(Path.Combine(EnvironmentManager.Instance.DataDirectory, "tvsu.log"));
                Assert.Contains("Invalid application call", log);
            }
        }

        [Fact]
        public void ExecuteRunsTheProgramAndGivesItsExitCode()
        {
            using (TestData data = new TestData())
            {
                // The exit code comes back as a string, so "exit 3" yields "3".
                Assert.Equal("3", ClientExecutor.Instance("/execute /bin/sh /arguments -c \"exit 3\"").Execute());

                string written = Path.Combine(data.Root, "here");
                // /directory sets the working directory, which pwd writes to the file "here"
                // inside data.Root.
                ClientExecutor.Instance("/execute /bin/sh /arguments -c \"pwd > here\" /directory " + data.Root).Execute();
                Assert.Equal(Path.GetFullPath(data.Root), File.ReadAllText(written).Trim());

                // A program that does not exist is expected to throw, not return a code.
                Assert.ThrowsAny<Exception>(() => ClientExecutor.Instance("/execute /no/such/program").Execute());
            }
        }

        [Fact]
        public async Task ThePipeCarriesOneLineEachWay()
        {
            // A random name keeps this pipe from colliding with any other pipe on the machine.
            string name = "tvsu-test-" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.InOut))
            {
                // WaitForConnection blocks until a client connects, so the server side runs on
                // another task while the client below connects.
                Task<string> served = Task.Run(() =>
                {
                    server.WaitForConnection();
                    StreamReader reader = new StreamReader(server);
                    string line = reader.ReadLine();
                    StreamWriter writer = new StreamWriter(server);
                    writer.WriteLine("0");
                    // Without Flush the reply could stay buffered and pipe.Read would wait.
                    writer.Flush();
                    return line;
                });
                using (ClientPipeConnection pipe = new ClientPipeConnection(name, "."))
                {
                    pipe.Connect();
                    pipe.Write("/execute program /arguments a b");
                    Assert.Equal("0", pipe.Read());
                    pipe.Close();
                }
                // The line the server read is checked only after the client has closed.
                Assert.Equal("/execute program /arguments a b", await served);
            }
        }
    }
}
