using MelriLia.GTP;

namespace MelriLia.GTP {
    /// <summary>
    ///  Defines styles used when drawing time lines between items.
    /// </summary>
    public enum TimeItemLinkStyle {
        /// <summary>
        ///  Links use start time of both items.
        /// </summary>
        StartToStart,
        /// <summary>
        ///  Links use start time of this item and stop time of the linked item.
        /// </summary>
        StartToStop,
        /// <summary>
        ///  Links use stop time of this item and start time of the linked item.
        /// </summary>
        StopToStart,
        /// <summary>
        ///  Links use stop time of both items.
        /// </summary>
        StopToStop
    }

    /// <summary>
    ///  Defines where vertical day stripes are drawn.
    /// </summary>
    public enum VerticalDayStripesUse {
        /// <summary>
        ///  Draw vertical day stripes in the foreground.
        /// </summary>
        foreground,
        /// <summary>
        ///  Draw vertical day stripes in the background.
        /// </summary>
        background,
        /// <summary>
        ///  Do not show vertical strips on any day of the week.
        /// </summary>
        none
    }


    /// <summary>
    ///  Defines resolutions in which the time can be shown.
    /// </summary>
    public enum TimeResolution {
        /// <summary>
        ///  Show hundred microseconds.
        /// </summary>
        secondsBy10000,
        /// <summary>
        ///  Show milliseconds.
        /// </summary>
        secondsBy1000,
        /// <summary>
        ///  Show tens of milliseconds.
        /// </summary>
        secondsBy100,
        /// <summary>
        ///  Show tenths of seconds.
        /// </summary>
        secondsBy10,
        /// <summary>
        ///  Show seconds.
        /// </summary>
        seconds,
        /// <summary>
        ///  Show tens of seconds.
        /// </summary>
        seconds10,
        /// <summary>
        ///  Show minutes.
        /// </summary>
        minutes,
        /// <summary>
        ///  Show tens of minutes.
        /// </summary>
        minutes10,
        /// <summary>
        ///  Show hours.
        /// </summary>
        hours,
        /// <summary>
        ///  Show three hour intervals.
        /// </summary>
        hours3,
        /// <summary>
        ///  Show six hour intervals.
        /// </summary>
        hours6,
        /// <summary>
        ///  Show whole days.
        /// </summary>
        days,
        /// <summary>
        ///  Show weeks starting on monday.
        /// </summary>
        weeks,
        /// <summary>
        ///  Show months.
        /// </summary>
        months,
        /// <summary>
        ///  Show quarters (three month intervals).
        /// </summary>
        quarters,
        /// <summary>
        ///  Show years.
        /// </summary>
        years,
        /// <summary>
        ///  Show tens of years.
        /// </summary>
        years10,
        /// <summary>
        ///  Show tewnties of years.
        /// </summary>
        years20,
        /// <summary>
        ///  Show hundreds of years.
        /// </summary>
        years100,
        /// <summary>
        ///  Show thousands of years.
        /// </summary>
        years1000,
    }

    /// <summary>
    /// Defines how the time can be displayed in a string.
    /// </summary>
    public enum TimeStrEnum {
        /// <summary>
        ///  Empty string.
        /// </summary>
        Empty,
        /// <summary>
        ///  Show milliseconds.
        /// </summary>
        MilliSec,
        /// <summary>
        ///  Show 10th of seconds.
        /// </summary>
        SecBy10,
        /// <summary>
        ///  Show seconds.
        /// </summary>
        Sec,
        /// <summary>
        ///  Show minutes.
        /// </summary>
        Min,
        /// <summary>
        ///  Show hours.
        /// </summary>
        Hour,
        /// <summary>
        ///  Show time of day.
        /// </summary>
        TimeOfDay,
        /// <summary>
        ///  Show the name of the day, for example "monday".
        /// </summary>
        DayName,
        /// <summary>
        ///  Show the day by number.
        /// </summary>
        Day,
        /// <summary>
        ///  Show the first letter of the day of the week.
        /// </summary>
        DayOneLetter,
        /// <summary>
        ///  Show the first three letters of the day of the week.
        /// </summary>
        DayName3,
        /// <summary>
        ///  Show the week number.
        /// </summary>
        Week,
        /// <summary>
        ///  Show the month number. The first month is "1" equaivalent to january.
        /// </summary>
        Month,
        /// <summary>
        ///  Show the first three letters of the month.
        /// </summary>
        Month3,
        /// <summary>
        ///  Shows the quarter of the year, with the year.
        /// </summary>
        QuarterWithYear,
        /// <summary>
        ///  Shows the quarter of year, without the year.
        /// </summary>
        QuarterWithoutYear,
        /// <summary>
        ///  Show the year on two digits.
        /// </summary>
        Year2,
        /// <summary>
        ///  Show the year on four digits.
        /// </summary>
        Year4,
        /// <summary>
        ///  Show a year span of ten years.
        /// </summary>
        YearSpan10,
        /// <summary>
        ///  Show a year span of twenty years.
        /// </summary>
        YearSpan20,
        /// <summary>
        ///  Show a year span of hundred years.
        /// </summary>
        YearSpan100,
    }

}
