/*
 * Maps a ScheduleModeOption to its localized label. Off shows the manual-schedule text, and Weekly
 * and Monthly show their own texts. Null, other types, unlisted options and failed lookups all
 * give an empty string.
 */
using System;
using Torritix.CommandUpdate.GUI.ViewModels;
using System.Windows;
using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(ScheduleModeOption), typeof(string))]
    public class ScheduleModeOptionToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                ScheduleModeOption? option = value as ScheduleModeOption?;
                string resourceId = string.Empty;
                switch (option)
                {
                    case ScheduleModeOption.Off:
                        resourceId = "localScheduleManual";
                        break;
                    case ScheduleModeOption.Weekly:
                        resourceId = "localScheduleWeekly";
                        break;
                    case ScheduleModeOption.Monthly:
                        resourceId = "localScheduleMonthly";
                        break;
                }
                // Throws for an empty key with no resource or for a non-string resource; the catch
                // returns the empty result.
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
