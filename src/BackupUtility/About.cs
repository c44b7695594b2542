/*
 * Shows the running assembly's version, set when the form loads, and closes when its button is
 * clicked.
 */
namespace BackupUtility
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;

	/// <summary>
	/// The program's name and version.
	/// </summary>
	public partial class About : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

		public About()
		{
			InitializeComponent();
		}

		private void About_Load(object sender, EventArgs e)
		{
			// GetExecutingAssembly returns the assembly that contains this form, so the text
			// follows that build's version.
			labVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
