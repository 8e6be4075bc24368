/*
 * Runs an SDI-12 sensor terminal over a serial port. The user picks a port and connects at 1200
 * baud 7E1, then sends commands from buttons or a free-text box, and the traffic is logged in
 * textBox_SerialIn. Every command is raised through the SendCommand event to HandleSendCommand,
 * which starts Manda_SDI on a task to drive a break and write the text, retrying until SDI_Answer
 * shows a reply arrived. Replies come in through serialPort1_DataReceived, which hands each line
 * to Recebe_SDI. That method acts on SDI_Status, set by the button handlers before sending, to
 * capture an address or schedule the aD0! data request through timer_SDI. The static events and
 * SDI_Status are shared between the UI thread, the serial port thread and these tasks.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace Terminal_SDI12
{
    public class Form1 : Form
    {
        #region Atributes

        /// <summary>
        /// Reset when the address dialog opens and set when it closes; button_ChangeAddress_Click
        /// waits on it before sending. Static, like the two events below, so all Form1 instances
        /// share it.
        /// </summary>
        private static AutoResetEvent AddressSet = new AutoResetEvent(false);
        /// <summary>
        /// Set by serialPort1_DataReceived on any incoming data; Manda_SDI resets it before sending
        /// and polls it with a 1 ms wait, which also consumes the signal, to end its retries.
        /// </summary>
        private static AutoResetEvent SDI_Answer = new AutoResetEvent(false);
        /// <summary>
        /// Set once a full reply line has been read; ConnectQuery waits up to 500 ms on it after
        /// each "?!" it sends.
        /// </summary>
        private static AutoResetEvent SDI_Conectado = new AutoResetEvent(false);
        /// <summary>
        /// Matches exactly one ASCII letter or digit, e.g. "0", "a" or "Z"; used both for the
        /// address field and for the first character of an address reply.
        /// </summary>
        readonly Regex Endereco_SDI_Valido = new Regex(@"^([0-9a-zA-Z]{1})$");

        /// <summary>
        /// Held in SDI_Status. Set by the button handlers before a command is sent, and
        /// read when the reply arrives.
        /// </summary>
        public enum SDIStatus
        {
            Idle = 0,
            AddressQuery = 1,
            Measurement = 2,
            Concurrent = 3,
            WaitServiceRequest = 4,
        };
        /// <summary>
        /// Starts as Idle; written on the UI thread by the button handlers and timer_SDI_Tick, and
        /// on a task by Recebe_SDI.
        /// </summary>
        private SDIStatus SDI_Status;

        /// <summary>
        /// False until ConnectQuery finishes, so the "?!" queries it sends and their replies are
        /// not written to the log; DesconectarSerial clears it again.
        /// </summary>
        private bool SDI_Connect;
        #endregion

        #region Constructors

        /// <summary>
        /// Raised from worker threads through BeginInvoke or Invoke so the handlers run on the UI
        /// thread; the constructor wires them to Botoes_OFF and Botoes_ON.
        /// </summary>
        public EventHandler Desabilita_Botoes;
        public EventHandler Habilita_Botoes;

        public Form1()
        {
            InitializeComponent();

            // Index 0 is this placeholder, which AtualizaListaCOMs relies on when it compares the
            // items with the port names.
            comboBoxPortaSerial.Items.Add("Selecione a porta");
            SendCommand += new SendCommandEventHandler(HandleSendCommand);
            Desabilita_Botoes += Botoes_OFF;
            Habilita_Botoes += Botoes_ON;

            // Everything starts disabled until a port opens in buttonConectar_Click.
            button_Acknowledge.Enabled = false;
            button_ChangeAddress.Enabled = false;
            button_ConcurrentMeasurement.Enabled = false;
            button_enviar.Enabled = false;
            button_QueryAddress.Enabled = false;
            button_SendData.Enabled = false;
            button_SendIdentification.Enabled = false;
            button_StartMeasurement.Enabled = false;
            button_Salvar.Enabled = false;
            button_Limpar.Enabled = false;
            textBox_Envio.Enabled = false;
            textBox_Endereco.Enabled = false;
            Form2 form2 = new Form2();
            form2.Show(this);
            form2.Location = this.Location;
        }

        /// <summary>
        /// Disables only the ten command buttons; the text boxes keep their state. Used while a
        /// reply is being handled.
        /// </summary>
        public void Botoes_OFF(object sender, EventArgs e)
        {
            button_Acknowledge.Enabled = false;
            button_ChangeAddress.Enabled = false;
            button_ConcurrentMeasurement.Enabled = false;
            button_enviar.Enabled = false;
            button_QueryAddress.Enabled = false;
            button_SendData.Enabled = false;
            button_SendIdentification.Enabled = false;
            button_StartMeasurement.Enabled = false;
            button_Salvar.Enabled = false;
            button_Limpar.Enabled = false;
        }

        /// <summary>
        /// Re-enables the same ten buttons; runs after Recebe_SDI finishes or when reading a reply
        /// fails.
        /// </summary>
        public void Botoes_ON(object sender, EventArgs e)
        {
            button_Acknowledge.Enabled = true;
            button_ChangeAddress.Enabled = true;
            button_ConcurrentMeasurement.Enabled = true;
            button_enviar.Enabled = true;
            button_QueryAddress.Enabled = true;
            button_SendData.Enabled = true;
            button_SendIdentification.Enabled = true;
            button_StartMeasurement.Enabled = true;
            button_Salvar.Enabled = true;
            button_Limpar.Enabled = true;
        }

        /// <summary>
        /// Polls the port list and, while no port is open, runs DesconectarSerial on every tick,
        /// which also turns off buttons that Habilita_Botoes may have re-enabled.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            AtualizaListaCOMs();
            if (serialPort1.IsOpen == false)
            {
                DesconectarSerial();
            }
        }

        /// <summary>
        /// Rebuilds the combo box only when the port names differ from items 1..n, so an unchanged
        /// list keeps the user's selection. For example, items "Selecione a porta", "COM1", "COM3"
        /// against ports "COM1", "COM4" have equal counts, but index 2 fails to match "COM4", so
        /// the list is rebuilt with the placeholder first. A rebuild drops the current selection.
        /// </summary>
        private void AtualizaListaCOMs()
        {
            int i = 1;
            bool found = false;

            // The count check comes first, so the index loop below only runs when it stays within
            // the items.
            if (comboBoxPortaSerial.Items.Count - 1 != SerialPort.GetPortNames().Length)
            {
                found = true;
            }
            else
            {
                // Verificar se a lista mudou
                foreach (string s in SerialPort.GetPortNames())
                {
                    if (comboBoxPortaSerial.Items[i++].Equals(s) == false)
                    {
                        found = true;
                    }
                }
            }

            // repopular a lista de portas
            if (found)
            {
                comboBoxPortaSerial.Items.Clear();
                comboBoxPortaSerial.Items.Add("Selecione a porta");
                foreach (string s in SerialPort.GetPortNames())
                {
                    comboBoxPortaSerial.Items.Add(s);
                }
            }
        }
        #endregion

        #region Botão Conectar

        /// <summary>
        /// Opens the selected port with SDI-12 framing (1200 baud, 7 data bits, even parity, one
        /// stop bit) and 500 ms read and write timeouts, then enables the controls and starts
        /// ConnectQuery to learn the sensor address. When a port is already open, the same button
        /// disconnects.
        /// </summary>
        private void buttonConectar_Click(object sender, EventArgs e)
        {
            if (serialPort1.IsOpen == false)
            {
                try
                {
                    // Permite capturar algumas exceções
                    serialPort1.PortName = comboBoxPortaSerial.Items[comboBoxPortaSerial.SelectedIndex].ToString();
                    serialPort1.BaudRate = 1200;
                    serialPort1.DataBits = 7;
                    serialPort1.Parity = Parity.Even;
                    serialPort1.StopBits = StopBits.One;
                    serialPort1.ReadTimeout = 500;
                    serialPort1.WriteTimeout = 500;

                    serialPort1.Open();
                }
                catch
                {
                    // Reached with no selection (SelectedIndex -1 makes the indexer throw), with
                    // the placeholder item, or when the port fails to open; the method returns
                    // after the warning.
                    if (MessageBox.Show("Porta serial não disponível ", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK) return;
                }

                if (serialPort1.IsOpen)
                {
                    buttonConectar.Text = "Desconectar";
                    button_Acknowledge.Enabled = true;
                    button_ChangeAddress.Enabled = true;
                    button_ConcurrentMeasurement.Enabled = true;
                    button_enviar.Enabled = true;
                    button_QueryAddress.Enabled = true;
                    button_SendData.Enabled = true;
                    button_SendIdentification.Enabled = true;
                    button_StartMeasurement.Enabled = true;
                    button_Limpar.Enabled = true;
                    button_Salvar.Enabled = true;
                    textBox_Envio.Enabled = true;
                    textBox_Endereco.Enabled = true;

                    // ConnectQuery runs off the UI thread because it waits on SDI_Conectado and
                    // delays for up to about 2.75 s.
                    Task ConnectTask = new Task(() => { ConnectQuery(); });
                    ConnectTask.Start();
                    Thread.Sleep(200);
                }
            }
            else
            {
                try
                {
                    DesconectarSerial();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Closes the port and returns the form to its disconnected state; textBox_Endereco stays
        /// enabled. Called from the button and from timer1 on every tick while the port is closed.
        /// </summary>
        private void DesconectarSerial()
        {
            buttonConectar.Text = "Conectar";
            serialPort1.Close();
            button_Acknowledge.Enabled = false;
            button_ChangeAddress.Enabled = false;
            button_ConcurrentMeasurement.Enabled = false;
            button_enviar.Enabled = false;
            button_QueryAddress.Enabled = false;
            button_SendData.Enabled = false;
            button_SendIdentification.Enabled = false;
            button_StartMeasurement.Enabled = false;
            button_Limpar.Enabled = false;
            button_Salvar.Enabled = false;
            textBox_Envio.Enabled = false;
            SDI_Connect = false;
        }

        /// <summary>
        /// Sends "?!" up to three times until the address box holds one valid character, each round
        /// waiting up to 500 ms for a reply line and then 250 ms more, which gives Recebe_SDI time
        /// to fill the box. A valid address left from an earlier connection ends the loop after the
        /// first query. With no reply the loop ends after three tries, about 2.25 s, and
        /// SDI_Connect becomes true either way after a final 500 ms, turning on logging.
        /// </summary>
        private async Task ConnectQuery()
        {
            int i = 0;

            do
            {
                this.SDI_Status = SDIStatus.AddressQuery;
                SendCommand(this, new SerialEventArgs("?!"));
                ++i;

                SDI_Conectado.WaitOne(500);
                await Task.Delay(250);
            } while ((Endereco_SDI_Valido.IsMatch(textBox_Endereco.Text) == false) && i < 3);

            await Task.Delay(500);

            this.SDI_Connect = true;
        }

        #endregion

        /// <summary>
        /// Runs on the serial port's worker thread, so every UI change goes through BeginInvoke:
        /// closing the port on the UI thread waits for this handler, which must not wait for the UI.
        /// SDI_Answer is set before reading, so Manda_SDI stops retrying as soon as any bytes
        /// arrive, even if no full line follows. The buttons stay disabled until Recebe_SDI
        /// finishes, or until ReadLine fails after the 500 ms ReadTimeout.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string resposta;
            SDI_Answer.Set();
            this.BeginInvoke(new Action(() => { this.Desabilita_Botoes?.Invoke(this, EventArgs.Empty); }));

            try
            {
                resposta = serialPort1.ReadLine();
                // Recebe_SDI uses the blocking Invoke to reach the UI, so it runs on its own task
                // instead of inside this handler.
                Task RecebeSDITask = new Task(() => { Recebe_SDI(resposta); });
                RecebeSDITask.Start();
                // Releases ConnectQuery's wait only after a whole line was read; discarding the
                // buffer then drops any bytes that followed that line.
                SDI_Conectado.Set();
                serialPort1.DiscardInBuffer();
            }
            catch
            {
                // A read timeout or a closed port ends here: the buttons come back and SDI_Answer
                // is signalled again.
                this.BeginInvoke(new Action(() => { this.Habilita_Botoes?.Invoke(this, EventArgs.Empty); }));
                SDI_Answer.Set();
                serialPort1.DiscardInBuffer();
            }
        }

        /// <summary>
        /// Logs the reply when SDI_Connect is set, then acts on SDI_Status. An exception, such as
        /// an empty reply or a wait field that is not numeric, skips to the catch, which still
        /// re-enables the buttons and leaves SDI_Status unchanged.
        /// </summary>
        private async Task Recebe_SDI(string s)
        {
            try
            {
                if (SDI_Connect == true)
                {
                    if (checkBox_TimeStamp.Checked == true)
                    {
                        textBox_SerialIn?.Invoke(new Action(() => { textBox_SerialIn?.AppendText(GetTimestamp(DateTime.Now) + " [RX] ", Color.DarkGreen); }));
                    }
                    textBox_SerialIn?.Invoke(new Action(() => { textBox_SerialIn?.AppendText(s, Color.Red); }));
                }

                switch (this.SDI_Status)
                {
                    case SDIStatus.AddressQuery:
                        // Only the first character counts: ReadLine strips the "\n", so a reply
                        // "3\r" sets the address to "3". A reply starting with anything else
                        // leaves the box alone but still returns to Idle.
                        if (Endereco_SDI_Valido.IsMatch(s.First().ToString()) == true)
                        {
                            textBox_Endereco?.Invoke(new Action(() => { textBox_Endereco.Text = s.First().ToString(); }));
                        }
                        this.SDI_Status = SDIStatus.Idle;
                        break;

                    case SDIStatus.Measurement:
                        // Characters 1 to 3 of the measurement reply are the wait in seconds. For
                        // example, "00053" gives "005", so the timer is set to 5000 ms. A wait of
                        // "000" means the data is ready now, so the timer ticks at once.
                        timer_SDI.Interval = Math.Max(1, int.Parse(s.Substring(1, 3)) * 1000);
                        this.Invoke(new Action(() => { timer_SDI.Enabled = true; }));
                        this.SDI_Status = SDIStatus.WaitServiceRequest;
                        break;

                    // Status stays Concurrent, so any line that arrives before the timer fires
                    // falls through the switch, and timer_SDI_Tick then sends aD0!.
                    case SDIStatus.Concurrent:
                        timer_SDI.Interval = Math.Max(1, int.Parse(s.Substring(1, 3)) * 1000);
                        this.Invoke(new Action(() => { timer_SDI.Enabled = true; }));
                        break;

                    // Reached with the first line after a measurement reply. It cancels the timer
                    // and asks for data at once instead of waiting out the full time, then returns
                    // to Idle so the data reply is only logged.
                    case SDIStatus.WaitServiceRequest:
                        this.Invoke(new Action(() => { timer_SDI.Enabled = false; }));
                        SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "D0!"));
                        this.SDI_Status = SDIStatus.Idle;
                        break;
                }

                // Runs on every path through the switch, including replies that match no case.
                this.Invoke(new Action(() => { this.Habilita_Botoes?.Invoke(this, EventArgs.Empty); }));
            }
            catch
            {
                this.Invoke(new Action(() => { this.Habilita_Botoes?.Invoke(this, EventArgs.Empty); }));
            }

        }

        #region Buttons Handling

        private void button_enviar_Click(object sender, EventArgs e)
        {
            if (textBox_Envio.Text != "ConfigMode")
            {
                try
                {
                    // The first character, the address, is sent as typed because SDI-12 addresses
                    // are case-sensitive. The rest is uppercased, so "0m!" becomes "0M!". Empty
                    // text makes First() throw and nothing is sent. The text "ConfigMode" is never
                    // sent: it shows the Avançado button, and the field is still cleared.
                    SendCommand(this, new SerialEventArgs(textBox_Envio.Text.First().ToString() + textBox_Envio.Text.Substring(1).ToUpper()));
                }
                catch
                {
                }
            }
            if (textBox_Envio.Text == "ConfigMode") button_Avancado.Visible = true;
            textBox_Envio.Text = "";
            textBox_Envio.Focus();
        }

        /// <summary>
        /// Sets AddressQuery first so the reply's first character lands in the address box.
        /// </summary>
        private void button_QueryAddress_Click(object sender, EventArgs e)
        {
            try
            {
                this.SDI_Status = SDIStatus.AddressQuery;
                SendCommand(this, new SerialEventArgs("?!"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the command from the address box, so "0" gives "0!".
        /// </summary>
        private void button_Acknowledge_Click(object sender, EventArgs e)
        {
            try
            {
                SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "!"));
            }
            catch
            {
            }
        }

        private void button_SendIdentification_Click(object sender, EventArgs e)
        {
            try
            {
                SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "I!"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets AddressQuery before the dialog so the sensor's reply, whose first character is read
        /// as an address, updates the address box. It stays set when the dialog is cancelled or the
        /// input is rejected, so the next reply is read the same way.
        /// </summary>
        private void button_ChangeAddress_Click(object sender, EventArgs e)
        {
            string input = textBox_Endereco.Text;
            this.SDI_Status = SDIStatus.AddressQuery;

            if (DialogResult.OK == ShowInputDialog(ref input))
            {
                if (Endereco_SDI_Valido.IsMatch(input) == true)
                {
                    try
                    {
                        // ShowInputDialog has already set AddressSet before returning, so on this
                        // thread the wait returns at once.
                        AddressSet.WaitOne();

                        char newaddress = input[0];
                        // The old address comes from the address box and the new one from the
                        // dialog, e.g. "0" and "5" give "0A5!".
                        SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "A" + newaddress + "!"));
                    }
                    catch
                    {
                    }
                }
                else
                {
                    MessageBox.Show("Endereço SDI-12 Inválido", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Sets Measurement so Recebe_SDI reads the wait time from the reply and starts timer_SDI.
        /// </summary>
        private void button_StartMeasurement_Click(object sender, EventArgs e)
        {
            try
            {
                this.SDI_Status = SDIStatus.Measurement;
                SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "M!"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets Concurrent; the reply's wait time starts timer_SDI, and the tick sends aD0!.
        /// </summary>
        private void button_ConcurrentMeasurement_Click(object sender, EventArgs e)
        {
            try
            {
                this.SDI_Status = SDIStatus.Concurrent;
                SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "C!"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends aD0! directly with SDI_Status unchanged.
        /// </summary>
        private void button_SendData_Click(object sender, EventArgs e)
        {
            try
            {
                SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "D0!"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a small modal box with a one-character text field, OK on the left at x 40 and
        /// Cancel on the right at x 120. Enter and Escape map to them through AcceptButton and
        /// CancelButton. The typed text is copied back through input whatever the result, so the
        /// caller must check the DialogResult.
        /// </summary>
        static DialogResult ShowInputDialog(ref string input)
        {
            // Reset before showing and set after closing, bracketing the dialog for anyone waiting
            // on AddressSet.
            AddressSet.Reset();

            System.Drawing.Size size = new System.Drawing.Size(200, 70);
            Form inputBox = new Form();

            inputBox.FormBorderStyle = FormBorderStyle.FixedDialog;
            inputBox.ClientSize = size;
            inputBox.Text = "Endereço";
            inputBox.StartPosition = FormStartPosition.CenterScreen;
            inputBox.FormBorderStyle = FormBorderStyle.FixedSingle;
            inputBox.MaximizeBox = false;
            inputBox.MinimizeBox = false;
            inputBox.ShowIcon = false;

            TextBox textBox = new TextBox();
            textBox.Size = new System.Drawing.Size(size.Width - 10, 23);
            textBox.Location = new Point(5, 5);
            textBox.Text = input;
            textBox.MaxLength = 1;
            inputBox.Controls.Add(textBox);

            Button okButton = new Button();
            okButton.DialogResult = DialogResult.OK;
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.Text = "&OK";
            okButton.Location = new Point(size.Width - 80 - 80, 39);
            inputBox.Controls.Add(okButton);

            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.Text = "&Cancel";
            cancelButton.Location = new Point(size.Width - 80, 39);
            inputBox.Controls.Add(cancelButton);

            inputBox.AcceptButton = okButton;
            inputBox.CancelButton = cancelButton;
            DialogResult result = inputBox.ShowDialog();
            // Read before Dispose, since the text box is disposed with the form.
            input = textBox.Text;
            inputBox.Dispose();

            AddressSet.Set();
            return result;
        }
        #endregion

        private void button_Limpar_Click(object sender, EventArgs e)
        {
            textBox_SerialIn.Text = "";
        }

        /// <summary>
        /// Passes the same serialPort1 to Avancado and routes its SendCommand into
        /// HandleSendCommand, so its commands get the same break and retry handling. Each click
        /// makes a new window and a new subscription.
        /// </summary>
        private void button_Avancado_Click(object sender, EventArgs e)
        {
            Avancado avancado = new Avancado(serialPort1);
            avancado.Show(this);
            avancado.SendCommand += new Avancado.SendCommandEventHandler(HandleSendCommand);
        }

        /// <summary>
        /// Day/month/year with a four-digit fraction of a second, i.e. 0.1 ms resolution; "/" and
        /// ":" are replaced by the current culture's separators.
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            return value.ToString("dd/MM/yyyy HH:mm:ss.ffff");
        }

        /// <summary>
        /// Starts Manda_SDI on a pool task so the break and retry delays never block the caller;
        /// the caller gets no result or error back.
        /// </summary>
        public void HandleSendCommand(object sender, SerialEventArgs e)
        {
            Task MandaSDITask = new Task(() => { Manda_SDI(e.Text); });
            MandaSDITask.Start();
        }

        /// <summary>
        /// Without Auto-Retry, retries and breaks start at 3, so both loops run once: one break,
        /// one write. With Auto-Retry there are up to three breaks, each followed by up to three
        /// writes, nine writes in all, stopping as soon as SDI_Answer is signalled. Each write is
        /// followed by 50 ms and each break group by 100 ms. A serial error, such as a closed port,
        /// ends the sending silently.
        /// </summary>
        private async Task Manda_SDI(string s)
        {
            int retries = 0;
            int breaks = 0;

            if (checkBox_Retry.Checked == false)
            {
                retries = 3;
                breaks = 3;
            }

            try
            {
                // Clears a signal left by an earlier reply so it cannot end this send's retries.
                SDI_Answer.Reset();

                // Executa o BREAK 3x e envia a mensagem 3x
                do
                {
                    // Inicia Break
                    serialPort1.BreakState = true;
                    // The break is held for 13 ms and then released for 8 ms before each group of
                    // writes.
                    await Task.Delay(13);

                    // Termina Break
                    serialPort1.BreakState = false;
                    await Task.Delay(8);

                    // Envia mensagem 3x caso não receba resposta
                    do
                    {
                        serialPort1.Write(s);

                        if (SDI_Connect == true)
                        {
                            if (checkBox_TimeStamp.Checked == true)
                            {
                                // Logged only after ConnectQuery has finished; the text goes
                                // through textBox_Endereco.Invoke, which reaches the same UI
                                // thread as textBox_SerialIn.
                                textBox_Endereco?.Invoke(new Action(() => { textBox_SerialIn?.AppendText(GetTimestamp(DateTime.Now) + " [TX] ", Color.DarkGreen); }));
                            }
                            textBox_Endereco?.Invoke(new Action(() => { textBox_SerialIn?.AppendText(s + Environment.NewLine, Color.Blue); }));
                        }

                        retries++;
                        await Task.Delay(50);

                        // Se recebeu alguma coisa, termina os 3 envios e Breaks
                        if (SDI_Answer.WaitOne(1))
                        {
                            // Setting both counters to 3 ends the inner loop now and the outer
                            // loop after its increment.
                            retries = 3;
                            breaks = 3;
                        }
                    } while (retries < 3);

                    breaks++;
                    retries = 0;
                    await Task.Delay(100);

                } while (breaks < 3);
            }
            catch
            {
            }
        }

        private void textBox_Envio_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter sends like the Enviar button; Handled stops the key being processed further.
            if (e.KeyChar == Convert.ToChar(Keys.Return))
            {
                e.Handled = true;
                button_enviar_Click(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes the log's plain text, without colors, to the chosen .txt file, replacing any
        /// existing file.
        /// </summary>
        private void button_Salvar_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "*.txt|*.txt";
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog() == DialogResult.OK) File.WriteAllText(saveFileDialog.FileName, textBox_SerialIn.Text);
        }

        /// <summary>
        /// Same check as TextChanged; an invalid address only shows the error icon and does not
        /// stop commands from being sent.
        /// </summary>
        private void textBox_Endereco_KeyUp(object sender, KeyEventArgs e)
        {
            if (Endereco_SDI_Valido.IsMatch(textBox_Endereco.Text) == true)
            {
                errorProvider.SetError(textBox_Endereco, string.Empty);
            }
            else
            {
                errorProvider.SetError(textBox_Endereco, "Endereço Inválido, o sensor pode se comportar de forma inesperada.");
            }
        }

        /// <summary>
        /// One-shot: stops itself after each tick. While a measurement is pending it asks for data
        /// with aD0!, then returns to Idle.
        /// </summary>
        private void timer_SDI_Tick(object sender, EventArgs e)
        {
            if (this.SDI_Status == SDIStatus.Measurement || this.SDI_Status == SDIStatus.Concurrent || this.SDI_Status == SDIStatus.WaitServiceRequest)
            {
                SendCommand(this, new SerialEventArgs(textBox_Endereco.Text + "D0!"));
            }
            this.SDI_Status = SDIStatus.Idle;
            timer_SDI.Enabled = false;
        }

        /// <summary>
        /// Also fires when Recebe_SDI sets the address from a reply, so the error icon follows both
        /// typed and received addresses.
        /// </summary>
        private void textBox_Endereco_TextChanged(object sender, EventArgs e)
        {
            if (Endereco_SDI_Valido.IsMatch(textBox_Endereco.Text) == true)
            {
                errorProvider.SetError(textBox_Endereco, string.Empty);
            }
            else
            {
                errorProvider.SetError(textBox_Endereco, "Endereço Inválido, o sensor pode se comportar de forma inesperada.");
            }
        }

        #region Métodos automáticos

        /// <summary>
        /// The components container holds timer1, serialPort1, errorProvider and timer_SDI, so
        /// disposing it releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. It also enables timer1, so port list polling begins during
        /// construction, and attaches serialPort1_DataReceived.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.comboBoxPortaSerial = new System.Windows.Forms.ComboBox();
            this.buttonConectar = new System.Windows.Forms.Button();
            this.textBox_Envio = new System.Windows.Forms.TextBox();
            this.button_enviar = new System.Windows.Forms.Button();
            this.button_QueryAddress = new System.Windows.Forms.Button();
            this.button_Acknowledge = new System.Windows.Forms.Button();
            this.button_ChangeAddress = new System.Windows.Forms.Button();
            this.button_StartMeasurement = new System.Windows.Forms.Button();
            this.button_SendData = new System.Windows.Forms.Button();
            this.textBox_Endereco = new System.Windows.Forms.TextBox();
            this.label_endereco = new System.Windows.Forms.Label();
            this.button_ConcurrentMeasurement = new System.Windows.Forms.Button();
            this.button_SendIdentification = new System.Windows.Forms.Button();
            this.button_Limpar = new System.Windows.Forms.Button();
            this.textBox_SerialIn = new System.Windows.Forms.RichTextBox();
            this.button_Avancado = new System.Windows.Forms.Button();
            this.button_Salvar = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.timer_SDI = new System.Windows.Forms.Timer(this.components);
            this.checkBox_TimeStamp = new System.Windows.Forms.CheckBox();
            this.checkBox_Retry = new System.Windows.Forms.CheckBox();
            this.label_versao = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // serialPort1
            // 
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            // 
            // comboBoxPortaSerial
            // 
            this.comboBoxPortaSerial.FormattingEnabled = true;
            this.comboBoxPortaSerial.Location = new System.Drawing.Point(172, 11);
            this.comboBoxPortaSerial.Name = "comboBoxPortaSerial";
            this.comboBoxPortaSerial.Size = new System.Drawing.Size(239, 21);
            this.comboBoxPortaSerial.TabIndex = 0;
            this.comboBoxPortaSerial.Text = "Selecione a porta";
            // 
            // buttonConectar
            // 
            this.buttonConectar.BackColor = System.Drawing.Color.White;
            this.buttonConectar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonConectar.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonConectar.Location = new System.Drawing.Point(417, 11);
            this.buttonConectar.Name = "buttonConectar";
            this.buttonConectar.Size = new System.Drawing.Size(95, 21);
            this.buttonConectar.TabIndex = 7;
            this.buttonConectar.Text = "Conectar";
            this.buttonConectar.UseVisualStyleBackColor = false;
            this.buttonConectar.Click += new System.EventHandler(this.buttonConectar_Click);
            // 
            // textBox_Envio
            // 
            this.textBox_Envio.Location = new System.Drawing.Point(127, 328);
            this.textBox_Envio.Name = "textBox_Envio";
            this.textBox_Envio.Size = new System.Drawing.Size(450, 20);
            this.textBox_Envio.TabIndex = 9;
            this.textBox_Envio.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_Envio_KeyPress);
            // 
            // button_enviar
            // 
            this.button_enviar.BackColor = System.Drawing.Color.White;
            this.button_enviar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_enviar.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_enviar.Location = new System.Drawing.Point(583, 328);
            this.button_enviar.Name = "button_enviar";
            this.button_enviar.Size = new System.Drawing.Size(95, 20);
            this.button_enviar.TabIndex = 10;
            this.button_enviar.Text = "Enviar";
            this.button_enviar.UseVisualStyleBackColor = false;
            this.button_enviar.Click += new System.EventHandler(this.button_enviar_Click);
            // 
            // button_QueryAddress
            // 
            this.button_QueryAddress.BackColor = System.Drawing.Color.White;
            this.button_QueryAddress.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_QueryAddress.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_QueryAddress.Location = new System.Drawing.Point(11, 80);
            this.button_QueryAddress.Name = "button_QueryAddress";
            this.button_QueryAddress.Size = new System.Drawing.Size(110, 25);
            this.button_QueryAddress.TabIndex = 11;
            this.button_QueryAddress.Text = "?!";
            this.button_QueryAddress.UseVisualStyleBackColor = false;
            this.button_QueryAddress.Click += new System.EventHandler(this.button_QueryAddress_Click);
            // 
            // button_Acknowledge
            // 
            this.button_Acknowledge.BackColor = System.Drawing.Color.White;
            this.button_Acknowledge.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_Acknowledge.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Acknowledge.Location = new System.Drawing.Point(11, 111);
            this.button_Acknowledge.Name = "button_Acknowledge";
            this.button_Acknowledge.Size = new System.Drawing.Size(110, 25);
            this.button_Acknowledge.TabIndex = 12;
            this.button_Acknowledge.Text = "a!";
            this.button_Acknowledge.UseVisualStyleBackColor = false;
            this.button_Acknowledge.Click += new System.EventHandler(this.button_Acknowledge_Click);
            // 
            // button_ChangeAddress
            // 
            this.button_ChangeAddress.BackColor = System.Drawing.Color.White;
            this.button_ChangeAddress.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_ChangeAddress.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_ChangeAddress.Location = new System.Drawing.Point(11, 173);
            this.button_ChangeAddress.Name = "button_ChangeAddress";
            this.button_ChangeAddress.Size = new System.Drawing.Size(110, 25);
            this.button_ChangeAddress.TabIndex = 13;
            this.button_ChangeAddress.Text = "aAb!";
            this.button_ChangeAddress.UseVisualStyleBackColor = false;
            this.button_ChangeAddress.Click += new System.EventHandler(this.button_ChangeAddress_Click);
            // 
            // button_StartMeasurement
            // 
            this.button_StartMeasurement.BackColor = System.Drawing.Color.White;
            this.button_StartMeasurement.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_StartMeasurement.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_StartMeasurement.Location = new System.Drawing.Point(11, 204);
            this.button_StartMeasurement.Name = "button_StartMeasurement";
            this.button_StartMeasurement.Size = new System.Drawing.Size(110, 25);
            this.button_StartMeasurement.TabIndex = 14;
            this.button_StartMeasurement.Text = "aM!";
            this.button_StartMeasurement.UseVisualStyleBackColor = false;
            this.button_StartMeasurement.Click += new System.EventHandler(this.button_StartMeasurement_Click);
            // 
            // button_SendData
            // 
            this.button_SendData.BackColor = System.Drawing.Color.White;
            this.button_SendData.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_SendData.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_SendData.Location = new System.Drawing.Point(11, 266);
            this.button_SendData.Name = "button_SendData";
            this.button_SendData.Size = new System.Drawing.Size(110, 25);
            this.button_SendData.TabIndex = 15;
            this.button_SendData.Text = "aD0!";
            this.button_SendData.UseVisualStyleBackColor = false;
            this.button_SendData.Click += new System.EventHandler(this.button_SendData_Click);
            // 
            // textBox_Endereco
            // 
            this.textBox_Endereco.Location = new System.Drawing.Point(87, 46);
            this.textBox_Endereco.MaxLength = 1;
            this.textBox_Endereco.Name = "textBox_Endereco";
            this.textBox_Endereco.Size = new System.Drawing.Size(25, 20);
            this.textBox_Endereco.TabIndex = 16;
            this.textBox_Endereco.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBox_Endereco.TextChanged += new System.EventHandler(this.textBox_Endereco_TextChanged);
            this.textBox_Endereco.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox_Endereco_KeyUp);
            // 
            // label_endereco
            // 
            this.label_endereco.AutoSize = true;
            this.label_endereco.BackColor = System.Drawing.Color.Transparent;
            this.label_endereco.Location = new System.Drawing.Point(25, 49);
            this.label_endereco.Name = "label_endereco";
            this.label_endereco.Size = new System.Drawing.Size(56, 13);
            this.label_endereco.TabIndex = 17;
            this.label_endereco.Text = "Endereço:";
            // 
            // button_ConcurrentMeasurement
            // 
            this.button_ConcurrentMeasurement.BackColor = System.Drawing.Color.White;
            this.button_ConcurrentMeasurement.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_ConcurrentMeasurement.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_ConcurrentMeasurement.Location = new System.Drawing.Point(11, 235);
            this.button_ConcurrentMeasurement.Name = "button_ConcurrentMeasurement";
            this.button_ConcurrentMeasurement.Size = new System.Drawing.Size(110, 25);
            this.button_ConcurrentMeasurement.TabIndex = 18;
            this.button_ConcurrentMeasurement.Text = "aC!";
            this.button_ConcurrentMeasurement.UseVisualStyleBackColor = false;
            this.button_ConcurrentMeasurement.Click += new System.EventHandler(this.button_ConcurrentMeasurement_Click);
            // 
            // button_SendIdentification
            // 
            this.button_SendIdentification.BackColor = System.Drawing.Color.White;
            this.button_SendIdentification.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_SendIdentification.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_SendIdentification.Location = new System.Drawing.Point(11, 142);
            this.button_SendIdentification.Name = "button_SendIdentification";
            this.button_SendIdentification.Size = new System.Drawing.Size(110, 25);
            this.button_SendIdentification.TabIndex = 19;
            this.button_SendIdentification.Text = "aI!";
            this.button_SendIdentification.UseVisualStyleBackColor = false;
            this.button_SendIdentification.Click += new System.EventHandler(this.button_SendIdentification_Click);
            // 
            // button_Limpar
            // 
            this.button_Limpar.BackColor = System.Drawing.Color.White;
            this.button_Limpar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_Limpar.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Limpar.Location = new System.Drawing.Point(583, 46);
            this.button_Limpar.Name = "button_Limpar";
            this.button_Limpar.Size = new System.Drawing.Size(95, 25);
            this.button_Limpar.TabIndex = 20;
            this.button_Limpar.Text = "Limpar";
            this.button_Limpar.UseVisualStyleBackColor = false;
            this.button_Limpar.Click += new System.EventHandler(this.button_Limpar_Click);
            // 
            // textBox_SerialIn
            // 
            this.textBox_SerialIn.BackColor = System.Drawing.SystemColors.Window;
            this.textBox_SerialIn.Location = new System.Drawing.Point(127, 77);
            this.textBox_SerialIn.Name = "textBox_SerialIn";
            this.textBox_SerialIn.ReadOnly = true;
            this.textBox_SerialIn.Size = new System.Drawing.Size(551, 245);
            this.textBox_SerialIn.TabIndex = 21;
            this.textBox_SerialIn.Text = "";
            // 
            // button_Avancado
            // 
            this.button_Avancado.BackColor = System.Drawing.Color.White;
            this.button_Avancado.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_Avancado.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Avancado.Location = new System.Drawing.Point(11, 297);
            this.button_Avancado.Name = "button_Avancado";
            this.button_Avancado.Size = new System.Drawing.Size(110, 25);
            this.button_Avancado.TabIndex = 22;
            this.button_Avancado.Text = "Avançado";
            this.button_Avancado.UseVisualStyleBackColor = false;
            this.button_Avancado.Visible = false;
            this.button_Avancado.Click += new System.EventHandler(this.button_Avancado_Click);
            // 
            // button_Salvar
            // 
            this.button_Salvar.BackColor = System.Drawing.Color.White;
            this.button_Salvar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.button_Salvar.Font = new System.Drawing.Font("Microsoft New Tai Lue", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Salvar.Location = new System.Drawing.Point(482, 46);
            this.button_Salvar.Name = "button_Salvar";
            this.button_Salvar.Size = new System.Drawing.Size(95, 25);
            this.button_Salvar.TabIndex = 23;
            this.button_Salvar.Text = "Salvar";
            this.button_Salvar.UseVisualStyleBackColor = false;
            this.button_Salvar.Click += new System.EventHandler(this.button_Salvar_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // timer_SDI
            // 
            this.timer_SDI.Tick += new System.EventHandler(this.timer_SDI_Tick);
            // 
            // checkBox_TimeStamp
            // 
            this.checkBox_TimeStamp.AutoSize = true;
            this.checkBox_TimeStamp.BackColor = System.Drawing.Color.Transparent;
            this.checkBox_TimeStamp.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox_TimeStamp.Location = new System.Drawing.Point(397, 49);
            this.checkBox_TimeStamp.Name = "checkBox_TimeStamp";
            this.checkBox_TimeStamp.Size = new System.Drawing.Size(79, 17);
            this.checkBox_TimeStamp.TabIndex = 24;
            this.checkBox_TimeStamp.Text = "TimeStamp";
            this.checkBox_TimeStamp.UseVisualStyleBackColor = false;
            // 
            // checkBox_Retry
            // 
            this.checkBox_Retry.AutoSize = true;
            this.checkBox_Retry.BackColor = System.Drawing.Color.Transparent;
            this.checkBox_Retry.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox_Retry.Location = new System.Drawing.Point(315, 49);
            this.checkBox_Retry.Name = "checkBox_Retry";
            this.checkBox_Retry.Size = new System.Drawing.Size(76, 17);
            this.checkBox_Retry.TabIndex = 25;
            this.checkBox_Retry.Text = "Auto-Retry";
            this.checkBox_Retry.UseVisualStyleBackColor = false;
            // 
            // label_versao
            // 
            this.label_versao.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label_versao.AutoSize = true;
            this.label_versao.BackColor = System.Drawing.Color.Transparent;
            this.label_versao.Location = new System.Drawing.Point(646, 9);
            this.label_versao.Name = "label_versao";
            this.label_versao.Size = new System.Drawing.Size(32, 13);
            this.label_versao.TabIndex = 26;
            this.label_versao.Text = "V 1.0";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Terminal_SDI12.Properties.Resources.Fundo_2;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(690, 361);
            this.Controls.Add(this.label_versao);
            this.Controls.Add(this.checkBox_Retry);
            this.Controls.Add(this.checkBox_TimeStamp);
            this.Controls.Add(this.button_Salvar);
            this.Controls.Add(this.button_Avancado);
            this.Controls.Add(this.textBox_SerialIn);
            this.Controls.Add(this.button_Limpar);
            this.Controls.Add(this.button_SendIdentification);
            this.Controls.Add(this.button_ConcurrentMeasurement);
            this.Controls.Add(this.label_endereco);
            this.Controls.Add(this.textBox_Endereco);
            this.Controls.Add(this.button_SendData);
            this.Controls.Add(this.button_StartMeasurement);
            this.Controls.Add(this.button_ChangeAddress);
            this.Controls.Add(this.button_Acknowledge);
            this.Controls.Add(this.button_QueryAddress);
            this.Controls.Add(this.button_enviar);
            this.Controls.Add(this.textBox_Envio);
            this.Controls.Add(this.buttonConectar);
            this.Controls.Add(this.comboBoxPortaSerial);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Terminal SDI-12";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Shared with every Avancado window opened from this form.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.ComboBox comboBoxPortaSerial;
        private System.Windows.Forms.Button buttonConectar;
        private System.Windows.Forms.TextBox textBox_Envio;
        private System.Windows.Forms.Button button_enviar;
        private System.Windows.Forms.Button button_QueryAddress;
        private System.Windows.Forms.Button button_Acknowledge;
        private System.Windows.Forms.Button button_ChangeAddress;
        private System.Windows.Forms.Button button_StartMeasurement;
        private System.Windows.Forms.Button button_SendData;
        private System.Windows.Forms.TextBox textBox_Endereco;
        private System.Windows.Forms.Label label_endereco;
        private System.Windows.Forms.Button button_ConcurrentMeasurement;
        private System.Windows.Forms.Button button_SendIdentification;
        private System.Windows.Forms.Button button_Limpar;
        private System.Windows.Forms.RichTextBox textBox_SerialIn;
        private System.Windows.Forms.Button button_Avancado;
        private System.Windows.Forms.Button button_Salvar;
        private System.Windows.Forms.ErrorProvider errorProvider;
        /// <summary>
        /// Its interval is set for each reply by Recebe_SDI from the sensor's wait time.
        /// </summary>
        private System.Windows.Forms.Timer timer_SDI;
        private System.Windows.Forms.CheckBox checkBox_TimeStamp;
        private System.Windows.Forms.CheckBox checkBox_Retry;
        private System.Windows.Forms.Label label_versao;

        #endregion

        #region Send command

        /// <summary>
        /// Every command, from this form or from an Avancado window, travels through SendCommand to
        /// HandleSendCommand; the constructor subscribes before any send can happen.
        /// </summary>
        public delegate void SendCommandEventHandler(object sender, SerialEventArgs args);
        public event SendCommandEventHandler SendCommand;

        #endregion
    }
}
