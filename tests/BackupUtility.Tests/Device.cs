using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BackupUtility;
using Microsoft.Win32;
using PACNET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Answers the program's modal dialogs as a user would: the folder and file choosers with Path,
/// each message box with Yes, else OK, keeping its text in Messages.
/// </summary>
public sealed class Dialogs : IDisposable
{
	public readonly List<string> Messages = new List<string>();
	public string Path;
	readonly Timer timer = new Timer();

	public Dialogs(string path)
	{
		Path = path;
		// The WinForms timer still ticks while ShowDialog blocks, because the modal loop pumps
		// messages. So every 50 ms it answers whatever dialog is up.
		timer.Interval = 50;
		timer.Tick += delegate
		{
			// Answering closes forms, which changes OpenForms, so the list is copied first.
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
				Answer(form);
		};
		timer.Start();
	}

	static object Field(object owner, Type type, string name)
	{
		return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
	}

	void Answer(Form form)
	{
		// This matches internal form types of the WinForms implementation and reads their private
		// fields by name, so it depends on that implementation.
		if (form.GetType().Name == "MessageBoxForm")
		{
			Messages.Add((string)Field(form, form.GetType(), "msgbox_text"));
			// Unused button slots are null. First throws when a box has neither Yes nor OK.
			Button[] buttons = ((Button[])Field(form, form.GetType(), "buttons")).Where(b => b != null).ToArray();
			(buttons.FirstOrDefault(b => b.Text == "Yes") ?? buttons.First(b => b.Text == "OK")).PerformClick();
		}
		else if (form.GetType().Name == "DialogForm")
		{
			object dialog = Field(form, form.GetType(), "owner");
			FolderBrowserDialog folders = dialog as FolderBrowserDialog;
			if (folders != null)
			{
				folders.SelectedPath = Path;
				// Setting DialogResult closes the folder chooser as if OK were pressed.
				form.DialogResult = DialogResult.OK;
				return;
			}
			((ComboBox)Field(dialog, typeof(FileDialog), "fileNameComboBox")).Text = Path;
			((Button)Field(dialog, typeof(FileDialog), "openSaveButton")).PerformClick();
		}
	}

	public void Dispose()
	{
		timer.Dispose();
	}
}

/// <summary>
/// The stand-in WinPAC as the tests find it and leave it: the program runs from its root, the test's
/// backups go to Folder, and what a test changes (memory images, HKLM\init, its files) is put back.
/// </summary>
public sealed class Device : IDisposable
{
	public const string EEPROMImage = "/var/lib/winpac/eeprom.img", SRAMImage = "/var/lib/winpac/sram.img";
	public const string MicroSDFile = "/Micro_SD/Micro_SD/test.txt", MicroSDAdded = "/Micro_SD/Micro_SD/added.txt", SystemDiskFile = "/System_Disk/Tests/test.txt";
	public readonly string Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BackupUtilityTests");
	public readonly Form1 Form = new Form1();
	/// <summary>
	/// Field initializers run before the constructor, so these copies hold the state from before
	/// the test. Dispose writes them back.
	/// </summary>
	readonly byte[] eeprom = File.ReadAllBytes(EEPROMImage), sram = File.ReadAllBytes(SRAMImage);
	readonly object launch81 = Launch81;

	public Device()
	{
		// The program's relative paths resolve against the device root.
		Environment.CurrentDirectory = "/";
		Directory.CreateDirectory(Folder);
		Directory.CreateDirectory("/System_Disk/Tests");
		File.WriteAllText(MicroSDFile, "micro sd");
		File.WriteAllText(SystemDiskFile, "system disk");
		Form.Show();
	}

	public static void Write(uint address, int type, params byte[] bytes)
	{
		Memory.WriteMemory(address, bytes, (uint)bytes.Length, type);
	}

	public static byte[] Read(uint address, int type, int length)
	{
		byte[] bytes = new byte[length];
		Memory.ReadMemory(address, bytes, (uint)length, type);
		return bytes;
	}

	public static void SetLaunch81(object value)
	{
		using (RegistryKey init = Registry.LocalMachine.OpenSubKey("init", true))
			init.SetValue("Launch81", value);
	}

	public static void SetHWID(string value)
	{
		using (RegistryKey moduleType = Registry.LocalMachine.OpenSubKey("HARDWARE\\MODULETYPE", true))
			moduleType.SetValue("HWID", value);
	}

	public static object Launch81
	{
		get
		{
			using (RegistryKey init = Registry.LocalMachine.OpenSubKey("init"))
				return init.GetValue("Launch81");
		}
	}

	public static T Control<T>(Form form, string name) where T : Control
	{
		return (T)form.Controls.Find(name, true).Single();
	}

	public static void Click(Form form, string button)
	{
		Control<Button>(form, button).PerformClick();
	}

	/// <summary>
	/// Backup menu, the note, the boxes left unchecked, Start, the folder chooser: the .wpb made.
	/// </summary>
	public string Backup(string note, params string[] cleared)
	{
		// Menu items: 0 is Backup, 1 is Restore, 2 is Help.
		Form.Menu.MenuItems[0].PerformClick();
		backupSet set = Form.OwnedForms.OfType<backupSet>().Single();
		Control<TextBox>(set, "txtNote").Text = note;
		foreach (string box in cleared)
			Control<CheckBox>(set, box).Checked = false;
		// Dialogs must be running before the click, which blocks in the modal folder chooser.
		using (new Dialogs(Folder))
			Click(set, "button1");
		return Folder + "/Backup/" + Form.BackupFileName + ".wpb";
	}

	/// <summary>
	/// Restore menu, the file chooser and the offer to close other programs: the restore window.
	/// </summary>
	public restore OpenRestore(string wpb, Dialogs dialogs)
	{
		dialogs.Path = wpb;
		Form.Menu.MenuItems[1].PerformClick();
		// Null when the program refused the file and opened no restore window.
		return Form.OwnedForms.OfType<restore>().SingleOrDefault(r => r.Visible);
	}

	public string Log(string name)
	{
		return Form.getCurrDir() + "/" + name;
	}

	public void Dispose()
	{
		Form.Dispose();
		File.WriteAllBytes(EEPROMImage, eeprom);
		File.WriteAllBytes(SRAMImage, sram);
		SetLaunch81(launch81);
		File.Delete(MicroSDFile);
		File.Delete(MicroSDAdded);
		Directory.Delete("/System_Disk/Tests", true);
		Directory.Delete(Folder, true);
		// Present only when a test left a restore unfinished.
		if (Directory.Exists("/Micro_SD/BackupFileTemp1"))
			Directory.Delete("/Micro_SD/BackupFileTemp1", true);
	}
}
