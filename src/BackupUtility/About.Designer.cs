namespace BackupUtility
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// The program's name and version.
	/// </summary>
	public partial class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labName;
		private System.Windows.Forms.Label labVersion;
		private System.Windows.Forms.Button button1;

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
			this.labName = new System.Windows.Forms.Label();
			this.labVersion = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labName
			// 
			this.labName.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labName.Location = new System.Drawing.Point(16, 16);
			this.labName.Name = "labName";
			this.labName.Size = new System.Drawing.Size(200, 20);
			this.labName.Text = "Backup Utility";
			// 
			// labVersion
			// 
			this.labVersion.Location = new System.Drawing.Point(16, 44);
			this.labVersion.Name = "labVersion";
			this.labVersion.Size = new System.Drawing.Size(200, 20);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(70, 76);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(92, 26);
			this.button1.TabIndex = 0;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// About
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(232, 114);
			this.ControlBox = false;
			this.Controls.Add(this.button1);
			this.Controls.Add(this.labVersion);
			this.Controls.Add(this.labName);
			this.Name = "About";
			this.Text = "About";
			this.Load += new System.EventHandler(this.About_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
