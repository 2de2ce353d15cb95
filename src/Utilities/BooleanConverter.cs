/*
 * A WPF value converter that maps a bool to one of two values of type T and maps them back. The
 * two sealed subclasses fix the pair: one to Visible and Collapsed, the other to inverted bool
 * values.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Data;

namespace IxleDex.Utilities
{
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any input that is not a bool, including null, yields False rather than an error.
            return value is bool && (bool)value ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true only for a T equal to True; any other value or type gives false. For
            // InverseBooleanConverter, True is false, so false converts back to true.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }

    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }

    public sealed class InverseBooleanConverter : BooleanConverter<bool>
    {
        public InverseBooleanConverter() : base(false, true) { }
    }
}
