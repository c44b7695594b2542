/*
 * Drives each job of the program through its menus, windows and dialogs on a `Device`, then checks
 * the outcome. Outcomes are checked in the `.wpb` archive, read back with Ionic.Zip, or in the
 * memory images, registry and files the job should have changed. Each test opens its own `Device`,
 * and disposing it puts that state back. Tests that edit `backup.ini` rewrite the archive in place
 * before restoring from it.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BackupUtility;
using Ionic.Zip;
using Xunit;

/// <summary>
/// One test a job, through the program's own windows and menus on the stand-in WinPAC.
/// </summary>
public class JobTests
{
	/// <summary>
	/// The title and About box are expected to show the full four-part assembly version.
	/// </summary>
	static string Version = typeof(Form1).Assembly.GetName().Version.ToString();

	/// <summary>
	/// Unpacks one archive entry into memory so its bytes or text can be compared.
	/// </summary>
	static byte[] Entry(ZipFile zip, string name)
	{
		using (MemoryStream bytes = new MemoryStream())
		{
			zip[name].Extract(bytes);
			return bytes.ToArray();
		}
	}

	[Fact]
	public void MainWindowOpensWithItsMenusAndVersion()
	{
		using (Device device = new Device())
		{
			Assert.Equal("Backup Utility [" + Version + "]", device.Form.Text);
			Assert.Equal(new[] { "Backup", "Restore", "Help" }, device.Form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
		}
	}

	[Fact]
	public void HelpAboutShowsTheVersionAndCloses()
	{
		using (Device device = new Device())
		{
			// Help is menu 2 and About its first item. The About window's OK button must hide it
			// again.
			device.Form.Menu.MenuItems[2].MenuItems[0].PerformClick();
			About about = device.Form.OwnedForms.OfType<About>().Single();
			Assert.Equal("Version " + Version, Device.Control<Label>(about, "labVersion").Text);
			Device.Click(about, "button1");
			Assert.False(about.Visible);
		}
	}

	[Fact]
	public void BackupWritesTheDeviceIntoAWpbFile()
	{
		using (Device device = new Device())
		{
			// Marker bytes go at known EEPROM (type 1) and SRAM (type 0) image offsets, so their
			// place in the archive can be checked.
			Device.Write(0x100, 1, 1, 2, 3);
			Device.Write(0x20000 + 40 * 0x100, 1, 4, 5, 6);
			Device.Write(0x1000000, 0, 7, 8);
			Device.Write(0x200, 0, 9, 10);
			string wpb = device.Backup("before the update");

			using (ZipFile zip = ZipFile.Read(wpb))
			{
				// The split on '\n' keeps any '\r', so an exact `Contains` match also checks that
				// `backup.ini` lines end with a bare newline.
				string[] ini = Encoding.UTF8.GetString(Entry(zip, "backup.ini")).Split('\n');
				foreach (string line in new[] { "Note=before the update", "Platform=WP8X4X", "SlotCount=8", "Slot0=8114", "Slot1=87017", "TotalComPort=1", "Slot0ComPorNumber=4", "Language=English" })
					Assert.Contains(line, ini);
				Assert.Contains("[HKEY_LOCAL_MACHINE\\init]", Encoding.UTF8.GetString(Entry(zip, "Reg.reg")));
				byte[] eeprom = Entry(zip, "EEPROM.byte");
				// The EEPROM entry is 64 × 256 = 16384 bytes. The marker written at 0x20000 + 40 ×
				// 0x100 is expected at 40 × 0x100 = 10240 in it.
				Assert.Equal(64 * 256, eeprom.Length);
				Assert.Equal(new byte[] { 1, 2, 3 }, eeprom.Skip(0x100).Take(3));
				Assert.Equal(new byte[] { 4, 5, 6 }, eeprom.Skip(40 * 0x100).Take(3));
				byte[] sram = Entry(zip, "SRAM.byte");
				// The SRAM entry is 512 × 256 = 131072 bytes. The marker at image offset 0x1000000
				// is expected at 0, and the one at 0x200 at 32 × 256 + 0x200 = 8704.
				Assert.Equal(512 * 256, sram.Length);
				Assert.Equal(new byte[] { 7, 8 }, sram.Take(2));
				Assert.Equal(new byte[] { 9, 10 }, sram.Skip(32 * 256 + 0x200).Take(2));
				Assert.Equal("micro sd", Encoding.UTF8.GetString(Entry(zip, "Micro_SD/test.txt")));
				Assert.Equal("system disk", Encoding.UTF8.GetString(Entry(zip, "System_Disk/Tests/test.txt")));
			}
			// The temporary folder used while building the archive must be gone once the backup
			// ends.
			Assert.False(Directory.Exists("/Micro_SD/BackupFileTemp"));
			string log = device.Log(device.Form.BackupFileName + "_Backup_log.txt");
			Assert.Contains("Backup finish", File.ReadAllText(log));
			File.Delete(log);
		}
	}

	[Fact]
	public void BackupWithNoItemCheckedSaysSoAndWritesNothing()
	{
		using (Device device = new Device())
		using (Dialogs dialogs = new Dialogs(device.Folder))
		{
			device.Form.Menu.MenuItems[0].PerformClick();
			backupSet set = device.Form.OwnedForms.OfType<backupSet>().Single();
			CheckBox all = Device.Control<CheckBox>(set, "chkAllSystem");
			// Checking All and then clearing it is expected to leave every item unchecked, so
			// Start finds nothing selected.
			all.CheckState = CheckState.Checked;
			all.CheckState = CheckState.Unchecked;
			Device.Click(set, "button1");
			Assert.Equal(new[] { "You have not selected any items" }, dialogs.Messages);
			// After the warning, the backup window stays open and no `Backup` folder is made.
			Assert.True(set.Visible);
			Assert.False(Directory.Exists(device.Folder + "/Backup"));
		}
	}

	[Fact]
	public void RestoreOpensTheBackupsInformationWithOnlyItsItems()
	{
		using (Device device = new Device())
		{
			string wpb = device.Backup("registry and EEPROM", "chkSRAM", "chkSystem_Disk", "chkMicroSD");
			// The chooser path is null here because `OpenRestore` sets it to the archive just
			// before using the menu.
			using (Dialogs dialogs = new Dialogs(null))
			{
				restore window = device.OpenRestore(wpb, dialogs);
				// The one message expected is the offer to close other running programs, which
				// `Dialogs` answers with Yes.
				Assert.Contains("Do you want to close those programs?", dialogs.Messages.Single());
				Assert.Equal(new[] { "NK.EXE", "filesys.exe", "device.exe", "gwes.exe", "services.exe", "explorer.exe" }, BackupUtility.Process.GetProcesses().Select(p => p.ToString()));
				string[] information = Device.Control<ListBox>(window, "listBoxSystem").Items.Cast<string>().ToArray();
				foreach (string line in new[] { "Language=English", "OS Version=1.8.2.3", "Platform=WP8X4X", "Annotation=registry and EEPROM", "MAC2 address=00:0D:E0:6A:10:02" })
					Assert.Contains(line, information);
				Assert.Contains(information, line => line.StartsWith("64-bit Searial Number="));
				Assert.Contains(information, line => line.StartsWith("BP Version="));
				// Only the items saved in the archive (registry and EEPROM here) stay enabled.
				// Those left out, and All, are disabled.
				foreach (string box in new[] { "chkRegistry", "chkEEPORM" })
					Assert.True(Device.Control<CheckBox>(window, box).Enabled, box);
				foreach (string box in new[] { "chkSRAM", "chkSystem_Disk", "chkMicroSD", "chkAllSystem" })
					Assert.False(Device.Control<CheckBox>(window, box).Enabled, box);
			}
		}
	}

	[Fact]
	public void RestoreRefusesAFileWithoutBackupIni()
	{
		using (Device device = new Device())
		using (Dialogs dialogs = new Dialogs(null))
		{
			string wpb = device.Folder + "/other.wpb";
			using (ZipFile zip = new ZipFile())
			{
				zip.AddEntry("readme.txt", "not a backup");
				zip.Save(wpb);
			}
			// With no `backup.ini`, no visible restore window opens, so `OpenRestore` returns
			// null.
			Assert.Null(device.OpenRestore(wpb, dialogs));
			Assert.Equal(new[] { "Invalid File format" }, dialogs.Messages);
			Assert.False(Directory.Exists("/Micro_SD/BackupFileTemp1"));
		}
	}

	[Fact]
	public void MoreInformationShowsWhatBackupIniHolds()
	{
		using (Device device = new Device())
		{
			string wpb = device.Backup("note", "chkSRAM", "chkSystem_Disk", "chkMicroSD");
			using (ZipFile zip = ZipFile.Read(wpb))
			{
				// As from a device with one start-up program and an I-8041 in slot 1.
				string[] ini = Encoding.UTF8.GetString(Entry(zip, "backup.ini")).Split('\n');
				// Keeps `program1` as the only program line and renames the slot 1 module. The
				// tree should then show one start-up program and an I-8041.
				zip.UpdateEntry("backup.ini", string.Join("\n", ini.Where(line => !line.StartsWith("program") || line.StartsWith("program1=")).Select(line => line.Replace("Slot1=87017", "Slot1=8041"))));
				zip.Save();
			}
			using (Dialogs dialogs = new Dialogs(null))
				Device.Click(device.OpenRestore(wpb, dialogs), "btnMoreBackupDataInformation");
			MoreBackupDataInformation more = device.Form.OwnedForms.Single(f => f.Visible).OwnedForms.OfType<MoreBackupDataInformation>().Single();
			TreeView tree = Device.Control<TreeView>(more, "treeView1");
			ListBox shown = Device.Control<ListBox>(more, "lbMsg1");
			TreeNode root = tree.Nodes[0];
			// Selecting a node refills the message list, so this returns what the window shows for
			// that node.
			System.Func<TreeNode, string[]> select = selected =>
			{
				tree.SelectedNode = selected;
				return shown.Items.Cast<string>().ToArray();
			};
			// Flattens the root's children and their children, so a node can be looked up by its
			// text alone.
			TreeNode[] all = root.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).ToArray();
			System.Func<string, TreeNode> node = text => all.Single(n => n.Text == text);

			Assert.Equal(new[] { "File name=" + Path.GetFileNameWithoutExtension(wpb) }, select(root));
			Assert.Equal(new[] { "Module name=8114" }, select(node("Slot0")));
			Assert.Equal(new[] { "Module name=8041" }, select(node("Slot1")));
			Assert.StartsWith("Program1=" + Device.Launch81, select(node("AutonExecution")).Single());
			// An empty slot is expected to read `NULL`.
			Assert.Equal(new[] { "Module name=NULL" }, select(node("Slot2")));
			string[] lan1 = select(node("LAN1"));
			Assert.Equal("LAN1 DHCP=OFF", lan1[0]);
			Assert.StartsWith("LAN1 IP Address=192.0.2.10", lan1[1]);
			Assert.Equal(new[] { "LAN2 DHCP=ON" }, select(node("LAN2")));
			Assert.Contains(select(node("System Memory Setting")), line => line.StartsWith("Allocated Storage Memory=") && line.EndsWith("KB"));
			TreeNode ports = node("Multi-serial port wizard").Nodes.Cast<TreeNode>().Single();
			Assert.Equal("Slot0=8114", ports.Text);
			Assert.Equal(new[] { "MSA1", "MSA2", "MSA3", "MSA4" }, ports.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}
	}

	[Fact]
	public void StartRestoreBringsEachItemBack()
	{
		using (Device device = new Device())
		{
			Device.Write(0x100, 1, 1, 2, 3);
			Device.Write(0x1000000, 0, 7, 8);
			string launch81 = (string)Device.Launch81;
			string wpb = device.Backup("all");

			Device.Write(0x100, 1, 0, 0, 0);
			Device.Write(0x1000000, 0, 0, 0);
			Device.SetLaunch81("\\System_Disk\\Changed.exe");
			File.WriteAllText(Device.MicroSDFile, "changed");
			File.WriteAllText(Device.MicroSDAdded, "added");
			File.WriteAllText(Device.SystemDiskFile, "changed");
			File.WriteAllText("/System_Disk/Tests/added.txt", "added");
			using (Dialogs dialogs = new Dialogs(null))
			{
				Device.Click(device.OpenRestore(wpb, dialogs), "button1");
				// Message 0 is the offer to close other programs. With nothing cleared, five boxes
				// are checked when the backup starts: Registry, System_Disk, EEPROM, SRAM and
				// Micro_SD. So the restore should count 5 items.
				Assert.StartsWith("Total number of restore items=5", dialogs.Messages[1]);
				Assert.EndsWith("Check the OK to reboot System", dialogs.Messages.Last());
				Assert.DoesNotContain("fail", dialogs.Messages.Last());
			}

			// Each value changed after the backup must return to its backed-up state. Files added
			// since then must be removed from the restored folders.
			Assert.Equal(launch81, Device.Launch81);
			Assert.Equal(new byte[] { 1, 2, 3 }, Device.Read(0x100, 1, 3));
			Assert.Equal(new byte[] { 7, 8 }, Device.Read(0x1000000, 0, 2));
			Assert.Equal("micro sd", File.ReadAllText(Device.MicroSDFile));
			Assert.False(File.Exists(Device.MicroSDAdded));
			Assert.Equal("system disk", File.ReadAllText(Device.SystemDiskFile));
			Assert.False(File.Exists("/System_Disk/Tests/added.txt"));
			Assert.False(Directory.Exists("/Micro_SD/BackupFileTemp1"));
			string log = device.Log(Path.GetFileNameWithoutExtension(wpb) + "_Restore_log.txt");
			string restored = File.ReadAllText(log);
			Assert.Contains("Restore is finished", restored);
			// System_Disk is expected as the fifth of the five restored items in the log.
			Assert.Contains("Restore the System_Disk ok (5/5)", restored);
			File.Delete(log);
		}
	}

	[Fact]
	public void StartRestoreRefusesABackupOfAnotherPlatform()
	{
		using (Device device = new Device())
		{
			string wpb = device.Backup("other platform", "chkSystem_Disk", "chkMicroSD");
			using (ZipFile zip = ZipFile.Read(wpb))
			{
				string ini = Encoding.UTF8.GetString(Entry(zip, "backup.ini"));
				// Only the platform name in `backup.ini` changes, so the platform check is the
				// only cause of refusal.
				zip.UpdateEntry("backup.ini", ini.Replace("Platform=WP8X4X", "Platform=VP25W1"));
				zip.Save();
			}
			Device.Write(0x100, 1, 9);
			using (Dialogs dialogs = new Dialogs(null))
			{
				Device.Click(device.OpenRestore(wpb, dialogs), "button1");
				Assert.Contains("You cannot restore the backup file to this device.", dialogs.Messages.Last());
			}
			// The byte written after the backup survives, which shows that no EEPROM data was
			// restored.
			Assert.Equal(new byte[] { 9 }, Device.Read(0x100, 1, 1));
			Assert.False(Directory.Exists("/Micro_SD/BackupFileTemp1"));
			// The refused restore still writes a log, and the test deletes it.
			File.Delete(device.Log(Path.GetFileNameWithoutExtension(wpb) + "_Restore_log.txt"));
		}
	}

	[Fact]
	public void CancelRestoreClosesTheWindowAndRemovesTheTemporaryFolder()
	{
		using (Device device = new Device())
		{
			string wpb = device.Backup("cancel", "chkSRAM", "chkSystem_Disk");
			using (Dialogs dialogs = new Dialogs(null))
			{
				restore window = device.OpenRestore(wpb, dialogs);
				// The archive is unpacked into the temporary folder as soon as the restore window
				// opens. Cancel must remove it.
				Assert.True(Directory.Exists("/Micro_SD/BackupFileTemp1"));
				Device.Click(window, "button2");
				Assert.False(window.Visible);
				Assert.False(Directory.Exists("/Micro_SD/BackupFileTemp1"));
			}
			// Without Micro_SD in the archive, its restore box must be disabled.
			wpb = device.Backup("no Micro_SD", "chkSRAM", "chkSystem_Disk", "chkMicroSD");
			using (Dialogs dialogs = new Dialogs(null))
				Assert.False(Device.Control<CheckBox>(device.OpenRestore(wpb, dialogs), "chkMicroSD").Enabled);
		}
	}
}
