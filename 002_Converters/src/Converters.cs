using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Media;

namespace Converters
{
    /// <summary>
    /// Cut a string to a given length.
    /// parameter: Length of the cropped string.
    /// values:
    ///     0: String which is truncated and displayed.
    ///     1: Font family name. (e.g. SegoeUI)
    ///     2: Font size.
    /// </summary>
    [ValueConversion(typeof(String), typeof(String))]
    public class CutStringConverter : IMultiValueConverter
    {
        public CutStringConverter()
        {
        }

        /// <summary>
        /// On any failure, such as missing values, an unparsable parameter, wrong value types or a
        /// non-string target, the catch below makes the result an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Font font = null;
            try
            {
                if (targetType != typeof(String))
                {
                    throw new InvalidOperationException("Expected string.");
                }

                var shortName = (string)values[0];
                var sizeToClipAt = int.Parse(parameter.ToString());

                // values[2] must be a boxed double, because unboxing straight to float would
                // throw. The size is taken in pixels so it matches WPF font sizes.
                font = new Font(((System.Windows.Media.FontFamily)values[1]).ToString(), (float)(double)values[2], GraphicsUnit.Pixel);
                var stringClipLength = int.Parse(parameter.ToString());
                var sz = TextRenderer.MeasureText(shortName, font);
                // If the whole text already fits the pixel width, it is returned unchanged with no
                // ellipsis.
                if (sz.Width <= stringClipLength)
                {
                    return shortName;
                }

                int beginsize = 0;
                int endsize = shortName.Length;

                // Binary search on how many trailing characters fit. beginsize always holds a
                // count whose tail fits (0 at first), and endsize holds one that is too wide. The
                // loop ends when they are adjacent or a tail fits exactly.
                while ((endsize - beginsize) > 1)
                {
                    int sizetowork = (endsize + beginsize) / 2;
                    sz = TextRenderer.MeasureText(shortName.Substring(shortName.Length - sizetowork, sizetowork), font);
                    if (sz.Width > stringClipLength)
                    {
                        endsize = sizetowork;
                    }
                    else if (stringClipLength > sz.Width)
                    {
                        beginsize = sizetowork;
                    }
                    else if (stringClipLength == sz.Width)
                    {
                        beginsize = sizetowork;
                        break;
                    }
                }

                // The result is an ellipsis plus the longest tail that fits. For example,
                // "C:\data\file.txt" might become "...\file.txt".
                return "..." + shortName.Substring(shortName.Length - beginsize, beginsize);
            }
            catch { }
            finally
            {
                // The font holds a GDI handle, freed after every evaluation.
                if (font != null)
                    font.Dispose();
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Allow to select one of two values according to the parameter.
    /// parameter: "ScrollMaximum" selects the first value; anything else selects the second value.
    /// values:
    ///     0: Value returned for "ScrollMaximum".
    ///     1: Value returned otherwise.
    /// </summary>
    public class IntSelectionConverter : IMultiValueConverter
    {
        public IntSelectionConverter()
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string or null, otherwise the cast throws. A null parameter
            // selects values[1].
            switch ((string) parameter)
            {
                case "ScrollMaximum":
                    return values[0];
                default:
                    return values[1];
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Every bound source receives the same value back.
            var ret = new List<object>(targetTypes.Length);
            for (var i = 0; i < targetTypes.Length; i++)
            {
                ret.Add(value);
            }

            return ret.ToArray();
        }
    }

    /// <summary>
    /// Allow to select a string from a two-element array according to an input boolean.
    /// parameter: String array of 2 elements: string selection upon "true" and string selection upon "false".
    /// value: A boolean to switch the string.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(string))]
    public class IntToStringSwitch : IValueConverter
    {
        public IntToStringSwitch()
        {
        }

        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">bool</param>
        /// <param name="targetType">Expects a string type, but not checked.</param>
        /// <param name="parameter">Expects a string[2] type with no[0] string "true string" and no[1] string "false string", but not checked.</param>
        /// <param name="culture">Dummy</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index_yn = 0;
            string[] items = (string[])parameter;
            // A null or non-bool value leaves index 0, so it shows the "true" text.
            if (value != null && value.GetType() == typeof(bool))
            {
                index_yn = (bool)value ? 0 : 1;
            }
            // A null parameter, or an array too short for the chosen index, gives an empty string.
            if (items != null && index_yn < items.Length)
            {
                return items[index_yn];
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Format string for the size. Ex: 2.22 MB
    /// </summary>
    [ValueConversion(typeof(Int64), typeof(string))]
    public class SizeToStringConverter : IValueConverter
    {
        public SizeToStringConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed long, or the cast throws. Zero is shown as "n.a." instead
            // of "0 KB".
            if ((long)value == 0)
                return "n.a.";

            // The input is treated as a count of kilobytes, since the smallest suffix is KB. Each
            // step divides by 1024, up to TB.
            double working = (long)value;
            var suffix = " KB";
            if (working >= 1024)
            {
                working = working / 1024;
                suffix = " MB";
            }
            if (working >= 1024)
            {
                working = working / 1024;
                suffix = " GB";
            }
            if (working >= 1024)
            {
                working = working / 1024;
                suffix = " TB";
            }

            // KB and MB are shown without decimals, while GB and TB get two. For example, 2330
            // gives "2 MB", and 2330000 gives 2.222, shown as "2.22 GB". string.Format uses the
            // current culture, not the culture argument.
            if (suffix == " KB" || suffix == " MB")
                return string.Format("{0:F0}{1}", working, suffix);

            return string.Format("{0:F2}{1}", working, suffix);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
