/*
 * Checks the three value converters by calling Convert and ConvertBack directly, as a binding
 * would, always with the invariant culture. Each helper builds a new converter for its call and
 * passes the target type a binding would ask for. The assertions fix which input types each
 * converter accepts and how it reads them. They also show that the "inverse" parameter is matched
 * without regard to case, and that input a converter cannot read raises InvalidOperationException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PhantomMvvmToolkit.Converter;
using Xunit;

namespace PhantomMvvmToolkit.Tests
{
    /// <summary>
    /// The value converters.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// Invariant culture keeps "0.5" parsing and formatting with a dot on any machine, which
        /// the text cases below depend on.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        private static object Visibility(object value, object parameter = null)
        {
            return new ToVisibility().Convert(value, typeof(Visibility), parameter, Culture);
        }

        private static object Opacity(object value, object parameter = null)
        {
            return new ToOpacity().Convert(value, typeof(double), parameter, Culture);
        }

        /// <summary>
        /// Unwraps the returned SolidColorBrush to its Color so tests compare colours by value; the
        /// cast throws if Convert returns anything other than a SolidColorBrush.
        /// </summary>
        private static Color Brush(object value)
        {
            return ((SolidColorBrush)new ToSolidColorBrush().Convert(value, typeof(Brush), null, Culture)).Color;
        }

        private static object BrushBack(Color color, Type type, object parameter = null)
        {
            // Wraps the colour in a new brush, so ConvertBack reads only the colour and never a
            // cached instance.
            return new ToSolidColorBrush().ConvertBack(new SolidColorBrush(color), type, parameter, Culture);
        }

        [Fact]
        public void ToVisibility_ConvertsEachTypeAndInverse()
        {
            // Numbers count as visible when non-zero (2 and 0.1 are Visible, 0f is Collapsed).
            // Text must name a Visibility value, matched without regard to case. Empty text and
            // null collapse, and any other object is Visible.
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(false));
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(2));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(0f));
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(0.1d));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility("collapsed"));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(""));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(null));
            Assert.Equal(System.Windows.Visibility.Visible, Visibility(new object()));
            Assert.Equal(System.Windows.Visibility.Collapsed, Visibility(true, "Inverse"));
            // Text that names no value the converter accepts throws instead of falling back to a
            // default.
            Assert.Throws<InvalidOperationException>(() => Visibility("hidden"));

            var converter = new ToVisibility();
            // ConvertBack builds the asked type: true for bool?, 0 for int when inverted from
            // Visible, and the enum name for string.
            Assert.Equal(true, converter.ConvertBack(System.Windows.Visibility.Visible, typeof(bool?), null, Culture));
            Assert.Equal(0, converter.ConvertBack(System.Windows.Visibility.Visible, typeof(int), "inverse", Culture));
            Assert.Equal("Collapsed", converter.ConvertBack(System.Windows.Visibility.Collapsed, typeof(string), null, Culture));
            Assert.Throws<InvalidOperationException>(() => converter.ConvertBack(System.Windows.Visibility.Visible, typeof(Color), null, Culture));
        }

        [Fact]
        public void ToOpacity_ConvertsEachTypeAndInverse()
        {
            // Booleans and non-zero ints give full opacity, even negative ints such as -3.
            // Floating values are clamped to 0..1, so 1.7 gives 1 and -0.2 gives 0.
            Assert.Equal(1f, Opacity(true));
            Assert.Equal(1f, Opacity(-3));
            Assert.Equal(1f, Opacity(1.7f));
            Assert.Equal(0f, Opacity(-0.2d));
            // Text is parsed as a number with the invariant culture. Empty text and null give 0,
            // and any other object gives 1.
            Assert.Equal(0.5f, Opacity("0.5"));
            Assert.Equal(0f, Opacity(""));
            Assert.Equal(0f, Opacity(null));
            Assert.Equal(1f, Opacity(new object()));
            // Inverse gives 1 minus the value: 0.25 becomes 0.75. The upper-case parameter shows
            // the match ignores case.
            Assert.Equal(0.75f, Opacity(0.25f, "INVERSE"));
            Assert.Throws<InvalidOperationException>(() => Opacity("half"));

            var converter = new ToOpacity();
            // Opacity 0 inverted is 1, which reads back as true.
            Assert.Equal(true, converter.ConvertBack(0f, typeof(bool), "inverse", Culture));
            Assert.Equal(0.5f, converter.ConvertBack(0.5f, typeof(double?), null, Culture));
            Assert.Equal("0.5", converter.ConvertBack(0.5f, typeof(string), null, Culture));
            // A double input is accepted as well as a float.
            Assert.Equal(0.5f, converter.ConvertBack(0.5d, typeof(double), null, Culture));
            Assert.Throws<InvalidOperationException>(() => converter.ConvertBack(0.5f, typeof(Color), null, Culture));
        }

        [Fact]
        public void ToSolidColorBrush_ReadsTheColourTheValueNames()
        {
            // Color's fields default to 0, so this is opaque pure green.
            var green = new Color { A = 255, G = 255 };
            Assert.Equal(green, Brush(green));
            // Six hex digits give RRGGBB with alpha 255. Eight digits put alpha first, so 80 is A
            // and 01, 02, 03 are R, G, B.
            Assert.Equal(green, Brush("#00FF00"));
            Assert.Equal(new Color { A = 0x80, R = 1, G = 2, B = 3 }, Brush("#80010203"));
            // The rgb/RGBA prefix is matched without regard to case, and in RGBA alpha comes last.
            Assert.Equal(green, Brush("rgb0,255,0"));
            Assert.Equal(new Color { A = 4, R = 1, G = 2, B = 3 }, Brush("RGBA1,2,3,4"));
            // true is white and 0 is black. Fractions become grey levels, so 0.5 × 255 = 127.5
            // gives 127. Values above 1, such as 2d, clamp to white.
            Assert.Equal(new Color { A = 255, R = 255, G = 255, B = 255 }, Brush(true));
            Assert.Equal(Colors.Black, Brush(0));
            Assert.Equal(new Color { A = 255, R = 127, G = 127, B = 127 }, Brush(0.5f));
            Assert.Equal(new Color { A = 255, R = 255, G = 255, B = 255 }, Brush(2d));
            Assert.Equal(Colors.Black, Brush(""));
            Assert.Equal(Colors.Black, Brush(null));

            // A bad hex digit, too few components for the prefix, a colour name or an unknown
            // object all throw.
            Assert.Throws<InvalidOperationException>(() => Brush("#GG0000"));
            Assert.Throws<InvalidOperationException>(() => Brush("RGB1,2"));
            Assert.Throws<InvalidOperationException>(() => Brush("RGBA1,2,3"));
            Assert.Throws<InvalidOperationException>(() => Brush("red"));
            Assert.Throws<InvalidOperationException>(() => Brush(new object()));
        }

        [Fact]
        public void ToSolidColorBrush_GivesEachColourItsOwnCachedBrush()
        {
            var converter = new ToSolidColorBrush();
            var first = converter.Convert("RGB1,11,1", typeof(Brush), null, Culture);

            // 0x0B is 11, so both texts name the same colour and must yield the very same brush
            // instance.
            Assert.Same(first, converter.Convert("#010B01", typeof(Brush), null, Culture));
            // The same three numbers in another channel order must still give their own colour,
            // not the brush cached above.
            Assert.Equal(new Color { A = 255, R = 1, G = 1, B = 11 }, Brush("RGB1,1,11"));
        }

        [Fact]
        public void ToSolidColorBrush_ConvertsBackToEachType()
        {
            // A is 128, R is 255, G is 16 and B is 0.
            var color = new Color { A = 0x80, R = 255, G = 0x10, B = 0 };
            Assert.Equal(color, BrushBack(color, typeof(Color)));
            // Black reads back as false or 0, and any other colour as true or 1.
            Assert.Equal(false, BrushBack(Colors.Black, typeof(bool)));
            Assert.Equal(1, BrushBack(color, typeof(int?)));
            // A number target gets the mean of R, G and B over 255: (255 + 0 + 0) / 3 = 85, so
            // 85/255, checked to six places.
            Assert.Equal(85d / 255, (double)BrushBack(new Color { A = 255, R = 255 }, typeof(float)), 6);
            // HEX3 drops alpha. An unknown parameter falls back to eight digits with alpha first.
            // RGB and RGBA write decimal components.
            Assert.Equal("#FF1000", BrushBack(color, typeof(string), "HEX3"));
            Assert.Equal("#80FF1000", BrushBack(color, typeof(string), "unknown"));
            Assert.Equal("RGB255,16,0", BrushBack(color, typeof(string), "RGB"));
            Assert.Equal("RGBA255,16,0,128", BrushBack(color, typeof(string), "RGBA"));
            Assert.Throws<InvalidOperationException>(() => BrushBack(color, typeof(Visibility)));

            // Parsing text and formatting it back with the matching parameter must give the same
            // text again.
            foreach (var text in new[] { "#80FF1000", "RGBA255,16,0,128" })
                Assert.Equal(text, BrushBack(Brush(text), typeof(string), text.StartsWith("#") ? "HEX4" : "RGBA"));
        }
    }
}
