using System;
using System.Windows.Forms;
using braroRia.Lib.Communication.ezSerialPort;
using braroRia.Lib.Programmation.Bootloader;

namespace App_MajS160Distrib
{
    /// <summary>
    /// Fenêtre principale : un seul gestionnaire de bootloader partagé par tous les contrôles.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Mode automatique : la fenêtre se ferme à la fin d'une séquence de programmation.
        /// </summary>
        public static bool ModeAuto = true;
        public static string ArgTypeProg = "";
        public static bool FinTest;

        private BootLoaderMenuManager Blmm;

        private SerialPortSelector_Comp serialPortSelector_Comp;
        private Program_Comp program_Comp;
        private BootLoaderMenu_Comp bootLoaderMenu_Comp;
        private BootLoaderSN_Comp bootLoaderSN_Comp;
        private YModemProgression_Comp yModemProgression_Comp;

        public MainForm()
        {
            InitializeComponent();

            Blmm = new BootLoaderMenuManager();
            program_Comp.Blmm = Blmm;
            bootLoaderMenu_Comp.Blmm = Blmm;
            bootLoaderSN_Comp.Blmm = Blmm;
            yModemProgression_Comp.Ymm = Blmm.Ymm;
        }

        private void serialPortSelector_Comp_OnSelectedPortChange(SerialPortSelector_Comp sender, string serialPortName)
        {
            Blmm.Sp = YModemConfig.initPort(serialPortName);
        }

        private void program_Comp_OnEndProgSequence(object sender, EventArgs e)
        {
            FinTest = true;
            if (ModeAuto)
                this.Close();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Arrête le thread de surveillance du bootloader, en traitant ses appels à la fenêtre
            // jusqu'à ce qu'il ferme le port.
            Blmm.Started = false;
            while (Blmm.Sp != null && Blmm.Sp.IsOpen)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private void InitializeComponent()
        {
            this.serialPortSelector_Comp = new SerialPortSelector_Comp();
            this.program_Comp = new Program_Comp();
            this.bootLoaderMenu_Comp = new BootLoaderMenu_Comp();
            this.bootLoaderSN_Comp = new BootLoaderSN_Comp();
            this.yModemProgression_Comp = new YModemProgression_Comp();
            this.SuspendLayout();
            // 
            // serialPortSelector_Comp
            // 
            this.serialPortSelector_Comp.Location = new System.Drawing.Point(12, 12);
            this.serialPortSelector_Comp.Name = "serialPortSelector_Comp";
            this.serialPortSelector_Comp.OnSelectedPortChange += new OnSelectedPortChangeHandler(this.serialPortSelector_Comp_OnSelectedPortChange);
            // 
            // program_Comp
            // 
            this.program_Comp.Location = new System.Drawing.Point(12, 45);
            this.program_Comp.Name = "program_Comp";
            this.program_Comp.OnEndProgSequence += new System.EventHandler(this.program_Comp_OnEndProgSequence);
            // 
            // bootLoaderMenu_Comp
            // 
            this.bootLoaderMenu_Comp.Location = new System.Drawing.Point(350, 12);
            this.bootLoaderMenu_Comp.Name = "bootLoaderMenu_Comp";
            // 
            // bootLoaderSN_Comp
            // 
            this.bootLoaderSN_Comp.Location = new System.Drawing.Point(350, 230);
            this.bootLoaderSN_Comp.Name = "bootLoaderSN_Comp";
            // 
            // yModemProgression_Comp
            // 
            this.yModemProgression_Comp.Location = new System.Drawing.Point(12, 260);
            this.yModemProgression_Comp.Name = "yModemProgression_Comp";
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(760, 380);
            this.Controls.Add(this.serialPortSelector_Comp);
            this.Controls.Add(this.program_Comp);
            this.Controls.Add(this.bootLoaderMenu_Comp);
            this.Controls.Add(this.bootLoaderSN_Comp);
            this.Controls.Add(this.yModemProgression_Comp);
            this.Icon = Properties.Resources.ez_config;
            this.Name = "MainForm";
            this.Text = "Mise à jour S160 " + ArgTypeProg;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
