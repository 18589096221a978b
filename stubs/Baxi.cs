// Stand-in for Nets' BAXI .NET library (namespace baxi.net) and its sample controller
// (BaxiNetSampleApp.BaxiNetController), which drive a card terminal and its payment host.
// A card terminal is a device and a billing service, so none is ever connected here and no payment is taken:
// IsTerminalConnected stays false unless a test's own call sets it.
namespace baxi.net
{
    // Phidgets.cs imports this namespace; nothing in the client calls into it
    internal static class BaxiLibrary
    {
    }
}

namespace BaxiNetSampleApp
{
    public static class BaxiNetController
    {
        public static bool IsTerminalConnected = false;
        public static string LastTransactionId;
        public static string LastCardTerminalCommand;
    }
}
