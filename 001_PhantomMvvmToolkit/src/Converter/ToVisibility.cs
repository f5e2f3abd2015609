/*
 * Maps a bound value to Visible or Collapsed, and maps a Visibility back, as a binding converter.
 * Values that mean nothing or zero collapse, and everything else shows. A parameter of "inverse",
 * in any letter case, swaps Visible and Collapsed in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PhantomMvvmToolkit.Converter
{
    public class ToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var inverse = false;
            var outCome = Visibility.Visible;

            if (parameter != null && parameter.ToString().ToLower() == "inverse")
                inverse = true;

            // A bool maps directly: false collapses, and with "inverse" true collapses instead.
            if (value is bool)
            {
                outCome = (bool) value ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is int)
            {
                outCome = ((int)value == 0) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (value is float)
            {
                // Only an exact 0 collapses, so 0.0001 is Visible.
                outCome = ((float)value == 0f) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (value is double)
            {
                outCome = ((double)value == 0d) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (value is string)
            {
                if (String.IsNullOrEmpty((string) value))
                    outCome = Visibility.Collapsed;
                else
                    try
                    {
                        // Names are parsed case-insensitively, so "collapsed" and "Visible" both
                        // work. A name the enum lacks throws the exception below.
                        outCome = (Visibility)Enum.Parse(typeof(Visibility), (string)value, true);
                    }
                    catch
                    {
                        throw new InvalidOperationException(
                            String.Format("Type is string but it did not convert to a valid Visibility enum.  It's value was {0}", value));
                    }
            }
            else if (value == null)
            {
                // null collapses, like an empty string.
                outCome = Visibility.Collapsed;
            }
            else
            {
                // Any other non-null object shows.
                outCome = Visibility.Visible;
            }

            // Only Visible and Collapsed are swapped; any other member passes through unchanged.
            if (inverse)
                switch (outCome)
                {
                    case Visibility.Visible:
                        return Visibility.Collapsed;
                    case Visibility.Collapsed:
                        return Visibility.Visible;
                    default:
                        return outCome;
                }

            return outCome;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed Visibility; anything else fails this unboxing cast.
            var source = (Visibility) value;

            if (parameter != null && parameter.ToString().ToLower() == "inverse")
                switch (source)
                {
                    case Visibility.Visible:
                        source = Visibility.Collapsed;
                        break;
                    case Visibility.Collapsed:
                        source = Visibility.Visible;
                        break;
                }

            if (targetType == typeof(bool) || targetType == typeof(bool?))
                return source == Visibility.Visible;

            // The result is the int 1 or 0 for every numeric target type, including float and
            // double.
            if (targetType == typeof (int) || targetType == typeof (float) || targetType == typeof (double) ||
                targetType == typeof (int?) || targetType == typeof (float?) || targetType == typeof (double?))
                return source == Visibility.Visible ? 1 : 0;

            if (targetType == typeof(string))
            {
                // After any inversion, every value other than Visible is written as "Collapsed".
                if (source != Visibility.Visible)
                    return "Collapsed";
                else
                    return "Visible";
            }

            throw new InvalidOperationException(String.Format("Type {0} is not a valid conversion type for ConvertBack.", targetType.Name));
        }
    }
}
