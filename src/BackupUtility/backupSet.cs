/*
 * Collects the items to back up and a note, copies them into the Form1 held in f1 and starts its
 * backup, so f1 must be set before this form loads. The confirm handler zeroes the item count,
 * stores each checkbox as a flag while counting the checked ones, and stops with a message when
 * none are checked.
 */
namespace BackupUtility
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// The items to back up and a note for the backup file.
	/// </summary>
	public partial class backupSet : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

		public Form1 f1 = null;
		public backupSet()
		{
			InitializeComponent();
		}

		private void backupSet_Load(object sender, EventArgs e)
		{
			if(f1.modeVP35)
				WindowState = FormWindowState.Maximized;
			this.Left = f1.Left + 100;
			this.Top = f1.Top + 100;
			chkEbootAndOs.Hide();
			chkEbootAndOs.Checked = false;
		}

		/// <summary>
		/// Passes the value through unchanged and adds one to the total only when it is true.
		/// </summary>
		private bool CountItem(bool itemChecked)
		{
			if(itemChecked)
				f1.TotalBackupItem++;
			return itemChecked;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			f1.TotalBackupItem = 0;
			f1.SetEbootAndOs = CountItem(chkEbootAndOs.Checked);
			f1.SetRegistry = CountItem(chkRegistry.Checked);
			f1.SetEEPROM = CountItem(chkEEPROM.Checked);
			f1.SetSRAM = CountItem(chkSRAM.Checked);
			f1.SetSystem_Disk = CountItem(chkSystem_Disk.Checked);
			f1.SetMicroSD = CountItem(chkMicroSD.Checked);
			if(f1.TotalBackupItem == 0)
			{
				MessageBox.Show("You have not selected any items");
			}
			else
			{
				f1.Note = txtNote.Text;
				this.Hide();
				f1.backup();
				this.Close();
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void chkAllSystem_CheckStateChanged(object sender, System.EventArgs e)
		{
			chkRegistry.Checked = chkEEPROM.Checked = chkSRAM.Checked = chkSystem_Disk.Checked = chkMicroSD.Checked = chkAllSystem.Checked;
		}
	}
}
