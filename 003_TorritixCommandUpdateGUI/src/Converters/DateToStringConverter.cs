/*
 * Shows a DateTime as the long date string of the current culture. DateTime.MinValue and
 * DateTime.MaxValue are sentinels that show the localNever and localUnknown resource texts
 * instead. A non-DateTime value or a failed lookup gives an empty string. The binding is one-way
 * only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                DateTime date = (DateTime)value;
                // Exact comparisons, so a date even one tick away from a sentinel is formatted as
                // a normal date.
                if (date == DateTime.MinValue)
                {
                    result = (string)Application.Current.FindResource("localNever");
                }
                else if (date == DateTime.MaxValue)
                {
                    result = (string)Application.Current.FindResource("localUnknown");
                }
                else
                {
                    // ToLongDateString follows the thread's current culture, not the culture
                    // argument.
                    result = date.ToLongDateString();
                }
            }
            catch (Exception) { }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
