/*
 * Defines a set of WPF custom controls that add dependency properties, mostly opacities, corner
 * radii and margins, for their styles to bind to. Each one points DefaultStyleKey at its own type
 * so the themed style for that type is used. Three of them add behaviour in code. AddButton flips
 * IsChecked on a mouse press and raises a bubbling Clicked routed event. CurrentTextBox splits a
 * numeric Current reading into sign, integer and fractional strings, and CustomComboBox toggles
 * its drop-down when a press and a release both land on a grid named InnerGrid in its template.
 */
using System;


using System.Globalization;




using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;

namespace TerminalCustomControl_Framework4 {
  /// <summary>
  /// Derives from Control rather than a button class, so there is no built-in Click. Clicking is
  /// wired by hand through MouseDown in OnApplyTemplate, which means the toggle happens on press,
  /// not on release.
  /// </summary>
  public class AddButton : System.Windows.Controls.Control {
    
    /// <summary>
    /// IsChecked defaults to false, and AffectsMeasure invalidates the control's measure on each
    /// change so layout runs again. The validate callback accepts every value and the coerce
    /// callback returns the value unchanged, so any bool set is stored as given.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty =
    DependencyProperty.Register("IsChecked", typeof(bool), typeof(AddButton),
    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnCheckedChanged, CoerceChecked), IsCheckedValid);

    public bool IsChecked { get { return (bool)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

    private static bool IsCheckedValid(object value) {
      return true;
    }

    private static object CoerceChecked(DependencyObject d, object baseValue) {
      return (bool)baseValue;
    }

    private static void OnCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    }

    /// <summary>
    /// Assigned in the static constructor, which runs before the first instance is created, so
    /// instance code that adds handlers or raises the event sees a registered RoutedEvent.
    /// </summary>
    public static RoutedEvent ClickedEvent;

    /// <summary>
    /// Handlers attached here run after OnClick has already flipped IsChecked. Because the event
    /// bubbles, ancestors can also catch it with AddHandler(AddButton.ClickedEvent, ...).
    /// </summary>
    public event RoutedEventHandler Clicked { add { AddHandler(ClickedEvent, value); } remove { RemoveHandler(ClickedEvent, value); } }
    static AddButton() {
      // Overriding DefaultStyleKey makes WPF look up the style keyed by typeof(AddButton) instead
      // of the Control base style, usually from the theme resource dictionary.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(AddButton), new FrameworkPropertyMetadata(typeof(AddButton)));
      ClickedEvent = EventManager.RegisterRoutedEvent("Clicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AddButton));
    }
    /// <summary>
    /// Per-instance flag, set once OnApplyTemplate has run for the first time.
    /// </summary>
    private bool IsHandlerAdded = false;
    public override void OnApplyTemplate() {
      // The handler is on the control itself, so a later template does not add it again.
      if (!IsHandlerAdded) MouseDown += (sender, args) => OnClick();
      IsHandlerAdded = true;
      base.OnApplyTemplate();
    }
    /// <summary>
    /// IsChecked is toggled before the event is raised, so a Clicked handler that reads IsChecked
    /// gets the new value. For example, false becomes true, then Clicked fires with this control as
    /// source. An override that skips the base call loses both the toggle and the event.
    /// </summary>
    protected virtual void OnClick() {
      IsChecked = !IsChecked;
      RaiseEvent(new RoutedEventArgs(ClickedEvent, this));
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// Extends Button with four template-facing properties and no behaviour of its own. Its defaults
  /// are TextOpacity and BorderOpacity of 1.0 and a zero TextMargin and CornerRadius. The
  /// properties are registered with this class as owner, so they are separate from CustomButton's
  /// properties of the same names.
  /// </summary>
  public class BasicButtom : System.Windows.Controls.Button {

    public static readonly DependencyProperty TextMarginProperty =
    DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(BasicButtom), new PropertyMetadata(new Thickness(0)));

    /// <summary>
    /// The default must be the double literal 1.0. WPF checks that a default value's type matches
    /// the registered type, and an int 1 would make registration throw.
    /// </summary>
    public static readonly DependencyProperty TextOpacityProperty =
    DependencyProperty.Register("TextOpacity", typeof(double), typeof(BasicButtom), new PropertyMetadata(1.0));

    public static readonly DependencyProperty BorderOpacityProperty =
    DependencyProperty.Register("BorderOpacity", typeof(double), typeof(BasicButtom), new PropertyMetadata(1.0));

    public static readonly DependencyProperty CornerRadiusProperty =
    DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(BasicButtom), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));

    public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

    public Thickness TextMargin { get { return (Thickness)GetValue(TextMarginProperty); } set { SetValue(TextMarginProperty, value); } }
    public double TextOpacity { get { return (double)GetValue(TextOpacityProperty); } set { SetValue(TextOpacityProperty, value); } }
    public double BorderOpacity { get { return (double)GetValue(BorderOpacityProperty); } set { SetValue(BorderOpacityProperty, value); } }
    static BasicButtom() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(BasicButtom), new FrameworkPropertyMetadata(typeof(BasicButtom)));
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// Turns the double Current into three strings, SignText, IntergerText and DigitText, for the
  /// template to show.
  /// </summary>
  public class CurrentTextBox : System.Windows.Controls.Control {
    /// <summary>
    /// The default is NaN, and WPF does not call the change callback for a default value. Until
    /// Current is first set, the text properties keep their own defaults: a space, "12" and ".34".
    /// </summary>
    public static readonly DependencyProperty CurrentProperty =
    DependencyProperty.Register("Current", typeof(double), typeof(CurrentTextBox),
    new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure, OnCurrentReadingChanged, CoerceCurrentReading), IsValidReading);

    public double Current { get { return (double)GetValue(CurrentProperty); } set { SetValue(CurrentProperty, value); } }

    private static bool IsValidReading(object value) {
      return true;
    }
    private static object CoerceCurrentReading(DependencyObject d, object baseValue) {
      return (double)baseValue;
    }
    /// <summary>
    /// The callback is attached only to CurrentProperty on this type, so d is a CurrentTextBox.
    /// Trace for -12.3456: SignText becomes "-", the absolute value 12.3456 is at least 10 so "F2"
    /// is used, "12.35" is split, IntergerText becomes "12" and DigitText becomes ".35".
    /// </summary>
    private static void OnCurrentReadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      CurrentTextBox current = d as CurrentTextBox;
      Double reading = (double)e.NewValue;
      // The comparison is false for NaN and for negative zero, so both get a space rather than
      // "-".
      if (reading < 0) current.SignText = "-";
      else current.SignText = " ";
      reading = Math.Abs(reading);
      // SignText is set before this check, so a NaN or infinite reading, which has no digits to
      // split, clears the sign to a space or "-" but leaves IntergerText and DigitText showing the
      // previous reading.
      if (Double.IsNaN(reading) || Double.IsInfinity(reading)) return;
      string stringFormat;
      // The number of decimals shrinks as the integer part grows. For example, 123.44 gives
      // "123.4", 12.344 gives "12.34" and 5 gives "5.000".
      if (reading >= 100) stringFormat = "F1";
      else if (reading >= 10) stringFormat = "F2";
      else stringFormat = "F3";
      // InvariantCulture fixes the separator as '.', so Split('.') yields the integer digits in
      // results[0] and the decimals in results[1]. With a comma-separator culture there would be
      // only one element and results[1] would throw.
      string[] results = reading.ToString(stringFormat, CultureInfo.InvariantCulture).Split('.');
      current.IntergerText = results[0];
      current.DigitText = "." + results[1];
    }

    /// <summary>
    /// The three text properties have no callbacks. A value written directly is shown until Current
    /// next changes, which overwrites IntergerText and DigitText unless the new reading is NaN or
    /// infinite.
    /// </summary>
    public static readonly DependencyProperty SignTextProperty =
    DependencyProperty.Register("SignText", typeof(string), typeof(CurrentTextBox), new PropertyMetadata(" "));

    public string SignText { get { return (string)GetValue(SignTextProperty); } set { SetValue(SignTextProperty, value); } }

    public static readonly DependencyProperty IntergerTextProperty =
    DependencyProperty.Register("IntergerText", typeof(string), typeof(CurrentTextBox), new PropertyMetadata("12"));

    public string IntergerText { get { return (string)GetValue(IntergerTextProperty); } set { SetValue(IntergerTextProperty, value); } }

    public static readonly DependencyProperty DigitTextProperty =
    DependencyProperty.Register("DigitText", typeof(string), typeof(CurrentTextBox), new PropertyMetadata(".34"));

    public string DigitText { get { return (string)GetValue(DigitTextProperty); } set { SetValue(DigitTextProperty, value); } }
    static CurrentTextBox() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CurrentTextBox), new FrameworkPropertyMetadata(typeof(CurrentTextBox)));
    }
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
    }
    private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      CurrentTextBox current = d as CurrentTextBox;
      Double reading = (double)e.NewValue;
      if (reading < 0) current.SignText = "-";
      else current.SignText = " ";
      double integer = Math.Truncate(Math.Abs(reading));
      double digit = Math.Abs(reading) - integer;
      if (integer >= 100) digit *= 10;
      else if (integer >= 10) digit *= 100;
      else digit *= 1000;
      current.IntergerText = integer.ToString("F0");
      current.DigitText = "." + digit.ToString("F0");
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// Same shape as BasicButtom: a Button with TextMargin, TextOpacity, BorderOpacity and
  /// CornerRadius registered under its own owner type and its own default style key, and no code
  /// behaviour.
  /// </summary>
  public class CustomButton : System.Windows.Controls.Button {

    public static readonly DependencyProperty TextMarginProperty =
    DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(CustomButton), new PropertyMetadata(new Thickness(0)));

    public static readonly DependencyProperty TextOpacityProperty =
    DependencyProperty.Register("TextOpacity", typeof(double), typeof(CustomButton), new PropertyMetadata(1.0));

    public static readonly DependencyProperty BorderOpacityProperty =
    DependencyProperty.Register("BorderOpacity", typeof(double), typeof(CustomButton), new PropertyMetadata(1.0));

    public static readonly DependencyProperty CornerRadiusProperty =
    DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CustomButton), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));

    public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

    public Thickness TextMargin { get { return (Thickness)GetValue(TextMarginProperty); } set { SetValue(TextMarginProperty, value); } }
    public double TextOpacity { get { return (double)GetValue(TextOpacityProperty); } set { SetValue(TextOpacityProperty, value); } }
    public double BorderOpacity { get { return (double)GetValue(BorderOpacityProperty); } set { SetValue(BorderOpacityProperty, value); } }
    static CustomButton() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomButton), new FrameworkPropertyMetadata(typeof(CustomButton)));
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// A ComboBox whose template is expected to have a Grid named InnerGrid. Clicking that grid opens
  /// or closes the drop-down, in addition to whatever the template's toggle button does.
  /// </summary>
  public class CustomComboBox : System.Windows.Controls.ComboBox {

    public static readonly DependencyProperty ToggleButton_OpacityProperty =
    DependencyProperty.Register("ToggleButton_Opacity", typeof(double), typeof(CustomComboBox), new PropertyMetadata(0.20));

    public static readonly DependencyProperty Border_OpacityProperty =
    DependencyProperty.Register("Border_Opacity", typeof(double), typeof(CustomComboBox), new PropertyMetadata(0.20));

    public static readonly DependencyProperty ToggleButton_CornerRadiusProperty =
    DependencyProperty.Register("ToggleButton_CornerRadius", typeof(CornerRadius), typeof(CustomComboBox), new PropertyMetadata(new CornerRadius(0, 5, 5, 0)));

    /// <summary>
    /// CornerRadius takes top-left, top-right, bottom-right, bottom-left, so this default rounds
    /// only the left corners by 5. ToggleButton_CornerRadius above rounds only the right corners.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
    DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CustomComboBox), new PropertyMetadata(new CornerRadius(5, 0, 0, 5)));

    public double ToggleButton_Opacity { get { return (double)GetValue(ToggleButton_OpacityProperty); } set { SetValue(ToggleButton_OpacityProperty, value); } }
    public double Border_Opacity { get { return (double)GetValue(Border_OpacityProperty); } set { SetValue(Border_OpacityProperty, value); } }
    public CornerRadius ToggleButton_CornerRadius { get { return (CornerRadius)GetValue(ToggleButton_CornerRadiusProperty); } set { SetValue(ToggleButton_CornerRadiusProperty, value); } }
    public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

    /// <summary>
    /// Records that the current press began on InnerGrid. A press that starts elsewhere and is
    /// released over the grid therefore does not toggle the drop-down.
    /// </summary>
    private bool IsMouseDown = false;
    private Grid InnerGrid;
    static CustomComboBox() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomComboBox), new FrameworkPropertyMetadata(typeof(CustomComboBox)));
    }
    public override void OnApplyTemplate() {
      // FindName searches the applied template's namescope with this control as templated parent.
      // It runs each time a template is applied, so a replacement InnerGrid gets its own pair of
      // handlers.
      InnerGrid = this.Template.FindName("InnerGrid", this) as Grid;

      InnerGrid.MouseDown += (sender, e) => {
        IsMouseDown = true;
      };

      // The flag is cleared on every release, so the next toggle needs a fresh press on the grid.
      InnerGrid.MouseUp += (sender, e) => {
        if (IsMouseDown) { IsDropDownOpen = !IsDropDownOpen; }
        IsMouseDown = false;
      };

      base.OnApplyTemplate();
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// A Label with an extra Text string plus opacity, corner and margin properties for its template.
  /// Text defaults to an empty string and the opacities default to 1.0.
  /// </summary>
  public class CustomLabel : System.Windows.Controls.Label {
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CustomLabel), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty BorderOpacityProperty = DependencyProperty.Register("BorderOpacity", typeof(double), typeof(CustomLabel), new PropertyMetadata(1.0));
    /// <summary>
    /// PropertyMetadata with no default value gives a value type its zero value, so CornerRadius
    /// and TextMargin here start as all zeros.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CustomLabel), new PropertyMetadata());
    public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(CustomLabel), new PropertyMetadata());

    public static readonly DependencyProperty TextOpacityProperty =
    DependencyProperty.Register("TextOpacity", typeof(double), typeof(CustomLabel), new PropertyMetadata(1.0));

    public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    public double BorderOpacity { get { return (double)GetValue(BorderOpacityProperty); } set { SetValue(BorderOpacityProperty, value); } }
    public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
    public Thickness TextMargin { get { return (Thickness)GetValue(TextMarginProperty); } set { SetValue(TextMarginProperty, value); } }

    public double TextOpacity { get { return (double)GetValue(TextOpacityProperty); } set { SetValue(TextOpacityProperty, value); } }
    static CustomLabel() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomLabel), new FrameworkPropertyMetadata(typeof(CustomLabel)));
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// A TextBox with style properties for its border and text, plus a DefaultContent group (text,
  /// font size, brush, opacity and margin) that the template can bind to. None of these properties
  /// has code attached.
  /// </summary>
  public class CustomTextBox : System.Windows.Controls.TextBox {

    public static readonly DependencyProperty CornerRadiusProperty =
    DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CustomTextBox), new PropertyMetadata(new CornerRadius(0)));

    public static readonly DependencyProperty BorderOpacityProperty =
    DependencyProperty.Register("BorderOpacity", typeof(double), typeof(CustomTextBox), new PropertyMetadata(1.0));

    public static readonly DependencyProperty FontOpacityProperty =
    DependencyProperty.Register("FontOpacity", typeof(double), typeof(CustomTextBox), new PropertyMetadata(1.0));

    public static readonly DependencyProperty TextMarginProperty =
    DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(CustomTextBox), new PropertyMetadata(new Thickness(1)));

    /// <summary>
    /// 12.0 is written as a double so that it matches the registered double type.
    /// </summary>
    public static readonly DependencyProperty DefaultContentFontSizeProperty =
    DependencyProperty.Register("DefaultContentFontSize", typeof(double), typeof(CustomTextBox), new PropertyMetadata(12.0));

    /// <summary>
    /// Brushes.Black is a frozen shared brush, so every instance without a local value uses the
    /// same object.
    /// </summary>
    public static readonly DependencyProperty DefaultContentForegroundProperty =
    DependencyProperty.Register("DefaultContentForeground", typeof(Brush), typeof(CustomTextBox), new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty DefaultContentOpacityProperty =
    DependencyProperty.Register("DefaultContentOpacity", typeof(double), typeof(CustomTextBox), new PropertyMetadata(1.0));

    public static readonly DependencyProperty DefaultContentProperty =
    DependencyProperty.Register("DefaultContent", typeof(string), typeof(CustomTextBox), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DefaultContentMarginProperty =
    DependencyProperty.Register("DefaultContentMargin", typeof(Thickness), typeof(CustomTextBox), new PropertyMetadata(new Thickness(1)));

    public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
    public double BorderOpacity { get { return (double)GetValue(BorderOpacityProperty); } set { SetValue(BorderOpacityProperty, value); } }
    public double FontOpacity { get { return (double)GetValue(FontOpacityProperty); } set { SetValue(FontOpacityProperty, value); } }
    public Thickness TextMargin { get { return (Thickness)GetValue(TextMarginProperty); } set { SetValue(TextMarginProperty, value); } }
    public double DefaultContentFontSize { get { return (double)GetValue(DefaultContentFontSizeProperty); } set { SetValue(DefaultContentFontSizeProperty, value); } }
    public Brush DefaultContentForeground { get { return (Brush)GetValue(DefaultContentForegroundProperty); } set { SetValue(DefaultContentForegroundProperty, value); } }
    public double DefaultContentOpacity { get { return (double)GetValue(DefaultContentOpacityProperty); } set { SetValue(DefaultContentOpacityProperty, value); } }
    public string DefaultContent { get { return (string)GetValue(DefaultContentProperty); } set { SetValue(DefaultContentProperty, value); } }
    public Thickness DefaultContentMargin { get { return (Thickness)GetValue(DefaultContentMarginProperty); } set { SetValue(DefaultContentMarginProperty, value); } }
    static CustomTextBox() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTextBox), new FrameworkPropertyMetadata(typeof(CustomTextBox)));
    }
  }
}
namespace TerminalCustomControl_Framework4 {

  /// <summary>
  /// A ToggleButton with BorderOpacity defaulting to 0.20, the same default as CustomComboBox's
  /// opacities, and square corners by default. Checked state is kept by the ToggleButton base.
  /// </summary>
  public class CustomToggleButton : System.Windows.Controls.Primitives.ToggleButton {

    public static readonly DependencyProperty BorderOpacityProperty =
    DependencyProperty.Register("BorderOpacity", typeof(double), typeof(CustomToggleButton), new PropertyMetadata(0.20));

    public static readonly DependencyProperty CornerRadiusProperty =
    DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CustomToggleButton), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));

    public double BorderOpacity { get { return (double)GetValue(BorderOpacityProperty); } set { SetValue(BorderOpacityProperty, value); } }
    public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
    static CustomToggleButton() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomToggleButton), new FrameworkPropertyMetadata(typeof(CustomToggleButton)));
    }
  }
}
