/*
 * Holds process-wide configuration and state as public static fields that other classes read and
 * write directly. There is no locking or validation, so each field keeps whatever was last
 * assigned.
 */
namespace AldaTra
{
    class Settings
    {
        public static string softwareVersion = "1.1.5";

        public static int logLevel = 2;

        public static string fullTextLocalConfig;
        public static dynamic fullJsonLocalConfig;
        public static string fullTextExternalConfig;
        public static dynamic fullJsonExternalConfig;

        public static string webViewSource;

        public static string primaryServerType;
        public static string primaryServerAddress;
        public static int primaryServerPortNumber;

        public static int postRequestInterval;

		public static bool startBaxi = false;
		public static bool stopBaxi = false;

        public static string apiKey;

        public static int terminalId;
        /// <summary>
        /// Starts true, so CheckNetwork reacts only after a first failed ping.
        /// </summary>
        public static bool networkConnected = true;
        public static bool isHeadless = false;
        public static string networkCheckHost = "google.com";
    }
}
