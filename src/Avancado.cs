/*
 * Small window for typing a raw command. Enviar, or Enter since it is the accept button, raises
 * SendCommand with the box's text and then empties the box. The window never writes to the port:
 * whoever subscribes to SendCommand does the sending.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Terminal_SDI12
{
    /// <summary>
    /// Advanced window: sends typed commands through Form1, which logs them and their replies.
    /// </summary>
    public class Avancado : Form
    {
        /// <summary>
        /// Used only to check IsOpen before raising SendCommand.
        /// </summary>
        private SerialPort serialPort;

        public Avancado(SerialPort serialPort)
        {
            InitializeComponent();
            this.serialPort = serialPort;
        }

        private void button_enviar_Click(object sender, EventArgs e)
        {
            // While the port is closed nothing is raised, yet the box is still cleared below, so
            // text typed while disconnected is dropped.
            if (serialPort.IsOpen)
            {
                SendCommand?.Invoke(this, new SerialEventArgs(textBox_Comando.Text));
            }
            textBox_Comando.Text = "";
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
            this.textBox_Comando = new System.Windows.Forms.TextBox();
            this.button_enviar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox_Comando
            // 
            this.textBox_Comando.Location = new System.Drawing.Point(12, 15);
            this.textBox_Comando.Name = "textBox_Comando";
            this.textBox_Comando.Size = new System.Drawing.Size(200, 20);
            this.textBox_Comando.TabIndex = 0;
            // 
            // button_enviar
            // 
            this.button_enviar.BackColor = System.Drawing.Color.White;
            this.button_enviar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_enviar.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_enviar.Location = new System.Drawing.Point(218, 12);
            this.button_enviar.Name = "button_enviar";
            this.button_enviar.Size = new System.Drawing.Size(95, 25);
            this.button_enviar.TabIndex = 1;
            this.button_enviar.Text = "Enviar";
            this.button_enviar.UseVisualStyleBackColor = false;
            this.button_enviar.Click += new System.EventHandler(this.button_enviar_Click);
            // 
            // Avancado
            // 
            this.AcceptButton = this.button_enviar;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(325, 49);
            this.Controls.Add(this.button_enviar);
            this.Controls.Add(this.textBox_Comando);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Avancado";
            this.Text = "Avançado";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox_Comando;
        private System.Windows.Forms.Button button_enviar;

        #endregion

        #region Send command

        /// <summary>
        /// Subscribers get the typed text unchanged in SerialEventArgs.Text.
        /// </summary>
        public delegate void SendCommandEventHandler(object sender, SerialEventArgs args);
        public event SendCommandEventHandler SendCommand;

        #endregion
    }
}
