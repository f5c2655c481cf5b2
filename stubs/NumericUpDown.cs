// Stand-in for Xceed.Wpf.Toolkit's IntegerUpDown and DoubleUpDown.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text field that holds a number or nothing; typing updates Value and setting Value updates the text.
    /// </summary>
    public abstract class NumericUpDown<T> : TextBox where T : struct
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(NumericUpDown<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected abstract bool TryParse(string text, out T value);

        /// <summary>
        /// In this stub, typing is the only way a user changes Value: it has no spinner buttons and
        /// no arrow-key stepping, both of which Xceed's up-down controls provide.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (TryParse(Text.Trim(), out T v))
                Value = v;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (NumericUpDown<T>)d;
            var value = (T?)e.NewValue;
            // Leaves the text alone while it already reads as the new value, so typing is not disturbed.
            if (!(upDown.TryParse(upDown.Text.Trim(), out T shown) && value.HasValue && shown.Equals(value.Value)))
                upDown.Text = value.HasValue ? string.Format(CultureInfo.CurrentCulture, "{0}", value.Value) : "";
            upDown.ValueChanged?.Invoke(upDown, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
