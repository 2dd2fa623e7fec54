/*
 * Shows live current readings from a serial meter as a scrolling plot and a large numeric readout,
 * and can log them to a daily CSV file. ContinuousDataRecieved moves bytes from the shared serial
 * port queue until a newline completes a line. On the UI thread, ConvertData parses that line into
 * a SignedData, Display updates the plot and readout while the control is loaded, and a sample is
 * written to the file when RecordFlag is set. A 50 ms DispatcherTimer shows elapsed recording time
 * on the record button and sets RecordFlag again whenever more than RecordPeriod has passed, so
 * the log gets about one reading per period. The Reset button makes the next parsed reading the
 * zero reference for the ones after it.
 */
using MVVMGUITest.MVVM.Models;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using static TerminalCustomControl_Framework4.FontProperties;

namespace TerminalFramework4.Views
{
    /// <summary>
    /// A parsed meter reading: the AC/DC mode and a value in amps, where a NaN sign or value marks
    /// a line that could not be parsed.
    /// </summary>
    public class SignedData
    {
       public enum Sign_t
        {
            AC = 0,
            DC,
            NaN,
        }
        /// <summary>
        /// The defaults leave a parameterless instance as the "no reading" result that ConvertData
        /// returns on bad input.
        /// </summary>
        public Sign_t Sign = Sign_t.NaN;
        public double value=double.NaN;
        public SignedData(){}//for Default
        public SignedData(Sign_t sign,double value) 
        {
            Sign = sign;
            this.value = value;
        }
        /// <summary>
        /// Formats with three decimals for the log file, and shows NaN as "NaN". AC gets a "~"
        /// prefix and drops the sign, so AC 1.5 gives "~1.500". DC keeps its sign, so -0.25 gives
        /// "-0.250".
        /// </summary>
        public override string ToString()
        {
            switch(Sign)
            {
                case Sign_t.AC:
                    if(!double.IsNaN(value))
                        return "~"+Math.Abs(value).ToString("F3");
                    else return "NaN";
                case Sign_t.DC: 
                default:
                    if(!double.IsNaN(value))
                        return value.ToString("F3");
                    else return "NaN";
            }
        }
    }
    /// <summary>
    /// ContinuousView.xaml 的互動邏輯
    /// </summary>
    public partial class ContinuousView : UserControl
    {
        /// <summary>
        /// Raised on every start or stop of recording. The sender is the boxed new EnRecord value,
        /// not this control.
        /// </summary>
        public event EventHandler RecordFlagEvent;
        /// <summary>
        /// Sets both the plot's X range (-datamax to 0) and its point limit (datamax + 1 points).
        /// </summary>
        public static int datamax = 100;

        /// <summary>
        /// True only between Plot_Loaded and UserControl_Unloaded, so incoming data is drawn only
        /// while the view is shown, while recording goes on regardless.
        /// </summary>
        private bool isFocus = false;
        /// <summary>
        /// Opened by InitialRecordFile and closed when recording stops; it is null until the first
        /// recording starts.
        /// </summary>
        private StreamWriter fs;
        private string FileName;
        private SettingClass settingClass;

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            EnRecord = !EnRecord;
        }
        private bool _enRecord=false;
        /// <summary>
        /// Setting this starts or stops recording. Both paths reset the button look and raise
        /// RecordFlagEvent. While recording runs, the timer then replaces the button text with the
        /// elapsed time.
        /// </summary>
        private bool EnRecord
        {
            get { return _enRecord; }
            set
            {
                _enRecord = value;
                if (_enRecord)
                {
                    // stime drives the elapsed-time display and ptime the sampling period, so both
                    // restart from the same moment.
                    stime = DateTime.Now;
                    ptime = stime;
                    InitialRecordFile();
                    // A file that could not be opened has already turned recording off.
                    if (!_enRecord)
                        return;
                    // Set at once so the first complete line after starting is logged, without
                    // waiting a full RecordPeriod.
                    RecordFlag = true;
                    timer.Start();
                    
                    RecordButton.BorderOpacity = 0.6;
                    RecordButton.Content = "REC";
                    RecordButton.TextOpacity = 1;
                    this.RecordButton.Background = new SolidColorBrush(Color.FromArgb(255,190,14,14));

                    OnRecordFlagEvent();
                }
                else
                {
                    // Stopping the timer first keeps it from setting RecordFlag again after the
                    // file is closed.
                    timer.Stop();
                    RecordFlag = false;
                    if(fs!=null)
                        fs.Close();
                    
                    RecordButton.BorderOpacity = 0.6;
                    RecordButton.TextOpacity = 1;
                    RecordButton.Content = "REC";
                    this.RecordButton.Background = new SolidColorBrush(Color.FromArgb(255,190,14,14));
                    OnRecordFlagEvent();
                }
            }
        }
        /// <summary>
        /// Uses the EnRecord value read after any fallback, so listeners see false if the file
        /// could not be opened.
        /// </summary>
        protected void OnRecordFlagEvent()
        {
            if (RecordFlagEvent != null)
                RecordFlagEvent(this.EnRecord, new EventArgs());
        }
        /// <summary>
        /// Opens the day's CSV for appending. On failure it sets EnRecord to false, which closes
        /// the writer and resets the button before the error is shown.
        /// </summary>
        public void InitialRecordFile()
        {
            // The relative "Record" folder sits under the process's current directory and is the
            // fallback location.
            if (!Directory.Exists("Record"))
            {
                Directory.CreateDirectory("Record");
            }
            // The fallback is written back into settingClass, so later recordings also use
            // "Record" until the setting changes.
            if(!Directory.Exists(settingClass.RecordLocation))
            {
                MessageBox.Show("Record Location didn't Existed, File Will default Save at Local Record Folder.");
                settingClass.RecordLocation="Record";
            }
            // One file per calendar day, for example Continuous_2024-03-05.csv. Every session
            // started that day appends to it.
            FileName = "Continuous_" + DateTime.Today.ToString("yyyy-MM-dd") + ".csv";
            if (File.Exists(settingClass.RecordLocation + "\\" + FileName))
            {
                try
                {
                    fs = new StreamWriter(settingClass.RecordLocation + "\\" + FileName, true);
                    fs.AutoFlush = true;
                    // A blank line keeps a new session apart from earlier ones in a file that
                    // already exists.
                    fs.WriteLine();
                }
                catch (Exception ex)
                {
                    EnRecord = false;
                    MessageBox.Show(ex.ToString());
                }
            }
            else
            {
                try
                {
                    fs = new StreamWriter(settingClass.RecordLocation + "\\" + FileName, true);
                    fs.AutoFlush = true;
                    // A new file gets the column header once. AutoFlush puts each row on disk as
                    // soon as it is written.
                    fs.WriteLine("Time,Current(A)" );
                }
                catch (Exception ex)
                {
                    EnRecord = false;
                    MessageBox.Show(ex.ToString());
                }
            }
        }
        public event EventHandler SerialPortErrorExeption;
        protected void OnSerialPortErrorExeption()
        {
            if(SerialPortErrorExeption!=null)
                SerialPortErrorExeption(this,new EventArgs());
        }
        /// <summary>
        /// Holds the bytes of the line being built, separate from the serial port's own queue.
        /// </summary>
        private Queue<byte> RxBuffer = new Queue<byte>();
        public ContinuousView(SettingClass s)
        {
            InitializeComponent();
            settingClass = s;
            timer = new DispatcherTimer();
            // The 50 ms tick sets how finely the elapsed time and the record period are checked.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            timer.Tick += Timer_Tick;
            MainTitle.SetBinding(TextBlock.TextProperty, settingClass.language.Continuous_MainTitle.Binding);
            ResetButton.SetBinding(Button.ContentProperty,settingClass.language.Continuous_button_Reset.Binding);
        }
        /// <summary>
        /// Handles at most one complete line per call and returns right after its newline. Bytes
        /// after it stay in the serial port queue for the next call, and a partial line stays in
        /// RxBuffer.
        /// </summary>
        public void ContinuousDataRecieved()
        {
            // Keeps the connection-check timer running while data arrives.
            if(!settingClass.COMConnectCheckTimer.IsEnabled)
                settingClass.COMConnectCheckTimer.Start();
            while (settingClass.serialPort.RecievedFlag)
            {
                byte rxbyte;
                rxbyte = settingClass.serialPort.RxBuffer.Dequeue();
                RxBuffer.Enqueue(rxbyte);

                if (rxbyte == '\n')
                {//Data Recieved is over
                    // Invoke is synchronous, so the lambda reads RxBuffer before the Clear below
                    // runs. The plot, the labels and the MessageBox all need the UI thread.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                        new Action(
                                () =>
                                {
                                    SignedData signedData = ConvertData(Encoding.ASCII.GetString(RxBuffer.ToArray()));
                                    if (isFocus)
                                        Display(signedData);
                                    // RecordFlag is cleared after the write, so the timer must
                                    // raise it again before the next row is logged.
                                    if (RecordFlag)
                                    {
                                        try
                                        {
                                            fs.WriteLine(DateTime.Now.ToString("yyy/MM/dd HH:mm:ss.ff") + "," + signedData.ToString());
                                        }
                                        catch (Exception exp)
                                        {
                                            // A failed write ends recording and says why.
                                            EnRecord = false;
                                            MessageBox.Show(exp.ToString());
                                        }
                                        RecordFlag = false;
                                    }
                                }
                            )
                        );
                    //cleat Buffer for next data
                    RxBuffer.Clear();
                    return;
                }
            }
        }
        /// <summary>
        /// Expects exactly 8 characters including the line ending, for example "~1.234\r\n" or
        /// "+01234\r\n". Any other length, or text that fails to parse, gives a NaN SignedData,
        /// which Display ignores.
        /// </summary>
        private SignedData ConvertData(string s)
        {
            double value = 0;
            double unit = 1;
            if (s.Length != 8)
            {
                return new SignedData();
            }
            // A reading without a decimal point is taken as thousandths: "+01234" gives 1234 /
            // 1000 = 1.234.
            if (!s.Contains('.'))
                unit = 1000;
            string temps = s.Replace("\r", "").Replace("\n", "");
            try
            {
                if (temps.First() == '~')
                {//AC
                    temps = temps.Replace("~", "");
                    value = Convert.ToDouble(temps)/unit;
                    // Reset is consumed by the first reading of either mode. AC stores the
                    // magnitude, and DC stores the signed value.
                    if (ResetFlag)
                    {
                        ResetFlag = false;
                        ResetValue = Math.Abs(value);
                    }
                    // AC results are clamped at zero. With ResetValue 0.5, a reading of 0.3 gives
                    // -0.2, which shows as 0.
                    double _tmep = Math.Round(value - ResetValue, 3);
                    if (_tmep < 0)
                        _tmep = 0;
                    return new SignedData(SignedData.Sign_t.AC, _tmep);
                }
                else
                {//DC
                    temps.Replace("+", "");
                    value = Convert.ToDouble(temps)/unit;
                    if (ResetFlag)
                    {
                        ResetFlag = false;
                        ResetValue = value;
                    }
                    // DC keeps negative offsets: with ResetValue 1.0, a reading of 0.75 gives
                    // -0.25.
                    return new SignedData(SignedData.Sign_t.DC, Math.Round(value - ResetValue, 3));
                }
            }
            catch (Exception)
            {
            }
            return new SignedData();
        }
        /// <summary>
        /// Shifts every plotted point one step left and adds the new value at X = 0, then picks a Y
        /// scale and updates the readout.
        /// </summary>
        public void Display(SignedData signedData)
        {
            switch (signedData.Sign)
            {
                case SignedData.Sign_t.AC:
                    ModeText.Content = "AC";
                    break;
                case SignedData.Sign_t.DC:
                    ModeText.Content = "DC";
                    break;
                // An unparsed reading leaves the plot, the mode label and the value unchanged.
                case SignedData.Sign_t.NaN:
                    return;
            }
            double currentvalue = signedData.value;
            // Works on a snapshot array because the list is changed inside the loop. Each node is
            // replaced by a copy with X minus 1, found by value, which relies on each point having
            // a distinct X.
            foreach (Point point in this.Plot.Series[0].Datas.ToArray())
            {
                this.Plot.Series[0].Datas.AddAfter(this.Plot.Series[0].Datas.Find(point), new Point(point.X - 1, point.Y));
                this.Plot.Series[0].Datas.Remove(Plot.Series[0].Datas.Find(point));
            }
            // The new point lands at X = 0, so after the shift the oldest point is first in the
            // list.
            this.Plot.Series[0].Add(0, currentvalue);
            // Drops the oldest point once there are more than datamax + 1 points, which keeps X
            // within -datamax to 0.
            if (this.Plot.Series[0].Datas.Count > Math.Abs(datamax) + 1)
                this.Plot.Series[0].Datas.RemoveFirst();
            // A value outside the current axis widens it symmetrically. For 12.3, the limit is
            // round(14.3) = 14, with ticks every 2.8.
            if (currentvalue > this.Plot.Axis.Y.Maximum || currentvalue < this.Plot.Axis.Y.Minimum)
            {
                double tempss = Math.Round(Math.Abs(currentvalue) + 2.0);
                this.Plot.Axis.Y.Set(tempss, -tempss, tempss / 5);
                this.Plot.RefreshAxis();
            }
            Point[] pointsArray = this.Plot.Series[0].Datas.ToArray();
            // Scans every kept point, so the scale shrinks again only after large values have
            // scrolled off.
            double Biggest = double.MinValue;
            foreach (Point point in pointsArray)
            {
                if (Math.Abs(point.Y) > Biggest)
                    Biggest = Math.Abs(point.Y);
            }
            // Picks the smallest fixed range of ±0.5, 1, 2, 5 or 10 that holds every point. When
            // all points are 10 or more, the range set above stays.
            if (Biggest < 0.5)
            {
                this.Plot.Axis.Y.Set(0.50, -0.5, 0.10);
                this.Plot.RefreshAxis();
            }
            else if (Biggest < 1.0)
            {
                this.Plot.Axis.Y.Set(1.0, -1, 0.20);
                this.Plot.RefreshAxis();
            }
            else if (Biggest < 2.0)
            {
                this.Plot.Axis.Y.Set(2.0, -2, 0.4);
                this.Plot.RefreshAxis();
            }
            else if (Biggest < 5)
            {
                this.Plot.Axis.Y.Set(5, -5, 1);
                this.Plot.RefreshAxis();
            }
            else if (Biggest < 10)
            {
                this.Plot.Axis.Y.Set(10, -10, 2);
                this.Plot.RefreshAxis();
            }
            // The sign goes in its own label so the number keeps its width. For example, -3.5
            // shows as "-" and "3.500".
            if (currentvalue < 0)
            {
                currentvalue = Math.Abs(currentvalue);
                SignText.Text = "-";
            }
            else
            {
                SignText.Text = "";
            }
            // Fewer decimals as the magnitude grows: 3.5 gives "3.500", 42.1 gives "42.10" and
            // 123.45 gives "123.5".
            if (currentvalue < 10)
                Value.Text = currentvalue.ToString("F3");
            else if (currentvalue < 100)
                Value.Text = currentvalue.ToString("F2");
            else
                Value.Text = currentvalue.ToString("F1");
        }
        private DateTime stime;
        private DispatcherTimer timer;
        private DateTime ptime;
        TimeSpan span;
        /// <summary>
        /// Means that one reading is due in the log. It is set when recording starts and on each
        /// elapsed period, and cleared after each write.
        /// </summary>
        private bool RecordFlag = false;
        private bool IsPlotInit = false;
        /// <summary>
        /// Set by the Reset button and cleared by the next reading that parses. ResetValue then
        /// stays as the offset taken off later readings.
        /// </summary>
        private bool ResetFlag = false;
        private double ResetValue = 0;
        /// <summary>
        /// Shows the time since recording started, adding days once a day has passed, for example
        /// "01.02:03:04".
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            TimeSpan time = DateTime.Now - stime;
            if(time.Days>0)
                RecordButton.Content = time.ToString("dd\\.hh\\:mm\\:ss");
            else
                RecordButton.Content = time.ToString("hh\\:mm\\:ss");
            span = DateTime.Now - ptime;
            // The check is made only every 50 ms, so a row can come up to one tick plus the wait
            // for the next line after the period.
            if (span > settingClass.RecordPeriod)
            {
                RecordFlag = true;
                ptime = DateTime.Now;
            }
        }

        /// <summary>
        /// Runs on each load. It marks the view as visible and shows the first tab-separated field
        /// of the COM name.
        /// </summary>
        private void Plot_Loaded(object sender, RoutedEventArgs e)
        {
            isFocus = true;
            // The series and axis styling are set only once, because AddSeries would otherwise add
            // another series each time the control reloads.
            if (!IsPlotInit)
            {
                Plot.AddSeries();
                Plot.Axis.X.Color =Brushes.Gray;
                Plot.Axis.Y.Color = Brushes.Gray;
                Plot.Axis.X.Thickness = 1;
                Plot.Axis.Y.Thickness = 1;
                Plot.Axis.X.Fonts.Color = Brushes.White;
                Plot.Axis.Y.Fonts.Color = Brushes.White;
                Plot.Axis.X.SubLineVisibility=Visibility.Hidden;
                Plot.Axis.Y.SubLineVisibility = Visibility.Hidden;
                Plot.Axis.Y.Visibility = Visibility.Visible;
                Plot.Axis.Y.Fonts.TextVisibility = Visibility.Visible;
                Plot.Axis.X.Fonts.TextVisibility = Visibility.Hidden;
                Plot.Axis.X.Set(0, -datamax, 5);
                Plot.Axis.Y.Set(10, -10, 2);
                Plot.Series[0].Points.Color =Brushes.DarkRed;
                Plot.Series[0].Points.Thickness = 5;
                Plot.Series[0].Points.Visibility =Visibility.Hidden;
                Plot.Series[0].Lines.Color =Brushes.Red;
                Plot.Series[0].Lines.Thickness = 2;
                Plot.Series[0].Fonts.LabelContain = LabelContains.Value;
                Plot.Series[0].Fonts.VerticalAligment = VerticalAlignment.Top;
                Plot.Series[0].Fonts.Color = Brushes.White;
                Plot.RefreshAxis();
                IsPlotInit = true;
            }
            if (settingClass.COMName.Object != null)
                ComName.Content = settingClass.COMName.Object.Split('\t')[0];
            else
                ComName.Content = "COM";
            Plot.RefreshAxis();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetFlag = true;
        }

        /// <summary>
        /// Clearing the series means that a reloaded view starts plotting from an empty chart.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isFocus = false;
            Plot.Series[0].Clear();
        }
    }
}
