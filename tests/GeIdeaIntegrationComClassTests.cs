/*
 * Tests the serial sale against a python3 terminal script listening on a path inside a temporary
 * directory made for each test instance. The constructor points XDG_DATA_HOME there, so
 * LocalApplicationData resolves inside it on Linux, keeping the saved port and log apart per test,
 * and Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GeIdeaIntegrationCom.Tests
{
    public class GeIdeaIntegrationComClassTests : IDisposable
    {
        private readonly string dataHome = Directory.CreateTempSubdirectory().FullName;

        public GeIdeaIntegrationComClassTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        public void Dispose()
        {
            Directory.Delete(dataHome, true);
        }

        // Saves the port as Config Port (btnConfig_Click in src/Sales.xaml.cs) does.
        private static void savePort(string port)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(Path.Combine(appData, "EvveVo\\GeIdea\\"));
            File.WriteAllText(Path.Combine(appData, "EvveVo\\GeIdea\\" + "portConfig.config"), "portNo=" + port);
        }

        private static JObject pay(string amount)
        {
            // Clearing first makes a call that sets nothing fail in Parse instead of returning the
            // previous sale's answer.
            GeIdeaIntegrationComClass.responseString = "";
            new GeIdeaIntegrationComClass().doOperation(amount);
            return JObject.Parse(GeIdeaIntegrationComClass.responseString);
        }

        [Fact]
        public async Task SaleThroughTheTerminalOnTheSavedPort()
        {
            string port = Path.Combine(dataHome, "ttyGEIDEA");
            using (Process terminal = Process.Start(new ProcessStartInfo("python3", "terminal.py " + port) { RedirectStandardOutput = true }))
            {
                try
                {
                    // Blocks until the script writes its first output line, before the port is
                    // saved and used.
                    terminal.StandardOutput.ReadLine();
                    savePort(port);

                    JObject paid = pay("12.50");
                    Assert.Equal("success", (string)paid["status"]);
                    Assert.Equal("Approved", (string)paid["reason"]);
                    Assert.Equal("12.50", (string)paid["message"]["amount"]);

                    JObject declined = pay("0");
                    Assert.Equal("failure", (string)declined["status"]);
                    Assert.Equal("Invalid amount", (string)declined["reason"]);

                    // A terminal that takes the sale and never answers (stopped here) fails it after the read timeout.
                    Process.Start("kill", "-STOP " + terminal.Id).WaitForExit();
                    Task unanswered = Task.Run(() => pay("12.50"));
                    // WhenAny returns whichever task finished first; the 90 second delay leaves
                    // room for the 60 second read timeout.
                    Assert.Same(unanswered, await Task.WhenAny(unanswered, Task.Delay(90000)));
                    // Task.Run wraps the thrown exception in an AggregateException, so the
                    // original is its InnerException.
                    Assert.IsType<TimeoutException>(unanswered.Exception.InnerException);
                }
                finally
                {
                    // Kill also ends the stopped script, so no terminal process outlives the test.
                    terminal.Kill();
                }
            }
        }

        [Fact]
        public void NoTerminalOnThePortThrows()
        {
            // A fresh data directory has no config yet, so the empty string comes back.
            Assert.Equal("", GeIdeaIntegrationComClass.getComFromAppData());

            savePort(Path.Combine(dataHome, "missing"));
            // ThrowsAny accepts any exception type; only the failure matters when nothing exists
            // at the saved path.
            Assert.ThrowsAny<Exception>(() => new GeIdeaIntegrationComClass().doOperation("12.50"));
        }
    }
}
