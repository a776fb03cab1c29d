/*
 * Lets a user pick a binary file and a serial number, then drives a bootloader sequence through a
 * BootLoaderMenuManager: optional download, upload-and-compare verification, serial-number write
 * with read-back, and a jump to the application. Checkbox changes enable the matching text boxes
 * and raise public events for the host. The start button disables the config panel, raises a start
 * event, runs the whole sequence synchronously on the UI thread, then raises an end event. The
 * full path of the chosen file lives only in the tooltip of tb_FileName, which the sequence reads
 * back. Manager activity events refresh the version labels and a status indicator.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Drawing;

namespace braroRia.Lib.Programmation.Bootloader {
    public partial class Program_Comp : UserControl {

        /// <summary>
        /// Besides showing a hint, this tooltip stores the full path of the selected file;
        /// tb_FileName shows only the file name, so ManageProgramSequence reads the path from here.
        /// </summary>
        private ToolTip ToolTip1;
        private BootLoaderMenuManager _blmm;

        public BootLoaderMenuManager Blmm {
            get {
                return _blmm;
            }
            set {
                // The handler moves from the previous manager to the new one.
                if (_blmm != null)
                    _blmm.OnActivity -= new EventHandler(_blmm_OnActivity);
                _blmm = value;
                if (_blmm != null)
                    _blmm.OnActivity += new EventHandler(_blmm_OnActivity);
            }
        }

        /// <summary>
        /// When true, activity notifications from the manager are ignored and the labels and
        /// indicator keep their last state.
        /// </summary>
        private bool freezeEvent;

        // Déclare OnProgramCheckChange comme un événement de type EventHandler.
        public event EventHandler OnProgramCheckChange;

        // Déclare OnVerifCheckChange comme un événement de type EventHandler.
        public event EventHandler OnVerifCheckChange;

        // Déclare OnSerialNumberCheckChange comme un événement de type EventHandler.
        public event EventHandler OnSerialNumberCheckChange;

        // Déclare OnJumpCheckChange comme un événement de type EventHandler.
        public event EventHandler OnJumpCheckChange;

        // Déclare OnStartProgSequence comme un événement de type EventHandler.
        public event EventHandler OnStartProgSequence;

        // Déclare OnEndProgSequence comme un événement de type EventHandler.
        public event EventHandler OnEndProgSequence;

        // Déclare OnAbortProgSequence comme un événement de type EventHandler.
        public event EventHandler OnAbortProgSequence;

        public Program_Comp() {
            InitializeComponent();
            // The designer leaves components null, so it is created here; putting the tooltip in
            // it lets Dispose release the tooltip with the control.
            components = new System.ComponentModel.Container();
            ToolTip1 = new ToolTip(components);
            // Until a file is chosen, the stored "path" is this hint text, so the File.Exists
            // check in ManageProgramSequence fails and reports a missing file.
            ToolTip1.SetToolTip(this.tb_FileName, "Utilisation du bouton " + bp_OpenFile.Text + " obligatoire");
        }

        /// <summary>
        /// All raisers pass null as EventArgs, so subscribers must not read e.
        /// </summary>
        private void CallOnProgramCheckChange() {
            if (OnProgramCheckChange != null)
                OnProgramCheckChange(this, null);
        }

        public void CallOnVerifCheckChange() {
            if (OnVerifCheckChange != null)
                OnVerifCheckChange(this, null);
        }

        public void CallOnSerialNumberCheckChange() {
            if (OnSerialNumberCheckChange != null)
                OnSerialNumberCheckChange(this, null);
        }

        public void CallOnJumpCheckChange() {
            if (OnJumpCheckChange != null)
                OnJumpCheckChange(this, null);
        }

        public void CallOnStartProgSequence() {
            if (OnStartProgSequence != null)
                OnStartProgSequence(this, null);
        }

        public void CallOnEndProgSequence() {
            if (OnEndProgSequence != null)
                OnEndProgSequence(this, null);
        }

        public void CallOnAbortProgSequence() {
            if (OnAbortProgSequence != null)
                OnAbortProgSequence(this, null);
        }

        /// <summary>
        /// Updates the version labels and indicator from the manager passed as sender, which must
        /// be a BootLoaderMenuManager or the cast throws.
        /// </summary>
        private void _blmm_OnActivity(object sender, EventArgs e) {
            if (freezeEvent)
                return;

            if (this.InvokeRequired) {
                EventHandler d = new EventHandler(this._blmm_OnActivity);
                // Invoke blocks the manager's thread until the UI update, including the 100 ms
                // flash, has finished.
                this.Invoke(d, new object[] { sender, e });
            } else {
                BootLoaderMenuManager blmm = (BootLoaderMenuManager)sender;
                if (blmm != null) {
                    lab_VerBL.Text = blmm.VersionBL;
                    lab_VerBL.Invalidate();
                    lab_VerBL.Refresh();
                    lab_VerBoard.Text = blmm.VersionBoard;
                    lab_VerBoard.Invalidate();
                    lab_VerBoard.Refresh();
                    // A detected bootloader flashes green for 100 ms and returns to the default
                    // colour; otherwise the indicator turns red and stays red until a later
                    // detection.
                    if (blmm.BLDetected) {
                        pan_Activity.BackColor = Color.LightGreen;
                        pan_Activity.Invalidate();
                        pan_Activity.Refresh();
                        System.Threading.Thread.Sleep(100);
                        pan_Activity.BackColor = System.Drawing.SystemColors.Control;
                        pan_Activity.Invalidate();
                        pan_Activity.Refresh();
                    } else {
                        pan_Activity.BackColor = Color.Red;
                        pan_Activity.Invalidate();
                        pan_Activity.Refresh();
                    }
                }
            }
        }

        private void bp_OpenFile_Click(object sender, EventArgs e) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Binary File(*.bin)|*.bin|All files (*.*)|*.*";
            ofd.FilterIndex = 1;
            // Cancelling or picking a vanished file clears both name and stored path, so a later
            // start reports the missing file.
            if ((ofd.ShowDialog() == DialogResult.OK) && File.Exists(ofd.FileName)) {
                this.tb_FileName.Text = Path.GetFileName(ofd.FileName);
                this.ToolTip1.SetToolTip(this.tb_FileName, ofd.FileName);
            } else {
                this.tb_FileName.Text = "";
                this.ToolTip1.SetToolTip(this.tb_FileName, "");
            }
        }

        private void OnCheckChange(object sender, EventArgs arg) {
            CheckBox cb = (CheckBox)sender;
            if (cb == null)
                return;
            // Only Programme and SN gate a text box; Verif and Jump just raise their events.
            if (cb == this.cb_Prog) {
                this.tb_FileName.Enabled = cb_Prog.Checked;
                this.CallOnProgramCheckChange();
            } else if (cb == this.cb_Verif) {
                this.CallOnVerifCheckChange();
            } else if (cb == this.cb_SN) {
                this.tb_SN.Enabled = cb_SN.Checked;
                this.CallOnSerialNumberCheckChange();
            } else if (cb == this.cb_Jump) {
                this.CallOnJumpCheckChange();
            }
        }

        /// <summary>
        /// Accepts exactly 16 hex digits in either case, e.g. "0123456789abcdef"; an empty or
        /// 15-character string fails the length test.
        /// </summary>
        private bool isValidSN(string SN) {
            bool retval = true;
            if (SN.Length != 16)
                retval = false;
            foreach (char ch in SN.ToCharArray()) {
                if (!char.IsNumber(ch))
                    if (char.ToLower(ch) < 'a' || char.ToLower(ch) > 'f')
                        retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Steps run in a fixed order and any failure shows a message and returns, skipping the
        /// later steps.
        /// </summary>
        private void ManageProgramSequence() {
            string UploadTmpFile = Application.StartupPath + @"\TmpUpload.bin";
            string strErr = "";
            string SN_FLASH_ADDRESS = "0803D7F0";
            string SignedSN = "";

            if (!File.Exists(this.ToolTip1.GetToolTip(this.tb_FileName)))
                strErr = strErr + "Le fichier à downloader n'existe pas." + Environment.NewLine;

            if (Blmm == null)
                strErr = strErr + "Erreur d'initialisation du Bootloader." + Environment.NewLine;

            if (Blmm != null && Blmm.Sp == null)
                strErr = strErr + "Erreur d'initialisation du port Comm." + Environment.NewLine;

            // Setup errors are accumulated first so the user sees all of them in one message.
            if (strErr != "") {
                MessageBox.Show(this, strErr, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A 12-digit entry is padded with "0000" to reach 16, e.g. "0123456789AB" becomes
            // "0123456789AB0000". The serial number is checked even when cb_SN is unchecked, so an
            // invalid entry stops every step.
            if (!isValidSN(this.tb_SN.Text)) {
                if (isValidSN(this.tb_SN.Text + "0000"))
                    SignedSN = this.tb_SN.Text + "0000";
            } else
                SignedSN = this.tb_SN.Text;
            if (!isValidSN(SignedSN)) {
                MessageBox.Show("Saisie SN invalide.");
                return;
            }

            if (cb_Prog.Checked) {
                Blmm.ManageDownload(this.ToolTip1.GetToolTip(this.tb_FileName));
                // ManageDownload reports failure only through Ymm.Status, so it is checked right
                // after the call.
                if (Blmm.Ymm.Status == YModemStatus.Aborted) {
                    MessageBox.Show(this, Blmm.Ymm.AbortType.ToString(), "Erreur Download", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            if (cb_Verif.Checked) {
                // The device content is read back into a temporary file and compared byte for byte
                // with the selected file.
                Blmm.ManageUpload(UploadTmpFile);
                if (Blmm.Ymm.Status == YModemStatus.Aborted) {
                    MessageBox.Show(this, Blmm.Ymm.AbortType.ToString(), "Erreur Upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (BinaryFileComparer.isEquals(this.ToolTip1.GetToolTip(this.tb_FileName), UploadTmpFile) == false) {
                    MessageBox.Show(this, "Le fichier relu diffère du fichier à downloader.", "Erreur Vérification des fichiers.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            if (cb_SN.Checked) {
                // The same temporary file is reused for the serial number, so any uploaded copy is
                // replaced.
                if (File.Exists(UploadTmpFile))
                    File.Delete(UploadTmpFile);

                BinaryWriter BW = new BinaryWriter(File.Create(UploadTmpFile));
                // Each pair of hex digits becomes one byte: "0A" gives 0*16+10 = 10, so 16 digits
                // yield 8 bytes.
                for (int j = 1; j < SignedSN.Length; j += 2) {
                    byte data = (byte)(Uri.FromHex(SignedSN[j - 1]) * 16 + Uri.FromHex(SignedSN[j]));
                    BW.Write(data);
                }
                BW.Close();

                // The bytes are written at the fixed flash address and then read back with a
                // length argument of "8" into the same file.
                Blmm.ManageParametricDownload(UploadTmpFile, SN_FLASH_ADDRESS, "0");
                Blmm.ManageParametricUpload(UploadTmpFile, SN_FLASH_ADDRESS, "8");
                string result = "";
                if (File.Exists(UploadTmpFile)) {
                    BinaryReader BR = new BinaryReader(File.OpenRead(UploadTmpFile));
                    // Anything other than the 8 bytes that were written is treated as a read
                    // failure.
                    if (BR.BaseStream.Length != 8) {
                        BR.Close();
                        MessageBox.Show("Erreur Lecture SN.");
                        return;
                    }
                    while (BR.BaseStream.Position < BR.BaseStream.Length) {
                        byte data = BR.ReadByte();
                        // X2 yields uppercase hex, which is why the comparison below uses
                        // SignedSN.ToUpper().
                        result = result + data.ToString("X2");
                    }
                    BR.Close();
                    if (result != SignedSN.ToUpper()) {
                        MessageBox.Show("Erreur vérification : " + SignedSN + " <-> " + result);
                        return;
                    }
                } else {
                    MessageBox.Show("Erreur vérification SN.");
                    return;
                }
            }

            if (cb_Jump.Checked) {
                Blmm.JumpToApplication();
                // Started is cleared after the jump because the device has left the bootloader.
                Blmm.Started = false;
            }
        }

        private void tb_SN_KeyPress(object sender, KeyPressEventArgs e) {
            // Backspace (code 8) passes through unchanged so the user can still delete characters.
            if (e.KeyChar == 8)
                return;
            // Hex digits are forced to uppercase; any other key is dropped.
            if (char.IsNumber(e.KeyChar) || (char.ToLower(e.KeyChar) >= 'a' && char.ToLower(e.KeyChar) <= 'f'))
                e.KeyChar = char.ToUpper(e.KeyChar);
            else
                e.Handled = true;
        }

        private void tb_FileName_KeyPress(object sender, KeyPressEventArgs e) {
            // Typing is blocked, so the file can only be set through the dialog.
            e.Handled = true;
        }

        /// <summary>
        /// The sequence runs on the UI thread and blocks the form until it ends. The end event is
        /// raised and the panel re-enabled even when the sequence stopped on an error.
        /// </summary>
        private void bp_StartProgSeq_Click(object sender, EventArgs e) {
            this.pan_Config.Enabled = false;
            CallOnStartProgSequence();
            this.ManageProgramSequence();
            this.CallOnEndProgSequence();
            this.pan_Config.Enabled = true;
        }
    }
}
