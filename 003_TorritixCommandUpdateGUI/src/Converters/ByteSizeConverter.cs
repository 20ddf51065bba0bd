/*
 * Turns a byte count held in a string into display text in kilobytes, megabytes or gigabytes,
 * using format strings from application resources. The result starts as the DefaultStringResource
 * format filled with 0. It is kept for non-string, empty, unparseable, zero or negative input.
 * Each step divides by 1024 and stops at the first unit where the value is at most 999.9. A
 * failure inside the try gives the localUnknown text instead.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ByteSizeConverter : MarkupExtension, IValueConverter
    {
        public ByteSizeConverter()
        {
            // A resource key, not a format string; it can be replaced from XAML because the class
            // is a MarkupExtension.
            this.DefaultStringResource = "localByteFormat";
        }

        public string DefaultStringResource { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This lookup and cast sit outside the try, so an exception from them reaches the
            // caller instead of giving localUnknown.
            string result = string.Format((string)Application.Current.FindResource(this.DefaultStringResource), 0);

            var val = value as string;
            if (val != null)
            {
                try
                {
                    double size = 0;

                    // double.TryParse here uses the current culture's number format.
                    if (val.Length > 0 && double.TryParse(val, out size) && size > 0)
                    {
                        // size is in bytes, convert to kilobytes
                        size = size / 1024;

                        // check if we can fit the size in KB
                        if (size <= 999.9)
                        {
                            result = string.Format((string)Application.Current.FindResource("localKilobyteFormat"), size);
                            // we're done
                        }
                        else
                        {
                            // convert to MB
                            size = size / 1024;

                            // check if we can fit in MB
                            if (size <= 999.9)
                            {
                                result = string.Format((string)Application.Current.FindResource("localMegabyteFormat"), size);
                                // we're done
                            }
                            else
                            {
                                // convert to GB
                                size = size / 1024;
                                // There is no unit above GB, so very large sizes show as large GB
                                // numbers.
                                result = string.Format((string)Application.Current.FindResource("localGigabyteFormat"), size);
                                // it had better fit in GB
                            }
                        }
                    }
                }
                catch
                {
                    // Reached when a format resource is missing or is not a string, or when
                    // formatting fails.
                    result = (string)Application.Current.FindResource("localUnknown");
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
