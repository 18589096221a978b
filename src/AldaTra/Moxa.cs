/*
 * Polls configured Moxa digital inputs and drives digital outputs on remote I/O units through the
 * MXIO library. LoadMoxa must run first: it registers each network server, fills the input and
 * output port tables with "ip;channel" keys, and starts a one-second timer that calls
 * GetMoxaDiData. Each poll reads every unit once and reports only the channels whose ON/OFF state
 * changed to the server. ChangeStateOnOutputPort writes one output and can schedule its own
 * switch-off, and PulseOutputPort builds pulse trains by scheduling timed calls to it. The static
 * ret field holds the last library return code from either path.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using MOXA_CSharp_MXIO;

namespace AldaTra
{
    class Moxa
    {

        public static int[] hConnection = new int[1];
        /// <summary>
        /// Keys are "ipAddress;channel" and values are the last seen state, "ON" or "OFF". The
        /// starting value is an empty string, so it never equals a read state.
        /// </summary>
        public static Dictionary<string, string> moxaInputPorts = new Dictionary<string, string>();
        public static Dictionary<string, string> moxaOutputPorts = new Dictionary<string, string>();
        public static int ret;


        public static void LoadMoxa()
        {
            // Each configuration section is optional, and a null section is skipped. The polling
            // timer is created only when input ports are configured.
            if ((Settings.fullJsonExternalConfig.moxaNetworkServers) != null)
            {
                Logging.WriteLog(2, "----------", "info");
                Logging.WriteLog(2, "Connecting to Moxa network servers...", "info");
                Logging.WriteLog(2, "----------", "info");

                foreach (var moxaServer in Settings.fullJsonExternalConfig.moxaNetworkServers)
                {
                    NetworkServers.AddMoxaNetworkServer(moxaServer);
                }
            }

            if ((Settings.fullJsonExternalConfig.moxaInputPorts) != null)
            {
                foreach (var moxa in Settings.fullJsonExternalConfig.moxaInputPorts)
                {
                    // Dictionary.Add throws on a duplicate ip and channel pair, and nothing in
                    // LoadMoxa catches it.
                    moxaInputPorts.Add(Convert.ToString(moxa.ipAddress) + ";" + Convert.ToString(moxa.channel), "");
                }

                // With AutoReset true the timer fires every 1000 ms until the process ends.
                // Elapsed runs on a thread-pool thread, not the caller's thread.
                var timer = new System.Timers.Timer
                {
                    Interval = 1000,     
                    AutoReset = true     
                };

                timer.Elapsed += (sender, e) =>
                {
                    Moxa.GetMoxaDiData();
                };

                timer.Start();
            }
             
            if ((Settings.fullJsonExternalConfig.moxaOutputPorts) != null)
            {
                foreach (var moxa in Settings.fullJsonExternalConfig.moxaOutputPorts)
                {
                    moxaOutputPorts.Add(Convert.ToString(moxa.ipAddress) + ";" + Convert.ToString(moxa.channel), ""); 
                }
            }
        }


        public static void CheckErr(int iRet, string szFunctionName)
        {
            // Return code 0 is success. Of the non-zero codes, only 2001 and 4002 lead to a call
            // to MXEIO_Exit, and all other codes are ignored here.
            if (iRet != 0)
            {
                if (iRet == 2001 || iRet == 4002)
                {
                    MXIO_CS.MXEIO_Exit();                 
                }
            }
        }

        public static void GetMoxaDiData()
        {

            Dictionary<string, int> ipCounts = new Dictionary<string, int>();
            foreach (KeyValuePair<string, string> kvp in moxaInputPorts)
            {
                string ipAddress = kvp.Key.Split(';')[0];
                int channelsToRead = Convert.ToInt32(kvp.Key.Split(';')[1]) + 1; // channels 0 up to the highest configured one are read

                if (ipCounts.ContainsKey(ipAddress))
                {
                    ipCounts[ipAddress] = Math.Max(ipCounts[ipAddress], channelsToRead);
                }
                else
                {
                    ipCounts[ipAddress] = channelsToRead;
                }
            }


            foreach (KeyValuePair<string, int> kvp in ipCounts)
            {
                byte nStartAddr;
                byte nCount;

                try
                {
                    // Convert.ToByte throws OverflowException for counts above 255. The catch
                    // below logs it and moves on to the next unit.
                    nCount = Convert.ToByte(kvp.Value);
                    nStartAddr = 0;

                    int i;
                    uint[] pBuf = new uint[1];
                    // NetworkServers.MoxaNetworkServers is looked up by IP address. An address
                    // that was never registered throws KeyNotFoundException, which is caught and
                    // logged.
                    ret = MXIO_CS.E1K_DI_Reads(NetworkServers.MoxaNetworkServers[kvp.Key], nStartAddr, nCount, pBuf);
                    CheckErr(ret, "E1K_DI_Reads");
                    if (ret == 0)
                    {
                        for (i = 0; i < nCount; i++)
                        {
                            if (moxaInputPorts.ContainsKey(kvp.Key + ";" + Convert.ToString(i)) == false)
                            {
                                continue; // a channel between the configured ones
                            }
                            String value;

                            // Each channel is one bit of pBuf[0], at bit position i. For example,
                            // if pBuf[0] is 36 (binary 100100), channels 2 and 5 are ON and the
                            // others are OFF.
                            if ((pBuf[0] & ((uint)1 << i)) == 0)
                            {
                                value = "OFF";
                            }
                            else
                            {
                                value = "ON";
                            }

                            // Because the table starts with empty strings, the first successful
                            // poll reports every configured channel once. After that, only changes
                            // are reported.
                            if(moxaInputPorts[kvp.Key + ";" + Convert.ToString(i)] != value)
                            {
                                ServerCommunication.SendRequest("UPDATEMOXADIGITALVALUE;" + kvp.Key + "-" + Convert.ToString(i) + ";" + value);
                                Logging.WriteLog(2, "Moxa input port with address " + kvp.Key + ";" + Convert.ToString(i) + " changed state to " + value, "info");
                            }
                            moxaInputPorts[kvp.Key + ";" + Convert.ToString(i)] = value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteLog(1, "ERROR: Unable to read moxa input port state for port with address " + kvp.Key + ";" + kvp.Value.ToString() + " due to the following reason:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
        }

        public static void PrintMoxaDiData()
        {
            foreach(KeyValuePair<string, string> kvp in moxaInputPorts)
            {
                Logging.WriteLog(2, kvp.Key + " - " + kvp.Value, "info");
            }
        }

        public static void ChangeStateOnOutputPort(string ipAddress, int channel, bool state, int closeAfter)
        {
            // This address uses "-" between IP and channel, while the input table keys use ";".
            // The same "-" form is used in the server update messages.
            String MoxaAddress = ipAddress + "-" + channel.ToString();

            byte nStartAddr;
            byte nCount;

            nCount = 0;
            nStartAddr = Convert.ToByte(channel);

            UInt32 nBufOut;

            if (state == true)
            {
                nBufOut = 0x03;
            }
            else
            {
                nBufOut = 0x00;
            }

            try
            {
                // A missing IP in MoxaNetworkServers throws here. The catch reports the error to
                // the server as LOGERROR and also logs it locally.
                ret = MXIO_CS.E1K_DO_Writes(NetworkServers.MoxaNetworkServers[ipAddress], nStartAddr, nCount, nBufOut);
                CheckErr(ret, "E1K_DO_Writes");
                if (ret == 0)
                {

                    ServerCommunication.SendRequest("UPDATEMOXAOUTPUTVALUE;" + MoxaAddress + ";" + Convert.ToString(state));
                    Logging.WriteLog(2, "Successfully changed state to " + Convert.ToString(state) + " for Moxa output port with address " + MoxaAddress + ".", "success");

                    // A closeAfter of 0, or a switch-off, leaves the port as written. Otherwise a
                    // one-shot timer turns it off after closeAfter milliseconds.
                    if (state == true && closeAfter != 0)
                    {
                        var timer = new System.Timers.Timer
                        {
                            Interval = closeAfter,  
                            AutoReset = false        
                        };

                        timer.Elapsed += (sender, e) =>
                        {
                            Moxa.CloseOutputPortTimer(sender, e, ipAddress, channel); 
                        };

                        timer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to change state for output port with address " + MoxaAddress + " due to the following reason: " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unable to change state for moxa output port with address " + MoxaAddress + " due to the following reason:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        public static void CloseOutputPortTimer(object sender, ElapsedEventArgs e, string ipAddress, int channel)
        {
            // The switch-off passes closeAfter 0, so it schedules no further timer.
            Moxa.ChangeStateOnOutputPort(ipAddress, channel, false, 0);
        }

        public static void PulseOutputPort(string ipAddress, int channel, int closeAfter, int numPulses)
        {

            int i = 0;
            int timeToWait = 0;

            for (i = 0; i < numPulses; i++)
            {
                // Pulse start times grow by twice closeAfter, so each pulse is on and off for
                // equal times. For example, with closeAfter 500 and numPulses 3, the port turns on
                // at 1000, 2000 and 3000 ms and off 500 ms after each. All timers are started at
                // once and the method returns without waiting.
                timeToWait = timeToWait + (closeAfter * 2);
                try
                {

                    var timer = new System.Timers.Timer
                    {
                        Interval = timeToWait,   
                        AutoReset = false        
                    };

                    timer.Elapsed += (sender, e) =>
                    {
                        Moxa.PulseOutputPortTimer(sender, e, ipAddress, channel, closeAfter);
                    };

                    timer.Start();
                }
                catch (Exception ex)
                {
                    Logging.WriteLog(1, "ERROR: Unable to send pulses due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
        }

        public static void PulseOutputPortTimer(object sender, ElapsedEventArgs e, string ipAddress, int channel, int closeAfter)
        {
            // Turning the port on with closeAfter schedules its own switch-off through
            // ChangeStateOnOutputPort.
            Moxa.ChangeStateOnOutputPort(ipAddress, channel, true, closeAfter);
        }
    }
}
