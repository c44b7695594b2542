/*
 * Lists the device's processes by taking a toolhelp snapshot and walking its entries through one
 * raw byte buffer, reading each ID and exe name at fixed offsets. Instances come only from
 * GetProcesses, since the constructor is private; Kill then uses the stored ID to open and end
 * that process.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace BackupUtility
{
	/// <summary>
	/// A process running on the CE device, listed through toolhelp.dll.
	/// </summary>
	public class Process
	{
		private const uint TH32CS_SNAPPROCESS = 0x00000002;
		private static readonly IntPtr INVALID_HANDLE_VALUE = (IntPtr)(-1);
		// PROCESSENTRY32: nine DWORDs, szExeFile[MAX_PATH] (WCHAR), two DWORDs
		private const int PROCESSENTRY32_SIZE = 564;
		/// <summary>
		/// dwSize and cntUsage, four bytes each, come first, so th32ProcessID starts at byte 8.
		/// </summary>
		private const int PROCESSID_OFFSET = 8;
		/// <summary>
		/// Nine four-byte fields come before szExeFile, so it starts at 9 × 4 = 36; its 520 bytes
		/// plus two more DWORDs bring the total to 564.
		/// </summary>
		private const int EXEFILE_OFFSET = 36;
		private const int MAX_PATH = 260;

		[DllImport("toolhelp.dll")]
		private static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processID);

		[DllImport("toolhelp.dll")]
		private static extern int Process32First(IntPtr snapshot, byte[] entry);

		[DllImport("toolhelp.dll")]
		private static extern int Process32Next(IntPtr snapshot, byte[] entry);

		[DllImport("toolhelp.dll")]
		private static extern int CloseToolhelp32Snapshot(IntPtr snapshot);

		[DllImport("coredll.dll")]
		private static extern IntPtr OpenProcess(int desiredAccess, bool inheritHandle, int processID);

		[DllImport("coredll.dll")]
		private static extern bool TerminateProcess(IntPtr process, uint exitCode);

		[DllImport("coredll.dll")]
		private static extern bool CloseHandle(IntPtr handle);

		private int processID;
		private string exeFile;

		private Process(int processID, string exeFile)
		{
			this.processID = processID;
			this.exeFile = exeFile;
		}

		/// <summary>
		/// the process's exe file name
		/// </summary>
		public override string ToString()
		{
			return exeFile;
		}

		public static Process[] GetProcesses()
		{
			ArrayList processes = new ArrayList();
			IntPtr snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
			// A failed snapshot gives an empty array rather than an error.
			if (snapshot == INVALID_HANDLE_VALUE)
				return new Process[0];
			byte[] entry = new byte[PROCESSENTRY32_SIZE];
			// The first four bytes hold dwSize, which must equal the buffer size before the first
			// call.
			BitConverter.GetBytes(PROCESSENTRY32_SIZE).CopyTo(entry, 0);
			for (int more = Process32First(snapshot, entry); more != 0; more = Process32Next(snapshot, entry))
			{
				// Decodes all 260 UTF-16 characters of the name field, then keeps only the text
				// before the first null.
				string exe = Encoding.Unicode.GetString(entry, EXEFILE_OFFSET, MAX_PATH * 2);
				processes.Add(new Process(BitConverter.ToInt32(entry, PROCESSID_OFFSET), exe.Substring(0, exe.IndexOf('\0'))));
			}
			CloseToolhelp32Snapshot(snapshot);
			return (Process[])processes.ToArray(typeof(Process));
		}

		public void Kill()
		{
			// If the process can't be opened, the handle is zero and nothing is terminated.
			IntPtr process = OpenProcess(0, false, processID);
			if (process != IntPtr.Zero)
			{
				TerminateProcess(process, 0);
				CloseHandle(process);
			}
		}
	}
}
