using System.Windows.Forms;

namespace AldaTra
{
    public class NoNetworkForm : Form
    {
        public NoNetworkForm()
        {
            Controls.Add(new Label { Text = "This terminal has no network connection.", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
            Text = "No network";
            ClientSize = new System.Drawing.Size(360, 120);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            // Closing is cancelled and the form is only hidden, so the same instance can be shown
            // again on the next outage.
            FormClosing += (sender, e) => { e.Cancel = true; Hide(); };
        }
    }
}
