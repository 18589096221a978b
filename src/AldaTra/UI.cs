/*
 * A borderless, maximized window whose web view loads Settings.webViewSource when the form loads.
 */
using System;
using System.Windows.Forms;

namespace AldaTra
{
    public partial class UI : Form
    {   
        public UI()
        {
            InitializeComponent();
        }

        private void UI_Load(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Maximized;
            // new Uri throws if webViewSource is null or not a valid URI.
            webView21.Source = new Uri(Settings.webViewSource);
        }
    }
}
