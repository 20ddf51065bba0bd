using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateTimeToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            try
            {
                result = ((DateTime)value).ToShortTimeString();
            }
            catch (Exception){ }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                // try to parse in the current format: HH:MM
                string time = (string)value;
                // The exact short time pattern of the binding culture is tried first. The lenient
                // parse below runs only when that fails and the text is not empty. Text that
                // neither parse reads (null input throws on Trim) returns UnsetValue, so the
                // binding marks the entry invalid and leaves the source as it was.
                if (!DateTime.TryParseExact(time.Trim(), culture.DateTimeFormat.ShortTimePattern, culture, DateTimeStyles.None, out result) && !String.IsNullOrEmpty(time))
                {
                    int hour = 0;
                    int minute = 0;
                    bool pm = false;
                    // we have bad data | unexpected format - fix it
                    // assume user only entered an hour
                    string[] splitTime;
                    // With no separator, the whole text must be an hour number, so "9" becomes
                    // 9:00.
                    if (!time.Contains(culture.DateTimeFormat.TimeSeparator))
                    {
                        // the user only entered a number (hour)
                        hour = Int32.Parse(time);
                    }
                    else
                    {
                        // determine if this is PM
                        if(time.ToUpper().Contains(culture.DateTimeFormat.PMDesignator.ToUpper()))
                        {
                            pm = true;
                        }
                        // Both designators are removed in three casings so the split sees only the
                        // numbers.
                        time = time.Replace(culture.DateTimeFormat.PMDesignator, string.Empty);
                        time = time.Replace(culture.DateTimeFormat.PMDesignator.ToUpper(), string.Empty);
                        time = time.Replace(culture.DateTimeFormat.PMDesignator.ToLower(), string.Empty);
                        time = time.Replace(culture.DateTimeFormat.AMDesignator, string.Empty);
                        time = time.Replace(culture.DateTimeFormat.AMDesignator.ToUpper(), string.Empty);
                        time = time.Replace(culture.DateTimeFormat.AMDesignator.ToLower(), string.Empty);
                        // Splitting on the separator and on spaces, with empties dropped, turns
                        // "3:20 " into hour 3 and minute 20. Any parts after the second are
                        // ignored.
                        splitTime = time.Split(new string[] { culture.DateTimeFormat.TimeSeparator, " " }, StringSplitOptions.RemoveEmptyEntries);
                        int splitLength = splitTime.Length;
                        if (splitLength == 1)
                        {
                            hour = Int32.Parse(splitTime[0]);
                        }
                        else
                        {
                            hour = Int32.Parse(splitTime[0]);
                            minute = Int32.Parse(splitTime[1]);
                        }
                    }
                    // PM adds 12 to the hour, so "3:20 PM" becomes 15:20; "12:20 PM" stays 12:20.
                    if(pm)
                    {
                        result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour % 12 + 12,minute, 0, 0, DateTimeKind.Local);
                    }
                    else
                    {
                        result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0, 0, DateTimeKind.Local);
                    }
                }

                // adjust the minutes to the nearest 15 minute interval
                int min = result.Minute;
                // Minutes are rounded to the nearest quarter hour: 0-7 to :00, 8-22 to :15, 23-37
                // to :30, 38-52 to :45, and 53 or more to the next hour. So 10:52 gives 10:45 and
                // 10:53 gives 11:00 (23:53 gives 0:00 of the next day).
                if (min < 8)
                {
                    // Every branch rebuilds the time on today's local date, whatever date was
                    // parsed; only the last can roll over to the next day.
                    result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, result.Hour, 0, 0, 0, DateTimeKind.Local);
                }
                else if (min < 23)
                {
                    result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, result.Hour, 15, 0, 0, DateTimeKind.Local);
                }
                else if (min < 38)
                {
                    result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, result.Hour, 30, 0, 0, DateTimeKind.Local);
                }
                else if (min < 53)
                {
                    result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, result.Hour, 45, 0, 0, DateTimeKind.Local);
                }
                else
                {
                    result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, result.Hour, 0, 0, 0, DateTimeKind.Local).AddHours(1);
                }        
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }

            return result;
        }
    }
}
