/*
 * A WPF templated control that shows one measurement channel: a reading with its unit, a DC/AC
 * label, a temperature and a hex address, plus a selectable frame, a trigger highlight, a cancel
 * button and a reload button. Display strings are built in property callbacks, so setting
 * MeasureType, Temperature or Address rewrites MeasureTypeText, TempText or AddressText, and the
 * En flags switch the matching Visibility properties. Visual effects look up named parts of the
 * applied template and animate their Opacity, so most of them need OnApplyTemplate to have run
 * first. SetStatus moves the panel among three exclusive views, and the public IsPanel, IsLoad and
 * IsReload flags keep each fade from replaying. User input arrives through handlers wired in
 * OnApplyTemplate, which toggle IsChecked or IsCancelChecked and raise bubbling routed events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using TerminalCustomControl_Framework4.Librarys;

namespace TerminalCustomControl_Framework4
{
    /// <summary>
    /// Lookless control: the static constructor points DefaultStyleKey at this type, so its look
    /// comes from a style keyed by DisplayPanel, and every part named in the code below has to be
    /// supplied by that style's template.
    /// </summary>
    public class DisplayPanel : Control
    {
        /// <summary>
        /// Kind of reading shown as the DC/AC label. DC is 0, AC is 1 and NaN takes the next value,
        /// 2; DCValue, ACRMS and None are aliases with the same numbers, so the callbacks and
        /// IsValidReading treat them exactly like DC, AC and NaN.
        /// </summary>
        public enum MeasureType_t : int
        {
            DC = 0x00,
            AC = 0x01,
            NaN,
            DCValue = DC,
            ACRMS = AC,
            None = NaN
        }

        /// <summary>
        /// Three views chosen by SetStatus: Panel is 0, Loading 1 and Reload 2. Ok, Measuring and
        /// Error are aliases of those values, so SetStatus(Status_t.Error) runs the Reload branch.
        /// </summary>
        public enum Status_t : int
        {
            Panel,
            Loading,
            Reload,
            Ok = Panel,
            Measuring = Loading,
            Error = Reload
        }

        #region Control Component
        /// <summary>
        /// IsCancelChecked only flips when the cancel button is clicked, in OnCancelClick; its
        /// validate, coerce and changed callbacks pass the value through untouched.
        /// </summary>
        public static readonly DependencyProperty IsCancelCheckedProperty = DependencyProperty.Register("IsCancelChecked", typeof(bool), typeof(DisplayPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnCancelCheckedChanged, CoerceCancelChecked), IsCancelCheckedValid);
        public static readonly DependencyProperty IsMouseOnCancelButtonProperty = DependencyProperty.Register("IsMouseOnCancelButton", typeof(bool), typeof(DisplayPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, MouseOnCancelButtonChanged, CoerceMouseOnCancelButton), IsMouseOnCancelButtonValid);
        /// <summary>
        /// CurrentValue and Unit have no callbacks; their metadata defaults are NaN and "A", but
        /// both constructors set CurrentValue to 0.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(DisplayPanel), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(DisplayPanel), new PropertyMetadata(("A")));
        /// <summary>
        /// The NaN default is replaced by the constructors, and because the value then changes,
        /// OnCurrentReadingChanged fills MeasureTypeText. A number other than 0, 1 or 2 fails
        /// IsValidReading, and WPF then rejects that SetValue with an ArgumentException.
        /// </summary>
        public static readonly DependencyProperty MeasureTypeProperty = DependencyProperty.Register("MeasureType", typeof(MeasureType_t), typeof(DisplayPanel), new FrameworkPropertyMetadata(MeasureType_t.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, OnCurrentReadingChanged, CoerceCurrentReading), IsValidReading);
        public static readonly DependencyProperty MeasureTypeTextProperty = DependencyProperty.Register("MeasureTypeText", typeof(string), typeof(DisplayPanel), new PropertyMetadata((string.Empty)));
        /// <summary>
        /// EnMeasureType and EnTemp default to true, which agrees with the Visible defaults of the
        /// visibility properties they drive.
        /// </summary>
        public static readonly DependencyProperty EnMeasureTypeProperty = DependencyProperty.Register("EnMeasureType", typeof(bool), typeof(DisplayPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, OnEnMeasureTypeChanged, CoerceMeasureType));
        public static readonly DependencyProperty MeasureTypeVisibilityProperty = DependencyProperty.Register("MeasureTypeVisibility", typeof(Visibility), typeof(DisplayPanel), new PropertyMetadata((Visibility.Visible)));
        /// <summary>
        /// Default is NaN; the constructors set 0, which is a change, so OnTemperatureChanged runs
        /// and TempText becomes "0.0°C".
        /// </summary>
        public static readonly DependencyProperty TemperatureProperty = DependencyProperty.Register("Temperature", typeof(double), typeof(DisplayPanel), new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, OnTemperatureChanged, CoerceTemperaturereading), IsValidTemperature);
        public static readonly DependencyProperty TempTextProperty = DependencyProperty.Register("TempText", typeof(string), typeof(DisplayPanel), new PropertyMetadata((string.Empty)));
        public static readonly DependencyProperty EnTempProperty = DependencyProperty.Register("EnTemp", typeof(bool), typeof(DisplayPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, OnEnTempChanged, CoerceEnTemp));
        public static readonly DependencyProperty TempLabelVisibilityProperty = DependencyProperty.Register("TempLabelVisibility", typeof(Visibility), typeof(DisplayPanel), new PropertyMetadata((Visibility.Visible)));
        public static readonly DependencyProperty TempImageVisibilityProperty = DependencyProperty.Register("TempImageVisibility", typeof(Visibility), typeof(DisplayPanel), new PropertyMetadata((Visibility.Visible)));
        public static readonly DependencyProperty AddressTextProperty = DependencyProperty.Register("AddressText", typeof(string), typeof(DisplayPanel), new PropertyMetadata((string.Empty)));
        /// <summary>
        /// Metadata default is 0, yet CoerceAddress writes AddressText on every set, so new
        /// DisplayPanel(0, ...) still shows "00H" even though the value does not change and
        /// OnAdressChanged never runs.
        /// </summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(byte), typeof(DisplayPanel), new FrameworkPropertyMetadata((byte)(0x00), FrameworkPropertyMetadataOptions.AffectsMeasure, OnAdressChanged, CoerceAddress), IsValidAddress);


        /// <summary>
        /// All four events bubble and are raised with this control as source, so a parent can
        /// handle clicks from many panels in one handler and tell them apart by e.Source.
        /// </summary>
        public static RoutedEvent CancelButtonClickedEvent = EventManager.RegisterRoutedEvent("CancelButtonClicked", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(DisplayPanel));
        public event RoutedEventHandler CancelButtonClicked
        {
            add { AddHandler(CancelButtonClickedEvent, value); }
            remove { RemoveHandler(CancelButtonClickedEvent, value); }
        }

        /// <summary>
        /// Raised by OnClick after every toggle of IsChecked, for unchecking as well as checking,
        /// so handlers must read IsChecked to know which happened.
        /// </summary>
        public static RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(DisplayPanel));
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public static RoutedEvent MouseEnter_CancelButtonEvent = EventManager.RegisterRoutedEvent("MouseEnter_CancelButton", RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(DisplayPanel));
        public event RoutedEventHandler MouseEnter_CancelButton
        {
            add { AddHandler(MouseEnter_CancelButtonEvent, value); }
            remove { RemoveHandler(MouseEnter_CancelButtonEvent, value); }
        }

        /// <summary>
        /// Raised only by OnReloadClick, when the template's "reloadbutton" is clicked.
        /// </summary>
        public static RoutedEvent ReloadButtonClickedEvent = EventManager.RegisterRoutedEvent("ReloadButtonClicked", 
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DisplayPanel));
        public event RoutedEventHandler ReloadButtonClicked
        {
            add { AddHandler(ReloadButtonClickedEvent, value); }
            remove { RemoveHandler(ReloadButtonClickedEvent, value); }
        }

        /// <summary>
        /// Default 0.2 equals the resting opacity used by InnerBorderUnSelected; the selection
        /// fades act on the border's own Opacity and never write this property.
        /// </summary>
        public static readonly DependencyProperty InnerBorderOpacityProperty = DependencyProperty.Register("InnerBorderOpacity", typeof(double), 
            typeof(DisplayPanel), new PropertyMetadata(0.2));
        public static readonly DependencyProperty InnerBorderMarginProperty = DependencyProperty.Register("InnerBorderMargin", typeof(Thickness), typeof(DisplayPanel), new PropertyMetadata(new Thickness(5)));
        public static readonly DependencyProperty InnerBorderWitdhProperty = DependencyProperty.Register("InnerBorderWitdh", typeof(double), typeof(DisplayPanel), new PropertyMetadata(150.0));
        public static readonly DependencyProperty InnerBorderHeightProperty = DependencyProperty.Register("InnerBorderHeight", typeof(double), typeof(DisplayPanel), new PropertyMetadata(150.0));
        public static readonly DependencyProperty InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(DisplayPanel), new PropertyMetadata(System.Windows.Media.Brushes.White));
        public double InnerBorderOpacity
        {
            get { return (double)GetValue(InnerBorderOpacityProperty); }
            set { SetValue(InnerBorderOpacityProperty, value); }
        }
        public Thickness InnerBorderMargin
        {
            get { return (Thickness)GetValue(InnerBorderMarginProperty); }
            set { SetValue(InnerBorderMarginProperty, value); }
        }
        public double InnerBorderWitdh
        {
            get { return (double)GetValue(InnerBorderWitdhProperty); }
            set { SetValue(InnerBorderWitdhProperty, value); }
        }
        public double InnerBorderHeight
        {
            get { return (double)GetValue(InnerBorderHeightProperty); }
            set { SetValue(InnerBorderHeightProperty, value); }
        }
        public Brush InnerBorderBrush
        {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }
        /// <summary>
        /// Does nothing until a template with a Border named "InnerBorder" is applied, so IsChecked
        /// can be set before that. Opacity animates from 0.2 to 0.4 over 300 ms. Because From is
        /// fixed, toggling mid-animation jumps back to 0.2. The storyboard holds its end value, so
        /// Opacity stays at 0.4 afterwards, and InnerBorderOpacity is not touched.
        /// </summary>
        public static void InnerBorderSelected(DependencyObject d)
        {
            DisplayPanel panel = d as DisplayPanel;
            Border ib = panel.Template?.FindName("InnerBorder", panel) as Border;
            if (ib == null)
                return;
            DoubleAnimation DA = new DoubleAnimation();
            DA.From = 0.2;
            DA.To = 0.4;
            DA.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            Storyboard.SetTargetName(DA, ib.Name);
            Storyboard.SetTargetProperty(DA, new PropertyPath(UIElement.OpacityProperty));
            Storyboard STB = new Storyboard();
            STB.Children.Add(DA);
            STB.Begin(ib);
        }
        /// <summary>
        /// Reverse of InnerBorderSelected: fades the "InnerBorder" opacity from 0.4 to 0.2 over 300
        /// ms and returns quietly when the part is not there yet. From is fixed at 0.4, so cutting
        /// a select short makes the border jump up before it fades down.
        /// </summary>
        public static void InnerBorderUnSelected(DependencyObject d)
        {
            DisplayPanel panel = d as DisplayPanel;
            Border ib = panel.Template?.FindName("InnerBorder", panel) as Border;
            if (ib == null)
                return;
            DoubleAnimation DA = new DoubleAnimation();
            DA.From = 0.4;
            DA.To = 0.2;
            DA.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
            Storyboard.SetTargetName(DA, ib.Name);
            Storyboard.SetTargetProperty(DA, new PropertyPath(UIElement.OpacityProperty));
            Storyboard STB = new Storyboard();
            STB.Children.Add(DA);
            STB.Begin(ib);
        }

        /// <summary>
        /// Brush of the trigger highlight; OnTriggerBorder sets it and compares each incoming brush
        /// against it.
        /// </summary>
        public static readonly DependencyProperty TriggerBorderBrushProperty = DependencyProperty.Register("TriggerBorderBrush", typeof(Brush), typeof(DisplayPanel), new PropertyMetadata(System.Windows.Media.Brushes.White));
        public Brush TriggerBorderBrush
        {
            get { return (Brush)GetValue(TriggerBorderBrushProperty); }
            set { SetValue(TriggerBorderBrushProperty, value); }
        }

        /// <summary>
        /// Set true by OnTriggerBorder and false by OffTriggerBorder; both check it so each fade
        /// runs once per change of state.
        /// </summary>
        public static readonly DependencyProperty OnTriggerProperty = DependencyProperty.Register("OnTrigger", typeof(bool), typeof(DisplayPanel), new PropertyMetadata(false));
        public bool OnTrigger
        {
            get { return (bool)GetValue(OnTriggerProperty); }
            set { SetValue(OnTriggerProperty, value); }
        }

        /// <summary>
        /// Opacity the last OnTriggerBorder faded to; OffTriggerBorder starts its fade-out from
        /// this value so the highlight does not jump.
        /// </summary>
        private double From;
        /// <summary>
        /// Shows the "TriggerBorder" in the given brush, fading its opacity from 0 to To over 400
        /// ms. It does nothing when already on with the same brush instance, compared by reference,
        /// even if To differs; with a different brush it restarts from 0. Example:
        /// OnTriggerBorder(red, 0.8) fades 0 to 0.8 and stores From = 0.8. Call it only after the
        /// template is applied, as the border found by name is used directly.
        /// </summary>
        public void OnTriggerBorder(Brush brushes, double To)
        {
            if (!OnTrigger || TriggerBorderBrush != brushes)
            {
                Border ib = Template.FindName("TriggerBorder", this) as Border;
                TriggerBorderBrush = brushes;
                DoubleAnimation DA = new DoubleAnimation();
                DA.From = 0;
                DA.To = To;
                DA.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 400));
                Storyboard.SetTargetName(DA, ib.Name);
                Storyboard.SetTargetProperty(DA, new PropertyPath(UIElement.OpacityProperty));
                Storyboard STB = new Storyboard();
                STB.Children.Add(DA);
                STB.Begin(ib);
                TriggerBorderBrush = brushes;
                OnTrigger = true;
                From = To;
            }
        }

        /// <summary>
        /// Fades the trigger border from the stored From to 0 over 400 ms and clears OnTrigger; a
        /// no-op while the trigger is off. Example: after OnTriggerBorder(red, 0.8) it fades 0.8 to
        /// 0. TriggerBorderBrush keeps its last value.
        /// </summary>
        public void OffTriggerBorder()
        {
            if (OnTrigger)
            {
                Border ib = Template.FindName("TriggerBorder", this) as Border;
                DoubleAnimation DA = new DoubleAnimation();
                DA.From = From;
                DA.To = 0;
                DA.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 400));
                Storyboard.SetTargetName(DA, ib.Name);
                Storyboard.SetTargetProperty(DA, new PropertyPath(UIElement.OpacityProperty));
                Storyboard STB = new Storyboard();
                STB.Children.Add(DA);
                STB.Begin(ib);
                OnTrigger = false;
            }
        }

        /// <summary>
        /// Selection state. OnClick toggles it on each mouse press on the control, and both the
        /// coerce and changed callbacks start the InnerBorder fade.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(DisplayPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnCheckedChanged, CoerceChecked), IsCheckedValid);
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private static bool IsCheckedValid(object value)
        {
            return true;
        }

        /// <summary>
        /// Coercion runs on every SetValue, even when the value is unchanged, so setting IsChecked
        /// to its current value replays the matching fade; the value itself is returned as it came.
        /// </summary>
        private static object CoerceChecked(DependencyObject d, object baseValue)
        {
            if(!(bool)baseValue) InnerBorderUnSelected(d);
            else InnerBorderSelected(d);
            return (bool)baseValue;
        }

        /// <summary>
        /// Runs only when IsChecked really changes and picks the fade from the new value.
        /// </summary>
        private static void OnCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue) InnerBorderUnSelected(d);
            else InnerBorderSelected(d);
        }

        /// <summary>
        /// Starts at 0, as LoadSpinnerVisibility starts Collapsed and IsLoad starts false.
        /// </summary>
        public static readonly DependencyProperty LoadSpinnerOpacityProperty = DependencyProperty.Register("LoadSpinnerOpacity", typeof(double), 
            typeof(DisplayPanel), new PropertyMetadata(0.0));

        public double LoadSpinnerOpacity
        {
            get { return (double)GetValue(LoadSpinnerOpacityProperty); }
            set { SetValue(LoadSpinnerOpacityProperty, value); }
        }

        public static readonly DependencyProperty LoadSpinnerVisibilityProperty = DependencyProperty.Register("LoadSpinnerVisibility", typeof(Visibility), 
            typeof(DisplayPanel), new PropertyMetadata((Visibility.Collapsed)));
        public System.Windows.Visibility LoadSpinnerVisibility
        {
            get { return (Visibility)GetValue(LoadSpinnerVisibilityProperty); }
            set { SetValue(LoadSpinnerVisibilityProperty, value); }
        }

        /// <summary>
        /// Template parts stored by OnApplyTemplate so their click and hover events can be wired.
        /// </summary>
        private Button CancelButton;
        private ReloadButtton reloadButtton;
        /// <summary>
        /// Guards the control-level MouseDown subscription so a template applied again does not add
        /// a second toggle handler.
        /// </summary>
        private bool IsHandlerAdded = false;

        /// <summary>
        /// Public flags telling which views are showing; the On and Off methods check them so
        /// repeated calls do not replay fades. IsPanel starts true and the other two false, the
        /// same state SetStatus(Panel) produces.
        /// </summary>
        public bool IsLoad = false;
        public bool IsReload = false;
        public bool IsPanel = true;
        /// <summary>
        /// Makes the "loadspinner" part visible, then fades it from 0 to 1 over 400 ms; a no-op
        /// while IsLoad is set. Visibility is set first so the fade can be seen. Needs the template
        /// applied.
        /// </summary>
        public void OnLoading()
        {
            if (!IsLoad)
            {
                LoadingSpinner loadingSpinner = this.Template.FindName("loadspinner", this) as LoadingSpinner;
                LoadSpinnerVisibility = Visibility.Visible;
                UIAnimation.DoubleAnimation(loadingSpinner, UIElement.OpacityProperty, 0, 1, new TimeSpan(0, 0, 0, 0, 400));
                IsLoad = true;
            }
        }

        /// <summary>
        /// Mirror of OnLoading: opacity goes from 1 to 0 over 400 ms, and the spinner is collapsed
        /// when that fade ends, unless OnLoading has shown it again by then.
        /// </summary>
        public void OffLoading()
        {
            if (IsLoad)
            {
                LoadingSpinner loadingSpinner = this.Template.FindName("loadspinner", this) as LoadingSpinner;
                UIAnimation.DoubleAnimation(loadingSpinner, UIElement.OpacityProperty, 1, 0, new TimeSpan(0, 0, 0, 0, 400),
                    (sender, e) => { if (!IsLoad) LoadSpinnerVisibility = Visibility.Collapsed; });
                IsLoad = false;
            }
        }

        /// <summary>
        /// Default panel: address 01H, DC reading in amps, temperature and current 0. Each
        /// assignment goes through the property callbacks, so AddressText, MeasureTypeText and
        /// TempText are all filled here.
        /// </summary>
        public DisplayPanel()
        {
            this.Address = 0x01;

            this.MeasureType = MeasureType_t.DC;
            this.Unit = "A";
            this.Temperature = 0;
            this.CurrentValue = 0;
        }

        /// <summary>
        /// Same as the default constructor with a chosen address and reading kind. An invalid
        /// type_T fails IsValidReading and the constructor throws; passing MeasureType_t.NaN leaves
        /// the value unchanged, so MeasureTypeText stays empty.
        /// </summary>
        public DisplayPanel(byte address, MeasureType_t type_T)
        {
            this.Address = address;
            this.MeasureType = type_T;
            this.Unit = "A"; 
            this.Temperature = 0; 
            this.CurrentValue = 0; 
        }

        /// <summary>
        /// Starts Collapsed with opacity 0, which agrees with IsReload starting false.
        /// </summary>
        public static readonly DependencyProperty ReloadButtonVisibilityProperty = DependencyProperty.Register("ReloadButtonVisibility", typeof(Visibility), 
         typeof(DisplayPanel), new PropertyMetadata((Visibility.Collapsed)));
        public Visibility ReloadButtonVisibility
        {
            get { return (Visibility)GetValue(ReloadButtonVisibilityProperty); }
            set { SetValue(ReloadButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ReloadButtonOpacityProperty = DependencyProperty.Register("ReloadButtonOpacity", typeof(double),
            typeof(DisplayPanel), new PropertyMetadata(0.0));

        public double ReloadButtonOpacity
        {
            get { return (double)GetValue(ReloadButtonOpacityProperty); }
            set { SetValue(ReloadButtonOpacityProperty, value); }
        }

        /// <summary>
        /// Shows the "reloadbutton" part and fades it from 0 to 1 over 400 ms; repeat calls are
        /// ignored while IsReload is set.
        /// </summary>
        public void OnReload()
        {
            if (!IsReload)
            {
                ReloadButtton btn = this.Template.FindName("reloadbutton", this) as ReloadButtton;
                ReloadButtonVisibility = Visibility.Visible;
                UIAnimation.DoubleAnimation(btn, UIElement.OpacityProperty, 0, 1, new TimeSpan(0, 0, 0, 0, 400));
                IsReload = true;
            }
        }

        /// <summary>
        /// Mirror of OnReload: opacity goes from 1 to 0 over 400 ms, and the button is collapsed
        /// when that fade ends, unless OnReload has shown it again by then.
        /// </summary>
        public void OffReload()
        {
            if (IsReload)
            {
                ReloadButtton btn = this.Template.FindName("reloadbutton", this) as ReloadButtton;
                UIAnimation.DoubleAnimation(btn, UIElement.OpacityProperty, 1, 0, new TimeSpan(0, 0, 0, 0, 400),
                    (sender, e) => { if (!IsReload) ReloadButtonVisibility = Visibility.Collapsed; });
                IsReload = false;
            }
        }

        /// <summary>
        /// Defaults to 1; the panel fades animate the "MainGrid" element's own Opacity rather than
        /// this property.
        /// </summary>
        public static readonly DependencyProperty MainGridOpacityProperty = DependencyProperty.Register("MainGridOpacity", typeof(double),
            typeof(DisplayPanel), new PropertyMetadata(1.0));

        public double MainGridOpacity
        {
            get { return (double)GetValue(MainGridOpacityProperty); }
            set { SetValue(MainGridOpacityProperty, value); }
        }

        /// <summary>
        /// Fades "MainGrid" from 0 to 1 over 400 ms when it is hidden. Unlike the spinner and
        /// reload button, the grid's visibility is never changed, so while faded out it keeps its
        /// place in the layout.
        /// </summary>
        public void OnPanel()
        {
            if (!IsPanel)
            {
                Grid grid = this.Template.FindName("MainGrid", this) as Grid;
                UIAnimation.DoubleAnimation(grid, UIElement.OpacityProperty, 0, 1, new TimeSpan(0, 0, 0, 0, 400));
                IsPanel = true;
            }
        }

        /// <summary>
        /// Fades "MainGrid" from 1 to 0 over 400 ms when it is showing; only its opacity changes.
        /// </summary>
        public void OffPanel()
        {
            if (IsPanel)
            {
                Grid grid = this.Template.FindName("MainGrid", this) as Grid;
                UIAnimation.DoubleAnimation(grid, UIElement.OpacityProperty, 1, 0, new TimeSpan(0, 0, 0, 0, 400));
                IsPanel = false;
            }
        }

        /// <summary>
        /// Last status passed to SetStatus. Setting Status directly only stores the value and
        /// starts no animation.
        /// </summary>
        private Status_t _Status = Status_t.Panel;
        public Status_t Status { get { return _Status; } set { _Status = value; } }
        /// <summary>
        /// Switches to one view by hiding the other two and then showing the chosen one; Off calls
        /// for views already hidden do nothing because of the flags. Example: from Panel,
        /// SetStatus(Loading) fades MainGrid out, skips OffReload and fades the spinner in. A value
        /// outside the three cases only updates Status.
        /// </summary>
        public void SetStatus(Status_t status)
        {
            Status = status;
            switch (status)
            {
                case Status_t.Panel:
                    OffLoading();
                    OffReload();
                    OnPanel();
                    break;
                case Status_t.Loading:
                    OffPanel();
                    OffReload();
                    OnLoading();
                    break;
                case Status_t.Reload:
                    OffPanel();
                    OffLoading();
                    OnReload();
                    break;
            }
        }
        #endregion Control Component
        public bool IsCancelChecked
        {
            get { return (bool)GetValue(IsCancelCheckedProperty); }
            set { SetValue(IsCancelCheckedProperty, value); }
        }

        private static bool IsCancelCheckedValid(object value)
        {
            return true;
        }

        private static object CoerceCancelChecked(DependencyObject d, object baseValue)
        {
            return (bool)baseValue;
        }

        private static void OnCancelCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Set true when the mouse enters the cancel button and false when it leaves, by handlers
        /// wired in OnApplyTemplate; its callbacks pass values through.
        /// </summary>
        public bool IsMouseOnCancelButton
        {
            get { return (bool)GetValue(IsMouseOnCancelButtonProperty); }
            set { SetValue(IsMouseOnCancelButtonProperty, value); }
        }

        private static object CoerceMouseOnCancelButton(DependencyObject d, object baseValue)
        {
            return (bool)baseValue;
        }

        private static void MouseOnCancelButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static bool IsMouseOnCancelButtonValid(object value)
        {
            return true;
        }




        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public MeasureType_t MeasureType
        {
            get { return (MeasureType_t)GetValue(MeasureTypeProperty); }
            set { SetValue(MeasureTypeProperty, value); }
        }

        /// <summary>
        /// Accepts only the numbers 0, 1 and 2, and the aliases pass because they share those
        /// numbers. Returning false, for instance for (MeasureType_t)3, makes WPF reject the set
        /// with an ArgumentException.
        /// </summary>
        private static bool IsValidReading(object value)
        {
            MeasureType_t m_Value = (MeasureType_t)value;
            switch (m_Value)
            {
                case MeasureType_t.AC:
                case MeasureType_t.DC:
                case MeasureType_t.NaN:
                    return true;
            }
            return false;
        }

        private static object CoerceCurrentReading(DependencyObject d, object baseValue)
        {
            return (MeasureType_t)baseValue;
        }

        /// <summary>
        /// Turns the reading kind into its label: AC gives "AC", DC gives "DC", and NaN or None
        /// clears it to an empty string.
        /// </summary>
        private static void OnCurrentReadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayPanel panel = d as DisplayPanel;
            switch ((MeasureType_t)e.NewValue)
            {
                case MeasureType_t.AC:
                    panel.MeasureTypeText = "AC";
                    break;
                case MeasureType_t.DC:
                    panel.MeasureTypeText = "DC";
                    break;
                default:
                    panel.MeasureTypeText = "";
                    break;
            }
        }

        public string MeasureTypeText
        {
            get { return (string)GetValue(MeasureTypeTextProperty); }
            set { SetValue(MeasureTypeTextProperty, value); }
        }

        public bool EnMeasureType
        {
            get { return (bool)GetValue(EnMeasureTypeProperty); }
            set { SetValue(EnMeasureTypeProperty, value); }
        }

        /// <summary>
        /// Runs on every set, so MeasureTypeVisibility follows EnMeasureType even when the same
        /// value is set again. False maps to Hidden, which keeps the label's space in the layout,
        /// not to Collapsed.
        /// </summary>
        private static object CoerceMeasureType(DependencyObject d, object baseValue)
        {
            DisplayPanel panel = d as DisplayPanel;
            if ((bool)baseValue)
            {
                panel.MeasureTypeVisibility = Visibility.Visible;
            }
            else
            {
                panel.MeasureTypeVisibility = Visibility.Hidden;
            }
            return (bool)baseValue;
        }

        /// <summary>
        /// Repeats the coercion's mapping when EnMeasureType really changes.
        /// </summary>
        private static void OnEnMeasureTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayPanel panel = d as DisplayPanel;
            if ((bool)e.NewValue)
            {
                panel.MeasureTypeVisibility = Visibility.Visible;
            }
            else
            {
                panel.MeasureTypeVisibility = Visibility.Hidden;
            }
        }

        public Visibility MeasureTypeVisibility
        {
            get { return (Visibility)GetValue(MeasureTypeVisibilityProperty); }
            set { SetValue(MeasureTypeVisibilityProperty, value); }
        }

        public double Temperature
        {
            get { return (double)GetValue(TemperatureProperty); }
            set { SetValue(TemperatureProperty, value); }
        }
        private static bool IsValidTemperature(object value)
        {
            return true;
        }

        private static object CoerceTemperaturereading(DependencyObject d, object baseValue)
        {
            return (double)baseValue;
        }

        /// <summary>
        /// Formats with one decimal in the current culture and appends °C, so the decimal mark
        /// follows the culture. Example: 23.46 gives "23.5°C". Every double passes
        /// IsValidTemperature, so NaN and infinities are shown as .NET prints them.
        /// </summary>
        private static void OnTemperatureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayPanel panel = d as DisplayPanel;
            string s1 = ((double)e.NewValue).ToString("F1");
            panel.TempText = s1 + "°C";
        }

        public string TempText
        {
            get { return (string)GetValue(TempTextProperty); }
            set { SetValue(TempTextProperty, value); }
        }

        public bool EnTemp
        {
            get { return (bool)GetValue(EnTempProperty); }
            set { SetValue(EnTempProperty, value); }
        }

        /// <summary>
        /// Same pattern as CoerceMeasureType: label and image are shown or hidden together, using
        /// Hidden rather than Collapsed, on every set.
        /// </summary>
        private static object CoerceEnTemp(DependencyObject d, object baseValue)
        {
            DisplayPanel panel = d as DisplayPanel;
            if ((bool)baseValue)
            {
                panel.TempLabelVisibility = Visibility.Visible;
                panel.TempImageVisibility = Visibility.Visible;
            }
            else
            {
                panel.TempLabelVisibility = Visibility.Hidden;
                panel.TempImageVisibility = Visibility.Hidden;
            }
            return (bool)baseValue;
        }

        private static void OnEnTempChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayPanel panel = d as DisplayPanel;
            if ((bool)e.NewValue)
            {
                panel.TempLabelVisibility = Visibility.Visible;
                panel.TempImageVisibility = Visibility.Visible;
            }
            else
            {
                panel.TempLabelVisibility = Visibility.Hidden;
                panel.TempImageVisibility = Visibility.Hidden;
            }
        }

        public Visibility TempLabelVisibility
        {
            get { return (Visibility)GetValue(TempLabelVisibilityProperty); }
            set { SetValue(TempLabelVisibilityProperty, value); }
        }

        public Visibility TempImageVisibility
        {
            get { return (Visibility)GetValue(TempImageVisibilityProperty); }
            set { SetValue(TempImageVisibilityProperty, value); }
        }

        public string AddressText
        {
            get { return (string)GetValue(AddressTextProperty); }
            set { SetValue(AddressTextProperty, value); }
        }

        public byte Address
        {
            get { return (byte)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }
        private static bool IsValidAddress(object value)
        {
            return true;
        }

        /// <summary>
        /// Formats the address as two upper-case hex digits plus "H", for example 10 gives "0AH"
        /// and 255 gives "FFH". Doing this in coercion covers sets that leave the value unchanged,
        /// which the changed callback misses.
        /// </summary>
        private static object CoerceAddress(DependencyObject d, object baseValue)
        {
            DisplayPanel panel = d as DisplayPanel;
            panel.AddressText = ((byte)baseValue).ToString("X2") + "H";
            return (byte)baseValue;
        }
        private static void OnAdressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayPanel panel = d as DisplayPanel;
            panel.AddressText = ((byte)e.NewValue).ToString("X2") + "H";
        }

        /// <summary>
        /// Makes the control use the style keyed by its own type instead of the one for Control, so
        /// its template, with all the named parts, comes from that style.
        /// </summary>
        static DisplayPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DisplayPanel), new FrameworkPropertyMetadata(typeof(DisplayPanel)));
        }

        /// <summary>
        /// Looks up "CancelButton" and "reloadbutton" and wires their events; both must exist in
        /// the template because the lookups are used without a null check. These handlers sit on
        /// the part instances, while the MouseDown subscription below sits on the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            CancelButton = this.Template.FindName("CancelButton", this) as Button;
            CancelButton.Click += (object sender, RoutedEventArgs args) => OnCancelClick();
            CancelButton.MouseEnter += (object sender, System.Windows.Input.MouseEventArgs args) => OnMouseEnterCancelButtton();
            CancelButton.MouseLeave += (object sender, System.Windows.Input.MouseEventArgs args) => IsMouseOnCancelButton = false;

            reloadButtton = this.Template.FindName("reloadbutton", this) as ReloadButtton;
            reloadButtton.Click += (object sender, RoutedEventArgs args) => OnReloadClick();
            // Any mouse button pressed anywhere on the control toggles the selection. The handler
            // is on the control itself, so a later template does not add it again.
            if (!IsHandlerAdded)
                this.MouseDown += (object sender, System.Windows.Input.MouseButtonEventArgs args) => OnClick();
            IsHandlerAdded = true;
        }

        /// <summary>
        /// Sets the hover flag before raising MouseEnter_CancelButton, so handlers already see
        /// IsMouseOnCancelButton as true.
        /// </summary>
        protected virtual void OnMouseEnterCancelButtton()
        {
            // True while the mouse is on the button; the button's MouseLeave sets it back to false.
            IsMouseOnCancelButton = true;
            RaiseEvent(new RoutedEventArgs(MouseEnter_CancelButtonEvent, this));
        }

        /// <summary>
        /// Flips IsCancelChecked before raising CancelButtonClicked, so handlers already see the
        /// new value.
        /// </summary>
        protected virtual void OnCancelClick()
        {
            IsCancelChecked = !IsCancelChecked;
            RaiseEvent(new RoutedEventArgs(CancelButtonClickedEvent, this));
        }

        /// <summary>
        /// Toggles selection first, which starts the InnerBorder fade, then raises Checked.
        /// </summary>
        protected virtual void OnClick()
        {
            IsChecked = !IsChecked;
            RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        /// <summary>
        /// Only raises ReloadButtonClicked and changes no state; the button stays shown until
        /// OffReload or SetStatus hides it.
        /// </summary>
        protected virtual void OnReloadClick()
        {
            RaiseEvent(new RoutedEventArgs(ReloadButtonClickedEvent, this));
        }
    }
}
