/*
 * Borderless splash window showing the program name and version. Its timer is enabled in
 * InitializeComponent with a 2000 ms interval, so the window closes itself about two seconds after
 * it is created.
 */
using System;
using System.Windows.Forms;

namespace Terminal_SDI12
{
    /// <summary>
    /// Start-up window: shows the program's name and version, then closes itself.
    /// </summary>
    public class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The timer is disabled before closing so a later tick cannot call Close a second time.
        /// </summary>
        private void timer_Fechar_Tick(object sender, EventArgs e)
        {
            timer_Fechar.Enabled = false;
            this.Close();
        }

        #region Métodos automáticos

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label_nome = new System.Windows.Forms.Label();
            this.label_versao = new System.Windows.Forms.Label();
            this.timer_Fechar = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label_nome
            // 
            this.label_nome.AutoSize = true;
            this.label_nome.BackColor = System.Drawing.Color.Transparent;
            this.label_nome.Font = new System.Drawing.Font("Microsoft New Tai Lue", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_nome.Location = new System.Drawing.Point(20, 30);
            this.label_nome.Name = "label_nome";
            this.label_nome.TabIndex = 0;
            this.label_nome.Text = "Terminal SDI-12";
            // 
            // label_versao
            // 
            this.label_versao.AutoSize = true;
            this.label_versao.BackColor = System.Drawing.Color.Transparent;
            this.label_versao.Location = new System.Drawing.Point(24, 70);
            this.label_versao.Name = "label_versao";
            this.label_versao.TabIndex = 1;
            this.label_versao.Text = "V 1.0";
            // 
            // timer_Fechar
            // 
            this.timer_Fechar.Enabled = true;
            this.timer_Fechar.Interval = 2000;
            this.timer_Fechar.Tick += new System.EventHandler(this.timer_Fechar_Tick);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(260, 110);
            this.Controls.Add(this.label_versao);
            this.Controls.Add(this.label_nome);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form2";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Terminal SDI-12";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label_nome;
        private System.Windows.Forms.Label label_versao;
        private System.Windows.Forms.Timer timer_Fechar;

        #endregion
    }
}
