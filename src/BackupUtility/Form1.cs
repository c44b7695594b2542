/*
 * Backs up and restores a device's settings and memory from one form. A backup writes device facts
 * and settings into backup.ini inside \Micro_SD\BackupFileTemp, then dumps each selected item into
 * that folder: the registry through Regedit.dll, EEPROM and SRAM pages through Memory calls, and
 * copies of the Micro_SD and system_disk folders. It then packs the folder into a .wpb zip and
 * deletes it. A restore happens in two stages: menuRestore_Click extracts only backup.ini into
 * \Micro_SD\BackupFileTemp1, then Restore() checks platform, OS version and language against the
 * device, extracts the selected entries and writes each item back. The public Set* flags choose
 * the items, while ShowMsg and ShowProgress carry status to the list box, progress bar and
 * optional log stream.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using PACNET;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using Ionic.Zip;
using System.Reflection;

namespace BackupUtility
{
	/// <summary>
	/// The backupSet and restore forms get this instance through their f1 field. Its public Set*
	/// flags, TotalBackupItem and Note are the shared state that backup() and Restore() read.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Every ShowMsg line lands in this list, and LoadAllMessagetoFile later appends all its
		/// items to the log text file.
		/// </summary>
		public System.Windows.Forms.ListBox lbMsg1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuBackupSet;
		private System.Windows.Forms.MenuItem menuRestore;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.Label labShowProgress;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Item selectors read by backup() and Restore(); each true flag adds one step. Restore()
		/// may switch SetEbootAndOs off, and SetRegistry on or off, after its warning dialogs.
		/// </summary>
		public bool SetEbootAndOs = false;
		public bool SetRegistry = false;
		public bool SetEEPROM = false;
		public bool SetSRAM = false;
		public bool SetSystem_Disk = false;
		/// <summary>
		/// When true, Restore() empties the System_Disk folder before extracting it; otherwise
		/// extracted files overwrite in place and files absent from the archive stay.
		/// </summary>
		public bool SetDeleteSystem_Disk = false;
		public bool SetMicroSD = false;
		public bool modeVP35=false;

		/// <summary>
		/// Written as Note= in backup.ini and shown back as Annotation when a backup file is opened
		/// for restore.
		/// </summary>
		public string Note=null;

		/// <summary>
		/// backup all the items
		/// </summary>
		public int TotalBackupItem = 0;


		/// <summary>  
		/// for backing up log
		/// </summary>
		public String BackupFileName = null;
		/// <summary>
		/// Passed to nearly every ShowMsg call; when true the message is also appended to the
		/// FS_log stream, and a failed write is reported in the list box.
		/// </summary>
		public bool bSaveLog = false;
		/// <summary>
		/// Holds the latest "(n/total)" status line built in backup() and Restore() before it is
		/// shown.
		/// </summary>
		private string msg = null;
		/// <summary>
		/// Holds the last moduletype() result; each call overwrites it.
		/// </summary>
		private string msg1 = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Toggled by each ShowProgress call, so successive updates alternate the percentage label
		/// between white and red backgrounds.
		/// </summary>
		private bool flag = true;
		/// <summary>
		/// Set true by menuRestore_Click when the chosen archive has the matching entry
		/// (BackupNK32MB.bin, EEPROM.byte, Reg.reg, SRAM.byte, or names starting "System" or
		/// "Micro_"); the shown code only ever sets them to true.
		/// </summary>
		public bool exceitOS = false;
		public bool exceitEEPROM = false;
		public bool exceitReg = false;
		public bool exceitSRAM = false;
		public bool exceitSystemdisk = false;
		public bool exceitMicroSD = false;
		//================
		[DllImport("coredll.dll")]
		private static extern uint GetModuleFileName(IntPtr hModule,[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.Text.StringBuilder lpFileName,int nSize);

        /// <summary>
        /// BackUpRegistry passes an empty subkey, the target .reg path and ShowProgress as the
        /// callback.
        /// </summary>
        [DllImport("Regedit.dll")]
        public static extern bool _export_regall(string subkey, string FilePath, PAC_CALLBACK_FUNC f);

        /// <summary>
        /// Takes a full key path with the hive name in front, as ClearRegistry builds it, e.g.
        /// "HKEY_CURRENT_USER\\" + name.
        /// </summary>
        [DllImport("Regedit.dll")]
        public static extern int pac_RegDeleteKey(string lpValueName);

		[DllImport("Regedit.dll")]
		public static extern int pac_RegDeleteValue(string lpValueName);

        /// <summary>
        /// RestoreRegistry calls it with the extracted Reg.reg path, the clone flag, UpdateOS false
        /// and ShowProgress as the callback.
        /// </summary>
        [DllImport("Regedit.dll")]
		public static extern bool _import_regNoBuiltIn(string fn, bool clone, bool UpdateOS, PAC_CALLBACK_FUNC f);

		/// <summary>
		/// ClearRegistry passes the Hnd value read from a Drivers\Active entry.
		/// </summary>
		[DllImport("Coredll.Dll")]
		public static extern bool DeactivateDevice(IntPtr hDevice);

		[System.Runtime.InteropServices.DllImport("advapi32.dll")]
		public static extern int RegDeleteValue(int hKey, string lpValueName);

		/// <summary>
		/// SRAMConfig passes the address of a local; the uint* parameter is why the declaration and
		/// its caller are unsafe.
		/// </summary>
		[DllImport("XPAC_Utility1.dll", EntryPoint = "_pac_get_program_info")]
		public static unsafe extern bool GetProgramInformation( uint PageSize, uint* pRamUsed);
		/// <summary>
		/// All five values come back through ref parameters; SRAMConfig multiplies the page counts
		/// by PageSize.
		/// </summary>
		[DllImport("XPAC_Utility1.dll", EntryPoint = "_pac_get_memory_info")]
		public static  extern bool GetMemoryInfo(ref uint PageSize, ref uint TotPages, ref uint StoreUsed, ref uint RamUsed, ref uint StorePages);
		/// <summary>
		/// ShowProgress and Showstatus both fit this int-in, int-out shape, so they can be handed
		/// to the native registry calls as callbacks.
		/// </summary>
		public delegate int PAC_CALLBACK_FUNC(int a);
		/// <summary>
		/// Path of the .wpb picked in menuRestore_Click. Restore() reopens the archive from it and
		/// builds the restore log name from it, so it must be set before Restore() runs.
		/// </summary>
		public string FileName = null;
		bool NoOverVersion = false;

		public Form1()
		{
			InitializeComponent();
		}

		private void EbootAndOs_CheckStateChanged(object sender, EventArgs e)
		{
		}

		private void menuAbout_Click(object sender, EventArgs e)
		{
			About aboutwindow = new About();
			aboutwindow.Owner = this;
			aboutwindow.Show();
			aboutwindow.Left = this.Left + 20;
			aboutwindow.Top = this.Top + 20;
		}

		/// <summary>
		/// Appends the assembly version in brackets to the title, and hides the progress panel and
		/// the extra button until later code shows them.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			this.Text = this.Text + " [" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "]";
			panel1.Hide();
            button1.Hide();
		}

		#region Initialize
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the menu (Backup, Restore, Help/About), a message list that fills the form, and a
		/// bottom-docked panel. In that panel the progress bar fills the space left of a 48-pixel
		/// percentage label.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbMsg1 = new System.Windows.Forms.ListBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuBackupSet = new System.Windows.Forms.MenuItem();
			this.menuRestore = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.labShowProgress = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this.button1 = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbMsg1
			// 
			this.lbMsg1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbMsg1.Location = new System.Drawing.Point(0, 0);
			this.lbMsg1.Name = "lbMsg1";
			this.lbMsg1.Size = new System.Drawing.Size(403, 322);
			this.lbMsg1.TabIndex = 32;
			this.lbMsg1.SelectedIndexChanged += new EventHandler(lbMsg1_SelectedIndexChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuBackupSet);
			this.mainMenu1.MenuItems.Add(this.menuRestore);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuBackupSet
			// 
			this.menuBackupSet.Text = "Backup";
			this.menuBackupSet.Click += new EventHandler(menuBackupSet_Click);
			// 
			// menuRestore
			// 
			this.menuRestore.Text = "Restore";
			this.menuRestore.Click += new EventHandler(menuRestore_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuAbout);
			this.menuItem2.Text = "Help";
			// 
			// menuAbout
			// 
			this.menuAbout.Text = "About";
			this.menuAbout.Click += new EventHandler(menuAbout_Click);
			// 
			// labShowProgress
			// 
			this.labShowProgress.Dock = System.Windows.Forms.DockStyle.Right;
			this.labShowProgress.Location = new System.Drawing.Point(355, 0);
			this.labShowProgress.Name = "labShowProgress";
			this.labShowProgress.Size = new System.Drawing.Size(48, 23);
			this.labShowProgress.Text = "0%";
			this.labShowProgress.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labShowProgress.ParentChanged += new EventHandler(labShowProgress_ParentChanged);
			// 
			// progressBar1
			// 
			this.progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar1.Location = new System.Drawing.Point(0, 0);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(355, 23);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.progressBar1);
			this.panel1.Controls.Add(this.labShowProgress);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 314);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(403, 23);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(254, 250);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(135, 37);
			this.button1.TabIndex = 33;
			this.button1.Text = "button1";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(403, 337);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lbMsg1);
			this.Location = new System.Drawing.Point(30, 30);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "Backup Utility";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The archive and log names are fixed here from the platform string and the click time,
		/// e.g. "WP-842x-" followed by the GetNowTime stamp. Every later use in backup() reuses
		/// this name until the menu is clicked again.
		/// </summary>
		private void menuBackupSet_Click(object sender, EventArgs e)
		{
			BackupFileName = moduletype() + "-" + GetNowTime();

			backupSet f2 = new backupSet();
			f2.f1 = this;
			f2.Owner = this;
			f2.Show();
		}

		/// <summary>
		/// Adds the line to the list box first. When bsavelog is true it also appends CRLF and
		/// writes the line to the log stream; the list box copy is what LoadAllMessagetoFile saves.
		/// </summary>
		public void ShowMsg(string Msg, bool bsavelog)
		{
			this.lbMsg1.Items.Add(Msg);
			if (bsavelog)
			{
				Msg += "\r\n";
				LogReport_Write(Msg);
			}
		}

		//for debug msg
		static FileStream FS_log = null;

		/// <summary>
		/// Encodes as ASCII, so non-ASCII characters such as the Russian or Chinese language names
		/// become '?'. Any failure, including FS_log being null, is shown in the list box with
		/// bsavelog false, so reporting the error cannot re-enter this method.
		/// </summary>
		private void LogReport_Write(string data)
		{
			try
			{
				byte[] b = System.Text.Encoding.ASCII.GetBytes(data);
				FS_log.Write(b, 0, b.Length);
			}
			catch (System.Exception e)
			{
				this.lbMsg1.ForeColor = Color.Red;
				this.ShowMsg(e.Message, false);
				this.lbMsg1.ForeColor = SystemColors.WindowText;
			}
		}

		/// <summary>
		/// Calls GetModuleFileName with a null module handle, which yields the running executable's
		/// path, into a 256-character buffer. Returns that path's directory, or "" when the call
		/// reports zero characters; log files are placed here.
		/// </summary>
		public string getCurrDir()
		{
			string modulePath = "";
			System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder(256);
			if (GetModuleFileName(IntPtr.Zero, pathBuilder, pathBuilder.Capacity) != 0)
				modulePath = pathBuilder.ToString();
			else
				return "";
			return Path.GetDirectoryName(modulePath);
		}

		/// <summary>
		/// Builds a year-month-day-hour-minute stamp joined by '-', zero-padding each part below
		/// 10: month 3 becomes "03" and minute 7 becomes "07".
		/// </summary>
		private string GetNowTime()
		{
			string Month = (DateTime.Now.Month > 9) ? DateTime.Now.Month.ToString() : "0" + DateTime.Now.Month.ToString();
			string Day = (DateTime.Now.Day > 9) ? DateTime.Now.Day.ToString() : "0" + DateTime.Now.Day.ToString();
			string Hour = (DateTime.Now.Hour > 9) ? DateTime.Now.Hour.ToString() : "0" + DateTime.Now.Hour.ToString();
			string Minute = (DateTime.Now.Minute > 9) ? DateTime.Now.Minute.ToString() : "0" + DateTime.Now.Minute.ToString();
			string NowTime;
			NowTime = DateTime.Now.Year.ToString() + '-' + Month + '-' + Day + '-' + Hour + '-' + Minute;
			return NowTime;
		}

		public int OSvalue(bool i)
		{
			string OsVerion=null;
			int valueOs = 0;
			if (i && System.IO.File.Exists(@"\Micro_SD\BackupFileTemp1\backup.ini"))
			{
				string s = null;

				TIniFile Inif = null;
				Inif = new TIniFile(@"\Micro_SD\BackupFileTemp1\backup.ini");
				s = Inif.ReadString("OS", "OSVersion", "false");
				// If the ini has no OSVersion key, OsVerion stays null and the first Substring
				// below throws NullReferenceException.
				if (s != "false")
				{
					OsVerion = s;
				}
			}
			else
			{
				OsVerion = PACNET.Sys.GetOSVersion();
			}

            valueOs = Convert.ToInt32(OsVerion.Substring(0, 1)) * 1000;
            valueOs += Convert.ToInt32(OsVerion.Substring(2, 1)) * 100;
            valueOs += Convert.ToInt32(OsVerion.Substring(4, 1)) * 10;
            valueOs += Convert.ToInt32(OsVerion.Substring(6, 1));
            return valueOs;
		}



		public void BackUpRegistry(string targetPath)
		{
			_export_regall("", targetPath, ShowProgress);
		}
        /// <summary>
        /// Dumps the EEPROM page by page, 256 bytes per page, into a newly created file. That is 64
        /// pages (16384 bytes) normally, or 256 pages (65536 bytes) when the hardware id contains
        /// "WP5". File order follows p, so RestoreEEPROM must map each page back to the same
        /// address.
        /// </summary>
        public void BackUpEEPROM(string FilePath)
        {
			FileStream fs = new FileStream(FilePath, FileMode.Create);
            byte[] buf = new byte[256];
            Memory.EnableEEPROM(true);
            int i = 0;

			int maxpage = 64;
			bool XWBoard = false;
			// "WP5" anywhere in the hardware id selects the board layout with four times as many
			// pages and a different address map.
			if (HardwareID().IndexOf("WP5") > -1)
			{
				XWBoard = true;
				maxpage = 256;
			}

            for (int p = 0; p < maxpage; p+=1)
            {
				// The address is p * 0x100 + i. In the WP5 layout, pages 0-31 sit 0x20000 higher
				// (page 5 goes to 0x20500) and pages 32-255 sit 0x2000 lower (page 32 goes to
				// 0x0000, page 255 to 0xDF00). Otherwise pages 0-31 map directly and pages 32-63
				// move up by 0x20000 (page 40 goes to 0x22800). i keeps 0x20000 once set, because
				// p only rises.
				if (XWBoard)
				{
					if (p < 32)
						i = 0x20000;
					else
						i = -0x2000;
				}
				else
				{
					if (p > 31)
					{
						i = 0x20000;
					}
				}

                Memory.ReadMemory((uint)(p * 0x100 + i), buf, 0x100, 1);
                for (int k = 0; k < buf.Length; k++)
                    fs.WriteByte(buf[k]);

				// Progress tops out below 100 here, since p stops one short of maxpage: 63*100/64
				// = 98.
				ShowProgress(p * 100 / maxpage);

            }
            fs.Seek(0, SeekOrigin.Begin);
            fs.Close();
        }

		/// <summary>
		/// Logs, lets the UI repaint, then runs the shared SRAM routine in mode 0 (memory to file).
		/// </summary>
		public void BackUpSRAM(string targetPath)
		{
			ShowMsg("BackUp the SRAM......", bSaveLog);
			Application.DoEvents();
			BackupSRAM(targetPath, 0);
		}

		/// <summary>
		/// One routine serves both directions. Mode 0 creates the file and copies memory into it;
		/// mode 1 opens an existing file and copies it into memory. The layout is 32 pages from
		/// 0x1000000 followed by 480 pages from address 0: 512 pages of 256 bytes, 131072 bytes in
		/// that order. Both modes must walk the same sequence for a restore to land where the
		/// backup came from.
		/// </summary>
		public void BackupSRAM(string Filename, int mode)
		{
			FileStream fs;
			if (mode == 1)
				fs = new FileStream(Filename, FileMode.Open);
			else
				fs = new FileStream(Filename, FileMode.Create);

			byte[] d1 = new byte[256];
			int i;
			int j;
			for (i = 0; i < 32; i++)
			{
				if (mode == 0)
				{
					Memory.ReadMemory((uint)(256 * i + 0x1000000), d1, (uint)d1.Length, 0);
					for (j = 0; j < d1.Length; j++)
					{
						fs.WriteByte(d1[j]);
					}
				}
				else if (mode == 1)
				{
					for (j = 0; j < 256; j++)
					{
						// Past the end of the file ReadByte returns -1, and the byte cast turns
						// that into 0xFF, so a short file writes 0xFF bytes for the part it lacks.
						d1[j] = (byte)fs.ReadByte();
					}
					Memory.WriteMemory((uint)(256 * i + 0x1000000), d1, (uint)d1.Length, 0);
				}
				// i*100/32 + 1 runs from 1 to 97 in this block. The second block restarts at 1 and
				// reaches 100 at i = 479 (47900/480 = 99, plus 1).
				ShowProgress(i * 100 / 32 + 1);
			}

			for (i = 0; i < 480; i++)
			{
				if (mode == 0)
				{
					Memory.ReadMemory((uint)(256 * i), d1, (uint)d1.Length, 0);
					for (j = 0; j < d1.Length; j++)
					{
						fs.WriteByte(d1[j]);
					}
				}
				else if (mode == 1)
				{
					for (j = 0; j < 256; j++)
					{
						d1[j] = (byte)fs.ReadByte();
					}
					Memory.WriteMemory((uint)(256 * i), d1, (uint)d1.Length, 0);
				}
				ShowProgress(i * 100 / 480 + 1);
			}

			fs.Close();
		}

		/// <summary>
		/// Copies a folder's files, then, when copySubDirs is true, its first-level subfolders.
		/// Subfolders whose names begin with "Documents and Settings", "default", "Default" or
		/// "Windows" are left out; deeper levels go through DirectoryCopy2, which has no such
		/// exclusion. Throws DirectoryNotFoundException when the source is absent.
		/// </summary>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{

			DirectoryInfo dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			// Get the subdirectories for the specified directory.
			DirectoryInfo[] dirs = dir.GetDirectories();

			// If the destination directory doesn't exist, create it. 
			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string temppath = Path.Combine(destDirName, file.Name);
				// With overwrite false, CopyTo throws IOException when a same-named file already
				// exists at the target, which ends the whole copy and reaches the caller.
				file.CopyTo(temppath, false);
			}

			// If copying subdirectories, copy them and their contents to new location. 
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					if ((subdir.Name.IndexOf("Documents and Settings") == 0) ||
						(subdir.Name.IndexOf("default") == 0) ||
						(subdir.Name.IndexOf("Default") == 0) ||
						(subdir.Name.IndexOf("Windows") == 0))
					{
					}
					else
					{
						string temppath = Path.Combine(destDirName, subdir.Name);
						DirectoryCopy2(subdir.FullName, temppath, copySubDirs);
					}
				}
			}
		}
		/// <summary>
		/// Same recursive copy without exclusions: names on the skip list are only written to the
		/// console, then copied like any other folder.
		/// </summary>
		public static void DirectoryCopy2(string sourceDirName, string destDirName, bool copySubDirs)
		{

			DirectoryInfo dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			// Get the subdirectories for the specified directory.
			DirectoryInfo[] dirs = dir.GetDirectories();

			// If the destination directory doesn't exist, create it. 
			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string temppath = Path.Combine(destDirName, file.Name);
				file.CopyTo(temppath, false);
			}

			// If copying subdirectories, copy them and their contents to new location. 
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					if ((subdir.Name.IndexOf("Documents and Settings")==0)||
						(subdir.Name.IndexOf("default")==0) ||
						(subdir.Name.IndexOf("Default")==0) ||
						(subdir.Name.IndexOf("Windows") == 0))
					{
						Console.WriteLine(subdir.Name);
					}

					string temppath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy2(subdir.FullName, temppath, copySubDirs);
					
				}
			}
		}

		/// <summary>
		/// Copies \system_disk into the given folder, with a trailing backslash added. The names
		/// skipped by DirectoryCopy are left out at the top level only. A missing source is
		/// reported in the list box instead of throwing.
		/// </summary>
		public void BackUpSystem_Disk(string targetPath1)
		{

			if (System.IO.Directory.Exists(@"\system_disk"))
			{
				string sourcePath = @"\system_disk";
				string targetPath = targetPath1 + @"\";

				DirectoryCopy(sourcePath, targetPath, true);
			}
			else
			{
				ShowMsg("Backing up the system_disk folder fail, because the system_disk folder does not exist.", false);
			}

		}

		/// <summary>
		/// Copies only the top-level files of \Micro_SD\Micro_SD into sPath\Micro_SD, overwriting
		/// existing ones; subfolders are not copied. The Micro_SD folder inside the staging area is
		/// what later gives archive entries the "Micro_" prefix that menuRestore_Click and
		/// Restore() look for.
		/// </summary>
		public void BackUpMicroSD(string sPath)
		{
			// To copy a file to another location and 
			// overwrite the destination file if it already exists.

			if (System.IO.Directory.Exists(@"\Micro_SD\Micro_SD"))
			{
				string fileName = "test.txt";
				string sourcePath = @"\Micro_SD\Micro_SD";
				string targetPath = sPath + @"\Micro_SD";

				string destFile = "";

				//Create the target folder if it does not exist.
				if (!System.IO.Directory.Exists(targetPath))
				{
					System.IO.Directory.CreateDirectory(targetPath);
				}

				// To copy all the files in one directory to another directory. 
				// Get the files in the source directory and copy to dest directory.       
				if (System.IO.Directory.Exists(sourcePath))
				{
					string[] files = System.IO.Directory.GetFiles(sourcePath);
					foreach (string s in files)
					{
						fileName = System.IO.Path.GetFileName(s);
						destFile = System.IO.Path.Combine(targetPath, fileName);
						System.IO.File.Copy(s, destFile, true);
					}
				}
				else
				{
					Console.WriteLine("Source path does not exist!");
				}
			}
			else
			{
				ShowMsg("Backing up the Micro_SD folder fail, because the Micro_SD folder does not exist.", false);
			}

		}

		public void RestoreEbootAndOs(string targetPath)
		{
		}

		public void BackUpEbootAndOs(string targetPath)
		{
			string hwid = HardwareID();
			//New Model will add here
			if ((OSvalue(false) >= 1600 && hwid.Substring(0, 6) == "WP8X4X") ||
				(OSvalue(false) >= 1300 && hwid.Substring(0, 5) == "MQ200") ||
				(OSvalue(false) >= 2200 && hwid.Substring(0, 4) == "VP57"))
			{
			}
			else
			{
			}
		}

		/// <summary>
		/// Maps phase codes 0 to 3 to status lines; any other code prints nothing. It returns 0 in
		/// every case.
		/// </summary>
		public int Showstatus(int a)
		{
			if (a == 0)
				ShowMsg("Backing up OS and Eboot......", bSaveLog);
			if (a == 1)
				ShowMsg("To confirm the backup file and OS data is agreement.....", bSaveLog);
			if (a == 2)
				ShowMsg("Restoring eboot, please do not turn off the power.....", bSaveLog);
			if (a == 3)
				ShowMsg("Restoring OS.....", bSaveLog);
			return 0;
		}

		/// <summary>
		/// Pumps pending UI messages, then sets the bar and the "n%" label. The bar keeps the
		/// default range of 0 to 100, and setting Value outside it throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public int ShowProgress(int a)
		{
			Application.DoEvents();
			this.progressBar1.Value = a;
			this.labShowProgress.Text = a.ToString() + "%";
			if (flag)
			{
				labShowProgress.BackColor = Color.White;
				flag = false;
			}
			else
			{
				labShowProgress.BackColor = Color.Red;
				flag = true;
			}
			return 0;
		}

		/// <summary>
		/// Clears the registry with ClearRegistry, then imports the file, in that order so the
		/// import lands on a pruned tree. Any exception is shown in a message box and rethrown, and
		/// Restore() turns it into its "fail" line.
		/// </summary>
		public void RestoreRegistry(string targetPath, bool clone)
		{

			try
			{
				ShowMsg("Start Restoring", bSaveLog);
				Application.DoEvents();
				bool UpdateOS = false;

				ShowMsg("Clearing the Registry......", bSaveLog);
				ClearRegistry();

				ShowMsg("Restoring the Registry......", bSaveLog);
				_import_regNoBuiltIn(targetPath, clone, UpdateOS, ShowProgress);
			}
			catch (System.Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message);
				throw;
			}

		}

		/// <summary>
		/// Reads the whole file into memory first, closes it, and only then enables the EEPROM and
		/// writes page by page. The page count (64, or 256 for "WP5" ids) and the page-to-address
		/// map are the same as in BackUpEEPROM.
		/// </summary>
		public void RestoreEEPROM(string targetPath, bool clone)
		{
			ShowMsg("Restoring the EEPROM....clone:"+clone.ToString(), bSaveLog);
			Application.DoEvents();
			int startpage = 0;
			int maxpage = 64;

			FileStream fs = new FileStream(targetPath, FileMode.Open);

			// Sized for the larger layout of 256 pages; the 64-page layout uses only its first 64
			// rows.
			byte[,] d = new byte[256, 256];
			byte[] b = new byte[256];
			int offset = 0;
			int i = 0;

			bool XWBoard = false;
			if (HardwareID().IndexOf("WP5") > -1)
			{
				XWBoard = true;
				maxpage = 256;
			}
			for(int j = 0; j < maxpage; j++)
			{
				for (i = 0; i < 256; i++)
				{
					d[j, i] = (byte)fs.ReadByte();
				}
				ShowProgress(j * 100 / maxpage+1);
            }
			fs.Close();




			Memory.EnableEEPROM(true);
			for (int p = startpage; p < (startpage+maxpage); p+=1)
			{

				if (XWBoard)
				{
					if (p < 32)
						offset = 0x20000;
					else
						offset = -0x2000;
					// When cloning (the device serial differs from the backup's), three pages are
					// skipped in each layout, so the target keeps its own bytes there. A skipped
					// page also skips its progress update.
					if (clone == true)
					{
						if (p == 35 || p == 24 || p == 19)//skip calinbration data for OS 1.0.0.9
						{
							continue;
						}
					}
					if (p < maxpage)
					{

						for (i = 0; i < 256; i++)
						{
							b[i] = d[p, i];
						}

						Memory.WriteMemory((uint)((p * 0x100) + offset), b, (uint)b.Length, 1);
					}

				}
				else
				{

					if (p > 31)
					{
						offset = 0x20000;
					}
					if (clone == true)
					{
						if (p == 3 || p == 56 || p == 51)//skip calinbration data for OS 1.0.0.9
						{
							continue;
						}
					}
					if (p < maxpage)
					{

						for (i = 0; i < 256; i++)
						{
							b[i] = d[p, i];
						}

						Memory.WriteMemory((uint)((p * 0x100) + offset), b, (uint)b.Length, 1);
					}
				}
                ShowProgress(p * 100 / maxpage+1);
            }
		}

		/// <summary>
		/// Uses the same routine as the backup in mode 1, so the file must hold the 512 pages in
		/// the backup's order.
		/// </summary>
		public void RestoreSRAM(string targetPath)
		{
			ShowMsg("Restoring the SRAM......", bSaveLog);
			Application.DoEvents();
			BackupSRAM(targetPath, 1);
		}

		#region Backup
		/// <summary>
		/// Runs one whole backup. It asks for a destination, writes device facts and settings to
		/// backup.ini in \Micro_SD\BackupFileTemp, and dumps each selected item into that folder.
		/// It then zips the folder to &lt;folder&gt;\Backup\&lt;BackupFileName&gt;.wpb, deletes it,
		/// and appends the message list to a log beside the executable. The close box is off for
		/// the duration and turned back on at each exit; the catch also closes the ini writer and
		/// removes the staging folder.
		/// </summary>
		public void backup()
		{
			StreamWriter sw2 = null;
			try
			{
				this.ControlBox = false;
				this.lbMsg1.Items.Clear();
				string folder = null;
				FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
				if (folderBrowser.ShowDialog() == DialogResult.OK)
				{
					// An empty selected path is taken as the root folder "\".
					if (folderBrowser.SelectedPath == "")
						folder = @"\";
					else
						folder = folderBrowser.SelectedPath;
				}
				else
				{
					this.ControlBox = true;
					return;
				}
				// Items are staged on the card and the whole folder is added to the zip at its
				// root. Entry names are therefore relative to this folder: backup.ini, Reg.reg,
				// EEPROM.byte, SRAM.byte, Micro_SD/... and System_Disk/....
				string backupData = @"\Micro_SD\BackupFileTemp";
				System.IO.Directory.CreateDirectory(@"\Micro_SD\BackupFileTemp");

				// A failure to create the Backup folder is only shown. The run continues, and if
				// the folder is still absent, the later zip Save throws into the outer catch.
				try
				{
					//Folder must exist before creating the file 
					if (!Directory.Exists(folder + @"\Backup"))
					{
						System.IO.Directory.CreateDirectory(folder + @"\Backup");
					}
				}
				catch (System.Exception e)
				{
					System.Windows.Forms.MessageBox.Show(e.Message);
				}


				//save old settings in backup.ini
				FileStream fs2 = new FileStream(backupData + @"\backup.ini", FileMode.Create);
				// The writer stays open while the items are backed up, so the Registry and
				// System_Disk sections can be appended after those steps.
				sw2 = new StreamWriter(fs2);
				sw2.WriteLine("[Note]");
				sw2.WriteLine("Note=" + Note);

				sw2.WriteLine("[BackUpDataPath]");
				sw2.WriteLine("Path=" + backupData + @"\");

				// The language is saved as a name, not a number. CurLang is matched against known
				// ids (0x409 English, 0x419 Russian, 0x407 German and so on), and anything else
				// becomes "unknow". Restore() maps the names back to decimal ids for comparison,
				// e.g. "Español" becomes 3082 = 0x0C0A.
				uint curLanguage = PAC_Reg.RegGetDWORD("HKEY_CURRENT_USER\\MUI\\CurLang");
				if (curLanguage == 0x00000409)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=English");
				}
				else if (curLanguage == 0x00000419)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=Русский");
				}
				else if (curLanguage == 0x00000407)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=Deutsch");
				}
				else if (curLanguage == 0x0000040c)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=Français");
				}
				else if (curLanguage == 0x00000410)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=Italiano");
				}
				else if (curLanguage == 0x00000C0A)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=Español");
				}
				else if (curLanguage == 0x00000404)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=中文");
				}
				else if (curLanguage == 0x00000804)
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=简体中文");
				}
				else
				{
					sw2.WriteLine("[MUI]");
					sw2.WriteLine("Language=unknow");
				}


				// Identity section. Restore() later compares SN to choose clone mode, Platform to
				// allow the restore at all, and OSVersion to decide on warnings. MAC2 is not
				// written for VP57 and VP35 ids.
				sw2.WriteLine("[OS]");
				sw2.WriteLine("SN=" + Sys.GetSerialNumber());
				sw2.WriteLine("Platform=" + moduletype());
				sw2.WriteLine("OSVersion=" + Sys.GetOSVersion());
				sw2.WriteLine("CPUVersion=" + Sys.GetCPUVersion());
				sw2.WriteLine("BPVersion=" + Sys.GetBackplaneID());
				sw2.WriteLine("MAC1 address=" + Sys.GetMacAddress(1), bSaveLog);
				if (HardwareID().Substring(0, 4) != "VP57" && HardwareID().Substring(0, 4) != "VP35")
				{
					sw2.WriteLine("MAC2 address=" + Sys.GetMacAddress(2), bSaveLog);
				}


				sw2.WriteLine("[SystemSetting]");


				// HardwareID() yields six characters when read from MODULETYPE, otherwise "MQ200"
				// or "C270W", so the Substring(0, 4) tests below have enough characters.
				string hwid = HardwareID();
				// Display resolution comes from one of two display-driver key sets depending on
				// the id; other ids write no DisplayResdution line.
				if (hwid == "MQ200")
				{
					sw2.WriteLine("DisplayResdution=" + GetReg("HKEY_LOCAL_MACHINE\\Drivers\\Display\\MQ200\\CxScreen") + "x" + GetReg("HKEY_LOCAL_MACHINE\\Drivers\\Display\\MQ200\\CyScreen"));
				}
				else if (hwid == "C270W" || hwid.Substring(0, 4) == "VP57" || hwid.Substring(0, 4) == "VP35" || (hwid.Length >= 6 && hwid.IndexOf("WP8X4X", 0, 6) == 0) || hwid.IndexOf("WP5XXX", 0, 6) == 0)
				{
					sw2.WriteLine("DisplayResdution=" + GetReg("HKEY_LOCAL_MACHINE\\Drivers\\Display\\Intel\\CxScreen") + "x" + GetReg("HKEY_LOCAL_MACHINE\\Drivers\\Display\\Intel\\CyScreen"));
				}

				// Each ON/OFF flag below is ON only when the DWORD equals exactly 1; any other
				// value writes OFF.
				if (GetReg("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Shell\\AutoHide\\Default") == 1)
					sw2.WriteLine("TaskBarHide=ON");
				else
					sw2.WriteLine("TaskBarHide=OFF");

				if (GetReg("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Shell\\OnTop\\Default") == 1)
					sw2.WriteLine("TaskBarOnTop=ON");
				else
					sw2.WriteLine("TaskBarOnTop=OFF");


				// String values come from GetReg(name, 64), which returns a 256-character buffer;
				// its content is written as it stands.
				sw2.WriteLine("HTTPDocumentRootDirectory=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\HTTPD\\VROOTS\\/\\Default", 64));

				// With DHCP on, only the flag is saved. The static address, mask, gateway and DNS
				// are written only when DHCP is off, and LAN2 follows the same rule.
				if (GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN1\\Parms\\TcpIp\\EnableDHCP") == 1)
				{
					sw2.WriteLine("[EthernetSettingLAN1]");
					sw2.WriteLine("LAN1DHCP=ON");
				}
				else
				{
					sw2.WriteLine("[EthernetSettingLAN1]");
					sw2.WriteLine("LAN1DHCP=OFF");
					sw2.WriteLine("LAN1Ip=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN1\\Parms\\TcpIp\\IpAddress", 64));
					sw2.WriteLine("LAN1mask=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN1\\Parms\\TcpIp\\Subnetmask", 64));
					sw2.WriteLine("LAN1Gateway=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN1\\Parms\\TcpIp\\DefaultGateway", 64));
					sw2.WriteLine("LAN1DNS=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN1\\Parms\\TcpIp\\DNS", 64));
				}

				if (GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN2\\Parms\\TcpIp\\EnableDHCP") == 1)
				{
					sw2.WriteLine("[EthernetSettingLAN2]");
					sw2.WriteLine("LAN2DHCP=ON");
				}
				else
				{
					sw2.WriteLine("[EthernetSettingLAN2]");
					sw2.WriteLine("LAN2DHCP=OFF");
					sw2.WriteLine("LAN2Ip=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN2\\Parms\\TcpIp\\IpAddress", 64));
					sw2.WriteLine("LAN2mask=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN2\\Parms\\TcpIp\\Subnetmask", 64));
					sw2.WriteLine("LAN2Gateway=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN2\\Parms\\TcpIp\\DefaultGateway", 64));
					sw2.WriteLine("LAN2DNS=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\LAN2\\Parms\\TcpIp\\DNS", 64));
				}


				sw2.WriteLine("[FTPSetting]");
				if (GetReg("HKEY_LOCAL_MACHINE\\Comm\\FTPD\\IsEnabled") == 1)
					sw2.WriteLine("FTPservice=ON");
				else
					sw2.WriteLine("FTPservice=OFF");

				if (GetReg("HKEY_LOCAL_MACHINE\\Comm\\FTPD\\AllowAnonymous") == 1)
					sw2.WriteLine("FTPAllowAnonymous=ON");
				else
					sw2.WriteLine("FTPAllowAnonymous=OFF");

				if (GetReg("HKEY_LOCAL_MACHINE\\Comm\\FTPD\\AllowAnonymousUpload") == 1)
					sw2.WriteLine("FTPAllowAnonymousUpload=ON");
				else
					sw2.WriteLine("FTPAllowAnonymousUpload=OFF");

				sw2.WriteLine("FTPDownloadDirectory=" + GetReg("HKEY_LOCAL_MACHINE\\Comm\\FTPD\\DefaultDir", 64));


				// The ten init entries Launch81 to Launch90 are saved as program1 to program10.
				sw2.WriteLine("[AutinExecution]");
				sw2.WriteLine("program1=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch81", 0x80));
				sw2.WriteLine("program2=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch82", 0x80));
				sw2.WriteLine("program3=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch83", 0x80));
				sw2.WriteLine("program4=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch84", 0x80));
				sw2.WriteLine("program5=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch85", 0x80));
				sw2.WriteLine("program6=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch86", 0x80));
				sw2.WriteLine("program7=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch87", 0x80));
				sw2.WriteLine("program8=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch88", 0x80));
				sw2.WriteLine("program9=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch89", 0x80));
				sw2.WriteLine("program10=" + GetReg("HKEY_LOCAL_MACHINE\\init\\Launch90", 0x80));


				// ReadSlot fills eight names. For WP5XXX ids the ini reports one slot and the loop
				// writes slot 0 only.
				sw2.WriteLine("[TheModuleOnSlot]");

				string[] ModleName = new string[8];
				if (hwid == "WP5XXX")
					sw2.WriteLine("SlotCount=1");
				else
					sw2.WriteLine("SlotCount=" + Sys.GetSlotCount().ToString());
				ReadSlot(ModleName);
				for (int slot = 0; slot < Sys.GetSlotCount(); slot++)
				{
					sw2.WriteLine("Slot" + slot.ToString() + "=" + ModleName[slot]);
					if (hwid == "WP5XXX")
					{
						break;
					}
				}


				// Counts serial-capable modules. In ordinary slots, a name starting 8112 or 8142
				// records 2 ports and one starting 8114 or 8144 records 4, provided the BuiltOut
				// SlotNP1 key exists. portnum counts modules, not ports, and ComPorName keeps the
				// prefix of the last one found. Example: an 8114 in slot 1 and an 8112 in slot 3
				// give TotalComPort=2, Slot1ComPorNumber=4, Slot3ComPorNumber=2 and slot 3's
				// prefix.
				int portnum = 0;
				string[] ComPortnum = new string[8];
				string ComPorName = "";
				int slotCount = Sys.GetSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					// " " is ReadSlot's marker for an empty slot.
					if (ModleName[i] != " " && ModleName[i].Length > 2 && hwid != "WP5XXX")
					{
						switch (ModleName[i].Substring(0, 4))
						{
							//for first comport
							case "8112":
							case "8142":
								if (PAC_Reg.RegKeyExist("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\Slot" + i.ToString() + "P1\\"))
								{
									ComPortnum[i] = "2";
									portnum++;
									ComPorName = GetReg("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\Slot" + i.ToString() + "P1\\Prefix", 64);
								}
								break;

							case "8114":
							case "8144":
								if (PAC_Reg.RegKeyExist("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\Slot" + i.ToString() + "P1\\"))
								{
									ComPortnum[i] = "4";
									portnum++;
									ComPorName = GetReg("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\Slot" + i.ToString() + "P1\\Prefix", 64);
								}
								break;
							default:
								break;
						}
					}
					else if (hwid == "WP5XXX")
					{
						// For WP5XXX only slot 0 is examined, because of the break below, using
						// the first five characters of its name. XW507, XW509, XW511 and XW506
						// record 1, 2, 3 and 6 ports, all checked against the XWBoardP1 key.
						if (ModleName[i] != " " && ModleName[i].Length > 2)
						{
							switch (ModleName[i].Substring(0, 5))
							{
								case "XW507":
									if (PAC_Reg.RegKeyExist("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\"))
									{
										ComPortnum[i] = "1";
										portnum++;
										ComPorName = GetReg("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\Prefix", 64);
									}
									break;
								case "XW509":
									if (PAC_Reg.RegKeyExist("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\"))
									{
										ComPortnum[i] = "2";
										portnum++;
										ComPorName = GetReg("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\Prefix", 64);
									}
									break;
								case "XW511":
									if (PAC_Reg.RegKeyExist("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\"))
									{
										ComPortnum[i] = "3";
										portnum++;
										ComPorName = GetReg("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\Prefix", 64);
									}
									break;
								case "XW506":
									if (PAC_Reg.RegKeyExist("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\"))
									{
										ComPortnum[i] = "6";
										portnum++;
										ComPorName = GetReg("HKEY_LOCAL_MACHINE\\Drivers\\BuiltOut\\XWBoardP1\\Prefix", 64);
									}
									break;
								default:
									break;
							}
						}
						break;
					}
				}

				sw2.WriteLine("TotalComPort=" + portnum.ToString());
				sw2.WriteLine("SlotComPorName=" + ComPorName);
				// A slot with no recognised module gets an empty ComPorNumber, since its array
				// entry stays null.
				for (int i = 0; i < Sys.GetSlotCount(); i++)
				{
					sw2.WriteLine("Slot" + i.ToString() + "ComPorNumber=" + ComPortnum[i]);
				}
				sw2.WriteLine("[SystemMemorySetting]");
				// Adds the storage and program memory sizes computed by SRAMConfig.
				SRAMConfig(sw2);

				panel1.Show();

				// restoreitems numbers each finished item against TotalBackupItem, e.g. "(2/3)".
				// Both are reset to 0 after the items, so TotalBackupItem must be set again before
				// each run.
				int restoreitems = 1;
				if (SetEbootAndOs == true)
				{
					BackUpEbootAndOs(backupData + @"\BackupNK32MB.bin");
					msg = "Backup the eboot and os ok (" + restoreitems + "/" + TotalBackupItem + ")";
					ShowMsg(msg, bSaveLog);
					restoreitems++;
				}
				// Besides System_Disk, only the registry step records anything in the ini: a
				// [Registry] section pointing at the staged Reg.reg.
				if (SetRegistry == true)
				{

					ShowMsg("Backing up the Registry.........", bSaveLog);
					Application.DoEvents();
					BackUpRegistry(backupData + @"\Reg.reg");
					msg = "Backup the Registry ok (" + restoreitems + "/" + TotalBackupItem + ")";
					ShowMsg(msg, bSaveLog);
					restoreitems++;

					sw2.WriteLine("[Registry]");
					sw2.WriteLine("Path=" + backupData + @"\Reg.reg");
				}
				if (SetEEPROM == true)
				{
					ShowMsg("Backing up the EEPROM.........", bSaveLog);
					Application.DoEvents();
					BackUpEEPROM(backupData + @"\EEPROM.byte");
					msg = "Backup the EEPROM ok (" + restoreitems + "/" + TotalBackupItem + ")";
					ShowMsg(msg, bSaveLog);
					restoreitems++;
				}
				if (SetSRAM == true)
				{
					Application.DoEvents();
					ShowMsg("Backing up the SRAM.........", bSaveLog);
					BackUpSRAM(backupData + @"\SRAM.byte");
					msg = "Backup the SRAM ok (" + restoreitems + "/" + TotalBackupItem + ")";
					ShowMsg(msg, bSaveLog);
					restoreitems++;
				}
				if (SetMicroSD == true)
				{
					Application.DoEvents();
					ShowMsg("Backing up the MicroSD folder.........", bSaveLog);
					BackUpMicroSD(backupData);
					msg = "Backup the MicroSD folder ok (" + restoreitems + "/" + TotalBackupItem + ")";
					ShowMsg(msg, bSaveLog);
					restoreitems++;
				}
				if (SetSystem_Disk == true)
				{
					msg = "Backing up the System_Disk.......";
					ShowMsg(msg, bSaveLog);
					Application.DoEvents();
					BackUpSystem_Disk(backupData + @"\System_Disk");
					msg = "Backup the System_Disk ok (" + restoreitems + "/" + TotalBackupItem + ")";
					ShowMsg(msg, bSaveLog);
					// This section holds the staging folder path on a bare line without a key.
					sw2.WriteLine("[System_Disk]");
					sw2.WriteLine(backupData);
				}
				restoreitems = 0;
				TotalBackupItem = 0;

				// Must come before zipping, because backup.ini lives inside the zipped folder and
				// would otherwise be incomplete on disk.
				sw2.Close();

				if (SetEbootAndOs == true)
					ShowMsg("Compressing the OS and eboot file takes about 2 minutes", bSaveLog);
				if (SetSystem_Disk == true)
					ShowMsg("Compressing System_Disk takes about 1 minutes", bSaveLog);

				using (ZipFile zip = new ZipFile())
				{
					ShowMsg("Compressing the backup file", bSaveLog);
					Application.DoEvents();
					zip.SaveProgress += this.SaveProgress;
					// Entries are stored without compression and Zip64 is turned off, so Save
					// throws if the content would need Zip64 (over 4 GB or 65535 entries).
					zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
					zip.UseZip64WhenSaving = Zip64Option.Never;
					zip.AddDirectory(@"\Micro_SD\BackupFileTemp");
					// The name is BackupFileName from the last Backup menu click plus ".wpb", the
					// extension the restore dialog filters on.
					zip.Save(folder + @"\Backup" + @"\" + BackupFileName + ".wpb");
					ShowMsg("Compression is finish", bSaveLog);
				}

				// The staging folder is removed here only after a successful save; the catch
				// removes it on failure.
				Directory.Delete(@"\Micro_SD\BackupFileTemp", true);
				Application.DoEvents();

				ShowMsg("Backup finish", bSaveLog);
				panel1.Hide();

				// The log goes next to the executable, named after the archive plus
				// "_Backup_log.txt", and is appended to if it already exists.
				LoadAllMessagetoFile(getCurrDir() + @"\" + BackupFileName+"_Backup_log.txt");
				this.ControlBox = true;


			}
			catch (System.Exception e)
			{
				if (sw2 != null)
					sw2.Close();
				if (Directory.Exists(@"\Micro_SD\BackupFileTemp"))
					Directory.Delete(@"\Micro_SD\BackupFileTemp", true);
				this.ControlBox = true;
				LoadAllMessagetoFile(getCurrDir() + @"\" + BackupFileName + "_Backup_log.txt");
				System.Windows.Forms.MessageBox.Show(e.Message);
			}

		}
		#endregion

		#region test
		/// <summary>
		/// Zips \temp\2010 to \Micro_SD\test1.zip with the same settings and progress handler as
		/// backup().
		/// </summary>
		public void ziptest()
		{
			using (ZipFile zip = new ZipFile())
			{
				zip.SaveProgress += this.SaveProgress;
				zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
				zip.UseZip64WhenSaving = Zip64Option.Never;
				zip.AddDirectory(@"\temp\2010");
				zip.Save(@"\Micro_SD\test1.zip");
			}
		}
		#endregion


		/// <summary>
		/// Shared by SaveProgress and ExtractProgress. A byte-progress event moves the bar only
		/// when the previous event was also a byte event, so the first byte event after an entry
		/// starts is skipped.
		/// </summary>
		static bool justHadByteUpdate = false;
		/// <summary>
		/// When an entry starts, shows "(saved/total)" in the label, pumping the UI if bytes had
		/// been flowing. Byte events set the bar to the percentage of the current entry: 512 of
		/// 2048 bytes gives 512 / 20.48 = 25. On completion it logs the archive path.
		/// </summary>
		public void SaveProgress(object sender, SaveProgressEventArgs e)
		{
			if (e.EventType == ZipProgressEventType.Saving_Completed)
			{
				justHadByteUpdate = false;
				ShowMsg("Backup file save at:" + e.ArchiveName, false);
			}
			else if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
			{
				if (justHadByteUpdate)
					Application.DoEvents();
				this.labShowProgress.Text = "(" + e.EntriesSaved + "/" + e.EntriesTotal + ")";
				justHadByteUpdate = false;
			}
			else if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
			{
				if (justHadByteUpdate)
					this.progressBar1.Value = (int)(e.BytesTransferred / (0.01 * e.TotalBytesToTransfer));
				justHadByteUpdate = true;
			}
		}

		/// <summary>
		/// Applies the same percentage formula during extraction, also writing "n%" to the label
		/// and pumping the UI. The flag is never reset here, so once it is true every later byte
		/// event updates.
		/// </summary>
		public void ExtractProgress(object sender, ExtractProgressEventArgs e)
		{
			if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
			{
				if (justHadByteUpdate)
				{
					this.progressBar1.Value = (int)(e.BytesTransferred / (0.01 * e.TotalBytesToTransfer));
					labShowProgress.Text = progressBar1.Value.ToString() + "%";
					Application.DoEvents();
				}
				justHadByteUpdate = true;
			}
		}

		#region Restore
		/// <summary>
		/// First restore stage. Picks a .wpb, extracts only backup.ini into
		/// \Micro_SD\BackupFileTemp1, records which item entries the archive holds in the exceit*
		/// flags, and opens the restore form with the ini's identity data. Restore() fills the rest
		/// of BackupFileTemp1 later.
		/// </summary>
		private void menuRestore_Click(object sender, EventArgs e)
		{
			lbMsg1.Items.Clear();

			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			DialogResult dr = DialogResult.No;
			openFileDialog1.Filter = "wpb files (*.wpb)|*.wpb";

			try
			{
				if (openFileDialog1.ShowDialog() == DialogResult.OK)
				{
					dr = DialogResult.OK;
					FileName = openFileDialog1.FileName;

				}
			}
			catch (ArgumentException er)
			{
				MessageBox.Show("Unable to load file: " + er.Message);
				FileName = null;

			}
			openFileDialog1.Dispose();

			// A cancelled dialog ends here with nothing changed; FileName is cleared only when the
			// dialog threw ArgumentException.
			if (dr == DialogResult.OK)
			{
				System.IO.Directory.CreateDirectory(@"\Micro_SD\BackupFileTemp1");

				string backupData2 = @"\Micro_SD\BackupFileTemp1";

				panel1.Show();

				this.ControlBox = false;
				// The close box is off while the archive is scanned and on again afterwards.
				using (ZipFile zip = ZipFile.Read(FileName))
				{
					zip.ExtractProgress += this.ExtractProgress;
					foreach (ZipEntry entry in zip)
					{
						if (entry.FileName == "backup.ini")
						{
							entry.Extract(backupData2, ExtractExistingFileAction.OverwriteSilently);
						}
						if (entry.FileName == "BackupNK32MB.bin")
						{
							exceitOS = true;
						}
						if (entry.FileName == "EEPROM.byte")
						{
							exceitEEPROM = true;
						}
						if (entry.FileName == "Reg.reg")
						{
							exceitReg = true;
						}
						if (entry.FileName == "SRAM.byte")
						{
							exceitSRAM = true;
						}
						// Folder entries are recognised by their first six characters: "System"
						// for System_Disk/... and "Micro_" for Micro_SD/....
						string k = entry.FileName.Substring(0, 6);
						if (k == "System")
						{
							exceitSystemdisk = true;
						}
						if (k == "Micro_")
						{
							exceitMicroSD = true;

						}

					}
				}
				this.ControlBox = true;
				panel1.Hide();


				// An archive without backup.ini is rejected and its staging folder removed.
				if (File.Exists(@"\Micro_SD\BackupFileTemp1\backup.ini") == false)
				{
					MessageBox.Show("Invalid File format");
					try
					{
						Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
					}
					catch (System.Exception ev)
					{
						MessageBox.Show(ev.Message);
					}
				}
				else
				{
					DialogResult dr2;

					// Yes kills every process not on CloseAllUnnecessaryProcess's keep list before
					// the restore form opens.
					dr2 = MessageBox.Show("The Backup_utility will restore the device.\nWe suggest you to close those programs are running\nDo you want to close those programs?.", "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					if (dr2 == DialogResult.Yes)
					{
						this.CloseAllUnnecessaryProcess();
					}

					TIniFile Inif = null;
					string s = null;

					Inif = new TIniFile(@"\Micro_SD\BackupFileTemp1\backup.ini");

					// The restore form gets this form through f1, and SetEbootAndOs is set true on
					// the restore form's own instance.
					restore res1 = new restore();
					res1.SetEbootAndOs = true;
					res1.f1 = this;
					res1.Owner = this;
					res1.Show();

					// Each key defaults to "false", so a key absent from the ini is not shown; a
					// stored value of "false" is treated the same way.
					s = Inif.ReadString("MUI", "Language", "false");
					if (s != "false")
					{
						res1.ShowMsg("Language=" + s, bSaveLog);
					}
					s = Inif.ReadString("OS", "OSVersion", "false");
					if (s != "false")
					{
						res1.ShowMsg("OS Version=" + s, bSaveLog);
					}
					s = Inif.ReadString("OS", "SN", "false");
					if (s != "false")
					{
						res1.ShowMsg("64-bit Searial Number=" + s, bSaveLog);
					}

					s = Inif.ReadString("OS", "BPVersion", "false");
					if (s != "false")
					{
						res1.ShowMsg("BP Version=" + s, bSaveLog);
					}
					s = Inif.ReadString("OS", "Platform", "false");
					if (s != "false")
					{
						res1.ShowMsg("Platform=" + s, bSaveLog);
					}
					s = Inif.ReadString("OS", "MAC1 address", "false");
					if (s != "false")
					{
						res1.ShowMsg("MAC1 address=" + s, bSaveLog);
					}
					s = Inif.ReadString("OS", "MAC2 address", "false");
					if (s != "false")
					{
						if (HardwareID().Substring(0, 4) != "VP57" && HardwareID().Substring(0, 4) != "VP35")
							res1.ShowMsg("MAC2 address=" + s, bSaveLog);
					}
					s = Inif.ReadString("Note", "Note", "false");
					if (s != "false")
					{
						res1.ShowMsg("Annotation=" + s, bSaveLog);
					}
				}
			}
		}

		/// <summary>
		/// Second restore stage. Reads backup.ini from BackupFileTemp1 and refuses a foreign
		/// platform. Warns on OS version and language differences, which can drop the OS item or
		/// add or drop the registry item. It then extracts only the selected entries and restores
		/// each item in its own try, so one failure still lets the rest run, reporting ok or fail
		/// per item. If the OS or registry item is selected it calls a reboot after the summary
		/// box; a log named after the archive is written afterwards.
		/// </summary>
		public void Restore()
		{
			try
			{
				this.ControlBox = false;

				string modulePath = getCurrDir();
				string backupData = @"";
				string restoreSN = null;
				string restoreLanguage = @"";
				string restoreOSVersion = null;
				string registryPath = null;
				string restorePlatform = null;
				uint languageID = 0;

				TIniFile Inif1 = null;

				if (File.Exists(@"\Micro_SD\BackupFileTemp1\backup.ini"))
				{
					Inif1 = new TIniFile(@"\Micro_SD\BackupFileTemp1\backup.ini");
					string s = null;


					s = Inif1.ReadString("BackUpDataPath", "Path", "false");
					if (s != "false")
					{
						backupData = s;
					}

					s = Inif1.ReadString("MUI", "Language", "false");
					if (s != "false")
					{
						restoreLanguage = s;
					}

					s = Inif1.ReadString("OS", "OSVersion", "false");
					if (s != "false")
					{
						restoreOSVersion = s;
					}

					s = Inif1.ReadString("OS", "SN", "false");
					if (s != "false")
					{
						restoreSN = s;
					}

					s = Inif1.ReadString("Registry", "Path", "false");
					if (s != "false")
					{
						registryPath = s;
					}

					s = Inif1.ReadString("OS", "Platform", "false");
					if (s != "false")
					{
						restorePlatform = s;
					}
					// Compared below with the id mapped from the saved language name; an unknown
					// name maps to 0.
					uint curLanguage = PAC_Reg.RegGetDWORD("HKEY_CURRENT_USER\\MUI\\CurLang");
					if (restoreLanguage == "English")
					{
						languageID = 1033;
					}
					else if (restoreLanguage == "Русский")
					{
						languageID = 1049;
					}
					else if (restoreLanguage == "Deutsch")
					{
						languageID = 1031;
					}
					else if (restoreLanguage == "Français")
					{
						languageID = 1036;
					}
					else if (restoreLanguage == "Italiano")
					{
						languageID = 1040;
					}
					else if (restoreLanguage == "Español")
					{
						languageID = 3082;
					}
					else if (restoreLanguage == "中文")
					{
						languageID = 1028;
					}
					else if (restoreLanguage == "简体中文")
					{
						languageID = 2052;
					}
					else
					{
						languageID = 0;
					}

					//Replace Serial Number
					bool clone = true;
					// clone is true when the device serial differs from the backup's. It is passed
					// to the registry import and to RestoreEEPROM, which then skips three pages.
					if (Sys.GetSerialNumber() == restoreSN)
						clone = false;

					DialogResult dr = DialogResult.Yes;
					// Equal platform strings pass. Otherwise, if the device platform is longer
					// than five characters and its sixth character is not 'x', a backup with the
					// same sixth character only prompts. For example, device "WP-842x" against
					// backup "WP-882x" both have '2' at index 5. A different sixth character, a
					// device 'x' there, or a device platform of five characters or fewer refuses
					// the restore and removes the staging folder.
					if (moduletype() != restorePlatform)
					{
						if (moduletype().Length > 5 && moduletype().Substring(5, 1) != "x")
						{
							if (restorePlatform.Length > 5 && moduletype().Substring(5, 1) == restorePlatform.Substring(5, 1))
							{
								dr = MessageBox.Show("The platform used on the backup file is different to that of the device. Do you want to continue restoring these items? \nbackup file platform=" + restorePlatform + "\nDevice platform=" + moduletype(), "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
								if (dr == DialogResult.No)
								{
									this.ControlBox = true;
									Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
									return;
								}
							}
							else
							{
								this.ControlBox = true;
								Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
								MessageBox.Show("The platform used on the backup file is different to that of the device.\nYou cannot restore the backup file to this device.\nbackup file platform=" + restorePlatform + "\nDevice platform=" + moduletype(), "Warning !");
								return;
							}
						}
						else if (moduletype() != restorePlatform)
						{
							this.ControlBox = true;
							Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
							MessageBox.Show("The platform used on the backup file is different to that of the device.\nYou cannot restore the backup file to this device.\nbackup file platform=" + restorePlatform + "\nDevice platform=" + moduletype(), "Warning !");
							return;
						}
					}
					// A different OS string asks once, and any answer but Yes cancels the whole
					// restore.
					if (Sys.GetOSVersion() != restoreOSVersion)
					{
						dr = MessageBox.Show("The OS version is different to that used for the backup data. Do you want to continue to restore these items? ", "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
						if (dr != DialogResult.Yes)
						{
							this.ControlBox = true;
							Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
							return;
						}
					}

					DialogResult dr1 = DialogResult.Yes;
					DialogResult dr2 = DialogResult.Yes;

					// The language question here is asked only when the OS item is selected; the
					// registry-only case is handled further down.
					if ((curLanguage != languageID)&&(SetEbootAndOs == true))
					{
						dr1 = MessageBox.Show("The language used on the device is different to that of the backup data,\nso an error may occur after restore the files and the registry may need to be restored again.\nDo you want to continue to restore the OS? ", "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					}
					//Upgrade the OS from 1.X to 1.8.X  will reset the registry
					if ((Sys.GetOSVersion() != restoreOSVersion) && (SetEbootAndOs == true))
					{
						// An OS-version mismatch with the OS item selected offers to add the
						// registry. Yes sets SetRegistry and bumps TotalBackupItem so the
						// "(n/total)" counts stay right.
						if (SetRegistry == false)
						{

							dr2 = MessageBox.Show("The registry should be restored too,\nsince the OS version of the backup file is different to that of the device.\nDo you want to restored both the OS and registry.", "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
							if (dr2 == DialogResult.Yes)
							{
								SetRegistry = true;
								TotalBackupItem++;
							}
						}
					}
					// A No to either question drops the OS item and lowers the total by one.
					if ((dr1 == DialogResult.No) || (dr2 == DialogResult.No))
					{
						SetEbootAndOs = false;
						TotalBackupItem--;
					}


					DialogResult dr3 = DialogResult.Yes;

					// Registry-only restores get their own warnings. When both language and OS
					// version differ, the second dialog overwrites dr3, so its answer decides.
					if ((SetEbootAndOs == false)&&(SetRegistry == true))
					{
						if ((curLanguage != languageID)&&(SetRegistry == true))
						{
							dr3 = MessageBox.Show("The language used on the device is different to that of the backup data.\nDo you want to continue to restore the registry? ", "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
						}
						if ((Sys.GetOSVersion() != restoreOSVersion) && (SetRegistry == true))

						{
							dr3 = MessageBox.Show("The os version is different with backup data.\n if you still want restore registry, click Yes and maybe will cannot boot problem.\n if some problem happen after reboot, try turn on the rotart switch 1 and reboot.", "Warning !", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
							NoOverVersion = false;
						}
					}
					if (dr3 == DialogResult.No)
					{
						SetRegistry = false;
						TotalBackupItem--;
					}


					// Entries are extracted into the same staging folder that already holds
					// backup.ini, under their archive names.
					string restoreFile = "\\Micro_SD\\BackupFileTemp1";

					panel1.Show();

					string fileNameO = FileName;
					if (SetEbootAndOs == true)
						ShowMsg("Extracting backup OS and eboot file takes about 2 minutes", bSaveLog);
					// Only entries for selected items are extracted; SecondFlashReg.reg is also
					// taken along with the OS item.
					using (ZipFile zip1 = ZipFile.Read(fileNameO))
					{
						ShowMsg("Extracting backup files", bSaveLog);
						Application.DoEvents();
						zip1.ExtractProgress += this.ExtractProgress;
						foreach (ZipEntry e in zip1)
						{
							if (e.FileName == "SecondFlashReg.reg" && SetEbootAndOs == true)
							{
								e.Extract(restoreFile, ExtractExistingFileAction.OverwriteSilently);
							}

							if (e.FileName == "BackupNK32MB.bin" && SetEbootAndOs == true)
							{
								e.Extract(restoreFile, ExtractExistingFileAction.OverwriteSilently);
							}

							if (e.FileName == "EEPROM.byte" && SetEEPROM == true)
							{
								e.Extract(restoreFile, ExtractExistingFileAction.OverwriteSilently);
							}

							if (e.FileName == "Reg.reg" && SetRegistry == true)
							{
								e.Extract(restoreFile, ExtractExistingFileAction.OverwriteSilently);
							}

							if (e.FileName == "SRAM.byte" && SetSRAM == true)
							{
								e.Extract(restoreFile, ExtractExistingFileAction.OverwriteSilently);
							}
						}
						ShowMsg("Extraction of backup files is finished", bSaveLog);
						Application.DoEvents();
					}

					string msg1Eboot = "";
					string msg2EEPROM = "";
					string msg3Reg = "";
					string msg4SRAM = "";
					string msg5Micro_SD = "";
					string msg6System = "";
					Exception err;
					if (dr == DialogResult.Yes)
					{
						panel1.Show();
						int restoreitems = 1;
						// The order is OS, registry, EEPROM, SRAM, Micro_SD, System_Disk. Each
						// step sets its "ok" text before trying and replaces it with "fail" in its
						// catch; that text feeds both the list box and the final summary.
						if (SetEbootAndOs == true)
						{
							try
							{
								msg1Eboot = "Restore the eboot and os ok\n";
								RestoreEbootAndOs(@"\Micro_SD\BackupFileTemp1\BackupNK32MB.bin");
							}
							catch (Exception er)
							{
								err = er;
								msg1Eboot = "Restore the eboot and os fail\n";
							}

							msg = msg1Eboot.Trim() + " (" + restoreitems + "/" + TotalBackupItem + ")";
							ShowMsg(msg, bSaveLog);
							restoreitems++;
						}
						if (SetRegistry == true)
						{
							try
							{
								msg3Reg = "Restore the Registry ok\n";
								RestoreRegistry(@"\Micro_SD\BackupFileTemp1\Reg.reg", clone);
							}
							catch (Exception er)
							{
								err = er;
								msg3Reg = "Restore the Registry fail\n";
							}
							msg = msg3Reg.Trim() + " (" + restoreitems + "/" + TotalBackupItem + ")";
							ShowMsg(msg, bSaveLog);
							restoreitems++;
						}
						if (SetEEPROM == true)
						{
							try
							{
								msg2EEPROM = "Restore the EEPROM ok\n";
								RestoreEEPROM(@"\Micro_SD\BackupFileTemp1\EEPROM.byte", clone);
							}
							catch (Exception er)
							{
								err = er;
								msg2EEPROM = "Restore the EEPROM fail\n";
							}
							msg = msg2EEPROM.Trim() + " (" + restoreitems + "/" + TotalBackupItem + ")";
							ShowMsg(msg, bSaveLog);
							restoreitems++;
						}
						if (SetSRAM == true)
						{
							try
							{
								msg4SRAM = "Restore the SRAM ok\n";
								RestoreSRAM(@"\Micro_SD\BackupFileTemp1\SRAM.byte");
							}
							catch
							{
								msg4SRAM = "Restore the SRAM fail\n";
							}
							msg = msg4SRAM.Trim() + " (" + restoreitems + "/" + TotalBackupItem + ")";
							ShowMsg(msg, bSaveLog);
							restoreitems++;
						}

						// Deletes the files under the relative path Micro_SD\Micro_SD, then
						// reopens the archive and extracts each "Micro_" entry into \Micro_SD.
						// That recreates \Micro_SD\Micro_SD\... from the Micro_SD/ prefix the
						// backup gave the entries. A file that cannot be written is listed and
						// skipped.
						if (SetMicroSD == true)
						{
							try
							{
								msg5Micro_SD = "Restore the Micro_SD folder ok\n";
								DeleteSystem_disk("Micro_SD");
								ShowMsg("Restoring the Micro_SD folder takes about 1 minutes", bSaveLog);
								using (ZipFile zip1 = ZipFile.Read(fileNameO))
								{
									ShowMsg("Restoring the Micro_SD folder......", bSaveLog);
									Application.DoEvents();
									zip1.ExtractProgress += this.ExtractProgress;
									foreach (ZipEntry e in zip1)
									{
										string k = e.FileName.Substring(0, 6);

										// IsRelativeEntryName keeps an entry from being written
										// outside the target folder; "Micro_SD/../x", for example,
										// is skipped.
										if ((k == "Micro_") && (SetMicroSD == true) && IsRelativeEntryName(e.FileName))
										{
											try
											{
												e.Extract(@"\Micro_SD", ExtractExistingFileAction.OverwriteSilently);
											}
											catch (Exception er)
											{
												err = er;
												ShowMsg("Cannot restore the file: ", bSaveLog);
												ShowMsg(e.FileName, bSaveLog);
												ShowMsg("Because it is still running.", bSaveLog);
											}
										}
									}
									msg = "Restore the Micro_SD folder ok (" + restoreitems + "/" + TotalBackupItem + ")";
									ShowMsg(msg, bSaveLog);
									restoreitems++;
									Application.DoEvents();
								}

							}
							catch (Exception er)
							{
								err = er;
								msg5Micro_SD = "Restore the Micro_SD folder fail\n";
							}
						}

						// Same pattern for System_Disk. The old folder is emptied only when
						// SetDeleteSystem_Disk is set, and entries are extracted with an empty
						// base directory, so their own System_Disk/ prefix forms the path.
						if (SetSystem_Disk == true)
						{
							try
							{
								msg6System = "Restore the System_Disk ok\n";
								if (SetDeleteSystem_Disk == true)
									DeleteSystem_disk("system_disk");
								ShowMsg("Restoring the System_Disk takes about 1 minutes", bSaveLog);
								using (ZipFile zip1 = ZipFile.Read(fileNameO))
								{
									ShowMsg("Restoring the System_Disk......", bSaveLog);
									Application.DoEvents();
									zip1.ExtractProgress += this.ExtractProgress;
									foreach (ZipEntry e in zip1)
									{
										string k = e.FileName.Substring(0, 6);

										if ((k == "System") && (SetSystem_Disk == true) && IsRelativeEntryName(e.FileName))
										{
											try
											{
												e.Extract(@"", ExtractExistingFileAction.OverwriteSilently);
											}
											catch (Exception er)
											{
												err = er;
												ShowMsg("Cannot restore the file: ", bSaveLog);
												ShowMsg(e.FileName, bSaveLog);
												ShowMsg("Because it is still running.", bSaveLog);
											}
										}
									}
									msg = "Restore the System_Disk ok (" + restoreitems + "/" + TotalBackupItem + ")";
									ShowMsg(msg, bSaveLog);
									Application.DoEvents();
								}



							}
							catch (Exception er)
							{
								err = er;
								msg6System = "Restore the System_Disk fail\n";
							}


						}
						panel1.Hide();
						restoreitems = 1;
						TotalBackupItem = 0;

						ShowMsg("Restore is finished", bSaveLog);
						//Delete BackupFileTemp
						Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
						// An OS or registry restore ends in a reboot: the summary box must be
						// acknowledged, then a two-second wait passes before Sys.Reboot is called.
						// Other restores only show the summary.
						if ((SetEbootAndOs == true) || (SetRegistry == true))
						{
							System.Windows.Forms.MessageBox.Show(msg1Eboot + msg3Reg + msg2EEPROM + msg4SRAM + msg5Micro_SD + msg6System + "Check the OK to reboot System", "Note", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);


							ShowMsg("Reboot at 2 second", bSaveLog);
							Thread.Sleep(2000);
							Sys.Reboot();
						}
						else
							System.Windows.Forms.MessageBox.Show(msg1Eboot + msg3Reg + msg2EEPROM + msg4SRAM + msg5Micro_SD + msg6System, "Note", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					}
					else
					{
						this.ControlBox = true;
						Directory.Delete(@"\Micro_SD\BackupFileTemp1", true);
						return;
					}
				}
				else
				{
					MessageBox.Show("The backup.ini file has not exist.");
				}


				// The log name is cut from the archive path, from the last separator up to the
				// last dot, keeping the separator so it joins directly onto getCurrDir(). For
				// "\Backup\abc.wpb" the separator is at 7 and the dot at 11, so Substring(7, 4)
				// gives "\abc" and the log becomes "<exe dir>\abc_Restore_log.txt".
				string _LogFileName = FileName;

				int index = _LogFileName.LastIndexOf(Path.DirectorySeparatorChar);
				int index2 = _LogFileName.LastIndexOf(".");
				index2 = index2 - index;
				_LogFileName = _LogFileName.Substring(index, index2);
				LoadAllMessagetoFile(getCurrDir() + _LogFileName + "_Restore_log.txt");
				this.ControlBox = true;
			}
			catch (System.Exception e)
			{
				// The error path builds the log name the same way, so the messages so far are
				// saved before the error is shown.
				string _LogFileName = FileName;

				int index = _LogFileName.LastIndexOf(Path.DirectorySeparatorChar);
				int index2 = _LogFileName.LastIndexOf(".");
				index2 = index2 - index;
				_LogFileName = _LogFileName.Substring(index, index2);
				LoadAllMessagetoFile(getCurrDir() + _LogFileName + "_Restore_log.txt");

				System.Windows.Forms.MessageBox.Show(e.Message);
			}
		}
		#endregion


		/// <summary>
		/// A key under Drivers\Display\MQ200 returns "MQ200". Otherwise the MODULETYPE HWID string
		/// is cut to its first six characters, so a value starting "WP8X4X" gives "WP8X4X". With
		/// neither key present the id is "C270W".
		/// </summary>
		private static string HardwareID()
		{
			if (FindReg(@"HKEY_LOCAL_MACHINE\Drivers\Display\MQ200\"))
			{
				return "MQ200";
			}
			else
			{
				if (FindReg(@"HKEY_LOCAL_MACHINE\HARDWARE\MODULETYPE\"))
				{
                    if(GetReg(@"HKEY_LOCAL_MACHINE\HARDWARE\MODULETYPE\HWID", 64).Length > 4)
                        return (GetReg(@"HKEY_LOCAL_MACHINE\HARDWARE\MODULETYPE\HWID", 64)).Substring(0, 6);
                    else
                        return GetReg(@"HKEY_LOCAL_MACHINE\HARDWARE\MODULETYPE\HWID", 64);
				}
				else
					return "C270W";
			}
		}

		/// <summary>
		/// Accepts a zip entry name only if it is non-empty, does not start with '/' or '\',
		/// contains no ':', and has no ".." segment under either separator. "System_Disk/a.txt"
		/// passes; "/x", "C:x" and "a/../../b" fail.
		/// </summary>
		private static bool IsRelativeEntryName(string entryName)
		{
			if (entryName == null || entryName.Length == 0)
				return false;
			if (entryName[0] == '/' || entryName[0] == '\\' || entryName.IndexOf(':') != -1)
				return false;
			foreach (string part in entryName.Split('/', '\\'))
			{
				if (part == "..")
					return false;
			}
			return true;
		}

		private static bool FindReg(string KeyName)
		{
			return PAC_Reg.RegKeyExist(KeyName);
		}
		private uint GetReg(string KeyName)
		{

			return PAC_Reg.RegGetDWORD(KeyName);

		}
		/// <summary>
		/// Hands a 256-space string to RegGetString with Length &lt;&lt; 2 as the size (64 becomes
		/// 256) and returns that same buffer, so the result is 256 characters long whatever the
		/// stored value's length.
		/// </summary>
		private static string GetReg(string KeyName, int Length)
		{

			string Ret = new string(' ', 0x100);
			PAC_Reg.RegGetString(KeyName, Ret, (uint)(Length << 2));
			return Ret;
		}

		/// <summary>
		/// WP8000 and WP9000 ids become a family name with the slot count, e.g. WP8000 with 4 slots
		/// gives "WP-842x"; any other id is returned unchanged. The result names backup files and
		/// is compared with Platform on restore.
		/// </summary>
		public string moduletype()
		{
			int a = Sys.GetSlotCount();
			string hwid = HardwareID();

			if (hwid.Length >= 6 && hwid.IndexOf("WP8000", 0, 6) == 0)
			{
				this.msg1 = "WP-8" + a + "2x";
			}
			else if (hwid.Length >= 6 && hwid.IndexOf("WP9000", 0, 6) == 0)
			{
				this.msg1 = "WP-9" + a + "2x";
			}
			else
				this.msg1 = hwid;
			return this.msg1;
		}


		/// <summary>
		/// Scans Drivers\Active entries from last to first and returns true at the first whose Name
		/// contains "WAV1"; otherwise false.
		/// </summary>
		private bool AudioExit()
		{
			int i;
			RegistryKey hklm = Registry.LocalMachine;
			RegistryKey Driversget = hklm.OpenSubKey("Drivers\\Active", true);
			string[] keys = Driversget.GetSubKeyNames();

			Driversget.Close();

			for (i = keys.Length; i > 0; i--)
			{
				RegistryKey tempReg = hklm.OpenSubKey("Drivers\\Active\\" + keys[i - 1]);

				string value = (string)tempReg.GetValue("Name");

				if (value != null)
				{
					if (value.IndexOf("WAV1") != -1)
					{
						return true;
					}
				}
				tempReg.Close();
			}

			return false;
		}


		private void labShowProgress_ParentChanged(object sender, EventArgs e)
		{

		}

		private void lbMsg1_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void button1_Click(object sender, EventArgs e)
		{
            BackUpSRAM(@"temp\sram.byte"); 
		}

		/// <summary>
		/// Prepares the registry for a full import. It first deactivates each active driver whose
		/// Key contains "Slot". It then deletes the top-level keys of HKCR, HKCU and HKEY_USERS;
		/// HKLM keys except those beginning System, Drivers or Comm; the Shell key; Drivers subkeys
		/// except Builtin and Active; and Comm subkeys except LAN1 and LAN2. Exceptions from a
		/// deletion inside the try blocks are swallowed and the next key is tried.
		/// </summary>
		private unsafe void ClearRegistry()
		{
			int i;
			RegistryKey hklm = Registry.LocalMachine;
			RegistryKey Driversget = hklm.OpenSubKey("Drivers\\Active", true);
			string[] keys = Driversget.GetSubKeyNames();

			Driversget.Close();

			IntPtr hWhereDevice = IntPtr.Zero;

			// Walks Drivers\Active backwards; the Hnd handle of a matching entry goes to
			// DeactivateDevice and is then cleared, so each handle is used once.
			for (i = keys.Length; i > 0; i--)
			{
				RegistryKey tempReg = hklm.OpenSubKey("Drivers\\Active\\" + keys[i - 1]);

				string value = (string)tempReg.GetValue("Key");

				if (value != null)
				{
					if (value.IndexOf("Slot") != -1)
					{
						int key = (int)tempReg.GetValue("Hnd");
						hWhereDevice = (IntPtr)key;
					}
				}
				tempReg.Close();
				if (hWhereDevice != IntPtr.Zero)
				{
					DeactivateDevice(hWhereDevice);
					hWhereDevice = IntPtr.Zero;
				}
			}

			try
			{
				RegistryKey hk = Registry.ClassesRoot;
				string[] keyname = hk.GetSubKeyNames();
				i = keyname.Length;

				for (int j = 0; j < i; j++)
				{
					try
					{
						pac_RegDeleteKey("HKEY_CLASSES_ROOT\\" + keyname[j]);
					}
					catch (System.Exception e)
					{
						e = e;
					}
					// Progress per hive is j*100/i, so 8 keys show 0, 12, 25 and so on up to 87.
					// An empty hive skips the loop, so there is no division by zero.
					ShowProgress(j * 100 / i);
				}

			}
			catch (System.Exception e)
			{
				e = e;
			}

			try
			{
				RegistryKey hk = Registry.CurrentUser;
				string[] keyname = hk.GetSubKeyNames();
				i = keyname.Length;

				for (int j = 0; j < i; j++)
				{
					{
						try
						{
							pac_RegDeleteKey("HKEY_CURRENT_USER\\" + keyname[j]);
						}
						catch (System.Exception e)
						{
							e = e;
						}
					}
					ShowProgress(j * 100 / i);
				}
			}
			catch (System.Exception e)
			{
				e = e;
			}

			try
			{
				RegistryKey hk = Registry.Users;
				string[] keyname = hk.GetSubKeyNames();
				i = keyname.Length;

				for (int j = 0; j < i; j++)
				{
					{
						try
						{
							pac_RegDeleteKey("HKEY_USERS\\" + keyname[j]);
						}
						catch (System.Exception e)
						{
							e = e;
						}
					}
					ShowProgress(j * 100 / i);
				}
			}
			catch (System.Exception e)
			{
				e = e;
			}


			RegistryKey hk1 = Registry.LocalMachine;
			string[] keyname1 = hk1.GetSubKeyNames();
			i = keyname1.Length;

			for (int j = 0; j < i; j++)
			{
				try
				{
					// IndexOf(...) != 0 keeps any key whose name begins with those words, so a
					// name such as "SystemX" is kept as well.
					if (keyname1[j].IndexOf("System") != 0 && keyname1[j].IndexOf("Drivers") != 0 && 0 != keyname1[j].IndexOf("Comm"))
					{
						pac_RegDeleteKey("HKEY_LOCAL_MACHINE\\" + keyname1[j]);
					}
				}
				catch (System.Exception e)
				{
					e = e;
					System.Console.WriteLine(e.Message);
				}

				ShowProgress(j * 100 / i);
			}
			pac_RegDeleteKey("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Shell");

			RegistryKey hk2 = Registry.LocalMachine.OpenSubKey("Drivers", true);
			string[] keyname2 = hk2.GetSubKeyNames();
			i = keyname2.Length;

			for (int j = 0; j < i; j++)
			{
				try
				{
					// These comparisons ignore case, unlike the HKLM filter above.
					if ((string.Compare(keyname2[j], "Builtin", StringComparison.OrdinalIgnoreCase) != 0) && (string.Compare(keyname2[j], "active", StringComparison.OrdinalIgnoreCase) != 0))
					{
						pac_RegDeleteKey("HKEY_LOCAL_MACHINE\\Drivers\\" + keyname2[j]);
					}
				}
				catch (System.Exception e)
				{
					e = e;
					System.Console.WriteLine(e.Message);
				}
				ShowProgress(j * 100 / i);
			}

			RegistryKey hk9 = Registry.LocalMachine.OpenSubKey("Comm", true);
			string[] keyname6 = hk9.GetSubKeyNames();
			i = keyname6.Length;

			for (int j = 0; j < i; j++)
			{
				try
				{
					if ((keyname6[j] != "LAN1") && (keyname6[j] != "LAN2"))
					{
						pac_RegDeleteKey("HKEY_LOCAL_MACHINE\\Comm\\" + keyname6[j]);
					}
				}
				catch (System.Exception e)
				{
					e = e;
					System.Console.WriteLine(e.Message);
				}
				ShowProgress(j * 100 / i);
			}
			Registry.LocalMachine.Close();
		}

		/// <summary>
		/// Appends a separator line and every list box line to the file, creating it if absent, so
		/// runs with the same name accumulate.
		/// </summary>
		public void LoadAllMessagetoFile(string filename)
		{
			

			FileStream fs1 = new FileStream(filename, FileMode.Append);
			StreamWriter sw1 = new StreamWriter(fs1);
			sw1.WriteLine("----------------------------------Process message-------------------------------------------");
			foreach (string o in lbMsg1.Items)
			{
				sw1.WriteLine(o);
			}
			sw1.Flush();
			fs1.Close();
		}

		#region display SRAM function
		/// <summary>
		/// Writes two ini lines: store pages times page size as labelAllocStor, and the remaining
		/// pages times page size as labelAllocPro, both with a KB suffix. With PageSize 4, 1000
		/// total and 100 store pages, that gives 400KB and 3600KB.
		/// </summary>
		public unsafe void SRAMConfig(StreamWriter t)
		{
			uint PageSize = 0;
			uint TotPages = 0;
			uint StoreUsed = 0;
			uint RamUsed = 0;
			uint StorePages = 0;
			uint RamUsed2 = 0;


			GetMemoryInfo( ref PageSize, ref TotPages, ref StoreUsed, ref RamUsed, ref StorePages);
			GetProgramInformation(PageSize, &RamUsed2);
			t.WriteLine("labelAllocStor=" + Convert.ToString(StorePages * PageSize) + "KB");
			t.WriteLine("labelAllocPro=" + Convert.ToString((TotPages - StorePages) * PageSize) + "KB");
		}
		#endregion

		#region get slotmodule
		/// <summary>
		/// Fills moduleNames[0..7], so the caller must pass at least 8 entries, with " " for an
		/// empty slot, and keeps \windows\slotmodule.ini in step. If UART.Open("") returns -1, a
		/// 255 result from GetModuleName takes the name saved in the ini, and a positive result is
		/// rewritten there. Otherwise the Slot section is erased first, and a 255 result is
		/// resolved by selecting the slot, sending "$00M" and keeping the reply from its fourth
		/// character on.
		/// </summary>
		public void ReadSlot(string[] moduleNames)
		{
			string filename = @"\windows\slotmodule.ini";
			TIniFile INI = new TIniFile(filename);
			IntPtr p = UART.Open("");
			if (p == (IntPtr)(-1))
			{
				for (int slot = 0; slot < 8; slot++)
				{
					moduleNames[slot] = " ";
					string module = new string(' ', 30);
					int Result = Sys.GetModuleName((byte)slot, ref module);
					// Only 255 and positive results change the slot; a result of 0 leaves it as "
					// ".
					if (Result == 255)
					{

						byte[] Receive = new byte[32];

						moduleNames[slot] = INI.ReadString("Slot", "slot" + slot.ToString(), "");

						for (int i = 0; i < 32; i++)
						{
							Receive[i] = 0x00;
						}
					}
					else if (Result > 0)
					{
						moduleNames[slot] = module;

						INI.DeleteKey("Slot", "slot" + slot.ToString());

						INI.WriteString("Slot", "slot" + slot.ToString(), moduleNames[slot]);
						module = " ";
					}

				}
			}
			else
			{
				if (File.Exists(filename))
				{
					// When the file exists, the empty WriteString followed by EraseSection clears
					// old slot names, so only this scan's results remain.
					INI.WriteString("Slot", "", "");
					INI.EraseSection("Slot");
				}
				for (int slot = 0; slot < 8; slot++)
				{
					moduleNames[slot] = " ";
					string module = new string(' ', 30);
					int Result = Sys.GetModuleName((byte)slot, ref module);
					if (Result == 255)
					{
						byte[] Receive = new byte[32];

						Sys.ChangeSlot((byte)slot);
						{
							UART.SendCmd(p, MISC.AnsiString("$00M"), Receive);
							string s1 = "";

							s1 = MISC.WideString(Receive);
							moduleNames[slot] = s1.Substring(3);
							INI.WriteString("Slot", "slot" + slot.ToString(), s1.Substring(3));
						}


						for (int i = 0; i < 32; i++)
						{
							Receive[i] = 0x00;
						}
					}
					else if (Result > 0)
					{
						moduleNames[slot] = module;
						INI.WriteString("Slot", "slot" + slot.ToString(), moduleNames[slot]);
						module = " ";
					}
				}


			}
			// Both branches end here, so Close is called on p even when Open returned -1.
			UART.Close(p);
			INI.Close();
		}
		#endregion slotmodule
		/// <summary>
		/// Kills every process whose ToString() is not one of the seven listed names, including
		/// Backup_Utility.exe, calling DisableWatchDog for 0 and 1 before each kill. The name match
		/// is exact and case-sensitive.
		/// </summary>
		public void CloseAllUnnecessaryProcess()
		{
			Process[] PL = Process.GetProcesses();
			int i = 0;
			for (i = 0; i < PL.Length; i++)
			{
				Process p = PL[i];
				if (p.ToString() != "NK.EXE" && p.ToString() != "filesys.exe" && p.ToString() != "device.exe" && p.ToString() != "gwes.exe" && p.ToString() != "explorer.exe" && p.ToString() != "services.exe" && p.ToString() != "Backup_Utility.exe")
				{
					Sys.WDT.DisableWatchDog(0);
					Sys.WDT.DisableWatchDog(1);
					p.Kill();
				}
			}

		}

		/// <summary>
		/// "system_disk" selects the relative folder System_Disk\; any other argument selects
		/// Micro_SD\Micro_SD.
		/// </summary>
		public void DeleteSystem_disk(string s)
		{
			string[] paths = new string[1];
			if (s == "system_disk")
				paths[0] = "System_Disk\\";
			else
				paths[0] = "Micro_SD\\Micro_SD";
			RecursiveFileProcessor.Main(paths);
		}


		#region recursive
        /// <summary>
        /// Empties folders. Each argument that is a file is deleted. A directory has its files
        /// deleted and its subfolders emptied and removed, while the top folder itself stays.
        /// Errors on single files or folders are ignored, and files whose path contains
        /// "Ionic.Zip.CF.dll" are kept.
        /// </summary>
        public class RecursiveFileProcessor
        {
            public static void Main(string[] args)
            {
                foreach (string path in args)
                {
                    if (File.Exists(path))
                    {
                        // This path is a file
                        ProcessFile(path);
                    }
                    else if (Directory.Exists(path))
                    {
                        // This path is a directory
                        ProcessDirectory(path);
                    }
                    else
                    {
                    }
                }
            }

            // Process all files in the directory passed in, recurse on any directories 
            // that are found, and process the files they contain.
            public static void ProcessDirectory(string targetDirectory)
            {
                // Process the list of files found in the directory.
                string[] fileEntries = Directory.GetFiles(targetDirectory);
                foreach (string fileName in fileEntries)
                    ProcessFile(fileName);

                // Recurse into subdirectories of this directory.
                string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
                foreach (string subdirectory in subdirectoryEntries)
                {
                    ProcessDirectory(subdirectory);
                    try
                    {
                        // Directory.Delete without recursion succeeds only on an empty folder, so
                        // a subfolder still holding a kept or locked file stays and the error is
                        // swallowed.
                        Directory.Delete(subdirectory);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            // Deletes the file unless it is the zip library.
            public static void ProcessFile(string path)
            {
				try
				{
					if (path.IndexOf("Ionic.Zip.CF.dll") == -1)
						File.Delete(path);
				}
				catch (System.Exception)
				{
				}
            }
        }
		#endregion
	}
}
