/*
 * Connects the program to two kinds of remote device servers: Phidget network servers through
 * Net.AddServer and Moxa I/O servers through the MXIO library. Each host must first answer a ping.
 * Static collections record each IP address that succeeded, so a later call for the same address
 * only logs and returns. For Moxa servers, the connection handle filled in by the library is kept
 * in a dictionary keyed by IP. Failures go to Logging, and for Phidget servers they are also sent
 * to ServerCommunication as a LOGERROR request.
 */
using System.Collections.Generic;
using Phidget22;
using System.Net.NetworkInformation;
using MOXA_CSharp_MXIO;
using System;
using System.Text;

namespace AldaTra
{
    class NetworkServers
    {
        /// <summary>
        /// IP addresses of Phidget servers added successfully, checked before each connect so a
        /// server is registered once; static and shared by every caller of this class.
        /// </summary>
        public static List<string> ConnectedNetworkServers = new List<string>();
        public static List<string> ConnectedMoxaNetworkServers = new List<string>();
        /// <summary>
        /// Maps each connected Moxa server IP to the handle filled in by MXEIO_E1K_Connect; the
        /// ConnectedMoxaNetworkServers check keeps Add from meeting an existing key, since both are
        /// filled together.
        /// </summary>
        public static Dictionary<string, int> MoxaNetworkServers = new Dictionary<string, int>();

        /// <summary>
        /// networkServer is dynamic, so ipAddress, loginPassword and portNumber are resolved at run
        /// time, and a missing member throws here, before the try block.
        /// </summary>
        public static void AddNetworkServer(dynamic networkServer)
        {
            string ipAddress = networkServer.ipAddress;
            string loginPassword = networkServer.loginPassword;
            int portNumber = networkServer.portNumber;

            if (!(ConnectedNetworkServers.Contains(ipAddress)))
            {
                try
                {
                    // The ping gate keeps an unreachable host from being handed to Net.AddServer.
                    if (PingHost(ipAddress))
                    {
                        // The IP is used as both the server name and its address.
                        Net.AddServer(ipAddress, ipAddress, portNumber, loginPassword, 0);
                        // Recorded only after AddServer returns without throwing, so a failed
                        // attempt can be retried by a later call.
                        ConnectedNetworkServers.Add(Convert.ToString(networkServer.ipAddress));
                        Logging.WriteLog(2, "Successfully connected to network server with IP " + ipAddress + ".", "success");
                    }
                    else
                    {
                        ServerCommunication.SendRequest("LOGERROR;Unable to connect to network server with IP " + ipAddress + ". Server is offline.");
                        Logging.WriteLog(1, "ERROR: Unable to connect to network server with IP " + ipAddress + ". Server is offline.", "error");
                    }
                }
                catch (PhidgetException ex)
                {
                    ServerCommunication.SendRequest("LOGERROR;Unable to connect to network server with IP " + ipAddress + " due to the following error: " + ex.Message);
                    Logging.WriteLog(1, "ERROR: Unable to connect to network server with IP " + ipAddress + " due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            } else
            {
                Logging.WriteLog(2, "Already connected to network server with IP " + ipAddress + " - Proceeding.", "info");
            }
        }

        /// <summary>
        /// Sends one ICMP echo and returns true only for IPStatus.Success; timeouts and unreachable
        /// replies give false through the status, and a PingException, such as for a name that
        /// cannot be resolved, is caught and also gives false.
        /// </summary>
        public static bool PingHost(string nameOrAddress)
        {
            bool pingable = false;
            Ping pinger = null;

            try
            {
                pinger = new Ping();
                PingReply reply = pinger.Send(nameOrAddress);
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            finally
            {
                // The finally block releases the Ping even when Send throws.
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }

            return pingable;
        }

        public static void AddMoxaNetworkServer(dynamic moxaNetworkServer)
        {
            string ipAddress = moxaNetworkServer.ipAddress;
            string loginPassword = moxaNetworkServer.loginPassword;

            if (!(ConnectedMoxaNetworkServers.Contains(ipAddress)))
            {
                try
                {
                    if (PingHost(ipAddress))
                    {
                        // One-element array that the native connect call fills with the connection
                        // handle.
                        int[] handle = new int[1];
                        // MXEIO_Init runs on each connect attempt, just before the connect call.
                        MXIO_CS.MXEIO_Init();
                        // The IP and password are passed as UTF-8 byte arrays.
                        int ret = MXIO_CS.MXEIO_E1K_Connect(Encoding.UTF8.GetBytes(ipAddress), 502, 3000, handle, Encoding.UTF8.GetBytes(loginPassword));
                        // The result goes to Moxa.CheckErr with the call name; whether the server
                        // is recorded depends only on the ret == 0 test below.
                        Moxa.CheckErr(ret, "MXEIO_E1K_Connect");

                        // On a nonzero ret nothing is recorded, so a later call tries to connect
                        // again.
                        if (ret == 0)
                        {
                            ConnectedMoxaNetworkServers.Add(Convert.ToString(moxaNetworkServer.ipAddress));
                            MoxaNetworkServers.Add(ipAddress, handle[0]); // dictionary for the Moxa network server IP address and handles
                            Logging.WriteLog(2, "Successfully connected to Moxa network server with IP " + ipAddress + ".", "success");
                        }
                    }
                    else
                    {
                        Logging.WriteLog(1, "ERROR: Unable to connect to Moxa network server with IP " + ipAddress + ". Server is offline.", "error");
                    }
                }
                catch (PhidgetException ex)
                {
                    Logging.WriteLog(1, "ERROR: Unable to connect to Moxa network server with IP " + ipAddress + " due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
            else
            {
                Logging.WriteLog(2, "Already connected to Moxa network server with IP " + ipAddress + " - Proceeding.", "info");
            }
        }
    }
}
