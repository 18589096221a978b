/*
 * Switches digital outputs looked up in Devices.outputDevices and reports each change to the
 * server and the log. ChangeStateOnOutputPort sets a state. When it turns an output on with a
 * nonzero closeAfter, it starts a one-shot timer that calls it again with false after closeAfter
 * milliseconds. PulseOutputPort schedules numPulses such switch-ons spaced 2*closeAfter apart, and
 * each one arms its own off timer, giving an on/off square wave. Timer callbacks run on
 * thread-pool threads, not on the caller's thread.
 */
using System;
using System.Timers;

namespace AldaTra
{
    class OutputPorts
    {
        public static void ChangeStateOnOutputPort(int serialNumber, int hubPort, int channel, bool state, int closeAfter)
        {
            // The key is the decimal concatenation of the three numbers, e.g. serial 12345, hub
            // port 2 and channel 0 give 1234520; Convert.ToInt32 throws OverflowException when the
            // joined digits exceed int.MaxValue, and this line sits outside the try.
            int deviceAddress = Convert.ToInt32(serialNumber.ToString() + hubPort.ToString() + channel.ToString());
            // Dash-separated form used in the UPDATEOUTPUTVALUE message, e.g. "12345-2-0".
            string formattedDeviceAddress = serialNumber.ToString() + "-" + hubPort.ToString() + "-" + channel.ToString();

            try
            {
                // A failed lookup or device access throws and is reported as LOGERROR by the catch
                // below.
                if (Devices.outputDevices[deviceAddress].Attached)
                {
                    Devices.outputDevices[deviceAddress].State = state;
                    // The auto-off timer is armed only when switching on, and closeAfter 0 leaves
                    // the output on; because switching off never arms a timer, the timer's own
                    // call with false and 0 cannot repeat.
                    if (state && closeAfter != 0)
                    {
                        // Interval is in milliseconds, and AutoReset false makes the timer fire
                        // once; a negative closeAfter makes Interval throw after the state was
                        // already set, and the catch reports it.
                        System.Timers.Timer timer = new System.Timers.Timer
                        {
                            Interval = closeAfter,
                            AutoReset = false

                        };

                        // The lambda captures the port numbers so the callback can rebuild the
                        // address.
                        timer.Elapsed += (sender, e) => CloseOutputPortTimer(sender, e, serialNumber, hubPort, channel);

                        timer.Start();
                    }

                    // The update is sent only after the state is set and any timer is armed.
                    ServerCommunication.SendRequest("UPDATEOUTPUTVALUE;" + formattedDeviceAddress + ";" + Convert.ToString(state));
                    Logging.WriteLog(2, "Successfully changed state to " + Convert.ToString(state) + " for output port with address " + Convert.ToString(deviceAddress) + ".", "success");
                }
                else
                {
                    ServerCommunication.SendRequest("LOGERROR;Unable to change state for output port with addres " + Convert.ToString(deviceAddress) + ". Device not attached.");
                    Logging.WriteLog(1, "ERROR: Unable to change state for output port with address " + Convert.ToString(deviceAddress) + ". Device not attached.", "error");
                }
            }
            catch (Exception ex)
            {
                ServerCommunication.SendRequest("LOGERROR;Unable to change state for output port with address " + Convert.ToString(deviceAddress) + " due to the following reason: " + ex.Message);
                Logging.WriteLog(1, "ERROR: Unable to change state for output port with address " + Convert.ToString(deviceAddress) + " due to the following reason:", "error");
                Logging.WriteLog(1, ex.Message, "error");
            }
        }

        public static void CloseOutputPortTimer(object sender, ElapsedEventArgs e, int serialNumber, int hubPort, int channel)
        {
            ChangeStateOnOutputPort(serialNumber, hubPort, channel, false, 0);
        }

        /// <summary>
        /// Pulse k fires k*2*closeAfter ms from now, switches on, then off closeAfter later; e.g.
        /// closeAfter 500 and numPulses 3 give on at 1000, 2000 and 3000 ms and off at 1500, 2500
        /// and 3500. numPulses of 0 or less schedules nothing, and closeAfter 0 makes Interval 0,
        /// which Timer rejects, so each pulse is logged as an error.
        /// </summary>
        public static void PulseOutputPort(int serialNumber, int hubPort, int channel, int closeAfter, int numPulses)
        {
            int i;
            int lastTimerInterval = 0;

            for (i = 0; i < numPulses; i++)
            {
                // A running total, so each timer's delay counts from this call rather than from
                // the previous pulse.
                lastTimerInterval += (closeAfter * 2);
                try
                {
                    System.Timers.Timer timer = new System.Timers.Timer
                    {
                        Interval = lastTimerInterval,
                        AutoReset = false
                    };

                    timer.Elapsed += (sender, e) => PulseOutputPortTimer(sender, e, serialNumber, hubPort, channel, closeAfter);

                    timer.Start();
                }
                catch (Exception ex)
                {
                    Logging.WriteLog(1, "ERROR: Unable to send pulses due to the following error:", "error");
                    Logging.WriteLog(1, ex.Message, "error");
                }
            }
        }

        public static void PulseOutputPortTimer(object sender, ElapsedEventArgs e, int serialNumber, int hubPort, int channel, int closeAfter)
        {
            // closeAfter is passed through so that ChangeStateOnOutputPort arms the matching off
            // timer.
            ChangeStateOnOutputPort(serialNumber, hubPort, channel, true, closeAfter);
        }
    }
}
