/*
 * Sends outgoing commands through the socket or HTTP client chosen in Settings, and tracks whether
 * the network is reachable by pinging a configured host. CheckNetwork changes
 * Settings.networkConnected only when the state changes. On each change it logs, and unless the
 * app is headless, it opens or closes the UI through Commands. SendRequest silently drops commands
 * while that flag is false. The two shared forms are created once and shown on demand.
 */
using System;
using System.Net.NetworkInformation;

namespace AldaTra
{
    class ServerCommunication
    {
        /// <summary>
        /// Does nothing when the network is down or when primaryServerType is neither "SOCKET" nor
        /// "HTTP". The comparison is case-sensitive, so "socket" sends nothing.
        /// </summary>
        public static void SendRequest(string inputCommand = "")
        {
            if (Settings.networkConnected == false)
            {
                return;
            }

            // Send websocket
            if (Settings.primaryServerType == "SOCKET")
            {
                SocketClient.SendMessage(inputCommand);
                return;
            }

            // Send POST
            if (Settings.primaryServerType == "HTTP")
            {
                HttpPost.PostWebRequestAsync(inputCommand);
                return;
            }
        }

        /// <summary>
        /// Created when the class is first used and then reused, so each call to
        /// OpenNoNetworkDialog shows the same form instance.
        /// </summary>
        public static NoNetworkForm noNetworkForm = new NoNetworkForm();
        public static Developer developerForm = new Developer();


        public static void CheckNetwork()
        {
            try
            {
                Ping myPing = new Ping();
                String host = Settings.networkCheckHost;
                // Milliseconds, so a check can block its caller for up to one second.
                int timeout = 1000;
                PingReply reply = myPing.Send(host, timeout);
                // A ping that times out or finds no route answers without an exception: the network is down all the same
                if (reply.Status != IPStatus.Success)
                {
                    throw new PingException("Ping to " + host + " failed: " + reply.Status);
                }
                if (reply != null)
                {
                    // Acting only on a change of state logs and opens the UI once per reconnect,
                    // not on every successful ping.
                    if (Settings.networkConnected == false)
                    {
                        Settings.networkConnected = true;
                        Logging.WriteLog(2, "Network connected", "info");
                        if (Settings.isHeadless == false)
                        {
                            // The terminal id becomes the tid query value, so terminalId 42 ends
                            // the address with ?tid=42.
                            Commands.ProcessCommand("OPENUI;https://kiosk.washservice.example/?tid=" + Settings.terminalId);
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as an unresolvable host, counts as a lost connection.
                if (Settings.networkConnected == true)
                {
                    Settings.networkConnected = false;
                    Logging.WriteLog(2, "Network disconnected", "error");
                    if (Settings.isHeadless == false)
                    {
                        Commands.ProcessCommand("CLOSEUI");
                    }
                }
            }
        }

        public static void OpenNoNetworkDialog()
        {
            noNetworkForm.Show();
        }
        public static void OpenDeveloperForm()
        {
            developerForm.Show();
        }
    }
}
