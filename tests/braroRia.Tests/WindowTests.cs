/*
 * Drives the main window's panels through their private controls against the board fixture, with a
 * fresh window for every test. xUnit builds a new instance per test: the constructor resets the
 * static mode flags, shows a MainForm and selects the fixture's programming port, and Dispose
 * closes the form afterwards. Buttons are clicked under MessageBoxes.During, so each box is closed
 * and its text kept; most tests expect no box at all. Tests that leave the board out of its
 * bootloader, or hold an SN in it, restart the fixture before they end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App_MajS160Distrib;
using braroRia.Lib.Communication.ezSerialPort;
using braroRia.Lib.Programmation.Bootloader;
using Xunit;

namespace braroRia.Tests
{
    /// <summary>The main window's commands, on its own controls, against the board stand-in.</summary>
    [Collection("Board")]
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// These are the bytes that the tb_SN text "0123456789ABCDEF" stands for, two hex digits
        /// per byte from left to right.
        /// </summary>
        static readonly byte[] SN = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };

        readonly BoardFixture board;
        readonly MainForm form;
        readonly BootLoaderMenuManager blmm;

        public WindowTests(BoardFixture board)
        {
            this.board = board;
            // With ModeAuto false, the window stays open after a sequence ends, so form.Visible
            // can be asserted.
            MainForm.ModeAuto = false;
            MainForm.FinTest = false;
            form = new MainForm();
            form.Show();
            blmm = Priv.Get<BootLoaderMenuManager>(form, "Blmm");
            ComboBox ports = Priv.Get<ComboBox>(Priv.Get<SerialPortSelector_Comp>(form, "serialPortSelector_Comp"), "cb_SerialPort");
            // Selecting the port hands it to the manager before any command runs.
            ports.SelectedItem = BoardFixture.ProgramPort;
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        T Control<T>(string comp, string name)
        {
            // comp names a panel field on the form, and name names a control field inside that
            // panel.
            return Priv.Get<T>(Priv.Get<object>(form, comp), name);
        }

        /// <summary>What the File button leaves: the name in the box, the path in its tooltip.</summary>
        void ChooseFile(string comp, string path)
        {
            TextBox tb = Control<TextBox>(comp, "tb_FileName");
            tb.Text = Path.GetFileName(path);
            Control<ToolTip>(comp, "ToolTip1").SetToolTip(tb, path);
        }

        List<string> Click(string comp, string button)
        {
            // Returns the texts of the boxes in the order they appeared; an empty list means no
            // box was shown.
            return MessageBoxes.During(() => Control<Button>(comp, button).PerformClick());
        }

        /// <summary>Ticks Bootloader in a panel and waits until it shows both versions.</summary>
        void StartBootloader(string comp)
        {
            Control<CheckBox>(comp, "cb_BLStart").Checked = true;
            // Lets the window process messages for up to 10 s until the board's version appears;
            // the bootloader version is checked only after that.
            Assert.True(MessageBoxes.Pump(() => Control<Label>(comp, "lab_VerBoard").Text == BoardFixture.VersionBoard, 10000));
            Assert.Equal(BoardFixture.VersionBL, Control<Label>(comp, "lab_VerBL").Text);
        }

        void AssertJumped()
        {
            // After a jump, the board is expected to stop answering as a bootloader.
            bool detected = BoardFixture.DetectsBootloader(blmm);
            // The fixture is restarted before the assertion, so a failed check still leaves a
            // fresh board for the next test.
            board.Stop();
            board.Start();
            Assert.False(detected);
        }

        [Fact]
        public void ProgramSequence_DownloadsVerifiesWritesSnAndJumps()
        {
            ChooseFile("program_Comp", BoardFixture.TempFile("appli.bin", 3000));
            foreach (string cb in new[] { "cb_Prog", "cb_Verif", "cb_SN", "cb_Jump" })
                Control<CheckBox>("program_Comp", cb).Checked = true;
            Control<TextBox>("program_Comp", "tb_SN").Text = "0123456789ABCDEF";

            // No box may appear anywhere in the sequence of download, verify, SN write and jump.
            Assert.Empty(Click("program_Comp", "bp_StartProgSeq"));

            // After the SN step, TmpUpload.bin beside the executable must hold exactly the typed
            // SN bytes.
            Assert.Equal(SN, File.ReadAllBytes(Application.StartupPath + @"\TmpUpload.bin"));
            // FinTest marks the end of the sequence; the window stays open because ModeAuto is
            // false.
            Assert.True(MainForm.FinTest);
            Assert.True(form.Visible);
            AssertJumped();
        }

        [Fact]
        public void SerialNumberPanel_ProgramsABlankBoard()
        {
            StartBootloader("bootLoaderSN_Comp");
            // A 12-digit entry is expected to be programmed as 0123456789AB0000, filled with zeros
            // to 16 digits, and confirmed in one box that shows the value on both sides of "<->".
            Control<TextBox>("bootLoaderSN_Comp", "tb_SN").Text = "0123456789AB";

            Assert.Equal(new[] { "Programmtion OK : 0123456789AB0000 <-> 0123456789AB0000" }, Click("bootLoaderSN_Comp", "bp_Prog"));
        }

        [Fact]
        public void BootLoaderMenu_ShowsVersions_DownloadsAndUploads_PlainAndAtAnAddress()
        {
            List<Color> activity = new List<Color>();
            Panel pan = Control<Panel>("bootLoaderMenu_Comp", "pan_Activity");
            // Every colour the activity panel takes is recorded, because it may change again
            // before the check runs.
            pan.BackColorChanged += (s, e) => activity.Add(pan.BackColor);
            StartBootloader("bootLoaderMenu_Comp");
            // LightGreen is expected to appear within 5 s of the bootloader starting.
            Assert.True(MessageBoxes.Pump(() => activity.Contains(Color.LightGreen), 5000));

            string code = BoardFixture.TempFile("menu.bin", 3000), back = Path.Combine(Path.GetTempPath(), "menu_back.bin");
            ChooseFile("bootLoaderMenu_Comp", code);
            Assert.Empty(Click("bootLoaderMenu_Comp", "bp_DownLoad"));
            ChooseFile("bootLoaderMenu_Comp", back);
            Assert.Empty(Click("bootLoaderMenu_Comp", "bp_Upload"));
            // Downloading and then uploading the 3000-byte file must return it byte for byte.
            Assert.True(BinaryFileComparer.isEquals(code, back));

            string sn = BoardFixture.TempFile("menu_sn.bin", 8), snBack = Path.Combine(Path.GetTempPath(), "menu_sn_back.bin");
            Control<CheckBox>("bootLoaderMenu_Comp", "cb_Advance").Checked = true;
            // Advanced mode takes the address and the erase length as text; here 8 bytes at
            // 0803D7F0, matching the 8-byte file.
            Control<TextBox>("bootLoaderMenu_Comp", "tb_StartAddress").Text = "0803D7F0";
            Control<TextBox>("bootLoaderMenu_Comp", "tb_EraseLength").Text = "8";
            ChooseFile("bootLoaderMenu_Comp", sn);
            Assert.Empty(Click("bootLoaderMenu_Comp", "bp_DownLoad"));
            ChooseFile("bootLoaderMenu_Comp", snBack);
            Assert.Empty(Click("bootLoaderMenu_Comp", "bp_Upload"));
            // Uploading at the same address must give back the 8 bytes just written.
            Assert.Equal(File.ReadAllBytes(sn), File.ReadAllBytes(snBack));
        }

        [Fact]
        public void BootLoaderMenu_Jump_LeavesTheBootloader()
        {
            StartBootloader("bootLoaderMenu_Comp");

            Assert.Empty(Click("bootLoaderMenu_Comp", "bp_JumpAppli"));

            // A jump is expected to untick Bootloader and disable the bootloader panel.
            Assert.False(Control<CheckBox>("bootLoaderMenu_Comp", "cb_BLStart").Checked);
            Assert.False(Control<Panel>("bootLoaderMenu_Comp", "pan_BL").Enabled);
            AssertJumped();
        }

        [Fact]
        public void Progress_FollowsTheTransfer()
        {
            List<string> seen = new List<string>();
            foreach (string name in new[] { "lab_YModemMode", "lab_State", "lab_BlockCount" })
            {
                Label lab = Control<Label>("yModemProgression_Comp", name);
                // Collects each label's text changes; lab is declared inside the loop, so each
                // handler reads its own label.
                lab.TextChanged += (s, e) => seen.Add(lab.Text);
            }

            // Called on the manager directly rather than through a button, the download must
            // report success.
            Assert.True(blmm.ManageDownload(BoardFixture.TempFile("progress.bin", 3000)));

            // The set comparison ignores order and repeats; for the 3000-byte file, the block
            // counter is expected to reach 2/3 and 3/3.
            Assert.Subset(new HashSet<string>(seen), new HashSet<string> { "Download", "Initialisation", "Transfert des données", "Block 2/3", "Block 3/3", "Terminer" });
            // When the transfer has finished, the mode label is cleared.
            Assert.Equal("", Control<Label>("yModemProgression_Comp", "lab_YModemMode").Text);
        }

        [Fact]
        public void Refusals_MissingFileInvalidSnAndNonBlankBoard()
        {
            Control<CheckBox>("program_Comp", "cb_Prog").Checked = true;
            Control<TextBox>("program_Comp", "tb_SN").Text = "0123456789ABCDEF";
            // With no file chosen, the only box carries the missing-file text followed by a
            // newline.
            Assert.Equal(new[] { "Le fichier à downloader n'existe pas." + Environment.NewLine }, Click("program_Comp", "bp_StartProgSeq"));

            ChooseFile("program_Comp", BoardFixture.TempFile("appli.bin", 3000));
            Control<TextBox>("program_Comp", "tb_SN").Text = "0123456789ABC";
            // An entry of 13 hex digits is refused before any transfer starts, so the YModem mode
            // stays None.
            Assert.Equal(new[] { "Saisie SN invalide." }, Click("program_Comp", "bp_StartProgSeq"));
            Assert.Equal(YModemMode.None, blmm.Ymm.Mode);

            string sn = BoardFixture.TempFile("held_sn.bin", 8);
            File.WriteAllBytes(sn, SN);
            // Writes the SN bytes to the board at 0803D7F0 through the manager directly, with "0"
            // as erase length, so the board is no longer blank.
            blmm.ManageParametricDownload(sn, "0803D7F0", "0");
            StartBootloader("bootLoaderSN_Comp");
            Control<TextBox>("bootLoaderSN_Comp", "tb_SN").Text = "FEDCBA9876543210";
            // Programming a new SN over it is refused, and the box quotes the SN the board already
            // holds.
            Assert.Equal(new[] { "Le SN actuel est ...0123456789ABCDEF" }, Click("bootLoaderSN_Comp", "bp_Prog"));
            // Restarts the fixture after writing to the board, as AssertJumped does after a jump.
            board.Stop();
            board.Start();
        }
    }
}
