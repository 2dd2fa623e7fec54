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
                line.DeviceWrite("+01234\r\n");
                BaseSerialPort port = new BaseSerialPort();
                string received = string.Empty;
                ManualResetEventSlim lineEnded = new ManualResetEventSlim();

                Assert.True(port.Initial(line.PortName, () =>
                {
                    received += port.StringRecieved;
                    if (received.EndsWith("\n"))
                        lineEnded.Set();
                }));
                Assert.True(port.IsOpen);
                Assert.True(lineEnded.Wait(5000));
                Assert.Equal("+01234\r\n", received);

                port.Write("AT+MEAS\r\n");
                Assert.Equal("AT+MEAS\r\n", line.DeviceRead(9));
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
