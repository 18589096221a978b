using Xunit;

namespace JalteRio.Tests
{
    // Moxa ioLogik I/O through CONFIG and commands as the server sends them, with a device side on loopback port 502
    public class MoxaTests
    {
        [Fact]
        public void MoxaConnectsDrivesOutputsAndReportsInputChanges()
        {
            Peer server = Client.Server;
            // Its own loopback address keeps this device side apart from devices that other tests'
            // CONFIG set up.
            Peer deviceSide = new Peer("127.0.0.21", 502);
            server.Send("CONFIG;{\"moxaNetworkServers\":[{\"ipAddress\":\"127.0.0.21\",\"loginPassword\":\"\"}],"
                + "\"moxaInputPorts\":[{\"ipAddress\":\"127.0.0.21\",\"channel\":0},{\"ipAddress\":\"127.0.0.21\",\"channel\":1},{\"ipAddress\":\"127.0.0.21\",\"channel\":3}],"
                + "\"moxaOutputPorts\":[{\"ipAddress\":\"127.0.0.21\",\"channel\":2}]}");
            Assert.True(Client.WaitForLog("Successfully connected to Moxa network server with IP 127.0.0.21."));
            server.Send("MOXATEST");
            Assert.True(Client.WaitForLog("127.0.0.21 - "));

            server.Send("OPENMOXAOUTPUTPORT;127.0.0.21;2;0");
            // Duration 0 leaves the port open until a CLOSE.
            Assert.True(deviceSide.WaitFor("DO 2 0 3\n"));
            Assert.True(server.WaitFor("UPDATEMOXAOUTPUTVALUE;127.0.0.21-2;True"));
            server.Send("CLOSEMOXAOUTPUTPORT;127.0.0.21;2;0");
            Assert.True(deviceSide.WaitFor("DO 2 0 0\n"));
            Assert.True(server.WaitFor("UPDATEMOXAOUTPUTVALUE;127.0.0.21-2;False"));
            // A 300 ms duration closes the port by itself, so the close count goes from 1 to 2.
            server.Send("OPENMOXAOUTPUTPORT;127.0.0.21;2;300");
            Assert.True(Client.Eventually(() => deviceSide.Count("DO 2 0 0") == 2));
            // Two pulses add two opens and two closes: 2 + 2 = 4 of each.
            server.Send("PULSEMOXAOUTPUTPORT;127.0.0.21;2;100;2");
            Assert.True(Client.Eventually(() => deviceSide.Count("DO 2 0 0") == 4));
            Assert.Equal(4, deviceSide.Count("DO 2 0 3"));
            // The generic OPENOUTPUTPORT with an IP address in the first field reaches Moxa
            // channel 5.
            server.Send("OPENOUTPUTPORT;127.0.0.21;0;5;0");
            Assert.True(deviceSide.WaitFor("DO 5 0 3\n"));

            Assert.True(server.WaitFor("UPDATEMOXADIGITALVALUE;127.0.0.21-1;OFF"));
            Assert.True(server.WaitFor("UPDATEMOXADIGITALVALUE;127.0.0.21-3;OFF"));
            // After this reply, inputs 1 and 3 are expected to report ON.
            deviceSide.Send("10\n");
            Assert.True(server.WaitFor("UPDATEMOXADIGITALVALUE;127.0.0.21-1;ON"));
            Assert.True(server.WaitFor("UPDATEMOXADIGITALVALUE;127.0.0.21-3;ON"));
            // After 2.5 s each change must have been reported only once, and output channel 2
            // never as a digital value.
            System.Threading.Thread.Sleep(2500);
            Assert.Equal(1, server.Count("UPDATEMOXADIGITALVALUE;127.0.0.21-1;ON"));
            Assert.Equal(1, server.Count("UPDATEMOXADIGITALVALUE;127.0.0.21-0;OFF"));
            Assert.Equal(0, server.Count("UPDATEMOXADIGITALVALUE;127.0.0.21-2;"));

            // An address not in the CONFIG gives LOGERROR to the server.
            server.Send("OPENMOXAOUTPUTPORT;127.0.0.29;1;0");
            Assert.True(server.WaitFor("LOGERROR;Unable to change state for output port with address 127.0.0.29-1"));
        }
    }
}
