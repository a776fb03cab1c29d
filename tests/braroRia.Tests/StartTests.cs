/*
 * Starts the application the way a user or an automated run would, and checks the wiring the form
 * sets up when it is constructed. RunProgram sets the static MainForm flags and then invokes the
 * private Program.Main by reflection. A WinForms timer polls the open forms and hands the first
 * visible MainForm to a callback once, so a test can act inside Main's message loop. The exit code
 * Main returns tells automatic mode, which closes by itself after a sequence, apart from manual
 * mode, which waits for the window to be closed.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App_MajS160Distrib;
using braroRia.Lib.Communication.ezSerialPort;
using braroRia.Lib.Programmation.Bootloader;
using Xunit;

namespace braroRia.Tests
{
    [Collection("Board")]
    public class StartTests
    {
        [Fact]
        public void MainForm_JoinsControlsToOneManager_AndChosenPortBecomesItsPort()
        {
            // The form is constructed but never shown, so these checks cover only what the
            // constructor and the port selection do.
            using (MainForm form = new MainForm())
            {
                // All three panels must hold the very manager the form keeps, not separate ones.
                BootLoaderMenuManager blmm = Priv.Get<BootLoaderMenuManager>(form, "Blmm");
                Assert.Same(blmm, Priv.Get<Program_Comp>(form, "program_Comp").Blmm);
                Assert.Same(blmm, Priv.Get<BootLoaderMenu_Comp>(form, "bootLoaderMenu_Comp").Blmm);
                Assert.Same(blmm, Priv.Get<BootLoaderSN_Comp>(form, "bootLoaderSN_Comp").Blmm);

                ComboBox ports = Priv.Get<ComboBox>(Priv.Get<SerialPortSelector_Comp>(form, "serialPortSelector_Comp"), "cb_SerialPort");
                // The fixture's port has to be listed before it can be selected.
                Assert.Contains(BoardFixture.ProgramPort, ports.Items.Cast<string>());
                // Setting SelectedItem is expected to rename the manager's port and share that
                // same port object with the YModem manager. The port should also be set to 115200
                // baud, 8 data bits, no parity and one stop bit, and be left closed.
                ports.SelectedItem = BoardFixture.ProgramPort;

                Assert.Equal(BoardFixture.ProgramPort, blmm.Sp.PortName);
                Assert.Same(blmm.Sp, blmm.Ymm.sp);
                Assert.Equal(115200, blmm.Sp.BaudRate);
                Assert.Equal(8, blmm.Sp.DataBits);
                Assert.Equal(Parity.None, blmm.Sp.Parity);
                Assert.Equal(StopBits.One, blmm.Sp.StopBits);
                Assert.False(blmm.Sp.IsOpen);
            }
        }

        /// <summary>Program.Main as a fresh process runs it; whenShown acts in the window once shown.</summary>
        static int RunProgram(string[] args, Action<MainForm> whenShown)
        {
            // Both flags are static and outlive a test, so they are set before each run.
            MainForm.ModeAuto = true;
            MainForm.FinTest = false;
            bool done = false;
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += (s, e) =>
            {
                MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                // The form may not be visible yet on early ticks, and the timer keeps ticking
                // until Main returns, so done limits the callback to one call.
                if (form != null && form.Visible && !done)
                {
                    done = true;
                    whenShown(form);
                }
            };
            timer.Start();
            try
            {
                // Main is private and static; any exception it throws comes back wrapped in a
                // TargetInvocationException.
                return (int)typeof(MainForm).Assembly.GetType("App_MajS160Distrib.Program")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                // Disposing stops the timer so it cannot tick into a later test's forms.
                timer.Dispose();
            }
        }

        [Fact]
        public void AutomaticMode_ClosesOnceASequenceHasEnded_Exit1014()
        {
            List<string> shown = null;
            string title = null;
            int exitCode = RunProgram(new[] { "S200967" }, form =>
            {
                title = form.Text;
                // With no file chosen, clicking the start button raises exactly one message box,
                // which MessageBoxes closes and records.
                shown = MessageBoxes.During(() => Priv.Get<Button>(Priv.Get<Program_Comp>(form, "program_Comp"), "bp_StartProgSeq").PerformClick());
            });

            // ModeAuto was true when Main started, and the callback did not close the window, so
            // Main returned by itself, with code 1014.
            Assert.Equal(1014, exitCode);
            // The unit name given on the command line is expected to appear in the window title.
            Assert.Contains("S200967", title);
            Assert.StartsWith("Le fichier à downloader n'existe pas.", Assert.Single(shown));
        }

        [Fact]
        public void ManualMode_StaysOpenUntilClosed_Exit0()
        {
            // With no arguments, the callback closes the window and Main returns 0. ModeAuto is
            // expected to end false even though RunProgram set it true.
            int exitCode = RunProgram(new string[0], form => form.Close());

            Assert.Equal(0, exitCode);
            Assert.False(MainForm.ModeAuto);
        }
    }
}
