/*
 * A fixed-size dialog, built entirely in code, that shows the add-in's name with the running
 * assembly's version and a one-line description, and closes from its OK button.
 */
namespace Linkify
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>More... > About: the add-in's name, version and what it does.</summary>
    public class FormAbout : Form
    {
        private Label lblText;
        private Button cbOK;

        public FormAbout()
        {
            lblText = new Label();
            lblText.Location = new System.Drawing.Point(12, 12);
            lblText.Size = new System.Drawing.Size(300, 60);
            // The version is read from the assembly this code runs in, so it follows the build;
            // the configuration tests look for "Linkify " plus that same version in the label.
            lblText.Text = "Linkify " + Assembly.GetExecutingAssembly().GetName().Version + "\n\n"
                + "Opens the link under the cursor with the utility set up for its prefix.";

            cbOK = new Button();
            cbOK.Location = new System.Drawing.Point(237, 80);
            cbOK.Size = new System.Drawing.Size(75, 23);
            cbOK.Text = "OK";
            cbOK.Click += new EventHandler(this.cbOK_Click);

            // OK is both the accept and the cancel button, so Enter and Esc close the dialog just
            // as a click does.
            this.AcceptButton = this.CancelButton = cbOK;
            this.ClientSize = new System.Drawing.Size(324, 115);
            this.Controls.Add(lblText);
            this.Controls.Add(cbOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About Linkify";
        }

        private void cbOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
