/*
 * Static helpers that move a DateTime to a quarter-hour mark: one step back, one step forward, or
 * rounded by fixed minute thresholds.
 */
using System;

namespace peltanix
{
    public class TimeHelper
    {
        /// <summary>
        /// Always lands strictly earlier: 10:07 gives 10:00, 10:15 gives 10:00, and 10:00 gives
        /// 09:45 because minute 0 steps back a full 15. Seconds and smaller parts are kept.
        /// </summary>
        public static DateTime DecrementTime(DateTime dt)
        {
            int DecrementMinutes = 0;
            if (dt.Minute > 0 && dt.Minute <= 15)
                DecrementMinutes = dt.Minute;
            if (dt.Minute > 15 && dt.Minute <= 30)
                DecrementMinutes = dt.Minute - 15;
            if (dt.Minute > 30 && dt.Minute <= 45)
                DecrementMinutes = dt.Minute - 30;
            if (dt.Minute > 45 && dt.Minute <= 59)
                DecrementMinutes = dt.Minute - 45;
            if (dt.Minute == 0)
                DecrementMinutes = 15;

            return dt.AddMinutes(DecrementMinutes * -1);
        }

        /// <summary>
        /// Always lands strictly later: 10:14 gives 10:15 and 10:45 gives 11:00; seconds are kept,
        /// so 10:14:30 gives 10:15:30.
        /// </summary>
        public static DateTime IncrementTime(DateTime dt)
        {
            int IncrementMinutes = 0;
            if (dt.Minute >= 0 && dt.Minute < 15)
                IncrementMinutes = 15 - dt.Minute;
            if (dt.Minute >= 15 && dt.Minute < 30)
                IncrementMinutes = 30 - dt.Minute;
            if (dt.Minute >= 30 && dt.Minute < 45)
                IncrementMinutes = 45 - dt.Minute;
            if (dt.Minute >= 45 && dt.Minute <= 59)
                IncrementMinutes = 60 - dt.Minute;

            return dt.AddMinutes(IncrementMinutes);
        }   
      
        /// <summary>
        /// Rebuilds the value from year down to hour, dropping minutes, seconds and the
        /// DateTimeKind, then adds 0, 15, 30 or 45 minutes or one hour. Minutes 0–6 go to :00, 7–21
        /// to :15, 22–36 to :30, 37–51 to :45 and 52–59 to the next hour, so 23:55 on 31 December
        /// becomes 00:00 on 1 January.
        /// </summary>
        public static DateTime RoundTime(DateTime dt)
        {
            int RoundMinutes = 0;
            int RoundHours = 0;
            DateTime RoundTime = new DateTime();
            RoundTime = RoundTime.AddYears(dt.Year - 1);
            RoundTime = RoundTime.AddMonths(dt.Month - 1);
            RoundTime = RoundTime.AddDays(dt.Day - 1);
            RoundTime = RoundTime.AddHours(dt.Hour);
            if (dt.Minute >= 7 && dt.Minute < 15)
                RoundMinutes = 15;
            if (dt.Minute >= 15 && dt.Minute < 22)
                RoundMinutes = 15;
            if (dt.Minute >= 22 && dt.Minute < 30)
                RoundMinutes = 30;
            if (dt.Minute >= 30 && dt.Minute < 37)
                RoundMinutes = 30;
            if (dt.Minute >= 37 && dt.Minute < 45)
                RoundMinutes = 45;
            if (dt.Minute >= 45 && dt.Minute < 52)
                RoundMinutes = 45;
            if (dt.Minute >= 52 && dt.Minute <= 59)
                RoundHours = 1;

            RoundTime = RoundTime.AddMinutes(RoundMinutes);

            RoundTime = RoundTime.AddHours(RoundHours);

            return RoundTime;
        }
    
    }
}
