/*
 * Maps a RebootWaitOption to its localized label. Never, FiveMinutes, FifteenMinutes and OneHour
 * each select their own resource key, and the text is fetched after the switch. Null, other types
 * and unlisted options leave the key empty. If that lookup fails, the result is an empty string.
 */
using System;
using Torritix.CommandUpdate.GUI.ViewModels;
using System.Windows.Data;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(RebootWaitOption), typeof(string))]
    public class RebootWaitOptionToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                // A value of any other type becomes null here and falls through the switch.
                RebootWaitOption? option = value as RebootWaitOption?;
                string resourceId = string.Empty;
                switch(option)
                {
                    case RebootWaitOption.Never:
                        resourceId = "localRebootWhenRequiredNever";
                        break;
                    case RebootWaitOption.FiveMinutes:
                        resourceId = "localRebootWhenRequired5min";
                        break;
                    case RebootWaitOption.FifteenMinutes:
                        resourceId = "localRebootWhenRequired15min";
                        break;
                    case RebootWaitOption.OneHour:
                        resourceId = "localRebootWhenRequired1hr";
                        break;
                }
                // A missing or non-string resource throws, and the catch keeps the empty result.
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
