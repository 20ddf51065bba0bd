/*
 * Translates log XML element names and some of their values, such as entry types, statuses and
 * yes/no answers, into localized text. The static constructor fills one shared dictionary from
 * source strings to resource keys, once per process. Convert looks the source up in the dictionary
 * and then in the application resources. If either step fails, the input comes back unchanged, so
 * unknown names still show their raw text.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;

namespace Torritix.CommandUpdate.GUI.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class LogXmlElementToDescriptionConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Shared by all instances; it is written only in the static constructor and read-only
        /// after that.
        /// </summary>
        private static Dictionary<string, string> __mapping;

        static LogXmlElementToDescriptionConverter()
        {
            try
            {
                // If any Add threw, the catch below would keep only the entries added before it.
                if (__mapping == null)
                {
                    __mapping = new Dictionary<string, string>();
                    __mapping.Add("Category", "localFieldCategory");
                    __mapping.Add("Criticality", "localFieldCriticality");
                    __mapping.Add("Data", "localFieldData");
                    __mapping.Add("Date", "localFieldDate");
                    __mapping.Add("Description", "localFieldDescription");
                    __mapping.Add("Error", "localFieldError");
                    __mapping.Add("ErrorCode", "localFieldErrorCode");
                    __mapping.Add("ExitCode", "localFieldExitCode");
                    __mapping.Add("Framework", "localFieldFramework");
                    __mapping.Add("Name", "localFieldName");
                    __mapping.Add("Reboot", "localFieldReboot");
                    __mapping.Add("ReleaseID", "localFieldReleaseId");
                    __mapping.Add("Size", "localFieldSize");
                    __mapping.Add("Status", "localFieldStatus");
                    __mapping.Add("Type", "localFieldType");
                    __mapping.Add("UpdateType", "localFieldUpdateType");
                    __mapping.Add("Version", "localFieldVersion");
                    __mapping.Add("Download", "localInfoTypeDownload");
                    __mapping.Add("Hidden", "localInfoTypeHidden");
                    __mapping.Add("Install", "localInfoTypeInstall");
                    __mapping.Add("Log", "localInfoTypeLog");
                    __mapping.Add("Success", "localInfoStatusSuccess");
                    __mapping.Add("Failed", "localInfoStatusFailed");
                    __mapping.Add("Yes", "localInfoYes");
                    __mapping.Add("No", "localInfoNo");
                }
            }
            catch { }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not strings, including null, are returned as they are.
            string source = value as string;
            if (source != null)
            {
                try
                {
                    // Keys are matched case-sensitively: "Failed" maps to localInfoStatusFailed,
                    // while "failed" throws KeyNotFoundException and falls to the catch.
                    var key = __mapping[source];
                    return (string)Application.Current.FindResource(key);
                }
                catch
                {
                    // Also reached when the mapped resource is missing or is not a string.
                    return value;
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
