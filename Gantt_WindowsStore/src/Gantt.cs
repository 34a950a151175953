/*
 * Gantt is a Grid that hosts the chart's rows and coordinates everything drawn across them: a link
 * layer above the rows, a clipped background canvas behind, and a foreground canvas in front that
 * holds day stripes, a today line, user drawing, drag canvases and a busy overlay. Rows and a
 * single DateScaler are registered here, time items report identity changes here, and each
 * structural change bumps a generation counter. The DateScaler supplies the time-to-pixel mapping
 * and its size, which drive the stripes, the today line, the canvas clips and the row widths.
 * Selection, drag moves across rows, link editing and virtualization decisions are routed through
 * this class, which raises events so the host can veto or extend the default behaviour. Row
 * resizing and link refreshes are queued and run by a 100 ms DispatcherTimer that stops itself
 * after a few idle ticks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;
using System.Runtime.InteropServices.WindowsRuntime;

#pragma warning disable 1591 // suppress tons of missing comment warnings for public things...

namespace MelriLia.GTP
{
    public class Gantt : Grid
    {
        #region private
        /// <summary>
        /// Counter bumped on every structural change: row registration, DateScaler swap, link
        /// source change, identity update, freed item and hidden row. Within this class it only
        /// ever increases.
        /// </summary>
        int _generation;
        internal void IncGeneration()
        {
            _generation++;
        }

        internal int Generation
        { get { return _generation; } }

        #endregion

        /// <summary>
        /// Creates the link layer above the rows, the background canvas below them and the
        /// foreground canvas above them, with the canvases each of them holds.
        /// </summary>
        public Gantt()
        {
            // The link layer gets a back reference to this Gantt and z-index 1000, so it draws
            // above the rows and the background canvas.
            _timeItemLinks = new TimeItemLinks();
            _timeItemLinks._owningGanttRef = this;
            Children.Add(_timeItemLinks);
            Canvas.SetZIndex(_timeItemLinks, 1000);

            // The background canvas at z-index -1 stays behind the other grid children; the
            // foreground canvas at 1000 sits on top with the links.
            _backgroundCanvas = new FrontAndBackCanvas(this);
            Children.Add(_backgroundCanvas);
            Canvas.SetZIndex(_backgroundCanvas, -1);

            _foregroundCanvas = new FrontAndBackCanvas(this);
            Children.Add(_foregroundCanvas);
            Canvas.SetZIndex(_foregroundCanvas, 1000);

            _userBackgroundCanvas = new Canvas();
            // User background drawing is the only content the background canvas starts with; day
            // stripes join it only when VerticalDayStripesUse is set to background.
            _backgroundCanvas.Children.Add(_userBackgroundCanvas);

            // The day stripes start in front, as the unset verticalDayStripes says.
            _verticalDayStripesCanvas = new Canvas();
            // Children of the foreground canvas stack in the order added, so the busy overlay
            // added last covers the stripes, user drawing, the today line and the drag canvases.
            _foregroundCanvas.Children.Add(_verticalDayStripesCanvas);
            _userForegroundCanvas = new Canvas();
            _foregroundCanvas.Children.Add(_userForegroundCanvas);
            _todayLineCanvas = new Canvas();
            _foregroundCanvas.Children.Add(_todayLineCanvas);
            _canvasForRowMoveCanvases = new Canvas();
            _foregroundCanvas.Children.Add(_canvasForRowMoveCanvases);
            _CanvasForTemporaryDrawing = new Canvas();
            _foregroundCanvas.Children.Add(_CanvasForTemporaryDrawing);

            // The busy overlay follows the chart's size, so it always covers the whole control.
            _busyAnimationHolderGrid = new Grid();
            _foregroundCanvas.Children.Add(_busyAnimationHolderGrid);
            SizeChanged += (sender, e) =>
            {
                _busyAnimationHolderGrid.Width = e.NewSize.Width;
                _busyAnimationHolderGrid.Height = e.NewSize.Height;
            };

            // LayoutUpdated fires after every layout pass; the handler only does work when the
            // first row has moved.
            LayoutUpdated += Gantt_LayoutUpdated;
        }

        /// <summary>
        /// Exposes the foreground child that holds the canvases used while row items are moved; it
        /// sits above the today line and below temporary drawing.
        /// </summary>
        public Canvas CanvasForRowMoveCanvases
        {
            get
            {
                return _canvasForRowMoveCanvases;
            }
        }


        /// <summary>
        /// Only hiding a row matters here: the generation is bumped and the row re-resolves its
        /// ancestor Gantt reference, while showing a row does nothing.
        /// </summary>
        internal void GanttRowChangedVisibleStatus(GanttRow ganttRow, bool ShowStatus)
        {
            if (!ShowStatus)
            {
                IncGeneration();
                ganttRow.InitAncestorGanttRef();
            }
        }


        #region private backgroundcanvas
        private FrontAndBackCanvas _backgroundCanvas;
        private FrontAndBackCanvas _foregroundCanvas;
        private Canvas _todayLineCanvas;
        private Canvas _verticalDayStripesCanvas;
        private Canvas _userBackgroundCanvas;
        private Canvas _userForegroundCanvas;
        Canvas _canvasForRowMoveCanvases;
        Canvas _CanvasForTemporaryDrawing;
        Grid _busyAnimationHolderGrid;

        /// <summary>
        /// Set by InvalidateLinks and consumed by the timer tick, so a burst of requests within one
        /// 100 ms interval collapses into a single TimeItemLinks.InvalidateLinks call.
        /// </summary>
        bool _asyncCallInvalidateLinks;
        /// <summary>
        /// Last known rectangle of the first registered row in Gantt coordinates, compared on every
        /// layout pass.
        /// </summary>
        Rect _positionOfFirstGanttRow;

        /// <summary>
        /// Defers link invalidation to the next timer tick instead of doing it now.
        /// </summary>
        internal void InvalidateLinks()
        {
            _asyncCallInvalidateLinks = true;
            EnsureAsyncTimer();
        }
        

        /// <summary>
        /// Scrolling or resizing moves the first row; when its rectangle changes, the links and
        /// both canvases are re-laid out so they follow the rows. With no rows nothing happens, and
        /// any exception thrown during the check is swallowed so layout continues.
        /// </summary>
        private void Gantt_LayoutUpdated(object sender, object e)
        {
            try
            {
                if (_ganttRows.Count > 0)
                {
                    Rect newlocation = _ganttRows[0].CurrentRowPositionInGanttCoords();
                    if (newlocation != _positionOfFirstGanttRow)
                    {
                        _positionOfFirstGanttRow = newlocation;
                        TimeItemLinks.InvalidateLinks();
                        _foregroundCanvas.InvalidateArrange();
                        _backgroundCanvas.InvalidateArrange();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Raised from UpdateBackAndForegroundContent with the user canvas behind or in front of
        /// the rows; the canvas is not cleared before raising, so earlier drawings stay unless the
        /// handler removes them.
        /// </summary>
        public event EventHandler<GanttUserDrawArgs> OnDrawBackground;
        public event EventHandler<GanttUserDrawArgs> OnDrawForeground;


        /// <summary>
        /// Redraws generated content in a fixed order: day stripes unless disabled, the today line
        /// if enabled, then the two user-drawing events.
        /// </summary>
        public virtual void UpdateBackAndForegroundContent()
        {
            if (VerticalDayStripesUse != VerticalDayStripesUse.none)
                DrawVerticalDayStripes();

            if (TodayLineUse)
                TodayLine();

            if (OnDrawBackground != null)
                OnDrawBackground(this, new GanttUserDrawArgs { Canvas = _userBackgroundCanvas });

            if (OnDrawForeground != null)
                OnDrawForeground(this, new GanttUserDrawArgs { Canvas = _userForegroundCanvas });
        }

        /// <summary>
        /// These brushes and flags only store values; they take effect on the next
        /// UpdateBackAndForegroundContent call.
        /// </summary>
        Brush _verticalDayStripeBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(50, 200, 200, 200));
        public Brush VerticalDayStripeBrush
        { get { return _verticalDayStripeBrush; } set { _verticalDayStripeBrush = value; } }

        bool _todayLineUse = true;
        public bool TodayLineUse
        { get { return _todayLineUse; } set { _todayLineUse = value; } }

        Brush _todayLineStroke = new SolidColorBrush(Windows.UI.Color.FromArgb(50, 255, 0, 0));
        public Brush TodayLineStroke
        { get { return _todayLineStroke; } set { _todayLineStroke = value; } }

        double _todayLineStrokeThickness = 1;
        public double TodayLineStrokeThickness
        { get { return _todayLineStrokeThickness; } set { _todayLineStrokeThickness = value; } }


        /// <summary>
        /// Replaces any previous line with a single new one at the current time. In normal mode the
        /// line is vertical at x = TimeToPixel(now) and spans the Gantt's height; in ScheduleMode
        /// time runs vertically, so the line is horizontal at that y across the width. When the
        /// position is infinite the line is still added but its coordinates are left unset.
        /// </summary>
        protected virtual void TodayLine()
        {
            if (DateScaler == null) return;
            Line l = new Line();
            _todayLineCanvas.Children.Clear();
            _todayLineCanvas.Children.Add(l);
            l.Fill = _todayLineStroke;
            l.Stroke = _todayLineStroke;
            l.StrokeThickness = TodayLineStrokeThickness;

            double p = DateScaler.TimeToPixel(DateTime.Now);

            if (!Double.IsInfinity(p))
            {
                if (ScheduleMode)
                {
                    l.Y1 = l.Y2 = p;
                    l.X1 = 0.0;
                    l.X2 = ActualWidth;
                }
                else
                {
                    l.X1 = l.X2 = p;
                    l.Y1 = 0.0;
                    l.Y2 = ActualHeight;
                }
            }
        }

        /// <summary>
        /// Indexed by DayOfWeek, where Sunday is 0 and Saturday is 6, so the default stripes
        /// weekends only.
        /// </summary>
        bool[] verticalDayStripes_Days = new bool[] { true, false, false, false, false, false, true };
        public bool[] VerticalDayStripes_Days
        { get { return verticalDayStripes_Days; } set { verticalDayStripes_Days = value; } }

        /// <summary>
        /// Stripes are drawn only when the DateScaler's first low scale marker has a resolution
        /// between the lowest and highest bound; with both defaults at days, only a day-level scale
        /// shows stripes.
        /// </summary>
        TimeResolution _verticalDayStripesHighestResolution = TimeResolution.days;
        public TimeResolution VerticalDayStripesHighestResolution
        { get { return _verticalDayStripesHighestResolution; } set { _verticalDayStripesHighestResolution = value; } }

        TimeResolution _verticalDayStripesLowestResolution = TimeResolution.days;
        public TimeResolution VerticalDayStripesLowestResolution
        { get { return _verticalDayStripesLowestResolution; } set { _verticalDayStripesLowestResolution = value; } }

        VerticalDayStripesUse verticalDayStripes;
        public VerticalDayStripesUse VerticalDayStripesUse
        {
            get { return verticalDayStripes; }
            // The stripes canvas is detached from whichever panel holds it and re-added to the
            // background or foreground canvas; any other value, such as none, leaves it detached.
            set
            {
                if (verticalDayStripes != value)
                {
                    if (_verticalDayStripesCanvas.Parent is Panel)
                        (_verticalDayStripesCanvas.Parent as Panel).Children.Remove(_verticalDayStripesCanvas);
                    verticalDayStripes = value;
                    switch (value)
                    {
                        case VerticalDayStripesUse.background:
                            _backgroundCanvas.Children.Add(_verticalDayStripesCanvas);
                            break;
                        case VerticalDayStripesUse.foreground:
                            _foregroundCanvas.Children.Add(_verticalDayStripesCanvas);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the stripes and rebuilds one rectangle per flagged day, spanning midnight to the
        /// next midnight on the time axis and the full Gantt extent on the other. The walk starts
        /// at midnight of StartTime's day and runs while before StopTime plus one day, so partly
        /// visible first and last days are included. Example: StartTime Wednesday 10:30 and
        /// StopTime Friday 15:00 visit Wednesday through Saturday, and with the default flags only
        /// Saturday gets a stripe. Hit testing is off, so stripes take no pointer input.
        /// </summary>
        protected virtual void DrawVerticalDayStripes()
        {
            if (DateScaler == null) return;
            _verticalDayStripesCanvas.Children.Clear();
            if (DateScaler.ScaleMarkersLow.Count > 0 && DateScaler.ScaleMarkersLow[0].Resolution <= VerticalDayStripesHighestResolution && DateScaler.ScaleMarkersLow[0].Resolution >= VerticalDayStripesLowestResolution)
            {
                DateTime d = new DateTime(DateScaler.StartTime.Year, DateScaler.StartTime.Month, DateScaler.StartTime.Day);
                DateTime end = DateScaler.StopTime.AddDays(1.0);
                while (d < end)
                {
                    // d is always a midnight, so adding a millisecond keeps the same weekday; both
                    // branches advance d by one day, so the loop always progresses.
                    if (VerticalDayStripes_Days[(int)(d.AddMilliseconds(1.0).DayOfWeek)])
                    {
                        double x1 = DateScaler.TimeToPixel(d);
                        d = d.AddDays(1.0);
                        double x2 = DateScaler.TimeToPixel(d);
                        Rectangle r = new Rectangle();
                        r.IsHitTestVisible = false;

                        _verticalDayStripesCanvas.Children.Add(r);
                        r.Fill = VerticalDayStripeBrush;
                        // ScheduleMode swaps the axes: the stripe becomes a horizontal band whose
                        // top and height come from the time positions.
                        if (ScheduleMode)
                        {
                            Canvas.SetLeft(r, 0.0);
                            Canvas.SetTop(r, x1);
                            r.Height = x2 - x1;
                            r.Width = ActualWidth;
                        }
                        else
                        {
                            Canvas.SetTop(r, 0.0);
                            Canvas.SetLeft(r, x1);
                            r.Width = x2 - x1;
                            r.Height = ActualHeight;
                        }
                    }
                    else
                        d = d.AddDays(1.0);
                }
            }
        }


        /// <summary>
        /// Rebuilds the clip and offset of the two canvases so their drawing lines up with the
        /// DateScaler. Both canvases are shifted along the time axis by the DateScaler's top-left
        /// in Gantt coordinates, then clipped to the DateScaler's extent on that axis and to the
        /// Gantt's extent on the other. The link layer is always clipped to the Gantt's own size.
        /// Without a DateScaler nothing changes.
        /// </summary>
        public virtual void UpdateBackAndForegroundClip()
        {
            if (DateScaler != null)
            {
                // this one cull the foreground and background canvaes.
                var foregroundClip = new RectangleGeometry();
                var backgroundClip = new RectangleGeometry();
                // this one cull the canvas used to draw the links (which can contain both timeitems and links).
                RectangleGeometry linkClip = new RectangleGeometry();
                linkClip.Rect = new Rect(0.0, 0.0, ActualWidth, ActualHeight);
                Point topleft = this.DateScaler.TransformToVisual(this).Transform(new Point(0.0, 0.0));
                TranslateTransform tl = new TranslateTransform();
                if (ScheduleMode)
                {
                    tl.Y = topleft.Y;
                    foregroundClip.Rect = new Rect(0.0, 0.0, ActualWidth, this.DateScaler.ActualHeight);
                    backgroundClip.Rect = new Rect(0.0, 0.0, ActualWidth, this.DateScaler.ActualHeight);
                }
                else
                {
                    tl.X = topleft.X;
                    foregroundClip.Rect = new Rect(0.0, 0.0, this.DateScaler.ActualWidth, ActualHeight);
                    backgroundClip.Rect = new Rect(0.0, 0.0, this.DateScaler.ActualWidth, ActualHeight);
                }

                Geometry clipFore = foregroundClip;
                Geometry clipBack = backgroundClip;

                // A handler may replace either geometry, but both are cast back to
                // RectangleGeometry below, so a replacement of another geometry type throws
                // InvalidCastException.
                if (OnExternalGanttClip != null)
                {
                    ExternalGanttClipArgs args = new ExternalGanttClipArgs();
                    args.ClipForeCanvas = clipFore;
                    args.ClipBackCanvas = clipBack;
                    OnExternalGanttClip(this, args);
                    clipFore = args.ClipForeCanvas;
                    clipBack = args.ClipBackCanvas;
                }

                // Only the foreground rectangle is compared; when it is unchanged, neither canvas
                // gets a new clip geometry.
                if (_foregroundCanvas.Clip != null && clipFore is RectangleGeometry && _foregroundCanvas.Clip.Rect == (clipFore as RectangleGeometry).Rect)
                {
                    //  skip
                }
                else
                {
                    _foregroundCanvas.Clip = (RectangleGeometry)clipFore;
                    _backgroundCanvas.Clip = (RectangleGeometry)clipBack;
                }

                // Likewise, the transform is replaced on both canvases only when the foreground
                // offset differs.
                if (_foregroundCanvas.RenderTransform is TranslateTransform && (_foregroundCanvas.RenderTransform as TranslateTransform).X == tl.X && (_foregroundCanvas.RenderTransform as TranslateTransform).Y== tl.Y)
                {
                    //skip
                }
                else
                {
                   _foregroundCanvas.RenderTransform = tl;
                  _backgroundCanvas.RenderTransform = tl;
                }





                TimeItemLinks.Clip = linkClip;
            }
        }

        #endregion


        /// <summary>
        /// Keeps the Gantt's own dependency property and the link layer's ItemsSource in step, so a
        /// binding on TimeItemLinksItemsSource feeds the links; a new source also bumps the
        /// generation.
        /// </summary>
        private static void TimeItemLinksItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Gantt).IncGeneration();
            (d as Gantt).TimeItemLinks.SetValue(TimeItemLinks.ItemsSourceProperty, e.NewValue);
        }

        public static DependencyProperty TimeItemLinksItemsSourceProperty =
            DependencyProperty.Register("TimeItemLinksItemsSource", typeof(IEnumerable), typeof(Gantt), new PropertyMetadata(null, new PropertyChangedCallback(TimeItemLinksItemsSourceChanged)));

        /// <summary>
        /// The getter reads from the link layer rather than from the Gantt's property, so a value
        /// set directly on TimeItemLinks is what it reports.
        /// </summary>
        public IEnumerable TimeItemLinksItemsSource
        {
            get
            {
                return TimeItemLinks.GetValue(TimeItemLinks.ItemsSourceProperty) as IEnumerable;
            }
            set
            {
                SetValue(TimeItemLinksItemsSourceProperty, value);
                TimeItemLinks.SetValue(TimeItemLinks.ItemsSourceProperty, value);
            }
        }


        /// <summary>
        /// Passes straight through to the link layer's ItemTemplate; no state is held here.
        /// </summary>
        public DataTemplate TimeItemLinksTemplate
        {
            get
            {
                return TimeItemLinks.ItemTemplate;
            }
            set
            {
                TimeItemLinks.ItemTemplate = value;
            }
        }

        public TimeItemLinks TimeItemLinks
        {
            get
            {
                return _timeItemLinks;
            }
        }


        TimeItemLinks _timeItemLinks;



        /// <summary>
        /// Rows are kept in registration order; the first entry is the one the layout handler
        /// tracks.
        /// </summary>
        List<GanttRow> _ganttRows = new List<GanttRow>();
        public List<GanttRow> GanttRows
        {
            get { return _ganttRows; }
        }

        /// <summary>
        /// Each registration change bumps the generation and may show the busy animation until the
        /// dispatched task finishes.
        /// </summary>
        public virtual void UnRegisterGanttRow(GanttRow ganttRow)
        {
            IncGeneration();
            _ganttRows.Remove(ganttRow);
            PossibleStartBusyAnimation();
        }

        public virtual void RegisterGanttRow(GanttRow ganttRow)
        {
            IncGeneration();
            _ganttRows.Add(ganttRow);
            PossibleStartBusyAnimation();
        }


        /// <summary>
        /// Only one DateScaler is tracked; registering another replaces it.
        /// </summary>
        DateScaler _datescaler;
        public DateScaler DateScaler
        { get { return _datescaler; } }

        /// <summary>
        /// Requests for a scaler other than the current one are ignored, so a stale scaler cannot
        /// clear a newer registration.
        /// </summary>
        public virtual void UnRegisterDateScaler(DateScaler dateScaler)
        {
            if (_datescaler == dateScaler)
            {
                UnregisterDateScalerEvents();
                IncGeneration();
                _datescaler = null;
            }
        }

        /// <summary>
        /// Unsubscribes from the current scaler before the swap, so events are never subscribed on
        /// two scalers at once.
        /// </summary>
        public virtual void RegisterDateScaler(DateScaler dateScaler)
        {
            UnregisterDateScalerEvents();
            // if, due to a programming error the use definds a DateScaler for 
            // the gantt while it is already in use (that is: only one
            // DateScaler per Gantt is allowd)
            if (_datescaler != null)
            {
            }

            IncGeneration();
            _datescaler = dateScaler;

            RegisterDateScalerEvents();
        }


        /// <summary>
        /// Subscribing is paired with invalidating all rows' time items, so a newly registered
        /// scaler repositions existing items immediately.
        /// </summary>
        protected virtual void RegisterDateScalerEvents()
        {
            if (_datescaler != null)
            {
                _datescaler.OnTimeItemPositionsOutOfDate += DateScaler_OnTimeItemPositionsOutOfDate;
                InvalidateTimeItems();
            }
        }

        protected virtual void UnregisterDateScalerEvents()
        {
            if (_datescaler != null)
                _datescaler.OnTimeItemPositionsOutOfDate -= DateScaler_OnTimeItemPositionsOutOfDate;
        }

        /// <summary>
        /// When the scaler's mapping changes, all rows reposition their items and both canvases
        /// re-arrange.
        /// </summary>
        protected virtual void DateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateTimeItems();
            _foregroundCanvas.InvalidateArrange();
            _backgroundCanvas.InvalidateArrange();
        }

        protected virtual void InvalidateTimeItems()
        {
            foreach (var row in GanttRows)
            {
                row.InvalidateTimeItems();
            }
        }


        /// <summary>
        /// Re-entrancy guard: while it is set, SelectionChanged returns at once, so selection
        /// changes made from this class that come back through a row's selection event are ignored.
        /// </summary>
        bool _inselchange;
        /// <summary>
        /// Selected items across all rows; each item appears at most once, because AddToSelection
        /// checks IndexOf before adding.
        /// </summary>
        List<TimeItem> _selectedTimeItems = new List<TimeItem>();

        /// <summary>
        /// Rebuilds the Gantt-wide selection from one row's change. Everything is cleared first,
        /// then the row's added items are selected and its removed items dropped, so a selection in
        /// other rows does not survive a change in this row. Items without a GanttRowItem or
        /// TimeItem are skipped. The guard is reset in finally, including on the early return for a
        /// null argument.
        /// </summary>
        public virtual void SelectionChanged(GanttRow ganttRow, SelectionChangedEventArgs e)
        {
            if (_inselchange) return;
            try
            {
                _inselchange = true;
                ClearTimeItemSelections();
                if (e == null) return; // this can happen while virtualizing.

                foreach (var add in e.AddedItems)
                  {
                    GanttRowItem ganttRowItem = ganttRow.GetGanttRowItemFromObject(add);
                    if (ganttRowItem != null && ganttRowItem.TimeItem != null)
                         AddToSelection(ganttRowItem.TimeItem);
                }

                foreach (var remove in  e.RemovedItems)
                {
                    GanttRowItem ganttRowItem = ganttRow.GetGanttRowItemFromObject(remove);
                    if (ganttRowItem != null && _selectedTimeItems.IndexOf(ganttRowItem.TimeItem) != -1)
                        _selectedTimeItems.Remove(ganttRowItem.TimeItem);
                }

            }
            finally 
            {
                _inselchange = false;
            }
        }




        public virtual void UpdateMultiSelect(TimeItem timeItem)
        {
            UpdateMultiSelect(timeItem, false);
        }

        /// <summary>
        /// Without addToSelection, every other selected item's row item and its row selection are
        /// reset, the list is emptied, and timeItem is then added back; with addToSelection,
        /// timeItem is only appended. Passing null clears the whole selection, which is how
        /// ClearTimeItemSelections works. The guard is saved and restored for each item, so an
        /// outer SelectionChanged call keeps its guard.
        /// </summary>
        public virtual void UpdateMultiSelect(TimeItem timeItem, bool addToSelection)
        {
            if (!addToSelection)
            {
                foreach (TimeItem item in _selectedTimeItems)
                {
                    if (item != timeItem)
                    {
                        var wasInSelChange = _inselchange;
                        try
                        {
                            _inselchange = true;
                            if (item.GanttRowItem != null)
                            {
                                item.GanttRowItem.IsSelected = false;
                                item.GanttRowItem.GanttRow.SelectedIndex = -1;
                                item.GanttRowItem.GanttRow.SelectedItem = null;
                            }
                        }
                        finally
                        {
                            _inselchange = wasInSelChange;
                        }
                    }
                }
                _selectedTimeItems.Clear();
            }
            AddToSelection(timeItem);
        }


        /// <summary>
        /// Removes the item only when present; null is ignored.
        /// </summary>
        protected virtual void RemoveFromSelection(TimeItem timeItem)
        {
            if (timeItem != null && _selectedTimeItems.IndexOf(timeItem) != -1)
                _selectedTimeItems.Remove(timeItem);
        }

        /// <summary>
        /// Marks the row item selected under the guard. The focused link is cleared on every call,
        /// even when nothing is added, so selecting a time item always removes link focus.
        /// </summary>
        protected virtual void AddToSelection(TimeItem timeItem)
        {
            if (timeItem != null && _selectedTimeItems.IndexOf(timeItem) == -1)
            {
                _selectedTimeItems.Add(timeItem);
                var wasInSelChange = _inselchange;
                try
                {
                    _inselchange = true;
                    timeItem.GanttRowItem.IsSelected = true;
                }
                finally
                {
                    _inselchange = wasInSelChange;
                }
            }
            FocusedTimeItemLink = null;
        }


        /// <summary>
        /// Returns a copy, so callers can iterate while the selection changes.
        /// </summary>
        public TimeItem[] SelectedTimeItems
        {
            get { return _selectedTimeItems.ToArray(); }
        }

        public virtual void ClearTimeItemSelections()
        {
            UpdateMultiSelect(null);
        }

        public event EventHandler<OnConsiderRowAutoScrollArgs> OnConsiderRowAutoScroll;
        DateTime _lastAutoScrollDateTime;
        /// <summary>
        /// Returns true only when a handler sets ScrollDoneReMeassure, and only then restarts the
        /// 0.6 s window; a handler that declines does not delay the next attempt. Example: after a
        /// scroll at t = 0, a call at 0.4 s returns false without raising, and a call at 0.7 s
        /// raises again. The first call always passes, because the timestamp starts at
        /// DateTime.MinValue.
        /// </summary>
        internal bool ConsiderRowAutoScroll(TimeItem timeItem, bool uporleft)
        {
            if (OnConsiderRowAutoScroll != null)
                if (DateTime.Now - _lastAutoScrollDateTime > TimeSpan.FromSeconds(0.6))
                {
                    OnConsiderRowAutoScrollArgs args = new OnConsiderRowAutoScrollArgs
                    {
                        IsUp = uporleft,
                        TimeItem = timeItem
                    };
                    OnConsiderRowAutoScroll(this, args);
                    if (args.ScrollDoneReMeassure)
                    {
                        _lastAutoScrollDateTime = DateTime.Now;
                        return true;
                    }
                }
            return false;
        }

        /// <summary>
        /// The dragged item is selected first, so it always moves by the same start and stop
        /// offsets as the rest of the selection.
        /// </summary>
        public virtual void UpdatePositionOnThisAndSelected(TimeItem timeItem, Point startdiff, Point stopdiff)
        {
            AddToSelection(timeItem);
            foreach (TimeItem t in _selectedTimeItems)
            {
                t.UpdatePosition(startdiff, stopdiff);
            }
        }


        /// <summary>
        /// Commits a drag for each selected item, iterating a snapshot so handlers may change the
        /// selection. The row is read before the row-change check, so each item commits against the
        /// row it started in. A handler asking to revert zeroes the offset for that item only, and
        /// one that sets the stop flag ends the loop after that item.
        /// </summary>
        public virtual void ApplyStartAndStopChange(Point diff)
        {
            foreach (TimeItem t in SelectedTimeItems) // while dragging a timeitem, it can disapear form the selection, in that case, use nevertheless
            {
                // Each item gets a fresh copy, so zeroing the offset for one item leaves the
                // others' offset intact.
                Point locadiff = new Point(diff.X, diff.Y);
                var row = t.GanttRow;

                if (t.GanttRow != null)
                {
                    bool stopOperationForFollowingTimeItems = false;
                    bool revertMove = CheckNewRowPossiblyRevertTimeMove(t, locadiff, out stopOperationForFollowingTimeItems);
                    if (revertMove)
                    {
                        locadiff.X = 0;
                        locadiff.Y = 0;
                    }
                    t.ApplyStartAndStopChange(row, locadiff);
                    if (stopOperationForFollowingTimeItems) return;
                }
            }
        }



        public event EventHandler<ExternalGanttClipArgs> OnExternalGanttClip;

        public event EventHandler<RowChangeArgs> OnTimeItemRowChange;
        public event EventHandler<ExternalDropArgs> OnTimeItemExternalDrop;


        /// <summary>
        /// Decides whether a moved item left its row by testing its middle point in the old row's
        /// coordinates. If the point is still inside, nothing is raised and false is returned.
        /// Otherwise the row under the point gets OnTimeItemRowChange, with a time difference
        /// derived from the pixel offset; when no row is found, OnTimeItemExternalDrop is raised
        /// instead. The return value and the stop flag are whatever handlers left in the args, or
        /// the args' initial values when no handler is attached.
        /// </summary>
        protected virtual bool CheckNewRowPossiblyRevertTimeMove(TimeItem ti, Point diff, out bool stopOperationForFollowingTimeItems)
        {
            GanttRow oldRow = ti.GanttRow;
            stopOperationForFollowingTimeItems = false;
            if (oldRow != null)
            {
                Point middle = ti.GetMiddlePoint();
                if (!oldRow.IsPointInside(ti.TransformToVisual(oldRow).Transform(middle)))
                {

                    GanttRow newRow = FindRowForTimeItem(ti);
                    if (newRow != null)
                    {
                        RowChangeArgs args = new RowChangeArgs
                        {
                            OldRow = oldRow,
                            NewRow = newRow,
                            TimeItem = ti,
                            AllTimeItemsInMoveOperation = SelectedTimeItems,
                            StopOperationForFollowingTimeItems = false,
                            Diff = ti.GetTimeDiffFromPointDiff(oldRow, diff)
                        };
                        if (OnTimeItemRowChange != null)
                        {
                            OnTimeItemRowChange(this, args);
                        }
                        stopOperationForFollowingTimeItems = args.StopOperationForFollowingTimeItems;
                        return args.RevertMoveInTime;
                    }
                    else
                    {
                        ExternalDropArgs args = new ExternalDropArgs
                        {
                            OldRow = oldRow,
                            TimeItem = ti,
                            AllTimeItemsInMoveOperation = SelectedTimeItems,
                            StopOperationForFollowingTimeItems = false
                        };
                        if (OnTimeItemExternalDrop != null)
                        {
                            OnTimeItemExternalDrop(this, args);
                        }
                        stopOperationForFollowingTimeItems = args.StopOperationForFollowingTimeItems;
                        return args.RevertMoveInTime;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hit-tests the item's middle point in window coordinates within this Gantt's subtree and
        /// returns the first GanttRow in the results, or null when the point is over no row.
        /// </summary>
        public virtual GanttRow FindRowForTimeItem(TimeItem ti)
        {
            Point middle = ti.GetMiddlePoint();
            GeneralTransform gtran = ti.TransformToVisual(null);
            Point middleInHost = gtran.Transform(middle);
            var targets = VisualTreeHelper.FindElementsInHostCoordinates(middleInHost, this);
            foreach (UIElement t in targets)
            {
                if (t is GanttRow)
                    return t as GanttRow;
            }
            return null;
        }


        /// <summary>
        /// ScheduleMode belongs to the DateScaler; without one it reads false and writes are
        /// ignored.
        /// </summary>
        public bool ScheduleMode
        {
            get
            {
                if (DateScaler != null)
                    return DateScaler.ScheduleMode;
                return false;
            }
            set
            {
                if (DateScaler != null)
                    DateScaler.ScheduleMode = value;
            }
        }



        /// <summary>
        /// Maps each item's identity to its TimeItem; created lazily by UpdateIdentityOfTimeItem.
        /// </summary>
        internal Dictionary<object, TimeItem> _timeItemKeys;
        /// <summary>
        /// Links are only invalidated when the map exists.
        /// </summary>
        public void ClearInternalTimeItemKeys()
        {
            if (_timeItemKeys != null)
            {
                _timeItemKeys.Clear();
                _timeItemLinks.InvalidateLinks();
            }
        }

        /// <summary>
        /// Moves the item's entry from the old key to the new one. The old key is removed only
        /// while it still maps to this item, so another item that reuses it stays registered. A new
        /// key already held by this item is left alone, and an absent key is added. Links are
        /// invalidated in finally, even if the update throws.
        /// </summary>
        public virtual void UpdateIdentityOfTimeItem(TimeItem timeItem, object oldValue, object newValue)
        {
            try
            {
                IncGeneration();
                if (_timeItemKeys == null) _timeItemKeys = new Dictionary<object, TimeItem>();
                if (oldValue != null &&_timeItemKeys.ContainsKey(oldValue))
                {
                    if (_timeItemKeys[oldValue] == timeItem)
                        _timeItemKeys.Remove(oldValue);
                }
                if (newValue != null)
                {
                    if (_timeItemKeys.ContainsKey(newValue))
                    {
                        if (_timeItemKeys[newValue] == timeItem)
                        {
                            //skip
                        }
                        else
                        {
                            // We have the problem that the key has been use before (see getting edge, the key is preserved while the item is removed, and then registered again, but it actually refres to another timeitem)    
                            _timeItemKeys.Remove(newValue);
                        }
                    }
                    else
                        _timeItemKeys.Add(newValue, timeItem);
                }
            }
            finally
            {
                _timeItemLinks.InvalidateLinks();
            }
        }

        /// <summary>
        /// Drops the item from the selection and from the identity map before it is freed, so
        /// neither keeps a reference to it.
        /// </summary>
        public virtual void TimeItemAboutToBeCleanedForFree(TimeItem ti)
        {
            if (ti != null)
            {
                IncGeneration();
                RemoveFromSelection(ti);
                if (ti.Identity != null)
                    UpdateIdentityOfTimeItem(ti, ti.Identity, null);
            }
        }

        /// <summary>
        /// Returns null when the map was never created or has no entry for the identity.
        /// </summary>
        public TimeItem FindTimeItemFromKey(object identity)
        {
            if (_timeItemKeys != null && _timeItemKeys.ContainsKey(identity))
                return _timeItemKeys[identity];
            else
                return null;
        }


        public bool TurnOffAllCollisionDetect { get; set; }

        public bool CollisionDetectionSyncron { get; set; }

        public event CollisionDetectEvent OnCollisionDetect;

        /// <summary>
        /// This forwarder and the conflict-area one below only wrap their arguments into event
        /// args; with no handler attached nothing happens.
        /// </summary>
        internal void HandleCollisionDetect (GanttRow gr, TimeDistinctItem tdi)
        {
            if (OnCollisionDetect != null)
            {
                var args = new CollisionDetectEventArgs();
                args.GanttRow = gr;
                args.TimeDistinctItem = tdi;
                OnCollisionDetect(this, args);
            }
        }

        public event ConflictArea_Update OnConflictArea_Update;

        internal void HandleOnConflictArea_Update(ConflictArea ca, ConflictAreaUpdateKind updateKind)
        {
            if (OnConflictArea_Update != null)
            {
                var args = new ConflictArea_UpdateArgs();
                args.ConflictArea = ca;
                args.ConflictAreaUpdateKind = updateKind;
                OnConflictArea_Update(this, args);
            }
        }

        // code in effect to draw code while not busy with user interaction.
        internal void AsyncUpdateOfWidth(GanttRow ganttRow)
        {
            // Queues the row for resizing on the next tick; the HashSet holds each row at most
            // once.
            EnsureAsyncTimer();
            if (!_rowsToSetWidthOn.Contains(ganttRow))
                _rowsToSetWidthOn.Add(ganttRow);
        }

        /// <summary>
        /// Lazily starts the shared 100 ms timer; calls while it runs change nothing, so queued
        /// work follows the existing schedule.
        /// </summary>
        private void EnsureAsyncTimer()
        {
            if (_rowWidthTimer == null)
            {
                _rowWidthTimer = new DispatcherTimer();
                _rowWidthTimer.Interval = TimeSpan.FromMilliseconds(100);
                _rowWidthTimer.Tick += _rowWidthTimer_Tick;
                _rowWidthTimer.Start();
                _rowWidthTimerEmptyRuns = 0;
            }
        }

        /// <summary>
        /// Stops and detaches the timer; the next EnsureAsyncTimer creates a fresh one.
        /// </summary>
        private void CleanupAsyncTimer()
        {
            _rowWidthTimer.Stop();
            _rowWidthTimer.Tick -= _rowWidthTimer_Tick;
            _rowWidthTimer = null;
            _rowWidthTimerEmptyRuns = 0;
        }

        /// <summary>
        /// Each tick drains three queues: row sizes, the pending link invalidation and per-link
        /// update attempts. A tick that does any of these resets the idle count. The timer stops on
        /// the sixth idle tick in a row, about 600 ms after the last work, and the queueing methods
        /// start it again.
        /// </summary>
        void _rowWidthTimer_Tick(object sender, object e)
        {
            bool madeUpdate = false;

            if (_rowsToSetWidthOn.Count > 0 && DateScaler != null)
            {
                madeUpdate = true;
                // Rows are sized to the DateScaler's time extent; in normal mode the width is 1 px
                // less than the scaler. If the extent is not yet known (0 or less), the tick
                // returns early and keeps the queued rows and pending links for the next tick.
                // Without a DateScaler the rows stay queued.
                double width = -1.0;
                if (ScheduleMode)
                    width = DateScaler.ActualHeight;
                else
                    width = DateScaler.ActualWidth - 1.0;
                if (width <= 0.0)
                    return;
                // Only rows that were on screen at their last arrange are resized, but the whole
                // queue is cleared, so off-screen rows are not retried until they are queued
                // again.
                foreach (GanttRow row in _rowsToSetWidthOn)
                {
                    if (row.RowvisibleOnLastArrange == RowScreenStatus.onscreen)
                    {
                        if (ScheduleMode)
                        {
                            if (row.Height != width)
                                row.Height = width;
                        }
                        else
                        {
                            if (row.Width != width)
                                row.Width = width;
                        }
                    }
                }
                _rowsToSetWidthOn.Clear();
            }
            if (_asyncCallInvalidateLinks)
            {
                madeUpdate = true;
                TimeItemLinks.InvalidateLinks();
                _asyncCallInvalidateLinks = false;
            }
            if (_linksToTryAndUpdateAsync.Count > 0)
            {
                madeUpdate = true;
                // Each link gets one attempt per queueing, and the set is cleared afterwards.
                foreach (TimeItemLinkItem tili in _linksToTryAndUpdateAsync)
                {
                    tili.TryToUpdate(this);  // this is an asynch thing, we ignore the return value, as the next itereation will reattempt anyway...
                }
                _linksToTryAndUpdateAsync.Clear();
            }
            if (madeUpdate)
            {
                _rowWidthTimerEmptyRuns = 0;
            }
            else
            {
                _rowWidthTimerEmptyRuns++;
                if (_rowWidthTimerEmptyRuns > 5)
                {
                    CleanupAsyncTimer();
                }
            }
        }

        internal void HandleAsyncLinkUpdate(TimeItemLinkItem timeItemLinkItem)
        {
            if (!_linksToTryAndUpdateAsync.Contains(timeItemLinkItem))
            {
                EnsureAsyncTimer();
                _linksToTryAndUpdateAsync.Add(timeItemLinkItem);
            }
        }


        DispatcherTimer _rowWidthTimer;
        int _rowWidthTimerEmptyRuns;
        HashSet<GanttRow> _rowsToSetWidthOn = new HashSet<GanttRow>();
        HashSet<TimeItemLinkItem> _linksToTryAndUpdateAsync = new HashSet<TimeItemLinkItem>();

        /// <summary>
        /// Currently focused link; AddToSelection clears it whenever a time item is selected.
        /// </summary>
        TimeItemLink _focusedTimeItemLink;
        public TimeItemLink FocusedTimeItemLink
        {
            get
            {
                return _focusedTimeItemLink;
            }
            // Both the old and the new link are passed to InvalidateFocus so each redraws its
            // focus state; the event fires only on an actual change.
            set
            {
                if (value != _focusedTimeItemLink)
                {
                    this.TimeItemLinks.InvalidateFocus(this._focusedTimeItemLink);
                    _focusedTimeItemLink = value;
                    this.TimeItemLinks.InvalidateFocus(this._focusedTimeItemLink);
                    if (OnTimeItemLinkFocusChanged != null)
                        OnTimeItemLinkFocusChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler<EventArgs> OnTimeItemLinkFocusChanged;

        /// <summary>
        /// p is taken in the link layer's coordinates and hit-tested in window space; returns the
        /// first TimeItem found, or null.
        /// </summary>
        public TimeItem TimeFromPoint(Point p)
        {
            GeneralTransform gtran = TimeItemLinks.TransformToVisual(null);
            var targets = VisualTreeHelper.FindElementsInHostCoordinates(gtran.Transform(p), this);
            foreach (UIElement t in targets)
            {
                if (t is TimeItem)
                    return t as TimeItem;
            }
            return null;
        }


        public event EventHandler<LinkCreateArgs> OnUserRequestNewLink;
        public event EventHandler<LinkChangeTargetArgs> OnLinkChangeTarget;
        public event EventHandler<EventArgs> OnMoveStateChange;

        /// <summary>
        /// Lets a handler veto or replace a change of link endpoint. Unless the handler clears
        /// ContinueWithDefaultAction, the link's start or stop identity is set to the target item's
        /// identity, depending on moveState; other move states change nothing. The link, target and
        /// state are filled into the args only when a handler is attached.
        /// </summary>
        internal void HandleLinkConnect(TimeItemLink orgLink, TimeItem ti, MoveState moveState)
        {
            LinkChangeTargetArgs args = new LinkChangeTargetArgs();
            args.ContinueWithDefaultAction = true;

            if (OnLinkChangeTarget != null)
            {
                args.LinkBeingChanged = orgLink;
                args.NewTimeItemTarget = ti;
                args.MoveState = moveState;
                OnLinkChangeTarget(this, args);
            }

            if (args.ContinueWithDefaultAction)
            {
                if (moveState == MoveState.linkStartReassign)
                {
                    orgLink.StartIdentity = ti.Identity;
                }
                else if (moveState == MoveState.linkStopReassign)
                {
                    orgLink.StopIdentity = ti.Identity;
                }
            }
        }

        /// <summary>
        /// Forwards the new state together with the row; the previous state is not passed on.
        /// </summary>
        internal void UpdateMoveState(GanttRow ganttRow, MoveState oldvalue, MoveState movestate)
        {
            if (OnMoveStateChange != null)
            {
                OnMoveStateChange(this, new MoveStateChangeArgs { GanttRow = ganttRow, MoveState = movestate });
            }
        }



        public event EventHandler<OnVirtualizeTimeItemCheckArgs> OnVirtualizeTimeItemCheck;

        /// <summary>
        /// Items in hidden rows are always collapsed without asking the host. For shown rows the
        /// default is Visible, and a handler may change it using the DateScaler's visible time
        /// window, so a registered DateScaler is needed whenever a handler is attached.
        /// </summary>
        internal Visibility VirtualizationDecideVisibility(GanttRowItem gri, object item)
        {
            if (gri.GanttRow.ShowStatus)
            {
                var suggestedvisibility = Visibility.Visible;
                if (OnVirtualizeTimeItemCheck != null)
                {
                    var args = new OnVirtualizeTimeItemCheckArgs
                    {
                        SuggestedVisibility = suggestedvisibility,
                        TimeItemObject = item,
                        VisibleAreaStart = DateScaler.StartTime,
                        VisibleAreaStop = DateScaler.StopTime,
                        GanttRow = gri.GanttRow
                    };
                    OnVirtualizeTimeItemCheck(this, args);
                    suggestedvisibility = args.SuggestedVisibility;
                }
                return suggestedvisibility;
            }
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// Element shown in the overlay grid while dispatched work is pending; it is inserted into
        /// the grid once, the first time the pending count reaches one.
        /// </summary>
        public FrameworkElement BusyAnimation { get; set; }

        /// <summary>
        /// Keeps at most one pending task at a time. When none is pending, the count rises to one,
        /// the animation shows, and the delegate handed to GanttRow.PerformTaskDispatched brings
        /// the count back down. Registrations made while a task is pending add nothing.
        /// </summary>
        private void PossibleStartBusyAnimation()
        {


            if (_TimeItemInDispatchUpdate == 0)
            {
                TimeItemInDispatchUpdateEnter();
                GanttRow.PerformTaskDispatched(this, delegate()
                {
                    TimeItemInDispatchUpdateLeave();
                });
            }
        }

        /// <summary>
        /// Nesting count of pending dispatched updates; Enter and Leave must be paired, and the
        /// animation stays visible while the count is above zero.
        /// </summary>
        int _TimeItemInDispatchUpdate;

        bool _busyAnimationInitiated;
        /// <summary>
        /// Only the step from 0 to 1 touches the animation, so nested entries cost nothing.
        /// </summary>
        internal void TimeItemInDispatchUpdateEnter()
        {
            _TimeItemInDispatchUpdate++;


            if (_TimeItemInDispatchUpdate == 1)
            {
                if (BusyAnimation != null)
                {

                    if (!_busyAnimationInitiated && BusyAnimation != null)
                    {
                        _busyAnimationInitiated = true;
                        _busyAnimationHolderGrid.Children.Add(BusyAnimation);
                    }
                    BusyAnimation.Visibility = Visibility.Visible;
                }
            }

        }
        /// <summary>
        /// Only the step back to 0 hides the animation.
        /// </summary>
        internal void TimeItemInDispatchUpdateLeave()
        {
            _TimeItemInDispatchUpdate--;

            if (_TimeItemInDispatchUpdate == 0)
            {
                if (BusyAnimation != null)
                    BusyAnimation.Visibility = Visibility.Collapsed;
            }
        }



        /// <summary>
        /// Holds the enum's default value until one of the Enter methods below is called; each of
        /// them replaces the previous mode.
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
                return _interactionMode;
            }
        }

        InteractionMode _interactionMode;

        public void EnterLinkCreateMode()
        {
            _interactionMode = InteractionMode.LinkCreate;
        }

        public void EnterTimeItemCreateMode()
        {
            _interactionMode = InteractionMode.TimeItemCreate;
        }

        public void EnterStandardMoveMode()
        {
            _interactionMode = InteractionMode.MoveTimeItem;
        }

        /// <summary>
        /// Raised only when a handler is attached. The target item is found by hit-testing through
        /// TimeFromPoint, so point must be in the link layer's coordinates, and TargetTimeItem is
        /// null over empty space.
        /// </summary>
        internal void HandleLinkCreate(TimeItem timeItem, Point point)
        {
            if (OnUserRequestNewLink != null)
            {
                LinkCreateArgs args = new LinkCreateArgs();
                args.StartTimeItem = timeItem;
                args.TargetTimeItem = TimeFromPoint(point);
                args.TargetPoint = point;
                OnUserRequestNewLink(this, args);
            }


        }

        /// <summary>
        /// Sits in the foreground canvas above the row-move canvases and below the busy overlay.
        /// </summary>
        internal Canvas CanvasForTemporaryDrawing
        {
            get
            {
                return this._CanvasForTemporaryDrawing;
            }
        }
    }
}
