// Stand-in for the Phidgets .NET library (Phidget22) and its link to a Phidget network server.
// No Phidgets device or network server can be had here, so a network server is any TCP peer that
// speaks plain text lines ("\n" ended):
//   device side -> client: <serial> <hubPort> <channel> <value>    (raises the change event of that channel)
//   client -> device side: <serial> <hubPort> <channel> <True|False> (when a DigitalOutput's State is set)
// A channel attaches to the newest server link that is up, and moves to the link its device's lines come from.
// Only the members that the JalteRio Client calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Phidget22.Events;

namespace Phidget22
{
    public class PhidgetException : Exception
    {
        public PhidgetException(string message) : base(message)
        {
        }
    }

    public static class Net
    {
        internal static readonly List<ServerLink> links = new List<ServerLink>();
        internal static readonly List<Phidget> openChannels = new List<Phidget>();

        public static void AddServer(string serverName, string address, int port, string password, int flags)
        {
            TcpClient client;
            try
            {
                client = new TcpClient(address, port);
            }
            catch (SocketException ex)
            {
                throw new PhidgetException("Unable to connect to network server " + serverName + " at " + address + ":" + port + ": " + ex.Message);
            }

            ServerLink link = new ServerLink(client);
            lock (links)
            {
                links.Add(link);
            }
            new Thread(link.ReadLines) { IsBackground = true }.Start();
        }

        internal static ServerLink NewestLink()
        {
            lock (links)
            {
                return links.Count == 0 ? null : links[links.Count - 1];
            }
        }

        internal static List<Phidget> Channels()
        {
            lock (openChannels)
            {
                return new List<Phidget>(openChannels);
            }
        }
    }

    internal class ServerLink
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        public ServerLink(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void ReadLines()
        {
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Trim().Split(new[] { ' ' }, 4);
                    int serial, hubPort, channel;
                    if (parts.Length < 4 || !int.TryParse(parts[0], out serial) || !int.TryParse(parts[1], out hubPort) || !int.TryParse(parts[2], out channel))
                    {
                        continue;
                    }
                    foreach (Phidget phidget in Net.Channels())
                    {
                        if (phidget.Attached && phidget.DeviceSerialNumber == serial && phidget.HubPort == hubPort && phidget.Channel == channel)
                        {
                            phidget.link = this;
                            phidget.Receive(parts[3]);
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The link is gone: the same as a closed one
            }

            lock (Net.links)
            {
                Net.links.Remove(this);
            }
            client.Close();
            foreach (Phidget phidget in Net.Channels())
            {
                if (phidget.link == this)
                {
                    phidget.OnDetach();
                }
            }
        }

        public void WriteLine(string line)
        {
            byte[] data = Encoding.UTF8.GetBytes(line + "\n");
            lock (this)
            {
                stream.Write(data, 0, data.Length);
            }
        }
    }

    public class Phidget
    {
        internal ServerLink link;
        private bool hasLastValue;
        private double lastValue;

        public int DeviceSerialNumber { get; set; }
        public int HubPort { get; set; }
        public int Channel { get; set; }
        /// <summary>
        /// This stub stores IsRemote but never reads it, while in the Phidget22 library setting it
        /// limits matching to channels reached over a network server.
        /// </summary>
        public bool IsRemote { get; set; }
        public bool Attached { get; private set; }
        /// <summary>
        /// Gives the class name in this stub, unlike the Phidget22 library, which reports the name
        /// of the attached device.
        /// </summary>
        public string DeviceName { get { return GetType().Name; } }

        public event EventHandler<AttachEventArgs> Attach;
        public event EventHandler<DetachEventArgs> Detach;

        /// <summary>
        /// Attaches at once to the newest server link whenever one exists, without checking that a
        /// device with this serial number, hub port and channel is there, and without reading
        /// IsRemote; the Phidget22 library attaches a channel only once a matching one is found.
        /// </summary>
        public void Open()
        {
            lock (Net.openChannels)
            {
                Net.openChannels.Add(this);
            }
            link = Net.NewestLink();
            if (link != null)
            {
                Attached = true;
                Attach?.Invoke(this, new AttachEventArgs());
            }
        }

        /// <summary>
        /// Waits only for some server link to exist and then attaches as Open does, while the
        /// library waits for this channel itself to attach.
        /// </summary>
        public void Open(int timeout)
        {
            DateTime giveUp = DateTime.Now.AddMilliseconds(timeout);
            while (Net.NewestLink() == null && DateTime.Now < giveUp)
            {
                Thread.Sleep(50);
            }
            Open();
            if (!Attached)
            {
                throw new PhidgetException("Timed out waiting for the channel to attach");
            }
        }

        internal void OnDetach()
        {
            Attached = false;
            link = null;
            Detach?.Invoke(this, new DetachEventArgs());
        }

        internal virtual void Receive(string value)
        {
        }

        // A reading is delivered when it is the first one or differs from the last one delivered by at least the change trigger
        internal void RaiseChange<T>(EventHandler<T> handler, double value, double changeTrigger, T args)
        {
            if (hasLastValue && Math.Abs(value - lastValue) < changeTrigger)
            {
                return;
            }
            hasLastValue = true;
            lastValue = value;
            handler?.Invoke(this, args);
        }

        internal static double Number(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    public class DigitalOutput : Phidget
    {
        private bool state;

        public bool State
        {
            get { return state; }
            set
            {
                if (link == null)
                {
                    throw new PhidgetException("Channel is not attached");
                }
                link.WriteLine(DeviceSerialNumber + " " + HubPort + " " + Channel + " " + value);
                state = value;
            }
        }
    }

    public class DigitalInput : Phidget
    {
        private bool? state;

        public event EventHandler<DigitalInputStateChangeEventArgs> StateChange;

        internal override void Receive(string value)
        {
            bool newState = value == "1" || value.Equals("True", StringComparison.OrdinalIgnoreCase);
            if (state != newState)
            {
                state = newState;
                StateChange?.Invoke(this, new DigitalInputStateChangeEventArgs { State = newState });
            }
        }
    }

    public class VoltageInput : Phidget
    {
        public double VoltageChangeTrigger { get; set; }

        public event EventHandler<VoltageInputVoltageChangeEventArgs> VoltageChange;

        internal override void Receive(string value)
        {
            double voltage = Number(value);
            RaiseChange(VoltageChange, voltage, VoltageChangeTrigger, new VoltageInputVoltageChangeEventArgs { Voltage = voltage });
        }
    }

    public class VoltageRatioInput : Phidget
    {
        public double VoltageRatioChangeTrigger { get; set; }

        public event EventHandler<VoltageRatioInputVoltageRatioChangeEventArgs> VoltageRatioChange;

        internal override void Receive(string value)
        {
            double voltageRatio = Number(value);
            RaiseChange(VoltageRatioChange, voltageRatio, VoltageRatioChangeTrigger, new VoltageRatioInputVoltageRatioChangeEventArgs { VoltageRatio = voltageRatio });
        }
    }

    public class TemperatureSensor : Phidget
    {
        public double TemperatureChangeTrigger { get; set; }

        public event EventHandler<TemperatureSensorTemperatureChangeEventArgs> TemperatureChange;

        internal override void Receive(string value)
        {
            double temperature = Number(value);
            RaiseChange(TemperatureChange, temperature, TemperatureChangeTrigger, new TemperatureSensorTemperatureChangeEventArgs { Temperature = temperature });
        }
    }

    public class DistanceSensor : Phidget
    {
        public int DistanceChangeTrigger { get; set; }

        public event EventHandler<DistanceSensorDistanceChangeEventArgs> DistanceChange;

        internal override void Receive(string value)
        {
            int distance = (int)Math.Round(Number(value));
            RaiseChange(DistanceChange, distance, DistanceChangeTrigger, new DistanceSensorDistanceChangeEventArgs { Distance = distance });
        }
    }

    public class RFID : Phidget
    {
        public event EventHandler<RFIDTagEventArgs> Tag;

        internal override void Receive(string value)
        {
            Tag?.Invoke(this, new RFIDTagEventArgs { Tag = value });
        }
    }

    public class IR : Phidget
    {
        public event EventHandler<IRCodeEventArgs> Code;
        public event EventHandler<IRRawDataEventArgs> RawData;

        internal override void Receive(string value)
        {
            string[] items = value.Split(',');
            int[] data = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                if (!int.TryParse(items[i], out data[i]))
                {
                    // The Code event here carries no code and is raised only when a received item
                    // is not an integer, unlike the Phidget22 library, whose Code event reports a
                    // decoded IR code.
                    Code?.Invoke(this, new IRCodeEventArgs());
                    return;
                }
            }
            RawData?.Invoke(this, new IRRawDataEventArgs { Data = data });
        }
    }
}

namespace Phidget22.Events
{
    public class AttachEventArgs : EventArgs { }
    public class DetachEventArgs : EventArgs { }
    public class IRCodeEventArgs : EventArgs { }
    public class RFIDTagEventArgs : EventArgs { public string Tag { get; set; } }
    public class IRRawDataEventArgs : EventArgs { public int[] Data { get; set; } }
    public class DigitalInputStateChangeEventArgs : EventArgs { public bool State { get; set; } }
    public class VoltageInputVoltageChangeEventArgs : EventArgs { public double Voltage { get; set; } }
    public class VoltageRatioInputVoltageRatioChangeEventArgs : EventArgs { public double VoltageRatio { get; set; } }
    public class TemperatureSensorTemperatureChangeEventArgs : EventArgs { public double Temperature { get; set; } }
    public class DistanceSensorDistanceChangeEventArgs : EventArgs { public int Distance { get; set; } }
}
