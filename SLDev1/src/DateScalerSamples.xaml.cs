using System;
using System.Windows.Controls;

namespace SLDev1
{
    /// <summary>
    /// Date scalers set differently: default, fish eye, week numbers, nights and weekends hidden,
    /// and the vertical schedule mode.
    /// </summary>
    public partial class DateScalerSamples : UserControl
    {
        public DateScalerSamples()
        {
            InitializeComponent();

            weekNumbers.StopTime = weekNumbers.StartTime.AddDays(60);
            workingHours.VisibleHours = new int[] { 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 };
            workingHours.VisibleDays = new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
            schedule.StopTime = schedule.StartTime.AddDays(1);
        }
    }
}
