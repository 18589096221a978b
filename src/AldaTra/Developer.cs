using System.Windows.Forms;

namespace AldaTra
{
    public class Developer : Form
    {
        internal TextBox commandTextBox;
        internal Button runButton;

        public Developer()
        {
            commandTextBox = new TextBox { Left = 12, Top = 12, Width = 360 };
            runButton = new Button { Text = "Run", Left = 380, Top = 11, Width = 80 };
            runButton.Click += (sender, e) => Commands.ProcessCommand(commandTextBox.Text);
            Controls.Add(commandTextBox);
            Controls.Add(runButton);
            AcceptButton = runButton;
            Text = "Developer";
            ClientSize = new System.Drawing.Size(472, 46);
            // Closing only hides the form, so the one instance survives, the typed command is
            // kept, and the window can be shown again.
            FormClosing += (sender, e) => { e.Cancel = true; Hide(); };
        }
    }
}
