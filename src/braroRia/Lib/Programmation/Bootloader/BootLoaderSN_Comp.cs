/*
 * Programs an 8-byte serial number into the target through the same bootloader manager, with the
 * same Started checkbox and activity display as the menu control. The entered hex SN is validated
 * first, and 8 bytes at SN_Address are uploaded into a temporary file. Programming goes ahead only
 * if all those bytes are 0xFF. The SN is then decoded into the same file, downloaded to that
 * address, read back and compared with the entry. Each step reports its outcome in a message box
 * and stops on the first error.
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
    public class BootLoaderSN_Comp : UserControl
    {
        braroRia.Lib.Communication.ezSerialPort.SafeSerialPort Sp;
        BootLoaderMenuManager _blmm;
        /// <summary>
        /// When true, the activity handler returns at once and the display is left unchanged.
        /// </summary>
        private bool freezeEvent;
        ToolTip ToolTip1;
        /// <summary>
        /// Address as a hex string where the serial number is read and written. It is public, so a
        /// host can change it after construction.
        /// </summary>
        public string SN_Address;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label Version;
        private System.Windows.Forms.Label lab_VerBL;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lab_VerBoard;
        private System.Windows.Forms.TextBox tb_SN;
        private System.Windows.Forms.CheckBox cb_BLStart;
        private System.Windows.Forms.Panel pan_BL;
        private System.Windows.Forms.Panel pan_Activity;
        private System.Windows.Forms.Button bp_Prog;

        /// <summary>
        /// Moves the OnActivity subscription from the old manager to the new one, so only the
        /// current manager updates this control.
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
        public BootLoaderSN_Comp()
        {
            InitializeComponent();

            components = new System.ComponentModel.Container();
            ToolTip1 = new ToolTip(components);
            ToolTip1.SetToolTip(tb_SN, "Saisir le numéro de série");
            SN_Address = "0803D7F0";
        }


        /// <summary>
        /// Updates the version labels and then shows a short green flash, or a red that stays,
        /// depending on BLDetected.
        /// </summary>
        private void _blmm_OnActivity(object sender, EventArgs e)
        {
            if (freezeEvent)
                return;

            // Flip the event by the right thread
            if (this.InvokeRequired)
            {
                EventHandler sample = new EventHandler(_blmm_OnActivity);
                // An off-thread event is re-sent synchronously to the UI thread and this call
                // returns.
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

                    // The Refresh calls repaint immediately because this Sleep blocks the UI
                    // thread; otherwise the green would never be painted.
                    System.Threading.Thread.Sleep(100);

                    pan_Activity.BackColor = SystemColors.Control;
                    pan_Activity.Invalidate();
                    pan_Activity.Refresh();

                }
                else
                {
                    pan_Activity.BackColor = Color.Red;
                    pan_Activity.Invalidate();
                    pan_Activity.Refresh();

                }
            }
        }

        /// <summary>
        /// Reads Started back, so the checkbox and panel follow the manager. With no manager, the
        /// box is forced unchecked and pan_BL stays disabled.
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

        /// <summary>
        /// Accepts exactly 16 characters, each a digit or a letter a to f in either case, which is
        /// the hex text of 8 bytes. An empty string fails on its length.
        /// </summary>
        private bool isValidSN(string SN)
        {
            bool bOK = true;

            if(SN.Length!=16)
                bOK = false;

            foreach(char caract in SN.ToCharArray())
            {
                if(char.IsNumber(caract)==false)
                {
                    if ((char.ToLower(caract) < 'a') || (char.ToLower(caract) > 'f'))
                        bOK = false;
                }
            }

            return bOK;
        }


        private void bp_Prog_Click(object sender, EventArgs e)
        {

            // Check validity SN entered
            bool bError = false;
            // RSN1 and RSN2 collect the bytes read before and after writing, as uppercase hex. WSN
            // holds the 16-character SN to write.
            string RSN1 = "";
            string WSN = "";
            string RSN2 = "";
            string FileName = "tmpFileSN.bin";
            // One temporary file next to the executable is reused for both reads and the write.
            string FilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, FileName);

            // A 12-character entry is padded with "0000". For example, "0123456789AB" fails on
            // length, while "0123456789AB0000" passes. Any other invalid entry leaves WSN empty,
            // and the next check rejects it.
            if (isValidSN(tb_SN.Text)==false)
            {
                if(isValidSN(tb_SN.Text+"0000")==true)
                    WSN = tb_SN.Text + "0000";
            }
            else
                WSN = tb_SN.Text;

            if(isValidSN(WSN)==false)
            {
                MessageBox.Show("Saisie SN invalide.");
                return;                
            }


            // Read Actual SN
            Blmm.ManageParametricUpload(FilePath, this.SN_Address, "8");

            // Verify SN Available (must be 0xFF)
            if (File.Exists(FilePath) == true)
            {
                // The first upload has read 8 bytes from SN_Address into FilePath. Each byte is
                // appended as two uppercase hex digits, so 8 bytes give 16 characters.
                BinaryReader iFile = new BinaryReader(File.OpenRead(FilePath));
                if (iFile.BaseStream.Length != 8)
                {
                    MessageBox.Show("Erreur Lecture SN.");
                }
                bError = false;
                // Conversion from hex to string
                while (iFile.BaseStream.Position < iFile.BaseStream.Length)
                {
                    byte receivedByte = iFile.ReadByte();
                    RSN1 = RSN1 + receivedByte.ToString("X2");
                }
                iFile.Close();

                // A blank slot reads as eight 0xFF bytes. Anything else is shown to the user and
                // the method returns, so an existing SN is not overwritten.
                if (RSN1 != "FFFFFFFFFFFFFFFF")
                {
                    bError = true;
                    MessageBox.Show("Le SN actuel est ..."+RSN1);
                }
            }
            else
            {
                bError = true;
                MessageBox.Show("Erreur vérification SN vierge.");
            }
            if (bError == true)
                return;


            // Generate file SN
            if (File.Exists(FilePath))
                File.Delete(FilePath);

            // The file is recreated so it holds only the bytes to write.
            BinaryWriter oFile = new BinaryWriter(File.Create(FilePath));

            // Conversion de la chaine en hex
            for (int i = 1; i < WSN.Length; i = i + 2)
            {
                // Each pair of hex digits becomes one byte: high digit times 16 plus low digit.
                // For example, "1A" gives 1*16+10 = 26 (0x1A). Sixteen digits give 8 bytes,
                // written in entry order.
                oFile.Write((byte)(Uri.FromHex(WSN[i - 1]) * 16 + Uri.FromHex(WSN[i])));
            }
            oFile.Close();


            // Downloads the file at SN_Address with "0" in the length argument, then uploads 8
            // bytes from the same address into the same file for checking.
            Blmm.ManageParametricDownload(FilePath, this.SN_Address, "0");
            Blmm.ManageParametricUpload(FilePath, this.SN_Address, "8");

            // Verify SN Provided
            if (File.Exists(FilePath) == true)
            {
                BinaryReader iFile = new BinaryReader(File.OpenRead(FilePath));
                if (iFile.BaseStream.Length != 8)
                {
                    iFile.Close();
                    MessageBox.Show("Erreur Lecture SN.");
                    return;
                }

                bError = false;
                // Conversion from hex to string
                while (iFile.BaseStream.Position < iFile.BaseStream.Length)
                {
                    byte receivedByte = iFile.ReadByte();
                    RSN2 = RSN2 + receivedByte.ToString("X2");
                }
                iFile.Close();


                // Verification
                if( RSN2 != WSN.ToUpper())
                {
                    // X2 formatting makes RSN2 uppercase, which is why WSN is uppercased before
                    // the comparison. A mismatch shows both values and stops.
                    bError = true;
                    MessageBox.Show("Erreur vérification : "+WSN+" <-> "+RSN2);
                    return;
                }
            }
            else
            {
                bError = true;
                MessageBox.Show("Erreur vérification SN.");
                return;
            }

            MessageBox.Show("Programmtion OK : "+WSN+" <-> "+RSN2);
        }

        private void tb_SN_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace passes unchanged. Digits pass, a to f are turned to uppercase, and every
            // other key is dropped. The text is still checked by isValidSN before use.
            if (e.KeyChar == 8)
            {
                return;
            }

            if (!char.IsNumber(e.KeyChar))
            {
                if ((char.ToLower(e.KeyChar) >= 'a') && (char.ToLower(e.KeyChar) <= 'f'))
                {
                    e.KeyChar = char.ToUpper(e.KeyChar);
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposing the container also disposes ToolTip1.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pan_BL starts disabled and only the cb_BLStart handler enables it, so Prog stays
        /// unusable until the box is checked with a manager assigned.
        /// </summary>
        private void InitializeComponent()
        {
            this.Version = new System.Windows.Forms.Label();
            this.lab_VerBL = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lab_VerBoard = new System.Windows.Forms.Label();
            this.tb_SN = new System.Windows.Forms.TextBox();
            this.cb_BLStart = new System.Windows.Forms.CheckBox();
            this.pan_BL = new System.Windows.Forms.Panel();
            this.bp_Prog = new System.Windows.Forms.Button();
            this.pan_Activity = new System.Windows.Forms.Panel();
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
            // tb_SN
            // 
            this.tb_SN.Location = new System.Drawing.Point(5, 50);
            this.tb_SN.Name = "tb_SN";
            this.tb_SN.Size = new System.Drawing.Size(88, 20);
            this.tb_SN.TabIndex = 3;
            this.tb_SN.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_SN_KeyPress);
            // 
            // cb_BLStart
            // 
            this.cb_BLStart.AutoSize = true;
            this.cb_BLStart.Location = new System.Drawing.Point(9, 5);
            this.cb_BLStart.Name = "cb_BLStart";
            this.cb_BLStart.Size = new System.Drawing.Size(77, 17);
            this.cb_BLStart.TabIndex = 7;
            this.cb_BLStart.Text = "Bootloader";
            this.cb_BLStart.UseVisualStyleBackColor = true;
            this.cb_BLStart.CheckedChanged += new System.EventHandler(this.cb_BLStart_CheckedChanged);
            // 
            // pan_BL
            // 
            this.pan_BL.Controls.Add(this.bp_Prog);
            this.pan_BL.Controls.Add(this.tb_SN);
            this.pan_BL.Controls.Add(this.lab_VerBoard);
            this.pan_BL.Controls.Add(this.lab_VerBL);
            this.pan_BL.Controls.Add(this.label1);
            this.pan_BL.Controls.Add(this.Version);
            this.pan_BL.Enabled = false;
            this.pan_BL.Location = new System.Drawing.Point(1, 21);
            this.pan_BL.Name = "pan_BL";
            this.pan_BL.Size = new System.Drawing.Size(154, 78);
            this.pan_BL.TabIndex = 8;
            // 
            // bp_Prog
            // 
            this.bp_Prog.Location = new System.Drawing.Point(99, 48);
            this.bp_Prog.Name = "bp_Prog";
            this.bp_Prog.Size = new System.Drawing.Size(50, 23);
            this.bp_Prog.TabIndex = 4;
            this.bp_Prog.Text = "Prog";
            this.bp_Prog.UseVisualStyleBackColor = true;
            this.bp_Prog.Click += new System.EventHandler(this.bp_Prog_Click);
            // 
            // pan_Activity
            // 
            this.pan_Activity.Location = new System.Drawing.Point(140, 5);
            this.pan_Activity.Name = "pan_Activity";
            this.pan_Activity.Size = new System.Drawing.Size(10, 11);
            this.pan_Activity.TabIndex = 7;
            // 
            // BootLoaderSN_Comp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pan_Activity);
            this.Controls.Add(this.pan_BL);
            this.Controls.Add(this.cb_BLStart);
            this.Name = "BootLoaderSN_Comp";
            this.Size = new System.Drawing.Size(159, 106);
            this.pan_BL.ResumeLayout(false);
            this.pan_BL.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
