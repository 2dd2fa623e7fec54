/*
 * Polls up to eight current sensors over a Modbus RTU serial link, shows each one in a panel slot,
 * and can record the readings to a CSV file. A 50 ms CommandTimer drives a state machine. Its
 * detection steps scan addresses and move a newly plugged device off address 1. Its Off step sends
 * queued or shared commands and otherwise polls current, then temperature, for each sensor in
 * turn. ModbusDataRecieved feeds incoming bytes to a CRC-checked frame parser, and a complete
 * frame sets IsFinished so the next tick may send again; every request method resets
 * TargetAddress, RecievedCommandMode, waitCount and the parser state. DisplayList and
 * settingClass.ModbusViewData are both indexed by AddressIndex, so they must stay in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TerminalCustomControl_Framework4.Librarys;
using TerminalCustomControl_Framework4;
using MVVMGUITest.MVVM.Models;
using MVVMGUITest.Librarys;

namespace TerminalFramework4.Views
{
    /// <summary>
    /// Interaction logic for ModbusView.xaml
    /// </summary>
    public partial class ModbusView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Its Clicked handler is attached in the constructor and adds a sensor at the next address
        /// above the highest one in use.
        /// </summary>
        public TerminalCustomControl_Framework4.AddButton addButton = new TerminalCustomControl_Framework4.AddButton();
        /// <summary>
        /// Intial_LoadSpinner replaces this instance with a sized one; AddPanel hands it to the
        /// first slot while no sensor exists.
        /// </summary>
        public TerminalCustomControl_Framework4.LoadingSpinner LoadingSpinner = new TerminalCustomControl_Framework4.LoadingSpinner();
        /// <summary>
        /// Highest address scanned and offered in the drop-down.
        /// </summary>
        byte maxaddress = 20;
        /// <summary>
        /// Address strings "02H" to "14H" behind the SettingAddress drop-down. Entries used by
        /// other panels are removed when the drop-down opens and put back when a panel is checked.
        /// </summary>
        AddressList Addresslist = new AddressList();
        /// <summary>
        /// Start of the current recording period; RecordTimer_Tick compares the time since then
        /// against settingClass.RecordPeriod.
        /// </summary>
        DateTime ptime = new DateTime();
        TimeSpan span = new TimeSpan();
        /// <summary>
        /// Set when a recording period is due. The poll loop clears it after a sweep when fewer
        /// than eight sensors exist, so rows are written once per period.
        /// </summary>
        bool RecordFlag = false;
        /// <summary>
        /// Rows are written only while both this and RecordFlag are true. It is set at a sweep
        /// boundary, so each set of rows starts with the first sensor.
        /// </summary>
        bool RecordAddrStart = false;
        /// <summary>
        /// Moment recording was switched on; the record button shows the time elapsed since then.
        /// </summary>
        DateTime stime = new DateTime();
        DispatcherTimer RecordTimer;
        bool _enRecord;
        /// <summary>
        /// Writer for the day's CSV file, open only while recording; AutoFlush pushes each write to
        /// the file at once.
        /// </summary>
        StreamWriter fs;
        string FileName;

        SettingClass settingClass;
		/// <summary>
		/// Setting of the checked panel, or null when none is checked; the command buttons act on
		/// it, or on all sensors when it is null.
		/// </summary>
		ModbusViewData.SenserSetting SelectedDisplayPanel;
        /// <summary>
        /// Slot order follows insertion order, which matches ModbusViewData because AddSenser
        /// appends to both together.
        /// </summary>
        public LinkedList<DisplayPanel> DisplayList = new LinkedList<DisplayPanel>();
        /// <summary>
        /// Bytes of the reply being parsed, address first, without the two CRC bytes.
        /// </summary>
        Queue<byte> DataBuffer = new Queue<byte>();
        /// <summary>
        /// Running Modbus CRC over the bytes in DataBuffer; it restarts at 0xFFFF whenever an
        /// address byte opens a frame.
        /// </summary>
        uint CrcCal = 0xffff;
        /// <summary>
        /// Low and high byte of CrcCal, recomputed for every data byte so the parser can tell when
        /// the trailing CRC arrives.
        /// </summary>
        byte[] CrcCalByte = new byte[2];


        int _AddressCOMIndex = 0;

        public enum CommandMode_t { Current, Temp, Reset, Mode, SetAddress, SearchAddress, NaN }
        public enum RecievedStatus { Finished, Recieving, Fail, NaN}

        /// <summary>
        /// Kind of the request awaiting a reply; it decides how a completed frame is used.
        /// </summary>
        CommandMode_t RecievedCommandMode = CommandMode_t.NaN;
        /// <summary>
        /// Kind of the request the Off step sends next for the sensor at AddressIndex; NaN means
        /// move on to the next sensor.
        /// </summary>
        CommandMode_t TransmitCommandMode = CommandMode_t.NaN;

        /// <summary>
        /// Only a byte equal to this opens a frame. CheckValidAddress also uses it as the address
        /// being probed.
        /// </summary>
        byte TargetAddress = 0x01;

        /// <summary>
        /// Address probed by the InitialSearch step; ReScan_Click sets it to 1 so the scan begins
        /// at 2.
        /// </summary>
        int searchIndex = 1;
        /// <summary>
        /// Free address chosen for the device at address 1, kept until the SetAddress reply
        /// arrives.
        /// </summary>
        byte bufferAddress = 0x01;

        public byte[] crcbox = new byte[2];

        /// <summary>
        /// True when no reply is awaited. A complete frame, a timeout, EnStart, ReScan and the
        /// sweep boundary set it; each request method clears it.
        /// </summary>
        bool IsFinished = true;

        public event EventHandler RecordFlagEvent;
		/// <summary>
		/// The sender passed to handlers is the boxed EnRecord value, not this control.
		/// </summary>
		protected void OnRecordFlagEvent()
		{
			RecordFlagEvent?.Invoke(EnRecord, new EventArgs());
		}

		public Binding D1Binding, D2Binding, D3Binding, D4Binding, D5Binding, D6Binding, D7Binding, D8Binding;

		/// <summary>
		/// Runs every 50 ms while recording. It shows the elapsed time on the record button, e.g. 1
		/// h 2 min 3 s as "01:02:03", with a day field once a day has passed, and raises RecordFlag
		/// each time more than RecordPeriod has gone by since ptime.
		/// </summary>
		private void RecordTimer_Tick(object sender, EventArgs e)
		{
            TimeSpan TS;
            TS = DateTime.Now - stime;
            if (TS.Days > 0)
            {
                RecordButton.Content = TS.ToString(@"dd\.hh\:mm\:ss");
            }
            else
                RecordButton.Content = TS.ToString(@"hh\:mm\:ss");
           
            span = DateTime.Now - ptime;

            if (span > settingClass.RecordPeriod)
            {
                RecordFlag = true;
                ptime = DateTime.Now;
            }
        }

		/// <summary>
		/// Setting true starts the elapsed-time timer and opens the CSV file; setting false stops
		/// both. Either way the button is restyled and RecordFlagEvent is raised.
		/// </summary>
		public bool EnRecord
		{
			set
			{
				_enRecord = value;
				if (_enRecord)
				{
                    stime = DateTime.Now;
                    RecordTimer.Start();
                    InitialRecordFile();
                    // A file that could not be opened has already turned recording off.
                    if (!_enRecord)
                        return;
                    // RecordFlag starts true so the first sweep is recorded without waiting a full
                    // period. RecordAddrStart stays false until the poll loop reaches a sweep
                    // boundary, so no row begins in the middle of a sweep.
                    RecordFlag = true;
                    RecordAddrStart = false;
                    RecordButton.BorderOpacity = 0.6;
					RecordButton.Content = "REC";
					RecordButton.TextOpacity = 1;
					RecordButton.Background = new SolidColorBrush(Color.FromArgb(255, 190, 14, 14));
					OnRecordFlagEvent();
                }
                else
				{
                    RecordTimer.Stop();
                    RecordFlag = false;
                    RecordAddrStart = false;
                    // Ends the row in progress before closing; any failure here, such as fs never
                    // having been opened, is ignored.
                    try
                    {
                        fs.WriteLine();
                    }
                    catch(Exception)
                    { }
                    if (fs != null)
                        fs.Close();
                    RecordButton.BorderOpacity = 0.6;
					RecordButton.TextOpacity = 1;
					RecordButton.Content = "REC";
					RecordButton.Background = new SolidColorBrush(Color.FromArgb(255, 190, 14, 14));
					OnRecordFlagEvent();
                }
			}
			get
			{
				return _enRecord;
			}
		}

		private void RecordButton_Click(object sender, RoutedEventArgs e)
		{
			EnRecord = !EnRecord;
		}

        /// <summary>
        /// Makes sure the local Record folder exists and falls back to it when the configured
        /// folder is missing. It then opens the day's file for appending, and any failure switches
        /// recording off again through EnRecord.
        /// </summary>
        public void InitialRecordFile()
        {
            if (!Directory.Exists("Record"))
                Directory.CreateDirectory("Record");
            if (!Directory.Exists(settingClass.RecordLocation))
            {
                MessageBox.Show("Record Location didn't Existed, File Will default Save at Local Record Folder.");
                settingClass.RecordLocation = "Record";
            }

            // One file per calendar day, so later sessions on the same day append to it.
            FileName = "Modbus_" + DateTime.Today.ToString("yyyy-MM-dd") + ".csv";
            if (File.Exists(settingClass.RecordLocation + "\\" + FileName))
            {
                try
                {
                    fs = new StreamWriter(settingClass.RecordLocation + "\\" + FileName, true/*append file image*/);
                    fs.AutoFlush = true;
                    // An existing file already has its header; a blank line separates this session
                    // from the earlier one.
                    fs.WriteLine();
                }
                catch (Exception Ex)
                {
                    EnRecord = false;
                    MessageBox.Show(Ex.ToString());
                }
            }
            else
            {
                try
                {
                    fs = new StreamWriter(settingClass.RecordLocation + "\\" + FileName, true/*append file image*/);
                    fs.AutoFlush = true;

                    // Each later row holds a timestamp, the address in hex such as "02H", the
                    // current, and the temperature when that sensor has it enabled.
                    fs.WriteLine("Time" + "," + "SlaveAddress" + "," + "Current(A)" + "," + "Temperature(oC)");
                }
                catch (Exception Ex)
                {
                    EnRecord = false;
                    MessageBox.Show(Ex.ToString());
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bindings to it refresh; it holds the checked panel's address,
        /// or 0 when none is checked.
        /// </summary>
        public int AddressCOMIndex
        { set { _AddressCOMIndex = value; OnPropertyChanged("AddressCOMIndex"); } get { return _AddressCOMIndex; } }

        /// <summary>
        /// The order of steps matters. The named controls used by the Initial_ methods exist only
        /// after InitializeComponent, and CommandTimer must exist before Loaded or EnStart start
        /// it.
        /// </summary>
        public ModbusView(SettingClass s)
        {
            settingClass = s;
            addButton.Clicked += AddButton_Clicked;
            InitializeComponent();
            Initial_DisplayPanel();
            Initial_SingleCommandPanel();
            // Replaces the spinner created by the field initializer, so the instance AddPanel
            // returns is this sized one.
            Intial_LoadSpinner();
            Initial_Timer();
            RecordTimerInitial();
            ScanGrid.Visibility = Visibility.Hidden;

            // Every label, button text and popup text is bound to the language table, so changing
            // the language updates them in place.
            Label_Scan.SetBinding(ContentControl.ContentProperty, settingClass.language.Modbus_label_Scan.Binding);
            Label_Address.SetBinding(ContentControl.ContentProperty, settingClass.language.Modbus_label_Address.Binding);
            Label_SingleAddress.SetBinding(ContentControl.ContentProperty, settingClass.language.Modbus_label_Address.Binding);
            Label_Display.SetBinding(ContentControl.ContentProperty, settingClass.language.Modbus_label_Display.Binding);
            Label_Measurement.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_label_Measurement.Binding);
            ReScan.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_button_Rescan.Binding);
            ReScanPopUpText.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_Rescan_Popup.Binding);
            FactoryReset.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_button_FactoryReset.Binding);
            FactoryResetPopUpText.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_FactoryReset_Popup.Binding);
            ResetButton.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_button_Zeroing.Binding);
            ResetButtonPopUpText.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_Zeroing_Popup.Binding);
            ACButton.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_button_AC.Binding);
            ACButtonPopUpText.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_AC_Popup.Binding);
            DCButton.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_button_DC.Binding);
            DCButtonPopUpText.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_DC_Popup.Binding);
            SettingEnTemp.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_button_Temperature.Binding);
            EnTempPopUpText.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_Temperature_Popup.Binding);
            Label_ChangeTo.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_Label_ChangeTo.Binding);
            ChangeToAddressPopUp.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_button_ChangeToPopUp.Binding);
            RemoveGuide_MainTitle.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_Guide_Remove_MainTitle.Binding);
            RemoveGuide_SubTitle.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_Guide_Remove_SubTitle.Binding);
            PlugInGuide_MainTitle.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_Guide_PlugIn_MainTitle.Binding);
            PlugInGuide_SubTitle.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_Guide_PlugIn_SubTitle.Binding);
            PlugInGuide_Caution.SetBinding(TextBlock.TextProperty,settingClass.language.Modbus_Guide_PlugIn_Caution.Binding);
            PodcastButton.SetBinding(ContentControl.ContentProperty,settingClass.language.Modbus_label_Podcast.Binding);
            NextButton.Content = settingClass.language.Modbus_Guide_NextButton_sub1.Object;
        }

        /// <summary>
        /// Frame parser for one byte. State 0 waits for TargetAddress. State 1 collects bytes and
        /// folds them into the CRC until a byte equals the CRC's low byte. State 2 accepts the
        /// frame if the next byte equals the high byte. Example: 01 03 04 00 00 30 39 followed by
        /// the matching CRC pair leaves those seven bytes in DataBuffer and returns Finished.
        /// </summary>
        private ModbusView.RecievedStatus ModbusDataRecievedFunc(byte b)
        {
            switch (SlaveCheck)
            {
                // Bytes before the expected address, such as leftovers from another device, are
                // dropped here.
                case 0:
                    if (b == TargetAddress)
                    {
                        DataBuffer.Enqueue(b);
                        CrcCal = CRC(0xffff, b);
                        SlaveCheck = 1;
                    }
                    break;
                case 1:
                    // A Modbus RTU frame ends with the CRC of all bytes before it, low byte first,
                    // so a byte matching the running CRC's low byte is taken as the start of the
                    // CRC.
                    CrcCalByte = BitConverter.GetBytes(CrcCal);
                    if (CrcCalByte[0] == b)
                    {
                        SlaveCheck = 2;
                    }
                    else
                    {
                        DataBuffer.Enqueue(b);
                        CrcCal = CRC(CrcCal, b);
                        // More than ten bytes without a CRC match counts as a broken frame, and
                        // the parser goes back to waiting for the address.
                        if (DataBuffer.Count > 10)
                        {
                            SlaveCheck = 0;
                            DataBuffer.Clear();
                            return RecievedStatus.Fail;
                        }
                    }
                    break;

                case 2:
                    if (CrcCalByte[1] == b)
                    {
                        // SlaveCheck stays at 2 after success; the next request method sets it
                        // back to 0 before sending.
                        return RecievedStatus.Finished;
                    }
                    else
                    {
                        SlaveCheck = 0;
                        DataBuffer.Clear();
                        return RecievedStatus.Fail;
                    }
            }
            return RecievedStatus.Recieving;
        }

        /// <summary>
        /// Parser state for ModbusDataRecievedFunc: 0 waits for the address, 1 collects data, 2
        /// waits for the CRC high byte.
        /// </summary>
        int SlaveCheck = 0x00;
        /// <summary>
        /// Requests for a command to address 0 made while no panel is checked. The Off step sends
        /// them in the order reset, AC, DC.
        /// </summary>
        bool PodcastReset = false;
        bool PodcastAC = false;
        bool PodcastDC = false;

        /// <summary>
        /// Drains received bytes through the parser while the port's RecievedFlag stays true. For
        /// each complete frame it applies the value on the UI thread and clears DataBuffer; any
        /// exception ends the loop silently.
        /// </summary>
        public void ModbusDataRecieved()
        {
            try
            {
                while ((settingClass.serialPort.RecievedFlag == true))
                {
                    if (ModbusDataRecievedFunc(settingClass.serialPort.RxBuffer.Dequeue()) == RecievedStatus.Finished)
                    {
                        // Set before the UI work so the next CommandTimer tick may send even while
                        // the value is still being applied.
                        IsFinished = true;
                        // Invoke waits until the UI work is done, so DataBuffer is cleared before
                        // the parser sees another byte.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate ()
                        {
                            // Frames arriving while neither polling nor plug-in detection is on
                            // are ignored.
                            if (EnStart == false && settingClass.EnPlugInDectect.Object == false)
                                return;

                            switch (RecievedCommandMode)
                            {
                                case CommandMode_t.Current:
                                    {
                                        if (settingClass.ModbusViewData.Count() == 0)
                                            return;
                                        // Current comes in thousandths: a register value of 12345
                                        // gives 12.345, which the CSV header labels as amperes.
                                        double buffer = TransferData(DataBuffer.ToArray()) / 1000f;

                                        // AddressIndex still points at the sensor just polled,
                                        // because the Off step moves it only after the current and
                                        // temperature requests for that sensor are done.
                                        DisplayList.ElementAt(AddressIndex).SetStatus(DisplayPanel.Status_t.Ok);
                                        DisplayList.ElementAt(AddressIndex).CurrentValue = buffer;
                                        if (settingClass.ModbusViewData.Count() != 0)
                                        {
                                            // IsStart marks a sensor that has answered. While it
                                            // is false, the poll loop shows the panel as measuring
                                            // with an orange border.
                                            settingClass.ModbusViewData[AddressIndex].IsStart.Object = true;
                                            DisplayList.ElementAt(AddressIndex).OnTriggerBorder(Brushes.Green, 0.6);
                                        }

                                        // Appends one cell to the row opened by the poll loop; NaN
                                        // from TransferData is written as the text NaN.
                                        if (RecordFlag && RecordAddrStart)
                                        {
                                            try
                                            {
                                                if (!double.IsNaN(buffer))
                                                    fs.Write("," + buffer.ToString("f3"));
                                                else
                                                    fs.Write(",NaN");
                                            }
                                            catch (Exception)
                                            { }
                                        }
                                        break;
                                    }

                                case CommandMode_t.Temp:
                                    {
                                        if (settingClass.ModbusViewData.Count() == 0)
                                            return;
                                        // Temperature comes in tenths: a register value of 253
                                        // gives 25.3, labelled degrees Celsius in the CSV header.
                                        double buffer = TransferData(DataBuffer.ToArray()) / 10.0f;

                                        DisplayList.ElementAt(AddressIndex).Temperature = buffer;

                                        if (RecordFlag && RecordAddrStart)
                                        {
                                            try
                                            {
                                                if (!double.IsNaN(buffer))
                                                    fs.Write("," + buffer.ToString("f3"));
                                                else
                                                    fs.Write(",NaN");
                                            }
                                            catch (Exception)
                                            { }
                                        }
                                        break;
                                    }

                                /// Initial COM, enumerate available address in all COM index(0-20)
                                case CommandMode_t.SearchAddress:
                                    {
                                        // A reply from address 1 during FirstSearch proves a
                                        // device sits there, so detection goes on to look for a
                                        // free address to move it to. In the other steps a search
                                        // reply only sets IsFinished.
                                        switch (detectStep)
                                        {
                                            /// First Search trigger next search, change stem to CheckValidAddress
                                            case AutoPlugInDetectStep.FirstSearch:
                                            detectStep = AutoPlugInDetectStep.CheckValidAddress;
                                            break;
                                        }
                                        break;
                                    }
                            }
                            // Reset, Mode and SetAddress replies carry nothing to show; clearing
                            // here only prepares the buffer for the next frame.
                            DataBuffer.Clear();
                        }));
                    }
                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Counts 50 ms ticks since the last request; each request method sets it to 0. For
        /// example, waitCount &gt; 2 means about three ticks, roughly 150 ms, without a reply.
        /// </summary>
        int waitCount = 0;
        DispatcherTimer CommandTimer;

        /// <summary>
        /// InitialSearch scans addresses 2 to maxaddress; FirstSearch probes address 1;
        /// CheckValidAddress looks for the first free address; ChangeAddress moves the device at 1
        /// there; Off runs normal polling.
        /// </summary>
        public enum AutoPlugInDetectStep { InitialSearch, FirstSearch, CheckValidAddress, ChangeAddress, Off };
        private AutoPlugInDetectStep detectStep = AutoPlugInDetectStep.InitialSearch;


        /// <summary>
        /// Runs every 50 ms on the UI thread. It stops and raises SerialPortErrorExeption when the
        /// port has closed; otherwise, only while plug-in detection is on, it handles pending
        /// deletions, runs one step of the state machine and advances waitCount.
        /// </summary>
        private void CommandTimer_Tick(object sender, EventArgs e)
        {
            byte address = 0;

            if (settingClass.serialPort.IsOpen == false)
            {
                CommandTimer.Stop();
                OnSerialPortErrorExeption();
                return;
            }

            if (settingClass.EnPlugInDectect.Object == true)
            {
                if(settingClass.ModbusViewData.DeleteInterruptFlag == true)
                {
                    // Each queued address is removed from ModbusViewData and its panel from
                    // DisplayList, keeping the two lists aligned for AddressIndex.
                    while (settingClass.ModbusViewData.DeleteInterruptFlag == true)
                    {
                        address = settingClass.ModbusViewData.DeleteAddressBuffer.Dequeue();
                        settingClass.ModbusViewData.Remove(settingClass.ModbusViewData[address]);
                        // The timer already runs on the UI thread, and Invoke at Send priority
                        // from that thread runs the delegate at once.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate ()
                        {
                            foreach (DisplayPanel dp in DisplayList)
                            {
                                if (dp.Address == address)
                                {
                                    DisplayList.Remove(dp);
                                    break;
                                }
                            }
                        }));
                        // Removing a sensor can leave AddressIndex past the end, so polling
                        // restarts at the first sensor.
                        if (AddressIndex > (settingClass.ModbusViewData.Count() - 1))
                            AddressIndex = 0;
                    }
                    // With the checked panel deleted, the selection controls go back to the
                    // all-sensors state, and the slots are refreshed for the shorter list.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate ()
                    {
                        bool IsAnyChecked = false;
                        foreach (DisplayPanel dp in DisplayList)
                        {
                            if (dp.IsChecked == true)
                                IsAnyChecked = true;
                        }
                        if (IsAnyChecked == false)
                            PanelUnSelected();
                        RefreshDisplay();

                    })) ;
                }

                switch (detectStep)
                {
                    /// Initial Search for each address in searchIndex(1-20)
                    case AutoPlugInDetectStep.InitialSearch:
                        if (searchIndex > maxaddress)
                        {
                            ScanGrid.Visibility = Visibility.Hidden;
                            detectStep = AutoPlugInDetectStep.FirstSearch;
                            waitCount = 0;
                        }
                        else if (IsFinished == true || waitCount > 2)
                        {
                            waitCount = 0;

                            // A reply counts only if it came in; after a timeout the address is
                            // skipped and not added.
                            if (IsFinished == true)
                            {
                                // Address 1 is left out of the scan; FirstSearch handles it,
                                // because a newly plugged device sits there.
                                if (searchIndex > 1)
                                {
                                    if (settingClass.ModbusViewData.Contain((byte)searchIndex) == false)
                                        AddSenser((byte)searchIndex);
                                }
                            }

                            searchIndex++;

                            // After maxaddress (14H) is handled, searchIndex passes it and the
                            // next tick leaves the scan.
                            if (searchIndex <= maxaddress)
                            {
                                // Shows the address being probed in hex, e.g. 10 as "0AH".
                                ScanText.Text = searchIndex.ToString("X2") + "H";
                                SearchAddress((byte)searchIndex);
                            }
                        }
                        break;
                    /// While finished/timeout, forte trigered from InitialSearch, used to double check for address == 0x01
                    case AutoPlugInDetectStep.FirstSearch:
                        // Keeps probing address 1 while replies come back; the reply handler moves
                        // the step to CheckValidAddress as soon as one arrives.
                        if (IsFinished == true)
                        {
                            SearchAddress(1);
                            waitCount = 0;
                        }
                        else if (waitCount > 4)
                        {
                            // No reply within about five ticks means no new device is waiting, so
                            // normal polling starts with a current request, and recording may
                            // resume at this sweep boundary.
                            IsFinished = true;
                            detectStep = AutoPlugInDetectStep.Off;
                            TransmitCommandMode = CommandMode_t.Current;
                            if (RecordFlag == true)
                                RecordAddrStart = true;
                        }
                        break;
                    /// Check valid address while checking seq addresses, forte trigered from InitialSearch, to double check address == 0x02 ~ 0x08
                    case AutoPlugInDetectStep.CheckValidAddress:
                        // TargetAddress still holds the last address that answered, so each reply
                        // moves the probe one address up, starting from 2 after a reply from
                        // address 1.
                        if (IsFinished == true)
                        {
                            TargetAddress++;
                            SearchAddress(TargetAddress);
                        }
                        else if (waitCount > 10)
                        {
                            // The first address that stayed silent for more than ten ticks is
                            // taken as free. For example, replies from 2 and 3 with 4 silent move
                            // the device at address 1 to 4.
                            detectStep = AutoPlugInDetectStep.ChangeAddress;
                            bufferAddress = TargetAddress;
                            SetAddress(1, TargetAddress);
                        }
                        break;
                    /// Change conflict address
                    case AutoPlugInDetectStep.ChangeAddress:
                        // The reply to SetAddress comes from address 1, the old address. Once it
                        // arrives, a panel is added at the new address and detection returns to
                        // FirstSearch to look for a further device.
                        if (IsFinished == true)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate ()
                            {
                                AddSenser(bufferAddress);
                                RefreshDisplay();
                            }));
                            detectStep = AutoPlugInDetectStep.FirstSearch;
                        }
                        else if (waitCount > 20)
                        {
                            // Gives up waiting after more than twenty ticks. IsFinished is set so
                            // FirstSearch probes address 1 again on its next tick.
                            detectStep = AutoPlugInDetectStep.FirstSearch;
                            IsFinished = true;
                        }
                        break;
                    /// run main flow of Modbus, check addresslist and 
                    case AutoPlugInDetectStep.Off:
                        // Sends at most one request per tick, and only when no reply is pending.
                        // Shared commands come first, then queued address, mode and reset changes,
                        // and only then normal polling.
                        if (IsFinished == true)
                        {
                            if (PodcastReset == true)
                            {
                                // A shared AC or DC request sets PodcastReset after sending the
                                // mode, so a reset to address 0 follows on the next free tick,
                                // before any other pending shared command.
                                Reset(0);
                                PodcastReset = false;
                            }
                            else if (PodcastAC == true)
                            {
                                Mode(0, DisplayPanel.MeasureType_t.ACRMS);
                                PodcastAC = false;
                                PodcastReset = true;
                            }
                            else if (PodcastDC == true)
                            {
                                Mode(0, DisplayPanel.MeasureType_t.DCValue);
                                PodcastDC = false;
                                PodcastReset = true;
                            }
                            else if (settingClass.ModbusViewData.ChangeAddressInterruptFlag == true)
                            {
                                KeyValuePair <byte, byte> Buffer = settingClass.ModbusViewData.ChangeAddressBuffer.Dequeue();
                                // The queued pair is consumed even when no sensor has the old
                                // address, and nothing is sent.
                                if (settingClass.ModbusViewData[Buffer.Key] == null)
                                    break;

                                SetAddress(Buffer.Key, Buffer.Value);
                                // The stored address is updated right after sending, without
                                // waiting for the device's reply.
                                settingClass.ModbusViewData[Buffer.Key].Address.Object = Buffer.Value;
                            }
                            else if (settingClass.ModbusViewData.ModeInterruptFlag == true)
                            {
                                address = settingClass.ModbusViewData.ModeAddressBuffer.Dequeue();
                                if (settingClass.ModbusViewData[address] == null)
                                    break;

                                Mode(address, settingClass.ModbusViewData[address].MeasMode.Object);
                            }
                            else if (settingClass.ModbusViewData.ResetInterruptFlag == true)
                            {
                                address = settingClass.ModbusViewData.ResetAddressBuffer.Dequeue();
                                if (settingClass.ModbusViewData[address] == null)
                                    break;

                                Reset(address);
                            }
                            else
                            {
                                // With no sensors, NaN leads to the default branch, which restarts
                                // detection, so a device plugged in after a factory reset is found
                                // at address 1.
                                if (settingClass.ModbusViewData.Count() == 0)
                                    TransmitCommandMode = CommandMode_t.NaN;

                                switch (TransmitCommandMode)
                                {
                                    case CommandMode_t.Current:
                                        // Opens a new CSV row with a timestamp and the sensor
                                        // address in hex, e.g. "03H". The current and temperature
                                        // cells are appended by the reply handler or the timeout
                                        // branch.
                                        if ((RecordFlag == true) && (RecordAddrStart == true) && (DisplayList.ElementAt(AddressIndex).Status != DisplayPanel.Status_t.Error))
                                        {
                                            try
                                            {
                                                fs.WriteLine();
                                                fs.Write(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff") + "," + settingClass.ModbusViewData[AddressIndex].Address.Object.ToString("X2") + "H");
                                            }
                                            catch (Exception)
                                            {
                                                RecordFlag = false;
                                                RecordAddrStart = false;
                                            }
                                        }

                                        
                                        if(settingClass.ModbusViewData[AddressIndex].IsStart.Object == false && (DisplayList.ElementAt(AddressIndex).Status != DisplayPanel.Status_t.Error))
                                        {
                                            DisplayList.ElementAt(AddressIndex).OnTriggerBorder(Brushes.DarkOrange, 0.4);
                                            DisplayList.ElementAt(AddressIndex).SetStatus(DisplayPanel.Status_t.Measuring);
                                        }

                                        // A sensor that timed out stays skipped, with no request
                                        // sent, until its panel's reload button clears ReloadFlag.
                                        if (settingClass.ModbusViewData[AddressIndex].ReloadFlag == true)
                                        {
                                            TransmitCommandMode = CommandMode_t.NaN;
                                            break;
                                        }
                                        // After a retry the row is opened again, and the panel
                                        // goes back to the measuring state.
                                        if (settingClass.ModbusViewData[AddressIndex].RetryFlag == true)
                                        {
                                            if ((RecordFlag == true) && (RecordAddrStart == true))
                                            {
                                                try
                                                {
                                                    fs.WriteLine();
                                                    fs.Write(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff") + "," + settingClass.ModbusViewData[AddressIndex].Address.Object.ToString("X2") + "H");
                                                }
                                                catch (Exception)
                                                {
                                                    RecordFlag = false;
                                                    RecordAddrStart = false;
                                                }
                                            }

                                            settingClass.ModbusViewData[AddressIndex].RetryFlag = false;
                                            DisplayList.ElementAt(AddressIndex).OnTriggerBorder(Brushes.DarkOrange, 0.4);
                                            DisplayList.ElementAt(AddressIndex).SetStatus(DisplayPanel.Status_t.Measuring);
                                        }
                                        MeasureCurrent(settingClass.ModbusViewData[AddressIndex].Address.Object);
                                        // Temperature is requested on the next free tick only for
                                        // sensors with it enabled.
                                        if (settingClass.ModbusViewData[AddressIndex].EnTemp.Object == false)
                                            TransmitCommandMode = CommandMode_t.NaN;
                                        else
                                            TransmitCommandMode = CommandMode_t.Temp;
                                        break;
                                    case CommandMode_t.Temp:
                                        MeasureTemp(settingClass.ModbusViewData[AddressIndex].Address.Object);
                                        TransmitCommandMode = CommandMode_t.NaN;
                                        break;
                                    /// cannot directly jump to checking address seq, because reciving buffer might flush
                                    default:
                                        // Reached once the requests for one sensor are done. It
                                        // moves AddressIndex to the next sensor, or at the end of
                                        // a sweep wraps to 0, and sets IsFinished so the next tick
                                        // sends at once.
                                        TransmitCommandMode = CommandMode_t.Current;

                                        if (AddressIndex < settingClass.ModbusViewData.Count() - 1)
                                            AddressIndex++;
                                        else
                                        {
                                            /// trigger searching seq addresses
                                            if (settingClass.ModbusViewData.Count() < 8)
                                            {
                                                detectStep = AutoPlugInDetectStep.FirstSearch;
                                                /// journal writing initial
                                                if ((RecordFlag == true) && (RecordAddrStart == true))
                                                {
                                                    try
                                                    {
                                                        if (settingClass.ModbusViewData.Count() != 0)
                                                            fs.WriteLine();
                                                    }
                                                    catch (Exception)
                                                    { }
                                                    ptime = DateTime.Now;
                                                    RecordFlag = false;
                                                    RecordAddrStart = false;
                                                }
                                            }
                                            else if (RecordFlag == true)
                                            {
                                                // With all eight slots taken, no search runs, so the
                                                // next sweep is recorded whenever RecordFlag is set.
                                                RecordAddrStart = true;
                                                try
                                                {
                                                    fs.WriteLine();
                                                }
                                                catch (Exception)
                                                { }
                                            }
                                            AddressIndex = 0;
                                        }
                                        
                                        IsFinished = true;
                                        break;
                                }
                            }
                            
                        }
                        else if (waitCount > 20)
                        {
                            // More than twenty ticks, about a second, without a reply ends the
                            // wait so polling can go on.
                            IsFinished = true;

                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate ()
                            {
                                // The panel is marked as failed only when the timed-out request
                                // was the last one for this sensor; a missed current reading with
                                // temperature still to come is left for the temperature request.
                                if ((AddressIndex <= (DisplayList.Count() - 1)) && (TransmitCommandMode == CommandMode_t.NaN))
                                {
                                    DisplayList.ElementAt(AddressIndex).OnTriggerBorder(Brushes.Red, 0.4);
                                    DisplayList.ElementAt(AddressIndex).SetStatus(DisplayPanel.Status_t.Error);
                                    settingClass.ModbusViewData[AddressIndex].ReloadFlag = true;
                                    settingClass.ModbusViewData[AddressIndex].IsStart.Object = false;
                                }
                                if ((RecordFlag == true) && (RecordAddrStart == true))
                                {
                                    try
                                    {
                                        // Either kind of missed reading leaves an empty cell, so
                                        // later columns stay aligned in the row.
                                        if (RecievedCommandMode == CommandMode_t.Current)
                                            fs.Write(",");
                                        else if (RecievedCommandMode == CommandMode_t.Temp)
                                            fs.Write(",");
                                    }
                                    catch (Exception)
                                    { }
                                }
                            }));
                        }
                        else if (waitCount > 10)
                        {
                            // Between about half a second and a second without a reply, the panel
                            // shows a waiting state.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(delegate ()
                            {
                                if (AddressIndex <= (DisplayList.Count() - 1))
                                {
                                    DisplayList.ElementAt(AddressIndex).OnTriggerBorder(Brushes.Orange, 0.4);
                                    DisplayList.ElementAt(AddressIndex).SetStatus(DisplayPanel.Status_t.Measuring);
                                }
                            }));
                        }
                        break;
                }
                waitCount++;
            }
        }

        /// <summary>
        /// For function 0x03 the data bytes arrive big-endian; AddFirst reverses them so
        /// BitConverter.ToInt32 reads them little-endian. Example: data 00 00 30 39 becomes 39 30
        /// 00 00, read as 12345. Fewer than four data bytes make ToInt32 throw, which returns NaN.
        /// With more than four, only the last four are read. For function 0x06 the value is data
        /// bytes 4 (high) and 5 (low). Any other function code also gives NaN.
        /// </summary>
        public double TransferData(byte[] HexData)
        {
            byte dataNum = 0;
            LinkedList<byte> MemRaw = new LinkedList<byte>();

            try
            {
                if (HexData[1] == 0x03)
                {
                    dataNum = HexData[2];

                    for (int j = 0; j < dataNum; j++)
                    {
                        MemRaw.AddFirst(HexData[3 + j]);
                    }
                    return BitConverter.ToInt32(MemRaw.ToArray(), 0);
                }
                else if (HexData[1] == 0x06)
                {
                    return (HexData[4] << 8) + HexData[5];
                }
                else
                {
                    return Double.NaN;
                }
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Appends the Modbus CRC, low byte first, sends the frame, and returns its first two
        /// bytes, the address and function code; each request method here discards that return
        /// value.
        /// </summary>
        public byte[] Write(byte[] bs)
        {
            LinkedList<byte> writeByte;
            uint temp = 0xffff;
            writeByte = new LinkedList<byte>();

            byte[] crcBytes;
            foreach (byte c in bs)
            {
                temp = CRC(temp, c);
                writeByte.AddLast(c);
            }

            // BitConverter gives the low-order byte first on a little-endian machine, which is the
            // byte order Modbus RTU expects for its CRC.
            crcBytes = BitConverter.GetBytes(temp);

            writeByte.AddLast(crcBytes[0]);
            writeByte.AddLast(crcBytes[1]);

            settingClass.serialPort.Write(writeByte.ToArray());
            return new byte[] { writeByte.ElementAt(0), writeByte.ElementAt(1) };
        }

        /// <summary>
        /// One byte of the Modbus CRC-16, using the reflected polynomial 0xA001. The caller starts
        /// with 0xFFFF and passes each result back in for the next byte.
        /// </summary>
        private uint CRC(uint a_temp_crc, byte Buff)
        {
            a_temp_crc = a_temp_crc ^ Buff;
            for (byte i = 0; i < 8; i++)
            {

                if ((a_temp_crc & 0x0001) == 0x0001)
                {
                    a_temp_crc = a_temp_crc >> 1;
                    a_temp_crc = a_temp_crc ^ 0xA001;

                }
                else
                {
                    a_temp_crc = a_temp_crc >> 1;
                }
            }
            return a_temp_crc;
        }

        /// <summary>
        /// Turns every hex digit into a byte of its own, e.g. "0A" gives 00 0A. A character that is
        /// not a hex digit shows the message and returns the bytes converted before it.
        /// </summary>
        public byte[] ToHex(string inputStr)
        {
            string stripStr = inputStr.Replace(" ", "").Replace("-", "");
            LinkedList<byte> outputByte = new LinkedList<byte>();
            try
            {
                for (int i = 0; i < stripStr.Length; i++)
                {
                    outputByte.AddLast(Convert.ToByte(stripStr.Substring(i, 1), 16));
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Serial Command Fail!!(command length must be even number)");
            }
            return outputByte.ToArray();
        }

        /// <summary>
        /// Puts the device address first, then one byte per pair of hex digits, ignoring spaces and
        /// dashes. For example, address 02 with "03 0002 0002" gives 02 03 00 02 00 02. A failed
        /// pair shows the message and returns what was converted so far.
        /// </summary>
        public byte[] ToHex_2(byte DeviceID, string inputStr)
        {
            string stripStr = inputStr.Replace(" ", "").Replace("-", "");
            LinkedList<byte> outputByte = new LinkedList<byte>();
            outputByte.AddLast(DeviceID);
            try
            {
                for (int i = 0; i < stripStr.Length; i += 2)
                {
                    outputByte.AddLast(Convert.ToByte(stripStr.Substring(i, 2), 16));
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Serial Command Fail!!(command length must be even number)");
            }
            return outputByte.ToArray();
        }

        public event EventHandler SerialPortErrorExeption;
        protected void OnSerialPortErrorExeption()
        {
            SerialPortErrorExeption?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Function 0x03 reads two holding registers from register 2, and the reply is shown as
        /// current. Each request method clears the parser state and the port's receive buffer
        /// first, so leftover bytes are not taken as part of the new reply.
        /// </summary>
        public void MeasureCurrent(byte address)
        {
            IsFinished = false;
            DataBuffer.Clear();
            SlaveCheck = 0x00;
            waitCount = 0;
            settingClass.serialPort.RxBuffer.Clear();
            RecievedCommandMode = CommandMode_t.Current;
            TargetAddress = address;
            Write(ToHex_2(address, "03 0002 0002"));
        }

        /// <summary>
        /// Same request shape as MeasureCurrent, but reading from register 4; the reply is shown as
        /// temperature.
        /// </summary>
        public void MeasureTemp(byte address)
        {
            IsFinished = false;
            DataBuffer.Clear();
            SlaveCheck = 0x00;
            waitCount = 0;
            settingClass.serialPort.RxBuffer.Clear();
            RecievedCommandMode = CommandMode_t.Temp;
            TargetAddress = address;
            Write(ToHex_2(address, "03 0004 0002"));
        }

        /// <summary>
        /// Function 0x06 writes 0x0100 to register 0.
        /// </summary>
        public void Reset(byte address)
        {
            IsFinished = false;
            DataBuffer.Clear();
            SlaveCheck = 0x00;
            waitCount = 0;
            settingClass.serialPort.RxBuffer.Clear();
            RecievedCommandMode = CommandMode_t.Reset;
            TargetAddress = address;
            Write(ToHex_2(address, "06 0000 0100"));
        }

        /// <summary>
        /// Function 0x06 writes register 0x0020: 0 for DCValue and 1 for any other mode, None
        /// included.
        /// </summary>
        public void Mode(byte address, DisplayPanel.MeasureType_t mode)
        {
            IsFinished = false;
            DataBuffer.Clear();
            SlaveCheck = 0x00;
            waitCount = 0;
            settingClass.serialPort.RxBuffer.Clear();
            RecievedCommandMode = CommandMode_t.Mode;
            TargetAddress = address;
            if (mode == DisplayPanel.MeasureType_t.DCValue)
                Write(ToHex_2(address, "06 0020 0000"));
            else
                Write(ToHex_2(address, "06 0020 0001"));
        }

        /// <summary>
        /// Writes the new address into register 0x0010 of the device at oldaddress; the reply is
        /// expected from oldaddress. For example, SetAddress(1, 4) sends 01 06 00 10 00 04 followed
        /// by the CRC.
        /// </summary>
        public void SetAddress(byte oldaddress, byte newaddress)
        {
            IsFinished = false;
            DataBuffer.Clear();
            SlaveCheck = 0x00;
            waitCount = 0;
            settingClass.serialPort.RxBuffer.Clear();
            RecievedCommandMode = CommandMode_t.SetAddress;
            TargetAddress = oldaddress;
            Write(ToHex_2(oldaddress, "06 0010 00" + newaddress.ToString("X2")));
        }

        /// <summary>
        /// Sends only the address and 0x08 straight to the port, with no CRC appended. Address 0 is
        /// ignored and leaves all state unchanged.
        /// </summary>
        public void SearchAddress(byte address)
        {
            if(address == 0)
            {
                return;
            }
            IsFinished = false;
            DataBuffer.Clear();
            SlaveCheck = 0x00;
            waitCount = 0;
            settingClass.serialPort.RxBuffer.Clear();
            RecievedCommandMode = CommandMode_t.SearchAddress;
            TargetAddress = address;
            settingClass.serialPort.Write(new byte[2] { address, 0x08 });
        }

		/// <summary>
		/// Leaves in the drop-down only the addresses not used by another panel, plus the checked
		/// panel's own address.
		/// </summary>
		private void SettingAddress_DropDownOpened(object sender, EventArgs e)
		{
			// A fresh panel stands in when none is checked, so the address text of every panel
			// gets removed.
			var tempVal = new DisplayPanel();
			foreach (var dp in DisplayList)
			{
				if (dp.IsChecked)
					tempVal = dp;
			}

			foreach (var R in DisplayList)
			{
				if (R.AddressText != tempVal.AddressText && Addresslist.Contains(R.AddressText))
					Addresslist.Remove(R.AddressText);
			}
		}

		/// <summary>
		/// Toggles temperature for the checked sensor, or, with none checked, toggles the shared
		/// setting and applies it to every sensor.
		/// </summary>
		private void SettingEnTemp_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedDisplayPanel != null)
			{
                SelectedDisplayPanel.EnTemp.Object = !SelectedDisplayPanel.EnTemp.Object;
                if (SelectedDisplayPanel.EnTemp.Object == true)
                {
                    SettingEnTemp.Background = Brushes.Green;
                    SettingEnTemp.BorderOpacity = 0.6;
                }
                else
                {
                    SettingEnTemp.Background = Brushes.White;
                    SettingEnTemp.BorderOpacity = 0.2;
                }
            }
			else
			{
				PodcastEnTemp = !PodcastEnTemp;
                foreach (object ms in settingClass.ModbusViewData)
                    (ms as ModbusViewData.SenserSetting).EnTemp.Object = PodcastEnTemp;
				if (PodcastEnTemp)
				{
					SettingEnTemp.Background = Brushes.Green;
					SettingEnTemp.BorderOpacity = 0.6;
				}
				else
				{
					SettingEnTemp.Background = Brushes.White;
					SettingEnTemp.BorderOpacity = 0.2;
				}
			}
		}

        bool PodcastEnTemp = false;
		private void SettingAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (SettingAddress.SelectedIndex == -1 || SettingAddress.SelectedItem == null)
				return;

			// Items look like "0AH". Splitting on 'H' leaves "0A", which is parsed as hex to 10.
			byte buffer = Convert.ToByte(((string)SettingAddress.SelectedItem).Split('H').ElementAt(0), 16);
			if (buffer != SelectedDisplayPanel.Address.Object)
			{
                // Nothing is sent here; the new address is only handed to the selected sensor's
                // setting.
                SelectedDisplayPanel.AddressChangeFlag.Object = buffer;
                SingleCommandAddress.Content = (string)SettingAddress.SelectedItem;
            }
		}

		bool _enStart;
		/// <summary>
		/// Setting true restarts polling at the first sensor with a current request and starts the
		/// timer. Setting false only stores the value; the timer keeps running and replies are then
		/// ignored unless plug-in detection is on.
		/// </summary>
		public bool EnStart
		{
			set
			{
				_enStart = value;
				if (_enStart)
				{
					waitCount = 0;
					IsFinished = true;
					AddressIndex = 0;
					TransmitCommandMode = CommandMode_t.Current;
					CommandTimer.Start();
				}
			}
			get
			{
				return _enStart;
			}
		}

		private void PlayButton_Click(object sender, RoutedEventArgs e)
		{
			// Starting is allowed only while the port is open; otherwise the start button is set
			// back to its start state.
			if (settingClass.serialPort.IsOpen)
				EnStart = !EnStart;
			else
			{
				StartButton.IsStart = true;
			}
		}

		private void PlugInDetect_Checked(object sender, RoutedEventArgs e)
		{
			// Turning detection on starts the timer unless polling already runs.
			if (EnStart != true)
				CommandTimer.Start();
			RefreshDisplay();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (settingClass.serialPort.IsOpen)
			{
				if (settingClass.EnPlugInDectect.Object)
				{
					// While the setup guide is shown, the timer waits for NextButton_Click to
					// start it.
					if (GuideGrid.Visibility != Visibility.Visible)
						CommandTimer.Start();
					StartButton.Visibility = Visibility.Hidden;
					StartButton.IsEnabled = false;
				}
				RefreshDisplay();

			}
			else
			{
				//show no device message
				OnSerialPortErrorExeption();
			}

			// With no panel checked, the single-command area shows the all-sensors label.
			if (isActivated == false)
				SingleCommandAddress.Content = settingClass.language.Modbus_label_Podcast.Object;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// The timer keeps running while recording, so polling and logging go on when the view
			// is not shown.
			if (settingClass.EnPlugInDectect.Object && EnRecord == false)
				CommandTimer.Stop();
			RefreshDisplay();
		}

		private void FactoryReset_MouseEnter(object sender, MouseEventArgs e)
		{
			FactoryResetPopUp.IsOpen = true;
		}

		private void FactoryReset_MouseLeave(object sender, MouseEventArgs e)
		{
			FactoryResetPopUp.IsOpen = false;
		}

		private void ReScan_MouseEnter(object sender, MouseEventArgs e)
		{
			ReScanPopUp.IsOpen = true;
		}

		private void ReScan_MouseLeave(object sender, MouseEventArgs e)
		{
			ReScanPopUp.IsOpen = false;
		}

		private void SettingAddressLabel_MouseEnter(object sender, MouseEventArgs e)
		{
			SettingAddressPopUp.IsOpen = true;
		}

		private void SettingAddressLabel_MouseLeave(object sender, MouseEventArgs e)
		{
            SettingAddressPopUp.IsOpen = false;
        }

        /// <summary>
        /// The next tick scans from address 2 again. Sensors already known are kept, and
        /// InitialSearch does not add them twice.
        /// </summary>
        private void ReScan_Click(object sender, RoutedEventArgs e)
        {
            //initial conditions
            waitCount = 0;
            IsFinished = true;
            searchIndex = 1;
            settingClass.serialPort.RxBuffer.Clear();
            detectStep = AutoPlugInDetectStep.InitialSearch;
            ScanGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After confirmation it stops polling, drops every sensor, and sends SetAddress(0, 1),
        /// which writes address 1 to address 0, the Modbus broadcast address. It then shows the
        /// remove and plug-in guide, and NextButton_Click restarts the timer.
        /// </summary>
        private void FactoryReset_Click(object sender, RoutedEventArgs e)
        {
            if(MessageBox.Show(settingClass.language.Modbus_MessageBox_FactoryReset.Object, settingClass.language.Modbus_button_FactoryReset.Object, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                /// initial conditions, Journal number, DisplayPanel List
                CommandTimer.Stop();
                DisplayList.Clear();
                settingClass.ModbusViewData.Clear();
                Delay.Delaym(100);
                AddressIndex = 0;

                // The timer is stopped, so the reply to this request is never waited for.
                SetAddress(0, 1);

                RefreshDisplay();
                PanelUnSelected();
                LoadingSpinner.Visibility = Visibility.Hidden;
				GuideGrid.Visibility = Visibility.Visible;
				RemoveGuideGrid.Visibility = Visibility.Visible;
                NextButton.Content = settingClass.language.Modbus_Guide_NextButton_sub1.Object;
            }
        }

        private void ResetButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ResetButtonPopUp.IsOpen = true;
        }

        private void ResetButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ResetButtonPopUp.IsOpen = false;
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // With no panel checked, the reset goes to address 0 on the next free tick.
            if (SelectedDisplayPanel != null)
                SelectedDisplayPanel.ResetFlag.Object = true;
            else
                PodcastReset = true;
        }

		/// <summary>
		/// First click: hides the remove guide, shows the plug-in guide and the spinner, and starts
		/// the timer. Second click: closes the guide. The timer is started on both clicks.
		/// </summary>
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveGuideGrid.Visibility = Visibility.Hidden;
			CommandTimer.Start();
			if (PlugInGuideGrid.Visibility == Visibility.Collapsed)
			{
				LoadingSpinner.Visibility = Visibility.Visible;
				PlugInGuideGrid.Visibility = Visibility.Visible;
				NextButton.Content = settingClass.language.Modbus_Guide_NextButton_sub2.Object;
            }
			else
			{
                PlugInGuideGrid.Visibility = Visibility.Collapsed;
				GuideGrid.Visibility = Visibility.Hidden;
				NextButton.Content = settingClass.language.Modbus_Guide_NextButton_sub1.Object;
            }
		}

		private void DCButton_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedDisplayPanel != null)
			{
				SelectedDisplayPanel.MeasMode.Object = DisplayPanel.MeasureType_t.DCValue;
				// ModeFlag and ResetFlag are both set, so the mode change is followed by a reset
				// for this sensor.
				SelectedDisplayPanel.ModeFlag.Object = true;
                SelectedDisplayPanel.ResetFlag.Object = true;

                DCButton.Background = Brushes.Green;
                DCButton.BorderOpacity = 0.6;
                ACButton.Background = Brushes.White;
                ACButton.BorderOpacity = 0.2;
            }
            else
            {
                // With no panel checked, the Off step sends the DC mode to address 0 and then a
                // reset; each stored setting is updated to match.
                PodcastDC = true;

                foreach (object ms in settingClass.ModbusViewData)
                    (ms as ModbusViewData.SenserSetting).MeasMode.Object = DisplayPanel.MeasureType_t.DCValue;
            }
		}

		private void ACButton_Click(object sender, RoutedEventArgs e)
		{
			if (SelectedDisplayPanel != null)
			{
				SelectedDisplayPanel.MeasMode.Object = DisplayPanel.MeasureType_t.ACRMS;
				SelectedDisplayPanel.ModeFlag.Object = true;
                SelectedDisplayPanel.ResetFlag.Object = true;

                ACButton.Background = Brushes.Green;
                ACButton.BorderOpacity = 0.6;
                DCButton.Background = Brushes.White;
                DCButton.BorderOpacity = 0.2;
            }
            else
            {
                // The AC counterpart of the shared DC branch: mode to address 0, then a reset.
                PodcastAC = true;

                foreach (object ms in settingClass.ModbusViewData)
                    (ms as ModbusViewData.SenserSetting).MeasMode.Object = DisplayPanel.MeasureType_t.ACRMS;
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
			// A click outside the panel grids and the command panel clears the selection, and the
			// buttons then act on all sensors.
			if(C58Panel.IsMouseOver == false && C14Panel.IsMouseOver == false && CMDPanel.IsMouseOver == false)
			{
				foreach (DisplayPanel dp in DisplayList)
				{
					if (dp.IsChecked)
						dp.IsChecked = false;
				}
				PanelUnSelected();
				AddressCOMIndex = 0;
				SelectedDisplayPanel = null;
			}
        }

        private void ACButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ACButtonPopUp.IsOpen = true;
        }

        private void ACButton_MouseLeave(object sender, MouseEventArgs e)
        {
            ACButtonPopUp.IsOpen = false;
        }

        private void DCButton_MouseEnter(object sender, MouseEventArgs e)
        {
            DCButtonPopUp.IsOpen = true;
        }

        private void DCButton_MouseLeave(object sender, MouseEventArgs e)
        {
            DCButtonPopUp.IsOpen = false;
        }

        private void SettingEnTemp_MouseEnter(object sender, MouseEventArgs e)
        {
            EnTempPopUp.IsOpen = true;
        }

        private void SettingEnTemp_MouseLeave(object sender, MouseEventArgs e)
        {
            EnTempPopUp.IsOpen = false;
        }

        /// <summary>
        /// Same 50 ms period as CommandTimer; it is started and stopped only by EnRecord.
        /// </summary>
        private void RecordTimerInitial()
        {
            RecordTimer = new DispatcherTimer();
            RecordTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            RecordTimer.Tick += RecordTimer_Tick;
        }

        /// <summary>
        /// Clears the selection in the same way as a click on the empty background.
        /// </summary>
        private void PodcastButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (DisplayPanel dp in DisplayList)
            {
                if (dp.IsChecked)
                    dp.IsChecked = false;
            }
            PanelUnSelected();
            AddressCOMIndex = 0;
            SelectedDisplayPanel = null;
        }

		/// <summary>
		/// The getter returns the spinner only while no sensor exists, and null otherwise. The
		/// setter ignores its value and only raises a notification.
		/// </summary>
		public object AddPanel
		{
			set
			{
				OnPropertyChanged(" AddPanel");
			}
			get
			{
                if (DisplayList.Count < 1)
                    return LoadingSpinner;
                else
                    return null;
			}
		}

		/// <summary>
		/// Slot n shows the nth panel, and the slot right after the last panel shows AddPanel.
		/// Because AddPanel is null once any panel exists, the spinner only appears in D1. For
		/// example, with three panels D1 to D3 show them and D4 to D8 are empty.
		/// </summary>
		public object D1 { get { if (DisplayList.Count >= 1) return DisplayList.ElementAt(0); else return AddPanel; } }
		public object D2 { get { if (DisplayList.Count >= 2) return DisplayList.ElementAt(1); else if (DisplayList.Count == 1) return AddPanel; else return null; } }
		public object D3 { get { if (DisplayList.Count >= 3) return DisplayList.ElementAt(2); else if (DisplayList.Count == 2) return AddPanel; else return null; } }
		public object D4 { get { if (DisplayList.Count >= 4) return DisplayList.ElementAt(3); else if (DisplayList.Count == 3) return AddPanel; else return null; } }
		public object D5 { get { if (DisplayList.Count >= 5) return DisplayList.ElementAt(4); else if (DisplayList.Count == 4) return AddPanel; else return null; } }
		public object D6 { get { if (DisplayList.Count >= 6) return DisplayList.ElementAt(5); else if (DisplayList.Count == 5) return AddPanel; else return null; } }
		public object D7 { get { if (DisplayList.Count >= 7) return DisplayList.ElementAt(6); else if (DisplayList.Count == 6) return AddPanel; else return null; } }
		public object D8 { get { if (DisplayList.Count >= 8) return DisplayList.ElementAt(7); else if (DisplayList.Count == 7) return AddPanel; else return null; } }

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// DisplayList is a plain LinkedList with no change notification, so every change to it is
		/// followed by a call here to make the slot bindings re-read D1 to D8.
		/// </summary>
		private void RefreshDisplay()
		{
			OnPropertyChanged("");
		}

        /// <summary>
        /// Binds slot controls C1 to C8 to D1 to D8 on this control, so a refresh changes what each
        /// slot shows.
        /// </summary>
        private void Initial_DisplayPanel()
		{
			D1Binding = new Binding("D1");
			D1Binding.Source = this;

			D2Binding = new Binding("D2");
			D2Binding.Source = this;

			D3Binding = new Binding("D3");
			D3Binding.Source = this;

			D4Binding = new Binding("D4");
			D4Binding.Source = this;

			D5Binding = new Binding("D5");
			D5Binding.Source = this;

			D6Binding = new Binding("D6");
			D6Binding.Source = this;

			D7Binding = new Binding("D7");
			D7Binding.Source = this;

			D8Binding = new Binding("D8");
			D8Binding.Source = this;

			C1.SetBinding(ContentControl.ContentProperty, D1Binding);
			C2.SetBinding(ContentControl.ContentProperty, D2Binding);
			C3.SetBinding(ContentControl.ContentProperty, D3Binding);
			C4.SetBinding(ContentControl.ContentProperty, D4Binding);
			C5.SetBinding(ContentControl.ContentProperty, D5Binding);
			C6.SetBinding(ContentControl.ContentProperty, D6Binding);
			C7.SetBinding(ContentControl.ContentProperty, D7Binding);
			C8.SetBinding(ContentControl.ContentProperty, D8Binding);
		}

        /// <summary>
        /// Whether the single-address layout is showing; it keeps the show and hide animations from
        /// running twice.
        /// </summary>
        bool isActivated = false;

        /// <summary>
        /// Position in DisplayList and ModbusViewData of the sensor being polled, or of the sensor
        /// that last answered.
        /// </summary>
        int AddressIndex = 0;

        /// <summary>
        /// Switches the command area from the all-sensors layout to the single-address layout, once
        /// per selection.
        /// </summary>
        public void PanelSelected()
        {
            if (isActivated == false)
            {
                PodcastButton.IsEnabled = true;
                UIAnimation.DoubleAnimation(PodcastButton, UserControl.OpacityProperty, 0, 1, new TimeSpan(0, 0, 0, 0, 200));
                PodCastMode.Visibility = Visibility.Collapsed;
                SingleAddressMode.Visibility = Visibility.Visible;
                SingleCommandAddress.FontSize = 50;
                SingleCommandAddress.Margin = new Thickness(5, -5, 5, 0);
                UIAnimation.DoubleAnimation(SingleCommandPanel, StackPanel.HeightProperty, 0, 61.333, new TimeSpan(0, 0, 0, 0, 300));
                isActivated = true;
            }
        }

        /// <summary>
        /// Goes back to the all-sensors layout and shows the shared temperature setting. It clears
        /// the AC and DC highlights, since a shared mode has no single value.
        /// </summary>
        public void PanelUnSelected()
        {
            if (isActivated == true)
            {
                UIAnimation.DoubleAnimation(PodcastButton, UserControl.OpacityProperty, 1, 0, new TimeSpan(0, 0, 0, 0, 200));
                PodcastButton.IsEnabled = false;
                PodCastMode.Visibility = Visibility.Visible;
                SingleAddressMode.Visibility = Visibility.Collapsed;
                SingleCommandAddress.Content = settingClass.language.Modbus_label_Podcast.Object;
                SingleCommandAddress.FontSize = 25;
                SingleCommandAddress.Margin = new Thickness(5, -5, 5, 6);

                if (PodcastEnTemp)
                {
                    SettingEnTemp.Background = Brushes.Green;
                    SettingEnTemp.BorderOpacity = 0.6;
                }
                else
                {
                    SettingEnTemp.Background = Brushes.White;
                    SettingEnTemp.BorderOpacity = 0.2;
                }
                DCButton.Background = Brushes.White;
                DCButton.BorderOpacity = 0.2;
                ACButton.Background = Brushes.White;
                ACButton.BorderOpacity = 0.2;
                UIAnimation.DoubleAnimation(SingleCommandPanel, StackPanel.HeightProperty, 0, 61.333, new TimeSpan(0, 0, 0, 0, 300));
                isActivated = false;
            }
        }

        /// <summary>
        /// Unchecking clears the selection. Checking unchecks every other panel, selects this
        /// sensor's setting and syncs the address, mode and temperature controls with it.
        /// </summary>
        private void OnDisplayPanelChecked(DisplayPanel D)
		{
			if (D.IsChecked == false)
			{
				D.IsChecked = false;
				PanelUnSelected();
				AddressCOMIndex = 0;
                SelectedDisplayPanel = null;
            }
			else
			{
				foreach (DisplayPanel dp in DisplayList)
				{
					if (dp.IsChecked)
						dp.IsChecked = false;
				}

				D.IsChecked = true;
				SelectedDisplayPanel = settingClass.ModbusViewData[D.Address];
				PanelSelected();
				AddressCOMIndex = D.Address;
				SingleCommandAddress.Content = D.AddressText;

				string AddStr = string.Empty;
				// Puts back the addresses removed when the drop-down last opened, keeping the list
				// in order from "02H" to "14H". For example, with "02H", "04H" the entry at
				// position 1 is not "03H", so "03H" is inserted before "04H".
				for (int i = 1; i < maxaddress; i++)
				{
					AddStr = (i + 1).ToString("X2") + "H";
					if (Addresslist[i - 1] != AddStr)
					{
						Addresslist.AddBefore(Addresslist[i - 1], AddStr);
					}
				}

				SettingAddress.SelectedItem = (D.Address).ToString("X2") + "H";

				switch (D.MeasureType)
				{
					case DisplayPanel.MeasureType_t.DCValue:
						ACButton.Background = Brushes.White;
						ACButton.BorderOpacity = 0.2;
						DCButton.Background = Brushes.Green;
						DCButton.BorderOpacity = 0.6;
						break;
					case DisplayPanel.MeasureType_t.ACRMS:
						DCButton.Background = Brushes.White;
						DCButton.BorderOpacity = 0.2;
						ACButton.Background = Brushes.Green;
						ACButton.BorderOpacity = 0.6;
						break;
					case DisplayPanel.MeasureType_t.None:
						DCButton.Background = Brushes.White;
						DCButton.BorderOpacity = 0.2;
						ACButton.Background = Brushes.White;
						ACButton.BorderOpacity = 0.2;
						break;
				}
				if (D.EnTemp == true)
				{
					SettingEnTemp.Background = Brushes.Green;
					SettingEnTemp.BorderOpacity = 0.6;
				}
				else
				{
					SettingEnTemp.Background = Brushes.White;
					SettingEnTemp.BorderOpacity = 0.2;
				}
            }
		}

		private void AddButton_Clicked(object senders, RoutedEventArgs e2)
		{
			AddSenser();
		}

		/// <summary>
		/// Picks the address one above the highest in use, starting at 1. For example, panels at 2
		/// and 5 give 6, and no panels give 1. Nothing is added once eight panels exist.
		/// </summary>
		private void AddSenser()
		{
			byte addstr = 0x01;

			if (DisplayList.Count < 8)
			{
				foreach (var dp in DisplayList)
				{
					if (addstr <= dp.Address)
						addstr = (byte)(dp.Address + 1);
				}

				AddSenser(addstr);
			}
		}

		/// <summary>
		/// Returns false when eight panels exist or the address is already shown. Otherwise it adds
		/// the setting and its panel at the end of both lists, keeping them aligned.
		/// </summary>
		private bool AddSenser(byte address)
		{
			bool addflag = false;
			if (DisplayList.Count < 8)
			{
				foreach (var dp in DisplayList)
				{
					if (address == dp.Address)
						addflag = true;
				}
				if (addflag == true)
					return false;

				int dI;

				var dp1 = new DisplayPanel();
                // The panel's address, mode and temperature flag are bound to this setting, so
                // later changes to the setting show up on the panel.
                settingClass.ModbusViewData.AddSenser(new ModbusViewData.SenserSetting(address, DisplayPanel.MeasureType_t.None, false, false));
                dp1.SetBinding(DisplayPanel.AddressProperty, settingClass.ModbusViewData[address].Address.Binding);
                dp1.SetBinding(DisplayPanel.MeasureTypeProperty, settingClass.ModbusViewData[address].MeasMode.Binding);
                dp1.SetBinding(DisplayPanel.EnTempProperty, settingClass.ModbusViewData[address].EnTemp.Binding);
                // The control name uses the decimal address, e.g. "C12" for 0x0C.
                dp1.Name = "C" + address.ToString();
                DisplayList.AddLast(dp1);

                // Runs whenever the panel is loaded into a slot, so it starts in the measuring
                // state until its first reply.
                dp1.Loaded += (object sender, RoutedEventArgs e) =>
                {
                    dp1.OnTriggerBorder(Brushes.Orange, 0.4);
                    dp1.SetStatus(DisplayPanel.Status_t.Measuring);
                };

                dI = DisplayList.Count - 1;

				// Deletion is only flagged here; CommandTimer_Tick removes the sensor once
				// ModbusViewData raises DeleteInterruptFlag. A failed lookup is ignored.
				DisplayList.ElementAt(dI).CancelButtonClicked += (object sender, RoutedEventArgs e) =>
				{
					var dp = sender as DisplayPanel;
					try
					{
						settingClass.ModbusViewData[dp.Address].DeleteFlag.Object = true;
					}
					catch (Exception)
					{ }
				};
				DisplayList.ElementAt(dI).Checked += (object sender, RoutedEventArgs e) =>
				{
					var dp = sender as DisplayPanel;
					OnDisplayPanelChecked(dp);
				};
				// Clearing ReloadFlag lets the poll loop query this sensor again after a timeout.
				DisplayList.ElementAt(dI).ReloadButtonClicked += (object sender, RoutedEventArgs e) =>
				{
					var dp = sender as DisplayPanel;
					settingClass.ModbusViewData[dp.Address].ReloadFlag = false;
					dp.SetStatus(DisplayPanel.Status_t.Measuring);
					dp.OnTriggerBorder(Brushes.DarkOrange, 0.4);
				};

                RefreshDisplay();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Fills the address choices from "02H" to "14H". Address 01H is left out because the
		/// detection steps use it for a newly plugged device before moving it elsewhere.
		/// </summary>
		private void Initial_SingleCommandPanel()
		{
			for (int i = 2; i <= maxaddress; i++)
			{
				string st = i.ToString("X2") + "H";
				Addresslist.AddLast(st);
			}
			
			SettingAddress.SetBinding(ComboBox.ItemsSourceProperty, Addresslist.ObservableListBinding);
			SettingAddress.SetBinding(Selector.SelectedItemProperty, Addresslist.SelectedAddressBinding);
		}
		public void Intial_LoadSpinner()
		{
            LoadingSpinner = new LoadingSpinner();
			LoadingSpinner.Width = 150;
			LoadingSpinner.Height = 150;
			LoadingSpinner.Background = Brushes.White;
			LoadingSpinner.BorderOpacity = 0.1;
			LoadingSpinner.CornerRadius = new CornerRadius(5);
			LoadingSpinner.Margin = new Thickness(5, 5, 5, 5);
            RefreshDisplay();
		}

		/// <summary>
		/// Ticks every 50 ms; waitCount thresholds in CommandTimer_Tick count these ticks.
		/// </summary>
		public void Initial_Timer()
        {
            CommandTimer = new DispatcherTimer();
            CommandTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            CommandTimer.Tick += CommandTimer_Tick;
        }
    }
}
