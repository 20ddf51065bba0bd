/*
 * Reformats a date held in a string as the current culture's short date. Null or unreadable text
 * gives an empty string. ConvertBack passes the text through unchanged, without parsing it back
 * into the original format.
 */
using System;
using System.Windows.Markup;

using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ShortDateStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            object result;
            try
            {
                // DateTime.Parse reads the text with the current culture, so the same text can
                // fail or give a different date under another culture. Null throws and is caught.
                result = DateTime.Parse(s).ToShortDateString();
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
