/*
 * A dialog that edits the Protocol list of a Settings object held in EditSettings. The caller must
 * set EditSettings before the form is shown, because the Shown handler builds the list from it.
 * Each list row mirrors the protocol at the same index and carries it in its Tag. Selecting a row
 * loads that protocol into the edit fields and records the row in m_editedItem.
 * SaveChangedSettings writes the fields back when the selection moves or on New, Remove, OK or
 * import. The More menu exports, imports or merges whole settings files and toggles two global
 * flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

using Utility;


namespace Linkify
{
	/// <summary>
	/// Configuration dialog for Linkify.
	/// </summary>
	public class FormConfig : Form
	{
		/// <summary>
		/// File-dialog filter as description|pattern pairs, shared by export and import.
		/// </summary>
		const string LinkifyFilter = "Linkify Settings (*.linkify)|*.linkify|All Files (*.*)|*.*";

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView lv;
		private System.Windows.Forms.TextBox edPrefix;
		private System.Windows.Forms.TextBox edInfo;
		private System.Windows.Forms.Button cbRemove;
		private System.Windows.Forms.Button cbOK;
		private System.Windows.Forms.Button cbCancel;
		private System.Windows.Forms.Button cbNew;
		private System.Windows.Forms.TextBox edExe;
		private System.Windows.Forms.Button cbMore;
		private System.Windows.Forms.ContextMenuStrip mnuMore;
		private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.CheckBox cbURLEscape;
		private System.Windows.Forms.ToolStripMenuItem importaddToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem importmergeToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem addDefaultsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.LinkLabel lblGotoFile;
		private System.Windows.Forms.TextBox edArgs;
		private System.Windows.Forms.Button cbBrowseTarget;
		private System.Windows.Forms.ComboBox ddSeparator;
		private System.Windows.Forms.CheckBox cbConfirm;
		private System.Windows.Forms.ToolStripMenuItem enableTestModeToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem shiftForcesConfigDialogToolStripMenuItem;
		private System.Windows.Forms.TextBox edUtilityURL;
		private System.Windows.Forms.LinkLabel lblGotoUtilityURL;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblRegEx;
		private System.Windows.Forms.TextBox edRegEx;
		private System.Windows.Forms.CheckBox cbExpandEnvStr;

		/// <summary>
		/// Import (replace all) swaps in a new object here, so a caller must read this field back
		/// after the dialog closes instead of keeping its own reference.
		/// </summary>
		public Settings EditSettings;
		/// <summary>
		/// Row whose protocol is loaded into the edit fields, or null when none is open.
		/// SaveChangedSettings clears it before writing, so a second call does nothing.
		/// </summary>
		ListViewItem m_editedItem = null;
		/// <summary>
		/// Last file exported or picked for import, used by the "go to file" link.
		/// </summary>
		string m_lastFileName = null;

		/// <summary>
		/// Maps the separator combo's display strings to Protocol.Separator values. Its selection
		/// can be null after the fields are cleared, which is why readers check for null.
		/// </summary>
		ComboBoxTagger ddSeparatorTag;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label2;
			System.Windows.Forms.Label label3;
			System.Windows.Forms.ColumnHeader columnHeader1;
			System.Windows.Forms.Label label5;
			System.Windows.Forms.Label label6;
			System.Windows.Forms.Label label4;
			System.Windows.Forms.Label label7;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConfig));
			this.lblRegEx = new System.Windows.Forms.Label();
			this.lv = new System.Windows.Forms.ListView();
			this.edPrefix = new System.Windows.Forms.TextBox();
			this.edInfo = new System.Windows.Forms.TextBox();
			this.cbRemove = new System.Windows.Forms.Button();
			this.cbOK = new System.Windows.Forms.Button();
			this.cbCancel = new System.Windows.Forms.Button();
			this.cbNew = new System.Windows.Forms.Button();
			this.edExe = new System.Windows.Forms.TextBox();
			this.cbMore = new System.Windows.Forms.Button();
			this.mnuMore = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importaddToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.importmergeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.addDefaultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.shiftForcesConfigDialogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.enableTestModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cbURLEscape = new System.Windows.Forms.CheckBox();
			this.lblGotoFile = new System.Windows.Forms.LinkLabel();
			this.edArgs = new System.Windows.Forms.TextBox();
			this.cbBrowseTarget = new System.Windows.Forms.Button();
			this.ddSeparator = new System.Windows.Forms.ComboBox();
			this.cbConfirm = new System.Windows.Forms.CheckBox();
			this.edUtilityURL = new System.Windows.Forms.TextBox();
			this.lblGotoUtilityURL = new System.Windows.Forms.LinkLabel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.edRegEx = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbExpandEnvStr = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			columnHeader1 = new System.Windows.Forms.ColumnHeader();
			label5 = new System.Windows.Forms.Label();
			label6 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			label7 = new System.Windows.Forms.Label();
			this.mnuMore.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(6, 25);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(36, 13);
			label1.TabIndex = 1;
			label1.Text = "&Prefix:";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(6, 26);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(54, 13);
			label2.TabIndex = 7;
			label2.Text = "&URL/exe:";
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(6, 53);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(63, 13);
			label3.TabIndex = 3;
			label3.Text = "&Description:";
			// 
			// columnHeader1
			// 
			columnHeader1.Text = "Prefix";
			columnHeader1.Width = 79;
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(6, 52);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(60, 13);
			label5.TabIndex = 10;
			label5.Text = "&Arguments:";
			// 
			// label6
			// 
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(6, 78);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(64, 13);
			label6.TabIndex = 18;
			label6.Text = "End of Link:";
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(6, 147);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(60, 13);
			label4.TabIndex = 10;
			label4.Text = "Utility URL:";
			// 
			// label7
			// 
			label7.Location = new System.Drawing.Point(128, 349);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(347, 31);
			label7.TabIndex = 23;
			label7.Text = "Use Asterisk (*) in argument list for link parameter. RegEx uses entire match or f" +
				"irst subexpression if one is given";
			label7.UseMnemonic = false;
			// 
			// lblRegEx
			// 
			this.lblRegEx.AutoSize = true;
			this.lblRegEx.Location = new System.Drawing.Point(6, 107);
			this.lblRegEx.Name = "lblRegEx";
			this.lblRegEx.Size = new System.Drawing.Size(42, 13);
			this.lblRegEx.TabIndex = 1;
			this.lblRegEx.Text = "RegEx:";
			// 
			// lv
			// 
			this.lv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)));
			this.lv.CheckBoxes = true;
			this.lv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1});
			this.lv.FullRowSelect = true;
			this.lv.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lv.HideSelection = false;
			this.lv.Location = new System.Drawing.Point(12, 12);
			this.lv.MultiSelect = false;
			this.lv.Name = "lv";
			this.lv.Size = new System.Drawing.Size(104, 368);
			this.lv.TabIndex = 0;
			this.lv.UseCompatibleStateImageBehavior = false;
			this.lv.View = System.Windows.Forms.View.Details;
			this.lv.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lv_ItemChecked);
			this.lv.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.lv_RetrieveVirtualItem);
			this.lv.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lv_ItemSelectionChanged);
			// 
			// edPrefix
			// 
			this.edPrefix.Location = new System.Drawing.Point(80, 22);
			this.edPrefix.Name = "edPrefix";
			this.edPrefix.Size = new System.Drawing.Size(111, 20);
			this.edPrefix.TabIndex = 2;
			this.edPrefix.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// edInfo
			// 
			this.edInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edInfo.Location = new System.Drawing.Point(80, 50);
			this.edInfo.Name = "edInfo";
			this.edInfo.Size = new System.Drawing.Size(248, 20);
			this.edInfo.TabIndex = 4;
			this.edInfo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// cbRemove
			// 
			this.cbRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbRemove.Location = new System.Drawing.Point(485, 114);
			this.cbRemove.Name = "cbRemove";
			this.cbRemove.Size = new System.Drawing.Size(75, 23);
			this.cbRemove.TabIndex = 15;
			this.cbRemove.Text = "&Remove";
			this.cbRemove.UseVisualStyleBackColor = true;
			this.cbRemove.Click += new System.EventHandler(this.cbRemove_Click);
			// 
			// cbOK
			// 
			this.cbOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cbOK.Location = new System.Drawing.Point(485, 12);
			this.cbOK.Name = "cbOK";
			this.cbOK.Size = new System.Drawing.Size(75, 23);
			this.cbOK.TabIndex = 12;
			this.cbOK.Text = "OK";
			this.cbOK.UseVisualStyleBackColor = true;
			this.cbOK.Click += new System.EventHandler(this.cbOK_Click);
			// 
			// cbCancel
			// 
			this.cbCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cbCancel.Location = new System.Drawing.Point(485, 41);
			this.cbCancel.Name = "cbCancel";
			this.cbCancel.Size = new System.Drawing.Size(75, 23);
			this.cbCancel.TabIndex = 13;
			this.cbCancel.Text = "Cancel";
			this.cbCancel.UseVisualStyleBackColor = true;
			// 
			// cbNew
			// 
			this.cbNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbNew.Location = new System.Drawing.Point(485, 85);
			this.cbNew.Name = "cbNew";
			this.cbNew.Size = new System.Drawing.Size(75, 23);
			this.cbNew.TabIndex = 14;
			this.cbNew.Text = "&New";
			this.cbNew.UseVisualStyleBackColor = true;
			this.cbNew.Click += new System.EventHandler(this.cbNew_Click);
			// 
			// edExe
			// 
			this.edExe.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edExe.Location = new System.Drawing.Point(80, 23);
			this.edExe.Name = "edExe";
			this.edExe.Size = new System.Drawing.Size(212, 20);
			this.edExe.TabIndex = 8;
			this.edExe.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// cbMore
			// 
			this.cbMore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbMore.Location = new System.Drawing.Point(485, 193);
			this.cbMore.Name = "cbMore";
			this.cbMore.Size = new System.Drawing.Size(75, 23);
			this.cbMore.TabIndex = 16;
			this.cbMore.Text = "&More...";
			this.cbMore.UseVisualStyleBackColor = true;
			this.cbMore.Click += new System.EventHandler(this.cbMore_Click);
			// 
			// mnuMore
			// 
			this.mnuMore.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToolStripMenuItem,
            this.importToolStripMenuItem,
            this.importaddToolStripMenuItem,
            this.importmergeToolStripMenuItem,
            this.toolStripMenuItem2,
            this.addDefaultsToolStripMenuItem,
            this.toolStripSeparator1,
            this.shiftForcesConfigDialogToolStripMenuItem,
            this.enableTestModeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.aboutToolStripMenuItem});
			this.mnuMore.Name = "contextMenuStrip1";
			this.mnuMore.Size = new System.Drawing.Size(196, 198);
			// 
			// exportToolStripMenuItem
			// 
			this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
			this.exportToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.exportToolStripMenuItem.Text = "&Export...";
			this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
			// 
			// importToolStripMenuItem
			// 
			this.importToolStripMenuItem.Name = "importToolStripMenuItem";
			this.importToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.importToolStripMenuItem.Text = "&Import (replace all)...";
			this.importToolStripMenuItem.Click += new System.EventHandler(this.importToolStripMenuItem_Click);
			// 
			// importaddToolStripMenuItem
			// 
			this.importaddToolStripMenuItem.Name = "importaddToolStripMenuItem";
			this.importaddToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.importaddToolStripMenuItem.Text = "&Import (add)...";
			this.importaddToolStripMenuItem.Click += new System.EventHandler(this.importaddToolStripMenuItem_Click);
			// 
			// importmergeToolStripMenuItem
			// 
			this.importmergeToolStripMenuItem.Name = "importmergeToolStripMenuItem";
			this.importmergeToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.importmergeToolStripMenuItem.Text = "&Import (merge)...";
			this.importmergeToolStripMenuItem.Click += new System.EventHandler(this.importmergeToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(192, 6);
			// 
			// addDefaultsToolStripMenuItem
			// 
			this.addDefaultsToolStripMenuItem.Name = "addDefaultsToolStripMenuItem";
			this.addDefaultsToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.addDefaultsToolStripMenuItem.Text = "Add &Defaults";
			this.addDefaultsToolStripMenuItem.Click += new System.EventHandler(this.addDefaultsToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(192, 6);
			// 
			// shiftForcesConfigDialogToolStripMenuItem
			// 
			this.shiftForcesConfigDialogToolStripMenuItem.Name = "shiftForcesConfigDialogToolStripMenuItem";
			this.shiftForcesConfigDialogToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.shiftForcesConfigDialogToolStripMenuItem.Text = "Shift forces Config Dialog";
			this.shiftForcesConfigDialogToolStripMenuItem.Click += new System.EventHandler(this.shiftForcesConfigDialogToolStripMenuItem_Click);
			// 
			// enableTestModeToolStripMenuItem
			// 
			this.enableTestModeToolStripMenuItem.Name = "enableTestModeToolStripMenuItem";
			this.enableTestModeToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.enableTestModeToolStripMenuItem.Text = "Enable Test Mode";
			this.enableTestModeToolStripMenuItem.Click += new System.EventHandler(this.enableTestModeToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(192, 6);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.aboutToolStripMenuItem.Text = "&About...";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// cbURLEscape
			// 
			this.cbURLEscape.AutoSize = true;
			this.cbURLEscape.Location = new System.Drawing.Point(80, 75);
			this.cbURLEscape.Name = "cbURLEscape";
			this.cbURLEscape.Size = new System.Drawing.Size(140, 17);
			this.cbURLEscape.TabIndex = 5;
			this.cbURLEscape.Text = "URL -&Escape parameter";
			this.cbURLEscape.UseVisualStyleBackColor = true;
			this.cbURLEscape.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// lblGotoFile
			// 
			this.lblGotoFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblGotoFile.AutoSize = true;
			this.lblGotoFile.Location = new System.Drawing.Point(513, 219);
			this.lblGotoFile.Name = "lblGotoFile";
			this.lblGotoFile.Size = new System.Drawing.Size(47, 13);
			this.lblGotoFile.TabIndex = 17;
			this.lblGotoFile.TabStop = true;
			this.lblGotoFile.Text = "go to file";
			this.lblGotoFile.Visible = false;
			this.lblGotoFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblGotoFile_LinkClicked);
			// 
			// edArgs
			// 
			this.edArgs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edArgs.Location = new System.Drawing.Point(80, 49);
			this.edArgs.Name = "edArgs";
			this.edArgs.Size = new System.Drawing.Size(212, 20);
			this.edArgs.TabIndex = 11;
			this.edArgs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// cbBrowseTarget
			// 
			this.cbBrowseTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cbBrowseTarget.Location = new System.Drawing.Point(298, 23);
			this.cbBrowseTarget.Name = "cbBrowseTarget";
			this.cbBrowseTarget.Size = new System.Drawing.Size(30, 20);
			this.cbBrowseTarget.TabIndex = 9;
			this.cbBrowseTarget.Text = "...";
			this.cbBrowseTarget.UseVisualStyleBackColor = true;
			this.cbBrowseTarget.Click += new System.EventHandler(this.cbBrowseTarget_Click);
			// 
			// ddSeparator
			// 
			this.ddSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddSeparator.FormattingEnabled = true;
			this.ddSeparator.Location = new System.Drawing.Point(80, 77);
			this.ddSeparator.Name = "ddSeparator";
			this.ddSeparator.Size = new System.Drawing.Size(111, 21);
			this.ddSeparator.TabIndex = 19;
			this.ddSeparator.SelectedIndexChanged += new System.EventHandler(this.ddSeparator_SelectedIndexChanged);
			// 
			// cbConfirm
			// 
			this.cbConfirm.AutoSize = true;
			this.cbConfirm.Location = new System.Drawing.Point(80, 98);
			this.cbConfirm.Name = "cbConfirm";
			this.cbConfirm.Size = new System.Drawing.Size(111, 17);
			this.cbConfirm.TabIndex = 20;
			this.cbConfirm.Text = "Confirm Execution";
			this.cbConfirm.UseVisualStyleBackColor = true;
			// 
			// edUtilityURL
			// 
			this.edUtilityURL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edUtilityURL.Location = new System.Drawing.Point(80, 144);
			this.edUtilityURL.Name = "edUtilityURL";
			this.edUtilityURL.Size = new System.Drawing.Size(212, 20);
			this.edUtilityURL.TabIndex = 11;
			this.edUtilityURL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// lblGotoUtilityURL
			// 
			this.lblGotoUtilityURL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblGotoUtilityURL.AutoSize = true;
			this.lblGotoUtilityURL.Location = new System.Drawing.Point(298, 147);
			this.lblGotoUtilityURL.Name = "lblGotoUtilityURL";
			this.lblGotoUtilityURL.Size = new System.Drawing.Size(22, 13);
			this.lblGotoUtilityURL.TabIndex = 17;
			this.lblGotoUtilityURL.TabStop = true;
			this.lblGotoUtilityURL.Text = "go!";
			this.lblGotoUtilityURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblGotoUtilityURL_LinkClicked);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.lblRegEx);
			this.groupBox1.Controls.Add(label1);
			this.groupBox1.Controls.Add(label3);
			this.groupBox1.Controls.Add(this.edRegEx);
			this.groupBox1.Controls.Add(this.edInfo);
			this.groupBox1.Controls.Add(this.edPrefix);
			this.groupBox1.Controls.Add(label6);
			this.groupBox1.Controls.Add(this.ddSeparator);
			this.groupBox1.Location = new System.Drawing.Point(122, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(348, 139);
			this.groupBox1.TabIndex = 21;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Link Definition";
			// 
			// edRegEx
			// 
			this.edRegEx.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.edRegEx.Location = new System.Drawing.Point(80, 104);
			this.edRegEx.Name = "edRegEx";
			this.edRegEx.Size = new System.Drawing.Size(248, 20);
			this.edRegEx.TabIndex = 2;
			this.edRegEx.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edits_KeyDown);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(label2);
			this.groupBox2.Controls.Add(this.cbURLEscape);
			this.groupBox2.Controls.Add(this.edArgs);
			this.groupBox2.Controls.Add(this.edExe);
			this.groupBox2.Controls.Add(label5);
			this.groupBox2.Controls.Add(this.cbBrowseTarget);
			this.groupBox2.Controls.Add(this.lblGotoUtilityURL);
			this.groupBox2.Controls.Add(this.cbExpandEnvStr);
			this.groupBox2.Controls.Add(this.cbConfirm);
			this.groupBox2.Controls.Add(label4);
			this.groupBox2.Controls.Add(this.edUtilityURL);
			this.groupBox2.Location = new System.Drawing.Point(122, 157);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(348, 177);
			this.groupBox2.TabIndex = 22;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Utility to run";
			// 
			// cbExpandEnvStr
			// 
			this.cbExpandEnvStr.AutoSize = true;
			this.cbExpandEnvStr.Location = new System.Drawing.Point(80, 121);
			this.cbExpandEnvStr.Name = "cbExpandEnvStr";
			this.cbExpandEnvStr.Size = new System.Drawing.Size(159, 17);
			this.cbExpandEnvStr.TabIndex = 20;
			this.cbExpandEnvStr.Text = "Expand Environment Strings";
			this.cbExpandEnvStr.UseVisualStyleBackColor = true;
			// 
			// FormConfig
			// 
			this.AcceptButton = this.cbOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cbCancel;
			this.ClientSize = new System.Drawing.Size(572, 394);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(label7);
			this.Controls.Add(this.cbCancel);
			this.Controls.Add(this.cbOK);
			this.Controls.Add(this.cbNew);
			this.Controls.Add(this.lblGotoFile);
			this.Controls.Add(this.lv);
			this.Controls.Add(this.cbMore);
			this.Controls.Add(this.cbRemove);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormConfig";
			this.ShowInTaskbar = false;
			this.Text = "Linkify - Configuration";
			this.Load += new System.EventHandler(this.ConfigForm_Load);
			this.Shown += new System.EventHandler(this.ConfigForm_Shown);
			this.mnuMore.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public FormConfig()
		{
			InitializeComponent();

			// The four separator choices, with Default (SpecialChar) preselected.
			ddSeparatorTag = new ComboBoxTagger( ddSeparator );
			ddSeparatorTag.Add( "Default", Protocol.Separator.SpecialChar );
			ddSeparatorTag.Add( "Space", Protocol.Separator.Space );
			ddSeparatorTag.Add( "Remainder of line", Protocol.Separator.LineRemainder );
			ddSeparatorTag.Add( "RegEx", Protocol.Separator.RegEx );
			ddSeparatorTag.SelectedItem = Protocol.Separator.SpecialChar;
		}

		private void BeginEditSettings( ListViewItem lvi )
		{
			// Expects the row's Tag to hold a Protocol. The enabled flag is not loaded here
			// because the row's checkbox shows it.
			Protocol p = lvi.Tag as Protocol;
			edPrefix.Text = p.prefix;
			edExe.Text = p.exe;
			edArgs.Text = p.args;
			edInfo.Text = p.info;
			cbURLEscape.Checked = p.urlEscape;
			m_editedItem = lvi;
			ddSeparatorTag.SelectedItem = p.separator;
			cbConfirm.Checked = p.confirmExecution;
			edUtilityURL.Text = p.utilityUrl;
			cbExpandEnvStr.Checked = p.expandEnvVars;
			edRegEx.Text = p.regEx;
			EnableEdits( true );
			UpdateDynamics();
		}

		private void UpdateDynamics()
		{
			// No selection, as after the fields are cleared, counts as SpecialChar, so the RegEx
			// field stays hidden.
			Protocol.Separator sep = ddSeparatorTag.SelectedItem != null ? (Protocol.Separator)ddSeparatorTag.SelectedItem : Protocol.Separator.SpecialChar;
			bool isRegEx = sep == Protocol.Separator.RegEx;

			lblRegEx.Visible = edRegEx.Visible = isRegEx;
		}

		private void SaveChangedSettings()
		{
			if( m_editedItem == null )
				return;

			ListViewItem lvi = m_editedItem;
			m_editedItem = null;

			Protocol p = lvi.Tag as Protocol;

			string prefix = edPrefix.Text.Trim();
			// An empty or whitespace-only prefix deletes the definition instead of saving it;
			// leaving a new item blank discards it. Its own row goes, so the rows after it keep
			// their definitions.
			if( prefix.Length == 0 )
			{
				EditSettings.protocols.Remove( p );
				lv.Items.Remove( lvi );
				UpdateList();
				return;
			}
			p.prefix = prefix;
			p.exe = edExe.Text.Trim();
			p.args = edArgs.Text.Trim();
			p.info = edInfo.Text.Trim();
			p.urlEscape = cbURLEscape.Checked;
			p.confirmExecution = cbConfirm.Checked;
			// Takes the checkbox state from the list row.
			p.enabled = lvi.Checked;
			p.expandEnvVars = cbExpandEnvStr.Checked;
			// The pattern is kept only while the separator is RegEx. Switching a RegEx entry to
			// Space, for example, drops its pattern on save.
			p.regEx = string.Empty;

			// With no separator selected, the protocol keeps its previous separator.
			if (ddSeparatorTag.SelectedItem != null)
			{
				p.separator = (Protocol.Separator)ddSeparatorTag.SelectedItem;
				if (p.separator == Protocol.Separator.RegEx)
				{
					p.regEx = edRegEx.Text;
				}
			}
			p.utilityUrl = edUtilityURL.Text;

			// Clears and disables the fields, then refreshes the row so it shows the new prefix.
			EnableEdits( false );
			UpdateList();
		}

		private void EnableEdits( bool enable )
		{
			edPrefix.Enabled = enable;
			edExe.Enabled = enable;
			edArgs.Enabled = enable;
			edInfo.Enabled = enable;
			cbBrowseTarget.Enabled = enable;
			cbURLEscape.Enabled = enable;
			ddSeparator.Enabled = enable;
			cbConfirm.Enabled = enable;
			edRegEx.Enabled = enable;
			edUtilityURL.Enabled = enable;
			lblGotoUtilityURL.Enabled = enable;
			// Disabling also empties every field, so stale values cannot be saved into the next
			// protocol.
			if( !enable )
			{
				edPrefix.Text = "";
				edExe.Text = "";
				edArgs.Text = "";
				edInfo.Text = "";
				cbURLEscape.Checked = false;
				cbConfirm.Checked = false;
				ddSeparatorTag.SelectedItem = null;
				edRegEx.Text = "";
				edUtilityURL.Text = "";
			}
		}

		private void ConfigForm_Load(object sender, EventArgs e)
		{
		}

		private void UpdateItem( ListViewItem lvi, Protocol p )
		{
			// With no protocol given, the row keeps its current one; a row with none gets a fresh
			// Protocol.
			if( p == null )
			{
				p = lvi.Tag as Protocol;
				if( p == null )
					p = new Protocol();
			}
			lvi.Text = p.prefix;
			// Tag is set before Checked so that lv_ItemChecked, fired by the check change, updates
			// this protocol rather than the row's previous one.
			lvi.Tag = p;
			lvi.Checked = p.enabled;
		}

		private void UpdateList()
		{
			// Rows are trimmed from the end or appended until they match the protocol count, then
			// rebound by index. For example, with 5 rows and 3 protocols, rows 4 and 3 go and rows
			// 0 to 2 are rebound. Removing a middle protocol therefore shifts the later protocols
			// up onto the existing rows.
			int num = EditSettings.protocols.Count;
			while( lv.Items.Count > num )
				lv.Items.RemoveAt( lv.Items.Count - 1 );

			while( lv.Items.Count < num )
				lv.Items.Add( new ListViewItem() );

			for( int i = 0; i < lv.Items.Count; i++ )
				UpdateItem( lv.Items[i], EditSettings.protocols[i] );
		}

		private void ConfigForm_Shown(object sender, EventArgs e)
		{
			EnableEdits( false );
			UpdateList();
			enableTestModeToolStripMenuItem.Checked = EditSettings.TestMode;
			shiftForcesConfigDialogToolStripMenuItem.Checked = EditSettings.ShiftForcesConfigMode;
		}

		private void cbNew_Click( object sender, EventArgs e )
		{
			SaveChangedSettings();

			Protocol p = new Protocol();
			EditSettings.protocols.Add( p );
			UpdateList();

			// select the new one...
			lv.Items[EditSettings.protocols.Count - 1].Selected = true;

			edPrefix.Select();
		}

		private void cbRemove_Click( object sender, EventArgs e )
		{
			// Saving may itself remove the item if its prefix was cleared and shift the rows, so
			// the selection is read before.
			Protocol p = GetSelectedProtocol();
			SaveChangedSettings();
			if( p != null )
			{
				EditSettings.protocols.Remove( p );
				UpdateList();
			}
		}

		private void lv_RetrieveVirtualItem( object sender, RetrieveVirtualItemEventArgs e )
		{
			// Indices past the end of the protocol list leave the item untouched.
			if( e.ItemIndex < EditSettings.protocols.Count )
			{
				if( e.Item == null )
					e.Item = new ListViewItem();
				UpdateItem( e.Item, EditSettings.protocols[e.ItemIndex] );
			}
		}

		private void cbOK_Click( object sender, EventArgs e )
		{
			// The button's DialogResult closes the dialog; this handler first commits the open
			// edit into EditSettings.
			SaveChangedSettings();
		}

		private int GetSelectedIndex()
		{
			// Returns -1 unless exactly one row is selected.
			if( lv.SelectedIndices.Count == 1 )
				return lv.SelectedIndices[0];
			else
				return -1;
		}
		private Protocol GetSelectedProtocol()
		{
			int sel = GetSelectedIndex();
			if( sel >= 0 )
				return lv.Items[sel].Tag as Protocol;
			else
				return null;
		}

		private void lv_ItemSelectionChanged( object sender, ListViewItemSelectionChangedEventArgs e )
		{
			// Fires for both the deselected and the newly selected row. The open edit is saved when
			// the next row is selected, or after the event if none is: saving may remove the blank
			// definition's row, and the ListView must not lose the row it is reporting.
			if( e.IsSelected )
			{
				SaveChangedSettings();
				BeginEditSettings( e.Item );
			}
			else
				BeginInvoke( (MethodInvoker)delegate { if( GetSelectedIndex() < 0 ) SaveChangedSettings(); } );
		}

		private void edits_KeyDown( object sender, KeyEventArgs e )
		{
			// Up or Down with no modifier keys, pressed in an edit field, moves the list
			// selection. The new index is clamped to the rows: with nothing selected (-1), Up
			// gives -2 and is clamped to 0, and Down on the last row stays on it.
			int sel = GetSelectedIndex();
			if( e.KeyCode == Keys.Up && e.Modifiers == 0 )
				sel--;
			else if( e.KeyCode == Keys.Down && e.Modifiers == 0 )
				sel++;
			else
				return;

			int count = lv.VirtualMode ? lv.VirtualListSize : lv.Items.Count;
			if( count > 0 )
			{
				if( sel < 0 )
					sel = 0;
				else if( sel >= count )
					sel = count - 1;

				// Selecting the row saves the current edit and loads this one through
				// lv_ItemSelectionChanged.
				lv.Items[sel].Selected = true;
			}
			// The key is swallowed and focus returned to the same field, so the user keeps typing
			// in the matching field of the next entry.
			e.SuppressKeyPress = true;
			Control ctrl = sender as Control;
			if( ctrl != null )
				ctrl.Select();
		}

		private void cbMore_Click( object sender, EventArgs e )
		{
			// Opens the menu just below the button.
			mnuMore.Show( cbMore, 0, cbMore.Height );
		}

		private void exportToolStripMenuItem_Click( object sender, EventArgs e )
		{
			SaveFileDialog fd = new SaveFileDialog();
			fd.CheckPathExists = true;
			fd.DefaultExt = "linkify";
			fd.Filter = LinkifyFilter;
			fd.ValidateNames = true;
			fd.Title = "Export Linkify Settings to...";
			if( fd.ShowDialog( this ) != DialogResult.OK )
				return;
			try
			{
				// Write failures are reported in a message box and leave the link state unchanged.
				EditSettings.Save( fd.FileName );
				// "go to file" is offered only for a file that was written.
				m_lastFileName = fd.FileName;
				lblGotoFile.Visible = true;
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Cannot export settings.\n" + ex.Message );
			}
		}
		/// <summary>
		/// Returns the loaded settings, or null when the user cancels or the load throws. The "go
		/// to file" link appears as soon as a file is picked, even if loading it then fails.
		/// </summary>
		private Settings ImportLoadFile( string dlgTitle )
		{

			OpenFileDialog fd = new OpenFileDialog();
			fd.CheckFileExists = true;
			fd.Multiselect = false;
			fd.ShowReadOnly = false;
			fd.Filter = LinkifyFilter;
			fd.Title = dlgTitle;
			if( fd.ShowDialog( this ) != DialogResult.OK )
				return null;
			m_lastFileName = fd.FileName;
			lblGotoFile.Visible = true;
			try
			{
				Settings r = Settings.Load( fd.FileName );
				// The open edit is written back before the import rebinds the rows.
				SaveChangedSettings();

				return r;
			}
			catch( Exception ex )
			{
				MessageBox.Show( "Cannot import settings\n" + ex.Message );
			}
			return null;
		}

		private void importToolStripMenuItem_Click( object sender, EventArgs e )
		{
			Settings r = ImportLoadFile( "Import from file (replaces all)" );
			if( r != null )
			{
				// The loaded object replaces the edited settings outright; UpdateList rebinds
				// every row to it.
				EditSettings = r;
				UpdateList();
			}
		}

		private void importaddToolStripMenuItem_Click( object sender, EventArgs e )
		{
			Settings r = ImportLoadFile( "Import from file (only add new)" );
			if( r != null )
			{
				// The false flag is the only difference from the merge handler below.
				EditSettings.Merge( r, false );
				UpdateList();
			}
		}

		private void importmergeToolStripMenuItem_Click( object sender, EventArgs e )
		{
			Settings r = ImportLoadFile( "Import from file (overwrites existing)" );
			if( r != null )
			{
				EditSettings.Merge( r, true );
				UpdateList();
			}
		}

		private void aboutToolStripMenuItem_Click( object sender, EventArgs e )
		{
			FormAbout fm = new FormAbout();
			fm.Show( this );
		}

		private void addDefaultsToolStripMenuItem_Click( object sender, EventArgs e )
		{
			// Merges the generated sample set with the same flag as Import (add).
			EditSettings.Merge( Settings.GenerateSample(), false );
			UpdateList();
		}

		private void lblGotoFile_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			if( m_lastFileName != null )
			{
				// Explorer's /select switch opens the containing folder with the file highlighted.
				// The quotes keep paths with spaces intact.
				string parameters = "/select," + '"' + m_lastFileName + '"';
				ProcessStartInfo psi = new ProcessStartInfo( "explorer.exe", parameters );
				psi.UseShellExecute = true;
				Process.Start( psi );
			}
		}

		private void cbBrowseTarget_Click( object sender, EventArgs e )
		{
			OpenFileDialog fd = new OpenFileDialog();
			// CheckFileExists is off so that a name that does not exist yet can still be entered.
			// The dialog starts from the current target text.
			fd.CheckFileExists = false;
			fd.Multiselect = false;
			fd.ShowReadOnly = false;
			fd.Filter = "All files (*.*)|*.*|Executable files (*.exe)|*.exe";
			fd.Title = "Select Target URL / Executable";
			fd.FileName = edExe.Text;
			if( fd.ShowDialog( this ) != DialogResult.OK )
				return;
			edExe.Text = fd.FileName;
		}

		private void enableTestModeToolStripMenuItem_Click( object sender, EventArgs e )
		{
			// These two flags change EditSettings directly rather than through the edit fields,
			// and the menu check mark mirrors the new value.
			EditSettings.TestMode = !EditSettings.TestMode;
			enableTestModeToolStripMenuItem.Checked = EditSettings.TestMode;
		}

		private void shiftForcesConfigDialogToolStripMenuItem_Click( object sender, EventArgs e )
		{
			EditSettings.ShiftForcesConfigMode = !EditSettings.ShiftForcesConfigMode;
			shiftForcesConfigDialogToolStripMenuItem.Checked = EditSettings.ShiftForcesConfigMode;
		}

		private void ddSeparator_SelectedIndexChanged( object sender, EventArgs e )
		{
			UpdateDynamics();
		}

		private void lblGotoUtilityURL_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// An empty or whitespace-only URL does nothing; otherwise the trimmed text is passed
			// to iexplore.exe.
			string URL = edUtilityURL.Text.Trim();
			if (URL == "")
				return;

			ProcessStartInfo psi = new ProcessStartInfo("iexplore.exe", URL);
			psi.UseShellExecute = true;
			Process.Start(psi);
		}

		private void lv_ItemChecked( object sender, ItemCheckedEventArgs e )
		{
			// A check change is written straight to the protocol, without waiting for a save. Rows
			// just added by UpdateList have no Tag yet and are skipped.
			Protocol p = e.Item.Tag as Protocol;
			if( p == null )
				return;

			p.enabled = e.Item.Checked;
		}
	}
}
