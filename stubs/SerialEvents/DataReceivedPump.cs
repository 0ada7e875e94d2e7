// Stand-in for the DataReceived event of System.IO.Ports.SerialPort, which Mono's SerialPort
// declares but never raises: while the port is open, a background thread raises it whenever bytes
// are waiting. Does nothing on the .NET Framework, which raises the event itself.
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace SerialEvents
{
    public static class DataReceivedPump
    {
        public static void Start(SerialPort port)
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
            Thread pump = new Thread(() =>
            {
                try
                {
                    while (port.IsOpen)
                    {
                        if (port.BytesToRead > 0)
                            raise.Invoke(port, new object[] { args });
                        Thread.Sleep(10);
                    }
                }
                catch (Exception)
                {
                    // The port was closed while it was read: nothing more arrives.
                }
            });
            pump.IsBackground = true;
            pump.Start();
        }
    }
}
