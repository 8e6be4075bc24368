// Stand-in for .NET Framework's serial event thread, which Mono lacks: Mono's SerialPort never
// raises DataReceived. A background thread raises it, one call at a time, for each open SerialPort
// that the program's open forms hold, whenever bytes wait to be read. As a launcher it runs the
// program's own Main from the built .exe (stubs/run); the tests start the same thread.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

public static class SerialEventThread
{
    static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
    static readonly ConstructorInfo NewEventArgs = typeof(SerialDataReceivedEventArgs).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);

    public static void Start()
    {
        new Thread(Run) { IsBackground = true, Name = "SerialEventThread" }.Start();
    }

    static void Run()
    {
        while (true)
        {
            foreach (SerialPort port in OpenPorts())
            {
                try
                {
                    if (port.IsOpen && port.BytesToRead > 0)
                        OnDataReceived.Invoke(port, new[] { NewEventArgs.Invoke(new object[] { SerialData.Chars }) });
                }
                catch (Exception)
                {
                    // The port closed, or the form went away, while the event was raised.
                }
            }
            Thread.Sleep(10);
        }
    }

    static IEnumerable<SerialPort> OpenPorts()
    {
        var ports = new HashSet<SerialPort>();
        try
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (field.FieldType == typeof(SerialPort) && field.GetValue(form) is SerialPort port && port.IsOpen)
                        ports.Add(port);
        }
        catch (InvalidOperationException)
        {
            // The list of forms changed while it was read; the next round reads it again.
        }
        return ports;
    }

    [STAThread]
    static void Main(string[] args)
    {
        MethodInfo main = Assembly.LoadFrom(args[0]).EntryPoint;
        Start();
        main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args.Skip(1).ToArray() });
    }
}
