/*
 * Formats a last-run time for display. MinValue shows localNever and MaxValue shows
 * localUnavailable. A time on today's local date shows the short time followed by the localToday
 * text. Any other time shows the short time followed by the short date. A non-DateTime value gives
 * an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class LastDateStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                DateTime date = (DateTime)value;
                if (date == DateTime.MinValue)
                {
                    result = (string)Application.Current.FindResource("localNever");
                }
                else if (date == DateTime.MaxValue)
                {
                    result = (string)Application.Current.FindResource("localUnavailable");
                }
                else if (date.Date == DateTime.Now.Date)
                {
                    // Example: a value at 14:05 today gives "2:05 PM" and the localToday text
                    // under en-US.
                    result = string.Format("{0} {1}", date.ToShortTimeString(), Application.Current.FindResource("localToday"));
                }
                else
                {
                    // Both parts use the current culture's patterns, not the culture argument.
                    result = string.Format("{0} {1}", date.ToShortTimeString(), date.ToShortDateString());
                }
            }
            catch (Exception){ }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
