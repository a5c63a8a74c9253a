using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Launcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileTranClient.Tests
{
    [CollectionDefinition("serial")]
    public class SerialCollection : ICollectionFixture<SerialLines> { }

    /// <summary>
    /// Two serial lines for the whole run, as stubs/start lays one: Port leads to the stand-in OBEX
    /// device, which saves into Received; PeerPort leads to Peer, an end that a test writes itself.
    /// DataReceived is raised by the launcher's pump, as when the program runs.
    /// </summary>
    public sealed class SerialLines : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "obex-" + Guid.NewGuid().ToString("N"));
        public readonly string Port, PeerPort, Peer;
        private readonly List<string> deviceLines = new List<string>();
        private readonly List<Process> processes = new List<Process>();

        public SerialLines()
        {
            // WinForms opens the display here, before the processes start: opened while they start,
            // it at times fails on Mono.
            new System.Windows.Forms.Form().Dispose();
            int n = 0;
            while (File.Exists("/dev/ttyUSB" + n) || File.Exists("/dev/ttyUSB" + (n + 1))) n++;
            Port = "/dev/ttyUSB" + n;
            PeerPort = "/dev/ttyUSB" + (n + 1);
            Peer = Path.Combine(Folder, "peer");
            string device = Path.Combine(Folder, "device");
            Directory.CreateDirectory(Folder);
            Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + device);
            Start("socat", "pty,raw,echo=0,link=" + PeerPort + " pty,raw,echo=0,link=" + Peer);
            while (!File.Exists(device) || !File.Exists(Peer)) Thread.Sleep(20);
            Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObexDevice.exe") + " " + device + " " + Received(""));
            while (Count("OBEX device") == 0) Thread.Sleep(20);
            DataReceivedPump.Start();
        }

        /// <summary>Peer opened as a serial port, what earlier tests left in it dropped.</summary>
        public SerialPort OpenPeer()
        {
            SerialPort port = new SerialPort(Peer) { ReadTimeout = 10000 };
            port.Open();
            port.DiscardInBuffer();
            return port;
        }

        public string Received(string name)
        {
            return Path.Combine(Folder, "received", name);
        }

        /// <summary>How many of the device's printed lines start with the text.</summary>
        public int Count(string start)
        {
            lock (deviceLines) return deviceLines.Count(line => line.StartsWith(start));
        }

        private void Start(string program, string arguments)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (deviceLines) deviceLines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            processes.Add(process);
        }

        public void Dispose()
        {
            foreach (Process process in processes) process.Kill();
            // Killed, socat leaves its links behind.
            File.Delete(Port);
            File.Delete(PeerPort);
        }
    }
}
