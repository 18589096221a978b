using AldaTra;
using BaxiNetSampleApp;
using Xunit;

namespace JalteRio.Tests
{
    public class CardTerminalTests
    {
        [Fact]
        public void CardTerminalCommandsReachAConnectedTerminalOrGiveLogError()
        {
            Peer server = Client.Server;
            // Cleared first, so the wait below proves that a CONFIG with a card terminal sets it.
            Settings.startBaxi = false;
            server.Send("CONFIG;{\"cardTerminals\":[{\"id\":1}]}");
            Assert.True(Client.Eventually(() => Settings.startBaxi));

            server.Send("CARDTERMINAL;41;PURCHASE;100");
            Assert.True(server.WaitFor("LOGERROR;Unable to process card terminal command - no card terminal connected."));
            Assert.Contains("ERROR: Unable to process card terminal command - no card terminal connected.", Client.Log);
            // With no terminal connected, the command must not reach the controller at all.
            Assert.Null(BaxiNetController.LastCardTerminalCommand);

            // The flag is static and shared with later tests, so it is reset even when an assert
            // fails.
            try
            {
                BaxiNetController.IsTerminalConnected = true;
                server.Send("CARDTERMINAL;42;PURCHASE;100");
                Assert.True(Client.Eventually(() => BaxiNetController.LastCardTerminalCommand == "PURCHASE;100"));
                Assert.Equal("42", BaxiNetController.LastTransactionId);
            }
            finally
            {
                BaxiNetController.IsTerminalConnected = false;
            }

            // Both flags are set opposite to what RECONNECT should leave, so the wait sees it flip
            // both.
            Settings.stopBaxi = true;
            Settings.startBaxi = false;
            server.Send("CARDTERMINAL;42;RECONNECT");
            Assert.True(Client.Eventually(() => Settings.startBaxi && !Settings.stopBaxi));
        }
    }
}
