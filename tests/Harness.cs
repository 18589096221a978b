using AldaTra;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The program keeps its state in static fields
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalteRio.Tests
{
    // A TCP peer of the client on loopback: the server side of its SOCKET link, or a device side
    class Peer
    {
        private readonly TcpListener listener;
        private readonly StringBuilder received = new StringBuilder();
        /// <summary>
        /// The newest accepted connection; Send and Drop act on it, so after a reconnect they reach
        /// the new link.
        /// </summary>
        private TcpClient client;

        public Peer(string address, int port)
        {
            listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// With port 0 the system picks a free port; this reads the one assigned.
        /// </summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public string Received { get { lock (received) return received.ToString(); } }

        // How many times the client has connected
        public int Connections { get; private set; }

        private void Accept()
        {
            // Stopping the listener ends AcceptTcpClient with a SocketException, which ends this
            // thread.
            try
            {
                while (true)
                {
                    TcpClient next = listener.AcceptTcpClient();
                    client = next;
                    Connections++;
                    new Thread(() => Read(next)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Read(TcpClient from)
        {
            byte[] data = new byte[8192];
            int bytes;
            try
            {
                while ((bytes = from.GetStream().Read(data, 0, data.Length)) > 0)
                {
                    // Reads from several connections and the test thread's Received use the same
                    // builder.
                    lock (received) received.Append(Encoding.UTF8.GetString(data, 0, bytes));
                }
            }
            catch (IOException)
            {
            }
        }

        // Sends text, then leaves the client time to read it as one message
        public void Send(string text)
        {
            // Waits up to 5 s for the client to connect before sending.
            Assert.True(Client.Eventually(() => client != null), "the client never connected");
            byte[] data = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(data, 0, data.Length);
            Thread.Sleep(200);
        }

        public bool WaitFor(string text)
        {
            return Client.Eventually(() => Received.Contains(text));
        }

        public int Count(string text)
        {
            string all = Received;
            int count = 0;
            // The search restarts one character on, so overlapping matches count: "aa" in "aaa"
            // gives 2.
            for (int i = all.IndexOf(text); i >= 0; i = all.IndexOf(text, i + 1)) count++;
            return count;
        }

        // Drops the client's link from this side, as a server that goes away does
        public void Drop()
        {
            client.Close();
        }

        public void Close()
        {
            client.Close();
            listener.Stop();
        }

        /// <summary>
        /// The port is free once the probe stops, so connecting to it is refused unless something
        /// else takes it meanwhile.
        /// </summary>
        public static int ClosedPort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    // The client as the program joins it: linked to a server over SocketClient, its log captured
    static class Client
    {
        public static readonly Peer Server;
        private static readonly StringWriter log = new StringWriter();
        private static readonly TextWriter syncLog = TextWriter.Synchronized(log);

        static Client()
        {
            // Redirected first, so everything the client logs lands in the captured log.
            Console.SetOut(syncLog);
            Server = new Peer("127.0.0.1", 0);
            Settings.primaryServerType = "SOCKET";
            Settings.primaryServerAddress = "127.0.0.1";
            Settings.primaryServerPortNumber = Server.Port;
            Settings.terminalId = 7;
            Settings.apiKey = "test-key";
            Settings.isHeadless = true;
            // The first connect runs on this thread so the link is up before any test sends. The
            // loop then keeps it up on a background thread.
            SocketClient.TryConnect();
            new Thread(SocketClient.StartSocketClient) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Locking syncLog takes the same lock as its synchronized writes, so a read never sees
        /// half a write.
        /// </summary>
        public static string Log { get { lock (syncLog) return log.ToString(); } }

        public static bool WaitForLog(string text)
        {
            return Eventually(() => Log.Contains(text));
        }

        /// <summary>
        /// Polls every 20 ms and returns false after the given time (5 s by default), so the
        /// caller's assert reports the failure.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime giveUp = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > giveUp) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
