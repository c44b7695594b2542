namespace BackupUtility
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// The items to back up and a note for the backup file.
	/// </summary>
	public partial class backupSet : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.CheckBox chkRegistry;
		private System.Windows.Forms.CheckBox chkSystem_Disk;
		private System.Windows.Forms.CheckBox chkEEPROM;
		private System.Windows.Forms.CheckBox chkSRAM;
		private System.Windows.Forms.CheckBox chkAllSystem;
		private System.Windows.Forms.CheckBox chkEbootAndOs;
		private System.Windows.Forms.CheckBox chkMicroSD;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label labNote;
		private System.Windows.Forms.TextBox txtNote;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.chkRegistry = new System.Windows.Forms.CheckBox();
			this.chkSystem_Disk = new System.Windows.Forms.CheckBox();
			this.chkEEPROM = new System.Windows.Forms.CheckBox();
			this.chkSRAM = new System.Windows.Forms.CheckBox();
			this.chkAllSystem = new System.Windows.Forms.CheckBox();
			this.chkEbootAndOs = new System.Windows.Forms.CheckBox();
			this.chkMicroSD = new System.Windows.Forms.CheckBox();
			this.button2 = new System.Windows.Forms.Button();
			this.labNote = new System.Windows.Forms.Label();
			this.txtNote = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(16, 154);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(116, 26);
			this.button1.TabIndex = 21;
			this.button1.Text = "Start backup";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// chkRegistry
			// 
			this.chkRegistry.Checked = true;
			this.chkRegistry.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkRegistry.Location = new System.Drawing.Point(16, 26);
			this.chkRegistry.Name = "chkRegistry";
			this.chkRegistry.Size = new System.Drawing.Size(108, 16);
			this.chkRegistry.TabIndex = 20;
			this.chkRegistry.Text = "Registry";
			// 
			// chkSystem_Disk
			// 
			this.chkSystem_Disk.Checked = true;
			this.chkSystem_Disk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSystem_Disk.Location = new System.Drawing.Point(16, 48);
			this.chkSystem_Disk.Name = "chkSystem_Disk";
			this.chkSystem_Disk.Size = new System.Drawing.Size(108, 18);
			this.chkSystem_Disk.TabIndex = 19;
			this.chkSystem_Disk.Text = "System_Disk";
			// 
			// chkEEPROM
			// 
			this.chkEEPROM.Checked = true;
			this.chkEEPROM.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkEEPROM.Location = new System.Drawing.Point(178, 3);
			this.chkEEPROM.Name = "chkEEPROM";
			this.chkEEPROM.Size = new System.Drawing.Size(93, 17);
			this.chkEEPROM.TabIndex = 18;
			this.chkEEPROM.Text = "EEPROM";
			// 
			// chkSRAM
			// 
			this.chkSRAM.Checked = true;
			this.chkSRAM.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSRAM.Location = new System.Drawing.Point(178, 26);
			this.chkSRAM.Name = "chkSRAM";
			this.chkSRAM.Size = new System.Drawing.Size(108, 16);
			this.chkSRAM.TabIndex = 17;
			this.chkSRAM.Text = "SRAM(512K)";
			// 
			// chkAllSystem
			// 
			this.chkAllSystem.Location = new System.Drawing.Point(178, 48);
			this.chkAllSystem.Name = "chkAllSystem";
			this.chkAllSystem.Size = new System.Drawing.Size(93, 18);
			this.chkAllSystem.TabIndex = 16;
			this.chkAllSystem.Text = "All";
			this.chkAllSystem.CheckStateChanged += new System.EventHandler(this.chkAllSystem_CheckStateChanged);
			// 
			// chkEbootAndOs
			// 
			this.chkEbootAndOs.Enabled = false;
			this.chkEbootAndOs.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.chkEbootAndOs.Location = new System.Drawing.Point(16, 3);
			this.chkEbootAndOs.Name = "chkEbootAndOs";
			this.chkEbootAndOs.Size = new System.Drawing.Size(108, 17);
			this.chkEbootAndOs.TabIndex = 15;
			this.chkEbootAndOs.Text = "Eboot and OS";
			// 
			// chkMicroSD
			// 
			this.chkMicroSD.Checked = true;
			this.chkMicroSD.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkMicroSD.Location = new System.Drawing.Point(16, 72);
			this.chkMicroSD.Name = "chkMicroSD";
			this.chkMicroSD.Size = new System.Drawing.Size(282, 23);
			this.chkMicroSD.TabIndex = 22;
			this.chkMicroSD.Text = "Micro_SD folder in Micro_SD";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(170, 154);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(116, 26);
			this.button2.TabIndex = 25;
			this.button2.Text = "Cancel";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// labNote
			// 
			this.labNote.Location = new System.Drawing.Point(3, 100);
			this.labNote.Name = "labNote";
			this.labNote.Size = new System.Drawing.Size(163, 20);
			this.labNote.Text = "Note:";
			// 
			// txtNote
			// 
			this.txtNote.Location = new System.Drawing.Point(3, 122);
			this.txtNote.Name = "txtNote";
			this.txtNote.Size = new System.Drawing.Size(317, 21);
			this.txtNote.TabIndex = 23;
			// 
			// backupSet
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(323, 190);
			this.ControlBox = false;
			this.Controls.Add(this.txtNote);
			this.Controls.Add(this.labNote);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.chkMicroSD);
			this.Controls.Add(this.chkRegistry);
			this.Controls.Add(this.chkSystem_Disk);
			this.Controls.Add(this.chkEEPROM);
			this.Controls.Add(this.chkSRAM);
			this.Controls.Add(this.chkAllSystem);
			this.Controls.Add(this.chkEbootAndOs);
			this.Name = "backupSet";
			this.Text = "Backup";
			this.Load += new System.EventHandler(this.backupSet_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
