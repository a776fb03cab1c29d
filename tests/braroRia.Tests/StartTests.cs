using System.IO.Ports;
using System.Linq;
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
            using (MainForm form = new MainForm())
            {
                BootLoaderMenuManager blmm = Priv.Get<BootLoaderMenuManager>(form, "Blmm");
                Assert.Same(blmm, Priv.Get<Program_Comp>(form, "program_Comp").Blmm);
                Assert.Same(blmm, Priv.Get<BootLoaderMenu_Comp>(form, "bootLoaderMenu_Comp").Blmm);
                Assert.Same(blmm, Priv.Get<BootLoaderSN_Comp>(form, "bootLoaderSN_Comp").Blmm);

                ComboBox ports = Priv.Get<ComboBox>(Priv.Get<SerialPortSelector_Comp>(form, "serialPortSelector_Comp"), "cb_SerialPort");
                Assert.Contains(BoardFixture.ProgramPort, ports.Items.Cast<string>());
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
    }
}
