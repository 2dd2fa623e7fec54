/*
 * Backs the main window: at startup it loads the settings and language pack, then runs a 1 ms
 * DispatcherTimer that walks every serial port through four passes (silent listening, an AT query,
 * Modbus address probing from 1 to 20, then from 20 to 255). The first port that returns any byte
 * is kept, and the matching view opens with the port's data sent to it. The fields comnames,
 * comIndex, WaitCount, IfFinished, COMCheckFinished, AddressIndex and detectMode hold the
 * detection state; the retry command and the one-second connection watch reset them together
 * before starting detection again. Menu commands switch CurrentView and point the port's data
 * callback at the chosen view.
 */
using MVVMGUITest.Core;
using MVVMGUITest.MVVM.Models;
using MVVMGUITest.Librarys;
using System;
using System.Collections.Generic;
using System.Linq;
using TerminalFramework4.Views;
using System.IO.Ports;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using TerminalFramework4.UIElement;
using TerminalCustomControl_Framework4.Librarys;

namespace TerminalFramework4.ViewModels
{
    /// <summary>
    /// Close is an Action set from outside; CloseWindowsCommand invokes it only when it is not
    /// null.
    /// </summary>
    class MainViewModel : INotifyPropertyChanged,ICloseWindows
    {
        /// <summary>
        /// Created in the constructor after the language pack loads; its labels are written
        /// directly, so the SettingView language handler rewrites them.
        /// </summary>
        public COMDetectView COMdetectView { get; set; }
        object _COMdetectMask;
        /// <summary>
        /// Holds the same COMDetectView instance as content for the overlay area; setting it raises
        /// a change for this property only.
        /// </summary>
        public object COMdetectMask
        {
            get { return _COMdetectMask; }
            set
            {
                _COMdetectMask = value;
                OnPropertyChanged("COMdetectMask");
            }
        }
        Visibility _LoadSpinnerVisibility;
        /// <summary>
        /// The retry command and the connection dialog set this Visible; the failure branch of the
        /// tick collapses it.
        /// </summary>
        public Visibility LoadSpinnerVisibility
        {
            get { return _LoadSpinnerVisibility; }
            set
            {
                _LoadSpinnerVisibility = value;
                OnPropertyChanged("LoadSpinnerVisibility");
            }
        }
        /*--------------------------------------------------------------------------------------------
        * User Define Values
        * --------------------------------------------------------------------------------------------*/
        #region User Defined Value
        bool _MenuButtonIsEnabled = true;
        /// <summary>
        /// Cleared while an AT or Modbus run is started (by the Start button handlers and by AT
        /// detection success), and set again when the run stops or the AT view reports a serial
        /// error.
        /// </summary>
        public bool MenuButtonIsEnabled
        {
            get { return _MenuButtonIsEnabled; }
            set
            {
                _MenuButtonIsEnabled = value;
                OnPropertyChanged("MenuButtonIsEnabled");
            }
        }
        bool _ContinuousIsChecked = true;
        /// <summary>
        /// Passing an empty name raises PropertyChanged, which WPF treats as a change to every
        /// property of this object, so each bound value is read again; the other setters in this
        /// region that pass "" do the same.
        /// </summary>
        public bool ContinuousIsChecked
        {
            get { return _ContinuousIsChecked; }
            set
            {
                _ContinuousIsChecked = value;
                OnPropertyChanged("");
            }
        }

        bool _ATIsChecked = false;
        /// <summary>
        /// Each menu command and each detection success sets exactly one of the four *IsChecked
        /// flags true and the rest false.
        /// </summary>
        public bool ATIsChecked
        {
            get { return _ATIsChecked; }
            set
            {
                _ATIsChecked = value;
                OnPropertyChanged("");
            }
        }
        bool _ModbusIsChecked = false;
        public bool ModbusIsChecked
        {
            get { return _ModbusIsChecked; }
            set
            {
                _ModbusIsChecked = value;
                OnPropertyChanged("");
            }
        }
        bool _SettingIsChecked = false;
        public bool SettingIsChecked
        {
            get { return _SettingIsChecked; }
            set
            {
                _SettingIsChecked = value;
                OnPropertyChanged("");
            }
        }
        bool _IsEnabled_Continuouis = true;
        /// <summary>
        /// The views' RecordFlagEvent handlers switch the IsEnabled* flags: while one view reports
        /// true, the other two mode buttons are disabled. IsEnabledSetting is not changed by those
        /// handlers.
        /// </summary>
        public bool IsEnabled_Continuouis
        {
            get { return _IsEnabled_Continuouis; }
            set
            {
                _IsEnabled_Continuouis = value;
                OnPropertyChanged("");
            }
        }
        bool _IsEnabledAT = true;
        public bool IsEnabledAT
        {
            get { return _IsEnabledAT; }
            set
            {
                _IsEnabledAT = value;
                OnPropertyChanged("");
            }
        }

        bool _IsEnabledModbus = true;
        public bool IsEnabledModbus
        {
            get { return _IsEnabledModbus; }
            set
            {
                _IsEnabledModbus = value;
                OnPropertyChanged("");
            }
        }
        bool _IsEnabledSetting = true;
        public bool IsEnabledSetting
        {
            get { return _IsEnabledSetting; }
            set
            {
                _IsEnabledSetting = value;
                OnPropertyChanged("");
            }
        }

        Visibility _RecordSign_ContinuousVisibility = Visibility.Collapsed;
        /// <summary>
        /// After any RecordFlagEvent handler runs, at most one RecordSign_* value is Visible,
        /// belonging to the view that reported true.
        /// </summary>
        public Visibility RecordSign_Continuous_Visibility
        {
            get { return _RecordSign_ContinuousVisibility; }
            set
            {
                _RecordSign_ContinuousVisibility = value;
                OnPropertyChanged("");
            }
        }
        Visibility _RecordSign_AT_Visibility = Visibility.Collapsed;
        public Visibility RecordSign_AT_Visibility
        {
            get { return _RecordSign_AT_Visibility; }
            set
            {
                _RecordSign_AT_Visibility = value;
                OnPropertyChanged("");
            }
        }
        Visibility _RecordSign_Modbus_Visibility = Visibility.Collapsed;
        public Visibility RecordSign_Modbus_Visibility
        {
            get { return _RecordSign_Modbus_Visibility; }
            set
            {
                _RecordSign_Modbus_Visibility = value;
                OnPropertyChanged("");
            }
        }

        /// <summary>
        /// The content properties read the current language pack on every get, so the UI shows new
        /// text only after a change is raised, as the constructor's language handlers do.
        /// </summary>
        public string MainTitle
        {
            get
            {
                return setting.language.MainWindow_MainTitle.Object;
            }
        }
        public string ContinuousContent
        {
            get
            {
                return setting.language.MainWindow_button_Continuous.Object;
            }
        }
        public string ATContent
        {
            get
            {
                return setting.language.MainWindow_button_ATCommand.Object;
            }
        }
        public string ModbusContent
        {
            get
            {
                return setting.language.MainWindow_button_Modbus.Object;
            }
        }
        public string SettingContent
        {
            get
            {
                return setting.language.MainWindow_button_Setting.Object;
            }
        }
        public string WebContent
        {
            get
            {
                return setting.language.MainWindow_button_Web.Object;
            }
        }
        public string GuideContent
        {
            get
            {
                return setting.language.MainWindow_button_Guide.Object;

            }
        }

        #endregion


        /*--------------------------------------------------------------------------------------------
         * COM Detection
         * --------------------------------------------------------------------------------------------*/
        #region COMDetection
        string[] comnames;
        /// <summary>
        /// Index into comnames of the port being probed; reaching comnames.Length ends the current
        /// pass.
        /// </summary>
        int comIndex = 0;
        /// <summary>
        /// Ticks spent on the currently open port. The Continuous and AT passes give up once it
        /// passes 20; the Modbus passes start writing once it passes 10.
        /// </summary>
        int WaitCount = 0;
        /// <summary>
        /// Set by ComCheckDataRecieved when a probed port sends any byte; the waiting branch of the
        /// tick reads it to accept that port.
        /// </summary>
        bool IfFinished = false;

        /// <summary>
        /// The tick moves this from Continuous to AT, to ModBusLowAddress, to ModBusHighAddress and
        /// then to NaN. The retry command and the connection dialog set it back to Continuous.
        /// </summary>
        public DetectMode_t detectMode = DetectMode_t.Continuous;
        public enum DetectMode_t
        {
            Initializing,
            Continuous,
            AT,
            ModBusLowAddress,
            ModBusHighAddress,
            NaN
        }

        /// <summary>
        /// Drives the detection state machine. It is created with a 1 ms interval, so each tick
        /// performs one small step.
        /// </summary>
        DispatcherTimer COMDetectTimer;
        /// <summary>
        /// True when no port is being probed, so the next tick opens comnames[comIndex]. False
        /// while the open port waits for an answer.
        /// </summary>
        bool COMCheckFinished = true;

        /// <summary>
        /// Text shown in the overlay: the pass name plus the port name, empty between passes, or
        /// the language pack's failure text.
        /// </summary>
        string _COMDetectDiscription = "Initializing";
        public string COMDetectDiscription
        {
            get { return _COMDetectDiscription; }
            set
            {
                _COMDetectDiscription = value;
                OnPropertyChanged("COMDetectDiscription");
            }
        }

        /// <summary>
        /// Passed to BaseSerialPort.Initial for every probed port. The loop body ends with break,
        /// so it runs at most once: one dequeued byte is enough to mark success, and the local
        /// queue is emptied at once. When RecievedFlag is false, nothing changes.
        /// </summary>
        public void ComCheckDataRecieved()
        {
            while (setting.serialPort.RecievedFlag)
            {
                byte dat = setting.serialPort.RxBuffer.Dequeue();
                RxBuffer.Enqueue(dat);
                IfFinished = true;
                RxBuffer.Clear();
                break;
            }
        }
        /// <summary>
        /// Next address byte to send in a Modbus pass: 1 to 20 in the low pass, 20 to 255 in the
        /// high pass.
        /// </summary>
        int AddressIndex = 1;
        /// <summary>
        /// Scratch queue for ComCheckDataRecieved. It never keeps a byte, because it is cleared
        /// right after the enqueue.
        /// </summary>
        Queue<byte> RxBuffer = new Queue<byte>();
        /// <summary>
        /// Performs one detection step per tick. Every pass has the same shape: when
        /// COMCheckFinished is true, close any open port, create a new BaseSerialPort on
        /// comnames[comIndex] and mark it busy (or skip the port if Initial fails), and switch to
        /// the next pass once the list is used up. While the port is busy, probe and count ticks,
        /// then either accept the port or move on.
        /// </summary>
        private void COMDetectTimer_Tick(object sender, EventArgs e)
        {
            switch (detectMode)
            {
                // The Continuous pass sends nothing and only listens for a device that reports on
                // its own.
                case DetectMode_t.Continuous:
                    if (COMCheckFinished)
                    {
                        // With an empty port list this test fails at once, so each pass advances
                        // on its first tick and the failure branch is reached within a few ticks.
                        if (comIndex <= comnames.Length - 1)
                        {
                            if (setting.serialPort != null)
                            {
                                if (setting.serialPort.IsOpen)
                                {
                                    setting.serialPort.Close();
                                }
                            }
                            // A new port object is made for each attempt; the previous one is only
                            // closed.
                            setting.serialPort = new BaseSerialPort();
                            Action act = ComCheckDataRecieved;
                            // When Initial returns false, comIndex advances and the next tick
                            // tries the following port without any waiting.
                            if (setting.serialPort.Initial(comnames[comIndex], act))
                            {
                                COMDetectDiscription = "Continuous Check -" + comnames[comIndex];
                                COMCheckFinished = false;
                            }
                            else
                            {
                                comIndex++;
                            }
                        }
                        else
                        {
                            // Every port has been tried silently, so the AT pass starts again from
                            // the first port.
                            detectMode = DetectMode_t.AT;
                            comIndex = 0;
                            COMDetectDiscription = "";
                        }
                    }
                    else
                    {
                        // A byte that arrived during the wait accepts this port and opens the
                        // continuous view.
                        if (IfFinished)
                        {
                            // Stopping the timer ends detection, but the rest of this block still
                            // runs once for the current tick.
                            COMDetectTimer.Stop();
                            ComCheckFinished();
                            CurrentView = null;
                            InitContinuousView();
                            ContinuousIsChecked = true;
                            ATIsChecked = false;
                            ModbusIsChecked = false;
                            SettingIsChecked = false;
                            // From here on, incoming data goes to the continuous view's handler
                            // through SetFunc instead of to ComCheckDataRecieved.
                            setting.serialPort.SetFunc(ContinuousView.ContinuousDataRecieved);
                            CurrentView = ContinuousView;
                        }
                        // WaitCount is checked before it is incremented. A silent port is dropped
                        // on the tick where WaitCount is 21; the increment below then leaves it at
                        // 1, so the next port counts from 1.
                        if (WaitCount > 20)
                        {
                            COMCheckFinished = true;
                            WaitCount = 0;
                            comIndex++;
                        }
                        WaitCount++;
                    }
                    break;
                // The AT pass actively queries each port in turn.
                case DetectMode_t.AT:
                    if (COMCheckFinished)
                    {
                        if (comIndex <= comnames.Length - 1)
                        {
                            if (setting.serialPort != null)
                            {
                                if (setting.serialPort.IsOpen)
                                {
                                    setting.serialPort.Close();
                                }
                            }
                            setting.serialPort = new BaseSerialPort();
                            Action act = ComCheckDataRecieved;
                            if (setting.serialPort.Initial(comnames[comIndex], act))
                            {
                                COMDetectDiscription = "AT Command Check -" + comnames[comIndex];
                                COMCheckFinished = false;
                            }
                            else
                            {
                                comIndex++;
                            }
                        }
                        else
                        {
                            // The Modbus passes follow once every port has had the AT query.
                            detectMode = DetectMode_t.ModBusLowAddress;
                            comIndex = 0;
                            COMDetectDiscription = "";
                        }
                    }
                    else
                    {
                        // The query is sent on every waiting tick, so a silent port receives it
                        // about twenty times before it is dropped.
                        setting.serialPort.Write("AT+MEAS\r\n");
                        if (IfFinished)
                        {
                            COMDetectTimer.Stop();
                            ComCheckFinished();
                            CurrentView = null;
                            InitATView();
                            // The AT view's handler takes over the port data before the view is
                            // shown.
                            setting.serialPort.SetFunc(ATCommandView.DataRecieved);
                            ContinuousIsChecked = false;
                            ATIsChecked = true;
                            ModbusIsChecked = false;
                            SettingIsChecked = false;
                            CurrentView = ATCommandView;
                            // The AT view opens already started: EnStart and IsStart are set, the
                            // menu is locked, and the Start button's opacity is animated from 1 to
                            // 0 over 500 ms.
                            ATCommandView.EnStart = true;
                            ATCommandView.StartButton.IsStart = true;
                            MenuButtonIsEnabled = false;
                            UIAnimation.DoubleAnimation(ATCommandView.StartButton, System.Windows.UIElement.OpacityProperty, 1, 0, new TimeSpan(0, 0, 0, 0, 500));
                        }
                        if (WaitCount > 20)
                        {
                            COMCheckFinished = true;
                            WaitCount = 0;
                            comIndex++;
                        }
                        WaitCount++;
                    }
                    break;
                case DetectMode_t.ModBusLowAddress:
                case DetectMode_t.ModBusHighAddress:
                    // Both Modbus passes share this code. detectMode selects the status text, the
                    // address range, and what happens when the port list is used up.
                    if (COMCheckFinished)
                    {
                        if (comIndex <= comnames.Length - 1)
                        {
                            if (setting.serialPort != null)
                            {
                                if (setting.serialPort.IsOpen)
                                {
                                    setting.serialPort.Close();
                                }
                            }
                            setting.serialPort = new BaseSerialPort();
                            Action act = ComCheckDataRecieved;
                            if (setting.serialPort.Initial(comnames[comIndex], act))
                            {
                                if (detectMode == DetectMode_t.ModBusLowAddress)
                                {
                                    COMDetectDiscription = "ModBus Check - " + comnames[comIndex];
                                }
                                else
                                {
                                    COMDetectDiscription = "Final Check - " + comnames[comIndex];
                                }
                                COMCheckFinished = false;
                            }
                            else
                            {
                                comIndex++;
                            }
                        }
                        else
                        {
                            // After the low pass, the high pass starts at address 20 (0x14), the
                            // top of the low range. After the high pass, NaN sends the next tick
                            // to the failure branch.
                            if (detectMode == DetectMode_t.ModBusLowAddress)
                            {
                                AddressIndex = 20;
                                detectMode = DetectMode_t.ModBusHighAddress;
                            }
                            else
                            {
                                detectMode = DetectMode_t.NaN;
                            }
                            comIndex = 0;
                            COMDetectDiscription = "";
                        }
                    }
                    else
                    {
                        // An answer in either Modbus pass opens the Modbus view. In the high pass
                        // only addresses from 20 upward are sent, so the 14H warning is shown as
                        // well.
                        if (IfFinished)
                        {
                            COMDetectTimer.Stop();
                            // ComCheckFinished reads setting.serialPort, so it runs while the
                            // accepted port is still the current one.
                            ComCheckFinished();
                            CurrentView = null;
                            InitModbusView();
                            setting.serialPort.SetFunc(ModbusView.ModbusDataRecieved);
                            ContinuousIsChecked = false;
                            ATIsChecked = false;
                            ModbusIsChecked = true;
                            SettingIsChecked = false;
                            CurrentView = ModbusView;
                            COMDetectDiscription = "";
                            if (detectMode == DetectMode_t.ModBusHighAddress)
                            {
                                System.Windows.MessageBox.Show("Detected the Senser's Address over (14H).\n" +
                                               "this Program only support Address to (14H).Please Change the Address lower than (14H).");
                            }
                        }
                        if (detectMode == DetectMode_t.ModBusLowAddress)
                        {
                            // The range check comes before the send. After address 20 is written
                            // AddressIndex is 21, so the next tick resets it to 1 and moves to the
                            // next port without writing.
                            if (AddressIndex > 20)
                            {
                                AddressIndex = 1;
                                COMCheckFinished = true;
                                WaitCount = 0;
                                comIndex++;
                            }
                            // Nothing is written until WaitCount passes 10. After that, one
                            // single-byte address goes out per tick, so a silent port in the low
                            // pass receives addresses 1 through 20 in order.
                            if (WaitCount > 10)
                            {
                                byte[] dat = { (byte)AddressIndex };
                                setting.serialPort.Write(dat);
                                AddressIndex++;
                            }
                        }
                        else
                        {
                            // Once 255 has been written AddressIndex is 256, so it resets to 20
                            // before any send; the cast to byte therefore only ever sees 20 to
                            // 255.
                            if (AddressIndex > 0xFF)
                            {
                                AddressIndex = 20;
                                COMCheckFinished = true;
                                WaitCount = 0;
                                comIndex++;
                            }
                            if (WaitCount > 10)
                            {
                                byte[] dat = { (byte)AddressIndex };
                                setting.serialPort.Write(dat);
                                AddressIndex++;
                            }
                        }
                        WaitCount++;
                    }
                    break;

                // Reached once the high Modbus pass has covered every port (NaN). Detection stops,
                // the last probed port is closed, and the retry button and failure text replace
                // the spinner.
                default:
                    COMDetectTimer.Stop();
                    // Close does nothing on a port that is not open.
                    setting.serialPort?.Close();
                    RetryButtonVisibility = Visibility.Visible;
                    COMDetectDiscription = setting.language.MainWindow_COMDectection_FailDiscription.Object;
                    LoadSpinnerVisibility = Visibility.Collapsed;
                    break;
            }

        }
        public RelayCommand CloseWindowsCommand { get; set; }
        public Action Close { get; set; }
        /// <summary>
        /// Restarts detection after the failure branch has shown the retry button.
        /// </summary>
        public RelayCommand COMConectRetryButtonRelayCommand { get; set; }
        bool _RetryButtonIsEnabled = false;
        public bool RetryButtonIsEnabled
        {
            get { return _RetryButtonIsEnabled; }
            set
            {
                _RetryButtonIsEnabled = value;
                OnPropertyChanged("RetryButtonIsEnabled");
            }
        }
        /// <summary>
        /// Collapsed until every pass has failed; the retry command and the connection dialog
        /// collapse it again.
        /// </summary>
        Visibility _retrybuttonVisibility = Visibility.Collapsed;
        public Visibility RetryButtonVisibility
        {
            get { return _retrybuttonVisibility; }
            set
            {
                _retrybuttonVisibility = value;
                OnPropertyChanged("RetryButtonVisibility");
            }
        }
        /// <summary>
        /// Keeps the main area locked while detection runs. ComCheckFinished and the Skip button
        /// set it true; after a failure it stays false.
        /// </summary>
        bool _MainBorderIsEnabled = false;
        public bool MainBorderIsEnabled
        {
            get { return _MainBorderIsEnabled; }
            set
            {
                _MainBorderIsEnabled = value;
                OnPropertyChanged("MainBorderIsEnabled");
            }
        }
        /// <summary>
        /// Common success step for all three accepting branches: it stores the port name in the
        /// settings, hides the overlay grid, unlocks the main area and starts the one-second
        /// connection watch.
        /// </summary>
        public void ComCheckFinished()
        {
            setting.COMName.Object = setting.serialPort.PortName;
            COMdetectView.COMDetectGrid.Visibility = Visibility.Collapsed;
            MainBorderIsEnabled = true;
            setting.COMConnectCheckTimer.Start();
        }
        #endregion

        /*--------------------------------------------------------------------------------
         * Views
         * -------------------------------------------------------------------------------*/
        #region Views
        public RelayCommand ContinuousViewCommand { get; set; }
        public RelayCommand ATViewCommand { get; set; }
        public RelayCommand ModbusViewCommand { get; set; }
        public RelayCommand SettingViewCommand { get; set; }
        public RelayCommand GuideCommand { get; set; }
        public ContinuousView ContinuousView { get; set; }
        public SettingView SettingView { get; set; }
        public ATCommandView ATCommandView { get; set; }
        public ModbusView ModbusView { get; set; }

        public string COMDectionTitleContent
        {
            get { return setting.language.MainWindow_COMDectection_MainTitle.Object; }
        }

        object _currentView;
        /// <summary>
        /// The detection code sets this to null before assigning the new view, so two change
        /// notifications are raised.
        /// </summary>
        public object CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }
        /// <summary>
        /// Builds the AT view once and wires it up. Start clicks toggle the menu, serial errors
        /// restart the connection watch, and RecordFlagEvent (with the bool carried in sender)
        /// locks the other mode buttons while it is true. Later calls do nothing, so handlers are
        /// never attached twice.
        /// </summary>
        public void InitATView()
        {
            if (ATCommandView == null)
            {
                ATCommandView = new ATCommandView(setting);
                ATCommandView.StartButton.Click += StartButton_Click;
                ATCommandView.SerialPortErrorExeption += ATCommandView_SerialPortErrorExeption;
                ATCommandView.RecordFlagEvent += delegate (object sender, EventArgs e)
                {
                    if ((bool)sender)
                    {
                        IsEnabledModbus = false;
                        IsEnabledAT = true;
                        IsEnabled_Continuouis = false;
                        RecordSign_Continuous_Visibility = Visibility.Collapsed;
                        RecordSign_AT_Visibility = Visibility.Visible;
                        RecordSign_Modbus_Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        IsEnabledModbus = true;
                        IsEnabledAT = true;
                        IsEnabled_Continuouis = true;
                        RecordSign_Continuous_Visibility = Visibility.Collapsed;
                        RecordSign_AT_Visibility = Visibility.Collapsed;
                        RecordSign_Modbus_Visibility = Visibility.Collapsed;
                    }
                };
            }
        }
        /// <summary>
        /// Same one-time wiring for the Modbus view; while it reports true, only the Modbus mode
        /// button stays enabled.
        /// </summary>
        public void InitModbusView()
        {
            if (ModbusView == null)
            {
                ModbusView = new ModbusView(setting);
                ModbusView.StartButton.Click += StartButton_Click1;
                ModbusView.SerialPortErrorExeption += ModbusView_SerialPortErrorExeption;
                ModbusView.RecordFlagEvent += delegate (object sender, EventArgs e)
                {
                    if ((bool)sender)
                    {
                        IsEnabledModbus = true;
                        IsEnabledAT = false;
                        IsEnabled_Continuouis = false;
                        RecordSign_Continuous_Visibility = Visibility.Collapsed;
                        RecordSign_AT_Visibility = Visibility.Collapsed;
                        RecordSign_Modbus_Visibility = Visibility.Visible;
                    }
                    else
                    {
                        IsEnabledModbus = true;
                        IsEnabledAT = true;
                        IsEnabled_Continuouis = true;
                        RecordSign_Continuous_Visibility = Visibility.Collapsed;
                        RecordSign_AT_Visibility = Visibility.Collapsed;
                        RecordSign_Modbus_Visibility = Visibility.Collapsed;
                    }
                };
            }
        }

        /// <summary>
        /// The continuous view is wired only for RecordFlagEvent. It is built in the constructor,
        /// so later calls reuse that instance.
        /// </summary>
        public void InitContinuousView()
        {
            if (ContinuousView == null)
            {
                ContinuousView = new ContinuousView(setting);
                ContinuousView.RecordFlagEvent += delegate (object sender, EventArgs e)
                {
                    if ((bool)sender)
                    {
                        IsEnabledModbus = false;
                        IsEnabledAT = false;
                        IsEnabled_Continuouis = true;
                        RecordSign_Continuous_Visibility = Visibility.Visible;
                        RecordSign_AT_Visibility = Visibility.Collapsed;
                        RecordSign_Modbus_Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        IsEnabledModbus = true;
                        IsEnabledAT = true;
                        IsEnabled_Continuouis = true;
                        RecordSign_Continuous_Visibility = Visibility.Collapsed;
                        RecordSign_AT_Visibility = Visibility.Collapsed;
                        RecordSign_Modbus_Visibility = Visibility.Collapsed;
                    }
                };
            }
        }
        #endregion

        /*--------------------------------------------------------------------------------
        * Other Elements
        * -------------------------------------------------------------------------------*/
        #region Other Elements
        public MVVMGUITest.MVVM.Models.SettingClass setting;

        #endregion

        /// <summary>
        /// Construction order matters: the settings and language pack load before any view is
        /// built, so the overlay and the views read translated text. The detection timer starts
        /// only after comnames and the overlay exist.
        /// </summary>
        public MainViewModel()
        {
            setting = new SettingClass();
            setting.OpenFile();
            // A change to any of these language entries refreshes every binding, so the content
            // properties are read again.
            setting.language.MainWindow_MainTitle.PropertyChanged += delegate { OnPropertyChanged(""); };
            setting.language.MainWindow_button_ATCommand.PropertyChanged += delegate { OnPropertyChanged(""); };
            setting.language.MainWindow_button_Continuous.PropertyChanged += delegate { OnPropertyChanged(""); };
            setting.language.MainWindow_button_Guide.PropertyChanged += delegate { OnPropertyChanged(""); };
            setting.language.MainWindow_button_Web.PropertyChanged += delegate { OnPropertyChanged(""); };
            setting.language.MainWindow_button_Modbus.PropertyChanged += delegate { OnPropertyChanged(""); };
            setting.language.MainWindow_button_Setting.PropertyChanged += delegate { OnPropertyChanged(""); };

            // The language file path is the value in parafile's "Language" section under the entry
            // of LanguageList at position SelectedLanguage. ElementAt throws when that position is
            // outside the list.
            string path = (string)setting.parafile["Language"][setting.LanguageList.ElementAt(setting.SelectedLanguage)].Value;
            if(setting.language.OpenFile(path))
            {
                OnPropertyChanged("");
                
            }else
            {
                // On failure only a message is shown, and construction goes on with whatever the
                // language object holds.
                System.Windows.MessageBox.Show("Fail To open Language Pack");
            }
            COMdetectView = new UIElement.COMDetectView(setting);
            COMdetectMask = COMdetectView;

            SettingView = new SettingView(setting);
            // The overlay's texts are not bound, so a language change from the settings view
            // rewrites them here.
            SettingView.LanguageChangeExeption += delegate
            {
                COMdetectView.MainTitle.Text = setting.language.MainWindow_COMDectection_MainTitle.Object;
                COMdetectView.COMDetacRetry.Content = setting.language.MainWindow_COMDectection_button_Retry.Object;
                COMdetectView.COMDetactCancelButton.Content = setting.language.MainWindow_COMDectection_button_Skip.Object;
            };
            
            InitContinuousView();
            // The continuous view is shown first, beneath the detection overlay.
            CurrentView = ContinuousView;

            // Each menu command sets one IsChecked flag, builds its view if needed, points the
            // port's data callback at that view, and then shows it.
            ContinuousViewCommand = new RelayCommand(o =>
            {
                ATIsChecked = false;
                ContinuousIsChecked = true;
                ModbusIsChecked = false;
                SettingIsChecked = false;
                InitContinuousView();
                setting.serialPort.SetFunc(ContinuousView.ContinuousDataRecieved);
                CurrentView = ContinuousView;
            });
            ATViewCommand = new RelayCommand(o =>
            {
                ATIsChecked = true;
                ContinuousIsChecked = false;
                ModbusIsChecked = false;
                SettingIsChecked = false;
                InitATView();
                setting.serialPort.SetFunc(ATCommandView.DataRecieved);
                // When the port is open, the AT view's serial error text is hidden and made fully
                // transparent.
                if (setting.serialPort.IsOpen)
                {

                    ATCommandView.SerialErrText.Visibility = Visibility.Collapsed;
                    ATCommandView.SerialErrText.Opacity = 0;
                }

                CurrentView = ATCommandView;
            });
            ModbusViewCommand = new RelayCommand(o =>
            {
                ATIsChecked = false;
                ContinuousIsChecked = false;
                ModbusIsChecked = true;
                SettingIsChecked = false;
                InitModbusView();
                setting.serialPort.SetFunc(ModbusView.ModbusDataRecieved);
                CurrentView = ModbusView;
            });
            // The settings view is shown without changing where the port's data goes.
            SettingViewCommand = new RelayCommand(o =>
            {
                ATIsChecked = false;
                ContinuousIsChecked = false;
                ModbusIsChecked = false; ;
                SettingIsChecked = true;
                CurrentView = SettingView;
                // The port list is refreshed before the saved name is matched against the combo
                // box items.
                setting._COMList.RefreshSerialCOMList();
                // Only fills the selection when none is made yet. Items match on the port name
                // before the tab, so "COM1" does not select "COM10".
                if (setting.COMName.Object != null && SettingView.comboCOM.SelectedItem == null)
                {
                    for (int i = 0; i < SettingView.comboCOM.Items.Count; i++)
                    {
                        if (SettingView.comboCOM.Items[i].ToString().Split('\t')[0] == setting.COMName.Object.Split('\t')[0])
                        {
                            SettingView.comboCOM.SelectedIndex = i;
                            SettingView.connectState = SettingView.COMConnectState.Connected;
                        }
                    }
                }

            });
            // Resets every field the tick reads and reads the port names again, so newly attached
            // ports are included, then starts over from the Continuous pass.
            COMConectRetryButtonRelayCommand = new RelayCommand(o =>
            {
                comIndex = 0;
                AddressIndex = 1;
                WaitCount = 0;
                IfFinished = false;
                COMCheckFinished = true;
                comnames = SerialPort.GetPortNames();
                RetryButtonVisibility = Visibility.Collapsed;
                LoadSpinnerVisibility = Visibility.Visible;
                detectMode = DetectMode_t.Continuous;
                COMDetectTimer.Start();
            });
            // Port names are read once here; later changes are picked up only by the retry command
            // or the connection dialog.
            comnames = SerialPort.GetPortNames();
            COMDetectTimer = new DispatcherTimer();
            // A 1 ms interval is requested, but each tick still waits its turn on the dispatcher.
            COMDetectTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            COMDetectTimer.Tick += COMDetectTimer_Tick;
            COMDetectTimer.Start();
            // Skip ends detection without a port: the overlay hides, the main area unlocks, an
            // open port is closed and COMName is cleared. The connection watch is not started
            // here.
            COMdetectView.COMDetactCancelButton.Click += delegate
            {
                COMDetectTimer.Stop();
                COMdetectView.COMDetectGrid.Visibility = Visibility.Collapsed;
                MainBorderIsEnabled = true;
                if (setting.serialPort.IsOpen)
                {
                    setting.serialPort.Close();
                }
                setting.COMName.Object = null;
            };
            CloseWindowsCommand = new RelayCommand(o =>
            {
                if (Close != null)
                {
                    Close();
                }
            });
            // The watch timer is created here but started only by ComCheckFinished and the views'
            // serial error handlers.
            InitCOMconectCheckedTimer();
            GuideCommand = new RelayCommand(o =>
            {
                try
                {
                    using System.Diagnostics.Process ps = new System.Diagnostics.Process();
                    // The guide path is relative to the application folder. The opened program runs
                    // on its own, so the window stays responsive. Any failure, including a missing
                    // file, shows the same generic warning.
                    Uri u = new Uri(AppDomain.CurrentDomain.BaseDirectory + setting.SelectedUserGuidePath, UriKind.RelativeOrAbsolute);
                    ps.StartInfo.FileName = u.LocalPath;
                    ps.Start();
                }
                catch (Exception)
                {
                    System.Windows.MessageBox.Show("Could not open the file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });
        }
        /// <summary>
        /// Every second, checks whether the port is open. The timer stops itself before showing the
        /// dialog, so each loss shows the dialog once. OK restarts detection from the first pass
        /// with the overlay visible; Cancel leaves the watch stopped until something starts it
        /// again.
        /// </summary>
        private void InitCOMconectCheckedTimer()
        {
            setting.COMConnectCheckTimer = new DispatcherTimer();
            setting.COMConnectCheckTimer.Interval = new TimeSpan(0, 0, 1);
            setting.COMConnectCheckTimer.Tick += delegate
            {
                if (setting != null)
                {
                    if (!setting.serialPort.IsOpen)
                    {
                        setting.COMConnectCheckTimer.Stop();
                        MessageBoxResult mbr = System.Windows.MessageBox.Show(setting.language.MainWindow_MessageBox_COMErr_Discription.Object,
                                                                setting.language.MainWindow_MessageBox_COMErr_Title.Object,
                                                                 MessageBoxButton.OKCancel,
                                                                 MessageBoxImage.Warning,
                                                                 MessageBoxResult.Cancel);
                        // Cancel is the default result, so only an explicit OK restarts detection.
                        if (mbr == MessageBoxResult.OK)
                        {
                            // Data is sent back to the probe callback before detection reopens
                            // ports.
                            setting.serialPort.SetFunc(ComCheckDataRecieved);
                            comIndex = 0;
                            AddressIndex = 1;
                            WaitCount = 0;
                            IfFinished = false;
                            COMCheckFinished = true;
                            comnames = SerialPort.GetPortNames();
                            RetryButtonVisibility = Visibility.Collapsed;
                            LoadSpinnerVisibility = Visibility.Visible;
                            detectMode = DetectMode_t.Continuous;
                            COMdetectView.COMDetectGrid.Visibility = Visibility.Visible;
                            COMDetectTimer.Start();
                        }
                    }
                }
            };
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// A Modbus serial error restarts the connection watch if it is not running, so a closed
        /// port brings up the dialog on the watch's next tick.
        /// </summary>
        private void ModbusView_SerialPortErrorExeption(object sender, EventArgs e)
        {
            if (!setting.COMConnectCheckTimer.IsEnabled)
            {
                setting.COMConnectCheckTimer.Start();
            }

        }
        /// <summary>
        /// Besides restarting the watch, this unlocks the menu that starting an AT run had locked.
        /// </summary>
        private void ATCommandView_SerialPortErrorExeption(object sender, EventArgs e)
        {
            MenuButtonIsEnabled = true;

            if (!setting.COMConnectCheckTimer.IsEnabled)
            {
                setting.COMConnectCheckTimer.Start();
            }

        }
        /// <summary>
        /// The menu stays locked while the Modbus view's EnStart is true.
        /// </summary>
        private void StartButton_Click1(object sender, RoutedEventArgs e)
        {
            if (ModbusView.EnStart)
            {
                MenuButtonIsEnabled = false;
            }
            else
            {
                MenuButtonIsEnabled = true;
            }
        }
        /// <summary>
        /// The menu stays locked while the AT view's EnStart is true.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            if (ATCommandView.EnStart)
            {
                MenuButtonIsEnabled = false;
            }
            else
            {
                MenuButtonIsEnabled = true;
            }
        }
    }
}
