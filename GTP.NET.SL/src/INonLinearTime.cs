/*
 * Internal contract for a time axis that hides or shows whole hours and weekdays, reports which
 * remain visible, holds bounds and a week start, and tests whether a time exists.
 */
using System;

namespace MelriLia.GTP
{
    interface INonLinearTime
    {
        void HideHours(int[] hoursToHide);
        void HideDays(DayOfWeek[] daysToHide);
        int[] VisibleHours { get; } 
        void ShowHours(int[] hoursToShow);
        void ShowDays(DayOfWeek[] daysToShow);
        DayOfWeek[] VisibleDays { get; } 
        DateTime LowerBound { get; set; }
        DateTime UpperBound { get; set; }
        DayOfWeek StartOfWeek { get; set; }
        Boolean Exists(DateTime time);
    }
}
