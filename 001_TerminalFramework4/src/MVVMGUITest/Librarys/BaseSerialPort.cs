/*
 * Wraps a System.IO.Ports.SerialPort so that received bytes are read asynchronously from its
 * BaseStream and collected into a shared byte queue. The constructors only store the callback and
 * set the port parameters. Initial also opens the port and starts Listen. Listen chains BeginRead
 * calls, appends each chunk to RxBuffer under a lock, then invokes the callback. Consumers empty
 * the queue through the ReadExisting, BytesRecieved and StringRecieved getters, which lock the
 * same object. Writes go straight to the base stream and discard any exception.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using MVVMGUITest.Librarys;

namespace MVVMGUITest.Librarys
{
    /// <summary>
    /// Class to provide serial port communication, fixing transmission of large arrays
    /// </summary>
    public class BaseSerialPort 
    {
        #region Fields

        SerialPort Port = new SerialPort();
        /// <summary>
        /// Holds received bytes until a getter drains them. Listen and the draining getters all
        /// lock on this object.
        /// </summary>
        public Queue<byte> RxBuffer = new Queue<byte>();
        private byte[] _dataReceived;
        /// <summary>
        /// Size of the array each BeginRead fills, so one callback hands over at most this many
        /// bytes. Listen reads it each time it runs, so a change applies from the next read.
        /// </summary>
        public int BufferLimit = 200;
        /// <summary>
        /// Invoked after each chunk is queued, on the thread that completes the asynchronous read.
        /// </summary>
        private Action DataRecieveFunc;

        #endregion
        #region Constructors
        public BaseSerialPort()
        {
        }
        public BaseSerialPort(string COMPortName, Action DataRecieveFunc)
        {
            SetFunc(DataRecieveFunc);
            SetPara(COMPortName, 9600, Parity.None, 8, StopBits.One);//默认参
            //用户可根自已的喜好设置定的参
            Port.ReceivedBytesThreshold = 1;
            Port.RtsEnable = true;
        }
        public BaseSerialPort(string COMPortName,int baudRate, Parity parity, Int32 DataBit, StopBits stopBits,Action DataRecieveFunc)
        {
            SetFunc(DataRecieveFunc);
            SetPara(COMPortName, baudRate, parity, DataBit, stopBits);//默认参
            //用户可根自已的喜好设置定的参
            Port.ReceivedBytesThreshold = 1;
            Port.RtsEnable = true;
        }
        #endregion
        /// <summary>
        /// Probes each port by opening and then closing it. A name is kept only if Open succeeds,
        /// so ports held elsewhere, or failing for any other reason, are left out. Names keep the
        /// order GetPortNames gave.
        /// </summary>
        public static string[] getUnOpenedPortsName()
        {
            var Coms = SerialPort.GetPortNames();/*获得全部端口*/
            SerialPort s = new SerialPort();/*声明端口*/
            LinkedList<string> UnOpenedPorts = new LinkedList<string>();/*未开的端口*/
            foreach (string com in Coms)/*遍历Coms*/
            {
                try/*防止有端口无法打开的情况*/
                {
                    s.PortName = com;/*设置端口*/
                    s.Open();/*尝试打开端口*/
                    UnOpenedPorts.AddLast(com);/*添加到未开端口*/
                    s.Close();/*关闭已打开端口*/
                }
                catch (Exception)
                { }
            }
            return UnOpenedPorts.ToArray();
        }
        #region Properties
        public string PortName => Port.PortName;
        public static string[] GetPortNames => SerialPort.GetPortNames();
        public bool IsOpen => Port.IsOpen;
        /// <summary>
        /// Decodes and empties the queue in one locked step. With ASCII decoding, bytes above 127
        /// come back as '?'.
        /// </summary>
        public string ReadExisting
        {
            get
            {
                lock (RxBuffer)
                {
                    var ret = Encoding.ASCII.GetString((RxBuffer.ToArray()));
                    RxBuffer.Clear();
                    return ret;
                }
            }
        }
        public int BytesToRead => RxBuffer.Count();
        /// <summary>
        /// Returns the raw bytes and empties the queue. The array is empty when nothing has
        /// arrived.
        /// </summary>
        public byte[] BytesRecieved
        {
            get
            {
                lock (RxBuffer)
                {
                    var ret = RxBuffer.ToArray();
                    RxBuffer.Clear();
                    return ret;
                }
            }
        }

        public string StringRecieved
        {
            get
            {
                lock (RxBuffer)
                {
                    string ret = Encoding.ASCII.GetString((RxBuffer.ToArray()));
                    RxBuffer.Clear();
                    return ret;
                }
            }
        }

        /// <summary>
        /// Turns true when Listen queues bytes, and false again once a draining getter empties the
        /// queue.
        /// </summary>
        public bool RecievedFlag => RxBuffer.Count != 0;
        #endregion

        #region Properties
        /// <param name="ComPortName">Com1</param>
        /// <param name="BaudRate">波特率</param>
        /// <param name="Parity">奇偶校验</param>
        /// <param name="StopBits">停止位</param>
        public bool Initial(string ComPortName, int BaudRate, Parity Parity, int DataBits,StopBits StopBits, Action DataRecieveFunc)
        {
            SetFunc(DataRecieveFunc);
            Port.BaudRate = BaudRate;
            Port.DataBits = DataBits;
            Port.Parity = Parity;
            Port.DtrEnable = true;
            Port.Handshake = Handshake.None;
            Port.PortName = ComPortName;
            Port.ReadTimeout = 200;
            Port.RtsEnable = true;
            Port.StopBits = StopBits;
            Port.WriteTimeout = 50;
            Port.RtsEnable = true;
            // When the port cannot open, this returns false without starting Listen, because
            // BeginRead needs an open BaseStream.
            if(!Open())
                return false;
            Listen();
            return true;
        }
        public bool Initial(string ComPortName,Action DataRecieveFunc)
        {
            // Defaults to 9600 baud, 8 data bits, no parity and one stop bit.
            return Initial(ComPortName, 9600, Parity.None, 8, StopBits.One, DataRecieveFunc);
        }
        public bool Initial(string ComPortName)
        {
            // Passes an empty callback, so Listen can invoke DataRecieveFunc without a null check.
            return Initial(ComPortName, 9600, Parity.None, 8, StopBits.One,()=> { });
        }
        #endregion

        #region Listen

        /// <summary>
        /// Each call issues one BeginRead into a fresh array and re-arms from inside its callback,
        /// so only one read is pending at a time. Once the port is closed, or anything inside
        /// throws (the callback included), the chain stops and nothing here restarts it.
        /// </summary>
        private void Listen()
        {
            byte[] buffer = new Byte[BufferLimit];
            Port.BaseStream.BeginRead(buffer, 0, buffer.Length, delegate (IAsyncResult ar) {
                try
                {
                    // After Close, this check ends the chain instead of calling EndRead.
                    if (Port.IsOpen)
                    {
                        int actualLength = Port.BaseStream.EndRead(ar);
                        // With BufferLimit 200 and 5 bytes arriving, EndRead returns 5, and only
                        // those 5 bytes are copied and queued.
                        byte[] recievedData = new byte[actualLength];
                        Buffer.BlockCopy(buffer, 0, recievedData, 0, actualLength);
                        _dataReceived = recievedData;
                        // The getters drain RxBuffer from other threads, so both sides lock it.
                        lock (RxBuffer)
                        {
                            foreach (byte value in _dataReceived)
                            {
                                RxBuffer.Enqueue(value);
                            }
                        }
                        //Operate DataRecieve Event;
                        DataRecieveFunc();
                        // Re-arms only after the callback returns, so a slow callback delays the
                        // next read.
                        Listen();
                    }
                }
                catch (Exception)
                {
                }
            }, null);
        }

        #endregion

        #region DataManipulation

        public void SetFunc(Action function)
        {
            this.DataRecieveFunc = function;
        }

        /// <summary>
        /// Configures the port without opening it. SerialPort rejects a PortName change while the
        /// port is open, so this must run before Open.
        /// </summary>
        private void SetPara(string ComPortName, Int32 BaudRate, Parity Parity, Int32 DataBits, StopBits StopBits)
        {
            Port.BaudRate = BaudRate;
            Port.DataBits = DataBits;
            Port.Parity = Parity;
            Port.DtrEnable = true;
            Port.Handshake = Handshake.None;
            Port.PortName = ComPortName;
            Port.ReadTimeout = 200;
            Port.RtsEnable = true;
            Port.StopBits = StopBits;
            Port.WriteTimeout = 50;
            Port.ReceivedBytesThreshold = 1;
            Port.RtsEnable = true;
        }

        /// <summary>
        /// Exceptions from Port.Open are discarded, so failure shows only as a false return.
        /// </summary>
        public bool Open()
        {
            try
            {
                Port.Open();
            }
            catch (Exception)
            {
            }

            if (Port.IsOpen)
                return true;
            if (Port.IsOpen)
                Port.Close();
            return false;
        }

        /// <summary>
        /// Returns true only if the port was open. A read still pending then finds IsOpen false or
        /// throws, which ends the Listen chain.
        /// </summary>
        public bool Close()
        {
            if (Port.IsOpen)
            {
                Port.Close();
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            // Port is set to null afterwards, so a second Dispose skips this block.
            if (Port != null)
            {
                Port.Close();
                Port.Dispose();
                Port = null;
            }
        }

        /// <summary>
        /// Writes synchronously to the base stream. Any exception, such as one from a closed port,
        /// is discarded, so the caller gets no sign of failure.
        /// </summary>
        public void Write(byte[] Cmd)
        {
            try
            {
                Port.BaseStream.Write(Cmd, 0, Cmd.Length);
            }
            catch (Exception )
            {
            }
        }

        public void Write(string CommandString)
        {
            // ASCII encoding turns characters outside that range into '?' before sending.
            byte[] b = Encoding.ASCII.GetBytes(CommandString);
            try
            {
                Port.BaseStream.Write(b, 0, b.Length);
            }
            catch (Exception )
            {
            }
        }

        public byte[] Read(int offset, int Count)
        {
            // With offset 2 and Count 4, the array holds 6 bytes and indices 0 and 1 stay zero.
            // Unlike Write, this method catches no exceptions, so they reach the caller.
            var readBuffer = new byte[offset + Count];
            // The bytes land from offset on. Stream.Read may fill fewer than Count bytes. The rest
            // of the array stays zero.
            Port.BaseStream.Read(readBuffer, offset, Count);
            return readBuffer;
        }

        #endregion

    }
}
