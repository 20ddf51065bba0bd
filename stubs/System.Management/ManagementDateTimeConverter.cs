// Stand-in for System.Management.ManagementDateTimeConverter: converts WMI (DMTF) datetime strings
// "yyyyMMddHHmmss.ffffff+UUU" (UUU = offset from UTC in minutes) to and from DateTime.
using System.Globalization;

namespace System.Management
{
    public sealed class ManagementDateTimeConverter
    {
        private ManagementDateTimeConverter()
        {
        }

        /// <summary>Returns the time in local time, as the framework does.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate == null || dmtfDate.Length != 25 || dmtfDate[14] != '.' || (dmtfDate[21] != '+' && dmtfDate[21] != '-'))
            {
                throw new ArgumentOutOfRangeException("dmtfDate");
            }
            try
            {
                DateTime utc = DateTime.ParseExact(dmtfDate.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                long micro = long.Parse(dmtfDate.Substring(15, 6), CultureInfo.InvariantCulture);
                int offset = int.Parse(dmtfDate.Substring(22, 3), CultureInfo.InvariantCulture) * (dmtfDate[21] == '-' ? -1 : 1);
                utc = utc.AddTicks(micro * 10).AddMinutes(-offset);
                return utc.ToLocalTime();
            }
            catch (FormatException)
            {
                throw new ArgumentOutOfRangeException("dmtfDate");
            }
        }

        /// <summary>
        /// This stub is internal, turns the time to UTC and always writes the offset as +000, while
        /// the framework's public ToDmtfDateTime writes local time with the local UTC offset in
        /// minutes.
        /// </summary>
        internal static string ToDmtfDateTime(DateTime date)
        {
            DateTime utc = date.ToUniversalTime();
            return utc.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "." +
                   (utc.Ticks % TimeSpan.TicksPerSecond / 10).ToString("000000", CultureInfo.InvariantCulture) + "+000";
        }
    }
}
