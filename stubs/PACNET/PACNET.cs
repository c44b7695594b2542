// Stand-in for PACNET.dll, the managed SDK of the ICP DAS WinPAC controller. The controller is a
// device and is not rebuilt: this holds only the members that Backup Utility calls, answering as a
// WinPAC with an I-8114 in slot 0, an I-87017 in slot 1 and slots 2-7 empty, its EEPROM and SRAM
// kept in image files and its registry in the one that Microsoft.Win32.Registry shows.
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace PACNET
{
	public static class Sys
	{
		// Slot modules: a name for a parallel module, "*" for a serial I-87K one answering on the UART.
		internal static readonly string[] Modules = { "8114", "*87017", "", "", "", "", "", "" };
		internal static byte CurrentSlot = 0;

		public static class WDT
		{
			public static void DisableWatchDog(int watchDog)
			{
			}
		}

		public static string GetOSVersion() { return "1.8.2.3"; }
		public static int GetSlotCount() { return Modules.Length; }
		public static string GetSerialNumber() { return "01-8C-3E-52-15-00-00-A7"; }
		public static string GetCPUVersion() { return "1.0.0.4"; }
		public static string GetBackplaneID() { return "1.0.2.0"; }

		public static string GetMacAddress(int lan)
		{
			return "00:0D:E0:6A:10:0" + lan;
		}

		public static int GetModuleName(byte slot, ref string name)
		{
			string module = Modules[slot];
			if (module.Length == 0)
				return 0;
			if (module[0] == '*')
				return 255;
			name = module;
			return 1;
		}

		public static void ChangeSlot(byte slot)
		{
			CurrentSlot = slot;
		}

		/// <summary>
		/// Only prints a line here; the WinPAC SDK restarts the controller.
		/// </summary>
		public static void Reboot()
		{
			Console.WriteLine("WinPAC stand-in: reboot requested");
		}
	}

	public static class Memory
	{
		// type 0: SRAM, 1: EEPROM; the address is the offset in the image file.
		const string ImageFolder = "/var/lib/winpac";

		public static void EnableEEPROM(bool enable)
		{
		}

		static FileStream Open(int type)
		{
			Directory.CreateDirectory(ImageFolder);
			return new FileStream(Path.Combine(ImageFolder, type == 1 ? "eeprom.img" : "sram.img"), FileMode.OpenOrCreate);
		}

		public static void ReadMemory(uint address, byte[] buffer, uint length, int type)
		{
			using (FileStream fs = Open(type))
			{
				Array.Clear(buffer, 0, (int)length);
				fs.Seek(address, SeekOrigin.Begin);
				int read = 0, n;
				while (read < length && (n = fs.Read(buffer, read, (int)length - read)) > 0)
					read += n;
			}
		}

		public static void WriteMemory(uint address, byte[] buffer, uint length, int type)
		{
			using (FileStream fs = Open(type))
			{
				fs.Seek(address, SeekOrigin.Begin);
				fs.Write(buffer, 0, (int)length);
			}
		}
	}

	public static class PAC_Reg
	{
		// A path is HKEY_...\key\...\valueName; one ending in '\' names a key.
		static RegistryKey OpenKey(string path, out string valueName)
		{
			int hive = path.IndexOf('\\'), last = path.LastIndexOf('\\');
			valueName = path.Substring(last + 1);
			RegistryKey root;
			switch (path.Substring(0, hive))
			{
				case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
				case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
				case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
				default: root = Registry.Users; break;
			}
			return last > hive ? root.OpenSubKey(path.Substring(hive + 1, last - hive - 1)) : root;
		}

		static object GetValue(string path)
		{
			string valueName;
			using (RegistryKey key = OpenKey(path, out valueName))
				return key == null ? null : key.GetValue(valueName);
		}

		public static bool RegKeyExist(string path)
		{
			string valueName;
			using (RegistryKey key = OpenKey(path, out valueName))
				return key != null && (valueName.Length == 0 || key.GetValue(valueName) != null);
		}

		public static uint RegGetDWORD(string path)
		{
			object value = GetValue(path);
			return value is int ? (uint)(int)value : 0;
		}

		// Writes the value and a '\0' into the caller's string, as the SDK does on the device.
		public static unsafe void RegGetString(string path, string buffer, uint byteLength)
		{
			object value = GetValue(path);
			if (value == null)
				return;
			string text = value.ToString() + "\0";
			int length = Math.Min(text.Length, Math.Min(buffer.Length, (int)byteLength / 2));
			fixed (char* p = buffer)
			{
				for (int i = 0; i < length; i++)
					p[i] = text[i];
			}
		}
	}

	public static class UART
	{
		public static IntPtr Open(string port)
		{
			return (IntPtr)1;
		}

		// Answers "$00M" (read the module name) for the I-87K module in the slot chosen by Sys.ChangeSlot.
		public static void SendCmd(IntPtr handle, byte[] command, byte[] reply)
		{
			string module = Sys.Modules[Sys.CurrentSlot];
			if (MISC.WideString(command) == "$00M" && module.StartsWith("*"))
			{
				byte[] answer = MISC.AnsiString("!00" + module.Substring(1));
				Array.Copy(answer, reply, Math.Min(answer.Length, reply.Length));
			}
		}

		public static void Close(IntPtr handle)
		{
		}
	}

	public static class MISC
	{
		public static byte[] AnsiString(string text)
		{
			return Encoding.ASCII.GetBytes(text + "\0");
		}

		public static string WideString(byte[] bytes)
		{
			string text = Encoding.ASCII.GetString(bytes);
			int end = text.IndexOf('\0');
			return end < 0 ? text : text.Substring(0, end);
		}
	}
}
