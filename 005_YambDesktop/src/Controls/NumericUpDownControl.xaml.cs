/*
 * A WPF up/down number box keeps a double in the Value dependency property and mirrors it into the
 * txtNum text box with a format string. Arrow clicks step by Increment and snap to a multiple of
 * it, while typed text is parsed on Enter or lost focus; all of these clamp to MinValue and
 * MaxValue. The file also has a helper that hides needless context-menu separators and one that
 * puts a count into a tab header.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Input;

namespace YambDesktop.Controls
{
    public partial class NumericUpDownControl : UserControl
    {
        public event SelectionChangedEventHandler ValueChanged;

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                // Writing the text box and raising ValueChanged here keeps the display in step
                // with every assignment made through this property; the event is raised with null
                // arguments.
                SetValue(ValueProperty, value);
                this.txtNum.Text = value.ToString(format, CultureInfo.CurrentCulture);

                if (ValueChanged != null)
                    ValueChanged(this, null);
            }
        }

        public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDownControl),
        new UIPropertyMetadata((double)0, new PropertyChangedCallback(ValueChangedCallBack)));

        private static void ValueChangedCallBack(DependencyObject property,
        DependencyPropertyChangedEventArgs args)
        { }

        double _value;
        double _increment = 1;
        double _minValue;
        double _maxValue = 100;
        int _numOfDecimals;

        int _numOfNumbers;

        /// <summary>
        /// Either "F" plus NumOfDecimals or, after NumOfNumbers is set, that many zeros; whichever
        /// setter ran last decides the format.
        /// </summary>
        string format;
        TextAlignment horizontalContentAlignment;

        public NumericUpDownControl()
        {
            InitializeComponent();
            // NumOfDecimals is still 0 here, so the format starts as "F0".
            format = "F" + _numOfDecimals;
            this.txtNum.TextAlignment = horizontalContentAlignment;
        }

        public double Increment
        {
            get { return _increment; }
            set { _increment = value; }
        }
        public double MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }
        public double MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }
        public TextAlignment HorizontalContentAlignment
        {
            get { return horizontalContentAlignment; }
            set
            {
                this.txtNum.TextAlignment = value;
                horizontalContentAlignment = value;
            }
        }
        public int NumOfDecimals
        {
            get { return _numOfDecimals; }
            set
            {
                _numOfDecimals = value;
                format = "F" + _numOfDecimals;
            }
        }

        public int NumOfNumbers
        {
            get { return _numOfNumbers; }
            set
            {
                _numOfNumbers = value;
                // A string of zeros pads with leading zeros: 3 gives "000", so 7 shows as "007".
                format = string.Empty;
                for (int i = 0; i < _numOfNumbers; i++)
                    format += "0";
            }
        }

        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            var v = this.Value + _increment;
            // Subtracting the remainder snaps up to a multiple of the step: with step 1, Value 2.5
            // gives 3.5, remainder 0.5, so 3.
            var reminder = v % _increment;
            // A remainder a millionth of a step short of a whole one is a rounding error: 0.5 + 0.1
            // leaves 0.0999..., which would take the value back to 0.5.
            if (_increment - Math.Abs(reminder) < _increment * 1e-6)
                reminder = 0;
            v -= reminder;
            if (v < _maxValue)
            {                
                this.Value = v;
            }
            else
                this.Value = _maxValue;
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            var v = this.Value - _increment;
            // Adding a step less the remainder rounds up to the next multiple: with step 1, Value
            // 2.5 gives 1.5 + 1 - 0.5 = 2.
            var reminder = v % _increment;
            // A remainder under a millionth of a step is a rounding error: 0.4 - 0.1 leaves
            // 0.00...03, which would take the value back to 0.4.
            if (Math.Abs(reminder) >= _increment * 1e-6)
                v = v + _increment - reminder;
            if (v > _minValue)
            {
                this.Value = v;
            }
            else
                this.Value = _minValue;
        }
        void changeValue()
        {
            if (this.txtNum is null)
                return;
            // On text that will not parse, the box shows the current Value again and nothing
            // changes.
            if (!double.TryParse(this.txtNum.Text, out _value))
            {
                this.txtNum.Text = Value.ToString(format, CultureInfo.CurrentCulture);
                return;
            }
            // Typed values outside the range are clamped rather than rejected.
            if (_value > _maxValue)
            {
                this.Value = _maxValue;

                return;
            }
            if (_value < _minValue)
            {
                this.Value = _minValue;
                return;
            }
            this.Value = _value;
        }

        private void txtNum_LostFocus(object sender, RoutedEventArgs e)
        {
            changeValue();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtNum.Text = this.Value.ToString(format, CultureInfo.CurrentCulture);
        }

        public void SetLimitsToMax()
        {
            // Widens the range to every double, so clamping no longer limits the value.
            _minValue = double.MinValue;
            _maxValue = double.MaxValue;
        }

        private void txtNum_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                changeValue();
        }
    }

    public static class Separatori
    {
        /// <summary>
        /// A separator stays visible only when a visible MenuItem comes both before it, with no
        /// separator in between, and somewhere after it. Items that are not MenuItems never count
        /// as content.
        /// </summary>
        public static void Sredi(ContextMenu? meni)
        {
            if (meni == null)
                return;

            // The forward pass collapses leading and repeated separators: in [Sep, A, Sep, Sep]
            // the first and last separators are collapsed and the second one shows.
            bool potrebnSeparator = false;
            foreach (var stavka in meni.Items)
            {
                if (stavka is Separator sep)
                {
                    sep.Visibility = (potrebnSeparator) ? Visibility.Visible : Visibility.Collapsed;
                    potrebnSeparator = false;
                }
                else if (stavka is MenuItem mi && mi.Visibility == Visibility.Visible)
                {
                    potrebnSeparator = true;
                }
            }
            bool vidjenaUnutra = false;
            // The backward pass collapses separators after the last visible item, which the
            // forward pass could leave shown: in [A, Sep, B hidden] the separator is collapsed
            // here.
            for (int i = meni.Items.Count - 1; i >= 0; i--)
            {
                var stavka = meni.Items[i];
                if (stavka is Separator sep)
                {
                    if (!vidjenaUnutra)
                        sep.Visibility = Visibility.Collapsed;
                }
                else if (stavka is MenuItem mi && mi.Visibility == Visibility.Visible)
                {
                    vidjenaUnutra = true;
                }
            }
        }
    }

    /// <summary>
    /// A count of zero or below shows only the base text.
    /// </summary>
    public static class TabBrojac
    {
        // Postavlja Header taba tipa: "Ime (n)" ili samo "Ime" ako n==0.
        public static void Postavi(TabItem? tab, string osnovniTekst, int n)
        {
            if (tab == null) return;
            tab.Header = n > 0 ? $"{osnovniTekst} ({n})" : osnovniTekst;
        }
    }
}
