/*
 * Converts schedule day lists to and from the comma-separated text kept in user settings, keeping
 * only the parsed days that fall in the range a frequency allows.
 */
using System;
using System.Linq;

using Frequency = Torritix.CommandUpdate.Core.Frequency;

namespace Torritix.CommandUpdate.Scheduling
{
    public static class ScheduleExtensions
    {
        public static string GetDaysAsString(this int[] days)
        {
            return string.Join(",", (from i in days select i.ToString()).ToArray());
        }

        public static int[] GetDaysFromString(this string integers, Frequency occurrence)
        {
            var parts = integers.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            // Example: "1,3,9" with Weekly keeps 1 and 3, with Monthly keeps 1, 3 and 9; an
            // unparsable entry becomes 0, which Weekly keeps and Monthly drops.
            Func<int, bool> vaildityPredicate = (d => d >= 0);
            switch (occurrence)
            {
                case Frequency.Weekly:
                    vaildityPredicate = (d => (d >= 0) && (d <= 6));
                    break;
                case Frequency.Monthly:
                    vaildityPredicate = (d => (d >= 1) && (d <= 28));
                    break;
                default:
                    break;
            }
                                    
            int[] vaildInts = (from i in parts select i.GetIntFromString()).Where(vaildityPredicate).ToArray();
            return vaildInts;
        }

        public static int GetIntFromString(this string s)
        {
            int i;
            // A failed TryParse leaves i at 0, so bad text reads as 0 instead of throwing.
            int.TryParse(s, out i);
            return i;
        }
    }
}
