using AldaTra;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace JalteRio.Tests
{
    public class ClientTests
    {
        [Fact]
        public void SocketLinkAnswersIdentifyAsksForConfigAndRunsOtherMessages()
        {
            Peer server = Client.Server;
            server.Send("IDENTIFY");
            // 7 and test-key are the terminal ID and key set in Client's static constructor.
            Assert.True(server.WaitFor("IDENTIFY;7;test-key"));
            server.Send("IDENTIFIED");
            Assert.True(server.WaitFor("GETCONFIG"));
            // An unknown command proves that messages other than IDENTIFY and IDENTIFIED go to
            // ProcessCommand.
            server.Send("HANDSHAKECHECK");
            Assert.True(Client.WaitForLog("Unknown command received: HANDSHAKECHECK"));
        }

        [Fact]
        public void DroppedSocketLinkIsOpenedAgainOnceThoughBothReconnectLoopsTry()
        {
            Peer server = Client.Server;
            int connections = server.Connections;
            try
            {
                // With a closed port, reconnect attempts fail, so both loops keep retrying.
                Settings.primaryServerPortNumber = Peer.ClosedPort();
                server.Drop();
                // The first refusal shows that the receive thread's reconnect loop is running
                // beside the start loop.
                Assert.True(Client.WaitForLog("Error: Connection refused"));
                lock (Console.Out)
                {
                    // Holding the log stalls each attempt at its first line: within 5 s the start loop and the dropped link's receive thread both wait there
                    Settings.primaryServerPortNumber = server.Port;
                    // 5.5 s is longer than the 5 s retry sleep, so both loops reach TryConnect
                    // while the log is held.
                    Thread.Sleep(5500);
                }
                Assert.True(Client.Eventually(() => server.Connections > connections));
                // The extra second gives a second connection time to show; exactly one new
                // connection passes.
                Thread.Sleep(1000);
                Assert.Equal(connections + 1, server.Connections);
            }
            finally
            {
                // Later tests use the same static client and need the real port back.
                Settings.primaryServerPortNumber = server.Port;
            }
        }

        [Fact]
        public async Task HttpPostSendsCommandWithTerminalAndKeyAndRunsTheReply()
        {
            // Touching Client runs its static constructor, which sets up the settings and connects
            // before the test goes on.
            Assert.NotNull(Client.Server);
            // A port that was free a moment ago serves as this test's own HTTP server.
            int port = Peer.ClosedPort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The first reply runs as commands and leads the client to post again with an empty
            // command, checked in bodies[1]. Two requests are served in all.
            string[] replies = { "WAIT;10|POST", "" };
            string[] bodies = new string[2];
            Task serving = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    bodies[i] = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] reply = System.Text.Encoding.UTF8.GetBytes(replies[i]);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            try
            {
                Settings.primaryServerType = "HTTP";
                Settings.primaryServerPortNumber = port;
                await HttpPost.PostWebRequestAsync("GETCONFIG");
                // The serving task must end within 5 s, which means both posts arrived.
                Assert.Same(serving, await Task.WhenAny(serving, Task.Delay(5000)));
                Assert.Contains("command=GETCONFIG", bodies[0]);
                Assert.Contains("terminalId=7", bodies[0]);
                Assert.Contains("apiKey=test-key", bodies[0]);
                // The added "&" lets an empty command match whether it is last in the body or not.
                Assert.Contains("command=&", bodies[1] + "&");

                // With the listener stopped, the post fails and is logged rather than thrown, so
                // the await completes.
                listener.Stop();
                await HttpPost.PostWebRequestAsync("GETCONFIG");
                Assert.Contains("ERROR: Unable to post request to server", Client.Log);
            }
            finally
            {
                listener.Close();
                // Restores the SOCKET link the other tests expect.
                Settings.primaryServerType = "SOCKET";
                Settings.primaryServerPortNumber = Client.Server.Port;
            }
        }

        [Fact]
        public void PipeJoinedCommandsRunEachAndUnknownOrFailingOnesAreLogged()
        {
            // WAIT with a non-number fails, yet the command after it still runs. Waiting for the
            // last one ensures the earlier ones were handled.
            Client.Server.Send("NOSUCHCOMMAND|WAIT;soon|PIPECHECK");
            Assert.True(Client.WaitForLog("Unknown command received: PIPECHECK"));
            Assert.Contains("Unknown command received: NOSUCHCOMMAND", Client.Log);
            Assert.Contains("ERROR: Unable to process command WAIT due to the following error:", Client.Log);
        }

        [Fact]
        public void LoggingPrintsOnlyUpToTheLogLevel()
        {
            Assert.NotNull(Client.Server);
            // Level 3 is above logLevel 2 and must not appear. Level 2 lines start with a date and
            // time.
            Logging.WriteLog(3, "LEVELTHREECHECK", "info");
            Logging.WriteLog(2, "LEVELTWOCHECK", "warning");
            Assert.DoesNotContain("LEVELTHREECHECK", Client.Log);
            Assert.Matches(@"\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} LEVELTWOCHECK", Client.Log);
        }

        [Fact]
        public void LocalConfigIsReadIntoSettings()
        {
            Assert.NotNull(Client.Server);
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "{\"primaryServerType\":\"HTTP\",\"primaryServerAddress\":\"127.0.0.5\",\"primaryServerPortNumber\":8081,"
                    + "\"postRequestInterval\":2500,\"apiKey\":\"k\",\"terminalId\":12,\"logLevel\":1,\"isHeadless\":true}");
                // Keys missing from the file leave their settings as they were: networkCheckHost
                // keeps google.com.
                Program.LoadLocalConfig(path);
                Assert.Equal("HTTP", Settings.primaryServerType);
                Assert.Equal("127.0.0.5", Settings.primaryServerAddress);
                Assert.Equal(8081, Settings.primaryServerPortNumber);
                Assert.Equal(2500, Settings.postRequestInterval);
                Assert.Equal("k", Settings.apiKey);
                Assert.Equal(12, Settings.terminalId);
                Assert.Equal(1, Settings.logLevel);
                Assert.True(Settings.isHeadless);
                Assert.Equal("google.com", Settings.networkCheckHost);
                Assert.Equal("HTTP", (string)Settings.fullJsonLocalConfig.primaryServerType);

                // The config.json beside the test assembly points both the server and the network
                // check at loopback.
                Program.LoadLocalConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json"));
                Assert.Equal("127.0.0.1", Settings.primaryServerAddress);
                Assert.Equal("127.0.0.1", Settings.networkCheckHost);
            }
            finally
            {
                File.Delete(path);
                // Puts back the values the static client was set up with.
                Settings.primaryServerType = "SOCKET";
                Settings.primaryServerAddress = "127.0.0.1";
                Settings.primaryServerPortNumber = Client.Server.Port;
                Settings.apiKey = "test-key";
                Settings.terminalId = 7;
                Settings.logLevel = 2;
                Settings.isHeadless = true;
            }
        }

        [Fact]
        public void NoNetworkDialogIsShownWhileOfflineAndHiddenWhenBack()
        {
            Assert.NotNull(Client.Server);
            try
            {
                // A .invalid name does not resolve, so the ping throws and CheckNetwork marks the
                // network down.
                Settings.networkCheckHost = "offline.invalid";
                ServerCommunication.CheckNetwork();
                Program.ShowNetworkState();
                Assert.False(Settings.networkConnected);
                Assert.True(ServerCommunication.noNetworkForm.Visible);

                Settings.networkCheckHost = "127.0.0.1";
                ServerCommunication.CheckNetwork();
                Program.ShowNetworkState();
                Assert.True(Settings.networkConnected);
                Assert.False(ServerCommunication.noNetworkForm.Visible);
            }
            finally
            {
                // SendRequest sends nothing while this is false, so later tests need it true.
                Settings.networkConnected = true;
            }
        }

        [Fact]
        public void DeveloperFormOpensFromTheMainWindowAndRunsTheTypedLine()
        {
            Assert.NotNull(Client.Server);
            using (Form1 mainWindow = new Form1())
            {
                mainWindow.Show();
                mainWindow.developerButton.PerformClick();
                Developer developer = ServerCommunication.developerForm;
                Assert.True(developer.Visible);
                developer.commandTextBox.Text = "DEVELOPERCHECK";
                developer.runButton.PerformClick();
                Assert.Contains("Unknown command received: DEVELOPERCHECK", Client.Log);
                developer.Hide();
            }
        }
    }
}
