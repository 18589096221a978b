// Stand-in for the sample controller of Nets' BAXI .NET library (BaxiNetSampleApp.BaxiNetController),
// which drives a card terminal and its payment host.
// A card terminal is a device and a billing service, so none is ever connected here and no payment is taken:
// IsTerminalConnected stays false unless a test's own call sets it.
namespace BaxiNetSampleApp
{
    public static class BaxiNetController
    {
        public static bool IsTerminalConnected = false;
        public static string LastTransactionId;
        public static string LastCardTerminalCommand;
    }
}
