/*
 * Shortens strings longer than MaxLength (512 by default) and ends them with an ellipsis. The
 * ellipsis is the localEllipsis resource, or "..." when that resource is missing or empty. It cuts
 * at the last non-word character before the limit so that words are not split. Non-string, short
 * or empty values come back unchanged.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class StringMaxLengthConverter : MarkupExtension, IValueConverter
    {
        public int MaxLength { get; set; }

        public StringMaxLengthConverter()
        {
            MaxLength = 512;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = value;
            try
            {
                string str = value as string;
                string ellipsis = Application.Current.TryFindResource("localEllipsis") as string;
                if (string.IsNullOrEmpty(ellipsis))
                {
                    ellipsis = "...";
                }

                // Example: MaxLength 10 with "..." and the text "hello world again". cutIdx starts
                // at 7, the 'o' of "world", and steps back to the space at index 5. The result is
                // "hello...".
                if (!string.IsNullOrEmpty(str) && str.Length > this.MaxLength)
                {
                    int cutIdx = this.MaxLength - ellipsis.Length;
                    // \w already covers letters, digits and underscore, so only spaces and
                    // punctuation stop the backward scan.
                    while (cutIdx >= 0 && System.Text.RegularExpressions.Regex.IsMatch(str[cutIdx].ToString(), @"\w|\d"))
                    {
                        cutIdx--;
                    }
                    // With no break point, for example one long word, the text is cut hard at
                    // MaxLength minus the ellipsis length and no ellipsis is added. If MaxLength
                    // is shorter than the ellipsis, Substring throws and the catch returns the
                    // original value.
                    if (cutIdx <= 0)
                    {
                        result = str.Substring(0, this.MaxLength - ellipsis.Length);
                    }
                    else
                    {
                        result = str.Substring(0, cutIdx) + ellipsis;
                    }
                }
            }
            catch (Exception) { }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
