/*
 * Polls a serial measuring device with AT commands, plots the current readings, shows the
 * temperature and can log both to a daily CSV file. A 10 ms CommandTimer sends one command at a
 * time and cycles current, temperature, current, and so on. The IsFinished flag gates each send.
 * DataRecieved collects reply bytes up to a line feed, parses them on the UI thread according to
 * RecievedCommandMode, then sets IsFinished so the next tick may send. Recording is separate: a 50
 * ms RecordTimer shows elapsed time and re-arms RecordFlag every RecordPeriod, and the next
 * temperature reply writes one CSV row.
 */
using MVVMGUITest.MVVM.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TerminalCustomControl_Framework4;
using Librarys = TerminalCustomControl_Framework4.Librarys;

namespace TerminalFramework4.Views
{
    /// <summary>
    /// ATCommandView.xaml 的互動邏輯
    /// </summary>
    public partial class ATCommandView : UserControl
    {
        //======================================================================//
        #region 變數

        DateTime ptime;
        /// <summary>
        /// Time since ptime, the moment the last CSV row was armed. It is compared with
        /// settingClass.RecordPeriod in Timer_Tick.
        /// </summary>
        TimeSpan span = new TimeSpan();
        /// <summary>
        /// Armed flag for the log. When true, the next temperature reply writes one row and then
        /// clears it.
        /// </summary>
        bool RecordFlag;
        /// <summary>
        /// Start of the current recording session, used for the elapsed time shown on RecordButton.
        /// </summary>
        DateTime stime;
        System.Windows.Threading.DispatcherTimer RecordTimer;
        /// <summary>
        /// Counts CommandTimer ticks spent waiting for a reply. It is reset each time a command is
        /// sent.
        /// </summary>
        int waitCount;
        /// <summary>
        /// Plot window width in points. The X axis spans -datamax..0, and Display keeps at most
        /// datamax+1 points (101 by default).
        /// </summary>
        static public int datamax = 100;

        private bool _enRecord;
        /// <summary>
        /// Turning this on opens the log file and arms the first row. Turning it off stops the
        /// timer and closes the writer. Both paths raise RecordFlagEvent.
        /// </summary>
        public bool EnRecord
        {
            get { return _enRecord; }
            set
            {
                _enRecord = value;
                if (_enRecord)
                {
                    // The timer is started before the file is opened, so a failed open must stop
                    // it again. That happens through the nested EnRecord = false inside
                    // InitialRecordFile.
                    stime = DateTime.Now;
                    RecordTimer.Start();  // 啟用計時器(錄影時間)
                    InitialRecordFile();  // 儲存記錄檔案，並建立文件修改狀態
                    // A file that could not be opened has already turned recording off.
                    if (!_enRecord)
                        return;
                    // Arming right away means the first temperature reply after enabling writes a
                    // row without waiting a full RecordPeriod.
                    RecordFlag = true;
                    // 更改設定文字
                    RecordButton.BorderOpacity = 0.6;
                    RecordButton.Content = "REC";
                    RecordButton.TextOpacity = 1;
                    RecordButton.Background = new SolidColorBrush(Color.FromArgb(255, 190, 14, 14));
                    OnRecordFlagEvent();   // 更改Recode Enable
                }
                else
                {
                    // The button text is reset to "REC" below because Timer_Tick had been
                    // overwriting it with the elapsed time.
                    RecordTimer.Stop();// 關閉計時器(錄影時間)
                    RecordFlag = false;
                    if (fs != null)
                    {
                        fs.Close();   // 儲存檔案
                    }
                    // 更改設定文字
                    RecordButton.BorderOpacity = 0.6;
                    RecordButton.TextOpacity = 1;
                    RecordButton.Content = "REC";
                    RecordButton.Background = new SolidColorBrush(Color.FromArgb(255, 190, 14, 14));
                    OnRecordFlagEvent();   // 更改Recode Enable
                }
            }
        }
        /// <summary>
        /// Runs every 50 ms while recording. It shows the elapsed time, for example 1 h 2 min 3 s
        /// as "01:02:03", and re-arms RecordFlag once more than RecordPeriod has passed since
        /// ptime.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            TimeSpan nwtime = DateTime.Now - stime;  // 計算時間
            // The days part is shown only when needed. A session of 1 day 3 h shows "01.03:00:00".
            if (nwtime.Days > 0)
                RecordButton.Content =$"{nwtime:dd\\.hh\\:mm\\:ss}";
            else
                RecordButton.Content = $"{nwtime:hh\\:mm\\:ss}"; 
            // ptime moves forward only when a row is armed, so rows are spaced at least
            // RecordPeriod apart plus the wait for the next temperature reply.
            span = DateTime.Now - ptime;
            if (span > settingClass.RecordPeriod)
            {
                RecordFlag = true;
                ptime = DateTime.Now;
            }
        }
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            EnRecord = !EnRecord;
        }

        public event EventHandler RecordFlagEvent;
        /// <summary>
        /// The sender passed to handlers is the boxed EnRecord value, not this control, so
        /// subscribers can read the new state from it.
        /// </summary>
        protected void OnRecordFlagEvent()
        {
            RecordFlagEvent?.Invoke(EnRecord, new EventArgs());
        }
        /// <summary>
        /// Opens or creates the day's CSV file in append mode and keeps the writer in fs with
        /// AutoFlush, so each row reaches disk as it is written. The local "Record" folder is
        /// always created, because it is the fallback location.
        /// </summary>
        public void InitialRecordFile()
        {
            if (!Directory.Exists("Record"))
                Directory.CreateDirectory("Record");
            // A missing configured folder is replaced in the shared settings, so later sessions
            // also use "Record" until the setting changes.
            if (!Directory.Exists(settingClass.RecordLocation))
            {
                MessageBox.Show("Record Location didn't Existed, File Will default Save at Local Record Folder.");
                settingClass.RecordLocation = "Record";
            }

            // 存檔路徑、檔名(yyyy-MM-dd)
            FileName = $"ATCommand_{DateTime.Today.ToString("yyyy-MM-dd")}.csv";
            // There is one file per calendar day, so sessions on the same day append to the same
            // file.
            if (File.Exists($"{settingClass.RecordLocation}\\" + FileName))
            {
                try
                {
                    // 如果存在該檔案則加載現有檔案
                    fs = new StreamWriter(settingClass.RecordLocation + "\\" + FileName, true);
                    fs.AutoFlush = true;
                    // An existing file gets a blank line to separate this session's rows from
                    // earlier ones, and no second header.
                    fs.WriteLine();
                }
                catch (Exception ex)
                {
                    // 設定Enable False
                    this.EnRecord = false;
                    // Before this, EnRecord = false has already stopped RecordTimer and raised
                    // RecordFlagEvent. The caller then sees _enRecord false and returns.
                    MessageBox.Show(ex.ToString());
                }
            }
            else
            {
                try
                {
                    // 如果不存在該檔案則建立新檔案
                    fs = new StreamWriter(settingClass.RecordLocation + "\\" + FileName, true);
                    fs.AutoFlush = true;
                    // The header is written only for a new file. The columns match the row layout
                    // written in DataRecieved.
                    fs.WriteLine("Time,Current(A),Temperature(oC)");
                }
                catch (Exception ex)
                {
                    // 設定Enable False
                    this.EnRecord = false;
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        public event EventHandler SerialPortErrorExeption;
        /// <summary>
        /// Raises the event first, then fades in the error text and resets the COM label to its
        /// placeholder.
        /// </summary>
        protected void OnSerialPortErrorExeption()
        {
            SerialPortErrorExeption?.Invoke(this, new EventArgs());
            SerialErrText.Visibility = Visibility.Visible;
            Librarys.UIAnimation.DoubleAnimation(SerialErrText, TextBlock.OpacityProperty, 0, 1, new TimeSpan(0, 0, 0, 0, 500));
            ComName.Content = "COM";
        }
        #endregion

        //======================================================================//
        #region Serial Port

        Queue<byte> RxBuffer = new Queue<byte>();
        /// <summary>
        /// Tells DataRecieved how to parse the pending reply. NaN, and also Reset, match no parse
        /// case, so such replies only mark the exchange finished.
        /// </summary>
        CommandMode_t RecievedCommandMode = CommandMode_t.NaN;
        /// <summary>
        /// Next command the CommandTimer will send. The buttons overwrite it to insert Reset or
        /// Mode into the cycle.
        /// </summary>
        CommandMode_t TransmitCommandMode = CommandMode_t.NaN;

        #endregion

        //======================================================================//
        #region Constructor
        public ATCommandView(SettingClass s)
        {
            InitializeComponent();
            settingClass = s;

            // 錄影Timer
            RecordTimer = new System.Windows.Threading.DispatcherTimer();
            // A 50 ms tick keeps the elapsed-time display smooth. The row timing itself comes from
            // RecordPeriod.
            RecordTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);  // 設定刷新時間為50ms
            RecordTimer.Tick += Timer_Tick;  // 設定事件

            // Auto Read Timer
            CommandTimer = new System.Windows.Threading.DispatcherTimer();
            CommandTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);  // 設定刷新時間為10ms
            // At most one command is outstanding: a send happens only when IsFinished is true, and
            // IsFinished is set again by DataRecieved or by the timeout below.
            CommandTimer.Tick += (sender, e) =>
            {
                if (IsFinished)
                {
                    // A closed port stops polling and shows the error, but the switch below still
                    // runs for this tick.
                    if (!settingClass.serialPort.IsOpen)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            // 斷開計時器計時
                            EnStart = false;
                            StartButton.IsStart = false;
                            OnSerialPortErrorExeption();
                        }));
                    }
                    // The sequence is Current then Temp, repeating. Mode is followed by Reset and
                    // then Current. The default case, NaN, sends nothing and only starts the cycle
                    // at Current.
                    switch (TransmitCommandMode)
                    {
                        case CommandMode_t.Current:
                            MeasureCurrent();
                            TransmitCommandMode = CommandMode_t.Temp;
                            break;
                        case CommandMode_t.Temp:
                            MeasureTemp();
                            TransmitCommandMode = CommandMode_t.Current;
                            break;
                        case CommandMode_t.Reset:
                            Reset();
                            TransmitCommandMode = CommandMode_t.Current;
                            break;
                        case CommandMode_t.Mode:
                            Mode();
                            TransmitCommandMode = CommandMode_t.Reset;
                            break;
                        default:
                            TransmitCommandMode = CommandMode_t.Current;
                            break;
                    }
                    // Restarts the timeout count for the command just sent.
                    waitCount = 0;
                }
                else
                {
                    waitCount++;
                }
                // After more than 100 ticks without a reply (about one second at 10 ms), the
                // exchange is abandoned so a lost reply cannot stall polling.
                if (waitCount > 100)
                    IsFinished = true;
            };

            MainTitle.SetBinding(TextBlock.TextProperty, settingClass.language.ATCommand_MainTitle.Binding);
            ResetButton.SetBinding(Button.ContentProperty, settingClass.language.ATCommand_button_Reset.Binding);

            // 設定按鈕不可使用
            ResetButton.IsEnabled = false;
            // These stay disabled until EnStart turns on polling.
            RecordButton.IsEnabled = false;
            ModeButton.IsEnabled = false;
        }
        #endregion

        //======================================================================//
        #region Serial Port Function

        public void DataRecieved()
        {
            // Moves bytes one at a time from the port's queue into the local RxBuffer. Bytes that
            // arrive before a line feed stay in RxBuffer across calls until the line is complete.
            while (settingClass.serialPort.RecievedFlag)
            {
                byte rxData = settingClass.serialPort.RxBuffer.Dequeue();
                RxBuffer.Enqueue(rxData);
                // A line feed (10) ends one reply. Only one reply is handled per call, and any
                // bytes after it stay in the port's queue.
                if (rxData == 10)
                {
                    // 將結果呈現在GUI畫面上
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                    {
                        // Runs synchronously on the UI thread, because it updates controls, the
                        // plot and the shared fields signed and tempData.
                        switch (RecievedCommandMode)
                        {
                            case CommandMode_t.Current:
                                // The raw string still includes its "\r\n", which ConvertData
                                // counts in its length check.
                                signed = ConvertData(System.Text.Encoding.ASCII.GetString(RxBuffer.ToArray()));
                                if (IfFocus)
                                {
                                    Display(signed);
                                }
                                break;
                            case CommandMode_t.Temp:
                                tempData = ConvertTempData(System.Text.Encoding.ASCII.GetString(RxBuffer.ToArray()));
                                if (IfFocus)
                                {
                                    Value1.Text = tempData.ToString("F1");
                                }
                                // A CSV row is written on the temperature reply, pairing it with
                                // the current value last stored in signed by the preceding Current
                                // reply.
                                if (this.RecordFlag == true)    // 寫入記錄檔
                                {
                                    try
                                    {
                                        // The time column has hundredths of a second, followed by
                                        // current and temperature. An unparsable temperature is
                                        // written as NaN.
                                        fs.Write($"{DateTime.Now.ToString("yyy/MM/dd  HH:mm:ss.ff")}");
                                        fs.Write($",{signed.ToString()}");
                                        if (!double.IsNaN(tempData))
                                            fs.WriteLine($",{tempData.ToString("F1")}");
                                        else
                                            fs.WriteLine($",NaN");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed write ends recording and says why.
                                        EnRecord = false;
                                        MessageBox.Show(ex.ToString());
                                    }
                                    // Disarms the log until Timer_Tick re-arms it. This happens
                                    // whether or not the write succeeded.
                                    RecordFlag = false;
                                }
                                break;
                            case CommandMode_t.Mode:
                                // The reply to a mode change flips the local mode and empties the
                                // plot, so AC and DC readings are never drawn on the same trace.
                                if (mode == Mode_t.AC)
                                    mode = Mode_t.DC;
                                else
                                    mode = Mode_t.AC;
                                Plot.Series[0].Clear();
                                break;
                        }
                        // Marks the exchange finished so the next CommandTimer tick can send.
                        IsFinished = true;
                    }));
                    // Clears the assembled line so the next reply starts empty.
                    RxBuffer.Clear();
                    return;
                }
            }
        }
        #endregion

        //======================================================================//
        #region Convert Data

        private SignedData ConvertData(string s)
        {
            SignedData signedData;
            double data;
            double mul = 1;
            // A reply must be exactly 8 characters including "\r\n", for example "+1.234\r\n". Any
            // other length gives a default SignedData.
            if (s.Length != 8)
            {
                return new SignedData();
            }
            // Without a decimal point the value is in thousandths: "+01234\r\n" becomes 1234 /
            // 1000 = 1.234.
            if(!s.Contains('.'))
            {
                mul = 1000;
            }
            // The dot test above ran before the line terminators were removed. Removing them here
            // leaves only the sign and number for parsing.
            string a = s.Replace("\r", "").Replace("\n", "");
            try
            {
                // A leading '~' marks an AC reading. For example "~0.512\r\n" gives AC 0.512.
                if (a.First() == '~')
                {
                    a = a.Replace("~", "");
                    signedData = new SignedData(SignedData.Sign_t.AC, Math.Round(Convert.ToDouble(a) / mul, 3));
                    return signedData;
                }
                // Other replies are DC, and an explicit '+' is removed before parsing. Results are
                // rounded to 3 decimals.
                a = a.Replace("+", "");
                data = Convert.ToDouble(a) / mul;
                signedData = new SignedData(SignedData.Sign_t.DC, Math.Round(data, 3));
                return signedData;
            }

            catch (Exception)
            {
            }
            return new SignedData();
        }
        private double ConvertTempData(string s)
        {
            // The temperature reply has no length rule. Only CR and LF are removed before parsing.
            string a = s.Replace("\r", "").Replace("\n", "");
            try
            {
                // Parse failures fall through to NaN, which is shown as "NaN" and written as NaN
                // in the log.
                return Math.Round(Convert.ToDouble(a), 1);
            }

            catch (Exception)
            {
            }
            return Double.NaN;
        }

        #endregion

        //======================================================================//
        #region Display Result

        public enum Mode_t { DC, AC };

        /// <summary>
        /// Updates the AC/DC label, scrolls the plot one step left, appends the new reading at X =
        /// 0, fits the Y axis and shows the magnitude with a separate sign. A NaN-signed reading
        /// changes nothing.
        /// </summary>
        public void Display(SignedData signedData)
        {
            double data;
            double max = double.MinValue;
            switch (signedData.Sign)
            {
                case SignedData.Sign_t.AC:
                    ModeText.Content = "AC";
                    if (mode != Mode_t.AC)
                        mode = Mode_t.AC;
                    break;
                case SignedData.Sign_t.DC:
                    ModeText.Content = "DC";
                    if (mode != Mode_t.DC)
                        mode = Mode_t.DC;
                    break;
                case SignedData.Sign_t.NaN:
                    return;
            }
            data = signedData.value;

            // Each point is replaced by a copy with X - 1. The loop walks a snapshot array so the
            // linked list can be edited during iteration, and nodes are found by value, which
            // works because X values are distinct.
            foreach (Point i in Plot.Series[0].Datas.ToArray())
            {
                Plot.Series[0].Datas.AddAfter(Plot.Series[0].Datas.Find(i), new Point(i.X - 1, i.Y));
                Plot.Series[0].Datas.Remove(Plot.Series[0].Datas.Find(i));
            }
            // The newest point is always at X = 0, so the visible window runs from -datamax to 0.
            Plot.Series[0].Add(0, data);

            // Drops the oldest point once there are more than datamax + 1 points.
            if (Plot.Series[0].Datas.Count > Math.Abs(datamax) + 1)
            {
                Plot.Series[0].Datas.RemoveFirst();
            }

            // A reading outside the axis widens it symmetrically. For example 12.3 gives limit
            // round(14.3) = 14, so the axis is ±14 with a step of 2.8.
            if (data > Plot.Axis.Y.Maximum || data < Plot.Axis.Y.Minimum)
            {
                double limit = Math.Round(Math.Abs(data) + 2);
                Plot.Axis.Y.Set(limit, -(limit), limit / 5);
                Plot.RefreshAxis();
            }

            // The largest magnitude over the whole visible window decides the range, so the axis
            // shrinks again only after large values scroll off.
            foreach (Point i in Plot.Series[0].Datas.ToArray())
            {
                if (max < Math.Abs(i.Y))
                {
                    max = Math.Abs(i.Y);
                }
            }
            // Fit Y-axis range
            if (max < 0.5)
            {
                // Ranges step through ±0.5, ±1, ±2, ±5 and ±10. With a peak of 3.2 the axis
                // becomes ±5 with a step of 1. At 10 or more, the range set above is kept.
                Plot.Axis.Y.Set(0.5, -0.5, 0.1);
                Plot.RefreshAxis();
            }
            else if (max < 1)
            {
                Plot.Axis.Y.Set(1, -1, 0.2);
                Plot.RefreshAxis();
            }
            else if (max < 2)
            {
                Plot.Axis.Y.Set(2, -2, 0.4);
                Plot.RefreshAxis();
            }
            else if (max < 5)
            {
                Plot.Axis.Y.Set(5, -5, 1);
                Plot.RefreshAxis();
            }
            else if (max < 10)
            {
                Plot.Axis.Y.Set(10, -10, 2);
                Plot.RefreshAxis();
            }
            // The sign is shown in its own text block and the value as a magnitude.
            if (data < 0)
            {
                data = Math.Abs(data);
                SignText.Text = "-";
            }
            else
            {
                SignText.Text = "";
            }
            // Decimals shrink as the magnitude grows: 1.2345 shows "1.235" (F3), 12.5 shows
            // "12.50" (F2), 123.4 shows "123.4" (F1).
            if (data < 10)
            {
                Value.Text = data.ToString("F3");
            }
            else if (data < 100)
            {
                Value.Text = data.ToString("F2");
            }
            else
            {
                Value.Text = data.ToString("F1");
            }

        }
        #endregion

        //======================================================================//
        #region Reset
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            TransmitCommandMode = CommandMode_t.Reset;
        }

        #endregion

        //======================================================================//
        #region Plot Init

        bool IsPlotInit;

        /// <summary>
        /// Runs on every load. Plot setup happens only once, but IfFocus and the COM label are
        /// refreshed each time the view is shown.
        /// </summary>
        private void Plot_Loaded(object sender, RoutedEventArgs e)
        {
            IfFocus = true;
            // The guard stops the series and the hover handlers from being added again when the
            // view reloads.
            if (!IsPlotInit)
            {
                Plot.AddSeries();
                #region Axis
                Plot.Axis.X.Color = Brushes.Gray;
                Plot.Axis.Y.Color = Brushes.Gray;
                Plot.Axis.X.Thickness = 1;
                Plot.Axis.Y.Thickness = 1;
                Plot.Axis.X.Fonts.Color = Brushes.White;
                Plot.Axis.Y.Fonts.Color = Brushes.White;
                Plot.Axis.X.SubLineVisibility = Visibility.Hidden;
                Plot.Axis.Y.SubLineVisibility = Visibility.Hidden;
                Plot.Axis.Y.Visibility = Visibility.Visible;
                Plot.Axis.Y.Fonts.TextVisibility = Visibility.Visible;
                Plot.Axis.X.Fonts.TextVisibility = Visibility.Hidden;
                // 設定X軸長度範圍-Datamax~0，並且帶刻度為5
                Plot.Axis.X.Set(0, -datamax, 5);
                // 設定Y軸範圍-10~10，帶入刻度為2
                Plot.Axis.Y.Set(10, -10, 2);
                #endregion

                #region Series
                Plot.Series[0].Points.Color = Brushes.DarkRed;
                Plot.Series[0].Points.Thickness = 5;
                Plot.Series[0].Points.Visibility = Visibility.Hidden;
                Plot.Series[0].Lines.Color = Brushes.Red;
                Plot.Series[0].Lines.Thickness = 2;
                Plot.Series[0].Fonts.LabelContain = FontProperties.LabelContains.Y;
                Plot.Series[0].Fonts.VerticalAligment = VerticalAlignment.Top;
                Plot.Series[0].Fonts.Color = Brushes.White;
                #endregion
                Plot.RefreshAxis();

                StartButton.MouseEnter += StartButton_MouseEnter;
                StartButton.MouseLeave += StartButton_MouseLeave;
                IsPlotInit = true;
            }

            // Only the text before the first tab of the stored COM entry is shown as the port
            // name.
            if (settingClass.COMName.Object != null)
                ComName.Content = settingClass.COMName.Object.Split('\t')[0];
            else
                ComName.Content = "COM";
            Plot.RefreshAxis();
        }

        /// <summary>
        /// When running, the start button fades out fully. When idle, it rests at 0.7 opacity.
        /// </summary>
        private void StartButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StartButton.IsStart)
                Librarys.UIAnimation.DoubleAnimation(StartButton, TextBlock.OpacityProperty, 1, 0, new TimeSpan(0, 0, 0, 0, 500));
            else
                Librarys.UIAnimation.DoubleAnimation(StartButton, TextBlock.OpacityProperty, 1, 0.7, new TimeSpan(0, 0, 0, 0, 500));
        }

        private void StartButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (StartButton.IsStart)
                Librarys.UIAnimation.DoubleAnimation(StartButton, TextBlock.OpacityProperty, 0, 1, new TimeSpan(0, 0, 0, 0, 500));
            else
                Librarys.UIAnimation.DoubleAnimation(StartButton, TextBlock.OpacityProperty, 0.7, 1, new TimeSpan(0, 0, 0, 0, 500));
        }

        /// <summary>
        /// When the view unloads, readings are no longer drawn and the trace is emptied, so the
        /// plot starts fresh on return.
        /// </summary>
        private void StackPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            IfFocus = false;
            Plot.Series[0].Clear();
        }
        #endregion
        //======================================================================//
        #region User_Function

        public void MeasureCurrent()
        {
            // Marking the exchange unfinished before writing stops the next tick from sending over
            // a pending command.
            IsFinished = false;
            // Both buffers are cleared so leftover bytes from an earlier or abandoned reply are
            // not parsed with this one.
            RxBuffer.Clear();
            settingClass.serialPort.RxBuffer.Clear();

            // Set before the write so the reply is parsed as a current reading whenever it
            // arrives.
            RecievedCommandMode = CommandMode_t.Current;
            settingClass.serialPort.Write("AT+MEAS\r\n");
        }

        public void MeasureTemp()
        {
            IsFinished = false;
            RxBuffer.Clear();
            settingClass.serialPort.RxBuffer.Clear();

            RecievedCommandMode = CommandMode_t.Temp;
            settingClass.serialPort.Write("AT+TEMP\r\n");
        }
        public void Reset()
        {
            IsFinished = false;
            RxBuffer.Clear();
            settingClass.serialPort.RxBuffer.Clear();

            RecievedCommandMode = CommandMode_t.Reset;
            settingClass.serialPort.Write("AT+RST\r\n");
        }
        Mode_t _mode;
        /// <summary>
        /// The setter shows the opposite mode on ModeButton, which is the mode a click would switch
        /// to.
        /// </summary>
        Mode_t mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                if (mode == Mode_t.DC)
                    ModeButton.Content = "AC";
                else
                    ModeButton.Content = "DC";
            }
        }
        /// <summary>
        /// Asks the device to switch modes: AT+CURR,1 while in DC and AT+CURR,0 while in AC. The
        /// local mode flips only when the reply arrives in DataRecieved.
        /// </summary>
        public void Mode()
        {
            IsFinished = false;
            RxBuffer.Clear();
            settingClass.serialPort.RxBuffer.Clear();

            RecievedCommandMode = CommandMode_t.Mode;
            if (mode == Mode_t.DC)
            {
                settingClass.serialPort.Write("AT+CURR,1\r\n");
            }
            else
            {
                settingClass.serialPort.Write("AT+CURR,0\r\n");
            }
        }
        #endregion

        //======================================================================//
        #region Button_Function

        bool _enStart;
        /// <summary>
        /// Starts or stops the polling cycle and enables or disables the buttons that need it.
        /// </summary>
        public bool EnStart
        {
            get { return _enStart; }
            set
            {
                _enStart = value;
                if (_enStart)
                {
                    // Clearing the wait count and setting IsFinished lets the first tick send at
                    // once instead of waiting on a stale exchange.
                    waitCount = 0;
                    IsFinished = true;
                    CommandTimer.Start();
                    ResetButton.IsEnabled = true;
                    RecordButton.IsEnabled = true;
                    ModeButton.IsEnabled = true;
                    Librarys.UIAnimation.DoubleAnimation(innerGrid, TextBlock.OpacityProperty, 0.5, 1, new TimeSpan(0, 0, 0, 0, 500));
                }
                else
                {
                    // Stopping the timer does not cancel a reply already in flight.
                    CommandTimer.Stop();
                    ResetButton.IsEnabled = false;
                    RecordButton.IsEnabled = false;
                    ModeButton.IsEnabled = false;
                    // A reply that arrives after stopping matches no parse case, so it is not
                    // turned into a reading.
                    RecievedCommandMode = CommandMode_t.NaN;
                    Librarys.UIAnimation.DoubleAnimation(innerGrid, TextBlock.OpacityProperty, 1, 0.5, new TimeSpan(0, 0, 0, 0, 500));
                }
            }
        }
        /// <summary>
        /// Polling is toggled only with an open port. Otherwise the settings' connection-check
        /// timer is started, if it is not already running, and the start button is shown as
        /// started.
        /// </summary>
        private void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            // COM連線判別
            if (settingClass.serialPort.IsOpen)
            {
                EnStart = !EnStart;
                SerialErrText.Opacity=0;
                SerialErrText.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (!settingClass.COMConnectCheckTimer.IsEnabled)
                    settingClass.COMConnectCheckTimer.Start();
                StartButton.IsStart = true;
            }
        }
        /// <summary>
        /// The mode change is queued for the next tick. Polling then continues with Reset and
        /// Current.
        /// </summary>
        private void ModeButton_Click(object sender, RoutedEventArgs e)
        {
            TransmitCommandMode = CommandMode_t.Mode;
        }
        #endregion
        //======================================================================//
        #region Variable

        System.IO.StreamWriter fs;
        string FileName;

        SettingClass settingClass;
        /// <summary>
        /// True when no reply is pending and the CommandTimer may send the next command.
        /// </summary>
        bool IsFinished;  // 是否有獲取資料
        /// <summary>
        /// The last parsed current reading, held until the next temperature reply writes it to the
        /// log.
        /// </summary>
        SignedData signed;
        public enum CommandMode_t { Current, Temp, Reset, Mode, NaN };

        /// <summary>
        /// The last parsed temperature, NaN if the reply could not be parsed.
        /// </summary>
        double tempData;

        System.Windows.Threading.DispatcherTimer CommandTimer;
        /// <summary>
        /// True while the view is loaded. Readings are shown and plotted only then, though logging
        /// still happens.
        /// </summary>
        bool IfFocus;
        #endregion


    }
}
