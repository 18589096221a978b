using System;
using System.Windows.Forms;

namespace AldaTra
{
    // The start of JalteRio UI: "JalteRio UI.exe <url>" shows <url> full screen
    static class UIProgram
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The URL argument is required; with none, args[0] throws before any window opens.
            Settings.webViewSource = args[0];
            Application.EnableVisualStyles();
            Application.Run(new UI());
        }
    }
}
