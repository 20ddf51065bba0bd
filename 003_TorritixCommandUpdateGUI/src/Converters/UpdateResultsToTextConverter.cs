/*
 * Turns an UpdateResult into the text that reports an install run. It always starts with the
 * succeeded/total line. It adds the restart-required text on the same line when needed, and a
 * second line with the failed count when not all updates succeeded. A null or non-UpdateResult
 * value gives an empty string.
 */
using Torritix.CommandUpdate.GUI.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(UpdateResult), typeof(string))]
    public class UpdateResultsToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string txt = string.Empty;

            UpdateResult result = value as UpdateResult;

            if(result != null)
            {
                txt += string.Format((string)Application.Current.FindResource("localUpdateResultSuccessFormat"), result.Succeeded, result.Total);

                if(result.IsRestartRequired)
                {
                    // Padded with spaces on both sides so it reads as a separate sentence after
                    // the success text.
                    txt += string.Format(" {0} ", Application.Current.FindResource("localUpdateResultRebootRequired"));
                }

                if(!result.AllSuccessful)
                {
                    // The failure count goes on its own line, after any restart notice.
                    txt += Environment.NewLine;

                    txt += string.Format((string)Application.Current.FindResource("localUpdateResultFailedFormat"), result.Failed);
                }
            }

            return txt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
