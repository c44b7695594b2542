/*
 * Reads a backup INI file from a fixed path when the form loads and turns each setting into a
 * "label=value" string held in a field. It then builds a tree of setting categories, and selecting
 * a node lists the matching strings in the list box below it. Load must run before any selection,
 * because AfterSelect only reads the fields that Load fills, and ShowMsg skips any field left null
 * because its key was missing. The slot section also works out serial port names for each module
 * under a "Multi-serial port wizard" node. TStringList is a separate ArrayList that saves its
 * items to, or loads them from, a text file with one line per item.
 */
#undef CF
using System;
using System.Drawing;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;
using PACNET;

/// <summary>
/// ArrayList that can be written to and read back from a text file, one item per line.
/// </summary>
public class TStringList : ArrayList
{
    public void SaveToFile(string fn)
    {
        // StreamWriter on a path creates the file or overwrites an existing one, so earlier
        // content is lost rather than appended to.
        StreamWriter sw = new StreamWriter(fn);
        for (int x = 0; x != this.Count; x++)
        {
            // WriteLine(object) writes each item's ToString text, so non-string items are saved as
            // their text form and come back as strings on load.
            sw.WriteLine(this[x]);
        }

        sw.Close();

    }

    public void LoadFromFile(string fn)
    {
        // Clearing first makes a load replace the list instead of appending to it.
        this.Clear();
        StreamReader sr = new StreamReader(fn);
        // Peek returns -1 at end of stream, so the loop adds one item per line until the file is
        // exhausted, including blank lines as empty strings.
        while (sr.Peek() >= 0)
        {
            this.Add(sr.ReadLine());
        }
        sr.Close();
    }

}

namespace BackupUtility
{
    public class MoreBackupDataInformation : Form
    {
        /// <summary>
        /// These setting fields stay null until Load finds their INI key, and ShowMsg skips null
        /// values, so missing settings are simply not shown.
        /// </summary>
        string DisplayResdution;
        string TaskBarHide;
        string TaskBarOnTop;
        string HTTPDocumentRootDirectory;
        string FTPservice;
        string FTPAllowAnonymous;
        string FTPAllowAnonymousUpload;
        string FTPDownloadDirectory;
        string SlotCount;
        string AllocatedStorageMemory;
        string AllocatedProgramMemory;
        private ListBox lbMsg1;

        public restore r1 = null;
        /// <summary>
        /// Prefixes used when port names roll over after number 8; k starts at 1, so rollover from
        /// the initial name moves on to "MSB", then "MSC", and so on.
        /// </summary>
        string[] Port_Prefix = new string[] { "MSA", "MSB", "MSC", "MSD", "MSE", "MSF","COM" };
        string Platform = "";

        /// <summary>
        /// Defaults to the bare "ON", which never equals "LAN1 DHCP=OFF", so a missing key means
        /// the static address fields are neither read nor shown.
        /// </summary>
        string LAN1DHCP = "ON";
        string LAN1Ip = "";
        string LAN1mask = "";
        string LAN1Gateway = "";
        string LAN1DNS = "";

        string LAN2DHCP = "ON";
        string LAN2Ip = "";
        string LAN2mask = "";
        string LAN2Gateway = "";
        string LAN2DNS = "";

        /// <summary>
        /// Holds program1..program10 from the INI at indexes 0..9.
        /// </summary>
        string[] program = new string[10];

        /// <summary>
        /// Indexed by slot number, each entry is "Slot&lt;i&gt;=&lt;module&gt;" or null when the
        /// slot key is missing.
        /// </summary>
        string[] SlotModule = new string[8];
        int TotalComPort = 0;
        /// <summary>
        /// Port count for each slot, read only when TotalComPort is nonzero; unparsable values
        /// become 0.
        /// </summary>
        int[] SlotComPortNumber = new int[8];
        string SlotComPorName = "";
        private TreeView treeView1;
        private static FileStream FS_log = null;
        public MoreBackupDataInformation()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Rebuilds the list box on each selection by matching the node text against fixed category
        /// names, so the texts here must equal the ones Load puts in the tree.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            lbMsg1.Items.Clear();
            int i;
            string msg;
            if (e.Node.Text == "Backup data Information")
            {
                // r1 must be assigned before the tree is used, since this node reads r1 directly.
                ShowMsg("File name=" + r1.RFName1, false);
            }
            if (e.Node.Text == "System Setting")
            {
                if (DisplayResdution != null) ShowMsg(DisplayResdution, false);
                ShowMsg(TaskBarHide, false);
                ShowMsg(TaskBarOnTop, false);
                ShowMsg(HTTPDocumentRootDirectory, false);
            }
            if (e.Node.Text == "LAN1")
            {
                ShowMsg(LAN1DHCP, false);
                if (LAN1DHCP == "LAN1 DHCP=OFF")
                {
                    ShowMsg(LAN1Ip, false);
                    ShowMsg(LAN1mask, false);
                    ShowMsg(LAN1Gateway, false);
                    ShowMsg(LAN1DNS, false);
                }
            }
            if (e.Node.Text == "LAN2")
            {
                ShowMsg(LAN2DHCP, false);
                if (LAN2DHCP == "LAN2 DHCP=OFF")
                {
                    ShowMsg(LAN2Ip, false);
                    ShowMsg(LAN2mask, false);
                    ShowMsg(LAN2Gateway, false);
                    ShowMsg(LAN2DNS, false);
                }
            }
            if (e.Node.Text == "Access")
            {
                ShowMsg(FTPservice, false);
                ShowMsg(FTPAllowAnonymous, false);
                ShowMsg(FTPAllowAnonymousUpload, false);
                ShowMsg(FTPDownloadDirectory, false);
            }
            if (e.Node.Text == "AutonExecution")
            {
                for (i = 0; i < 10; i++)
                {
                    ShowMsg(program[i], false);
                }
                
            }
            // Runs for every selection, not only slot nodes. Convert.ToInt32 of a null SlotCount
            // gives 0, so with no SlotCount key nothing happens here.
            for (i = 0; i < Convert.ToInt32(SlotCount); i++)
            {
                if (SlotModule[i] == null) continue;
                // Substring(5) drops "Slot<i>" for one-digit slots, so "Slot3=8114" gives "=8114".
                msg = SlotModule[i].Substring(5);
                // A stored value of a single space gives "= ", which is shown as "=NULL" instead.
                if (msg == "= ") msg = "=NULL";
                if (e.Node.Text == "Slot" + i.ToString()) ShowMsg("Module name" + msg, false);
                // On WP-5 platforms every slot node is named "XWboard:", so selecting one lists
                // the module of every filled slot, not just one.
                if (e.Node.Text == "XWboard:") ShowMsg("Module name" + msg, false);
            }
            if (e.Node.Text == "System Memory Setting")
            {
                ShowMsg(AllocatedStorageMemory, false);
                ShowMsg(AllocatedProgramMemory, false);
            }
        }

        /// <summary>
        /// Loads every setting first, then sets up the list box scroll width, then builds the tree,
        /// because slot and port nodes depend on SlotCount, Platform, SlotModule and the port
        /// values already read.
        /// </summary>
        private void MoreBackupDataInformation_Load(object sender, EventArgs e)
        {
            TIniFile ini = null;
            string str = null;
            ini = new TIniFile("\\Micro_SD\\BackupFileTemp1\\backup.ini");
            // "false" is the default for a missing key, so each check treats an absent key, and a
            // stored value of exactly "false", as not set.
            str = ini.ReadString("SystemSetting", "DisplayResdution", "false");
            if (str != "false")
            {
                DisplayResdution = "Display resdution=" + str;
            }

            str = ini.ReadString("OS", "Platform", "false");
            if (str != "false")
            {
                Platform = str;
            }
           
            str = ini.ReadString("SystemSetting", "TaskBarHide", "false");
            if (str != "false")
            {
                TaskBarHide = "Task bar auto hide=" + str;
            }

            str = ini.ReadString("SystemSetting", "TaskBarOnTop", "false");
            if (str != "false")
            {
                TaskBarOnTop = "Task bar always on top=" + str;
            }

            str = ini.ReadString("SystemSetting", "HTTPDocumentRootDirectory", "false");
            if (str != "false")
            {
                HTTPDocumentRootDirectory = "HTTP document root directory=" + str;
            }
            //////////////////////////////////////////////////////////////////////////
            str = ini.ReadString("EthernetSettingLAN1", "LAN1DHCP", "false");
            if (str != "false")
            {
                LAN1DHCP = "LAN1 DHCP=" + str;
            }

            // Static address fields are read only when DHCP is explicitly OFF; otherwise they stay
            // empty strings.
            if (LAN1DHCP == "LAN1 DHCP=OFF")
            {
                str = ini.ReadString("EthernetSettingLAN1", "LAN1Ip", "false");
                if (str != "false")
                {
                    LAN1Ip = "LAN1 IP Address=" + str;
                }

                str = ini.ReadString("EthernetSettingLAN1", "LAN1mask", "false");
                if (str != "false")
                {
                    LAN1mask = "LAN1 mask=" + str;
                }

                str = ini.ReadString("EthernetSettingLAN1", "LAN1Gateway", "false");
                if (str != "false")
                {
                    LAN1Gateway = "LAN1 Gateway=" + str;
                }

                str = ini.ReadString("EthernetSettingLAN1", "LAN1DNS", "false");
                if (str != "false")
                {
                    LAN1DNS = "LAN1 DNS=" + str;
                }
            }
            //////////////////////////////////////////////////////////////////////////
            str = ini.ReadString("EthernetSettingLAN2", "LAN2DHCP", "false");
            if (str != "false")
            {
                LAN2DHCP = "LAN2 DHCP=" + str;
            }

            if (LAN2DHCP == "LAN2 DHCP=OFF")
            {
                str = ini.ReadString("EthernetSettingLAN2", "LAN2Ip", "false");
                if (str != "false")
                {
                    LAN2Ip = "LAN2 IP Address=" + str;
                }

                str = ini.ReadString("EthernetSettingLAN2", "LAN2mask", "false");
                if (str != "false")
                {
                    LAN2mask = "LAN2 Mask=" + str;
                }

                str = ini.ReadString("EthernetSettingLAN2", "LAN2Gateway", "false");
                if (str != "false")
                {
                    LAN2Gateway = "LAN2 Gateway=" + str;
                }

                str = ini.ReadString("EthernetSettingLAN2", "LAN2DNS", "false");
                if (str != "false")
                {
                    LAN2DNS = "LAN2 DNS=" + str;
                }
            }
            //////////////////////////////////////////////////////////////////////////

            str = ini.ReadString("FTPSetting", "FTPservice", "false");
            if (str != "false")
            {
                FTPservice = "FTP service=" + str;
            }

            str = ini.ReadString("FTPSetting", "FTPAllowAnonymous", "false");
            if (str != "false")
            {
                FTPAllowAnonymous = "FTP allow anonymous=" + str;
            }
            
            str = ini.ReadString("FTPSetting", "FTPAllowAnonymousUpload", "false");
            if (str != "false")
            {
                FTPAllowAnonymousUpload = "FTP allow anonymous upload=" + str;
            }
            
            str = ini.ReadString("FTPSetting", "FTPDownloadDirectory", "false");
            if (str != "false")
            {
                FTPDownloadDirectory = "FTP down load directory=" + str;
            }

            //////////////////////////////////////////////////////////////////////////
            for (int i = 1; i < 11; i++)
            {
                // Keys are numbered from 1 while the array starts at 0, so program1 goes to
                // program[0].
                str = ini.ReadString("AutinExecution", "program" + i.ToString(), "false");
                if (str != "false")
                {
                    program[i-1] = "Program" + i.ToString() + "=" + str;

                }
            }
            //////////////////////////////////////////////////////////////////////////
           
            
            str = ini.ReadString("TheModuleOnSlot", "SlotCount", "false");
            if (str != "false")
            {
                SlotCount = str;
            }

            // SlotModule holds eight entries, so this loop relies on SlotCount being at most 8.
            for (int i = 0; i < Convert.ToInt32(SlotCount); i++)
            {
                str = ini.ReadString("TheModuleOnSlot", "Slot" + i.ToString(), "false");
                if (str != "false")
                {
                    SlotModule[i] = "Slot" + i.ToString() + "=" + str;
                }
            }

            str = ini.ReadString("TheModuleOnSlot", "TotalComPort", "false");
            if (str != "false")
            {
                // Parsed with Convert.ToInt16; zero or a missing key skips the port name and
                // per-slot port counts.
                TotalComPort = Convert.ToInt16(str);
            }
            if (TotalComPort != 0)
            {
                str = ini.ReadString("TheModuleOnSlot", "SlotComPorName", "false");
                if (str != "false")
                {
                    SlotComPorName = str;
                }

                for (int i = 0; i < Convert.ToInt32(SlotCount); i++)
                {
                    str = ini.ReadString("TheModuleOnSlot", "Slot" + i.ToString() + "ComPorNumber", "false");
                    if (str != "false")
                    {
                        // A port count that is not a number is stored as 0, so that slot gets no
                        // port nodes.
                        try
                        {
                            SlotComPortNumber[i] = Convert.ToInt32(str);
                        }
                        catch (Exception)
                        {
                            SlotComPortNumber[i] = 0;
                        }
                    }
                }
            }

            str = ini.ReadString("SystemMemorySetting", "labelAllocStor", "false");
            if (str != "false")
            {
                AllocatedStorageMemory = "Allocated Storage Memory=" + str;
            }

            str = ini.ReadString("SystemMemorySetting", "labelAllocPro", "false");
            if (str != "false")
            {
                AllocatedProgramMemory = "Allocated Program Memory=" + str;
            }
            ListBoxExtender lbe = new ListBoxExtender(lbMsg1);
            lbe.HorizontalScrollbar = true;
            // Wide scroll width with a horizontal scrollbar lets long "label=value" lines be
            // scrolled instead of cut off.
            lbe.SetScrollWidth(2000);


            //////////////////////////////////////////////////////////////////////////
            TreeNode node = treeView1.Nodes.Add("Backup data Information");
            node.Nodes.Add("System Setting");

            TreeNode etheneNode = node.Nodes.Add("Ethernet Setting");
            etheneNode.Nodes.Add("LAN1");
            etheneNode.Nodes.Add("LAN2");

            TreeNode ftpNode = node.Nodes.Add("FTP Setting");
            ftpNode.Nodes.Add("Access");
            node.Nodes.Add("AutonExecution");
            TreeNode slotNode = node.Nodes.Add("The module on Slot");
            node.Nodes.Add("System Memory Setting");

            // Adds one child per slot. On WP-5 platforms they all share the text "XWboard:", which
            // AfterSelect handles as one combined case.
            for (int i = 0; i < Convert.ToInt32(SlotCount); i++)
            {
                if (Platform.StartsWith("WP-5"))
                {
                    slotNode.Nodes.Add("XWboard:");
                }
                else
                {
                    slotNode.Nodes.Add("Slot" + i.ToString());
                }
                
            }
            // Port nodes need a nonzero port total and at least three characters of port name,
            // since the first three characters are used as the prefix.
            if (TotalComPort != 0 && SlotComPorName.Length >= 3)
            {
                TreeNode msNode = node.Nodes.Add("Multi-serial port wizard");
                int j = 1;//COMn
                int k = 1;//MSAn
                // j is the next port number: 1 when the name starts with "MSA", otherwise 6. For
                // example, "COM" gives COM6, COM7 and so on.
                if (SlotComPorName.Substring(0, 3) != "MSA") j = 6;
                for (int i = 0; i < Convert.ToInt32(SlotCount); i++)
                {
                    // Length over 7 makes sure there is module text after "Slot<i>=", and
                    // Substring(6) gives that text for one-digit slots.
                    if (SlotModule[i] != null && SlotModule[i].Length > 7)
                    {
                        //FullModule
                        if (SlotModule[i].Substring(6).StartsWith("8114") || SlotModule[i].Substring(6).StartsWith("8144") || SlotModule[i].Substring(6).StartsWith("8112") || SlotModule[i].Substring(6).StartsWith("8142"))
                        {
                            // Node text is "Slot<i>" plus "=<module>", for example "Slot2=8114".
                            TreeNode dchNode = msNode.Nodes.Add("Slot" + i.ToString() + SlotModule[i].Substring(5));
                            for (int l = 0; l < SlotComPortNumber[i]; l++)
                            {
                                dchNode.Nodes.Add(SlotComPorName.Substring(0, 3) + j.ToString());
                                j++;
                                // With a prefix other than COM, a number above 8 rolls over to the
                                // next prefix. MSA with 4 ports then 8 ports gives MSA1–MSA4,
                                // MSA5–MSA8, then MSB1–MSB4.
                                if (j > 8 && SlotComPorName.Substring(0, 3) != "COM") //COM1~COM8
                                {
                                    j = 1;
                                    SlotComPorName = Port_Prefix[k];
                                    k++;

                                }
                            }
                        }
                        else if (SlotModule[i].Substring(6).StartsWith("XW507") || SlotModule[i].Substring(6).StartsWith("XW509") || SlotModule[i].Substring(6).StartsWith("XW511") || SlotModule[i].Substring(6).StartsWith("XW506"))// For sedna                        
                        {
                            // This branch never rolls over, so numbers keep counting up with the
                            // current prefix.
                            TreeNode dchNode = msNode.Nodes.Add("XWboard:" + SlotModule[i]);
                            for (int l = 0; l < SlotComPortNumber[i]; l++)
                            {
                                dchNode.Nodes.Add(SlotComPorName.Substring(0, 3) + j.ToString());
                                j++;
                            }
                            // The break stops slot scanning after the first matching XW module, so
                            // later slots get no port nodes.
                            break;                           
                        }                   
                        
                    }                   
                }  
                
            }         
        }//MoreBackupDataInformation_Load
        /// <summary>
        /// Null messages are dropped, which lets callers pass unset setting fields without checking
        /// them first. Only a true bsavelog writes the line, with CRLF, to the log.
        /// </summary>
        public void ShowMsg(string Msg, bool bsavelog)
        {
            if (Msg == null) return;
            lbMsg1.Items.Add(Msg);

            if (bsavelog == true)
            {
                Msg += "\r\n";
                LogReport_Write(Msg);
            }
        }//ShowMsg
        /// <summary>
        /// Writes the text as ASCII bytes to the shared static log stream.
        /// </summary>
        void LogReport_Write(string data)
        {
            try
            {
                byte[] arData = Encoding.ASCII.GetBytes(data);
                FS_log.Write(arData, 0, arData.Length);				
            }
            catch (Exception ex)
            {
                // The error is shown in red, and then the normal colour is set back. ShowMsg is
                // called with false here so that a logging failure does not try to log again.
                lbMsg1.ForeColor = System.Drawing.Color.Red;
                ShowMsg(ex.Message, false);
                lbMsg1.ForeColor = System.Drawing.SystemColors.WindowText;
            }
        }//LogReport_Write
        private void lbMsg1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// Designer layout: lbMsg1 docks to the bottom. treeView1 is added first, so it docks last
        /// and fills the space left over. This method also connects the AfterSelect and Load
        /// handlers that drive the form.
        /// </summary>
        private void InitializeComponent() {
            this.lbMsg1 = new System.Windows.Forms.ListBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // lbMsg1
            // 
            this.lbMsg1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbMsg1.Location = new System.Drawing.Point(0, 177);
            this.lbMsg1.Name = "lbMsg1";
            this.lbMsg1.Size = new System.Drawing.Size(296, 146);
            this.lbMsg1.TabIndex = 25;
            this.lbMsg1.SelectedIndexChanged += new System.EventHandler(this.lbMsg1_SelectedIndexChanged);
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(296, 177);
            this.treeView1.TabIndex = 26;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // MoreBackupDataInformation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(296, 323);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.lbMsg1);
            this.Name = "MoreBackupDataInformation";
            this.Text = "More Backup Data Information";
            this.Load += new System.EventHandler(this.MoreBackupDataInformation_Load);
            this.ResumeLayout(false);

        }
    }//MoreBackupDataInformation
}//namespace
