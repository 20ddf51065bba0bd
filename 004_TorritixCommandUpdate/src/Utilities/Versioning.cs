using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torritix.CommandUpdate.Utilities
{
    /// <summary>
    /// Class to provide version control function for comparing software version
    /// </summary>
    public static class Versioning
    {
        /// <summary>
        /// Compares two version strings and returns the result of the comparison.
        /// Example strings: "1.20.17.3", "2.8.0005.2-R1"
        /// </summary>
        /// <param name="baseVersion">Base version string to compare.</param>
        /// <param name="compareVersion">String to compare.</param>
        /// <returns>Result of comparison. VersionEqual if equal, VersionGreater if baseVersion is greater, VersionLesser if compareVersion is greater.</returns>
        public static VersionCompareResult VersionCompare(string baseVersion, string compareVersion)
        {
            // Maps the -1, 0 or 1 from the comparison onto the result enum.
            var result = VersionStringCompareTo(baseVersion, compareVersion);
            if (result > 0)
            {
                return VersionCompareResult.VersionGreater;
            }
            else if (result < 0)
            {
                return VersionCompareResult.VersionLesser;
            }
            return VersionCompareResult.VersionEqual;
        }

        private static int VersionStringCompareTo(string strBaseVersion, string strComparisonVersion)
        {
            var separators = new[] { '.', '-' };
            var strLeft = strBaseVersion.Split(separators);
            var strRight = strComparisonVersion.Split(separators);
            // A missing segment counts as "0", so "1.2" equals "1.2.0".
            var maxLength = Math.Max(strLeft.Length, strRight.Length);
            var iResult = 0;
            var strProcessed = new List<string>();
            var strComparison = new List<string>();
            var strProcessedString = string.Empty;
            var strComparisonString = string.Empty;
            for (var i = 0; i < maxLength; i++)
            {
                var itemInLeft = "0";
                var itemInRight = "0";
                if (strLeft.Length > i) itemInLeft = strLeft[i];
                if (strRight.Length > i) itemInRight = strRight[i];

                //setting string length equal
                var maxItemLength = Math.Max(itemInLeft.Length, itemInRight.Length);
                if (itemInLeft.Length < maxItemLength) itemInLeft = itemInLeft.PadLeft(maxItemLength, '0');
                if (itemInRight.Length < maxItemLength) itemInRight = itemInRight.PadLeft(maxItemLength, '0');

                //Remove any strings. Torritix version strings will only have numbers. Chip version will also have string starting "V".
                itemInLeft = Regex.Replace(itemInLeft, @"[^0-9]", "0", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                itemInRight = Regex.Replace(itemInRight, @"[^0-9]", "0", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

                //Collect following data for debugging purpose
                strProcessed.Add(itemInLeft);
                strComparison.Add(itemInRight);
                strProcessedString = string.Join(".", strProcessed);
                strComparisonString = string.Join(".", strComparison);

                // Only digits remain at this point, so string CompareTo on equal-length segments
                // gives numeric order; the first differing segment decides.
                iResult = itemInLeft.CompareTo(itemInRight);
                if (iResult != 0) break;
            }

            if (iResult < 0)
            {
                var entry = new Logging.LogEntry()
                {
                    Level = Logging.LogLevel.Debug,
                    Message = "Base Version is lesser than the Comparison version"
                };
                entry.Data.Add("BaseVersion", strProcessedString);
                entry.Data.Add("ComparisonVersion", strComparisonString);
                entry.Data.Add("Result", iResult.ToString());
                new Logging.Logger().WriteToLog(entry);
                // The raw CompareTo value is collapsed to -1 or 1 before returning.
                return -1;
            }
            else if (iResult > 0)
            {
                var entry = new Logging.LogEntry()
                {
                    Level = Logging.LogLevel.Debug,
                    Message = "Base Version is greater than the Comparison version"
                };
                entry.Data.Add("BaseVersion", strProcessedString);
                entry.Data.Add("Comparison", strComparisonString);
                entry.Data.Add("Result", iResult.ToString());
                new Logging.Logger().WriteToLog(entry);
                return 1;
            }
            return 0;
        }
    }
}
