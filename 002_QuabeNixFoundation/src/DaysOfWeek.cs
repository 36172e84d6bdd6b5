/*
 * Flag set of weekdays with one bit per day, so several days combine into one value with bitwise
 * OR. Each day carries attributes that give its long and short display names from
 * System.DayOfWeek.
 */
using System;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    [Flags]
    public enum DaysOfWeek
    {
        [EnumDisplay("None")]
        None = 0,

        /// <summary>
        /// Each bit position equals the System.DayOfWeek number, so Sunday (0) is 1 and Saturday
        /// (6) is 64; any DayOfWeek d maps to its flag as 1 &lt;&lt; (int)d.
        /// </summary>
        [EnumDisplayLongDayOfWeek(DayOfWeek.Sunday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Sunday)]
        Sunday = 1 << (int)DayOfWeek.Sunday,

        [EnumDisplayLongDayOfWeek(DayOfWeek.Monday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Monday)]
        Monday = 1 << (int)DayOfWeek.Monday,

        [EnumDisplayLongDayOfWeek(DayOfWeek.Tuesday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Tuesday)]
        Tuesday = 1 << (int)DayOfWeek.Tuesday,

        [EnumDisplayLongDayOfWeek(DayOfWeek.Wednesday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Wednesday)]
        Wednesday = 1 << (int)DayOfWeek.Wednesday,

        [EnumDisplayLongDayOfWeek(DayOfWeek.Thursday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Thursday)]
        Thursday = 1 << (int)DayOfWeek.Thursday,

        [EnumDisplayLongDayOfWeek(DayOfWeek.Friday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Friday)]
        Friday = 1 << (int)DayOfWeek.Friday,

        [EnumDisplayLongDayOfWeek(DayOfWeek.Saturday)]
        [EnumDisplayShortDayOfWeek(DayOfWeek.Saturday)]
        Saturday = 1 << (int)DayOfWeek.Saturday,

        /// <summary>
        /// All sets the seven day bits, giving 127; None and All get fixed display text rather than
        /// day names.
        /// </summary>
        [EnumDisplay("All")]
        All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday,
    }
}
