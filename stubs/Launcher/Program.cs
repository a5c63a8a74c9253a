// Stand-in for the serial port driver's DataReceived event, which Mono never raises. It runs a
// program's entry point after starting one background thread that raises DataReceived, through
// Mono's internal SerialPort.OnDataReceived, on each open SerialPort held in a field of an open
// form while that port has unread bytes: one handler call at a time, off the UI thread.
// Usage: Launcher.exe PROGRAM.exe [ARGUMENTS...]
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Launcher
{
    public static class DataReceivedPump
    {
        [STAThread]
        static void Main(string[] args)
        {
            Start();
            Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, new object[] { args.Skip(1).ToArray() });
        }

        public static void Start()
        {
            Thread pump = new Thread(Run);
            pump.IsBackground = true;
            pump.Start();
        }

        static void Run()
        {
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            ConstructorInfo args = typeof(SerialDataReceivedEventArgs).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialData) }, null);
            while (true)
            {
                Thread.Sleep(5);
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                        {
                            SerialPort port = field.GetValue(form) as SerialPort;
                            if (port != null && port.IsOpen && port.BytesToRead > 0)
                                raise.Invoke(port, new[] { args.Invoke(new object[] { SerialData.Chars }) });
                        }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("DataReceived: " + (ex.InnerException ?? ex));
                }
            }
        }
    }
}
