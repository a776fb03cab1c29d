/*
 * Shows the progress of a YModem transfer: mode, status, block counter, file name and a progress
 * bar. Assigning a manager to Ymm subscribes three handlers to its events. Each handler first
 * moves to the UI thread with Invoke, then updates its labels and repaints them at once. An error
 * briefly flashes the control red.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace braroRia.Lib.Programmation.Bootloader
{
    public partial class YModemProgression_Comp : System.Windows.Forms.UserControl
    {
        #region Properties
        /// <summary>
        /// Write-only; a null value is ignored, and each non-null assignment adds another set of
        /// subscriptions without removing earlier ones.
        /// </summary>
        public YModem_Manager Ymm
        {
            set
            {
                if(value != null)
                {
                    value.OnStatusChange    += Ymm_OnStatusChangeEventHandler;
                    value.OnTransfertDataChange += Ymm_OnTransfertDataChangeEventHandler;
                    value.OnError               += Ymm_OnErrorEventHandler;
                }
            }
        }
        #endregion

        #region Constructor
        public YModemProgression_Comp()
        {
            InitializeComponent();

            // Clears the designer's placeholder texts so the control stays blank until the first
            // event arrives.
            lab_YModemMode.Text = "";
            lab_State.Text      = "";
            lab_BlockCount.Text = "";

        }

        #endregion

        #region Private methodes

        private void Ymm_OnStatusChangeEventHandler(YModem_Manager sender, YModemStatus status)
        {
            // Events can be raised on the transfer thread. Invoke runs this same handler again on
            // the UI thread, and the raising thread waits until that call returns.
            if(this.InvokeRequired == true)
            {
                YModemStatusChangeEventHandler e = new YModemStatusChangeEventHandler(Ymm_OnStatusChangeEventHandler);
                this.Invoke(e, new object[] { sender, status });
                return;
            }

            // Mode is read from the sender, so a null sender would throw here.
            switch(sender.Mode)
            {
                case YModemMode.None:
                    lab_YModemMode.Text = "";
                    break;

                case YModemMode.Download:
                    lab_YModemMode.Text = "Download";
                    break;
                
                case YModemMode.Upload:
                    lab_YModemMode.Text = "Upload";
                    break;
                
                default:
                    lab_YModemMode.Text = "";
                    break;
            }

            // Refresh paints at once instead of waiting for the message loop, so the new text
            // shows even while the UI thread is busy.
            lab_YModemMode.Invalidate();
            lab_YModemMode.Refresh();


            switch(status)
            {
                case YModemStatus.InitTransfert:
                    lab_State.Text = "Initialisation";
                    break;                  

                case YModemStatus.DataTransfert:
                    lab_State.Text = "Transfert des données";
                    break;                                  

                case YModemStatus.ClotureTransfert:
                    lab_State.Text = "Terminer";
                    break;  
                
                case YModemStatus.Aborted:
                    lab_State.Text = "Aborted";
                    break;                              
                
                default:
                    lab_State.Text = "";
                    break;                      
            }

            lab_State.Invalidate();
            lab_State.Refresh();
        }


        
        private void Ymm_OnTransfertDataChangeEventHandler(Object sender, EventArgs arg)
        {
            if (this.InvokeRequired == true)
            {
                EventHandler e = new EventHandler(Ymm_OnTransfertDataChangeEventHandler);
                this.Invoke(e, new object[] { sender, arg });
                return;
            }

            if (sender != null)
            {
                // Maximum is reset from TotalBlock on every event, so the bar follows a total that
                // changes during the transfer.
                pb_BlockProgression.Maximum = (int) ((YModem_Manager)sender).TotalBlock;

                // ProgressBar.Value above Maximum throws, so the value is clamped. Example:
                // TotalBlock 10 and CurrentBlock 11 give Value 10, while the label still reads
                // "Block 11/10".
                if (((YModem_Manager)sender).CurrentBlock > pb_BlockProgression.Maximum)
                    pb_BlockProgression.Value = pb_BlockProgression.Maximum;
                else
                    pb_BlockProgression.Value = ((YModem_Manager)sender).CurrentBlock;
                

                lab_BlockCount.Text = "Block " + ((YModem_Manager)sender).CurrentBlock.ToString() + "/" + ((YModem_Manager)sender).TotalBlock.ToString();

            }
            else
            {
                // A null sender puts the bar back to the designer's empty state.
                pb_BlockProgression.Maximum = 1;
                pb_BlockProgression.Value = 0;

                lab_BlockCount.Text = "Block xx/xx";
            }
            
            
            lab_FileName.Text = (sender != null) ? ((YModem_Manager)sender).FileName : "";
            
            
            lab_FileName.Invalidate();
            lab_FileName.Refresh();
            
            pb_BlockProgression.Invalidate();
            pb_BlockProgression.Refresh();
            
            lab_BlockCount.Invalidate();
            lab_BlockCount.Refresh();            
        }
        

        
        private void Ymm_OnErrorEventHandler(Object sender, EventArgs arg)
        {
            if(this.InvokeRequired == true)
            {
                EventHandler e = new EventHandler(Ymm_OnErrorEventHandler);
                this.Invoke(e, new object[] { sender, arg });
                return;
            }

            this.BackColor = Color.Red;
            this.Invalidate();
            this.Refresh();

            // Sleeping on the UI thread keeps the red visible for 100 ms. Because the event was
            // raised through Invoke, the transfer thread is blocked for that time too.
            System.Threading.Thread.Sleep(100);

            this.BackColor = SystemColors.Control;
            this.Invalidate();
            this.Refresh();
        }

        #endregion
    }
}
