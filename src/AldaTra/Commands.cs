using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AldaTra
{
    class Commands
    {
        /// <summary>
        /// Input holds commands separated by '|', with fields separated by ';', for example
        /// "OPENOUTPUTPORT;1;2;3;0|WAIT;500". Each command has its own try, so one that fails is
        /// logged and the rest still run. A failure can be a missing field, which throws on
        /// indexing, or a non-numeric value, which throws in Convert.ToInt32.
        /// </summary>
        public static void ProcessCommand(string input)
        {
            string[] commands = input.Split('|');

            foreach (string command in commands)
            {
                string[] splitCommand = command.Split(';');

                try
                {
                    if (splitCommand[0] == "OPENOUTPUTPORT")
                    {
                        // A dot in field 1 marks a network-addressed device. The command is
                        // re-issued in its MOXA form with the device ID at index 2 dropped, so
                        // field 3 becomes the port. For example "OPENOUTPUTPORT;a.b;7;4;2000"
                        // becomes "OPENMOXAOUTPUTPORT;a.b;4;2000".
                        if (splitCommand[1].Contains("."))
                        {
                            Commands.ProcessCommand("OPENMOXAOUTPUTPORT;"+ splitCommand[1] + ";"+ splitCommand[3] + ";"+ splitCommand[4]);
                        }
                        else
                        {
                            int kitId = Convert.ToInt32(splitCommand[1]);
                            int deviceID = Convert.ToInt32(splitCommand[2]);
                            int portID = Convert.ToInt32(splitCommand[3]);
                            int closeAfter = Convert.ToInt32(splitCommand[4]);

                            OutputPorts.ChangeStateOnOutputPort(kitId, deviceID, portID, true, closeAfter);
                        }
                    }
                    else if (splitCommand[0] == "CLOSEOUTPUTPORT")
                    {
                        if (splitCommand[1].Contains("."))
                        {
                            // Close always forwards 0 as the close-after value, so this form needs
                            // only fields 1 and 3.
                            Commands.ProcessCommand("CLOSEMOXAOUTPUTPORT;" + splitCommand[1] + ";" + splitCommand[3] + ";0");
                        }
                        else
                        {
                            int kitId = Convert.ToInt32(splitCommand[1]);
                            int deviceID = Convert.ToInt32(splitCommand[2]);
                            int portID = Convert.ToInt32(splitCommand[3]);

                            OutputPorts.ChangeStateOnOutputPort(kitId, deviceID, portID, false, 0);
                        }
                    }
                    else if (splitCommand[0] == "PULSEOUTPUTPORT")
                    {
                        if (splitCommand[1].Contains("."))
                        {
                            // Index 2 is dropped here as well, so the pulse count shifts from
                            // index 5 to index 4 in the forwarded command.
                            Commands.ProcessCommand("PULSEMOXAOUTPUTPORT;" + splitCommand[1] + ";" + splitCommand[3] + ";" + splitCommand[4] + ";" + splitCommand[5]);
                        }
                        else
                        {
                            int kitId = Convert.ToInt32(splitCommand[1]);
                            int deviceID = Convert.ToInt32(splitCommand[2]);
                            int portID = Convert.ToInt32(splitCommand[3]);
                            int closeAfter = Convert.ToInt32(splitCommand[4]);
                            int numPulses = Convert.ToInt32(splitCommand[5]);

                            OutputPorts.PulseOutputPort(kitId, deviceID, portID, closeAfter, numPulses);
                        }
                    }
                    else if (splitCommand[0] == "OPENMOXAOUTPUTPORT")
                    {
                        Moxa.ChangeStateOnOutputPort(splitCommand[1], Convert.ToInt32(splitCommand[2]), true, Convert.ToInt32(splitCommand[3]));
                    }
                    else if (splitCommand[0] == "CLOSEMOXAOUTPUTPORT")
                    {
                        Moxa.ChangeStateOnOutputPort(splitCommand[1], Convert.ToInt32(splitCommand[2]), false, Convert.ToInt32(splitCommand[3]));
                    }
                    else if (splitCommand[0] == "PULSEMOXAOUTPUTPORT")
                    {
                        string moxaName = splitCommand[1];
                        int port = Convert.ToInt32(splitCommand[2]);
                        int closeAfter = Convert.ToInt32(splitCommand[3]);
                        int numPulses = Convert.ToInt32(splitCommand[4]);

                        Moxa.PulseOutputPort(moxaName, port, closeAfter, numPulses);
                    }
                    else if (splitCommand[0] == "PRINTINPUTPORTVALUES")
                    {
                        foreach (KeyValuePair<string, string> entry in Devices.inputPortValues)
                        {
                            Console.WriteLine(entry.Key + " - " + entry.Value);
                        }
                    }
                    else if (splitCommand[0] == "POST")
                    {
                        ServerCommunication.SendRequest("");
                    }
                    else if (splitCommand[0] == "WAIT")
                    {
                        System.Threading.Thread.Sleep(Convert.ToInt32(splitCommand[1]));
                    }
                    else if (splitCommand[0] == "RELOAD")
                    {
                        // The UI is closed first, which also restarts explorer.exe, before this
                        // process relaunches itself.
                        Commands.ProcessCommand("CLOSEUI");

                        string applicationName = Assembly.GetExecutingAssembly().Location;

                        // Reconnecting is switched off before the socket client disconnects. This
                        // is done only for the SOCKET server type.
                        if (Settings.primaryServerType == "SOCKET")
                        {
                            SocketClient.tryToConnect = false;
                            SocketClient.Disconnect();
                        }

                        // A new instance of the same executable is started, then this one exits
                        // with code 0. UPDATE and REBOOT exit with 1 instead.
                        System.Diagnostics.Process.Start(applicationName);
                        Environment.Exit(0);
                    }
                    else if (splitCommand[0] == "CONFIG")
                    {
                        Settings.fullTextExternalConfig = splitCommand[1];
                        // The config arrives as field 1, so it cannot contain '|' or ';', since
                        // both split the input first. The loaders below run in this order on the
                        // parsed dynamic object.
                        Settings.fullJsonExternalConfig = JsonConvert.DeserializeObject(Settings.fullTextExternalConfig);

                        Phidgets.LoadPhidgets();
                        CardTerminals.LoadCardTerminals();
                        Moxa.LoadMoxa();
                        Form1.LoadUI();
                    }
                    else if (splitCommand[0] == "OPENUI")
                    {
                        // Field 1 becomes the UI's argument line. Once the UI starts, explorer.exe
                        // is force-killed, and CLOSEUI starts it again.
                        Process process = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalteRioUI", "JalteRio UI.exe"),
                                Arguments = splitCommand[1],
                                UseShellExecute = false,
                                CreateNoWindow = true
                            }
                        };
                        process.Start();

                        Process.Start(@"C:\Windows\System32\taskkill.exe", "/F /IM explorer.exe");
                    }
                    else if (splitCommand[0] == "CLOSEUI")
                    {
                        foreach (Process proc in Process.GetProcesses())
                        {
                            // ProcessName has no ".exe" suffix, and the name is lowercased before
                            // the comparison. Every matching process is killed.
                            if (proc.ProcessName.ToLower().CompareTo("jalterio ui") == 0)
                            {
                                proc.Kill();
                            }
                        }

                        // Explorer is started even when no UI process was found.
                        Process.Start(@"C:\Windows\explorer.exe");
                    }
                    else if (splitCommand[0] == "UPDATE")
                    {
                        Commands.ProcessCommand("CLOSEUI");

                        Process.Start(@"C:\JalteRio\JalteRio Client\JalteRio Updater\JalteRio Updater.exe");

                        if (Settings.primaryServerType == "SOCKET")
                        {
                            SocketClient.tryToConnect = false;
                            SocketClient.Disconnect();
                        }

                        Environment.Exit(1);
                    }
                    else if (splitCommand[0] == "REBOOT")
                    {
                        if (Settings.primaryServerType == "SOCKET")
                        {
                            SocketClient.tryToConnect = false;
                            SocketClient.Disconnect();
                        }

                        // The reboot is scheduled 10 seconds ahead, which leaves this process time
                        // to exit.
                        Process.Start("shutdown", "/r /t 10");
                        Environment.Exit(1);
                    }
                    else if (splitCommand[0] == "CARDTERMINAL")
                    {
                        // RECONNECT is read from field 2. It clears the stop flag and sets the
                        // start flag without checking the terminal connection.
                        if (splitCommand[2] == "RECONNECT")
                        {
                            Settings.stopBaxi = false;
                            Settings.startBaxi = true;
                        }
                        else
                        {
                            if (BaxiNetSampleApp.BaxiNetController.IsTerminalConnected)
                            {
                                BaxiNetSampleApp.BaxiNetController.LastTransactionId = splitCommand[1];
                                // This stores the command with its "CARDTERMINAL;<id>;" prefix
                                // removed. For example "CARDTERMINAL;42;PURCHASE;100" gives id
                                // "42" and command "PURCHASE;100".
                                BaxiNetSampleApp.BaxiNetController.LastCardTerminalCommand = command.Replace("CARDTERMINAL;" + BaxiNetSampleApp.BaxiNetController.LastTransactionId + ";", "");
                            }
                            else
                            {
                                Logging.WriteLog(1, "ERROR: Unable to process card terminal command - no card terminal connected.", "error");
                                ServerCommunication.SendRequest("LOGERROR;Unable to process card terminal command - no card terminal connected.");
                            }
                        }
                    }
                    else if (splitCommand[0] == "GETCOUNTS")
                    {
                        string deviceAddress = splitCommand[1];
                        string deviceSystemID = splitCommand[2];

                        // An address with no counter is ignored, and nothing is sent back.
                        if (Devices.inputPortCounters.ContainsKey(deviceAddress))
                        {
                            int noCounts = Devices.inputPortCounters[deviceAddress];
                            ServerCommunication.SendRequest("UPDATECOUNTS;" + deviceSystemID + ";" + deviceAddress + ";" + Convert.ToString(noCounts));
                            Logging.WriteLog(2, "Returned " + Convert.ToString(noCounts) + " counts for device with address " + deviceAddress + ".", "info");
                            // After reporting, the counter, its max count and its action are
                            // reset. Each GETCOUNTS therefore returns the counts since the
                            // previous one.
                            Devices.inputPortCounters[deviceAddress] = 0;
                            Devices.inputPortCountersMaxCount[deviceAddress] = 0;
                            Devices.inputPortCountersMaxCountAction[deviceAddress] = "";
                        }
                    }
                    else if (splitCommand[0] == "SETMAXCOUNT")
                    {
                        string deviceAddress = splitCommand[1];
                        int noCountsMax = Convert.ToInt32(splitCommand[2]);
                        // '§' stands in for ';' inside the action, because ';' already separates
                        // fields. For example "OPENOUTPUTPORT§1§2§3§0" becomes
                        // "OPENOUTPUTPORT;1;2;3;0".
                        string countAction = splitCommand[3].Replace("§", ";");

                        // A max count is set only for addresses that already have a counter.
                        if (Devices.inputPortCounters.ContainsKey(deviceAddress))
                        {
                            Devices.inputPortCountersMaxCount[deviceAddress] = noCountsMax;
                            Devices.inputPortCountersMaxCountAction[deviceAddress] = countAction;
                            Logging.WriteLog(2, "Max counts set to " + Convert.ToString(noCountsMax) + " for device with address " + deviceAddress + ".", "info");
                        }
                    }
                    else if (splitCommand[0] == "MOXATEST")
                    {
                        Logging.WriteLog(1, "Moxa network servers:", "error");

                        foreach (KeyValuePair<string, int> entry in NetworkServers.MoxaNetworkServers)
                        {
                            Logging.WriteLog(2, entry.Key + " - " + entry.Value, "info");
                        }

                        Logging.WriteLog(1, "Moxa DI data:", "error");

                        // This fetches fresh DI data before printing, whereas PRINTMOXADIDATA
                        // prints what is already held.
                        Moxa.GetMoxaDiData();
                        Moxa.PrintMoxaDiData();
                    }
                    else if (splitCommand[0] == "PRINTMOXADIDATA")
                    {
                        Moxa.PrintMoxaDiData();
                    }
                    else if (splitCommand[0] == "PRINTCOUNTERS")
                    {
                        foreach (KeyValuePair<string, int> entry in Devices.inputPortCounters)
                        {
                            Logging.WriteLog(2, entry.Key + " - " + entry.Value, "info");
                        }
                    }
                    else if (splitCommand[0] != "")
                    {
                        Logging.WriteLog(1, "Unknown command received: " + splitCommand[0], "error");
                    }
                }
                catch (Exception e)
                {
                    // splitCommand[0] always exists, because Split returns at least one element.
                    Logging.WriteLog(1, "ERROR: Unable to process command " + splitCommand[0] + " due to the following error:", "error");
                    Logging.WriteLog(1, e.Message, "error");
                }
            }
        }
    }
}
