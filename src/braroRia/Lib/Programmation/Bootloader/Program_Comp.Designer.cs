namespace braroRia.Lib.Programmation.Bootloader {
    partial class Program_Comp {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent() {
            this.tb_FileName = new System.Windows.Forms.TextBox();
            this.bp_OpenFile = new System.Windows.Forms.Button();
            this.tb_SN = new System.Windows.Forms.TextBox();
            this.cb_Prog = new System.Windows.Forms.CheckBox();
            this.cb_SN = new System.Windows.Forms.CheckBox();
            this.cb_Verif = new System.Windows.Forms.CheckBox();
            this.bp_StartProgSeq = new System.Windows.Forms.Button();
            this.bp_StopProgSeq = new System.Windows.Forms.Button();
            this.pan_Activity = new System.Windows.Forms.Panel();
            this.lab_VerBL = new System.Windows.Forms.Label();
            this.lab_VerBoard = new System.Windows.Forms.Label();
            this.lab_CommPort = new System.Windows.Forms.Label();
            this.pan_Config = new System.Windows.Forms.Panel();
            this.cb_Jump = new System.Windows.Forms.CheckBox();
            this.pan_Config.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb_FileName
            // 
            this.tb_FileName.Enabled = false;
            this.tb_FileName.Location = new System.Drawing.Point(88, 8);
            this.tb_FileName.Name = "tb_FileName";
            this.tb_FileName.Size = new System.Drawing.Size(113, 20);
            this.tb_FileName.TabIndex = 1;
            this.tb_FileName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_FileName_KeyPress);
            // 
            // bp_OpenFile
            // 
            this.bp_OpenFile.Location = new System.Drawing.Point(207, 5);
            this.bp_OpenFile.Name = "bp_OpenFile";
            this.bp_OpenFile.Size = new System.Drawing.Size(35, 23);
            this.bp_OpenFile.TabIndex = 2;
            this.bp_OpenFile.Text = "File";
            this.bp_OpenFile.UseVisualStyleBackColor = true;
            this.bp_OpenFile.Click += new System.EventHandler(this.bp_OpenFile_Click);
            // 
            // tb_SN
            // 
            this.tb_SN.Enabled = false;
            this.tb_SN.Location = new System.Drawing.Point(88, 54);
            this.tb_SN.Name = "tb_SN";
            this.tb_SN.Size = new System.Drawing.Size(113, 20);
            this.tb_SN.TabIndex = 5;
            this.tb_SN.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_SN_KeyPress);
            // 
            // cb_Prog
            // 
            this.cb_Prog.AutoSize = true;
            this.cb_Prog.Location = new System.Drawing.Point(3, 10);
            this.cb_Prog.Name = "cb_Prog";
            this.cb_Prog.Size = new System.Drawing.Size(79, 17);
            this.cb_Prog.TabIndex = 0;
            this.cb_Prog.Text = "Programme";
            this.cb_Prog.UseVisualStyleBackColor = true;
            this.cb_Prog.CheckedChanged += new System.EventHandler(this.OnCheckChange);
            // 
            // cb_SN
            // 
            this.cb_SN.AutoSize = true;
            this.cb_SN.Location = new System.Drawing.Point(3, 56);
            this.cb_SN.Name = "cb_SN";
            this.cb_SN.Size = new System.Drawing.Size(41, 17);
            this.cb_SN.TabIndex = 4;
            this.cb_SN.Text = "SN";
            this.cb_SN.UseVisualStyleBackColor = true;
            this.cb_SN.CheckedChanged += new System.EventHandler(this.OnCheckChange);
            // 
            // cb_Verif
            // 
            this.cb_Verif.AutoSize = true;
            this.cb_Verif.Location = new System.Drawing.Point(3, 33);
            this.cb_Verif.Name = "cb_Verif";
            this.cb_Verif.Size = new System.Drawing.Size(78, 17);
            this.cb_Verif.TabIndex = 3;
            this.cb_Verif.Text = "Vérification";
            this.cb_Verif.UseVisualStyleBackColor = true;
            this.cb_Verif.CheckedChanged += new System.EventHandler(this.OnCheckChange);
            // 
            // bp_StartProgSeq
            // 
            this.bp_StartProgSeq.Location = new System.Drawing.Point(12, 133);
            this.bp_StartProgSeq.Name = "bp_StartProgSeq";
            this.bp_StartProgSeq.Size = new System.Drawing.Size(75, 23);
            this.bp_StartProgSeq.TabIndex = 7;
            this.bp_StartProgSeq.Text = "Démarrer";
            this.bp_StartProgSeq.UseVisualStyleBackColor = true;
            this.bp_StartProgSeq.Click += new System.EventHandler(this.bp_StartProgSeq_Click);
            // 
            // bp_StopProgSeq
            // 
            this.bp_StopProgSeq.Location = new System.Drawing.Point(172, 133);
            this.bp_StopProgSeq.Name = "bp_StopProgSeq";
            this.bp_StopProgSeq.Size = new System.Drawing.Size(75, 23);
            this.bp_StopProgSeq.TabIndex = 8;
            this.bp_StopProgSeq.Text = "Arrêter";
            this.bp_StopProgSeq.UseVisualStyleBackColor = true;
            this.bp_StopProgSeq.Visible = false;
            // 
            // pan_Activity
            // 
            this.pan_Activity.Location = new System.Drawing.Point(252, 8);
            this.pan_Activity.Name = "pan_Activity";
            this.pan_Activity.Size = new System.Drawing.Size(10, 11);
            this.pan_Activity.TabIndex = 9;
            // 
            // lab_VerBL
            // 
            this.lab_VerBL.AutoSize = true;
            this.lab_VerBL.Location = new System.Drawing.Point(5, 6);
            this.lab_VerBL.Name = "lab_VerBL";
            this.lab_VerBL.Size = new System.Drawing.Size(27, 13);
            this.lab_VerBL.TabIndex = 10;
            this.lab_VerBL.Text = "X.xx";
            // 
            // lab_VerBoard
            // 
            this.lab_VerBoard.AutoSize = true;
            this.lab_VerBoard.Location = new System.Drawing.Point(62, 6);
            this.lab_VerBoard.Name = "lab_VerBoard";
            this.lab_VerBoard.Size = new System.Drawing.Size(63, 13);
            this.lab_VerBoard.TabIndex = 11;
            this.lab_VerBoard.Text = "E_xxxxxx_X";
            // 
            // lab_CommPort
            // 
            this.lab_CommPort.AutoSize = true;
            this.lab_CommPort.Location = new System.Drawing.Point(157, 6);
            this.lab_CommPort.Name = "lab_CommPort";
            this.lab_CommPort.Size = new System.Drawing.Size(75, 13);
            this.lab_CommPort.TabIndex = 12;
            this.lab_CommPort.Text = "lab_CommPort";
            // 
            // pan_Config
            // 
            this.pan_Config.Controls.Add(this.cb_Jump);
            this.pan_Config.Controls.Add(this.cb_SN);
            this.pan_Config.Controls.Add(this.cb_Verif);
            this.pan_Config.Controls.Add(this.cb_Prog);
            this.pan_Config.Controls.Add(this.bp_OpenFile);
            this.pan_Config.Controls.Add(this.tb_SN);
            this.pan_Config.Controls.Add(this.tb_FileName);
            this.pan_Config.Location = new System.Drawing.Point(12, 29);
            this.pan_Config.Name = "pan_Config";
            this.pan_Config.Size = new System.Drawing.Size(247, 98);
            this.pan_Config.TabIndex = 13;
            // 
            // cb_Jump
            // 
            this.cb_Jump.AutoSize = true;
            this.cb_Jump.Location = new System.Drawing.Point(3, 78);
            this.cb_Jump.Name = "cb_Jump";
            this.cb_Jump.Size = new System.Drawing.Size(117, 17);
            this.cb_Jump.TabIndex = 7;
            this.cb_Jump.Text = "Lancer l\'application";
            this.cb_Jump.UseVisualStyleBackColor = true;
            // 
            // Program_Comp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pan_Config);
            this.Controls.Add(this.lab_CommPort);
            this.Controls.Add(this.lab_VerBoard);
            this.Controls.Add(this.lab_VerBL);
            this.Controls.Add(this.pan_Activity);
            this.Controls.Add(this.bp_StopProgSeq);
            this.Controls.Add(this.bp_StartProgSeq);
            this.Name = "Program_Comp";
            this.Size = new System.Drawing.Size(266, 160);
            this.pan_Config.ResumeLayout(false);
            this.pan_Config.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tb_FileName;
        private System.Windows.Forms.Button bp_OpenFile;
        private System.Windows.Forms.TextBox tb_SN;
        private System.Windows.Forms.CheckBox cb_Prog;
        private System.Windows.Forms.CheckBox cb_SN;
        private System.Windows.Forms.CheckBox cb_Verif;
        private System.Windows.Forms.Button bp_StartProgSeq;
        private System.Windows.Forms.Button bp_StopProgSeq;
        private System.Windows.Forms.Panel pan_Activity;
        private System.Windows.Forms.Label lab_VerBL;
        private System.Windows.Forms.Label lab_VerBoard;
        private System.Windows.Forms.Label lab_CommPort;
        private System.Windows.Forms.Panel pan_Config;
        private System.Windows.Forms.CheckBox cb_Jump;
    }
}
