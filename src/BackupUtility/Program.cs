/*
 * Starts the program by running Form1 as the main window until it closes.
 */
using System.Windows.Forms;

namespace BackupUtility
{
	public static class Program
	{
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
