using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace RTLS.Tests
{
    /// <summary>
    /// A device stand-in from stubs/ on the far end of a pseudo-terminal pair whose near end is the
    /// serial port the program opens (a link in /dev, which Mono lists).
    /// </summary>
    sealed class SerialLine : IDisposable
    {
        public readonly string Port;
        private readonly Process socat;
        private readonly StringBuilder log = new StringBuilder();

        /// <param name="standIn">a stand-in of stubs/, or null to run args as the far end's program</param>
        public SerialLine(string port, string standIn, string args)
        {
            Port = port;
            string root = Harness.ExeDir;
            while (!File.Exists(Path.Combine(root, "RTLS.sln")))
                root = Path.GetDirectoryName(root);
            string program = standIn == null ? args : "mono " + Path.Combine(root, "stubs", standIn, "bin", "Debug", "net48", standIn + ".exe") + " " + args;
            ProcessStartInfo info = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " \"EXEC:\\\"" + program + "\\\"\"");
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.EnvironmentVariables.Remove("LD_PRELOAD");
            socat = Process.Start(info);
            socat.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            socat.BeginErrorReadLine();
            for (int i = 0; i < 100 && !File.Exists(port); i++)
                Thread.Sleep(50);
        }

        /// <summary>What the stand-in logged.</summary>
        public string Log
        {
            get { lock (log) return log.ToString(); }
        }

        public void Dispose()
        {
            // TERM lets socat end the stand-in and remove the link.
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
            socat.WaitForExit();
        }
    }
}
