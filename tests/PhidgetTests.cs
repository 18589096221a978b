using AldaTra;
using Xunit;

namespace JalteRio.Tests
{
    // Phidgets devices through CONFIG and commands as the server sends them, with a device side on loopback
    public class PhidgetTests
    {
        /// <summary>
        /// The device side gets a free port on its own address, and the CONFIG names it as the
        /// network server.
        /// </summary>
        private static Peer ConfigWithDeviceSide(string address, string devices)
        {
            Peer deviceSide = new Peer(address, 0);
            Client.Server.Send("CONFIG;{\"networkServers\":[{\"ipAddress\":\"" + address + "\",\"portNumber\":" + deviceSide.Port + ",\"loginPassword\":\"\"}]," + devices + "}");
            return deviceSide;
        }

        [Fact]
        public void OutputPortOpensClosesClosesAfterItsTimeAndPulses()
        {
            Peer server = Client.Server;
            Peer deviceSide = ConfigWithDeviceSide("127.0.0.11", "\"outputPorts\":[{\"serialNumber\":1101,\"hubPort\":0,\"channel\":0}]");
            // A port reports False to the server once it is attached.
            Assert.True(server.WaitFor("UPDATEOUTPUTVALUE;1101-0-0;False"));

            server.Send("OPENOUTPUTPORT;1101;0;0;0");
            Assert.True(deviceSide.WaitFor("1101 0 0 True\n"));
            Assert.True(server.WaitFor("UPDATEOUTPUTVALUE;1101-0-0;True"));
            server.Send("CLOSEOUTPUTPORT;1101;0;0");
            Assert.True(deviceSide.WaitFor("1101 0 0 False\n"));

            // After one open and one close, opening with 300 ms adds a close by itself: 2 of each.
            server.Send("OPENOUTPUTPORT;1101;0;0;300");
            Assert.True(Client.Eventually(() => deviceSide.Count("1101 0 0 False") == 2));
            Assert.Equal(2, deviceSide.Count("1101 0 0 True"));

            // Two pulses of 100 ms bring both counts to 4, and each open is reported to the
            // server.
            server.Send("PULSEOUTPUTPORT;1101;0;0;100;2");
            Assert.True(Client.Eventually(() => deviceSide.Count("1101 0 0 False") == 4));
            Assert.Equal(4, deviceSide.Count("1101 0 0 True"));
            Assert.Equal(4, server.Count("UPDATEOUTPUTVALUE;1101-0-0;True"));
        }

        [Fact]
        public void UnknownOrDetachedOutputPortGivesLogError()
        {
            Peer server = Client.Server;
            server.Send("OPENOUTPUTPORT;1199;0;0;0");
            // The address in the message joins serial, hub port and channel with no separator:
            // 1199, 0, 0 gives 119900.
            Assert.True(server.WaitFor("LOGERROR;Unable to change state for output port with address 119900 due to the following reason:"));

            Peer deviceSide = ConfigWithDeviceSide("127.0.0.12", "\"outputPorts\":[{\"serialNumber\":1201,\"hubPort\":1,\"channel\":2}]");
            Assert.True(server.WaitFor("UPDATEOUTPUTVALUE;1201-1-2;False"));
            // Closing the device side detaches its ports, so a later command is refused.
            deviceSide.Close();
            Assert.True(Client.WaitForLog("Port 1-2 (DigitalOutput) on device with serial number 1201 detached."));
            server.Send("OPENOUTPUTPORT;1201;1;2;0");
            Assert.True(server.WaitFor("LOGERROR;Unable to change state for output port with addres 120112. Device not attached."));
        }

        [Fact]
        public void InputReadingsReachTheServerOutsideTheirChangeTrigger()
        {
            Peer server = Client.Server;
            Peer deviceSide = ConfigWithDeviceSide("127.0.0.13",
                "\"voltageInputPorts\":[{\"serialNumber\":1301,\"hubPort\":0,\"channel\":0,\"changeTrigger\":0.5}],"
                + "\"temperatureSensorDevices\":[{\"serialNumber\":1302,\"hubPort\":0,\"channel\":0,\"changeTrigger\":1}],"
                + "\"sonarDevices\":[{\"serialNumber\":1303,\"hubPort\":0,\"channel\":0,\"changeTrigger\":10}],"
                + "\"digitalInputDevices\":[{\"serialNumber\":1304,\"hubPort\":0,\"channel\":0}],"
                + "\"rfidDevices\":[{\"serialNumber\":1305}],\"irDevices\":[{\"serialNumber\":1306}]");
            Assert.True(Client.WaitForLog("Virtual digital input port 0-0 on device with serial number 1304 created."));

            // Changes inside the trigger are not sent. 1.2 is within 0.5 of 1.0, and 22 within 1
            // of 21.5, so both are left out. 2.5 and 23 are sent. For the sonar, 125 is within 10
            // of 120, while 140 is sent.
            deviceSide.Send("1301 0 0 1.0\n1301 0 0 1.2\n1301 0 0 2.5\n1302 0 0 21.5\n1302 0 0 22\n1302 0 0 23\n1303 0 0 120\n1303 0 0 125\n1303 0 0 140\n"
                + "1304 0 0 1\n1305 0 0 TAG42\n1306 0 0 9000,4500\n");
            Assert.True(server.WaitFor("UPDATEVALUE;1301-0-0;2.5"));
            Assert.True(server.WaitFor("UPDATETEMPERATUREVALUE;1302-0-0;23"));
            Assert.True(server.WaitFor("UPDATESONARVALUE;1303-0-0;140"));
            Assert.True(server.WaitFor("UPDATEDIGITALVALUE;1304-0-0;True"));
            Assert.True(server.WaitFor("RFIDTAG;1305;TAG42"));
            Assert.True(Client.WaitForLog("Raw data 9000,4500, detected on IR receiver with serial number 1306."));
            // 1.0 is reported as "1". The check below excludes 1.2, so this match can only be the
            // 1.0 report.
            Assert.Contains("UPDATEVALUE;1301-0-0;1", server.Received);
            Assert.Contains("UPDATETEMPERATUREVALUE;1302-0-0;21.5", server.Received);
            Assert.DoesNotContain("UPDATEVALUE;1301-0-0;1.2", server.Received);
            Assert.DoesNotContain("UPDATETEMPERATUREVALUE;1302-0-0;22", server.Received);
            Assert.DoesNotContain("UPDATESONARVALUE;1303-0-0;125", server.Received);

            server.Send("PRINTINPUTPORTVALUES");
            Assert.True(Client.WaitForLog("1301-0-0 - 2.5"));
        }

        [Fact]
        public void CounterCountsRisingEdgesReportsResetsAndRunsItsMaxCountAction()
        {
            Peer server = Client.Server;
            Peer deviceSide = ConfigWithDeviceSide("127.0.0.14", "\"digitalInputDevices\":[{\"serialNumber\":1401,\"hubPort\":0,\"channel\":0,\"isCounter\":\"1\"}]");
            // isCounter is given as the string "1".
            Assert.True(Client.WaitForLog("1401-0-0 is counter"));

            // Only rises count. The first 1 rises from the start, the repeated 1 does not, and 0
            // then 1 rises again: 2.
            deviceSide.Send("1401 0 0 1\n1401 0 0 1\n1401 0 0 0\n1401 0 0 1\n");
            Assert.True(Client.Eventually(() => Devices.inputPortCounters["1401-0-0"] == 2));
            // The request's tag (9) comes back in the reply. Reading the count resets it to 0, and
            // a counter sends no UPDATEDIGITALVALUE.
            server.Send("GETCOUNTS;1401-0-0;9");
            Assert.True(server.WaitFor("UPDATECOUNTS;9;1401-0-0;2"));
            Assert.Equal(0, Devices.inputPortCounters["1401-0-0"]);
            Assert.DoesNotContain("UPDATEDIGITALVALUE;1401-0-0", server.Received);

            // § separates the action's fields because ; separates those of SETMAXCOUNT. Two rises
            // reach the maximum of 2. The action's unknown serial 1499 gives LOGERROR, which
            // proves the action ran.
            server.Send("SETMAXCOUNT;1401-0-0;2;OPENOUTPUTPORT§1499§0§0§0");
            deviceSide.Send("1401 0 0 0\n1401 0 0 1\n1401 0 0 0\n1401 0 0 1\n");
            Assert.True(server.WaitFor("UPDATECOUNTS;0;1401-0-0;2"));
            Assert.True(server.WaitFor("LOGERROR;Unable to change state for output port with address 149900"));
        }

        [Fact]
        public void NetworkServerThatRefusesTheLinkGivesLogError()
        {
            // A port that refuses the connection gives LOGERROR to the server.
            Client.Server.Send("CONFIG;{\"networkServers\":[{\"ipAddress\":\"127.0.0.15\",\"portNumber\":" + Peer.ClosedPort() + ",\"loginPassword\":\"\"}]}");
            Assert.True(Client.Server.WaitFor("LOGERROR;Unable to connect to network server with IP 127.0.0.15 due to the following error:"));
        }
    }
}
