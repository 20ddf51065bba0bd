/*
 * Maps a LogDateRangeOption to its localized label. Each listed option selects a resource key, and
 * the text is looked up after the switch. A value that is null, of another type, or not listed, or
 * a lookup that fails, gives an empty string.
 */
using System;
using System.Windows.Data;
using Torritix.CommandUpdate.GUI.ViewModels;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(LogDateRangeOption), typeof(string))]
    public class LogDateRangeOptionToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                // "as" on a nullable enum gives null for any other type, and null matches no case.
                LogDateRangeOption? option = value as LogDateRangeOption?;
                string resourceId = string.Empty;
                switch (option)
                {
                    case LogDateRangeOption.SevenDays:
                        resourceId = "localLog7Days";
                        break;
                    case LogDateRangeOption.FifteenDays:
                        resourceId = "localLog15Days";
                        break;
                    case LogDateRangeOption.ThirtyDays:
                        resourceId = "localLog30Days";
                        break;
                    case LogDateRangeOption.NinetyDays:
                        resourceId = "localLog90Days";
                        break;
                    case LogDateRangeOption.OneYear:
                        resourceId = "localLogYear";
                        break;
                }
                // When no case matched, the lookup uses the empty key. If that throws, or the
                // resource is not a string, the catch keeps the empty result.
                result = (string)Application.Current.FindResource(resourceId);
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
