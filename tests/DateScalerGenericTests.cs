/*
 * Checks DateScalerGeneric's mapping between times and pixels, hidden days and hours, zoom and pan
 * with their events and bounds, resizing, the resolution and labels chosen for each span, week
 * labelling, boxes and the fish eye band. Each test starts from a fresh one-week scale built by
 * Week(), so no state passes between tests. Where a test reads markers, labels, ruler lines or the
 * background resolution, it first calls InitValuesForDraw.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace MelriLia.GTP.Tests
{
    public class DateScalerGenericTests
    {
        static readonly DateTime Monday = new DateTime(2026, 3, 2);

        /// <summary>A 700 pixel wide scale over one week, so a day takes 100 pixels.</summary>
        static DateScalerGeneric Week()
        {
            var g = new DateScalerGeneric { CultureInfoDateTimeFormat = CultureInfo.InvariantCulture.DateTimeFormat };
            g.CalcWidth = 700;
            g.CalcHeight = 40;
            g.CalculationAreaUpdate();
            g.StopTime = Monday.AddDays(7);
            g.StartTime = Monday;
            return g;
        }

        [Fact]
        public void TimeToPixel_AndPixelToTime_AreInverse()
        {
            var g = Week();
            Assert.Equal(0, g.TimeToPixel(Monday), 6);
            Assert.Equal(700, g.TimeToPixel(Monday.AddDays(7)), 6);
            Assert.Equal(250, g.TimeToPixel(Monday.AddDays(2.5)), 6);
            Assert.Equal(Monday.AddDays(2.5), g.PixelToTime(250));

            // With FlipView the time axis runs along CalcHeight: 1400 pixels over seven days is
            // 200 per day, so 2.5 days lands at 500.
            g.FlipView = true;
            g.CalcHeight = 1400;
            g.CalculationAreaUpdate();
            Assert.Equal(500, g.TimeToPixel(Monday.AddDays(2.5)), 6);
        }

        [Fact]
        public void HiddenWeekendAndNights_TakeNoPixels()
        {
            var g = Week();
            g.HideDays(new[] { DayOfWeek.Saturday, DayOfWeek.Sunday });
            // Five visible days share the 700 pixels.
            Assert.Equal(140, g.TimeToPixel(Monday.AddDays(1)), 6);
            // The hidden weekend collapses to one pixel, so the start of Saturday and Sunday noon
            // map to the same place.
            Assert.Equal(g.TimeToPixel(Monday.AddDays(5)), g.TimeToPixel(Monday.AddDays(6.5)), 6);
            Assert.False(g.Exists(Monday.AddDays(5.5)));
            // The last pixel maps back to the stop time, not into the hidden weekend.
            Assert.Equal(Monday.AddDays(7), g.PixelToTime(700));

            // ShowDays(null) shows every day again: seven days of ten hours each over 700 pixels
            // gives 10 pixels an hour.
            g.ShowDays(null);
            g.ShowHours(Enumerable.Range(8, 10).ToArray());
            Assert.Equal(new[] { 8, 9, 10, 11, 12, 13, 14, 15, 16, 17 }, g.VisibleHours);
            // Each day shows ten hours of 10 pixels each.
            Assert.Equal(g.TimeToPixel(Monday.AddHours(18)), g.TimeToPixel(Monday.AddHours(32)), 6);
            // Hour 33 is 09:00 on Tuesday: Monday's ten visible hours take 100 pixels, plus one
            // hour from 08:00 makes 110.
            Assert.Equal(110, g.TimeToPixel(Monday.AddHours(33)), 6);
            Assert.Equal(Monday.AddHours(33), g.PixelToTime(110));
            Assert.False(g.Exists(Monday.AddHours(20)));
            Assert.True(g.Exists(Monday.AddHours(9)));
        }

        [Fact]
        public void Zoom_KeepsTheTimeUnderThePointer_AndStopsAtZoomIntoResolution()
        {
            var g = Week();
            int internalChanges = 0;
            g.OnInternalStartStopChangedNotify += (s, e) => internalChanges++;
            // The time under pixel 300 must stay at pixel 300 through both zooms.
            var under = g.PixelToTime(300);

            // A negative amount narrows the span and a positive one widens it.
            g.Zoom(-30, 300);
            Assert.True(g.StopTime - g.StartTime < TimeSpan.FromDays(7));
            Assert.Equal(300, g.TimeToPixel(under), 3);
            g.Zoom(50, 300);
            Assert.True(g.StopTime - g.StartTime > TimeSpan.FromDays(7));
            Assert.Equal(300, g.TimeToPixel(under), 3);
            // Each zoom raised one internal change notification.
            Assert.Equal(2, internalChanges);

            // However far it zooms in, the background resolution stops at days.
            g.ZoomIntoResolution = TimeResolution.days;
            for (int i = 0; i < 100; i++)
                g.Zoom(-10, 300);
            g.InitValuesForDraw();
            Assert.Equal(TimeResolution.days, g.BackgroundResolution);
        }

        [Fact]
        public void Pan_ShiftsByThePixels_AndBoundsHold()
        {
            var g = Week();
            long generation = g.Datescalergeneration;
            int internalChanges = 0;
            g.OnInternalStartStopChangedNotify += (s, e) => internalChanges++;
            BeforeScaleOrSpanChangeArgs before = null;
            g.OnBeforeScaleOrSpanChange += (s, e) => before = e;

            // 50 pixels at 100 pixels a day is half a day, so start and stop both move twelve
            // hours later.
            g.Pan(50);
            Assert.Equal(Monday.AddHours(12), g.StartTime);
            Assert.Equal(Monday.AddDays(7.5), g.StopTime);
            Assert.Equal(DateScalerChangeKind.userpan, before.ChangeKind);
            Assert.Equal(Monday.AddHours(12), before.NewStartTime);
            Assert.True(g.Datescalergeneration > generation);
            Assert.Equal(1, internalChanges);

            // A span set by code is no internal change.
            g.StartTime = Monday;
            Assert.Equal(1, internalChanges);

            g.LowerBound = Monday.AddDays(-1);
            g.UpperBound = Monday.AddDays(8);
            // The span is now 7.5 days; panning 500 pixels back is clamped at LowerBound, keeping
            // the span, so stop ends at day 6.5.
            g.Pan(-500);
            Assert.Equal(Monday.AddDays(-1), g.StartTime);
            Assert.Equal(Monday.AddDays(6.5), g.StopTime);
            // Clamped at UpperBound, the 7.5 day span ends at day 8 and begins at day 0.5.
            g.Pan(5000);
            Assert.Equal(Monday.AddDays(8), g.StopTime);
            Assert.Equal(Monday.AddDays(0.5), g.StartTime);
            // Zooming out past both bounds leaves the span exactly between them.
            g.Zoom(300, 0);
            Assert.Equal(Monday.AddDays(-1), g.StartTime);
            Assert.Equal(Monday.AddDays(8), g.StopTime);
            // A start set by code before LowerBound is clamped to it as well.
            g.StartTime = Monday.AddDays(-3);
            Assert.Equal(Monday.AddDays(-1), g.StartTime);
        }

        [Fact]
        public void ReScaleWithControl_DecidesWhetherANewSizeKeepsSpanOrPixels()
        {
            var g = Week();
            // By default a wider area keeps the span and stretches the pixels.
            g.CalcWidth = 1400;
            g.CalculationAreaUpdate();
            Assert.Equal(Monday.AddDays(7), g.StopTime);

            // With ReScaleWithControl off, the 200 pixels a day from the 1400 pixel width stay, so
            // 700 pixels now cover 3.5 days.
            g.ReScaleWithControl = false;
            g.CalcWidth = 700;
            g.CalculationAreaUpdate();
            Assert.Equal(Monday.AddDays(3.5), g.StopTime);
            Assert.Equal(200, g.TimeToPixel(Monday.AddDays(1)), 6);
        }

        [Fact]
        public void ResolutionAndLabels_FollowTheZoomLevel()
        {
            var g = Week();
            g.ShowWeekNumbers = true;
            g.InitValuesForDraw();
            Assert.Equal(TimeResolution.days, g.BackgroundResolution);
            Assert.Equal(TimeResolution.days, g.ScaleMarkersLow[0].Resolution);
            Assert.Equal(7, g.ScaleMarkersLow.Count);
            Assert.Equal(100, g.ScaleMarkersLow[1].LinePos, 6);
            var low = g.DeferedTextOuts.Where(o => !o.longIntervall).ToList();
            // A day label is centred in its 100 pixel cell, at 50.
            Assert.Equal("Mon 2", low[0].text);
            Assert.Equal(50, low[0].center, 6);
            Assert.Equal(22, low[0].y);
            // With ShowWeekNumbers on, the long interval labels show week numbers at week
            // resolution.
            var high = g.DeferedTextOuts.Where(o => o.longIntervall).ToList();
            Assert.Equal("W10, 2026", high[0].text);
            Assert.Equal(TimeResolution.weeks, high[0].resolution);
            // Every ruler line reaches down to the calculation height of 40.
            Assert.All(g.AllRulerLines, l => Assert.Equal(40, l.y2));

            // A twelve hour span switches to hours, a year to months, and sixty years to decades
            // labelled as a range.
            g.StopTime = Monday.AddHours(12);
            g.InitValuesForDraw();
            Assert.Equal(TimeResolution.hours, g.BackgroundResolution);
            Assert.Equal("06", g.DeferedTextOuts.First(o => !o.longIntervall && o.drawMarker == Monday.AddHours(6)).text);

            g.StopTime = Monday.AddDays(365);
            g.InitValuesForDraw();
            Assert.Equal(TimeResolution.months, g.BackgroundResolution);
            Assert.Contains(g.DeferedTextOuts, o => !o.longIntervall && o.text == "Apr");
            Assert.Contains(g.DeferedTextOuts, o => o.longIntervall && o.text == "2027");

            g.StopTime = Monday.AddYears(60);
            g.InitValuesForDraw();
            Assert.Equal(TimeResolution.years10, g.BackgroundResolution);
            Assert.Contains(g.DeferedTextOuts, o => !o.longIntervall && o.text == "2030-2039");
        }

        [Fact]
        public void Weeks_BeginOnStartOfWeek_AndAreLabelledBySpanOrFirstDay()
        {
            var g = Week();
            g.StopTime = Monday.AddDays(56);
            // With weeks starting on Sunday, the first week begins the day before Monday and its
            // marker line sits at its end, six days after Monday.
            g.StartOfWeek = DayOfWeek.Sunday;
            g.InitValuesForDraw();
            Assert.Equal(TimeResolution.weeks, g.BackgroundResolution);
            var first = g.DeferedTextOuts.First(o => !o.longIntervall);
            Assert.Equal(Monday.AddDays(-1), first.drawMarker);
            Assert.Equal("1 - 7 Mar", first.text);
            Assert.Equal(g.TimeToPixel(Monday.AddDays(6)), g.ScaleMarkersLow[0].LinePos, 6);

            // UseDayNumbersNotWeeks labels a week by the number of its first day instead of its
            // span.
            g.UseDayNumbersNotWeeks = true;
            g.InitValuesForDraw();
            Assert.Equal("1", g.DeferedTextOuts.First(o => !o.longIntervall).text);
        }

        [Fact]
        public void Boxes_ReplaceRulerLines_ButTimesOfDayKeepRulersWhenAsked()
        {
            var g = Week();
            // With Boxes on, no ruler lines are drawn.
            g.Boxes = true;
            g.InitValuesForDraw();
            Assert.Empty(g.AllRulerLines);

            // BoxesOnDaysRulerOnTime keeps rulers at hour resolution.
            g.BoxesOnDaysRulerOnTime = true;
            g.StopTime = Monday.AddHours(12);
            g.InitValuesForDraw();
            Assert.True(g.RulerIsApplicable(g.ScaleMarkersLow[0]));
            Assert.NotEmpty(g.AllRulerLines);
        }

        [Fact]
        public void FishEye_MagnifiesItsBand()
        {
            var g = Week();
            g.FishEyeMagnification = FishEyeMagnification.M4;
            g.FishEyeLow = 100;
            g.FishEyeHigh = 300;
            g.FishEyeEnabled = true;

            // 200 band pixels show 50 pixels' worth of time; the remaining 500 pixels share the rest.
            Assert.Equal(0, g.TimeToPixel(Monday), 6);
            Assert.Equal(700, g.TimeToPixel(Monday.AddDays(7)), 6);
            // The band counts as 200 / 4 = 50 normal pixels, so seven days share 550 pixels, about
            // 78.6 a day; the band's 200 pixels cover 50 of those, and its middle, pixel 200,
            // covers 25.
            double perDay = (500 + 50) / 7.0;
            var bandStart = g.PixelToTime(100);
            Assert.Equal(300, g.TimeToPixel(bandStart.AddDays(50 / perDay)), 3);
            Assert.Equal(bandStart.AddDays(25 / perDay), g.PixelToTime(200));

            g.InitValuesForDraw();
            // Inside the band a finer resolution is used, and markers are tagged by area: FishEye
            // inside the band, NormalSecond after it.
            Assert.True(g.FishEyeResolution < g.BackgroundResolution);
            Assert.Contains(g.ScaleMarkersLow, m => m.Area == AreaEnum.FishEye);
            Assert.Contains(g.ScaleMarkersLow, m => m.Area == AreaEnum.NormalSecond);

            // FishEyeMove shifts both edges by the amount; FishEyeResize moves each edge outward
            // by half of it, so 100 widens 150 to 350 into 100 to 400.
            g.FishEyeMove(50);
            Assert.Equal(150, g.FishEyeLow);
            Assert.Equal(350, g.FishEyeHigh);
            g.FishEyeResize(100);
            Assert.Equal(100, g.FishEyeLow);
            Assert.Equal(400, g.FishEyeHigh);
        }
    }
}
