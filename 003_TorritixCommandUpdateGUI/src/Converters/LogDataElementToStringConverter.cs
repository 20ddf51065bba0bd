/*
 * Turns a key/value pair from a log entry into display text, choosing the conversion by key. Size
 * values go through ByteSizeConverter, Status and Reboot values go through
 * LogXmlElementToDescriptionConverter, and all other values are shown as they are. A value that is
 * not a KeyValuePair<string, string> gives the localUnknown text.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class LogDataElementToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var element = (System.Collections.Generic.KeyValuePair<string, string>)value;
                if (element.Key == "Size")
                {
                    // A new instance is made on each call, so it always uses its default
                    // localByteFormat resource.
                    var byteConverter = new ByteSizeConverter();
                    return byteConverter.Convert(element.Value, typeof(string), null, culture);
                }

                if (element.Key == "Status" || element.Key == "Reboot")
                {
                    var elementConverter = new LogXmlElementToDescriptionConverter();
                    // Maps values such as "Success", "Failed", "Yes" or "No" to localized text;
                    // unmapped values come back unchanged.
                    return elementConverter.Convert(element.Value, typeof(string), null, culture);
                }

                return element.Value;
            }
            catch
            {
                return (string)Application.Current.FindResource("localUnknown");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
