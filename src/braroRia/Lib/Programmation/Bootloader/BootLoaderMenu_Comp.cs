/*
 * Gives a user with a bootloader manager a panel to download and upload files to a target board.
 * The Bootloader checkbox sets the manager's Started flag, and the actions panel is enabled only
 * from that handler, which first checks that a manager is assigned. The File button stores the
 * chosen full path in the file-name box's tooltip. Download and Upload read that path back and
 * call either the plain manager method or, when Advance is checked, the parametric one with the
 * address and length texts. The manager's OnActivity event, subscribed through Blmm, refreshes the
 * version labels and the activity indicator on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace braroRia.Lib.Programmation.Bootloader
{
    /// <summary>
    /// Gestion menu Programmation
    /// </summary>
    public class BootLoaderMenu_Comp : UserControl
    {
        braroRia.Lib.Communication.ezSerialPort.SafeSerialPort Sp;
        BootLoaderMenuManager _blmm;
        /// <summary>
        /// When true, the activity handler returns at once and the display is left unchanged.
        /// </summary>
        private bool freezeEvent;
        ToolTip ToolTip1;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label Version;
        private System.Windows.Forms.Label lab_VerBL;
        private System.Windows.Forms.Button bp_DownLoad;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lab_VerBoard;
        private System.Windows.Forms.CheckBox cb_Advance;
        private System.Windows.Forms.TextBox tb_FileName;
        private System.Windows.Forms.Button bp_OpenFile;
        private System.Windows.Forms.Button bp_Upload;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tb_StartAddress;
        private System.Windows.Forms.TextBox tb_EraseLength;
        private System.Windows.Forms.Panel pan_Advance;
        private System.Windows.Forms.Label lab_FileSize;
        private System.Windows.Forms.CheckBox cb_BLStart;
        private System.Windows.Forms.Panel pan_BL;
        private System.Windows.Forms.Panel pan_Activity;
        private System.Windows.Forms.Button bp_JumpAppli;
        private System.Windows.Forms.CheckBox cb_KeepAlive;

        /// <summary>
        /// Moves the OnActivity subscription from the previous manager to the new one, so only the
        /// current manager updates this control. Assigning null just unsubscribes. The -= works
        /// with a fresh delegate because delegates with the same target and method compare equal.
        /// </summary>
        public BootLoaderMenuManager Blmm
        {
            get { return _blmm; }
            set
            {
                if (_blmm != null)
                    _blmm.OnActivity -= new EventHandler(_blmm_OnActivity);
                _blmm = value;

                if (_blmm != null)
                {
                    _blmm.OnActivity += new EventHandler(_blmm_OnActivity);
                }
            }
        }


        /// <summary>
        /// Constructeur
        /// </summary>
        public BootLoaderMenu_Comp()
        {
            InitializeComponent();

            // The tooltips live in this container, so Dispose releases them. The tb_FileName text
            // set here is replaced by the full path once a file is picked.
            components = new System.ComponentModel.Container();
            ToolTip1 = new ToolTip(components);
            ToolTip1.SetToolTip(tb_EraseLength, "Download : Nombre d'octet à effacer (en octet)."
                                            + Environment.NewLine + "Attention effacement d'un multiple de pages flash." +
                                            Environment.NewLine + "Upload : Nombre d'octet à lire (en octet).");
            ToolTip1.SetToolTip(tb_StartAddress, "Addresse de départ du Download ou du Upload."
                                + Environment.NewLine +
                                         "En hexadecimal (ex : 08004000).");
            ToolTip1.SetToolTip(tb_FileName, "Utilisation du bouton File obligatoire");
        }


        private void _blmm_OnActivity(object sender, EventArgs e)
        {
            if (freezeEvent)
                return;

            // Flip the event by the right thread
            if (this.InvokeRequired)
            {
                // When the event is raised off the UI thread, it is re-sent synchronously through
                // Invoke and this call returns, so the controls are only touched on the UI thread.
                EventHandler sample = new EventHandler(_blmm_OnActivity);
                this.Invoke(sample, new object[] { sender, e });
                return;
            }


            // Cherche le sender
            BootLoaderMenuManager blmm = (BootLoaderMenuManager)sender;
            if (sender != null)
            {
                lab_VerBL.Text = blmm.VersionBL;
                lab_VerBL.Invalidate();
                lab_VerBL.Refresh();

                lab_VerBoard.Text = blmm.VersionBoard;
                lab_VerBoard.Invalidate();
                lab_VerBoard.Refresh();

                if (blmm.BLDetected)
                {
                    pan_Activity.BackColor = Color.LightGreen;
                    pan_Activity.Invalidate();
                    pan_Activity.Refresh();

                    // Refresh repaints at once because the 100 ms Sleep blocks the UI thread. With
                    // Invalidate alone, the green would only be painted after the grey was
                    // restored, so the flash would never show.
                    System.Threading.Thread.Sleep(100);

                    pan_Activity.BackColor = SystemColors.Control;
                    pan_Activity.Invalidate();
                    pan_Activity.Refresh();

                }
                else
                {
                    // Red stays in place until a later event reports the bootloader as detected.
                    pan_Activity.BackColor = Color.Red;
                    pan_Activity.Invalidate();
                    pan_Activity.Refresh();

                }
            }
        }

        private void bp_OpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog OFD = new OpenFileDialog();

            OFD.Filter = "Binary File(*.bin)|*.bin|All files (*.*)|*.*";
            OFD.FilterIndex = 1;
            // CheckFileExists is off, so a new file name can be chosen as an Upload target.
            OFD.CheckFileExists = false;

            if (OFD.ShowDialog() == DialogResult.OK)
            {
                // Get the exec file name
                tb_FileName.Text = Path.GetFileName(OFD.FileName);

                // The tooltip holds the full path and the Download and Upload handlers read it
                // from here, while the box shows only the file name.
                ToolTip1.SetToolTip(tb_FileName, OFD.FileName);

                // For a file that does not exist yet, the size label keeps its previous text.
                if (File.Exists(OFD.FileName))
                {
                    FileInfo fInfo = new FileInfo(OFD.FileName);

                    lab_FileSize.Text = fInfo.Length.ToString() + " Octets";
                }
            }
        }

        private void cb_Advance_CheckedChanged(object sender, EventArgs e)
        {
            pan_Advance.Visible = cb_Advance.Checked;
        }

        private void bp_DownLoad_Click(object sender, EventArgs e)
        {
            // Until a file is picked, the tooltip holds the help sentence, which is not an
            // existing file, so the message is shown.
            if (File.Exists(ToolTip1.GetToolTip(tb_FileName)))
            {
                if (cb_Advance.Checked==false)
                {
                    Blmm.ManageDownload(ToolTip1.GetToolTip(tb_FileName));
                }
                else
                {
                    // Advance mode passes the raw start-address and length texts, and the manager
                    // parses them.
                    Blmm.ManageParametricDownload(ToolTip1.GetToolTip(tb_FileName), tb_StartAddress.Text, tb_EraseLength.Text);
                }
            }
            else
            {
                MessageBox.Show("Le fichier selectionné n'existe pas");
            }
        }

        private void bp_Upload_Click(object sender, EventArgs e)
        {
            // Only the directory must exist; the file may be new and is written by the upload.
            if (Directory.Exists(Path.GetDirectoryName(ToolTip1.GetToolTip(tb_FileName))))
            {
                if (cb_Advance.Checked == false)
                {
                    Blmm.ManageUpload(ToolTip1.GetToolTip(tb_FileName));
                }
                else
                {
                    Blmm.ManageParametricUpload(ToolTip1.GetToolTip(tb_FileName), tb_StartAddress.Text, tb_EraseLength.Text);
                }
            }
            else
            {
                MessageBox.Show("Le répertoire choisi n'existe pas");
            }
        }

        private void bp_JumpAppli_Click(object sender, EventArgs e)
        {
            Blmm.JumpToApplication();
            // Unchecking raises cb_BLStart_CheckedChanged, which sets Started to false and
            // disables the actions panel.
            cb_BLStart.Checked = false;
        }

        /// <summary>
        /// Reads Started back after setting it, so the checkbox and panel follow whatever value the
        /// manager keeps. That assignment re-raises this handler only when the value actually
        /// changes. With no manager, the box is forced back to unchecked.
        /// </summary>
        private void cb_BLStart_CheckedChanged(object sender, EventArgs e)
        {
            if (Blmm != null)
            {
                Blmm.Started = cb_BLStart.Checked;

                pan_BL.Enabled = Blmm.Started;
                cb_BLStart.Checked = Blmm.Started;
            }
            else
            {
                cb_BLStart.Checked = false;
            }
        }

        private void tb_FileName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key is swallowed, so the name can only come from the File button and stays in
            // step with the tooltip path.
            e.Handled = true;
        }

        /// <summary>
        /// With no manager, the box is unchecked again; the re-raised event takes the same branch
        /// and changes nothing more.
        /// </summary>
        private void cb_KeepAlive_CheckedChanged(object sender, EventArgs e)
        {
            if (Blmm != null)
            {
                Blmm.KeepAlive = cb_KeepAlive.Checked;
            }
            else
            {
                cb_KeepAlive.Checked = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes ToolTip1, which was created in it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pan_BL starts disabled and pan_Advance starts hidden; the cb_BLStart and cb_Advance
        /// handlers switch them.
        /// </summary>
        private void InitializeComponent()
        {
            this.Version = new System.Windows.Forms.Label();
            this.lab_VerBL = new System.Windows.Forms.Label();
            this.bp_DownLoad = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lab_VerBoard = new System.Windows.Forms.Label();
            this.cb_Advance = new System.Windows.Forms.CheckBox();
            this.tb_FileName = new System.Windows.Forms.TextBox();
            this.bp_OpenFile = new System.Windows.Forms.Button();
            this.bp_Upload = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tb_StartAddress = new System.Windows.Forms.TextBox();
            this.tb_EraseLength = new System.Windows.Forms.TextBox();
            this.pan_Advance = new System.Windows.Forms.Panel();
            this.lab_FileSize = new System.Windows.Forms.Label();
            this.cb_BLStart = new System.Windows.Forms.CheckBox();
            this.pan_BL = new System.Windows.Forms.Panel();
            this.cb_KeepAlive = new System.Windows.Forms.CheckBox();
            this.bp_JumpAppli = new System.Windows.Forms.Button();
            this.pan_Activity = new System.Windows.Forms.Panel();
            this.pan_Advance.SuspendLayout();
            this.pan_BL.SuspendLayout();
            this.SuspendLayout();
            // 
            // Version
            // 
            this.Version.AutoSize = true;
            this.Version.Location = new System.Drawing.Point(5, 2);
            this.Version.Name = "Version";
            this.Version.Size = new System.Drawing.Size(48, 13);
            this.Version.TabIndex = 0;
            this.Version.Text = "Version :";
            // 
            // lab_VerBL
            // 
            this.lab_VerBL.AutoSize = true;
            this.lab_VerBL.Location = new System.Drawing.Point(86, 2);
            this.lab_VerBL.Name = "lab_VerBL";
            this.lab_VerBL.Size = new System.Drawing.Size(27, 13);
            this.lab_VerBL.TabIndex = 0;
            this.lab_VerBL.Text = "X.xx";
            // 
            // bp_DownLoad
            // 
            this.bp_DownLoad.Location = new System.Drawing.Point(5, 91);
            this.bp_DownLoad.Name = "bp_DownLoad";
            this.bp_DownLoad.Size = new System.Drawing.Size(83, 23);
            this.bp_DownLoad.TabIndex = 3;
            this.bp_DownLoad.Text = "Download";
            this.bp_DownLoad.UseVisualStyleBackColor = true;
            this.bp_DownLoad.Click += new System.EventHandler(this.bp_DownLoad_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Version carte :";
            // 
            // lab_VerBoard
            // 
            this.lab_VerBoard.AutoSize = true;
            this.lab_VerBoard.Location = new System.Drawing.Point(86, 15);
            this.lab_VerBoard.Name = "lab_VerBoard";
            this.lab_VerBoard.Size = new System.Drawing.Size(63, 13);
            this.lab_VerBoard.TabIndex = 0;
            this.lab_VerBoard.Text = "E_xxxxxx_X";
            // 
            // cb_Advance
            // 
            this.cb_Advance.AutoSize = true;
            this.cb_Advance.Location = new System.Drawing.Point(176, 52);
            this.cb_Advance.Name = "cb_Advance";
            this.cb_Advance.Size = new System.Drawing.Size(69, 17);
            this.cb_Advance.TabIndex = 7;
            this.cb_Advance.Text = "Advance";
            this.cb_Advance.UseVisualStyleBackColor = true;
            this.cb_Advance.CheckedChanged += new System.EventHandler(this.cb_Advance_CheckedChanged);
            // 
            // tb_FileName
            // 
            this.tb_FileName.Location = new System.Drawing.Point(5, 50);
            this.tb_FileName.Name = "tb_FileName";
            this.tb_FileName.Size = new System.Drawing.Size(127, 20);
            this.tb_FileName.TabIndex = 1;
            this.tb_FileName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_FileName_KeyPress);
            // 
            // bp_OpenFile
            // 
            this.bp_OpenFile.Location = new System.Drawing.Point(138, 48);
            this.bp_OpenFile.Name = "bp_OpenFile";
            this.bp_OpenFile.Size = new System.Drawing.Size(32, 23);
            this.bp_OpenFile.TabIndex = 2;
            this.bp_OpenFile.Text = "File";
            this.bp_OpenFile.UseVisualStyleBackColor = true;
            this.bp_OpenFile.Click += new System.EventHandler(this.bp_OpenFile_Click);
            // 
            // bp_Upload
            // 
            this.bp_Upload.Location = new System.Drawing.Point(89, 91);
            this.bp_Upload.Name = "bp_Upload";
            this.bp_Upload.Size = new System.Drawing.Size(81, 23);
            this.bp_Upload.TabIndex = 4;
            this.bp_Upload.Text = "Upload";
            this.bp_Upload.UseVisualStyleBackColor = true;
            this.bp_Upload.Click += new System.EventHandler(this.bp_Upload_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(4, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(43, 13);
            this.label5.TabIndex = 5;
            this.label5.Text = "Start 0x";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 35);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(47, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Taille (o)";
            // 
            // tb_StartAddress
            // 
            this.tb_StartAddress.Location = new System.Drawing.Point(53, 6);
            this.tb_StartAddress.Name = "tb_StartAddress";
            this.tb_StartAddress.Size = new System.Drawing.Size(65, 20);
            this.tb_StartAddress.TabIndex = 8;
            // 
            // tb_EraseLength
            // 
            this.tb_EraseLength.Location = new System.Drawing.Point(53, 32);
            this.tb_EraseLength.Name = "tb_EraseLength";
            this.tb_EraseLength.Size = new System.Drawing.Size(65, 20);
            this.tb_EraseLength.TabIndex = 9;
            // 
            // pan_Advance
            // 
            this.pan_Advance.Controls.Add(this.label6);
            this.pan_Advance.Controls.Add(this.label5);
            this.pan_Advance.Controls.Add(this.tb_EraseLength);
            this.pan_Advance.Controls.Add(this.tb_StartAddress);
            this.pan_Advance.Location = new System.Drawing.Point(177, 73);
            this.pan_Advance.Name = "pan_Advance";
            this.pan_Advance.Size = new System.Drawing.Size(124, 56);
            this.pan_Advance.TabIndex = 6;
            this.pan_Advance.Visible = false;
            // 
            // lab_FileSize
            // 
            this.lab_FileSize.AutoSize = true;
            this.lab_FileSize.Location = new System.Drawing.Point(5, 73);
            this.lab_FileSize.Name = "lab_FileSize";
            this.lab_FileSize.Size = new System.Drawing.Size(10, 13);
            this.lab_FileSize.TabIndex = 0;
            this.lab_FileSize.Text = "-";
            // 
            // cb_BLStart
            // 
            this.cb_BLStart.AutoSize = true;
            this.cb_BLStart.Location = new System.Drawing.Point(9, 5);
            this.cb_BLStart.Name = "cb_BLStart";
            this.cb_BLStart.Size = new System.Drawing.Size(77, 17);
            this.cb_BLStart.TabIndex = 0;
            this.cb_BLStart.Text = "Bootloader";
            this.cb_BLStart.UseVisualStyleBackColor = true;
            this.cb_BLStart.CheckedChanged += new System.EventHandler(this.cb_BLStart_CheckedChanged);
            // 
            // pan_BL
            // 
            this.pan_BL.Controls.Add(this.cb_KeepAlive);
            this.pan_BL.Controls.Add(this.bp_JumpAppli);
            this.pan_BL.Controls.Add(this.pan_Advance);
            this.pan_BL.Controls.Add(this.bp_OpenFile);
            this.pan_BL.Controls.Add(this.tb_FileName);
            this.pan_BL.Controls.Add(this.cb_Advance);
            this.pan_BL.Controls.Add(this.bp_Upload);
            this.pan_BL.Controls.Add(this.bp_DownLoad);
            this.pan_BL.Controls.Add(this.lab_VerBoard);
            this.pan_BL.Controls.Add(this.lab_FileSize);
            this.pan_BL.Controls.Add(this.lab_VerBL);
            this.pan_BL.Controls.Add(this.label1);
            this.pan_BL.Controls.Add(this.Version);
            this.pan_BL.Enabled = false;
            this.pan_BL.Location = new System.Drawing.Point(1, 21);
            this.pan_BL.Name = "pan_BL";
            this.pan_BL.Size = new System.Drawing.Size(307, 144);
            this.pan_BL.TabIndex = 8;
            // 
            // cb_KeepAlive
            // 
            this.cb_KeepAlive.AutoSize = true;
            this.cb_KeepAlive.Location = new System.Drawing.Point(176, 29);
            this.cb_KeepAlive.Name = "cb_KeepAlive";
            this.cb_KeepAlive.Size = new System.Drawing.Size(92, 17);
            this.cb_KeepAlive.TabIndex = 6;
            this.cb_KeepAlive.Text = "Maintenir actif";
            this.cb_KeepAlive.UseVisualStyleBackColor = true;
            this.cb_KeepAlive.CheckedChanged += new System.EventHandler(this.cb_KeepAlive_CheckedChanged);
            // 
            // bp_JumpAppli
            // 
            this.bp_JumpAppli.Location = new System.Drawing.Point(5, 118);
            this.bp_JumpAppli.Name = "bp_JumpAppli";
            this.bp_JumpAppli.Size = new System.Drawing.Size(83, 23);
            this.bp_JumpAppli.TabIndex = 5;
            this.bp_JumpAppli.Text = "Jump";
            this.bp_JumpAppli.UseVisualStyleBackColor = true;
            this.bp_JumpAppli.Click += new System.EventHandler(this.bp_JumpAppli_Click);
            // 
            // pan_Activity
            // 
            this.pan_Activity.Location = new System.Drawing.Point(237, 5);
            this.pan_Activity.Name = "pan_Activity";
            this.pan_Activity.Size = new System.Drawing.Size(10, 11);
            this.pan_Activity.TabIndex = 7;
            // 
            // BootLoaderMenu_Comp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pan_Activity);
            this.Controls.Add(this.pan_BL);
            this.Controls.Add(this.cb_BLStart);
            this.Name = "BootLoaderMenu_Comp";
            this.Size = new System.Drawing.Size(309, 168);
            this.pan_Advance.ResumeLayout(false);
            this.pan_Advance.PerformLayout();
            this.pan_BL.ResumeLayout(false);
            this.pan_BL.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
