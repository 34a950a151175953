/*
 * Converts between DateTime and positions along the scale's axis, and lays out the scale's marks,
 * labels and ruler lines. Every time is first reduced by Visible to visible ticks, which count
 * only the shown hours of the shown days. The span from StartTime to StopTime is spread over
 * NormalLength unmagnified units, which UnitsToPixel and PixelToUnits then stretch inside the fish
 * eye band. Changes to the span, size, visible time or fish eye go through SetSpan or
 * SetAndRescale into Rescaled, which bumps Datescalergeneration and raises the change events;
 * settings that only affect drawing call Invalidate. A caller sets CalcWidth and CalcHeight, calls
 * CalculationAreaUpdate, then calls InitValuesForDraw and reads the four lists it refills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLia.GTP
{
    /// <summary>
    /// The time-scale engine behind DateScaler, plain .NET with no UI types. It maps time to pixels
    /// along an axis of CalcWidth (CalcHeight when FlipView) pixels, where hidden hours and days
    /// take no pixels and the fish eye band shows its time magnified, and it lays out the scale's
    /// markers, labels and ruler lines for the control to draw.
    /// </summary>
    public class DateScalerGeneric : INonLinearTime
    {
        #region Events

        /// <summary>Raised when the scale needs to be drawn again.</summary>
        public event EventHandler OnInvalidate;

        /// <summary>Raised when the engine changed StartTime or StopTime itself: by zoom, pan, bounds or size.</summary>
        public event EventHandler OnInternalStartStopChangedNotify;

        /// <summary>Raised after every change of the span or of the pixels a time takes.</summary>
        public event EventHandler OnScaleChangeEvent;

        /// <summary>
        /// Raised from SetSpan with the span after the bounds were applied, before StartTime and
        /// StopTime take it, so a handler still reads the old span from the properties.
        /// </summary>
        public event BeforeScaleOrSpanChangeEventHandler OnBeforeScaleOrSpanChange;

        #endregion

        /// <summary>
        /// The span as DateTime; the defaults show the week that starts today.
        /// </summary>
        private DateTime _startTime = DateTime.Today;
        private DateTime _stopTime = DateTime.Today.AddDays(7);
        /// <summary>
        /// Visible(_startTime) and Visible(_stopTime), cached by UpdateVisibleSpan; they go stale
        /// if the span or the shown hours or days change without that call.
        /// </summary>
        private long _visibleStart;
        private long _visibleStop;
        /// <summary>
        /// SetSpan keeps the span inside these; by default they are the full DateTime range.
        /// </summary>
        private DateTime _lowerBound = DateTime.MinValue;
        private DateTime _upperBound = DateTime.MaxValue;
        /// <summary>
        /// Indexed by hour, 0 to 23.
        /// </summary>
        private readonly bool[] _hourIsVisible = new bool[24];
        /// <summary>
        /// Indexed by DayOfWeek value, so 0 is Sunday; Visible and FromVisible convert their
        /// Monday-based day count with (d + 1) % 7.
        /// </summary>
        private readonly bool[] _dayIsVisible = new bool[7];
        /// <summary>
        /// Ticks of one shown day and of one week, summed by VisibleTimeChanged: with hours 8 to 17
        /// and Monday to Friday shown, these are 10 hours and 50 hours.
        /// </summary>
        private long _visiblePerDay;
        private long _visiblePerWeek;
        /// <summary>
        /// NormalLength at the last CalculationAreaUpdate; 0 means there is no earlier length to
        /// compare against.
        /// </summary>
        private double _lastNormalLength;

        /// <summary>
        /// ShowHours and ShowDays with null mark every hour and day visible and compute
        /// _visiblePerDay and _visiblePerWeek, which Visible needs; before that, every time maps to
        /// zero visible ticks. Each call also runs Rescaled, so Datescalergeneration is 2 after
        /// construction.
        /// </summary>
        public DateScalerGeneric()
        {
            ShowHours(null);
            ShowDays(null);
        }

        /// <summary>
        /// Incremented on each Rescaled call; comparing two readings tells whether the span, the
        /// size or the time-to-pixel mapping changed in between.
        /// </summary>
        public long Datescalergeneration { get; private set; }

        #region Span

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                // An equal value does nothing; any other value goes through SetSpan and its
                // bounds, so the stored value can differ from the one assigned.
                if (value != _startTime)
                    SetSpan(value, _stopTime, DateScalerChangeKind.code, false);
            }
        }

        public DateTime StopTime
        {
            get { return _stopTime; }
            set
            {
                if (value != _stopTime)
                    SetSpan(_startTime, value, DateScalerChangeKind.code, false);
            }
        }

        public DateTime LowerBound
        {
            get { return _lowerBound; }
            set
            {
                // The current span is applied again, so it moves inside a bound that now excludes
                // it.
                _lowerBound = value;
                SetSpan(_startTime, _stopTime, DateScalerChangeKind.code, false);
            }
        }

        public DateTime UpperBound
        {
            get { return _upperBound; }
            set
            {
                _upperBound = value;
                SetSpan(_startTime, _stopTime, DateScalerChangeKind.code, false);
            }
        }

        /// <summary>
        /// Sets the span as asked, or, where it leaves the bounds, shifted back inside them and cut
        /// to them when it is longer. A span the engine changed by itself, or had to correct, is
        /// reported through OnInternalStartStopChangedNotify.
        /// </summary>
        private void SetSpan(DateTime start, DateTime stop, DateScalerChangeKind kind, bool byEngine)
        {
            // The requested values are kept so the end of the method can tell whether the bounds
            // corrected them.
            DateTime asked = start, askedStop = stop;
            // Shifting stop by the same visible ticks as start keeps the span's visible length: a
            // three-day span that starts two days before the lower bound becomes the three days
            // from the bound on.
            if (start < _lowerBound)
            {
                stop = ShiftedBy(stop, Visible(_lowerBound) - Visible(start));
                start = _lowerBound;
            }
            // The span is pulled back from the upper bound; if it is longer than the bounds allow,
            // start is then cut to the lower bound, so the span shrinks to the bounds.
            if (stop > _upperBound)
            {
                start = ShiftedBy(start, Visible(_upperBound) - Visible(stop));
                stop = _upperBound;
                if (start < _lowerBound)
                    start = _lowerBound;
            }
            // When nothing changed after clamping, no event is raised and Datescalergeneration
            // stays the same.
            if (start == _startTime && stop == _stopTime)
                return;

            if (OnBeforeScaleOrSpanChange != null)
                OnBeforeScaleOrSpanChange(this, new BeforeScaleOrSpanChangeArgs() { ChangeKind = kind, NewStartTime = start, NewStopTime = stop });
            // The cached visible ticks must follow the new span before Rescaled lets handlers call
            // TimeToPixel.
            _startTime = start;
            _stopTime = stop;
            UpdateVisibleSpan();
            // OnInternalStartStopChangedNotify fires for a zoom, pan or resize, and for a code
            // assignment that the bounds altered.
            Rescaled(byEngine || asked != start || askedStop != stop);
        }

        /// <summary>
        /// Moves a time by visible ticks, so hidden hours and days are skipped rather than counted.
        /// </summary>
        private DateTime ShiftedBy(DateTime time, long visibleTicks)
        {
            return FromVisible(Visible(time) + visibleTicks);
        }

        private void UpdateVisibleSpan()
        {
            _visibleStart = Visible(_startTime);
            _visibleStop = Visible(_stopTime);
        }

        /// <summary>Visible ticks between StartTime and StopTime, at least one.</summary>
        private long VisibleSpan
        {
            // The floor of 1 keeps the divisions in TimeToPixel, PixelToTime, Zoom and Pan defined
            // when StopTime equals StartTime or lies before it.
            get { return Math.Max(_visibleStop - _visibleStart, 1); }
        }

        private void Rescaled(bool startStopChangedHere)
        {
            // Handlers see the internal notification first, then OnScaleChangeEvent, then
            // OnInvalidate.
            Datescalergeneration++;
            if (startStopChangedHere && OnInternalStartStopChangedNotify != null)
                OnInternalStartStopChangedNotify(this, EventArgs.Empty);
            if (OnScaleChangeEvent != null)
                OnScaleChangeEvent(this, EventArgs.Empty);
            Invalidate();
        }

        private void Invalidate()
        {
            if (OnInvalidate != null)
                OnInvalidate(this, EventArgs.Empty);
        }

        /// <summary>Sets a field that changes the layout only, and has the scale drawn again.</summary>
        private void SetAndRedraw<T>(ref T field, T value)
        {
            // No rescale happens here: the time-to-pixel mapping is untouched, and only what is
            // drawn on it changes.
            field = value;
            Invalidate();
        }

        /// <summary>Sets a field that changes where times lie, and reports the new scale.</summary>
        private void SetAndRescale<T>(ref T field, T value)
        {
            // FlipView and the fish eye settings change NormalLength and so the pixel of every
            // time; the cached span is refreshed before the change events run.
            field = value;
            UpdateVisibleSpan();
            Rescaled(false);
        }

        #endregion

        #region Size

        public double CalcWidth { get; set; }
        public double CalcHeight { get; set; }

        private bool _flipView;
        public bool FlipView
        {
            get { return _flipView; }
            set
            {
                // Forgetting the last length stops CalculationAreaUpdate from scaling the span by
                // the ratio of a height to a width after the axis turns.
                _lastNormalLength = 0;
                SetAndRescale(ref _flipView, value);
            }
        }

        /// <summary>
        /// True: a new size shows the same span. False: a new size keeps the pixels a time unit
        /// takes, and StopTime moves.
        /// </summary>
        public bool ReScaleWithControl { get; set; } = true;

        private double AxisLength
        {
            // The time axis runs along the height when FlipView is set; Depth is the other side.
            get { return FlipView ? CalcHeight : CalcWidth; }
        }

        private double Depth
        {
            get { return FlipView ? CalcWidth : CalcHeight; }
        }

        /// <summary>To be called after CalcWidth or CalcHeight changed.</summary>
        public void CalculationAreaUpdate()
        {
            double normal = NormalLength;
            double last = _lastNormalLength;
            _lastNormalLength = normal;
            // With ReScaleWithControl off, the ticks per unmagnified unit stay the same: stop
            // becomes start plus the span times normal / last, so a 5-day span on 500 units
            // becomes 10 days when the length grows to 1000. The first call only records the
            // length.
            if (!ReScaleWithControl && last > 0 && normal != last)
                SetSpan(_startTime, FromVisible(_visibleStart + (long)Math.Round((_visibleStop - _visibleStart) * normal / last)), DateScalerChangeKind.code, true);
            // Rescaled runs even when nothing above changed, so every call raises
            // OnScaleChangeEvent and a redraw.
            Rescaled(false);
        }

        #endregion

        #region Time to pixel

        public double TimeToPixel(DateTime time)
        {
            // Time goes to unmagnified units, then to pixels: with 920 units, a time a quarter of
            // the way into the visible ticks lies at 230 units, which UnitsToPixel places at 310
            // when the band is 100 to 200 with Magnification 5.
            return UnitsToPixel((Visible(time) - _visibleStart) * NormalLength / VisibleSpan);
        }

        public DateTime PixelToTime(double pos)
        {
            // The inverse of TimeToPixel, rounded to the nearest visible tick; FromVisible moves a
            // time in a hidden stretch to the next visible time.
            return FromVisible(_visibleStart + (long)Math.Round(PixelToUnits(pos) * VisibleSpan / NormalLength));
        }

        /// <summary>
        /// The axis measured in unmagnified pixels: the fish eye band of w pixels shows only the
        /// time of w / magnification of them.
        /// </summary>
        private double NormalLength
        {
            get
            {
                double low, high;
                FishEyeBand(out low, out high);
                // The band's pixels count only as their share of time: an axis of 1000 with the
                // band at 100 to 200 and Magnification 5 gives 1000 - 100 + 20 = 920. The floor of
                // 1 covers an axis of zero or less.
                double l = AxisLength - (high - low) + (high - low) / Magnification;
                return l > 0 ? l : 1;
            }
        }

        private void FishEyeBand(out double low, out double high)
        {
            // Without the fish eye the band is empty, so NormalLength equals AxisLength and both
            // mappings are the identity.
            low = high = 0;
            if (!FishEyeEnabled)
                return;
            // Clamped so that 0 <= low <= high <= AxisLength, whatever FishEyeLow and FishEyeHigh
            // hold.
            low = Math.Min(Math.Max(FishEyeLow, 0), AxisLength);
            high = Math.Min(Math.Max(FishEyeHigh, low), AxisLength);
        }

        private double Magnification
        {
            // One more than the enum's integer value.
            get { return (int)FishEyeMagnification + 1; }
        }

        private double UnitsToPixel(double units)
        {
            double low, high;
            FishEyeBand(out low, out high);
            // bandUnits is the time the band shows, in unmagnified units; with the figures above
            // it is 20, so units 100 to 120 spread over pixels 100 to 200, and every later unit
            // moves 80 pixels right: 920 maps to 1000.
            double bandUnits = (high - low) / Magnification;
            if (units <= low)
                return units;
            if (units <= low + bandUnits)
                return low + (units - low) * Magnification;
            return units + (high - low) - bandUnits;
        }

        private double PixelToUnits(double pos)
        {
            double low, high;
            FishEyeBand(out low, out high);
            // The inverse of UnitsToPixel: pixel 150 gives 100 + 50 / 5 = 110, and pixel 1000
            // gives 1000 - 100 + 20 = 920.
            if (pos <= low)
                return pos;
            if (pos <= high)
                return low + (pos - low) / Magnification;
            return pos - (high - low) + (high - low) / Magnification;
        }

        #endregion

        #region INonLinearTime

        /// <summary>
        /// The visible ticks from DateTime.MinValue (a Monday) up to the time: the time of hidden
        /// days and hours does not count.
        /// </summary>
        private long Visible(DateTime time)
        {
            // Days are counted from DateTime.MinValue; each whole week before this one adds
            // _visiblePerWeek.
            long day = time.Ticks / TimeSpan.TicksPerDay;
            long firstOfWeek = day - day % 7;
            long res = firstOfWeek / 7 * _visiblePerWeek;
            // Each shown day earlier in this week adds a full visible day.
            for (long d = firstOfWeek; d < day; d++)
                if (_dayIsVisible[(d + 1) % 7])
                    res += _visiblePerDay;
            // On a hidden day every moment maps to the count at its start, the same as the next
            // shown time after it.
            if (!_dayIsVisible[(day + 1) % 7])
                return res;
            long inDay = time.Ticks - day * TimeSpan.TicksPerDay;
            int hour = (int)(inDay / TimeSpan.TicksPerHour);
            // With hours 8 to 17 and Monday to Friday shown, Wednesday 10:30 adds 20 hours for
            // Monday and Tuesday, 2 hours for 8 and 9, and 30 minutes: 22.5 hours past the start
            // of its week.
            for (int h = 0; h < hour; h++)
                if (_hourIsVisible[h])
                    res += TimeSpan.TicksPerHour;
            // A hidden hour adds nothing for its own minutes.
            if (_hourIsVisible[hour])
                res += inDay - hour * TimeSpan.TicksPerHour;
            return res;
        }

        /// <summary>The inverse of Visible; a hidden stretch maps to the first visible time after it.</summary>
        private DateTime FromVisible(long visible)
        {
            // Values outside the range are pinned to the DateTime limits.
            if (visible <= 0)
                return DateTime.MinValue;
            if (visible >= Visible(DateTime.MaxValue))
                return DateTime.MaxValue;
            // Whole weeks come first. The day loop then skips hidden days and takes a visible day
            // off rest for each shown day it passes, stopping on a shown day with less than a day
            // left; the hour loop does the same within that day. With hours 8 to 17 on weekdays,
            // the count at the end of Friday's last shown hour lands on Monday 08:00.
            long day = visible / _visiblePerWeek * 7;
            long rest = visible % _visiblePerWeek;
            for (; !_dayIsVisible[(day + 1) % 7] || rest >= _visiblePerDay; day++)
                if (_dayIsVisible[(day + 1) % 7])
                    rest -= _visiblePerDay;
            int hour = 0;
            for (; !_hourIsVisible[hour] || rest >= TimeSpan.TicksPerHour; hour++)
                if (_hourIsVisible[hour])
                    rest -= TimeSpan.TicksPerHour;
            return new DateTime(day * TimeSpan.TicksPerDay + hour * TimeSpan.TicksPerHour + rest);
        }

        /// <summary>
        /// The shown hours in ascending order.
        /// </summary>
        public int[] VisibleHours
        {
            get
            {
                List<int> res = new List<int>();
                for (int h = 0; h < 24; h++)
                    if (_hourIsVisible[h])
                        res.Add(h);
                return res.ToArray();
            }
        }

        /// <summary>
        /// Returned in DayOfWeek order, Sunday first.
        /// </summary>
        public DayOfWeek[] VisibleDays
        {
            get
            {
                List<DayOfWeek> res = new List<DayOfWeek>();
                for (int d = 0; d < 7; d++)
                    if (_dayIsVisible[d])
                        res.Add((DayOfWeek)d);
                return res.ToArray();
            }
        }

        /// <summary>Shows exactly the given hours of a day; null or none shows them all.</summary>
        public void ShowHours(int[] hoursToShow)
        {
            // An hour outside 0 to 23 in the array matches nothing, and a duplicate counts once.
            for (int h = 0; h < 24; h++)
                _hourIsVisible[h] = hoursToShow == null || hoursToShow.Length == 0 || Array.IndexOf(hoursToShow, h) >= 0;
            // The span keeps its DateTimes, but its visible ticks, and so every pixel position,
            // change.
            VisibleTimeChanged();
        }

        /// <summary>Shows exactly the given days of a week; null or none shows them all.</summary>
        public void ShowDays(DayOfWeek[] daysToShow)
        {
            for (int d = 0; d < 7; d++)
                _dayIsVisible[d] = daysToShow == null || daysToShow.Length == 0 || Array.IndexOf(daysToShow, (DayOfWeek)d) >= 0;
            VisibleTimeChanged();
        }

        public void HideHours(int[] hoursToHide)
        {
            // Hiding works by showing what remains; if nothing would remain, the call leaves
            // everything as it was, since an empty array means show all to ShowHours.
            List<int> show = new List<int>(VisibleHours);
            show.RemoveAll(h => Array.IndexOf(hoursToHide, h) >= 0);
            if (show.Count > 0)
                ShowHours(show.ToArray());
        }

        public void HideDays(DayOfWeek[] daysToHide)
        {
            List<DayOfWeek> show = new List<DayOfWeek>(VisibleDays);
            show.RemoveAll(d => Array.IndexOf(daysToHide, d) >= 0);
            if (show.Count > 0)
                ShowDays(show.ToArray());
        }

        private void VisibleTimeChanged()
        {
            // A day's share is the number of shown hours times the ticks in an hour, and a week's
            // share is that times the number of shown days, so _visiblePerWeek is 0 only when no
            // hour or no day is shown.
            _visiblePerDay = 0;
            foreach (bool b in _hourIsVisible)
                if (b)
                    _visiblePerDay += TimeSpan.TicksPerHour;
            _visiblePerWeek = 0;
            foreach (bool b in _dayIsVisible)
                if (b)
                    _visiblePerWeek += _visiblePerDay;
            // The span's cached visible ticks rest on these sums, so they are recomputed before
            // the change is reported.
            UpdateVisibleSpan();
            Rescaled(false);
        }

        public bool Exists(DateTime time)
        {
            // Uses DayOfWeek directly, which matches how _dayIsVisible is indexed.
            return time >= _lowerBound && time <= _upperBound
                && _dayIsVisible[(int)time.DayOfWeek] && _hourIsVisible[time.Hour];
        }

        private DayOfWeek _startOfWeek = DayOfWeek.Monday;
        public DayOfWeek StartOfWeek
        {
            get { return _startOfWeek; }
            // Affects only how weeks are aligned and numbered when drawn, not where times lie.
            set { SetAndRedraw(ref _startOfWeek, value); }
        }

        #endregion

        #region Zoom and pan

        /// <summary>The finest resolution a zoom may reach.</summary>
        public TimeResolution ZoomIntoResolution { get; set; } = TimeResolution.minutes;

        /// <summary>
        /// Zooms out for a positive level and in for a negative one, by 1 % a step, keeping the time
        /// under downPoint where it is. A zoom in that would pass ZoomIntoResolution is not done.
        /// </summary>
        public void Zoom(double level, double downPoint)
        {
            // 1.01 ^ level: level 10 widens the span by about 10.5 %, and level -10 narrows it to
            // about 90.5 %.
            double factor = Math.Pow(1.01, level);
            // at is the visible tick under downPoint, computed as PixelToTime does; start and stop
            // scale their distance from it, so that time keeps its pixel.
            long at = _visibleStart + (long)Math.Round(PixelToUnits(downPoint) * VisibleSpan / NormalLength);
            long start = at - (long)Math.Round((at - _visibleStart) * factor);
            long stop = at + (long)Math.Round((_visibleStop - at) * factor);
            // A zoom in stops once the new span's resolution would be finer than
            // ZoomIntoResolution, comparing in the enum order that ResolutionFor walks, finest
            // first. A span shorter than one tick is refused too.
            if (stop - start < 1 || (factor < 1 && ResolutionFor(NormalLength / (stop - start)) < ZoomIntoResolution))
                return;
            // The bounds in SetSpan may still shift or cut the result.
            SetSpan(FromVisible(start), FromVisible(stop), DateScalerChangeKind.userzoom, true);
        }

        /// <summary>Moves the span by distance pixels: a positive distance shows later times.</summary>
        public void Pan(double distance)
        {
            // distance is measured in unmagnified units, the same measure NormalLength uses; both
            // ends move by the same visible ticks, and SetSpan's bounds keep the length when a
            // side is reached.
            long shift = (long)Math.Round(distance * VisibleSpan / NormalLength);
            SetSpan(FromVisible(_visibleStart + shift), FromVisible(_visibleStop + shift), DateScalerChangeKind.userpan, true);
        }

        #endregion

        #region Fish eye

        private bool _fishEyeEnabled;
        public bool FishEyeEnabled
        {
            get { return _fishEyeEnabled; }
            set { SetAndRescale(ref _fishEyeEnabled, value); }
        }

        private double _fishEyeLow = 100;
        /// <summary>Where the magnified band begins, in pixels along the time axis.</summary>
        public double FishEyeLow
        {
            get { return _fishEyeLow; }
            set { SetAndRescale(ref _fishEyeLow, value); }
        }

        private double _fishEyeHigh = 200;
        /// <summary>Where the magnified band ends, in pixels along the time axis.</summary>
        public double FishEyeHigh
        {
            get { return _fishEyeHigh; }
            set { SetAndRescale(ref _fishEyeHigh, value); }
        }

        private FishEyeMagnification _fishEyeMagnification = FishEyeMagnification.M4;
        /// <summary>M1 shows the band's time at the normal scale, M10 ten times wider.</summary>
        public FishEyeMagnification FishEyeMagnification
        {
            get { return _fishEyeMagnification; }
            set { SetAndRescale(ref _fishEyeMagnification, value); }
        }

        /// <summary>Moves the band by the distance in pixels, keeping it on the axis.</summary>
        public void FishEyeMove(double fishEyeDistance)
        {
            // The width is kept and low is held between 0 and AxisLength - width: a band at 100 to
            // 200 moved by 950 on a 1000-pixel axis ends at 900 to 1000. High is set on the field,
            // so only the FishEyeLow setter rescales.
            double width = _fishEyeHigh - _fishEyeLow;
            double low = Math.Max(0, Math.Min(_fishEyeLow + fishEyeDistance, AxisLength - width));
            _fishEyeHigh = low + width;
            FishEyeLow = low;
        }

        /// <summary>Widens the band by the change in pixels, or narrows it for a negative change.</summary>
        public void FishEyeResize(double fishEyeChange)
        {
            // The centre is kept and the half width is at least 1: 100 to 200 widened by 50 gives
            // 75 to 225, and narrowed by 200 gives 149 to 151. Both ends are then clamped to the
            // axis, high through its setter, so the scale is recomputed once.
            double center = (_fishEyeLow + _fishEyeHigh) / 2;
            double half = Math.Max((_fishEyeHigh - _fishEyeLow + fishEyeChange) / 2, 1);
            _fishEyeLow = Math.Max(0, center - half);
            FishEyeHigh = Math.Min(AxisLength, center + half);
        }

        /// <summary>
        /// Set by InitValuesForDraw to the resolution of the fish eye area's lower band.
        /// </summary>
        public TimeResolution FishEyeResolution { get; private set; }

        #endregion

        #region Layout settings

        private double _pixelsForModeSwitch = 50;
        /// <summary>The fewest pixels a labelled time unit may take.</summary>
        public double PixelsForModeSwitch
        {
            get { return _pixelsForModeSwitch; }
            set { SetAndRedraw(ref _pixelsForModeSwitch, value); }
        }

        private double _pixelsForModeSwitchNarrowDays = 20;
        /// <summary>The fewest pixels a day may take, shown by its number alone.</summary>
        public double PixelsForModeSwitch_NarrowDays
        {
            get { return _pixelsForModeSwitchNarrowDays; }
            set { SetAndRedraw(ref _pixelsForModeSwitchNarrowDays, value); }
        }

        private double _pixelsFromBottomUpperLine = 36;
        public double PixelsFromBottomUpperLine
        {
            get { return _pixelsFromBottomUpperLine; }
            set { SetAndRedraw(ref _pixelsFromBottomUpperLine, value); }
        }

        private double _pixelsFromBottomLowerLine = 18;
        public double PixelsFromBottomLowerLine
        {
            get { return _pixelsFromBottomLowerLine; }
            set { SetAndRedraw(ref _pixelsFromBottomLowerLine, value); }
        }

        private double _pixelsFromLineAboveToScalerText = 2;
        public double PixelsFromLineAboveToScalerText
        {
            get { return _pixelsFromLineAboveToScalerText; }
            set { SetAndRedraw(ref _pixelsFromLineAboveToScalerText, value); }
        }

        /// <summary>The line above the upper band, across the time axis.</summary>
        public double UpperMarkerY
        {
            // Measured back from the far side of the depth: with a depth of 60 and the defaults,
            // the upper line lies at 24 and the lower at 42, and ruler lines run from them to
            // Depth.
            get { return Depth - PixelsFromBottomUpperLine; }
        }

        /// <summary>The line between the upper and the lower band.</summary>
        public double LowerMarkerY
        {
            get { return Depth - PixelsFromBottomLowerLine; }
        }

        private DateTimeFormatInfo _cultureInfoDateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
        public DateTimeFormatInfo CultureInfoDateTimeFormat
        {
            get { return _cultureInfoDateTimeFormat; }
            set { SetAndRedraw(ref _cultureInfoDateTimeFormat, value); }
        }

        private string _prefixWeek = "W";
        public string PrefixWeek
        {
            get { return _prefixWeek; }
            set { SetAndRedraw(ref _prefixWeek, value); }
        }

        private string _prefixQuarter = "Q";
        public string PrefixQuarter
        {
            get { return _prefixQuarter; }
            set { SetAndRedraw(ref _prefixQuarter, value); }
        }

        private bool _showWeekNumbers;
        /// <summary>Days are grouped by weeks with their numbers, not by months; weeks show their numbers.</summary>
        public bool ShowWeekNumbers
        {
            get { return _showWeekNumbers; }
            set { SetAndRedraw(ref _showWeekNumbers, value); }
        }

        private bool _useDayNumbersNotWeeks;
        /// <summary>Weeks are labelled with the number of their first day.</summary>
        public bool UseDayNumbersNotWeeks
        {
            get { return _useDayNumbersNotWeeks; }
            set { SetAndRedraw(ref _useDayNumbersNotWeeks, value); }
        }

        private string _weekSpanFirstFormat = "%d";
        public string WeekSpanFirstFormat
        {
            get { return _weekSpanFirstFormat; }
            set { SetAndRedraw(ref _weekSpanFirstFormat, value); }
        }

        private string _weekSpanSecondFormat = "d MMM";
        public string WeekSpanSecondFormat
        {
            get { return _weekSpanSecondFormat; }
            set { SetAndRedraw(ref _weekSpanSecondFormat, value); }
        }

        private bool _boxes;
        /// <summary>Markers are drawn as boxes between the band lines, not as ruler lines.</summary>
        public bool Boxes
        {
            get { return _boxes; }
            set { SetAndRedraw(ref _boxes, value); }
        }

        private bool _boxesOnDaysRulerOnTime;
        /// <summary>With Boxes, times of day still get ruler lines.</summary>
        public bool BoxesOnDaysRulerOnTime
        {
            get { return _boxesOnDaysRulerOnTime; }
            set { SetAndRedraw(ref _boxesOnDaysRulerOnTime, value); }
        }

        private bool _drawBoxDivider;
        public bool DrawBoxDivider
        {
            get { return _drawBoxDivider; }
            set { SetAndRedraw(ref _drawBoxDivider, value); }
        }

        private bool _useScheduleTimeLayoutForSmallIntervals;
        /// <summary>In the flipped view, times of day are shown as minutes beside a large hour.</summary>
        public bool UseScheduleTimeLayoutForSmallIntervals
        {
            get { return _useScheduleTimeLayoutForSmallIntervals; }
            set { SetAndRedraw(ref _useScheduleTimeLayoutForSmallIntervals, value); }
        }

        private bool _useScheduleTimeLayoutForSmallIntervals24HourNotAmPm = true;
        public bool UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm
        {
            get { return _useScheduleTimeLayoutForSmallIntervals24HourNotAmPm; }
            set { SetAndRedraw(ref _useScheduleTimeLayoutForSmallIntervals24HourNotAmPm, value); }
        }

        public bool GetUseScheduleTimeLayout(TimeResolution resolution)
        {
            // Only the flipped view, with units finer than a day, uses this layout.
            return UseScheduleTimeLayoutForSmallIntervals && FlipView && resolution < TimeResolution.days;
        }

        /// <summary>A mark of the lower band gets a ruler line, not a box.</summary>
        public bool RulerIsApplicable(DateScaleMark mark)
        {
            // Without Boxes every mark gets a ruler line; with Boxes, only marks finer than a day
            // get one, and only when BoxesOnDaysRulerOnTime is set.
            return !Boxes || (BoxesOnDaysRulerOnTime && mark.Resolution < TimeResolution.days);
        }

        public string GetMinutesAndSeconds(TimeResolution resolution, DateTime time)
        {
            // Minutes alone for minute units and coarser, minutes and seconds down to second
            // units, and fractions of a second below that.
            if (resolution >= TimeResolution.minutes)
                return time.ToString("mm", CultureInfoDateTimeFormat);
            if (resolution >= TimeResolution.seconds)
                return time.ToString("mm:ss", CultureInfoDateTimeFormat);
            return time.ToString("mm:ss.ffff", CultureInfoDateTimeFormat);
        }

        #endregion

        #region Layout for drawing

        /// <summary>
        /// Refilled by each InitValuesForDraw: upper band marks, lower band marks, labels with
        /// their centres, and ruler lines.
        /// </summary>
        public List<DateScaleMark> ScaleMarkersHigh { get; } = new List<DateScaleMark>();
        public List<DateScaleMark> ScaleMarkersLow { get; } = new List<DateScaleMark>();
        public List<DeferedTextOut> DeferedTextOuts { get; } = new List<DeferedTextOut>();
        public List<ScaleLine> AllRulerLines { get; } = new List<ScaleLine>();

        public TimeResolution BackgroundResolution { get; private set; }

        /// <summary>
        /// Lays out both bands of every area: the lower band in the resolution the pixels of a unit
        /// allow, the upper band in the next coarser one.
        /// </summary>
        public void InitValuesForDraw()
        {
            // Cleared first, so the lists hold only the latest layout.
            ScaleMarkersHigh.Clear();
            ScaleMarkersLow.Clear();
            DeferedTextOuts.Clear();
            AllRulerLines.Clear();

            // Pixels per visible tick on the unmagnified axis; the fish eye band has Magnification
            // times as many, so it may get a finer resolution.
            double pixelsPerTick = NormalLength / VisibleSpan;
            BackgroundResolution = ResolutionFor(pixelsPerTick);
            FishEyeResolution = ResolutionFor(pixelsPerTick * Magnification);
            if (FishEyeEnabled)
            {
                double low, high;
                FishEyeBand(out low, out high);
                // Three areas, before, inside and after the band, each get their own marks and
                // labels.
                LayoutArea(AreaEnum.NormalFirst, 0, low, BackgroundResolution);
                LayoutArea(AreaEnum.FishEye, low, high, FishEyeResolution);
                LayoutArea(AreaEnum.NormalSecond, high, AxisLength, BackgroundResolution);
            }
            else
                LayoutArea(AreaEnum.NormalFirst, 0, AxisLength, BackgroundResolution);
        }

        private void LayoutArea(AreaEnum area, double pixmin, double pixmax, TimeResolution resolution)
        {
            // The coarser upper band is laid out before the lower one, so within each area the
            // upper labels come first in DeferedTextOuts.
            LayoutBand(area, pixmin, pixmax, Coarser(resolution), true);
            LayoutBand(area, pixmin, pixmax, resolution, false);
        }

        private void LayoutBand(AreaEnum area, double pixmin, double pixmax, TimeResolution resolution, bool longIntervall)
        {
            // The time at the area's far edge ends the loop.
            DateTime to = PixelToTime(pixmax);
            // Layout starts at the unit that contains the area's first time, so a unit that began
            // before pixmin still gets its label.
            DateTime t = UnitStart(PixelToTime(pixmin), resolution);
            while (t < to)
            {
                DateTime next = NextUnit(t, resolution);
                // A unit made only of hidden time takes no pixels and gets no mark or label, so a
                // hidden Saturday leaves no gap.
                if (Visible(next) > Visible(t))
                {
                    double pos = TimeToPixel(t);
                    double nextPos = TimeToPixel(next);
                    DateScaleMark mark = new DateScaleMark() { LinePos = pos, Area = area, LongIntervall = longIntervall, Resolution = resolution };
                    // A unit that began before pixmin gets its label but no marker or ruler line.
                    if (pos >= pixmin)
                    {
                        (longIntervall ? ScaleMarkersHigh : ScaleMarkersLow).Add(mark);
                        if (RulerIsApplicable(mark))
                            AllRulerLines.Add(new ScaleLine() { area = area, x1 = pos, y1 = longIntervall ? UpperMarkerY : LowerMarkerY, x2 = pos, y2 = Depth });
                    }
                    // The label is centred on the part of the unit inside the area: a day from -40
                    // to 80 pixels in an area starting at 0 is centred at 40. Label gets the
                    // unit's full width and uses it to pick a shorter day label.
                    DeferedTextOuts.Add(new DeferedTextOut()
                    {
                        text = Label(t, next, resolution, longIntervall, nextPos - pos),
                        center = (Math.Max(pos, pixmin) + Math.Min(nextPos, pixmax)) / 2,
                        y = longIntervall ? UpperMarkerY : LowerMarkerY,
                        area = area,
                        longIntervall = longIntervall,
                        drawMarker = t,
                        resolution = resolution
                    });
                }
                // NextUnit returns DateTime.MaxValue when it would run past it; this check stops
                // the loop instead of repeating the last unit.
                if (next <= t)
                    break;
                t = next;
            }
        }

        /// <summary>
        /// The finest resolution whose unit takes at least PixelsForModeSwitch pixels, or, for
        /// days, at least PixelsForModeSwitch_NarrowDays.
        /// </summary>
        private TimeResolution ResolutionFor(double pixelsPerVisibleTick)
        {
            // The shown share of a week turns nominal unit lengths into average visible ticks.
            // With 50 of 168 hours shown and 920 units for 50 visible hours, an hour takes about
            // 5.5 pixels and a six-hour unit about 33, both under 50, while a day takes about 131,
            // over the 20 allowed for days.
            double visibleShare = (double)_visiblePerWeek / (TimeSpan.TicksPerDay * 7);
            for (TimeResolution r = TimeResolution.secondsBy10000; r < TimeResolution.years1000; r++)
            {
                double pixels = UnitTicks(r) * visibleShare * pixelsPerVisibleTick;
                if (pixels >= (r == TimeResolution.days ? PixelsForModeSwitch_NarrowDays : PixelsForModeSwitch))
                    return r;
            }
            // When no resolution fits, the coarsest one is used.
            return TimeResolution.years1000;
        }

        private TimeResolution Coarser(TimeResolution resolution)
        {
            switch (resolution)
            {
                case TimeResolution.secondsBy10000:
                case TimeResolution.secondsBy1000:
                case TimeResolution.secondsBy100:
                case TimeResolution.secondsBy10:
                    return TimeResolution.seconds;
                case TimeResolution.seconds:
                case TimeResolution.seconds10:
                    return TimeResolution.minutes;
                case TimeResolution.minutes:
                case TimeResolution.minutes10:
                    return TimeResolution.hours;
                case TimeResolution.hours:
                case TimeResolution.hours3:
                case TimeResolution.hours6:
                    return TimeResolution.days;
                case TimeResolution.days:
                    // Days are grouped by weeks when week numbers are shown, and by months
                    // otherwise.
                    return ShowWeekNumbers ? TimeResolution.weeks : TimeResolution.months;
                case TimeResolution.weeks:
                    return TimeResolution.months;
                case TimeResolution.months:
                case TimeResolution.quarters:
                    return TimeResolution.years;
                case TimeResolution.years:
                    return TimeResolution.years10;
                case TimeResolution.years10:
                case TimeResolution.years20:
                    return TimeResolution.years100;
                default:
                    return TimeResolution.years1000;
            }
        }

        private static readonly long[] _unitTicks =
        {
            1000, 10000, 100000, 1000000, TimeSpan.TicksPerSecond, 10 * TimeSpan.TicksPerSecond,
            TimeSpan.TicksPerMinute, 10 * TimeSpan.TicksPerMinute, TimeSpan.TicksPerHour, 3 * TimeSpan.TicksPerHour,
            6 * TimeSpan.TicksPerHour, TimeSpan.TicksPerDay, 7 * TimeSpan.TicksPerDay
        };

        /// <summary>The nominal length of a unit; months and longer by the mean length of a year.</summary>
        private static double UnitTicks(TimeResolution resolution)
        {
            // Up to weeks, the table is indexed by the resolution's integer value, so its entries
            // follow the enum's order.
            if (resolution <= TimeResolution.weeks)
                return _unitTicks[(int)resolution];
            // Uses the mean Gregorian year of 365.2425 days, so a month counts as about 30.44
            // days.
            return 365.2425 * TimeSpan.TicksPerDay * Years(resolution);
        }

        private static double Years(TimeResolution resolution)
        {
            switch (resolution)
            {
                case TimeResolution.months: return 1.0 / 12;
                case TimeResolution.quarters: return 0.25;
                case TimeResolution.years: return 1;
                case TimeResolution.years10: return 10;
                case TimeResolution.years20: return 20;
                case TimeResolution.years100: return 100;
                default: return 1000;
            }
        }

        /// <summary>The start of the unit the time lies in: weeks begin on StartOfWeek.</summary>
        private DateTime UnitStart(DateTime time, TimeResolution resolution)
        {
            if (resolution < TimeResolution.days)
                return new DateTime(time.Ticks - time.Ticks % _unitTicks[(int)resolution]);
            if (resolution == TimeResolution.days)
                return time.Date;
            if (resolution == TimeResolution.weeks)
            {
                // Days back to StartOfWeek: with Monday as the start, a Wednesday goes back 2. In
                // the first days of DateTime, a week start before MinValue is pinned to MinValue.
                int back = ((int)time.DayOfWeek - (int)StartOfWeek + 7) % 7;
                return time.Date.Ticks >= back * TimeSpan.TicksPerDay ? time.Date.AddDays(-back) : DateTime.MinValue;
            }
            if (resolution == TimeResolution.months)
                return new DateTime(time.Year, time.Month, 1);
            if (resolution == TimeResolution.quarters)
                return new DateTime(time.Year, (time.Month - 1) / 3 * 3 + 1, 1);
            int years = (int)Years(resolution);
            // Decades and longer align to a multiple of their years, with year 1 for the first
            // span because there is no year 0: for ten-year units, 2023 gives 2020.
            return new DateTime(Math.Max(1, time.Year - time.Year % years), 1, 1);
        }

        private DateTime NextUnit(DateTime time, TimeResolution resolution)
        {
            try
            {
                // Fixed-length units add their ticks, months and quarters add calendar months, and
                // longer units add their years and realign, so for ten-year units the unit from
                // year 1 ends at year 10.
                if (resolution <= TimeResolution.weeks)
                    return time.AddTicks(_unitTicks[(int)resolution]);
                if (resolution <= TimeResolution.quarters)
                    return time.AddMonths(resolution == TimeResolution.months ? 1 : 3);
                return UnitStart(time.AddYears((int)Years(resolution)), resolution);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Running past DateTime.MaxValue throws; returning MaxValue ends LayoutBand's
                // loop.
                return DateTime.MaxValue;
            }
        }

        private string Label(DateTime time, DateTime next, TimeResolution resolution, bool longIntervall, double pixels)
        {
            switch (resolution)
            {
                case TimeResolution.secondsBy10000:
                case TimeResolution.secondsBy1000:
                case TimeResolution.secondsBy100:
                    return TimeToStr(time, TimeStrEnum.MilliSec);
                case TimeResolution.secondsBy10:
                    return TimeToStr(time, TimeStrEnum.SecBy10);
                case TimeResolution.seconds:
                case TimeResolution.seconds10:
                    // Upper band seconds read as the time of day followed by the seconds.
                    return longIntervall ? TimeToStr(time, TimeStrEnum.TimeOfDay) + ":" + TimeToStr(time, TimeStrEnum.Sec) : TimeToStr(time, TimeStrEnum.Sec);
                case TimeResolution.minutes:
                case TimeResolution.minutes10:
                    return longIntervall ? TimeToStr(time, TimeStrEnum.TimeOfDay) : TimeToStr(time, TimeStrEnum.Min);
                case TimeResolution.hours:
                case TimeResolution.hours3:
                case TimeResolution.hours6:
                    return longIntervall ? time.ToString("g", CultureInfoDateTimeFormat) : TimeToStr(time, TimeStrEnum.Hour);
                case TimeResolution.days:
                    if (longIntervall)
                        return time.ToString("D", CultureInfoDateTimeFormat);
                    // A lower-band day narrower than PixelsForModeSwitch shows its number alone; a
                    // wider one also shows its abbreviated name.
                    if (pixels < PixelsForModeSwitch)
                        return TimeToStr(time, TimeStrEnum.Day);
                    return TimeToStr(time, TimeStrEnum.DayName3) + " " + TimeToStr(time, TimeStrEnum.Day);
                case TimeResolution.weeks:
                    if (longIntervall)
                        return TimeToStr(time, TimeStrEnum.Week) + ", " + TimeToStr(time, TimeStrEnum.Year4);
                    if (UseDayNumbersNotWeeks)
                        return TimeToStr(time, TimeStrEnum.Day);
                    if (ShowWeekNumbers)
                        return TimeToStr(time, TimeStrEnum.Week);
                    // The first and last day of the week, the last being the day before the next
                    // unit; the default formats give the first day's number, then the last day's
                    // number with the abbreviated month.
                    return time.ToString(WeekSpanFirstFormat, CultureInfoDateTimeFormat) + " - " + next.AddDays(-1).ToString(WeekSpanSecondFormat, CultureInfoDateTimeFormat);
                case TimeResolution.months:
                    return longIntervall ? time.ToString("Y", CultureInfoDateTimeFormat) : TimeToStr(time, TimeStrEnum.Month3);
                case TimeResolution.quarters:
                    return TimeToStr(time, longIntervall ? TimeStrEnum.QuarterWithYear : TimeStrEnum.QuarterWithoutYear);
                case TimeResolution.years:
                    return TimeToStr(time, TimeStrEnum.Year4);
                case TimeResolution.years10:
                    return TimeToStr(time, TimeStrEnum.YearSpan10);
                case TimeResolution.years20:
                    return TimeToStr(time, TimeStrEnum.YearSpan20);
                default:
                    return TimeToStr(time, TimeStrEnum.YearSpan100);
            }
        }

        private string TimeToStr(DateTime time, TimeStrEnum kind)
        {
            DateTimeFormatInfo f = CultureInfoDateTimeFormat;
            switch (kind)
            {
                // Milliseconds within the second, to one decimal: 1234567 ticks past the second
                // give 123.5.
                case TimeStrEnum.MilliSec: return (time.Ticks % TimeSpan.TicksPerSecond / 10000.0).ToString("0.#");
                case TimeStrEnum.SecBy10: return time.ToString("ss.f", f);
                case TimeStrEnum.Sec: return time.ToString("ss", f);
                case TimeStrEnum.Min: return time.ToString("mm", f);
                case TimeStrEnum.Hour: return time.ToString("HH", f);
                case TimeStrEnum.TimeOfDay: return time.ToString("t", f);
                case TimeStrEnum.Day: return time.Day.ToString();
                case TimeStrEnum.DayName3: return f.GetAbbreviatedDayName(time.DayOfWeek);
                // The week number comes from the culture's calendar and week rule, with
                // StartOfWeek as the first day.
                case TimeStrEnum.Week: return PrefixWeek + f.Calendar.GetWeekOfYear(time, f.CalendarWeekRule, StartOfWeek);
                case TimeStrEnum.Month3: return f.GetAbbreviatedMonthName(time.Month);
                // (month + 2) / 3: May gives 7 / 3 = 2.
                case TimeStrEnum.QuarterWithYear: return PrefixQuarter + ((time.Month + 2) / 3) + " " + time.Year;
                case TimeStrEnum.QuarterWithoutYear: return PrefixQuarter + ((time.Month + 2) / 3);
                case TimeStrEnum.Year4: return time.Year.ToString();
                // Spans include both ends: 2020 gives 2020-2029.
                case TimeStrEnum.YearSpan10: return time.Year + "-" + (time.Year + 9);
                case TimeStrEnum.YearSpan20: return time.Year + "-" + (time.Year + 19);
                case TimeStrEnum.YearSpan100: return time.Year + "-" + (time.Year + 99);
                default: return "";
            }
        }

        #endregion
    }
}
