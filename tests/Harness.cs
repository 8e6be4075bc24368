/*
 * Test harness with three parts. A polling wait helper. A sensor run as a python3 process, with
 * its standard output lines collected and split by prefix into received commands and sent replies.
 * Form1 hosted on its own STA thread, where every control access is marshalled with Invoke and
 * private fields are reached by reflection. Parallel test runs are turned off because each test
 * binds the same port name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// Every test drives its own Form1 against its own sensor on one port name.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Terminal_SDI12.Tests
{
    static class Wait
    {
        /// <summary>
        /// Checks the condition, then the clock, then sleeps 20 ms. The condition is tried at least
        /// once, and a TimeoutException named by what is thrown only after a failed check past the
        /// limit (default 5 s).
        /// </summary>
        public static void For(Func<bool> condition, string what, double seconds = 5)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException(what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The stand-in sensor of stubs/ as a process of its own; its output tells what reached it.
    /// </summary>
    public sealed class Sensor : IDisposable
    {
        public const string Port = "/dev/ttyUSB9";
        readonly Process process;
        readonly List<string> output = new List<string>();

        public Sensor(string options = "")
        {
            // Walks up from the test binaries' folder to the first one that holds stubs/sensor.py,
            // which then serves as the working directory so the relative script path resolves.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "sensor.py"))) root = Path.GetDirectoryName(root);
            // Python's -u flag turns off output buffering, so each line arrives as soon as the
            // sensor prints it.
            var start = new ProcessStartInfo("python3", "-u stubs/sensor.py " + Port + " " + options) { WorkingDirectory = root, RedirectStandardOutput = true, UseShellExecute = false };
            process = Process.Start(start);
            // The handler runs on a separate thread while tests call Lines, hence the lock; null
            // data marks the end of the stream and is skipped.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            // Construction blocks until the sensor prints its start-up line, so the port exists
            // before any test uses it.
            Wait.For(() => Lines("sensor at").Any(), "the sensor to start");
        }

        public string[] Lines(string prefix)
        {
            // Returns a snapshot copy with the prefix cut off; for instance "command: 0I!" read
            // through "command: " yields "0I!".
            lock (output) return output.Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToArray();
        }

        public string[] Commands => Lines("command: ");
        public string[] Replies => Lines("reply: ");

        public void Stop()
        {
            if (process.HasExited) return;
            // The external kill command sends the default termination signal, then up to 5 s is
            // allowed for the exit. A second call returns at once because HasExited is already
            // true.
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(5000);
        }

        public void Dispose()
        {
            Stop();
            process.Dispose();
        }
    }

    /// <summary>
    /// Form1 on a thread of its own, run as Program runs it, with the serial event thread of stubs/.
    /// </summary>
    public sealed class App : IDisposable
    {
        public readonly Form1 Form;
        readonly Thread thread;

        /// <summary>
        /// Runs once per test process before the first App. Visual styles must be set before any
        /// window is created, and the serial event thread started here serves every later Form1.
        /// </summary>
        static App()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SerialEventThread.Start();
        }

        public App()
        {
            var shown = new ManualResetEventSlim();
            Form1 form = null;
            // The form is created on the thread that runs its message loop, because WinForms
            // controls belong to the thread that creates them.
            thread = new Thread(() =>
            {
                form = new Form1();
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            // WinForms needs a single-threaded apartment for its UI thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits up to 20 s for the form to be shown; afterwards Form is set and usable from
            // the test thread.
            if (!shown.Wait(20000)) throw new TimeoutException("Form1 to show");
            Form = form;
        }

        /// <summary>
        /// Reads a private instance field of Form1 by name. The read happens on the calling thread,
        /// so control access goes through Ui.
        /// </summary>
        public T Get<T>(string field) => (T)typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);

        /// <summary>
        /// Invoke blocks until the UI thread has run the delegate, so the result reflects state
        /// after any earlier queued work.
        /// </summary>
        public T Ui<T>(Func<T> read) => (T)Form.Invoke(read);

        public void Ui(Action action) => Form.Invoke(action);

        public void Click(string button) => Ui(() => Get<Button>(button).PerformClick());

        /// <summary>Clicks a button whose handler opens a modal window, without waiting for it.</summary>
        public void ClickAndLeave(string button) => Form.BeginInvoke(new Action(() => Get<Button>(button).PerformClick()));

        public void Type(string box, string text) => Ui(() => Get<TextBox>(box).Text = text);

        public string Log => Ui(() => Get<RichTextBox>("textBox_SerialIn").Text);

        public bool Enabled(string control) => Ui(() => Get<Control>(control).Enabled);

        /// <summary>
        /// Polls the open windows on the UI thread and returns the first of type T that passes the
        /// optional filter.
        /// </summary>
        public T OpenForm<T>(Func<T, bool> which = null) where T : Form
        {
            T found = null;
            Wait.For(() => (found = Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => which == null || which(f)))) != null, "a " + typeof(T).Name);
            return found;
        }

        public void Connect()
        {
            // The port list is refreshed by the form itself, so the sensor's port may appear only
            // after a delay.
            Wait.For(() => Ui(() => Get<ComboBox>("comboBoxPortaSerial").Items.Contains(Sensor.Port)), "the port list to show the sensor");
            Ui(() => Get<ComboBox>("comboBoxPortaSerial").SelectedItem = Sensor.Port);
            Click("buttonConectar");
            // SDI_Connect is read off the UI thread; the wait ends once the connect probe has been
            // handled.
            Wait.For(() => Get<bool>("SDI_Connect"), "the probe to end");
        }

        public void Dispose()
        {
            // Closing the form ends Application.Run, letting the UI thread finish; the join is
            // bounded to 5 s.
            Ui(() => Form.Close());
            thread.Join(5000);
        }
    }
}
