/*
 * End-to-end tests that drive a live Form1 through App, against a separate sensor process on the
 * same port. Each test acts on the form by reflection, on its thread, then waits for evidence.
 * That evidence is what reached the sensor, what appears in the log box, and which controls are
 * enabled. Timing assertions bound how long the form waits before asking for measurement data.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Terminal_SDI12.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh sensor process and a
    /// fresh Form1, and Dispose tears both down.
    /// </summary>
    public sealed class Form1Tests : IDisposable
    {
        /// <summary>
        /// Controls that must be disabled while disconnected and enabled once connected.
        /// </summary>
        static readonly string[] Commands = { "button_QueryAddress", "button_Acknowledge", "button_SendIdentification", "button_ChangeAddress", "button_StartMeasurement", "button_ConcurrentMeasurement", "button_SendData", "button_enviar" };

        /// <summary>
        /// Field initializers run in textual order, so the sensor process is running before the
        /// form is built.
        /// </summary>
        readonly Sensor sensor = new Sensor();
        readonly App app = new App();

        public void Dispose()
        {
            // The form, and with it the port, is closed before the sensor process is killed.
            app.Dispose();
            sensor.Dispose();
        }

        /// <summary>
        /// Counts exact matches among the commands the sensor logged; with count 2 it waits for a
        /// second identical command.
        /// </summary>
        void WaitForCommand(string command, int count = 1) =>
            Wait.For(() => sensor.Commands.Count(c => c == command) >= count, command + " to reach the sensor");

        void WaitForLog(string text) => Wait.For(() => app.Log.Contains(text), text + " in the log");

        /// <summary>Waits until a reply is in the log and its handling has enabled the buttons again.</summary>
        void WaitHandled(string logPattern)
        {
            // The pattern is matched against the whole log text, so \s+ can span the line break
            // between a sent command and its reply.
            Wait.For(() => Regex.IsMatch(app.Log, logPattern), logPattern + " in the log");
            Wait.For(() => app.Enabled("button_SendData"), "the reply to be handled");
        }

        /// <summary>Reads the open message box's text and closes it with OK.</summary>
        string CloseMessageBox()
        {
            // The message box is found by its runtime type name and its text is read from a
            // private field, since neither is public.
            Form box = app.OpenForm<Form>(f => f.GetType().Name == "MessageBoxForm");
            var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            // Setting DialogResult on a modal form closes it and returns control to the code that
            // showed it.
            app.Ui(() => box.DialogResult = DialogResult.OK);
            return text;
        }

        void AnswerAddressDialog(string address)
        {
            // ClickAndLeave is needed because the handler shows a modal dialog, which would block
            // a synchronous Invoke until the dialog closed.
            app.ClickAndLeave("button_ChangeAddress");
            Form dialog = app.OpenForm<Form>(f => f.Text == "Endereço");
            // Single throws unless the dialog has exactly one TextBox, so a changed dialog layout
            // fails the test here.
            app.Ui(() => { dialog.Controls.OfType<TextBox>().Single().Text = address; dialog.Controls.OfType<Button>().Single(b => b.Name == "okButton").PerformClick(); });
        }

        [Fact]
        public void StartsWithCommandsDisabledAndTheStartUpWindowClosesByItself()
        {
            Assert.All(Commands, c => Assert.False(app.Enabled(c)));
            Assert.False(app.Enabled("textBox_Envio"));
            // The start-up window must be owned by Form1.
            Form2 startUp = app.OpenForm<Form2>(f => f.Owner == app.Form);
            // Wait.For gives five seconds, enough for the two-second close timer.
            Wait.For(() => !app.Ui(() => Application.OpenForms.Cast<Form>().Contains(startUp)), "the start-up window to close");
            Assert.True(app.Ui(() => app.Form.Visible));
        }

        [Fact]
        public void PortListShowsTheSensorAfterThePlaceholderAndDropsItWhenItStops()
        {
            // Reads the items on the UI thread each time, so every call sees the current list.
            Func<string[]> items = () => app.Ui(() => app.Get<ComboBox>("comboBoxPortaSerial").Items.Cast<string>().ToArray());
            Wait.For(() => items().Contains(Sensor.Port), "the sensor's port in the list");
            // Index 0 is the placeholder entry, ahead of any real port.
            Assert.Equal("Selecione a porta", items()[0]);
            sensor.Stop();
            // Killing the sensor process removes its port, and the form's list must notice without
            // any user action.
            Wait.For(() => !items().Contains(Sensor.Port), "the port to leave the list");
        }

        [Fact]
        public void ConnectOpensThePortAt1200Baud7E1AndProbesTheAddressThenDisconnects()
        {
            app.Connect();
            var port = app.Get<SerialPort>("serialPort1");
            Assert.True(port.IsOpen);
            // 1200 baud, 7 data bits, even parity, one stop bit is the SDI-12 line format.
            Assert.Equal(new object[] { 1200, 7, Parity.Even, StopBits.One }, new object[] { port.BaudRate, port.DataBits, port.Parity, port.StopBits });
            Assert.All(Commands, c => Assert.True(app.Enabled(c)));
            // On connect the form sends the "?!" probe and puts the answered address "0" in the
            // address box, and the probe is not written to the log.
            Assert.Equal("0", app.Ui(() => app.Get<TextBox>("textBox_Endereco").Text));
            Assert.Equal(new[] { "?!" }, sensor.Commands);
            Assert.Equal("", app.Log);

            // A plain Click suffices here because disconnecting opens no modal window.
            app.Click("buttonConectar");
            Assert.False(port.IsOpen);
            Assert.All(Commands, c => Assert.False(app.Enabled(c)));
            Assert.Equal("Conectar", app.Ui(() => app.Get<Button>("buttonConectar").Text));
        }

        [Fact]
        public void ConnectWithThePlaceholderChosenWarnsAndStaysDisconnected()
        {
            app.Ui(() => app.Get<ComboBox>("comboBoxPortaSerial").SelectedIndex = 0);
            app.ClickAndLeave("buttonConectar");
            // The expected text includes its trailing space, so the comparison is exact.
            Assert.Equal("Porta serial não disponível ", CloseMessageBox());
            Assert.False(app.Get<SerialPort>("serialPort1").IsOpen);
            Assert.False(app.Enabled("button_QueryAddress"));
        }

        [Fact]
        public void TypedCommandGoesOutWithItsBodyUppercasedByEnviarAndByEnter()
        {
            app.Connect();
            // The lower-case "i" must reach the sensor as "I".
            app.Type("textBox_Envio", "0i!");
            app.Click("button_enviar");
            WaitForCommand("0I!");
            Assert.Equal("", app.Ui(() => app.Get<TextBox>("textBox_Envio").Text));

            app.Type("textBox_Envio", "0i!");
            app.Ui(() =>
            {
                // The Enter key as the window system hands it to the box: WM_CHAR with a carriage return.
                var box = app.Get<TextBox>("textBox_Envio");
                // WndProc is protected, so it is called through reflection to deliver the key
                // synchronously on the UI thread.
                var key = Message.Create(box.Handle, 0x0102, (IntPtr)13, IntPtr.Zero);
                typeof(TextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { key });
            });
            WaitForCommand("0I!", 2);
        }

        [Fact]
        public void EmptyBoxAndConfigModeSendNothingAndConfigModeShowsAvancado()
        {
            app.Connect();
            // An empty box must send nothing.
            app.Type("textBox_Envio", "");
            app.Click("button_enviar");
            Assert.False(app.Ui(() => app.Get<Button>("button_Avancado").Visible));
            // "ConfigMode" is a keyword: it reveals button_Avancado, clears the box and is not
            // sent.
            app.Type("textBox_Envio", "ConfigMode");
            app.Click("button_enviar");
            Assert.True(app.Ui(() => app.Get<Button>("button_Avancado").Visible));
            Assert.Equal("", app.Ui(() => app.Get<TextBox>("textBox_Envio").Text));
            // The pause gives any stray write time to reach the sensor before checking that only
            // the connect probe arrived.
            Thread.Sleep(500);
            Assert.Equal(new[] { "?!" }, sensor.Commands);
        }

        [Fact]
        public void QueryAddressPutsTheRepliedAddressInTheBox()
        {
            app.Connect();
            // A typed address change makes the sensor answer as "3", yet the address box must keep
            // "0": typed commands do not update it.
            app.Type("textBox_Envio", "0A3!");
            app.Click("button_enviar");
            WaitHandled(@"0A3!\s+3");
            Assert.Equal("0", app.Ui(() => app.Get<TextBox>("textBox_Endereco").Text));

            // Only the query button reads the reply into the address box.
            app.Click("button_QueryAddress");
            Wait.For(() => app.Ui(() => app.Get<TextBox>("textBox_Endereco").Text) == "3", "the address box to show 3");
        }

        [Fact]
        public void AcknowledgeAndIdentificationUseTheAddressBoxAndLogTheReplies()
        {
            app.Connect();
            // Both buttons take the address from the box, "0" after connecting.
            app.Click("button_Acknowledge");
            WaitForCommand("0!");
            WaitHandled(@"0!\s+0");
            app.Click("button_SendIdentification");
            WaitForCommand("0I!");
            WaitForLog("013STANDIN SDI12S100");
        }

        [Fact]
        public void ChangeAddressSendsTheNewAddressAndRejectsAnInvalidOne()
        {
            app.Connect();
            // "#" is rejected with a message box and nothing is sent, as the command list below
            // confirms.
            AnswerAddressDialog("#");
            Assert.Equal("Endereço SDI-12 Inválido", CloseMessageBox());

            AnswerAddressDialog("5");
            // A valid answer sends "0A5!" and the box then shows the new address.
            WaitForCommand("0A5!");
            Wait.For(() => app.Ui(() => app.Get<TextBox>("textBox_Endereco").Text) == "5", "the address box to show 5");
            Assert.Equal(new[] { "?!", "0A5!" }, sensor.Commands);
        }

        [Fact]
        public void StartMeasurementAsksForTheDataAsSoonAsTheServiceRequestArrives()
        {
            app.Connect();
            var clock = Stopwatch.StartNew();
            app.Click("button_StartMeasurement");
            // The data request must follow the measurement command without a click.
            WaitForCommand("0D0!");
            // The 0.9 s lower bound shows the form waits for the sensor's service request rather
            // than asking for data at once; 4 s bounds how late it may be.
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.9, 4);
            Assert.Equal(new[] { "?!", "0M!", "0D0!" }, sensor.Commands);
            WaitForLog(sensor.Replies.Last());
        }

        [Fact]
        public void ConcurrentMeasurementAsksForTheDataOnceTheAnnouncedTimeHasPassed()
        {
            app.Connect();
            var clock = Stopwatch.StartNew();
            // For the concurrent command, at least 2 s must pass, the time announced in the
            // sensor's reply, before the data request.
            app.Click("button_ConcurrentMeasurement");
            WaitForCommand("0D0!");
            Assert.InRange(clock.Elapsed.TotalSeconds, 2, 4);
            WaitForLog(sensor.Replies.Last());
        }

        [Fact]
        public void MeasurementsAnnouncingNoWaitAskForTheDataAtOnce()
        {
            // The default sensor is stopped so the "ready" sensor can take the same port name.
            sensor.Stop();
            using (var ready = new Sensor("ready"))
            {
                app.Connect();
                app.Click("button_StartMeasurement");
                // Three replies: the probe, the measurement command and the data request, with no
                // wait in between.
                Wait.For(() => ready.Replies.Length == 3, "the data reply to 0M!");
                Assert.Equal(new[] { "?!", "0M!", "0D0!" }, ready.Commands);
                // The measurement must be fully handled before the next click, or the concurrent
                // command could be sent while buttons are still disabled.
                WaitHandled(Regex.Escape(ready.Replies.Last()));

                app.Click("button_ConcurrentMeasurement");
                // Five replies: the earlier three plus the concurrent command and its data
                // request.
                Wait.For(() => ready.Replies.Length == 5, "the data reply to 0C!");
                Assert.Equal(new[] { "?!", "0M!", "0D0!", "0C!", "0D0!" }, ready.Commands);
            }
        }

        [Fact]
        public void SendDataLogsTheDataReply()
        {
            app.Connect();
            // Typing the measurement command instead of clicking its button leaves the data
            // request to button_SendData.
            app.Type("textBox_Envio", "0M!");
            app.Click("button_enviar");
            // The anchored pattern requires the measurement reply to be the last thing logged,
            // followed by a line ending in "0".
            WaitHandled(@"00053\s+0\s*$");
            app.Click("button_SendData");
            WaitForCommand("0D0!");
            // The fourth reply is the data reply, checked to start with the address and a sign.
            Wait.For(() => sensor.Replies.Length == 4, "the data reply");
            Assert.Matches(@"^0(\+|-)", sensor.Replies.Last());
            WaitForLog(sensor.Replies.Last());
        }

        [Fact]
        public void LogShowsSentTextInBlueAndReceivedInRedWithOptionalTimestamps()
        {
            app.Connect();
            app.Click("button_SendIdentification");
            WaitForLog("013STANDIN");
            // Selects the text's first occurrence in the log and reads the colour of that
            // selection.
            Func<string, Color> colourOf = text => app.Ui(() =>
            {
                var log = app.Get<RichTextBox>("textBox_SerialIn");
                log.Select(log.Text.IndexOf(text), text.Length);
                return log.SelectionColor;
            });
            // Colours are compared by ToArgb because Color equality also compares names, and
            // Color.Blue never equals an unnamed colour with the same value.
            Assert.Equal(Color.Blue.ToArgb(), colourOf("0I!").ToArgb());
            Assert.Equal(Color.Red.ToArgb(), colourOf("013STANDIN").ToArgb());

            // Limpar is clicked first so the anchored pattern below sees only the stamped
            // exchange.
            app.Click("button_Limpar");
            app.Ui(() => app.Get<CheckBox>("checkBox_TimeStamp").Checked = true);
            app.Click("button_Acknowledge");
            Wait.For(() => app.Log.Contains("[RX]"), "the reply");
            string stamp = @"\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}\.\d{4}";
            // The whole log must be one stamped [TX] line and one stamped [RX] line.
            Assert.Matches(new Regex("^" + stamp + @" \[TX\] 0!\s+" + stamp + @" \[RX\] 0\s*$"), app.Log);
        }

        [Fact]
        public void AutoRetryWritesNineTimesToASilentAddressAndOnceToAnAnsweringOne()
        {
            // Without retry, a silent address is written once; the pause allows time for any retry
            // before the single-write check.
            app.Connect();
            app.Type("textBox_Envio", "9!");
            app.Click("button_enviar");
            WaitForCommand("9!");
            Thread.Sleep(1500);
            Assert.Single(sensor.Commands, "9!");

            // With retry on, a silent address is written nine times in total.
            app.Ui(() => app.Get<CheckBox>("checkBox_Retry").Checked = true);
            app.Type("textBox_Envio", "8!");
            app.Click("button_enviar");
            WaitForCommand("8!", 9);
            Thread.Sleep(500);
            // An answering address is then written once, and the count for "8!" stays at nine
            // after the pause, so retries stopped.
            app.Type("textBox_Envio", "0!");
            app.Click("button_enviar");
            WaitForCommand("0!");
            Thread.Sleep(1500);
            Assert.Equal(9, sensor.Commands.Count(c => c == "8!"));
            Assert.Single(sensor.Commands, "0!");
        }

        [Fact]
        public void LimparEmptiesTheLogAndSalvarWritesItToTheChosenFile()
        {
            app.Connect();
            app.Click("button_SendIdentification");
            WaitForLog("013STANDIN");
            // The file is deleted first so the wait below can only be satisfied by this save.
            string file = Path.Combine(Path.GetTempPath(), "terminal-sdi12-log.txt");
            File.Delete(file);
            // ClickAndLeave is needed because the save dialog is modal.
            app.ClickAndLeave("button_Salvar");
            Form dialog = app.OpenForm<Form>(f => f.GetType().Name == "DialogForm");
            app.Ui(() =>
            {
                // The dialog's file name box and save button are private, so they are reached by
                // reflection and driven directly.
                object saveFileDialog = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                Func<string, Control> control = name => (Control)typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(saveFileDialog);
                control("fileNameComboBox").Text = file;
                ((Button)control("openSaveButton")).PerformClick();
            });
            Wait.For(() => File.Exists(file), "the saved file");
            // The saved file must hold exactly the log box's text.
            Assert.Equal(app.Log, File.ReadAllText(file));
            File.Delete(file);

            app.Click("button_Limpar");
            Assert.Equal("", app.Log);
        }

        [Fact]
        public void AddressBoxFlagsAnInvalidAddressAndClearsTheFlagForAValidOne()
        {
            // GetError returns an empty string when no error is set on the control.
            Func<string> error = () => app.Ui(() => app.Get<ErrorProvider>("errorProvider").GetError(app.Get<TextBox>("textBox_Endereco")));
            app.Type("textBox_Endereco", "#");
            // "#" is flagged.
            Assert.Equal("Endereço Inválido, o sensor pode se comportar de forma inesperada.", error());
            // Typing "z" clears the flag, so this lower-case letter is taken as a valid address.
            app.Type("textBox_Endereco", "z");
            Assert.Equal("", error());
        }

        [Fact]
        public void AvancadoSendsThroughForm1AndTheReplyIsLogged()
        {
            app.Connect();
            // Avancado is reachable only after the "ConfigMode" keyword makes its button visible.
            app.Type("textBox_Envio", "ConfigMode");
            app.Click("button_enviar");
            app.Click("button_Avancado");
            Avancado avancado = app.OpenForm<Avancado>();
            app.Ui(() =>
            {
                avancado.Controls.OfType<TextBox>().Single().Text = "0I!";
                // The button is found by its caption "Enviar".
                avancado.Controls.OfType<Button>().Single(b => b.Text == "Enviar").PerformClick();
            });
            WaitForCommand("0I!");
            // The command must appear in Form1's log, showing that Form1, not Avancado, does the
            // sending and logging.
            WaitForLog("0I!");
            WaitForLog("013STANDIN SDI12S100");
            // Avancado empties its own box after sending.
            Assert.Equal("", app.Ui(() => avancado.Controls.OfType<TextBox>().Single().Text));
        }
    }
}
