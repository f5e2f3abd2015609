/*
 * Turns bools, numbers, Color values and colour strings into a SolidColorBrush for a binding, and
 * turns a brush back into a bool, number, Color or string. Every brush is made by
 * BuildSolidColorBrush, which keeps one brush per distinct ARGB colour in a static dictionary
 * shared by all instances. Converting the same colour twice therefore returns the same object.
 * Strings are read as #RRGGBB, #AARRGGBB, RGBr,g,b or RGBAr,g,b,a, the same forms ConvertBack
 * writes for HEX3, HEX4, RGB and RGBA.
 */
using System;
using System.Collections.Generic ;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace PhantomMvvmToolkit.Converter
{
    public class ToSolidColorBrush : IValueConverter
    {
        /// <summary>
        /// These are the names ConvertBack accepts as its parameter for string output; any other
        /// name falls back to HEX4.
        /// </summary>
        private static List<string> ValidStringFormats = new List<string>();

        static ToSolidColorBrush()
        {
            ValidStringFormats.Add("HEX3");
            ValidStringFormats.Add("HEX4");
            ValidStringFormats.Add("RGB");
            ValidStringFormats.Add("RGBA");

            BuiltBrushes = new Dictionary<string, SolidColorBrush>();
        }

        private static Dictionary<String, SolidColorBrush> BuiltBrushes { get; set; }

        /// <summary>
        /// Parameters come in a, r, b, g order, and every caller passes them that way. The key
        /// holds a, b, g, r, so opaque red is "255,0,0,255". Entries are never removed, so the
        /// dictionary grows with each distinct colour seen.
        /// </summary>
        private static SolidColorBrush BuildSolidColorBrush(byte a, byte r, byte b, byte g)
        {
            // The numbers are joined with a separator, so each colour has its own key.
            var key = string.Format("{0},{1},{2},{3}", a, b, g, r);

            if (!BuiltBrushes.ContainsKey(key))
                BuiltBrushes.Add(key, new SolidColorBrush(new Color{A = a, B = b, G = g, R = r}));

            return BuiltBrushes[key];
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush convertedValue;

            if (value is Color)
            {
                var source = (Color)value;
                return BuildSolidColorBrush(source.A, source.R, source.B, source.G);
            }
            
            if (value is bool)
            {
                // true gives opaque white and false gives opaque black.
                if ((bool) value)
                    convertedValue = BuildSolidColorBrush(255, 255, 255, 255);
                else
                    convertedValue = BuildSolidColorBrush(255, 0, 0, 0);
            } 
            else if (value is int)
            {
                var source = (int)value;
                // Zero and negative values give black; any positive int gives white.
                convertedValue = (source <= 0) ? BuildSolidColorBrush(255, 0, 0, 0) : BuildSolidColorBrush(255, 255, 255, 255);
            }
            else if (value is float)
            {
                var source = (float)value;
                // The fraction is scaled to a grey level and clamped. 0.5 gives 127 because the
                // cast truncates 127.5, 2.0 gives 255, and -1 gives 0.
                var rawColorValue = (int)(source * 255);
                var cleanedColorvalue = Math.Max(0, Math.Min(255, rawColorValue)); 
                var finalColorValue = byte.Parse(cleanedColorvalue.ToString());

                convertedValue = BuildSolidColorBrush(255, finalColorValue, finalColorValue, finalColorValue);
            }
            else if (value is double)
            {
                var source = (double)value;
                var rawColorValue = (int)(source * 255);
                var cleanedColorvalue = Math.Max(0, Math.Min(255, rawColorValue));
                var finalColorValue = byte.Parse(cleanedColorvalue.ToString());

                convertedValue = BuildSolidColorBrush(255, finalColorValue, finalColorValue, finalColorValue);
            }
            else if (value is string)
            {
                // Upper-casing lets "#ff0000" and "rgb1,2,3" match the same prefixes and hex
                // digits as their upper-case forms.
                string source = ((string) value).ToUpper();

                if (String.IsNullOrEmpty((string) value))
                    return BuildSolidColorBrush(255, 0, 0, 0);

                if (source.StartsWith("#") && (source.Length == 7 || source.Length == 9))
                {
                    byte[] colorValues;
                    try
                    {
                        // Length 7 gives positions 0 to 5, whose even ones 0, 2 and 4 read the
                        // pairs at 1, 3 and 5; length 9 reads a fourth pair. "#FF8000" yields 255,
                        // 128, 0.
                        var allPositionsInString = Enumerable.Range(0, source.Length - 1); //-1 removes the '#' from being processed
                        var allEvenPositions =
                            allPositionsInString.Where(x => x%2 == 0);

                        colorValues = allEvenPositions.Select(
                            x =>
                            System.Convert.ToByte(source.Substring(x + 1, 2), 16)).
                            ToArray();
                    }
                    catch (Exception)
                    {
                        // A character that is not a hex digit makes Convert.ToByte throw, which
                        // surfaces as this exception.
                        throw new InvalidOperationException(
                        String.Format("Failed to convert string value {0} from hex to byte array.", source));
                    }

                    // Six digits leave alpha at 255, which is fully opaque.
                    byte a = 255;
                    byte r, b, g;
                    // The pairs are read in r, g, b order after the optional alpha.
                    if (colorValues.Length == 3)
                    {
                        r = colorValues[0];
                        g = colorValues[1];
                        b = colorValues[2];
                    }
                    else
                    {
                        a = colorValues[0];
                        r = colorValues[1];
                        g = colorValues[2];
                        b = colorValues[3];
                    }

                    return BuildSolidColorBrush(a, r, b, g);
                }

                // The RGBA prefix must be excluded here, since "RGBA" also starts with "RGB". The
                // numbers follow the prefix with no brackets, so "RGB10,20,30" is red 10, green
                // 20, blue 30. A missing part or a value above 255 raises the exception below.
                if (source.StartsWith("RGB") && !source.StartsWith("RGBA"))
                {
                    var colors = source.Substring(3).Split(',');
                    byte r, b, g;

                    try
                    {
                        r = byte.Parse(colors[0]);
                        g = byte.Parse(colors[1]);
                        b = byte.Parse(colors[2]);
                    }
                    catch (Exception)
                    {
                        throw new InvalidOperationException(
                        String.Format("Failed to convert string value {0} from RBG to byte array.", source));
                    }

                    return BuildSolidColorBrush(255, r, b, g);
                }

                if (source.StartsWith("RGBA"))
                {
                    // Alpha comes last here, unlike the hex form where it comes first, so
                    // "RGBA10,20,30,128" is partly transparent.
                    var colors = source.Substring(4).Split(',');
                    byte r, b, g,a;

                    try
                    {
                        r = byte.Parse(colors[0]);
                        g = byte.Parse(colors[1]);
                        b = byte.Parse(colors[2]);
                        a = byte.Parse(colors[3]);
                    }
                    catch (Exception)
                    {
                        throw new InvalidOperationException(
                        String.Format("Failed to convert string value {0} from RBGA to byte array.", source));
                    }

                    return BuildSolidColorBrush(a, r, b, g);
                }

                throw new InvalidOperationException(
                        String.Format("Type is string but it did not convert to a valid hex, rgb, or rgba value.  It's value was {0}", value));
            }
            else if (value == null)
            {
                // A null value gives opaque black, the same as an empty string.
                convertedValue = BuildSolidColorBrush(255, 0, 0, 0);
            }
            else
            {
                throw new InvalidOperationException(
                        String.Format("Type {0} is not a valid conversion type.", value.GetType().Name));
            }

            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a SolidColorBrush; anything else fails this cast.
            var source = ((SolidColorBrush) value).Color;

            if (targetType == typeof(Color))
                return source;

            // Only opaque black equals Colors.Black, so a transparent black brush still gives
            // true.
            if (targetType == typeof(bool) || targetType == typeof(bool?))
                return source != Colors.Black;

            if (targetType == typeof(int) || targetType == typeof(int?))
                return (source == Colors.Black) ? 0 : 1;

            if (targetType == typeof(float) || targetType == typeof(double) ||
                targetType == typeof(float?) || targetType == typeof(double?))
            {
                var rgbValue = new List<int>();
                rgbValue.Add(System.Convert.ToInt32(source.R));
                rgbValue.Add(System.Convert.ToInt32(source.G));
                rgbValue.Add(System.Convert.ToInt32(source.B));

                // Takes the mean of red, green and blue as a fraction, ignoring alpha. Red (255,
                // 0, 0) gives 85 / 255, about 0.33.
                return rgbValue.Average() / 255d;
            }

            if (targetType == typeof(string))
            {
                var format = "HEX4";
                // Matching is case-sensitive, so "rgb" is ignored and HEX4 is used.
                if (parameter != null && ValidStringFormats.Contains(parameter.ToString()))
                    format = parameter.ToString();

                switch (format)
                {
                    case "HEX3":
                        // HEX3 drops alpha. Each channel is padded to two digits, so 10 becomes
                        // "0A".
                        return string.Format("#{0}{1}{2}", System.Convert.ToString(source.R, 16).PadLeft(2, '0'), System.Convert.ToString(source.G, 16).PadLeft(2, '0'), System.Convert.ToString(source.B, 16).PadLeft(2, '0')).ToUpper();
                    case "HEX4":
                        return string.Format("#{0}{1}{2}{3}", System.Convert.ToString(source.A, 16).PadLeft(2, '0'), System.Convert.ToString(source.R, 16).PadLeft(2, '0'), System.Convert.ToString(source.G, 16).PadLeft(2, '0'), System.Convert.ToString(source.B, 16).PadLeft(2, '0')).ToUpper();
                    case "RGB":
                        return string.Format("RGB{0},{1},{2}", source.R, source.G, source.B);
                    case "RGBA":
                        return string.Format("RGBA{0},{1},{2},{3}", source.R, source.G, source.B, source.A);
                }
            }

            throw new InvalidOperationException(String.Format("Type {0} is not a valid conversion type.", targetType.Name));
        }
    }
}
