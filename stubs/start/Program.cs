// Stand-in for the DataReceived event thread that Mono's SerialPort lacks: runs the program's own entry point
// and, from a background thread, raises DataReceived on each open SerialPort of the open forms while bytes wait.
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RaUsbUpdate.Start
{
    static class Program
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        [STAThread]
        static void Main()
        {
            new Thread(RaiseDataReceived) { IsBackground = true }.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
        }

        static void RaiseDataReceived()
        {
            var onDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", Hidden, null,
                new[] { typeof(SerialDataReceivedEventArgs) }, null);
            var args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), Hidden, null,
                new object[] { SerialData.Chars }, null);
            while (true)
            {
                Thread.Sleep(10);
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        foreach (FieldInfo field in form.GetType().GetFields(Hidden))
                            if (field.GetValue(form) is SerialPort port && port.IsOpen && port.BytesToRead > 0)
                                onDataReceived.Invoke(port, new[] { args });
                }
                catch (InvalidOperationException) { }
            }
        }
    }
}
