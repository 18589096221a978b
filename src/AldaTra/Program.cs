using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AldaTra
{
    static class Program
    {
        public static Form1 mainForm;
        private static System.Timers.Timer networkTimer;
        private static System.Timers.Timer postTimer;

        /// <summary>
        /// WinForms needs the single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Logging.WriteLog(2, "JalteRio Client " + Settings.softwareVersion, "info");
            // Settings must be filled before anything below reads them. A missing config.json
            // throws and ends startup.
            LoadLocalConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json"));

            if (Settings.isHeadless == false)
            {
                Application.EnableVisualStyles();
                mainForm = new Form1();
            }

            networkTimer = new System.Timers.Timer { Interval = 5000, AutoReset = true };
            // Elapsed runs on a thread-pool thread, so UI changes are marshalled with BeginInvoke.
            networkTimer.Elapsed += (sender, e) =>
            {
                ServerCommunication.CheckNetwork();
                // mainForm is null when headless, and the handle exists only once Application.Run
                // shows the form, so only the network check runs until then.
                if (mainForm != null && mainForm.IsHandleCreated)
                {
                    mainForm.BeginInvoke((MethodInvoker)ShowNetworkState);
                }
            };
            networkTimer.Start();

            if (Settings.primaryServerType == "SOCKET")
            {
                // A background thread, so it does not keep the process alive once the window
                // closes.
                Thread socketThread = new Thread(SocketClient.StartSocketClient) { IsBackground = true };
                socketThread.Start();
            }
            else if (Settings.primaryServerType == "HTTP")
            {
                // Config is requested once before polling starts. postRequestInterval must be
                // positive or the Timer throws.
                ServerCommunication.SendRequest("GETCONFIG");
                postTimer = new System.Timers.Timer { Interval = Settings.postRequestInterval, AutoReset = true };
                postTimer.Elapsed += (sender, e) => ServerCommunication.SendRequest("");
                postTimer.Start();
            }

            if (mainForm == null)
            {
                // A message loop without a window: the first post's await resumes on this thread
                Application.Run();
            }
            else
            {
                Application.Run(mainForm);
                // Exit also ends the timers once the window closes, not only the message loop.
                Environment.Exit(0);
            }
        }

        public static void LoadLocalConfig(string path)
        {
            Settings.fullTextLocalConfig = File.ReadAllText(path);
            Settings.fullJsonLocalConfig = JsonConvert.DeserializeObject(Settings.fullTextLocalConfig);

            Settings.primaryServerType = Convert.ToString(Settings.fullJsonLocalConfig.primaryServerType);
            Settings.primaryServerAddress = Convert.ToString(Settings.fullJsonLocalConfig.primaryServerAddress);
            Settings.primaryServerPortNumber = Convert.ToInt32(Settings.fullJsonLocalConfig.primaryServerPortNumber);
            Settings.postRequestInterval = Convert.ToInt32(Settings.fullJsonLocalConfig.postRequestInterval);
            Settings.apiKey = Convert.ToString(Settings.fullJsonLocalConfig.apiKey);
            Settings.terminalId = Convert.ToInt32(Settings.fullJsonLocalConfig.terminalId);
            Settings.logLevel = Convert.ToInt32(Settings.fullJsonLocalConfig.logLevel);
            Settings.isHeadless = Convert.ToBoolean(Settings.fullJsonLocalConfig.isHeadless);
            // networkCheckHost is optional; when the key is absent, the value already in Settings
            // is kept.
            if (Settings.fullJsonLocalConfig.networkCheckHost != null)
            {
                Settings.networkCheckHost = Convert.ToString(Settings.fullJsonLocalConfig.networkCheckHost);
            }
        }

        // The no-network dialog is shown while offline and hidden when the network is back
        public static void ShowNetworkState()
        {
            if (Settings.networkConnected == false)
            {
                ServerCommunication.OpenNoNetworkDialog();
            }
            else
            {
                ServerCommunication.noNetworkForm.Hide();
            }
        }
    }
}
