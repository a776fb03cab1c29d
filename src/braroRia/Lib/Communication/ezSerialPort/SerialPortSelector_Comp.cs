/*
 * A user control with a drop-down list of the serial port names the system reports when the
 * control is constructed; choosing an entry raises OnSelectedPortChange with the chosen name.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace braroRia.Lib.Communication.ezSerialPort
{
    public delegate void OnSelectedPortChangeHandler(SerialPortSelector_Comp sender,string serialPortName);

    /// <summary>
    /// Choix du port série parmi les ports présents.
    /// </summary>
    public class SerialPortSelector_Comp : UserControl
    {
        private System.Windows.Forms.ComboBox cb_SerialPort;

        public event OnSelectedPortChangeHandler OnSelectedPortChange;

        public SerialPortSelector_Comp()
        {
            InitializeComponent();
            // The list is filled only here, so ports that appear later are not listed until a new
            // control is created.
            cb_SerialPort.Items.AddRange(SerialPort.GetPortNames());
        }

        private void cb_SerialPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event is raised only when a handler is attached, and it passes the combo box
            // text as the port name.
            if (OnSelectedPortChange != null)
                OnSelectedPortChange(this, cb_SerialPort.Text);
        }

        private void InitializeComponent()
        {
            this.cb_SerialPort = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cb_SerialPort
            // 
            this.cb_SerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_SerialPort.Location = new System.Drawing.Point(3, 3);
            this.cb_SerialPort.Name = "cb_SerialPort";
            this.cb_SerialPort.Size = new System.Drawing.Size(140, 21);
            this.cb_SerialPort.TabIndex = 0;
            this.cb_SerialPort.SelectedIndexChanged += new System.EventHandler(this.cb_SerialPort_SelectedIndexChanged);
            // 
            // SerialPortSelector_Comp
            // 
            this.Controls.Add(this.cb_SerialPort);
            this.Name = "SerialPortSelector_Comp";
            this.Size = new System.Drawing.Size(146, 27);
            this.ResumeLayout(false);
        }
    }
}
