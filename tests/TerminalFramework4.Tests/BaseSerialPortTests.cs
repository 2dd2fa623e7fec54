/*
 * Tests BaseSerialPort against a SerialLine, whose device end writes and reads bytes the way a
 * sensor would. Each test opens the port by the line's PortName, checks data in one or both
 * directions, and disposes the port before the line's using block ends. Together they cover
 * callback delivery, draining a large stream through BytesRecieved, reads at an offset, and
 * failure on a missing path.
 */
using System;
using System.IO;
using System.Threading;
using MVVMGUITest.Librarys;
using Xunit;

namespace TerminalFramework4.Tests
{
    public class BaseSerialPortTests
    {
        [Fact]
        public void InitialReadsTheSensorLineAndWriteReachesTheSensor()
        {
            using (SerialLine line = new SerialLine())
            {
                // The sensor writes before Initial is called, so the callback must also deliver
                // bytes that were already waiting.
                line.DeviceWrite("+01234\r\n");
                BaseSerialPort port = new BaseSerialPort();
                string received = string.Empty;
                ManualResetEventSlim lineEnded = new ManualResetEventSlim();

                Assert.True(port.Initial(line.PortName, () =>
                {
                    // The callback may fire several times with fragments, so the text is
                    // accumulated until the newline arrives and then wakes the Wait below.
                    received += port.StringRecieved;
                    if (received.EndsWith("\n"))
                        lineEnded.Set();
                }));
                Assert.True(port.IsOpen);
                // The 5000 ms timeout makes a missing callback fail the test rather than hang it.
                Assert.True(lineEnded.Wait(5000));
                Assert.Equal("+01234\r\n", received);

                port.Write("AT+MEAS\r\n");
                // 9 is the length of "AT+MEAS\r\n".
                Assert.Equal("AT+MEAS\r\n", line.DeviceRead(9));
                port.Dispose();
            }
        }

        [Fact]
        public void BytesDrainedWhileTheSensorStreamsAreAllKept()
        {
            using (SerialLine line = new SerialLine())
            {
                string text = new string('0', 200000);
                // The writer runs on its own thread so the test can drain while data streams, and
                // an IOException ends that thread quietly.
                Thread sensor = new Thread(() => { try { line.DeviceWrite(text); } catch (IOException) { } });
                sensor.Start();
                // This sleep lets the writer start before the port opens.
                Thread.Sleep(300);
                BaseSerialPort port = new BaseSerialPort();
                int count = 0;

                Assert.True(port.Initial(line.PortName, () => { }));
                DateTime end = DateTime.Now.AddSeconds(10);
                // The 10-second deadline bounds the loop, and because count must equal exactly
                // 200000, lost or duplicated bytes fail the test.
                while (count < text.Length && DateTime.Now < end)
                    count += port.BytesRecieved.Length;
                port.Dispose();
                Assert.Equal(text.Length, count);
            }
        }

        [Fact]
        public void ReadPutsTheBytesAfterTheOffset()
        {
            using (SerialLine line = new SerialLine())
            {
                BaseSerialPort port = new BaseSerialPort();
                Assert.True(port.Initial(line.PortName));
                // The read chain that Initial starts ends once its first read times out.
                Thread.Sleep(400);
                line.DeviceWrite("AT");

                // Read(1, 2) returns three bytes: index 0 stays zero and "AT" fills indexes 1 and
                // 2.
                Assert.Equal(new byte[] { 0, (byte)'A', (byte)'T' }, port.Read(1, 2));
                port.Dispose();
            }
        }

        [Fact]
        public void InitialOnAMissingPortFailsAndLeavesItClosed()
        {
            BaseSerialPort port = new BaseSerialPort();

            Assert.False(port.Initial("/nonexistent/ttySensor", () => { }));
            Assert.False(port.IsOpen);
        }
    }
}
