/*
 * Runs a restore dialog that lets the user pick which stored parts to restore, offering only those
 * the parent form reports as present through its exceit flags. Confirming copies each checkbox
 * into the parent's Set flags, counts the chosen parts into TotalBackupItem, asks for a yes/no
 * confirmation, appends the listbox messages to a log file named after the backup file, and then
 * calls the parent's Restore. The public f1 field must be assigned before the form loads, because
 * loading and every handler read the parent through it.
 */
namespace BackupUtility
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.IO;
	using System.Text;
	using System.IO.Ports;

	/// <summary>
	/// Summary description for restore.
	/// </summary>
	public partial class restore : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Parent form that supplies the presence flags, the backup file name and the restore
		/// routine, and receives the selection.
		/// </summary>
		public Form1 f1 = null;
		private static FileStream FS_log = null;
		public bool bSaveLog = false;
		public restore()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each part the parent marks absent is unchecked and disabled, and the select-all box is
		/// disabled too. A missing system disk also turns off the option to delete it. The Eboot
		/// and OS box is hidden, but it still takes part in the selection.
		/// </summary>
		private void restore_Load(object sender, EventArgs e)
		{	
			if(f1.modeVP35)
				WindowState = FormWindowState.Maximized;							
			this.Left = f1.Left + 100;
			this.Top = f1.Top + 100;
			chkEbootAndOs.Hide();
			if (!f1.exceitOS)
			{
				chkEbootAndOs.Enabled = false;
				chkAllSystem.Enabled = false;
				chkEbootAndOs.Checked = false;
			}
			if (!f1.exceitReg)
			{
				chkRegistry.Enabled = false;
				chkAllSystem.Enabled = false;
				chkRegistry.Checked = false;
			}
			if (!f1.exceitEEPROM)
			{
				chkEEPORM.Enabled = false;
				chkAllSystem.Enabled = false;
				chkEEPORM.Checked = false;
			}
			if (!f1.exceitSRAM)
			{
				chkSRAM.Enabled = false;
				chkAllSystem.Enabled = false;
				chkSRAM.Checked = false;
			}
			if (!f1.exceitMicroSD)
			{
				chkMicroSD.Enabled = false;
				chkAllSystem.Enabled = false;
				chkMicroSD.Checked = false;
			}
			if(!f1.exceitSystemdisk)
			{
				chkSystem_Disk.Enabled = false;
				chkAllSystem.Enabled = false;
				chkSystem_Disk.Checked = false;
				chkDeleteSystem_Disk.Enabled = false;
				chkDeleteSystem_Disk.Checked = false;
			}
		}
		/// <summary>
		/// Always adds the message to the listbox. Only when bsavelog is true does it append CRLF
		/// and write the message to the log stream.
		/// </summary>
		public void ShowMsg(string Msg, bool bsavelog)
		{
			listBoxSystem.Items.Add(Msg);
			if (bsavelog)
			{
				Msg += "\r\n";
				LogReport_Write(Msg);
			}
		}
		/// <summary>
		/// Writes the text as ASCII bytes. On failure, the error is shown in red with logging off,
		/// so a failed write cannot call itself again.
		/// </summary>
		private void LogReport_Write(string data)
		{
			try
			{
				byte[] buff = System.Text.Encoding.ASCII.GetBytes(data);
				FS_log.Write(buff, 0, buff.Length);
			}
			catch (Exception ex)
			{
				listBoxSystem.ForeColor = System.Drawing.Color.Red;
				ShowMsg(ex.Message, false);
				listBoxSystem.ForeColor = System.Drawing.SystemColors.WindowText;
			}
		}
	
		/// <summary>
		/// The delete-system-disk option sets its flag but does not add to TotalBackupItem.
		/// </summary>
		private void button1_Click_1(object sender, System.EventArgs e)
		{
			f1.TotalBackupItem = 0;
			string strMsgEboot = null,strMsgRegistry = null,strMsgEEPROM = null,strMsgSRAM = null,strMsgSystem_Disk = null,strMsgMicroSD = null;
			if(chkEbootAndOs.Checked == true)
			{
				f1.SetEbootAndOs = true;
				f1.TotalBackupItem++;
				strMsgEboot = "\nEboot and OS";
			}
			else
			{
				f1.SetEbootAndOs = false;
			}
			if(chkRegistry.Checked == true)
			{
				f1.SetRegistry = true;
				f1.TotalBackupItem ++;
				strMsgRegistry = "\nRegistry";
			}
			else
			{
				f1.SetRegistry = false;
			}
			if(chkEEPORM.Checked == true)
			{
				f1.SetEEPROM = true;
				f1.TotalBackupItem ++;
				strMsgEEPROM = "\nEEPORM";
			}
			else
			{
				f1.SetEEPROM = false;
			}
			if(chkSRAM.Checked == true)
			{
				f1.SetSRAM = true;
				f1.TotalBackupItem++;
				strMsgSRAM = "\nSRAM";
			}
			else
			{
				f1.SetSRAM = false;
			}
			if(chkSystem_Disk.Checked == true)
			{
				f1.SetSystem_Disk = true;
				f1.TotalBackupItem++;
				strMsgSystem_Disk = "\nSystem_Disk";
			}
			else
			{
				f1.SetSystem_Disk = false;
			}
			if(chkDeleteSystem_Disk.Checked == true)
			{
				f1.SetDeleteSystem_Disk = true;
			}
			else
			{
				f1.SetDeleteSystem_Disk = false;
			}
			if(chkMicroSD.Checked == true)
			{
				f1.SetMicroSD = true;
				f1.TotalBackupItem++;
				strMsgMicroSD = "\nMicro_SD folder";
			}
			else
			{
				f1.SetMicroSD = false;
			}
			if((f1.SetEbootAndOs == false) &&(f1.SetRegistry == false) && (f1.SetEEPROM == false) && (f1.SetSRAM == false)&& (f1.SetSystem_Disk == false) && (f1.SetMicroSD == false))
			{
				MessageBox.Show("You have not selected any items");			
			}
			else
			{
				DialogResult dr = System.Windows.Forms.DialogResult.Yes;
				// Null item strings concatenate as empty, so only checked items are listed.
				dr = MessageBox.Show("Total number of restore items=" + f1.TotalBackupItem + "\nAre you sure you want to restore there items?"+ strMsgEboot + strMsgRegistry + strMsgEEPROM + strMsgSRAM+ strMsgMicroSD + strMsgSystem_Disk, "Warning !",MessageBoxButtons.YesNo,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);										
				if(dr ==  System.Windows.Forms.DialogResult.Yes)
				{
					// Hides the form, clears every presence flag on the parent and writes the log
					// before Restore runs. The form closes only after Restore returns.
					this.Hide();
					f1.exceitOS=f1.exceitEEPROM=f1.exceitReg = f1.exceitSRAM = f1.exceitSystemdisk=f1.exceitMicroSD=false;
					LoadAllMessagetoFile();
					f1.Restore();
					this.Close();
				}
				else
				{
					// Resets the count so that a later confirmation starts from zero.
					f1.TotalBackupItem = 0;
				}
			}
		}
		public void LoadAllMessagetoFile()
		{
			string FileName;  
			FileName = f1.FileName;
			// For "\Backup\data.bin", i=7 and j=12, so Substring(7,5) gives "\data". The separator
			// is kept and the extension is dropped, which yields "\data_Restore_log.txt" under the
			// current directory.
			int i = FileName.LastIndexOf(Path.DirectorySeparatorChar);
			int j = FileName.LastIndexOf(".");
			j-=i;
			FileName =FileName.Substring(i,j);
			FileStream FS_log = new FileStream(f1.getCurrDir() + FileName + "_Restore_log.txt" , FileMode.Append);
			StreamWriter SR_log = new StreamWriter(FS_log);
			SR_log.WriteLine("===========================Restore message=========================");
			SR_log.WriteLine("---------------------------------------System information--------------------------------------------------");
			SR_log.WriteLine(DateTime.Now.ToString());

			foreach(string item in this.listBoxSystem.Items)
			{
				SR_log.WriteLine(item);
			}
			SR_log.Flush();			
			FS_log.Close();
		}
		/// <summary>
		/// Cancel clears the presence flags and recursively deletes the temporary backup folder
		/// along with its contents.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			this.Close();	
			f1.exceitOS=f1.exceitEEPROM=f1.exceitReg = f1.exceitSRAM = f1.exceitSystemdisk=f1.exceitMicroSD=false;
			System.IO.Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
		}

		/// <summary>
		/// Checking selects every visible item but not the hidden Eboot and OS box. Unchecking
		/// clears all of them, Eboot and OS included.
		/// </summary>
		private void chkAllSystem_CheckStateChanged_1(object sender, System.EventArgs e)
		{
			if(chkAllSystem.Checked == true)
			{
				chkRegistry.Checked = true;
				chkEEPORM.Checked = true;
				chkSRAM.Checked = true;
				chkSystem_Disk.Checked = true;
				chkMicroSD.Checked = true;				
			}
			else 
			{
				chkEbootAndOs.Checked = false;
				chkRegistry.Checked = false;
				chkEEPORM.Checked = false;
				chkSRAM.Checked = false;
				chkSystem_Disk.Checked = false;
				chkAllSystem.Checked = false;				
				chkMicroSD.Checked = false;		
			}		
		}	
		private void btnMoreBackupDataInformation_Click(object sender, System.EventArgs e)
		{
			RFName1 = f1.FileName;
			int i = RFName1.LastIndexOf(Path.DirectorySeparatorChar);
			int j = RFName1.LastIndexOf(".");
			j-=i;
			// With the same example, i=7 and j=5, so Substring(8,4) gives the bare name "data"
			// with no separator or extension. The details dialog reaches it through r1.
			RFName1 = RFName1.Substring(i+1,j-1);
			MoreBackupDataInformation MoreBackupDataInformation1 = new MoreBackupDataInformation();
			MoreBackupDataInformation1.r1 = this;
			MoreBackupDataInformation1.Owner = this;
			MoreBackupDataInformation1.Show();
		}

		private void chkMicroSD_CheckStateChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
