/*
 * Holds a checked schedule made of a frequency, the days to run, and an hour and minute. The
 * parameterless constructor reads these from user settings and falls back to one default day when
 * no stored day survives filtering; the other constructor takes them directly. Both go through
 * Init, which checks hour, minute and days, accepts only Weekly or Monthly, and removes repeated
 * days. Any failed check is logged and rethrown, so an instance that finishes construction starts
 * with in-range values.
 */
using System;
using System.Linq;

using Torritix.CommandUpdate.Core;
using Logger = Torritix.CommandUpdate.Logging.Logger;

namespace Torritix.CommandUpdate.Scheduling
{
    public class ScheduleInfo : IScheduleInfo
    {
        private Logger _logger;
        private Frequency _occurence;
        private int[] _daysToRun;
        private int _hourToRun;
        private int _minuteToRun;

        public ScheduleInfo()
        {
            _logger = new Logger();

            try
            {
                var occurrence = UserSettings.Default.ScheduledFrequency;
                var days = UserSettings.Default.ScheduledDays.GetDaysFromString(occurrence);
                if (days == null || days.Length <= 0)
                {
                    // The default day is used for either frequency; if it lies outside the Weekly
                    // or Monthly range, the validation in Init throws.
                    days = new[] { InternalSettings.Default.ScheduleDefaultDayOfMonth.GetIntFromString() };
                }
                // Unparsable hour or minute text becomes 0, so a damaged setting gives midnight,
                // which passes validation.
                var hour = UserSettings.Default.ScheduledHour.GetIntFromString();
                var minute = UserSettings.Default.ScheduledMinute.GetIntFromString();

                this.Init(occurrence, days, hour, minute);
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        public ScheduleInfo(Frequency occurrence, int[] daysToRun, int hourToRun, int minuteToRun)
        {
            _logger = new Logger();

            this.Init(occurrence, daysToRun, hourToRun, minuteToRun);
        }

        private void Init(Frequency occurrence, int[] daysToRun, int hourToRun, int minuteToRun)
        {
            try
            {
                this.Occurrence = occurrence;

                this.ValidateHour(hourToRun);
                this.Hour = hourToRun;

                this.ValidateMinute(minuteToRun);
                this.Minute = minuteToRun;

                // Days is assigned only in a recognised branch; the default case throws before the
                // Distinct call below could run on a null Days.
                switch (occurrence)
                {
                    case Frequency.Weekly:
                        this.ValidateDays(daysToRun, Frequency.Weekly);
                        this.Days = daysToRun;
                        break;
                    case Frequency.Monthly:
                        this.ValidateDays(daysToRun, Frequency.Monthly);
                        this.Days = daysToRun;
                        break;
                    default:
                        throw new ArgumentException("Unknown Frequency!", "occurrence");
                }
                                                
                // Repeats are dropped into a new array, so [3,1,3] yields the two values 3 and 1
                // and the caller's array is left untouched.
                this.Days = this.Days.Distinct().ToArray();
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }


        public Frequency Occurrence
        {
            get
            {
                return _occurence;
            }

            internal set
            {
                _occurence = value;
            }
        }

        /// <summary>
        /// Returns the stored array rather than a copy, so element changes made by a caller are
        /// seen by this instance without passing validation.
        /// </summary>
        public int[] Days
        {
            get
            {
                return _daysToRun;
            }

            internal set
            {
                _daysToRun = value;
            }
        }

        public int Hour
        {
            get
            {
                return _hourToRun;
            }

            internal set
            {
                _hourToRun = value;
            }
        }

        public int Minute
        {
            get
            {
                return _minuteToRun;
            }

            internal set
            {
                _minuteToRun = value;
            }
        }

        private void ValidateDays(int[] daysToRun, Frequency occurrence)
        {
            try
            {
                // Both frequencies reject null or empty lists, so a ScheduleInfo always holds at
                // least one day, which the Days[0] lookup in CreateTask depends on.
                if (daysToRun == null || daysToRun.Length == 0)
                    throw new ArgumentException("Can not be null or empty with a Monthly or Weekly Frequency", "daysToRun");
                switch (occurrence)
                {
                    case Frequency.Monthly:
                        foreach (var d in daysToRun)
                        {
                            // Monthly allows 1 to 31 here, wider than the 1 to 28 kept when
                            // parsing settings, so 29 to 31 arrive only through the four-argument
                            // constructor or the default-day setting.
                            if (d > 31 || d < 1)
                            {
                                throw new ArgumentException("All monthly days must be between 1 and 31", "daysToRun");
                            }
                        }
                        break;
                    case Frequency.Weekly:
                        foreach (var d in daysToRun)
                        {
                            // Weekly days run 0 to 6, the same Sunday-first index the day-name
                            // table in TaskScheduler uses.
                            if (d > 6 || d < 0)
                            {
                                throw new ArgumentException("All weekly days must be between 0 and 6", "daysToRun");
                            }
                        }
                        break;
                    default:
                        throw new ArgumentException("Unknown Frequency!", "occurrence");
                }
            }
            catch (Exception ex)
            {
                _logger.WriteToLog(ex);
                throw;
            }
        }

        private void ValidateHour(int hourToRun)
        {
            if (hourToRun < 0 || hourToRun > 23)
            {
                throw new ArgumentException("Must be between 0 and 23", "hourToRun");
            }
        }

        private void ValidateMinute(int minuteToRun)
        {
            if (minuteToRun < 0 || minuteToRun > 59)
            {
                throw new ArgumentException("Must be between 0 and 59", "minuteToRun");
            }
        }        
    }
}
