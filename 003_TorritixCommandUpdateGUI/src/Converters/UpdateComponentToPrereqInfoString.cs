/*
 * For an update that is a prerequisite, builds a line from the localPrereqInfoFormat resource.
 * Placeholder {0} gets the display version of the component it is needed for, and {1} gets its own
 * display version. Updates that are not prerequisites, and values that are not UpdateComponent,
 * give an empty string.
 */
using System;
using Torritix.CommandUpdate.Core;
using Torritix.CommandUpdate.GUI.ViewModels;
using System.Windows.Data;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(UpdateComponent), typeof(string))]
    public class UpdateComponentToPrereqInfoString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            UpdateComponent update = value as UpdateComponent;
            if(update != null)
            {
                if(update.IsPrerequisite)
                {
                    // Unlike most converters here, this call is not wrapped in a try, so
                    // exceptions from the resource lookup or from formatting reach the binding.
                    result = string.Format((string)Application.Current.FindResource("localPrereqInfoFormat"), update.Info.PrerequisiteFor.DisplayVersion, update.Info.DisplayVersion);
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
