/*
 * Opens Phidget22 channels described by dynamic configuration objects, keeps each open channel in
 * a static dictionary for its kind, and relays the channels' events to the server and the local
 * log. Each Attach method reads the serial number, hub port and channel, plus a change trigger for
 * analog inputs. It stores the trigger as text, creates and configures the channel, wires the
 * shared attach and detach handlers and a type-specific change handler, and then opens the
 * channel. The change handlers build a "serial-hub-channel" address, cache the latest reading in
 * inputPortValues and send a semicolon-separated request such as UPDATEVALUE through
 * ServerCommunication.SendRequest. DeviceAttached runs whenever any of these channels attaches and
 * pushes the stored triggers back onto every voltage, voltage ratio, temperature and sonar
 * channel. Most failures are sent to the server as a LOGERROR request and written to the log; the
 * Attach methods also count them in Phidgets.PhidgetsErrors.
 */
using System;
using System.Collections.Generic;
using Phidget22.Events;

namespace AldaTra
{
    /// <summary>
    /// Has only static members, so every dictionary below is shared by all callers and by every
    /// event handler this class registers on the channels.
    /// </summary>
    class Devices
    {
        /// <summary>
        /// Keyed by serial number alone, since each reader is opened on hub port 0, channel 0.
        /// </summary>
        public static Dictionary<int, Phidget22.RFID> rfidDevices = new Dictionary<int, Phidget22.RFID>(); // Dictionary for storing RFID.NET device information
        /// <summary>
        /// Keyed by the integer formed by joining the digits of serial, hub port and channel, e.g.
        /// serial 12345, hub 2, channel 0 gives 1234520; the voltage, digital, temperature, ratio
        /// and sonar dictionaries use the same key form.
        /// </summary>
        public static Dictionary<int, Phidget22.DigitalOutput> outputDevices = new Dictionary<int, Phidget22.DigitalOutput>(); // Dictionary for storing DigitalOutput.NET device information
        public static Dictionary<int, Phidget22.VoltageInput> voltageInputDevices = new Dictionary<int, Phidget22.VoltageInput>(); // Dictionary for storing VoltageInput.NET device information
        public static Dictionary<int, Phidget22.DigitalInput> digitalInputDevices = new Dictionary<int, Phidget22.DigitalInput>(); // Dictionary for storing DigitalInput.NET device information
        public static Dictionary<int, Phidget22.TemperatureSensor> temperatureSensorDevices = new Dictionary<int, Phidget22.TemperatureSensor>(); // Dictionary for storing TemperatureSensor.NET device information
        public static Dictionary<int, Phidget22.VoltageRatioInput> voltageRatioInputDevices = new Dictionary<int, Phidget22.VoltageRatioInput>(); // Dictionary for storing VoltageRatioInput.NET device information
        /// <summary>
        /// Keyed by serial number alone, like rfidDevices, with hub port and channel fixed at 0.
        /// </summary>
        public static Dictionary<int, Phidget22.IR> irDevices = new Dictionary<int, Phidget22.IR>(); // Dictionary for storing IR.NET device information
        /// <summary>
        /// Keyed like the other port dictionaries, but each stored channel object is opened on
        /// channel 0 whatever channel the key was built from.
        /// </summary>
        public static Dictionary<int, Phidget22.DistanceSensor> sonarDevices = new Dictionary<int, Phidget22.DistanceSensor>(); // Dictionary for storing DistanceSensor.NET device information

        /// <summary>
        /// Keys are dashed addresses such as "12345-2-0" built from the sending channel's own
        /// properties; values are the latest reading as text, e.g. "3.3" or "True", overwritten on
        /// each change event.
        /// </summary>
        public static Dictionary<string, string> inputPortValues = new Dictionary<string, string>(); // Dictionary for storing current input device readings
        /// <summary>
        /// Holds trigger text under two key forms: the Attach methods write the concatenated number
        /// as a string ("1234520"), which DeviceAttached reads, while SonarValueChanged writes
        /// under the dashed address ("12345-2-0").
        /// </summary>
        public static Dictionary<string, string> inputPortChangeTriggers = new Dictionary<string, string>(); // Dictionary for storing analog input devices change triggers
        /// <summary>
        /// When a dashed address is present here, DigitalInputChanged counts rising edges for that
        /// port instead of reporting each state change to the server.
        /// </summary>
        public static Dictionary<string, int> inputPortCounters = new Dictionary<string, int>(); // Dictionary for storing digital input devices counters
        /// <summary>
        /// Read for a counted port on each rising edge, so it needs an entry for every key in
        /// inputPortCounters; a value of 0 means the counter never wraps.
        /// </summary>
        public static Dictionary<string, int> inputPortCountersMaxCount = new Dictionary<string, int>(); // Dictionary for storing max count for digital input devices counters
        /// <summary>
        /// An empty string means no action; a non-empty action runs once when the max count is
        /// reached and is then cleared back to an empty string.
        /// </summary>
        public static Dictionary<string, string> inputPortCountersMaxCountAction = new Dictionary<string, string>(); // Dictionary for storing actions to process when max count is exceeded for digital input devices counters

        /// <summary>
        /// Opens an RFID reader by serial number and sends each scanned tag to the server through
        /// RfidTagScanned.
        /// </summary>
        public static void AttachRfidDevice(dynamic device)
        {
            // Read before the try, so a missing serialNumber member or a value Convert.ToInt32
            // can't parse throws to the caller instead of reaching the catch below.
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            try
            {
                // Dictionary.Add throws ArgumentException when the serial is already present, so a
                // second attach for the same reader goes straight to the catch; if Open fails
                // later, the entry added here stays in the dictionary.
                rfidDevices.Add(deviceSerialNumber, new Phidget22.RFID());
                rfidDevices[deviceSerialNumber].DeviceSerialNumber = deviceSerialNumber;
                rfidDevices[deviceSerialNumber].HubPort = 0;
                rfidDevices[deviceSerialNumber].Channel = 0;
                rfidDevices[deviceSerialNumber].IsRemote = true; // Remote / VINT hub devicec connection
                rfidDevices[deviceSerialNumber].Detach += DeviceDetached; // Device detached event
                rfidDevices[deviceSerialNumber].Attach += DeviceAttached; // Device attached event
                rfidDevices[deviceSerialNumber].Tag += RfidTagScanned; // RFID tag scanned event
                // Blocks for up to 3000 ms waiting for attachment and throws if the channel does
                // not attach in time, which sends control to the catch and skips the success log.
                rfidDevices[deviceSerialNumber].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "RFID reader with serial number " + deviceSerialNumber + " attached.", "success");
            }
            catch (Exception e)
            {
                // Each Attach catch sends the failure as LOGERROR followed by the message, logs it
                // locally and adds one to the shared error counter; the method then returns
                // normally, so the caller sees no exception.
                ServerCommunication.SendRequest("LOGERROR;Unable to attach RFID reader with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(1, "ERROR: Unable to attach RFID reader with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Creates a digital output channel and tells the server its starting state is False.
        /// </summary>
        public static void AttachOutputDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            int deviceHubAddress = Convert.ToInt32(device.hubPort);
            int devicePort = Convert.ToInt32(device.channel);
            // Dashed address used in server messages, e.g. "12345-2-0"; it differs from the
            // concatenated dictionary key built below.
            String deviceAddress = deviceSerialNumber + "-" + deviceHubAddress + "-" + devicePort;
            try
            {
                // Joining decimal digits gives serial 12345, hub 2, channel 0 the key 1234520.
                // With no separator, serial 12 hub 12 channel 3 and serial 121 hub 2 channel 3
                // both give 12123, so the second Add throws. Text above 2,147,483,647, such as
                // "6543211015", makes Convert.ToInt32 throw OverflowException. Both cases land in
                // the catch.
                int deviceSerial = Convert.ToInt32(deviceSerialNumber.ToString() + deviceHubAddress.ToString() + devicePort.ToString());
                outputDevices.Add(deviceSerial, new Phidget22.DigitalOutput());
                outputDevices[deviceSerial].DeviceSerialNumber = deviceSerialNumber;
                outputDevices[deviceSerial].HubPort = deviceHubAddress;
                outputDevices[deviceSerial].Channel = devicePort;
                outputDevices[deviceSerial].IsRemote = true; // Remote / VINT hub device connection
                outputDevices[deviceSerial].Detach += DeviceDetached; // Device detached event
                outputDevices[deviceSerial].Attach += DeviceAttached; // Device attached event
                // Open() with no timeout returns without waiting for attachment, so the request
                // and the success log below run even if the output has not attached yet.
                outputDevices[deviceSerial].Open();
                // Reports the initial state in the form UPDATEOUTPUTVALUE;address;False, e.g.
                // "UPDATEOUTPUTVALUE;12345-2-0;False".
                ServerCommunication.SendRequest("UPDATEOUTPUTVALUE;" + deviceAddress + ";False");
                Logging.WriteLog(2, "Virtual output port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " created.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to create virtual output port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(2, "ERROR: Unable to create virtual output port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Opens a voltage input channel, records its change trigger for DeviceAttached to
        /// re-apply, and routes readings to VoltageInputChanged.
        /// </summary>
        public static void AttachVoltageInputDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            int deviceHubAddress = Convert.ToInt32(device.hubPort);
            int devicePort = Convert.ToInt32(device.channel);
            // Read before the try like the address parts, so a missing or non-numeric
            // changeTrigger throws to the caller.
            double changeTrigger = Convert.ToDouble(device.changeTrigger);
            try
            {
                int deviceSerial = Convert.ToInt32(deviceSerialNumber.ToString() + deviceHubAddress.ToString() + devicePort.ToString());
                // The trigger is stored before Add, so calling this again for an existing port
                // still replaces its trigger text, even though the Add below then throws; e.g.
                // trigger 0.05 on key 1234520 is stored as "0.05" under "1234520".
                if (inputPortChangeTriggers.ContainsKey(Convert.ToString(deviceSerial)))
                {
                    inputPortChangeTriggers[Convert.ToString(deviceSerial)] = Convert.ToString(changeTrigger);
                }
                else
                {
                    inputPortChangeTriggers.Add(Convert.ToString(deviceSerial), Convert.ToString(changeTrigger));
                }
                // The entry must exist before Open: the attach event raised while opening runs
                // DeviceAttached, which walks this dictionary and sets VoltageChangeTrigger from
                // the stored text, the only place this class applies that trigger to the channel.
                voltageInputDevices.Add(deviceSerial, new Phidget22.VoltageInput());
                voltageInputDevices[deviceSerial].DeviceSerialNumber = deviceSerialNumber;
                voltageInputDevices[deviceSerial].HubPort = deviceHubAddress;
                voltageInputDevices[deviceSerial].Channel = devicePort;
                voltageInputDevices[deviceSerial].IsRemote = true; // Remote / VINT hub devicec connection
                voltageInputDevices[deviceSerial].Detach += DeviceDetached; // Device detached event
                voltageInputDevices[deviceSerial].Attach += DeviceAttached; // Device attached event
                voltageInputDevices[deviceSerial].VoltageChange += VoltageInputChanged; // Voltage changed event
                voltageInputDevices[deviceSerial].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "Virtual voltage input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " created.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to create virtual voltage input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(2, "ERROR: Unable to create virtual voltage input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Opens a digital input channel and routes state changes to DigitalInputChanged; no change
        /// trigger is stored for this kind.
        /// </summary>
        public static void AttachDigitalInputDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            int deviceHubAddress = Convert.ToInt32(device.hubPort);
            int devicePort = Convert.ToInt32(device.channel);
            try
            {
                // Same concatenated key as the other port types; a repeated port or digits beyond
                // int range throw into the catch.
                int deviceSerial = Convert.ToInt32(deviceSerialNumber.ToString() + deviceHubAddress.ToString() + devicePort.ToString());
                digitalInputDevices.Add(deviceSerial, new Phidget22.DigitalInput());
                digitalInputDevices[deviceSerial].DeviceSerialNumber = deviceSerialNumber;
                digitalInputDevices[deviceSerial].HubPort = deviceHubAddress;
                digitalInputDevices[deviceSerial].Channel = devicePort;
                digitalInputDevices[deviceSerial].IsRemote = true; // Remote / VINT hub devicec connection
                digitalInputDevices[deviceSerial].Detach += DeviceDetached; // Device detached event
                digitalInputDevices[deviceSerial].Attach += DeviceAttached; // Device attached event
                digitalInputDevices[deviceSerial].StateChange += DigitalInputChanged; // Digital input state changed event
                // On timeout, the channel added above stays in digitalInputDevices while the
                // failure is counted.
                digitalInputDevices[deviceSerial].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "Virtual digital input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " created.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to create virtual digital input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(2, "ERROR: Unable to create virtual digital input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Opens a temperature sensor, records its change trigger and routes readings to
        /// TemperatureSensorValueChanged.
        /// </summary>
        public static void AttachTemperatureSensorDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            int deviceHubAddress = Convert.ToInt32(device.hubPort);
            int devicePort = Convert.ToInt32(device.channel);
            double changeTrigger = Convert.ToDouble(device.changeTrigger);
            try
            {
                // The key and trigger entry use the channel given in device, while the channel
                // object below is opened on channel 0; with channel 1 the key is 1234521, yet
                // events report the address 12345-2-0.
                int deviceSerial = Convert.ToInt32(deviceSerialNumber.ToString() + deviceHubAddress.ToString() + devicePort.ToString());
                if(inputPortChangeTriggers.ContainsKey(Convert.ToString(deviceSerial))){
                    inputPortChangeTriggers[Convert.ToString(deviceSerial)] = Convert.ToString(changeTrigger);
                }
                else{
                    inputPortChangeTriggers.Add(Convert.ToString(deviceSerial), Convert.ToString(changeTrigger));
                }
                temperatureSensorDevices.Add(deviceSerial, new Phidget22.TemperatureSensor());
                temperatureSensorDevices[deviceSerial].DeviceSerialNumber = deviceSerialNumber;
                temperatureSensorDevices[deviceSerial].HubPort = deviceHubAddress;
                temperatureSensorDevices[deviceSerial].Channel = 0; // Temperature sensor channel is always 0
                temperatureSensorDevices[deviceSerial].IsRemote = true; // Remote / VINT hub devicec connection
                temperatureSensorDevices[deviceSerial].Detach += DeviceDetached; // Device detached event
                temperatureSensorDevices[deviceSerial].Attach += DeviceAttached; // Device attached event
                temperatureSensorDevices[deviceSerial].TemperatureChange += TemperatureSensorValueChanged; // Temperature changed event
                temperatureSensorDevices[deviceSerial].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "Virtual temperature sensor in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " created.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to create virtual temperature sensor in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(1, "ERROR: Unable to create virtual temperature sensor in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Opens a distance sensor, records its change trigger and routes readings to
        /// SonarValueChanged.
        /// </summary>
        public static void AttachSonarDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            int deviceHubAddress = Convert.ToInt32(device.hubPort);
            int devicePort = Convert.ToInt32(device.channel);
            // DeviceAttached parses the stored text with Convert.ToInt32, so only a whole-number
            // trigger can be re-applied: 5 is stored as "5" and works, while 2.5 is stored as
            // "2.5" and fails there.
            double changeTrigger = Convert.ToDouble(device.changeTrigger);
            try
            {
                // As with the temperature sensor, the key uses the given channel, although the
                // channel object is fixed at 0.
                int deviceSerial = Convert.ToInt32(deviceSerialNumber.ToString() + deviceHubAddress.ToString() + devicePort.ToString());
                if(inputPortChangeTriggers.ContainsKey(Convert.ToString(deviceSerial))){
                    inputPortChangeTriggers[Convert.ToString(deviceSerial)] = Convert.ToString(changeTrigger);
                }
                else{
                    inputPortChangeTriggers.Add(Convert.ToString(deviceSerial), Convert.ToString(changeTrigger));
                }
                sonarDevices.Add(deviceSerial, new Phidget22.DistanceSensor());
                sonarDevices[deviceSerial].DeviceSerialNumber = deviceSerialNumber;
                sonarDevices[deviceSerial].HubPort = deviceHubAddress;
                sonarDevices[deviceSerial].Channel = 0; // Sonar sensor channel is always 0
                sonarDevices[deviceSerial].IsRemote = true; // Remote / VINT hub devicec connection
                sonarDevices[deviceSerial].Detach += DeviceDetached; // Device detached event
                sonarDevices[deviceSerial].Attach += DeviceAttached; // Device attached event
                sonarDevices[deviceSerial].DistanceChange += SonarValueChanged; // Distance changed event
                sonarDevices[deviceSerial].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "Virtual sonar in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " created.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to create virtual sonar in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(1, "ERROR: Unable to create virtual sonar in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Opens an IR receiver or transmitter by serial number and hooks both the decoded-code and
        /// raw-data events.
        /// </summary>
        public static void AttachIrDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            try
            {
                // Keyed by serial only, so a second call with the same serial throws in Add and is
                // counted as an error.
                irDevices.Add(deviceSerialNumber, new Phidget22.IR());
                irDevices[deviceSerialNumber].DeviceSerialNumber = deviceSerialNumber;
                irDevices[deviceSerialNumber].HubPort = 0;
                irDevices[deviceSerialNumber].Channel = 0;
                irDevices[deviceSerialNumber].IsRemote = true; // Remote / VINT hub devicec connection
                irDevices[deviceSerialNumber].Detach += DeviceDetached; // Device detached event
                irDevices[deviceSerialNumber].Attach += DeviceAttached; // Device attached event
                irDevices[deviceSerialNumber].Code += IrCodeReceived; // IR code receivedd event
                irDevices[deviceSerialNumber].RawData += IrRawDataReceived; // IR raw data received event
                irDevices[deviceSerialNumber].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "IR receiver / transmitter with serial number " + deviceSerialNumber + " attached.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to attach IR receiver / transmitter with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(1, "ERROR: Unable to attach IR receiver / transmitter with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }

        /// <summary>
        /// Opens a voltage ratio input, records its change trigger and routes readings to
        /// VoltageRatioInputChanged.
        /// </summary>
        public static void AttachVoltageRatioInputDevice(dynamic device)
        {
            int deviceSerialNumber = Convert.ToInt32(device.serialNumber);
            int deviceHubAddress = Convert.ToInt32(device.hubPort);
            int devicePort = Convert.ToInt32(device.channel);
            double changeTrigger = Convert.ToDouble(device.changeTrigger);
            try
            {
                int deviceSerial = Convert.ToInt32(deviceSerialNumber.ToString() + deviceHubAddress.ToString() + devicePort.ToString());
                // All four analog kinds write to the same trigger store with the same key form, so
                // a voltage input and a voltage ratio input on the same serial, hub and channel
                // share one entry, and the later call overwrites it.
                if (inputPortChangeTriggers.ContainsKey(Convert.ToString(deviceSerial)))
                {
                    inputPortChangeTriggers[Convert.ToString(deviceSerial)] = Convert.ToString(changeTrigger);
                }
                else
                {
                    inputPortChangeTriggers.Add(Convert.ToString(deviceSerial), Convert.ToString(changeTrigger));
                }
                voltageRatioInputDevices.Add(deviceSerial, new Phidget22.VoltageRatioInput());
                voltageRatioInputDevices[deviceSerial].DeviceSerialNumber = deviceSerialNumber;
                voltageRatioInputDevices[deviceSerial].HubPort = deviceHubAddress;
                voltageRatioInputDevices[deviceSerial].Channel = devicePort;
                voltageRatioInputDevices[deviceSerial].IsRemote = true; // Remote / VINT hub devicec connection
                voltageRatioInputDevices[deviceSerial].Detach += DeviceDetached; // Device detached event
                voltageRatioInputDevices[deviceSerial].Attach += DeviceAttached; // Device attached event
                voltageRatioInputDevices[deviceSerial].VoltageRatioChange += VoltageRatioInputChanged; // VoltageRatio changed event
                voltageRatioInputDevices[deviceSerial].Open(3000); // 3 seconds timeout
                Logging.WriteLog(2, "Virtual voltage input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " created.", "success");
            }
            catch (Exception e)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to create virtual voltag ratioe input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " - " + e.Message);
                Logging.WriteLog(2, "ERROR: Unable to create virtual voltage ratio input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + deviceSerialNumber + " due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
                Phidgets.PhidgetsErrors += 1;
            }
        }
        
        /// <summary>
        /// Registered on every channel opened here, including outputs, digital inputs, RFID and IR,
        /// so any attach re-applies the stored change trigger to each analog channel before logging
        /// which channel attached.
        /// </summary>
        public static void DeviceAttached(object sender, AttachEventArgs e)
        {
            // Each entry's trigger is looked up under its key as a string and parsed back to
            // double, e.g. "0.05" under "1234520"; a missing key throws KeyNotFoundException,
            // which is caught per entry so the loop continues.
            foreach (var voltageInputDeviceKeyValuePair in voltageInputDevices){
                int voltageInputDeviceSerial = voltageInputDeviceKeyValuePair.Key;
                try{
                    voltageInputDevices[voltageInputDeviceSerial].VoltageChangeTrigger = Convert.ToDouble(inputPortChangeTriggers[Convert.ToString(voltageInputDeviceSerial)]);
                    Logging.WriteLog(2, "Successfully reset trigger level for voltage input port with address " + Convert.ToString(voltageInputDeviceSerial) + ".", "success");
                }
                catch (Exception ex){
                    // Unlike the three loops below, a failure here is only logged locally and is
                    // not sent to the server.
                    Logging.WriteLog(1, "Unable to reset trigger level for voltage input port with address " + Convert.ToString(voltageInputDeviceSerial) + " due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
            // Same per-entry pattern for temperature channels, with each failure also sent to the
            // server as LOGERROR.
            foreach (var temperatureSensorDeviceKeyValuePair in temperatureSensorDevices){
                int temperatureSensorDeviceSerial = temperatureSensorDeviceKeyValuePair.Key;
                try{
                    temperatureSensorDevices[temperatureSensorDeviceSerial].TemperatureChangeTrigger = Convert.ToDouble(inputPortChangeTriggers[Convert.ToString(temperatureSensorDeviceSerial)]);
                    Logging.WriteLog(2, "Successfully reset trigger level for temperature sensor with address " + Convert.ToString(temperatureSensorDeviceSerial) + ".", "success");
                }
                catch (Exception ex){
                    ServerCommunication.SendRequest("LOGERROR;Unable to reset trigger level for temperature sensor with address " + Convert.ToString(temperatureSensorDeviceSerial) + " - " + ex.Message);
                    Logging.WriteLog(1, "Unable to reset trigger level for temperature sensor with address " + Convert.ToString(temperatureSensorDeviceSerial) + " due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
            foreach (var sonarDeviceKeyValuePair in sonarDevices){
                int sonarDeviceSerial = sonarDeviceKeyValuePair.Key;
                try{
                    sonarDevices[sonarDeviceSerial].DistanceChangeTrigger = Convert.ToInt32(inputPortChangeTriggers[Convert.ToString(sonarDeviceSerial)]);
                    Logging.WriteLog(2, "Successfully reset trigger level for sonar with address " + Convert.ToString(sonarDeviceSerial) + ".", "success");
                }
                catch (Exception ex){
                    ServerCommunication.SendRequest("LOGERROR;Unable to reset trigger level for sonar with address " + Convert.ToString(sonarDeviceSerial) + " - " + ex.Message);
                    Logging.WriteLog(1, "Unable to reset trigger level for sonar with address " + Convert.ToString(sonarDeviceSerial) + " due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }                
            }
            // The value applied is whatever was stored last under the shared concatenated key,
            // which any of the four analog Attach methods may have written.
            foreach (var voltageRatioInputDeviceKeyValuePair in voltageRatioInputDevices){
                int voltageRatioInputDeviceSerial = voltageRatioInputDeviceKeyValuePair.Key;
                try{
                    voltageRatioInputDevices[voltageRatioInputDeviceSerial].VoltageRatioChangeTrigger = Convert.ToDouble(inputPortChangeTriggers[Convert.ToString(voltageRatioInputDeviceSerial)]);
                    Logging.WriteLog(2, "Successfully reset trigger level for voltage input port with address " + Convert.ToString(voltageRatioInputDeviceSerial) + ".", "success");
                }
                catch (Exception ex){
                    ServerCommunication.SendRequest("LOGERROR;Unable to reset trigger level for voltage input port with address " + Convert.ToString(voltageRatioInputDeviceSerial) + " - " + ex.Message);
                    Logging.WriteLog(1, "Unable to reset trigger level for voltage input port with address " + Convert.ToString(voltageRatioInputDeviceSerial) + " due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
            try
            {
                // Casting to the common Phidget type lets one handler serve every channel kind; a
                // sender of any other type throws InvalidCastException into the catch.
                Phidget22.Phidget device = (Phidget22.Phidget)sender;
                int deviceSerialNumber = device.DeviceSerialNumber;
                int deviceHubAddress = device.HubPort;
                int devicePort = device.Channel;
                String deviceName = device.DeviceName;
                Logging.WriteLog(1, "Port " + deviceHubAddress.ToString() + "-" + devicePort.ToString() + " (" + deviceName + ") on device with serial number " + deviceSerialNumber.ToString() + " attached.", "success");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled DeviceAttached error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled DeviceAttached error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        /// <summary>
        /// Only logs the detach as a warning; the channel stays in its dictionary and its trigger
        /// stays in inputPortChangeTriggers, so DeviceAttached can re-apply the trigger on a later
        /// attach.
        /// </summary>
        public static void DeviceDetached(object sender, DetachEventArgs e)
        {
            try
            {
                Phidget22.Phidget device = (Phidget22.Phidget)sender;
                int deviceSerialNumber = device.DeviceSerialNumber;
                int deviceHubAddress = device.HubPort;
                int devicePort = device.Channel;
                String deviceName = device.DeviceName;
                Logging.WriteLog(1, "Port " + deviceHubAddress.ToString() + "-" + devicePort.ToString() + " (" + deviceName + ") on device with serial number " + deviceSerialNumber.ToString() + " detached.", "warning");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled DeviceDetached error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled DeviceDetached error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        /// <summary>
        /// Declared async but awaits nothing, so it runs to completion synchronously on the thread
        /// raising the event.
        /// </summary>
        public static async void RfidTagScanned(object sender, RFIDTagEventArgs e)
        {
            try
            {
                Phidget22.RFID deviceSender = (Phidget22.RFID)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
                // Sends RFIDTAG, the reader's serial and the tag text, separated by semicolons,
                // e.g. "RFIDTAG;12345;" followed by the tag.
                ServerCommunication.SendRequest("RFIDTAG;" + Convert.ToString(deviceSerialNumber) + ";" + e.Tag);
                Logging.WriteLog(2, "Tag " + e.Tag + " scanned on RFID reader with serial number " + Convert.ToString(deviceSerialNumber) + ".", "info");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled RfidTagScanned error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled RfidTagScanned error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        /// <summary>
        /// Caches the new voltage under the dashed address and forwards it, e.g. 3.3 on serial
        /// 12345, hub 2, channel 0 sends "UPDATEVALUE;12345-2-0;3.3".
        /// </summary>
        public static void VoltageInputChanged(object sender, VoltageInputVoltageChangeEventArgs e)
        {
            try
            {
                Phidget22.VoltageInput deviceSender = (Phidget22.VoltageInput)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
                int deviceHubAddress = deviceSender.HubPort;
                int devicePort = deviceSender.Channel;
                // Rebuilt from the channel's own properties, not from the dictionary key, so it
                // has the dashed form the server messages and inputPortValues use.
                String deviceAddress = deviceSerialNumber.ToString() + "-" + deviceHubAddress.ToString() + "-" + devicePort.ToString();
                double deviceValue = e.Voltage;
                if (inputPortValues.ContainsKey(deviceAddress)){
                    inputPortValues[deviceAddress] = Convert.ToString(deviceValue);
                }
                else{
                    inputPortValues.Add(deviceAddress, Convert.ToString(deviceValue));
                }
                ServerCommunication.SendRequest("UPDATEVALUE;" + deviceAddress + ";" + Convert.ToString(deviceValue));
                Logging.WriteLog(2, "Value from voltage input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + Convert.ToString(deviceSerialNumber) + " changed to " + deviceValue.ToString() + ".", "info");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled VoltageInputChanged error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled VoltageInputChanged error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        /// <summary>
        /// Caches the state under the dashed address as "True" or "False", then either counts the
        /// port or reports the change, depending on whether inputPortCounters holds that address.
        /// </summary>
        public static void DigitalInputChanged(object sender, DigitalInputStateChangeEventArgs e)
        {
            try
            {
                Phidget22.DigitalInput deviceSender = (Phidget22.DigitalInput)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
                int deviceHubAddress = deviceSender.HubPort;
                int devicePort = deviceSender.Channel;
                String deviceAddress = deviceSerialNumber.ToString() + "-" + deviceHubAddress.ToString() + "-" + devicePort.ToString();
                String deviceValue = Convert.ToString(e.State);
                if (inputPortValues.ContainsKey(deviceAddress)){
                    inputPortValues[deviceAddress] = deviceValue;
                }
                else{
                    inputPortValues.Add(deviceAddress, deviceValue);
                }
                // Counted ports send nothing per change and are not logged; only ports without a
                // counter get UPDATEDIGITALVALUE below.
                if (inputPortCounters.ContainsKey(deviceAddress)){
                    // Only rising edges (State true) count; a false state leaves the counter
                    // unchanged.
                    if(e.State == true){
                        inputPortCounters[deviceAddress] = inputPortCounters[deviceAddress] + 1;
                        // Example with max 3: states True, False, True, False, True give counts 1,
                        // 1, 2, 2, 3, and at 3 the count is sent and reset. A max of 0 skips this
                        // block, so the counter grows without limit. A missing max or action entry
                        // throws KeyNotFoundException into the catch.
                        if(inputPortCountersMaxCount[deviceAddress] != 0 && inputPortCounters[deviceAddress] >= inputPortCountersMaxCount[deviceAddress]){
                            // Sends the reached count before the reset, e.g.
                            // "UPDATECOUNTS;0;12345-2-0;3".
                            ServerCommunication.SendRequest("UPDATECOUNTS;0;" + deviceAddress + ";" + Convert.ToString(inputPortCounters[deviceAddress]));
                            // Reset before the action runs, so if ProcessCommand throws, the
                            // counter is already 0 and the action text is left in place.
                            inputPortCounters[deviceAddress] = 0;
                            if(inputPortCountersMaxCountAction[deviceAddress] != ""){
                                Commands.ProcessCommand(inputPortCountersMaxCountAction[deviceAddress]);
                                // Clearing makes the action one-shot: the next time the max is
                                // reached, the count is still sent and reset, but no command runs
                                // until a new action is stored.
                                inputPortCountersMaxCountAction[deviceAddress] = "";
                            }
                        }
                    }
                }
                else{
                    // Example: serial 12345, hub 2, channel 1 going high sends
                    // "UPDATEDIGITALVALUE;12345-2-1;True".
                    ServerCommunication.SendRequest("UPDATEDIGITALVALUE;" + deviceAddress + ";" + deviceValue);
                    Logging.WriteLog(2, "Value from digital input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + Convert.ToString(deviceSerialNumber) + " changed to " + deviceValue + ".", "info");
                }
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled DigitalInputChange error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled DigitalInputChange error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        /// <summary>
        /// Caches the temperature and forwards it as UPDATETEMPERATUREVALUE;address;value; the
        /// address takes its channel from the sender, which AttachTemperatureSensorDevice opens on
        /// channel 0, so it ends in -0.
        /// </summary>
        public static void TemperatureSensorValueChanged(object sender, TemperatureSensorTemperatureChangeEventArgs e)
        {
            try
            {
                Phidget22.TemperatureSensor deviceSender = (Phidget22.TemperatureSensor)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
                int deviceHubAddress = deviceSender.HubPort;
                int devicePort = deviceSender.Channel;
                String deviceAddress = deviceSerialNumber.ToString() + "-" + deviceHubAddress.ToString() + "-" + devicePort.ToString();
                double deviceValue = e.Temperature;
                if (inputPortValues.ContainsKey(deviceAddress)){
                    inputPortValues[deviceAddress] = Convert.ToString(deviceValue);
                }
                else{
                    inputPortValues.Add(deviceAddress, Convert.ToString(deviceValue));
                }
                ServerCommunication.SendRequest("UPDATETEMPERATUREVALUE;" + deviceAddress + ";" + Convert.ToString(deviceValue));
                Logging.WriteLog(2, "Value from temperature sensor in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + Convert.ToString(deviceSerialNumber) + " changed to " + Convert.ToString(deviceValue) + ".", "info");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled TemperatureSensorValueChanged error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled TemperatureSensorValueChanged error:", "error");
                Logging.WriteLog(1,  ex.Message, "error");
            }
        }

        /// <summary>
        /// Before forwarding the distance, copies the channel's current DistanceChangeTrigger into
        /// inputPortChangeTriggers under the dashed address.
        /// </summary>
        public static void SonarValueChanged(object sender, DistanceSensorDistanceChangeEventArgs e)
        {
            try
            {
                Phidget22.DistanceSensor deviceSender = (Phidget22.DistanceSensor)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
                int deviceHubAddress = deviceSender.HubPort;
                int devicePort = deviceSender.Channel;
                String deviceAddress = deviceSerialNumber.ToString() + "-" + deviceHubAddress.ToString() + "-" + devicePort.ToString();
                // This entry goes under the dashed address ("12345-2-0"), not the concatenated
                // string ("1234520") that AttachSonarDevice writes and DeviceAttached reads, so it
                // does not change the trigger re-applied on attach.
                double deviceChangeTrigger = Convert.ToDouble(deviceSender.DistanceChangeTrigger);
                if (inputPortChangeTriggers.ContainsKey(deviceAddress)){
                    inputPortChangeTriggers[deviceAddress] = Convert.ToString(deviceChangeTrigger);
                }
                else{
                    inputPortChangeTriggers.Add(deviceAddress, Convert.ToString(deviceChangeTrigger));
                }
                double deviceValue = e.Distance;
                if (inputPortValues.ContainsKey(deviceAddress)){
                    inputPortValues[deviceAddress] = Convert.ToString(deviceValue);
                }
                else{
                    inputPortValues.Add(deviceAddress, Convert.ToString(deviceValue));
                }
                // Example: a distance of 250 on serial 12345, hub 2 sends
                // "UPDATESONARVALUE;12345-2-0;250"; as with temperature, the channel part is 0.
                ServerCommunication.SendRequest("UPDATESONARVALUE;" + deviceAddress + ";" + Convert.ToString(deviceValue));
                Logging.WriteLog(2, "Value from sonar in port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + Convert.ToString(deviceSerialNumber) + " changed to " + Convert.ToString(deviceValue) + ".", "info");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled DistanceSensorValueChanged error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled DistanceSensorValueChanged error:", "error");
                Logging.WriteLog(1,  ex.Message, "error");
            }
        }

        public static async void IrCodeReceived(object sender, IRCodeEventArgs e)
        {
            try
            {
                Phidget22.IR deviceSender = (Phidget22.IR)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;UnhandledIrCodeReceived error - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled IrCodeReceived error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        /// <summary>
        /// Only logs the raw data, sending nothing to the server; with no try/catch here, an
        /// exception from the cast or the log call is not handled in this method.
        /// </summary>
        public static async void IrRawDataReceived(object sender, IRRawDataEventArgs e)
        {
            Phidget22.IR deviceSender = (Phidget22.IR)sender;
            int[] rawData = e.Data;
            String rawDataString = "";
            // Each value is followed by a comma, so [100, 250, 900] becomes "100,250,900,", and an
            // empty array leaves the string empty.
            foreach (var i in rawData)
            {
                rawDataString = (rawDataString + Convert.ToString(i) + ",");
            }
            Logging.WriteLog(2, "Raw data " + rawDataString + " detected on IR receiver with serial number " + Convert.ToString(deviceSender.DeviceSerialNumber) + ".", "info");
        }

        /// <summary>
        /// Same flow as VoltageInputChanged with the ratio value, and it uses the same UPDATEVALUE
        /// tag, so the server message does not say which of the two input kinds sent it.
        /// </summary>
        public static void VoltageRatioInputChanged(object sender, VoltageRatioInputVoltageRatioChangeEventArgs e)
        {
            try
            {
                Phidget22.VoltageRatioInput deviceSender = (Phidget22.VoltageRatioInput)sender;
                int deviceSerialNumber = deviceSender.DeviceSerialNumber;
                int deviceHubAddress = deviceSender.HubPort;
                int devicePort = deviceSender.Channel;
                String deviceAddress = deviceSerialNumber.ToString() + "-" + deviceHubAddress.ToString() + "-" + devicePort.ToString();
                double deviceValue = e.VoltageRatio;
                if (inputPortValues.ContainsKey(deviceAddress)){
                    inputPortValues[deviceAddress] = Convert.ToString(deviceValue);
                }
                else{
                    inputPortValues.Add(deviceAddress, Convert.ToString(deviceValue));
                }
                ServerCommunication.SendRequest("UPDATEVALUE;" + deviceAddress + ";" + Convert.ToString(deviceValue));
                Logging.WriteLog(2, "Value from voltage input port " + Convert.ToString(deviceHubAddress) + "-" + Convert.ToString(devicePort) + " on device with serial number " + Convert.ToString(deviceSerialNumber) + " changed to " + deviceValue.ToString() + ".", "info");
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unhandled VoltageInputChanged err - " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unhandled VoltageInputChanged error:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }
    }
}
