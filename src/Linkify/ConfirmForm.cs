/*
 * Shows a two-column table of name and value rows describing a pending program launch, with Run,
 * Edit Settings and Cancel buttons and an optional "more information" link. Callers fill rows with
 * AddInfo or AddError before calling ShowDialog. An error row hides Run and makes the form focus
 * Cancel when it appears. Run and Edit Settings both close the dialog with OK, so callers read
 * ForceSettings to tell them apart.
 */
namespace Linkify
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Diagnostics;

    /// <summary>
    /// Wraps a raw window handle as an IWin32Window so that a native window can own a WinForms
    /// dialog.
    /// </summary>
    public class Win32WindowImpl : IWin32Window
    {
        private IntPtr m_handle;

        public Win32WindowImpl(IntPtr handle)
        {
            m_handle = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return m_handle;
            }
        }
    }

    public class FormConfirm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by AddError and cleared by ResetConstents; read when the form is shown to decide
        /// where focus goes.
        /// </summary>
        private bool haveError = false;
        private bool m_forceSettings;

        #region Dispose
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, not from a finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

        private System.Windows.Forms.ListView m_lvInfo;

        public FormConfirm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Returns the table and the Run button to their empty, error-free state so the form can be
        /// refilled.
        /// </summary>
        public void ResetConstents()
        {
            m_lvInfo.Items.Clear();
            cbRun.Visible = true;
            haveError = false;
        }

        public void AddInfo(string name, string value)
        {
            // The name becomes the first column and the value is added as the second column's
            // subitem; column widths are recomputed after each row.
            ListViewItem lv = m_lvInfo.Items.Add(name);
            lv.SubItems.Add(new ListViewItem.ListViewSubItem(lv, value));
            m_lvInfo.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        /// <summary>
        /// The error row is inserted at index 0 so it sits above all rows added before or after. It
        /// is bold, uses tooltip-style colors and gets image index 1. Run is hidden, leaving Edit
        /// Settings and Cancel.
        /// </summary>
        public void AddError(string error)
        {
            ListViewItem lv = m_lvInfo.Items.Insert(0, "Error");
            lv.SubItems.Add(new ListViewItem.ListViewSubItem(lv, error));
            lv.SubItems[0].Font = new Font(lv.SubItems[0].Font, System.Drawing.FontStyle.Bold);
            lv.SubItems[0].BackColor = lv.SubItems[1].BackColor = System.Drawing.SystemColors.Info;
            lv.SubItems[0].ForeColor = lv.SubItems[1].ForeColor = System.Drawing.SystemColors.InfoText;
            lv.ImageIndex = 1;
            lv.Selected = false;
            lv.Focused = false;
            m_lvInfo.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            cbRun.Visible = false;
            haveError = true;
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
        }

        public bool ForceSettings
        {
            get
            {
                return m_forceSettings;
            }
        }

        /// <summary>
        /// Edit Settings also closes with OK, so this flag is what lets the caller open the
        /// settings dialog instead of launching.
        /// </summary>
        private void cbEditSettings_Click(object sender, System.EventArgs e)
        {
            m_forceSettings = true;
        }

        /// <summary>
        /// A null or empty URL hides both the caption and the link.
        /// </summary>
        public void SetUrl(string url)
        {
            lblMoreInfoLink.Text = url;
            lblMoreInfo.Visible = lblMoreInfoLink.Visible = !string.IsNullOrEmpty(url);
        }

        /// <summary>
        /// Passes the link text as the argument to iexplore.exe.
        /// </summary>
        private void lblMoreInfoLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ProcessStartInfo proc = new ProcessStartInfo("iexplore.exe", lblMoreInfoLink.Text);
            Process.Start(proc);
        }

        /// <summary>
        /// Run is hidden once an error is listed, so focus goes to Cancel instead.
        /// </summary>
        private void FormConfirm_Shown(object sender, System.EventArgs e)
        {
            if (haveError)
            {
                cbCancel.Focus();
            }
        }

        #region runtime-generated
        private System.Windows.Forms.Button cbRun;
        private System.Windows.Forms.Button cbEditSettings;
        private System.Windows.Forms.Button cbCancel;
        private System.Windows.Forms.Label lblMoreInfo;
        private System.Windows.Forms.LinkLabel lblMoreInfoLink;

        /// <summary>
        /// Run and Edit Settings return DialogResult.OK and Cancel returns Cancel. AcceptButton and
        /// CancelButton map Enter to Run and Escape to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ColumnHeader lvHdrName;
            System.Windows.Forms.ColumnHeader lvHdrValue;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConfirm));
            this.m_lvInfo = new System.Windows.Forms.ListView();
            lvHdrName = new System.Windows.Forms.ColumnHeader();
            lvHdrValue = new System.Windows.Forms.ColumnHeader();
            this.cbRun = new System.Windows.Forms.Button();
            this.cbEditSettings = new System.Windows.Forms.Button();
            this.cbCancel = new System.Windows.Forms.Button();
            this.lblMoreInfo = new System.Windows.Forms.Label();
            this.lblMoreInfoLink = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // m_lvInfo
            // 
            this.m_lvInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_lvInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            lvHdrName,
            lvHdrValue});
            this.m_lvInfo.FullRowSelect = true;
            this.m_lvInfo.GridLines = true;
            this.m_lvInfo.Location = new System.Drawing.Point(12, 12);
            this.m_lvInfo.Name = "m_lvInfo";
            this.m_lvInfo.Size = new System.Drawing.Size(449, 165);
            this.m_lvInfo.TabIndex = 0;
            this.m_lvInfo.UseCompatibleStateImageBehavior = false;
            this.m_lvInfo.View = System.Windows.Forms.View.Details;
            // 
            // cbRun
            // 
            this.cbRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbRun.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cbRun.Location = new System.Drawing.Point(305, 216);
            this.cbRun.Name = "cbRun";
            this.cbRun.Size = new System.Drawing.Size(75, 23);
            this.cbRun.TabIndex = 1;
            this.cbRun.Text = "Run";
            this.cbRun.UseVisualStyleBackColor = true;
            this.cbRun.Click += new System.EventHandler(this.button1_Click);
            // 
            // cbEditSettings
            // 
            this.cbEditSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbEditSettings.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cbEditSettings.Location = new System.Drawing.Point(12, 216);
            this.cbEditSettings.Name = "cbEditSettings";
            this.cbEditSettings.Size = new System.Drawing.Size(75, 23);
            this.cbEditSettings.TabIndex = 1;
            this.cbEditSettings.Text = "Edit Settings";
            this.cbEditSettings.UseVisualStyleBackColor = true;
            this.cbEditSettings.Click += new System.EventHandler(this.cbEditSettings_Click);
            // 
            // cbCancel
            // 
            this.cbCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cbCancel.Location = new System.Drawing.Point(386, 216);
            this.cbCancel.Name = "cbCancel";
            this.cbCancel.Size = new System.Drawing.Size(75, 23);
            this.cbCancel.TabIndex = 1;
            this.cbCancel.Text = "Cancel";
            this.cbCancel.UseVisualStyleBackColor = true;
            this.cbCancel.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblMoreInfo
            // 
            this.lblMoreInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMoreInfo.AutoSize = true;
            this.lblMoreInfo.Location = new System.Drawing.Point(12, 180);
            this.lblMoreInfo.Name = "lblMoreInfo";
            this.lblMoreInfo.Size = new System.Drawing.Size(88, 13);
            this.lblMoreInfo.TabIndex = 2;
            this.lblMoreInfo.Text = "More information:";
            this.lblMoreInfo.Visible = false;
            // 
            // lblMoreInfoLink
            // 
            this.lblMoreInfoLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMoreInfoLink.Location = new System.Drawing.Point(106, 180);
            this.lblMoreInfoLink.Name = "lblMoreInfoLink";
            this.lblMoreInfoLink.Size = new System.Drawing.Size(355, 23);
            this.lblMoreInfoLink.TabIndex = 3;
            this.lblMoreInfoLink.TabStop = true;
            this.lblMoreInfoLink.Text = "<none>";
            this.lblMoreInfoLink.Visible = false;
            this.lblMoreInfoLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblMoreInfoLink_LinkClicked);
            // 
            // FormConfirm
            // 
            this.AcceptButton = this.cbRun;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cbCancel;
            this.ClientSize = new System.Drawing.Size(473, 253);
            this.Controls.Add(this.lblMoreInfoLink);
            this.Controls.Add(this.lblMoreInfo);
            this.Controls.Add(this.cbEditSettings);
            this.Controls.Add(this.cbCancel);
            this.Controls.Add(this.cbRun);
            this.Controls.Add(this.m_lvInfo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormConfirm";
            this.Text = "Linkify - Confirm Utility";
            this.Shown += new System.EventHandler(this.FormConfirm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
