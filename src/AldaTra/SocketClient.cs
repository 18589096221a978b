using System;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AldaTra
{
    /// <summary>
    /// Link state is static and shared by the start loop, the receive thread and every sender.
    /// </summary>
    class SocketClient
    {
        public static bool isConnected = false;
        public static bool tryToConnect = true;
        public static TcpClient socketClient;
        public static NetworkStream socketStream;

    /// <summary>
    /// Never returns, so it must run on its own thread. It retries every 5 s while not connected
    /// and tryToConnect is set.
    /// </summary>
    public static void StartSocketClient()
        {
            // This method is here to loop in a thread to check if the client is connected, and try to connect if it is not
            while (true)
            {
                if (isConnected == false && tryToConnect == true)
                {
                    TryConnect();
                }
                Thread.Sleep(5000);
            }
        }

        // One attempt at a time: the start loop and a dropped link's receive thread both try to connect
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void TryConnect()
        {
            // Checked again inside the lock: a caller that waited while another connected returns
            // here instead of opening a second link.
            if (isConnected == true)
            {
                return;
            }
            Logging.WriteLog(2, "Attempting to connect to socket server...", "info");
            try
            {
                socketClient = new TcpClient(Settings.primaryServerAddress, Settings.primaryServerPortNumber);
                socketStream = socketClient.GetStream();
                // Write to logging that the connection was successful
                var clientID = Guid.NewGuid().ToString();
                Logging.WriteLog(2, "Connected to socket server", "info");
                //Send a message to the server with the unique ID of the device
                Logging.WriteLog(2, "Your unique ID is " + clientID, "info");
                // The ID is a new GUID on every connect, so the server sees a different ID after
                // each reconnect. It is the first thing written; if the write fails, isConnected
                // stays false.
                byte[] dataID = Encoding.ASCII.GetBytes(clientID);
                socketStream.Write(dataID, 0, dataID.Length);
                isConnected = true;
                // Start a new thread to receive messages from the server
                Thread receiveThread = new Thread(() => ReceiveMessages(socketStream));
                // Started only after isConnected is true, since its loop runs only while it is. It
                // is not a background thread.
                receiveThread.Start();
            }
            catch (Exception e)
            {
                Logging.WriteLog(1, "Error: " + e.Message, "info");
                isConnected = false;
            }
        }

        public static void Disconnect()
        {
            // tryToConnect is left as it is, so the start loop connects again within 5 s.
            if (socketClient != null) socketClient.Close();
            isConnected = false;
            Logging.WriteLog(1, "Disconnected from socket server", "info");
        }

        public static void ReceiveMessages(NetworkStream stream)
        {
            Byte[] data = new Byte[8192];
            try
            {
                while (isConnected == true)
                {
                    // One Read is taken as one message. Messages that arrive together are handled
                    // as one, and a message split across reads is handled as two.
                    Int32 bytes = stream.Read(data, 0, data.Length);
                    if (bytes == 0)
                    {
                        // A zero-byte read means the server closed the link; throwing sends it to
                        // the reconnect loop below.
                        throw new IOException("Connection closed by server");
                    }
                    string message = Encoding.UTF8.GetString(data, 0, bytes);
                    // Only the first field is checked for IDENTIFY and IDENTIFIED; any other
                    // message goes whole to ProcessCommand.
                    string[] parts = message.Split(';');
                    if (parts[0] == "IDENTIFY")
                    {
                        SendMessage("IDENTIFY;" + Settings.terminalId + ";" + Settings.apiKey);
                    } 
                    else if (parts[0] == "IDENTIFIED")
                    {
                        SendMessage("GETCONFIG");
                    }
                    else
                    {
                        Commands.ProcessCommand(message);
                    }
                    
                }
            }
            catch (Exception e)
            {
                Logging.WriteLog(1, "Error: " + e.Message, "info");
                isConnected = false;
                // This thread becomes a second reconnect loop beside StartSocketClient. It ends
                // once a connect succeeds, and the new link's own receive thread takes over.
                while (isConnected == false)
                {
                    if (isConnected == false && tryToConnect == true)
                    {
                        TryConnect();
                    }
                    Thread.Sleep(5000);
                }
            }
        }

        public static void SendMessage(string message)
        {
            try
            {
                // ASCII turns any non-ASCII character into '?'. Failures, including a stream that
                // was never opened, are logged, not thrown.
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
                socketStream.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                Logging.WriteLog(1, "Error: " + e.Message, "info");
            }
        }
    }
}
