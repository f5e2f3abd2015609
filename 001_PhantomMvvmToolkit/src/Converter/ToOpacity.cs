/*
 * Maps a bound value to an opacity between 0 and 1, and maps an opacity back, as a binding
 * converter. A parameter of "inverse", in any letter case, flips the result to one minus the
 * opacity.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PhantomMvvmToolkit.Converter
{
    public class ToOpacity : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var inverse = false;
            float opacity = 0f;

            // Checked before the value, so it applies to every input kind: true with "inverse"
            // gives 0.
            if (parameter != null && parameter.ToString().ToLower() == "inverse")
                inverse = true;

            if (value is bool)
            {
                opacity = (bool)value ? 1f : 0f;
            }
            else if (value is int)
            {
                // Any non-zero int, negative included, is fully opaque, so -5 gives 1.
                opacity = ((int)value == 0) ? 0 : 1;
            }
            else if (value is float)
            {
                var source = (float)value;
                // Out-of-range numbers are clamped, not rejected: 1.7 gives 1 and -0.2 gives 0.
                opacity = source < 0 ? 0 : (source > 1 ? 1 : source);
            }
            else if (value is double)
            {
                var source = (float)(double)value;
                opacity = source < 0 ? 0 : (source > 1 ? 1 : source);
            }
            else if (value is string)
            {
                float convertedValue;
                if (String.IsNullOrEmpty((string)value))
                    opacity = 0;
                else if (float.TryParse((string)value, out convertedValue))
                {
                    // float.TryParse reads with the current culture, not the culture argument, so
                    // "0.5" can fail where the decimal mark is a comma.
                    opacity = convertedValue < 0f ? 0 : (convertedValue > 1f ? 1 : convertedValue);
                }
                else
                    throw new InvalidOperationException(
                        String.Format("Type is string but it did not convert to a valid flaot value.  It's value was {0}", value));
            }
            else if (value == null)
            {
                opacity = 0;
            }
            else
            {
                // Any other non-null object counts as present and is fully opaque.
                opacity = 1;
            }

            if (inverse)
                return 1f - opacity;

            return opacity;
        }

        /// <summary>
        /// Takes a float, or the double that an Opacity property holds. Only exactly 1 maps back to
        /// true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other boxed type fails the unboxing cast with an InvalidCastException.
            var source = value is double ? (float)(double)value : (float)value;
            if (parameter != null && parameter.ToString().ToLower() == "inverse")
                source = 1f - source;

            if (targetType == typeof (bool) || targetType == typeof (bool?))
                return source == 1f;

            // The float is returned as is, not rounded, so 0.5 comes back as 0.5.
            if (targetType == typeof (int) || targetType == typeof (int?))
                return source;

            if (targetType == typeof (float) || targetType == typeof (double) ||
                targetType == typeof (float?) || targetType == typeof (double?))
                return source;

            if (targetType == typeof (string))
                return source.ToString();

            throw new InvalidOperationException(String.Format("Type {0} is not a valid conversion type.", targetType.Name));
        }
    }
}
