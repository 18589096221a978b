/*
 * Reads the external JSON configuration held in Settings and passes each configured Phidgets
 * network server and device entry to its registration routine in NetworkServers or Devices, then
 * logs a summary. Network servers are added before any device is attached. Devices are then
 * attached group by group in a fixed order: RFID, output, voltage input, temperature, sonar, IR,
 * voltage ratio, and finally digital input. Each group is skipped when its list is null. Digital
 * inputs marked as counters also get entries in three counter collections on Devices, and the
 * summary reads the shared static PhidgetsErrors field.
 */
using System;

namespace AldaTra
{
    class Phidgets
    {
        /// <summary>
        /// Static and shared across the process, starting at zero; this method only reads it, when
        /// it builds the summary status.
        /// </summary>
        public static int PhidgetsErrors = 0;

        /// <summary>
        /// Only the individual lists are null-checked, so Settings.fullJsonExternalConfig itself
        /// must already be non-null before this runs.
        /// </summary>
        public static void LoadPhidgets()
        {
            // Connect to NetworkServers, if any
            if (Settings.fullJsonExternalConfig.networkServers != null)
            {
                Logging.WriteLog(2, "----------", "info");
                Logging.WriteLog(2, "Connecting to Phidgets network servers...", "info");
                Logging.WriteLog(2, "----------", "info");

                foreach(var networkServer in Settings.fullJsonExternalConfig.networkServers)
                {
                    // Servers are registered first, so every network server is added before the
                    // first device attach call below.
                    NetworkServers.AddNetworkServer(networkServer);
                }
            }

            Logging.WriteLog(2, "----------", "info");
            Logging.WriteLog(2, "Connecting to Phidgets devices...", "info");
            Logging.WriteLog(2, "----------", "info");

            // Connect to RFID Readers, if any
            if (Settings.fullJsonExternalConfig.rfidDevices != null)
            {
                foreach(var rfidDevice in Settings.fullJsonExternalConfig.rfidDevices)
                {
                    Devices.AttachRfidDevice(rfidDevice);
                }
            }



            // Connect to OutputDevice, if any
            if (Settings.fullJsonExternalConfig.outputPorts != null)
            {
                foreach(var outputPort in Settings.fullJsonExternalConfig.outputPorts)
                {
                    Devices.AttachOutputDevice(outputPort);
                }
            }



            // Connect to VoltageInputDevice, if any
            if (Settings.fullJsonExternalConfig.voltageInputPorts != null)
            {
                foreach(var voltageInputPort in Settings.fullJsonExternalConfig.voltageInputPorts)
                {
                    Devices.AttachVoltageInputDevice(voltageInputPort);
                }
            }



            // Connect to TemperatureSensorDevice, if any
            if (Settings.fullJsonExternalConfig.temperatureSensorDevices != null)
            {
                foreach(var temperatureSensorDevice in Settings.fullJsonExternalConfig.temperatureSensorDevices)
                {
                    Devices.AttachTemperatureSensorDevice(temperatureSensorDevice);
                }
            }



            // Connect to SonarDevice, if any
            if (Settings.fullJsonExternalConfig.sonarDevices != null)
            {
                foreach(var sonarDevice in Settings.fullJsonExternalConfig.sonarDevices)
                {
                    Devices.AttachSonarDevice(sonarDevice);
                }
            }



            // Connect to IrDevice, if any
            if (Settings.fullJsonExternalConfig.irDevices != null)
            {
                foreach(var irDevice in Settings.fullJsonExternalConfig.irDevices)
                {
                    Devices.AttachIrDevice(irDevice);
                }
            }



            // Connect to VoltageRatioInputDevice, if any
            if (Settings.fullJsonExternalConfig.voltageRatioInputPorts != null)
            {
                foreach(var voltageRatioInputPort in Settings.fullJsonExternalConfig.voltageRatioInputPorts)
                {
                    Devices.AttachVoltageRatioInputDevice(voltageRatioInputPort);
                }
            }



            // Connect to DigitalInputDevice, if any
            if (Settings.fullJsonExternalConfig.digitalInputDevices != null)
            {
                foreach(var digitalInputDevice in Settings.fullJsonExternalConfig.digitalInputDevices)
                {
                    // The device is attached whether or not it is a counter; the counter setup
                    // below only adds bookkeeping for it.
                    Devices.AttachDigitalInputDevice(digitalInputDevice);

                    // The flag is compared as the exact string "1", so any other value, including
                    // null, leaves the input uncounted.
                    if(digitalInputDevice.isCounter == "1")
                    {
                        // The key joins serial number, hub port and channel with dashes, so serial
                        // 12345, hub port 2 and channel 0 give "12345-2-0".
                        string ioUsbPosition = Convert.ToString(digitalInputDevice.serialNumber) + "-" + Convert.ToString(digitalInputDevice.hubPort) + "-" + Convert.ToString(digitalInputDevice.channel);


                        Logging.WriteLog(2, ioUsbPosition + " is counter", "info");

                        // All three collections share this key and start the input with a count of
                        // zero, a maximum count of zero and an empty action string.
                        Devices.inputPortCounters.Add(ioUsbPosition, 0);
                        Devices.inputPortCountersMaxCount.Add(ioUsbPosition, 0);
                        Devices.inputPortCountersMaxCountAction.Add(ioUsbPosition, "");
                    }
                }
            }

            // Show Phidget initialization summary
            string phidgetsStatus = "";
            // The status is "success" only when the shared counter is exactly zero; any other
            // count logs the summary with "error".
            if (Phidgets.PhidgetsErrors == 0)
            {
                phidgetsStatus = "success";
            }
            else
            {
                phidgetsStatus = "error";
            }

            Logging.WriteLog(2, "----------", "info");
            // The same level-2 summary line carries the error count and uses the status chosen
            // above as its log type.
            Logging.WriteLog(2, "Phidgets initialization completed with " + Convert.ToString(Phidgets.PhidgetsErrors) + " errors.", phidgetsStatus);
            Logging.WriteLog(2, "----------", "info");
        }
    }
}
