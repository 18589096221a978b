using System.Windows.Forms;

namespace AldaTra
{
    // The client's main window (none when headless)
    public class Form1 : Form
    {
        internal Button developerButton;

        public Form1()
        {
            developerButton = new Button { Text = "Developer", Left = 12, Top = 12, Width = 120 };
            // The button only forwards to ServerCommunication; the form keeps no developer logic
            // of its own.
            developerButton.Click += (sender, e) => ServerCommunication.OpenDeveloperForm();
            Controls.Add(developerButton);
            Text = "JalteRio Client " + Settings.softwareVersion;
            ClientSize = new System.Drawing.Size(300, 60);
        }

        public static void LoadUI()
        {
            if (Settings.isHeadless == false)
            {
                // Headless terminals skip this, and the URL carries this terminal's id as the tid
                // query value.
                Commands.ProcessCommand("OPENUI;https://kiosk.washservice.example/?tid=" + Settings.terminalId);
            }
        }
    }
}
