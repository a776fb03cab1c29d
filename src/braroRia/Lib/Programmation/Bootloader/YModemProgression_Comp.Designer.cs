namespace braroRia.Lib.Programmation.Bootloader
{
    partial class YModemProgression_Comp
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.pb_BlockProgression = new System.Windows.Forms.ProgressBar();
            this.lab_BlockCount = new System.Windows.Forms.Label();
            this.lab_YModemMode = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lab_State = new System.Windows.Forms.Label();
            this.lab_FileName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pb_BlockProgression
            // 
            this.pb_BlockProgression.Location = new System.Drawing.Point(8, 39);
            this.pb_BlockProgression.MarqueeAnimationSpeed = 0;
            this.pb_BlockProgression.Maximum = 1;
            this.pb_BlockProgression.Name = "pb_BlockProgression";
            this.pb_BlockProgression.Size = new System.Drawing.Size(126, 11);
            this.pb_BlockProgression.TabIndex = 0;
            // 
            // lab_BlockCount
            // 
            this.lab_BlockCount.AutoSize = true;
            this.lab_BlockCount.Location = new System.Drawing.Point(5, 23);
            this.lab_BlockCount.Name = "lab_BlockCount";
            this.lab_BlockCount.Size = new System.Drawing.Size(62, 13);
            this.lab_BlockCount.TabIndex = 1;
            this.lab_BlockCount.Text = "Block xx/xx";
            // 
            // lab_YModemMode
            // 
            this.lab_YModemMode.AutoSize = true;
            this.lab_YModemMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lab_YModemMode.Location = new System.Drawing.Point(5, 4);
            this.lab_YModemMode.Name = "lab_YModemMode";
            this.lab_YModemMode.Size = new System.Drawing.Size(55, 13);
            this.lab_YModemMode.TabIndex = 2;
            this.lab_YModemMode.Text = "Download";
            // 
            // label3
            // 
            this.label3.AccessibleRole = System.Windows.Forms.AccessibleRole.Grip;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(92, 23);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "00:00 s";
            this.label3.Visible = false;
            // 
            // lab_State
            // 
            this.lab_State.AutoSize = true;
            this.lab_State.Location = new System.Drawing.Point(5, 53);
            this.lab_State.Name = "lab_State";
            this.lab_State.Size = new System.Drawing.Size(113, 13);
            this.lab_State.TabIndex = 4;
            this.lab_State.Text = "Transfert des données";
            // 
            // lab_FileName
            // 
            this.lab_FileName.AutoSize = true;
            this.lab_FileName.Location = new System.Drawing.Point(72, 4);
            this.lab_FileName.Name = "lab_FileName";
            this.lab_FileName.Size = new System.Drawing.Size(68, 13);
            this.lab_FileName.TabIndex = 5;
            this.lab_FileName.Text = "FileName.bin";
            // 
            // YModemProgression_Comp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.lab_FileName);
            this.Controls.Add(this.lab_State);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lab_YModemMode);
            this.Controls.Add(this.lab_BlockCount);
            this.Controls.Add(this.pb_BlockProgression);
            this.Name = "YModemProgression_Comp";
            this.Size = new System.Drawing.Size(143, 73);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar pb_BlockProgression;
        private System.Windows.Forms.Label lab_BlockCount;
        private System.Windows.Forms.Label lab_YModemMode;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lab_State;
        private System.Windows.Forms.Label lab_FileName;
    }
}
