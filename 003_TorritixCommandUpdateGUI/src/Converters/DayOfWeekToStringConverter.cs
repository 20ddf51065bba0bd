/*
 * Converts DayOfWeek values to localized names from resources keyed "local" plus the enum name,
 * and back. The constructor builds the reverse table once from those same resources. ConvertBack
 * depends on the name text matching a resource value exactly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(DayOfWeek), typeof(string))]
    public class DayOfWeekToStringConverter : IValueConverter
    {
        /// <summary>
        /// Maps each day's localized name back to its day. It is filled only in the constructor.
        /// </summary>
        private Dictionary<string, DayOfWeek> _convertBackLookupTable;

        public DayOfWeekToStringConverter()
        {
            _convertBackLookupTable = new Dictionary<string, DayOfWeek>();
            string dayName;
            // The lookups and Add calls are not in a try. A missing day resource, or two days with
            // the same name, makes construction throw.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // For example, DayOfWeek.Friday gives the key "localFriday".
                dayName = Application.Current.FindResource(string.Format("local{0}", day)) as string;
                if (!string.IsNullOrEmpty(dayName))
                {
                    // Days whose resource is empty or not a string are left out, so they cannot be
                    // converted back.
                    _convertBackLookupTable.Add(dayName, day);
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                DayOfWeek day = (DayOfWeek)value;
                // A cast failure is caught below and returns an empty string. A null from a
                // non-string resource is returned as null.
                result = Application.Current.FindResource(string.Format("local{0}", day)) as string;
            }
            catch (Exception) { }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Monday is also what null, empty or unknown names produce, because the dictionary
            // lookup throws and the exception is caught.
            DayOfWeek result = DayOfWeek.Monday; // setting a default to silence compiler
            try
            {
                string dayName = (string)value;
                if (!string.IsNullOrEmpty(dayName))
                {
                    result = _convertBackLookupTable[dayName];
                }
            }
            catch (Exception) { }
            return result;
        }
    }
}
