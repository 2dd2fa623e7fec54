using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TerminalFramework4.Tests
{
    /// <summary>
    /// The sensor's serial line for a test: socat links a pseudo-terminal, which the program opens
    /// as its port, to socat's own standard input and output, which play the device end.
    /// </summary>
    internal sealed class SerialLine : IDisposable
    {
        private readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process Socat;

        public string PortName { get; }

        public SerialLine()
        {
            Directory.CreateDirectory(Folder);
            PortName = Path.Combine(Folder, "ttySensor");
            Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + PortName + " stdio")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            for (int i = 0; i < 100 && !File.Exists(PortName); i++)
            {
                Thread.Sleep(50);
            }
        }

        public void DeviceWrite(string text)
        {
            Socat.StandardInput.Write(text);
            Socat.StandardInput.Flush();
            // Gives socat the time to pass the text on before the port is opened.
            Thread.Sleep(200);
        }

        public string DeviceRead(int length)
        {
            char[] buffer = new char[length];
            int count = 0;
            DateTime end = DateTime.Now.AddSeconds(5);
            while (count < length && DateTime.Now < end)
            {
                var read = Socat.StandardOutput.ReadAsync(buffer, count, length - count);
                if (!read.Wait(end - DateTime.Now))
                    break;
                count += read.Result;
            }
            return new string(buffer, 0, count);
        }

        public void Dispose()
        {
            if (!Socat.HasExited)
                Socat.Kill();
            Socat.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
