/*
 * A Grid that hosts gantt rows, one date scaler and a layer of time item links, and ties together
 * drawing, selection, drag moves, identity lookup and deferred updates for them. The constructor
 * stacks a link layer and a foreground canvas above the other children and a background canvas
 * below them, and fills those canvases with day stripes, a today line, user drawing, row-move,
 * temporary drawing and busy animation canvases. Rows and the scaler join and leave through the
 * Register and UnRegister methods, and each structural change bumps a generation counter. A
 * DispatcherTimer, made on demand, batches row sizing, link invalidation and link updates every
 * 100 ms and stops itself after several idle ticks. Many decisions go out through events whose
 * argument objects the handler may change before the code reads them back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections;
using System.Windows.Threading;

namespace MelriLia.GTP
{
    public class Gantt : Grid
    {
        #region internals

        /// <summary>
        /// Called on each structural change in this class: a row registered, unregistered or
        /// hidden, the date scaler replaced, the link items source changed, an identity key changed
        /// or a time item freed.
        /// </summary>
        internal void IncGeneration()
        {
            // Plain int increment in the default unchecked context, so after int.MaxValue the
            // value wraps to int.MinValue.
            _generation++;
        }

        internal int Generation
        {
            get
            {
                return _generation;
            }
        }

        #endregion

        #region fields

        int _generation = 0;
        FrontAndBackCanvas _backgroundCanvas;
        FrontAndBackCanvas _foregroundCanvas;
        Canvas _todayLineCanvas;
        Canvas _verticalDayStripesCanvas;
        Canvas _userBackgroundCanvas;
        Canvas _userForegroundCanvas;
        Canvas _canvasForRowMoveCanvases;
        Canvas _CanvasForTemporaryDrawing;
        /// <summary>
        /// Starts as Rect.Empty, so the first layout pass that has a row sees a changed position,
        /// invalidates the links and re-arranges both canvases.
        /// </summary>
        Rect _positionOfFirstGanttRow = Rect.Empty;
        Grid _busyAnimationHolderGrid;
        /// <summary>
        /// Alpha 50 of 255 over light grey, so stripes tint what lies under them rather than hide
        /// it.
        /// </summary>
        Brush _verticalDayStripeBrush = new SolidColorBrush(Color.FromArgb(50, 200, 200, 200));
        bool _asyncCallInvalidateLinks;
        bool _todayLineUse = true;
        Brush _todayLineStroke = new SolidColorBrush(Color.FromArgb(50, 255, 00, 00));
        double _todayLineStrokeThickness = 1;
        /// <summary>
        /// Indexed by (int)DayOfWeek, where Sunday is 0 and Saturday is 6, so the default marks
        /// weekends; DrawVerticalDayStripes needs at least seven entries.
        /// </summary>
        bool[] verticalDayStripes_Days = new bool[] { true, false, false, false, false, false, true }; // first is alway sunday!!
        TimeResolution _verticalDayStripesHighestResolution = TimeResolution.days;
        TimeResolution _verticalDayStripesLowestResolution = TimeResolution.days;
        /// <summary>
        /// Matches the constructor, which puts the stripes canvas into the foreground; the
        /// VerticalDayStripesUse setter moves it between canvases.
        /// </summary>
        VerticalDayStripesUse verticalDayStripes = VerticalDayStripesUse.foreground;
        List<GanttRow> _ganttRows;
        DateScaler _datescaler;
        TimeItemLinks _timeItemLinks;
        List<TimeItem> _selectedTimeItems;
        /// <summary>
        /// Re-entrancy guard: while set, SelectionChanged returns at once, so selection flags set
        /// on rows from here don't feed back into the selection list.
        /// </summary>
        bool _inselchange = false;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first ConsiderRowAutoScroll call always passes the
        /// 0.6 second throttle.
        /// </summary>
        DateTime _lastAutoScrollDateTime;
        /// <summary>
        /// A set, so a row queued many times between ticks is sized only once.
        /// </summary>
        HashSet<GanttRow> _rowsToSetWidthOn = new HashSet<GanttRow>();
        /// <summary>
        /// Maps an identity object to its TimeItem; created lazily by UpdateIdentityOfTimeItem and
        /// read by FindTimeItemFromKey.
        /// </summary>
        internal Dictionary<object, TimeItem> _timeItemKeys;
        HashSet<TimeItemLinkItem> _linksToTryAndUpdateAsync = new HashSet<TimeItemLinkItem>();
        /// <summary>
        /// Null while no deferred work is pending; EnsureAsyncTimer creates it and
        /// CleanupAsyncTimer drops it.
        /// </summary>
        DispatcherTimer _rowWidthTimer;
        /// <summary>
        /// Counts ticks in a row that did nothing; once it passes 5 the timer is torn down.
        /// </summary>
        int _rowWidthTimerEmptyRuns = 0;
        TimeItemLink _focusedTimeItemLink;
        /// <summary>
        /// Nesting count of dispatched updates; the busy animation shows while it is above zero.
        /// </summary>
        int _TimeItemInDispatchUpdate = 0;
        /// <summary>
        /// Set once BusyAnimation has been put into the holder grid, so it is added only on the
        /// first show.
        /// </summary>
        bool _busyAnimationInitiated = false;
        InteractionMode _interactionMode;


        #endregion


        /// <summary>
        /// Builds the fixed layer stack; all later drawing goes into these canvases, so their order
        /// and z-index decide what covers what.
        /// </summary>
        public Gantt()
        {
            _ganttRows = new List<GanttRow>();
            _selectedTimeItems = new List<TimeItem>();
            // and add links above rows
            _timeItemLinks = new TimeItemLinks();
            _timeItemLinks._owningGanttRef = this;
            this.Children.Add(_timeItemLinks);
            // ZIndex orders this Grid's children: links and foreground at 1000, background at -1,
            // and other children at the default 0 lie between them.
            Canvas.SetZIndex(_timeItemLinks, 1000);

            // create background
            _backgroundCanvas = new FrontAndBackCanvas(this);
            this.Children.Add(_backgroundCanvas);
            Canvas.SetZIndex(_backgroundCanvas, -1);

            // create foreground
            _foregroundCanvas = new FrontAndBackCanvas(this);
            this.Children.Add(_foregroundCanvas);
            Canvas.SetZIndex(_foregroundCanvas, 1000);

            // fill backgroundCanvas
            _userBackgroundCanvas = new Canvas();
            _backgroundCanvas.Children.Add(_userBackgroundCanvas);

            // fill foregroundCanvas; the day stripes start there, as verticalDayStripes says
            _verticalDayStripesCanvas = new Canvas();
            // Within the foreground canvas later children draw above earlier ones: stripes, user
            // foreground, today line, row-move canvases, temporary drawing, then the busy
            // animation on top.
            _foregroundCanvas.Children.Add(_verticalDayStripesCanvas);
            _userForegroundCanvas = new Canvas();
            _todayLineCanvas = new Canvas();
            _foregroundCanvas.Children.Add(_userForegroundCanvas);
            _foregroundCanvas.Children.Add(_todayLineCanvas);

            // _canvasForRowMoveCanvases
            _canvasForRowMoveCanvases = new Canvas();
            _foregroundCanvas.Children.Add(_canvasForRowMoveCanvases);

            // _CanvasForTemporaryDrawing
            _CanvasForTemporaryDrawing = new Canvas();
            _foregroundCanvas.Children.Add(_CanvasForTemporaryDrawing);

            _busyAnimationHolderGrid = new Grid();
            _foregroundCanvas.Children.Add(_busyAnimationHolderGrid);
            // Bound to this Gantt's actual size, so a busy animation placed in the holder covers
            // the whole control and follows resizes.
            _busyAnimationHolderGrid.SetBinding(Grid.WidthProperty, new Binding() { Path = new PropertyPath("ActualWidth"), Source = this });
            _busyAnimationHolderGrid.SetBinding(Grid.HeightProperty, new Binding() { Path = new PropertyPath("ActualHeight"), Source = this });

            // Tracks the first row's position on each layout pass so links and canvases follow
            // scrolling of the rows.
            this.LayoutUpdated += new EventHandler(Gantt_LayoutUpdated);
        }

        public Canvas CanvasForRowMoveCanvases
        {
            get
            {
                return _canvasForRowMoveCanvases;
            }
        }

        #region performance and invalidation

        /// <summary>
        /// Only hiding a row bumps the generation and resets its ancestor reference; showing it
        /// does nothing here.
        /// </summary>
        internal void GanttRowChangedVisibleStatus(GanttRow ganttRow, bool ShowStatus)
        {
            if (!ShowStatus)
            {
                IncGeneration();
                ganttRow.InitAncestorGanttRef(); // maybe this is a little too strong but i am afraid that there are no other places one could do this
            }
        }

        /// used internal to Gantt to invalidate the links
        internal void InvalidateLinks()
        {
            // Defers the work: the flag is read on the next timer tick, so many calls within 100
            // ms lead to a single TimeItemLinks.InvalidateLinks.
            _asyncCallInvalidateLinks = true;
            EnsureAsyncTimer();
        }

        /// <summary>
        /// LayoutUpdated fires on every layout pass anywhere, so work is done only when the first
        /// row's rectangle in Gantt coordinates has changed. Any exception from the lookup is
        /// swallowed and the stored position stays as it was.
        /// </summary>
        protected virtual void Gantt_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (_ganttRows.Count > 0) // use this to find out the first grid postion and then track changes on it
                {
                    Rect newlocation = _ganttRows[0].CurrentRowPositionInGanttCoords();
                    if (newlocation != _positionOfFirstGanttRow)
                    {
                        _positionOfFirstGanttRow = newlocation;
                        // Calls the link layer directly and at once, unlike the deferred
                        // InvalidateLinks of this class.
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

        #endregion

        #region design

        public event EventHandler<GanttUserDrawArgs> OnDrawBackground;
        public event EventHandler<GanttUserDrawArgs> OnDrawForeground;

        /// <summary>
        /// Redraws the stripes (unless set to none) and the today line, then raises the user draw
        /// events. The user canvases are passed as they are, without clearing, so each handler
        /// decides whether to clear before it draws again.
        /// </summary>
        public virtual void UpdateBackAndForegroundContent()
        {
            if (VerticalDayStripesUse != GTP.VerticalDayStripesUse.none)
                DrawVerticalDayStripes();

            if (TodayLineUse)
                TodayLine();

            if (OnDrawBackground != null)
                OnDrawBackground(this, new GanttUserDrawArgs() { Canvas = _userBackgroundCanvas });
            if (OnDrawForeground != null)
                OnDrawForeground(this, new GanttUserDrawArgs() { Canvas = _userForegroundCanvas });
        }

        /// <summary>
        /// This and the following look properties only store values; nothing is redrawn until
        /// UpdateBackAndForegroundContent runs again.
        /// </summary>
        public Brush VerticalDayStripeBrush
        {
            get
            {
                return _verticalDayStripeBrush;
            }
            set
            {
                _verticalDayStripeBrush = value;
            }
        }

        public bool TodayLineUse
        {
            get
            {
                return _todayLineUse;
            }
            set
            {
                _todayLineUse = value;
            }
        }

        public Brush TodayLineStroke
        {
            get
            {
                return _todayLineStroke;
            }
            set
            {
                _todayLineStroke = value;
            }
        }

        public double TodayLineStrokeThickness
        {
            get
            {
                return _todayLineStrokeThickness;
            }
            set
            {
                _todayLineStrokeThickness = value;
            }
        }

        /// <summary>
        /// Replaces the canvas content with one new Line at the pixel of DateTime.Now. When
        /// TimeToPixel gives infinity the Line is still added but keeps its default coordinates of
        /// zero.
        /// </summary>
        protected virtual void TodayLine()
        {
            if (DateScaler == null)
                return;

            Line l = new Line();
            _todayLineCanvas.Children.Clear();
            _todayLineCanvas.Children.Add(l);
            l.Fill = _todayLineStroke;
            l.Stroke = _todayLineStroke;
            l.StrokeThickness = TodayLineStrokeThickness;

            double timeinpixel = DateScaler.TimeToPixel(DateTime.Now);
            if (!double.IsInfinity(timeinpixel))
            {
                // In schedule mode time runs down the screen, so the line is horizontal across the
                // full width; otherwise it is vertical over the full height.
                if (ScheduleMode)
                {
                    l.Y1 = timeinpixel;
                    l.Y2 = timeinpixel;
                    l.X1 = 0;
                    l.X2 = ActualWidth;
                }
                else
                {
                    l.X1 = timeinpixel;
                    l.X2 = timeinpixel;
                    l.Y1 = 0;
                    l.Y2 = ActualHeight;
                }
            }
        }

        /// <summary>
        /// Setting a new array replaces the reference; the code keeps no copy.
        /// </summary>
        public bool[] VerticalDayStripes_Days
        {
            get
            {
                return verticalDayStripes_Days;
            }
            set
            {
                verticalDayStripes_Days = value;
            }
        }

        /// <summary>
        /// Together with the lowest resolution this forms an inclusive range on the scaler's first
        /// low marker resolution, compared by enum order; both default to days, so stripes appear
        /// only at day resolution.
        /// </summary>
        public TimeResolution VerticalDayStripesHighestResolution
        {
            get
            {
                return _verticalDayStripesHighestResolution;
            }
            set
            {
                _verticalDayStripesHighestResolution = value;
            }
        }

        public TimeResolution VerticalDayStripesLowestResolution
        {
            get
            {
                return _verticalDayStripesLowestResolution;
            }
            set
            {
                _verticalDayStripesLowestResolution = value;
            }
        }

        /// <summary>
        /// Detaches the stripes canvas from whichever Panel holds it, then appends it to the chosen
        /// canvas; for none it stays detached. Appending puts it after the existing children, so
        /// after a move back to foreground it draws above the user foreground and today line
        /// instead of below them.
        /// </summary>
        public VerticalDayStripesUse VerticalDayStripesUse
        {
            get
            {
                return verticalDayStripes;
            }
            set
            {
                if (verticalDayStripes != value)
                {
                    if (_verticalDayStripesCanvas.Parent is Panel)
                        (_verticalDayStripesCanvas.Parent as Panel).Children.Remove(_verticalDayStripesCanvas);

                    verticalDayStripes = value;

                    switch (verticalDayStripes)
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
        /// Walks whole days from midnight of the scaler's start date up to one day past its stop,
        /// and adds a stripe for each flagged weekday. For example, start Wednesday 10:30 and stop
        /// Friday 14:00 give days Wednesday, Thursday, Friday and Saturday 00:00 (still before
        /// Saturday 14:00), so with the default flags only Saturday gets a stripe.
        /// </summary>
        protected virtual void DrawVerticalDayStripes()
        {
            if (DateScaler == null)
                return;

            _verticalDayStripesCanvas.Children.Clear();

            // The first low marker is taken as the scaler's current resolution; with no markers
            // nothing is drawn, but the canvas was still cleared above.
            if (DateScaler.ScaleMarkersLow.Count > 0 && DateScaler.ScaleMarkersLow[0].Resolution <= VerticalDayStripesHighestResolution &&
                DateScaler.ScaleMarkersLow[0].Resolution >= VerticalDayStripesLowestResolution)
            {
                DateTime time = new DateTime(DateScaler.StartTime.Year, DateScaler.StartTime.Month, DateScaler.StartTime.Day);
                DateTime workstop = DateScaler.StopTime.AddDays(1);
                while (time < workstop)
                {
                    // The weekday is read one millisecond after midnight, which is still the same
                    // calendar day.
                    if (VerticalDayStripes_Days[(int)time.AddMilliseconds(1).DayOfWeek])
                    {
                        // add vertical stripe
                        double left = DateScaler.TimeToPixel(time);
                        // The time advances here or in the else branch, exactly one day per pass,
                        // so the loop always ends; the next midnight's pixel becomes the stripe's
                        // far edge.
                        time = time.AddDays(1);
                        double right = DateScaler.TimeToPixel(time);

                        Rectangle rect = new Rectangle();
                        rect.IsHitTestVisible = false;
                        _verticalDayStripesCanvas.Children.Add(rect);
                        rect.Fill = VerticalDayStripeBrush;

                        // In schedule mode the time pixels go on the vertical axis, so left and
                        // right become top and height and the stripe spans the full width.
                        if (ScheduleMode)
                        {
                            Canvas.SetLeft(rect, 0);
                            Canvas.SetTop(rect, left);
                            rect.Height = right - left;
                            rect.Width = base.ActualWidth;
                        }
                        else
                        {
                            Canvas.SetTop(rect, 0);
                            Canvas.SetLeft(rect, left);
                            rect.Width = right - left;
                            rect.Height = base.ActualHeight;
                        }
                    }
                    else
                    {
                        time = time.AddDays(1);
                    }
                }
            }

        }

        /// <summary>
        /// Aligns the foreground and background canvases with the scaler: a translate moves them by
        /// the scaler's offset in this Gantt along the time axis, and a clip limits them to the
        /// scaler's length there and to the Gantt's full size across. Clip lives in each canvas's
        /// own coordinates and RenderTransform moves content and clip together, so a rectangle at
        /// 0,0 sized to the scaler ends up over the scaler.
        /// </summary>
        public virtual void UpdateBackAndForegroundClip()
        {
            if (DateScaler != null)
            {
                RectangleGeometry fcRect = new RectangleGeometry();
                RectangleGeometry bcRect = new RectangleGeometry();
                RectangleGeometry linkClip = new RectangleGeometry();

                linkClip.Rect = new Rect(0, 0, base.ActualWidth, base.ActualHeight);

                Point location = DateScaler.TransformToVisual(this).Transform(new Point(0, 0));
                TranslateTransform translate = new TranslateTransform();

                if (ScheduleMode)
                {
                    translate.Y = location.Y;

                    fcRect.Rect = new Rect(0, 0, base.ActualWidth, DateScaler.ActualHeight);
                    bcRect.Rect = new Rect(0, 0, base.ActualWidth, DateScaler.ActualHeight);
                }
                else
                {
                    translate.X = location.X;

                    fcRect.Rect = new Rect(0, 0, DateScaler.ActualWidth, base.ActualHeight);
                    bcRect.Rect = new Rect(0, 0, DateScaler.ActualWidth, base.ActualHeight);
                }

                Geometry clipFore;
                Geometry clipBack;

                clipFore = fcRect;
                clipBack = bcRect;

                // A handler may swap in other geometries; whatever it leaves in the args is used,
                // including null.
                if (OnExternalGanttClip != null)
                {
                    ExternalGanttClipArgs a = new ExternalGanttClipArgs();
                    a.ClipForeCanvas = clipFore;
                    a.ClipBackCanvas = clipBack;
                    OnExternalGanttClip(this, a);
                    clipFore = a.ClipForeCanvas;
                    clipBack = a.ClipBackCanvas;
                }
                // The geometry objects are new on each call, so comparing rectangles avoids
                // resetting Clip when nothing changed. Only the foreground clip is compared; the
                // background clip is always replaced together with it.
                if (_foregroundCanvas.Clip is RectangleGeometry &&
                    clipFore is RectangleGeometry && (_foregroundCanvas.Clip as RectangleGeometry).Rect == (clipFore as RectangleGeometry).Rect)
                {
                    // optimize issue when clipw/o translate after first clip
                }
                else
                {
                    _foregroundCanvas.Clip = clipFore;
                    _backgroundCanvas.Clip = clipBack;
                }
                // Same idea for the translate: it is assigned to both canvases only when the
                // foreground's current offset differs.
                if (_foregroundCanvas.RenderTransform is TranslateTransform &&
                    (_foregroundCanvas.RenderTransform as TranslateTransform).X == translate.X && (_foregroundCanvas.RenderTransform as TranslateTransform).Y == translate.Y)
                {
                    // optimize
                }
                else
                {
                    _foregroundCanvas.RenderTransform = translate;
                    _backgroundCanvas.RenderTransform = translate;
                }
                // The link layer is clipped to the Gantt's own bounds on every call, with no
                // translate.
                _timeItemLinks.Clip = linkClip;
            }
        }

        #endregion

        #region TimeItemLinks

        public TimeItemLinks TimeItemLinks
        {
            get
            {
                return _timeItemLinks;
            }
        }

        /// <summary>
        /// Registered on Gantt, so the change callback can cast the target to Gantt; it forwards
        /// each new value to the link layer's ItemsSource.
        /// </summary>
        public static DependencyProperty TimeItemLinksItemsSourceProperty = DependencyProperty.Register(
         "TimeItemLinksItemsSource", typeof(IEnumerable), typeof(Gantt),
         new PropertyMetadata(null, TimeItemLinksItemsSourceChanged));

        private static void TimeItemLinksItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Gantt).IncGeneration();
            (d as Gantt).TimeItemLinks.SetValue(ItemsControl.ItemsSourceProperty, e.NewValue);
        }

        /// <summary>
        /// Gets or sets the items source of the TimeItemLinks property.
        /// </summary>
        public IEnumerable TimeItemLinksItemsSource
        {
            // Reads from the link layer, not from the dependency property, so a source set
            // directly on TimeItemLinks is returned here too.
            get { return TimeItemLinks.GetValue(ItemsControl.ItemsSourceProperty) as IEnumerable; }
            set
            {
                // Setting the dependency property fires the callback only when the value changes;
                // the direct set below forwards it anyway, so setting the same list twice still
                // reaches the link layer.
                SetValue(TimeItemLinksItemsSourceProperty, value);
                TimeItemLinks.SetValue(ItemsControl.ItemsSourceProperty,value);
            }
        }

        /// <summary>
        /// DataTemplate property on ItemTimeItemLinksTemplate
        /// </summary>
        public DataTemplate TimeItemLinksTemplate
        {
            get
            {
                // Delegates to the link layer; nothing is stored on the Gantt.
                return TimeItemLinks.ItemTemplate;
            }
            set
            {
                TimeItemLinks.ItemTemplate = value;
            }
        }

        #endregion

        #region GanttRow

        /// <summary>
        /// Returns the live list; changes made through it skip the generation bump and the busy
        /// animation that the Register methods add.
        /// </summary>
        public List<GanttRow> GanttRows
        {
            get
            {
                return _ganttRows;
            }
        }

        /// <summary>
        /// Bumps the generation, removes the row and may start the busy animation until the
        /// dispatcher has caught up.
        /// </summary>
        public virtual void UnRegisterGanttRow(GanttRow ganttRow)
        {
            IncGeneration();
            _ganttRows.Remove(ganttRow);
            PossibleStartBusyAnimation();
        }

        /// <summary>
        /// Appends the row; the first row in the list is the one LayoutUpdated tracks for position
        /// changes.
        /// </summary>
        public virtual void RegisterGanttRow(GanttRow ganttRow)
        {
            IncGeneration();
            _ganttRows.Add(ganttRow);
            PossibleStartBusyAnimation();
        }

        #endregion

        #region DateScaler

        public DateScaler DateScaler
        {
            get
            {
                return _datescaler;
            }
        }

        public virtual void UnRegisterDateScaler(DateScaler dateScaler)
        {
            // A scaler only unregisters itself if it is the current one, so a stale scaler cannot
            // clear its replacement. Its event is unhooked, so it no longer invalidates this gantt.
            if (_datescaler == dateScaler)
            {
                UnregisterDateScalerEvents();
                IncGeneration();
                _datescaler = null;
            }
        }

        /// <summary>
        /// Unhooks the old scaler before replacing it, so registering the same scaler again leaves
        /// exactly one handler attached. Passing null clears the scaler without invalidating any
        /// row.
        /// </summary>
        public virtual void RegisterDateScaler(DateScaler dateScaler)
        {
            // unreg events on old
            UnregisterDateScalerEvents();

            IncGeneration();
            _datescaler = dateScaler;

            // register events
            RegisterDateScalerEvents();
        }

        protected virtual void RegisterDateScalerEvents()
        {
            if (_datescaler != null)
            {
                // Hooking a scaler also invalidates every row's time items at once, since their
                // positions came from the previous scaler.
                _datescaler.OnTimeItemPositionsOutOfDate += new EventHandler<EventArgs>(DateScaler_OnTimeItemPositionsOutOfDate);
                InvalidateTimeItems();
            }
        }

        protected virtual void UnregisterDateScalerEvents()
        {
            if (_datescaler != null)
                _datescaler.OnTimeItemPositionsOutOfDate -= new EventHandler<EventArgs>(DateScaler_OnTimeItemPositionsOutOfDate);
        }

        /// <summary>
        /// Positions out of date means every row relays out its items and both canvases re-arrange,
        /// so stripes and today line can follow.
        /// </summary>
        protected virtual void DateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateTimeItems();
            _foregroundCanvas.InvalidateArrange();
            _backgroundCanvas.InvalidateArrange();
        }

        protected virtual void InvalidateTimeItems()
        {
            foreach (GanttRow row in GanttRows)
            {
                row.InvalidateTimeItems();
            }
        }

        #endregion

        #region selection and time item selection

        /// <summary>
        /// Mirrors a row's selection change into the Gantt-wide list. It first runs
        /// ClearTimeItemSelections, which clears all other items unless Control alone is held; in
        /// that case added items join the existing selection across rows. The guard flag is
        /// restored in finally, also on the early return for null args.
        /// </summary>
        public virtual void SelectionChanged(GanttRow ganttRow, SelectionChangedEventArgs e)
        {
            if (_inselchange) // prevent recursive calls
                return;
            try
            {
                _inselchange = true;

                ClearTimeItemSelections(); // should not be necessary since it is always cleared, but is a safety mechanism if something goes wrong
                
                if (e == null)
                    return;

                foreach (Object obj in e.AddedItems)
                {
                    // Items come as the row's data objects and are mapped to their GanttRowItem;
                    // items without a row item or time item are skipped.
                    GanttRowItem gri = ganttRow.GetGanttRowItemFromObject(obj);
                    if (gri != null && gri.TimeItem != null)
                        AddToSelection(gri.TimeItem);
                }

                foreach (Object obj in e.RemovedItems)
                {
                    GanttRowItem gri = ganttRow.GetGanttRowItemFromObject(obj);
                    if (gri != null && _selectedTimeItems.IndexOf(gri.TimeItem) != -1)
                        _selectedTimeItems.Remove(gri.TimeItem);
                }
            }
            finally
            {
                _inselchange = false;
            }
        }

        /// if we a selected timeitem is moved, we also move the other selected items

        public virtual void UpdateMultiSelect(TimeItem timeItem)
        {
            // Exact comparison, so Control plus Shift counts as a plain click and replaces the
            // selection.
            UpdateMultiSelect(timeItem, Keyboard.Modifiers==ModifierKeys.Control);
        }

        /// <summary>
        /// Without addToSelection every other selected item is visually deselected and the list is
        /// emptied, then timeItem is added back. If timeItem was already selected it is re-added
        /// and keeps its selected look; for null the selection just ends up empty.
        /// </summary>
        public virtual void UpdateMultiSelect(TimeItem timeItem, bool addToSelection)
        {
            if (!addToSelection)
            {
                foreach (TimeItem ti in _selectedTimeItems)
                {
                    if (ti != timeItem)
                    {
                        // The flag is saved and restored rather than reset to false, because this
                        // may run inside SelectionChanged, where it has to stay set.
                        bool wasInSelChange = _inselchange;
                        try
                        {
                            _inselchange = true;
                            // reset visuals
                            if (ti.GanttRowItem != null)
                            {
                                ti.GanttRowItem.IsSelected = false;
                                // Setting the row's selection can raise a selection change; coming
                                // back into SelectionChanged it returns at once because the flag
                                // is set.
                                ti.GanttRowItem.GanttRow.SelectedIndex = -1; // extra protection to be sure all is cleared up
                                ti.GanttRowItem.GanttRow.SelectedItem = null; // extra protection to be sure all is cleared up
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
        /// Updates only the list; the item's selected look is left as it is.
        /// </summary>
        protected virtual void RemoveFromSelection(TimeItem timeItem)
        {
            if (timeItem != null && _selectedTimeItems.IndexOf(timeItem) != -1)
                _selectedTimeItems.Remove(timeItem);
        }

        /// <summary>
        /// Null or already listed items are not added; a new item must have a GanttRowItem, which
        /// is marked selected under the guard flag. The focused link is cleared on every call, even
        /// when nothing is added.
        /// </summary>
        protected virtual void AddToSelection(TimeItem timeItem)
        {
            if (timeItem != null && _selectedTimeItems.IndexOf(timeItem) == -1)
            {
                _selectedTimeItems.Add(timeItem);
                bool wasInSelChange = _inselchange;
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
        /// ToArray returns a copy, so callers can walk it while the selection changes, as
        /// ApplyStartAndStopChange does.
        /// </summary>
        public TimeItem[] SelectedTimeItems
        {
            get
            {
                return _selectedTimeItems.ToArray();
            }
        }

        public virtual void ClearTimeItemSelections()
        {
            // Same as UpdateMultiSelect with null, so it depends on the Control key state at the
            // time of the call.
            UpdateMultiSelect(null);
        }

        #endregion

        #region Time Item and GanttRow Events

        /// chance for the user to scroll the row on bottom of item, up or right

        public event EventHandler<OnConsiderRowAutoScrollArgs> OnConsiderRowAutoScroll;

        /// <summary>
        /// Asks the handler to scroll at most once per 0.6 s after a scroll was reported. Only when
        /// the handler sets ScrollDoneReMeassure is the time stamp renewed and true returned;
        /// otherwise the next call may ask again at once.
        /// </summary>
        internal bool ConsiderRowAutoScroll(TimeItem timeItem, bool uporleft)
        {
            // scrollviewer 15ms Normal vs 600ms within this (might be optimized to only triggger after 600ms)
            if (OnConsiderRowAutoScroll != null && DateTime.Now - _lastAutoScrollDateTime > TimeSpan.FromSeconds(0.6))
            {
                OnConsiderRowAutoScrollArgs a = new OnConsiderRowAutoScrollArgs();
                a.IsUp = uporleft;
                a.TimeItem = timeItem;
                OnConsiderRowAutoScroll(this, a);
                if (a.ScrollDoneReMeassure)
                {
                    _lastAutoScrollDateTime = DateTime.Now;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the dragged item to the selection first, so a drag on an unselected item still
        /// moves it, then moves every selected item by the same start and stop offsets.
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
        /// Commits a move for each item of a selection snapshot. Each item gets its own copy of
        /// diff, so zeroing it on a reverted row change doesn't affect the next item; when a
        /// handler asks to stop, the current item is still applied and the rest are skipped.
        /// </summary>
        public virtual void ApplyStartAndStopChange(Point diff)
        {
            foreach (TimeItem t in SelectedTimeItems)
            {
                Point pt = new Point(diff.X,diff.Y);
                GanttRow row = t.GanttRow;
                if (row != null)
                {
                    bool stopFollowingOpeations;
                    // check if timeitem changed row, if so and revert, we have to revert the position change 
                    if (CheckNewRowPossiblyRevertTimeMove(t, pt, out stopFollowingOpeations))
                    {
                        pt.X = 0;
                        pt.Y = 0;
                    }
                    t.ApplyStartAndStopChange(row, pt);

                    if (stopFollowingOpeations)
                        return;
                }
            }
        }

        public event EventHandler<ExternalGanttClipArgs> OnExternalGanttClip;
        public event EventHandler<RowChangeArgs> OnTimeItemRowChange;
        public event EventHandler<ExternalDropArgs> OnTimeItemExternalDrop;

        /// <summary>
        /// Tells whether the move crossed into another row. The item's middle point is tested
        /// against its current row; if it left that row, a row found under the point raises a row
        /// change, and no row raises an external drop. Returns the handler's revert choice and
        /// passes out its stop choice; while the point stays in the row it returns false.
        /// </summary>
        protected virtual bool CheckNewRowPossiblyRevertTimeMove(TimeItem ti, Point diff, out bool stopOperationForFollowingTimeItems)
        {
            GanttRow currentRow = ti.GanttRow;
            stopOperationForFollowingTimeItems = false;

            if (currentRow != null)
            {
                Point p = ti.GetMiddlePoint();
                
                // check if position has changed rows
                if (!currentRow.IsPointInside(ti.TransformToVisual(currentRow).Transform(p)))
                {
                    // check if it is still inside a gantt (if not it is a drop outside operation)
                    GanttRow hostRow = FindRowForTimeItem(ti);
                    if (hostRow != null)
                    {
                        RowChangeArgs a = new RowChangeArgs();
                        a.OldRow = currentRow;
                        a.NewRow = hostRow;
                        a.TimeItem = ti;
                        a.AllTimeItemsInMoveOperation = SelectedTimeItems;
                        a.StopOperationForFollowingTimeItems = false;
                        // The pixel offset is turned into a time offset against the old row, so
                        // the handler gets the move as time.
                        a.Diff = ti.GetTimeDiffFromPointDiff(currentRow, diff);

                        if (OnTimeItemRowChange != null)
                        {
                            OnTimeItemRowChange(this, a);
                        }

                        stopOperationForFollowingTimeItems = a.StopOperationForFollowingTimeItems;
                        return a.RevertMoveInTime;
                    }
                    else
                    {
                        ExternalDropArgs a = new ExternalDropArgs();
                        a.OldRow = currentRow;
                        a.TimeItem = ti;
                        a.AllTimeItemsInMoveOperation = SelectedTimeItems;
                        a.StopOperationForFollowingTimeItems = false;

                        if (OnTimeItemExternalDrop != null)
                        {
                            OnTimeItemExternalDrop(this, a);
                        }

                        stopOperationForFollowingTimeItems = a.StopOperationForFollowingTimeItems;
                        return a.RevertMoveInTime;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hit-tests this Gantt's subtree at the item's middle point in root visual coordinates and
        /// returns the first GanttRow among the hits, or null when the point is outside every row.
        /// </summary>
        public virtual GanttRow FindRowForTimeItem(TimeItem ti)
        {
            Point p = ti.GetMiddlePoint();
            GeneralTransform transform = ti.TransformToVisual(Application.Current.RootVisual);

            IEnumerable<UIElement> targets = VisualTreeHelper.FindElementsInHostCoordinates(transform.Transform(p), this);
            foreach (UIElement v in targets)
            {
                if (v is GanttRow) // we find the row using this trick, saves many lines of code
                    return v as GanttRow;
            }
            return null;
        }

        #endregion

        #region special settings

        /// <summary>
        /// Stored on the scaler: without one it reads false and a set is ignored.
        /// </summary>
        public bool ScheduleMode
        {
            get
            {
                if (DateScaler != null)
                    return DateScaler.ScheduleMode;
                else
                    return false;
            }
            set
            {
                if (DateScaler != null)
                    DateScaler.ScheduleMode = value;
            }
        }
        #endregion

        #region Key handling

        /// <summary>
        /// Empties the identity map and refreshes the links; it does not bump the generation.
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
        /// Keeps the identity map in step when an item's identity changes. The old key is removed
        /// only if it still maps to this item. A new key taken by another item is removed instead
        /// of added, so a duplicated identity maps to no item: A holding 7 and then B set to 7
        /// leaves 7 unmapped. The finally block invalidates the links even when an exception is
        /// thrown.
        /// </summary>
        public virtual void UpdateIdentityOfTimeItem(TimeItem timeItem, Object oldValue, Object newValue)
        {
            try
            {
                IncGeneration();
                if (_timeItemKeys == null)
                    _timeItemKeys = new Dictionary<object, TimeItem>();

                if (oldValue != null && _timeItemKeys.ContainsKey(oldValue))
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
                            // nothing todo, same values (should not happen, but depends on the order of the time item building)
                        }
                        else
                        {
                            // duplicate identiy (we remove it)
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
        /// Drops a departing item from the selection list and from the identity map, so
        /// FindTimeItemFromKey no longer returns it.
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
        /// Returns null before the map exists; once it exists the identity must not be null, since
        /// Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public TimeItem FindTimeItemFromKey(Object identity)
        {
            if (_timeItemKeys != null && _timeItemKeys.ContainsKey(identity))
                return _timeItemKeys[identity];
            return null;
        }

        #endregion

        #region CollisionDetect

        public bool TurnOffAllCollisionDetect { get; set; }

        public bool CollisionDetectionSyncron { get; set; }

        public event CollisionDetectEvent OnCollisionDetect;
        /// <summary>
        /// Forwards collision reports from a row to subscribers; with no handler nothing happens.
        /// </summary>
        internal void HandleCollisionDetect(GanttRow gr, TimeDistinctItem tdi)
        {
            if (OnCollisionDetect != null)
            {
                CollisionDetectEventArgs collisionDetectEventArgs = new CollisionDetectEventArgs();
                collisionDetectEventArgs.GanttRow = gr;
                collisionDetectEventArgs.TimeDistinctItem = tdi;
                OnCollisionDetect(this, collisionDetectEventArgs);
            }
        }

        #endregion

        #region ConflictAreas

        public event ConflictArea_Update OnConflictArea_Update;

        /// <summary>
        /// Forwards conflict area updates with their kind to subscribers; with no handler nothing
        /// happens.
        /// </summary>
        internal void HandleOnConflictArea_Update(ConflictArea ca, ConflictAreaUpdateKind updateKind)
        {
            if (OnConflictArea_Update != null)
            {
                ConflictArea_UpdateArgs a = new ConflictArea_UpdateArgs();
                a.ConflictArea = ca;
                a.ConflictAreaUpdateKind = updateKind;
                OnConflictArea_Update(this, a);
            }
        }
        #endregion


        #region async updates

        /// <summary>
        /// Queues a row to take the scaler's size on the next timer tick; the timer is started
        /// first so the row is never left waiting without one.
        /// </summary>
        internal void AsyncUpdateOfWidth(GanttRow ganttRow)
        {
            EnsureAsyncTimer();
            if (!_rowsToSetWidthOn.Contains(ganttRow))
                _rowsToSetWidthOn.Add(ganttRow);
        }

        /// <summary>
        /// Creates and starts the timer only if none exists, so repeated calls share one 100 ms
        /// tick.
        /// </summary>
        void EnsureAsyncTimer()
        {
            if (_rowWidthTimer == null)
            {
                _rowWidthTimer = new DispatcherTimer();
                _rowWidthTimer.Interval = TimeSpan.FromMilliseconds(100);
                _rowWidthTimer.Tick += new EventHandler(_rowWidthTimer_Tick);
                _rowWidthTimer.Start();
                _rowWidthTimerEmptyRuns = 0;
            }
        }

        /// <summary>
        /// Stops and releases the timer; the next EnsureAsyncTimer builds a fresh one.
        /// </summary>
        void CleanupAsyncTimer()
        {
            _rowWidthTimer.Stop();
            _rowWidthTimer.Tick -= new EventHandler(_rowWidthTimer_Tick);
            _rowWidthTimer = null;
            _rowWidthTimerEmptyRuns = 0;
        }

        /// <summary>
        /// Runs up to three batched jobs: row sizing, one link invalidation and queued link
        /// updates. A tick that does none of them counts as empty; six empty ticks in a row (about
        /// 600 ms idle) stop the timer.
        /// </summary>
        void _rowWidthTimer_Tick(object sender, EventArgs e)
        {
            bool madeUpdate = false;

            // Rows stay queued while no DateScaler is registered; they have no size to take yet.
            if (_rowsToSetWidthOn.Count > 0 && DateScaler != null)
            {
                madeUpdate = true;
                // The size along the time axis. When it is zero or less (not yet laid out) the
                // tick returns early: rows stay queued, the link jobs below wait for a later tick
                // and the empty-run counter is left alone, so the timer keeps running.
                double val = -1;
                if (ScheduleMode)
                    val = DateScaler.ActualHeight;
                else
                    val = DateScaler.ActualWidth-1;  // -1 works around a possible problem that made the gantt invisible, reason unclear

                // check edge conditions
                if (val <= 0)
                    return;

                foreach (GanttRow r in _rowsToSetWidthOn)
                {
                    // Only rows on screen at their last arrange are sized, but the whole queue is
                    // cleared below, so off-screen rows get no size until queued again.
                    if (r.RowvisibleOnLastArrange == RowScreenStatus.onscreen)
                    {
                        if (ScheduleMode)
                        {
                            // Comparing first avoids setting the size, and starting a new layout,
                            // when it already matches.
                            if (r.Height != val)
                                r.Height = val;
                        }
                        else
                        {
                            if (r.Width != val)
                                r.Width = val;
                        }
                    }
                }
                _rowsToSetWidthOn.Clear(); 
            }

            if (_asyncCallInvalidateLinks)
            {
                madeUpdate = true;
                // Serves every InvalidateLinks call made since the last tick with one call.
                this.TimeItemLinks.InvalidateLinks();
                _asyncCallInvalidateLinks = false;
            }

            if (_linksToTryAndUpdateAsync.Count > 0)
            {
                madeUpdate = true;
                
                foreach (TimeItemLinkItem tili in _linksToTryAndUpdateAsync)
                {
                    tili.TryToUpdate(this);
                }
                // Each queued link gets one attempt per enqueue; it must be queued again to retry.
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

        /// <summary>
        /// A link already queued is not added twice, and the timer is made sure only when something
        /// new is queued.
        /// </summary>
        internal void HandleAsyncLinkUpdate(TimeItemLinkItem timeItemLinkItem)
        {
            if (!_linksToTryAndUpdateAsync.Contains(timeItemLinkItem))
            {
                EnsureAsyncTimer();
                _linksToTryAndUpdateAsync.Add(timeItemLinkItem);
            }
        }
        #endregion


        #region Link handling

        /// <summary>
        /// Null is allowed, and AddToSelection sets it so. On a real change the old and new links
        /// both have their focus look refreshed, then the change event is raised.
        /// </summary>
        public TimeItemLink FocusedTimeItemLink
        {
            get
            {
                return _focusedTimeItemLink;
            }
            set
            {
                if (value != _focusedTimeItemLink)
                {
                    TimeItemLinks.InvalidateFocus(_focusedTimeItemLink);
                    _focusedTimeItemLink = value;
                    TimeItemLinks.InvalidateFocus(_focusedTimeItemLink);
                    if (OnTimeItemLinkFocusChanged != null)
                        OnTimeItemLinkFocusChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> OnTimeItemLinkFocusChanged;
        #endregion

        #region external time from point

        /// <summary>
        /// The point is taken in the link layer's coordinates, turned into root coordinates and
        /// hit-tested in this Gantt; the first TimeItem among the hits is returned, or null.
        /// </summary>
        public TimeItem TimeFromPoint(Point p)
        {
            GeneralTransform transform = TimeItemLinks.TransformToVisual(Application.Current.RootVisual);

            IEnumerable<UIElement> targets = VisualTreeHelper.FindElementsInHostCoordinates(transform.Transform(p), this);
            foreach (UIElement v in targets)
            {
                if (v is TimeItem) // we find the row using this trick, saves many lines of code
                    return v as TimeItem;
            }
            return null;
        }
        #endregion

        #region OnUserRequestNewLink

        public event EventHandler<LinkCreateArgs> OnUserRequestNewLink;

        public event EventHandler<LinkChangeTargetArgs> OnLinkChangeTarget;
        #endregion

        #region MoveState

        public event EventHandler<EventArgs> OnMoveStateChange;

        /// <summary>
        /// Lets a handler veto or take over re-targeting a dragged link end. By default a start
        /// reassign sets the link's start identity and a stop reassign its stop identity to the
        /// target item's identity; other move states change nothing. The target item must be
        /// non-null for the default action.
        /// </summary>
        internal void HandleLinkConnect(TimeItemLink orgLink, TimeItem ti, MoveState moveState)
        {
            LinkChangeTargetArgs a = new LinkChangeTargetArgs();
            a.ContinueWithDefaultAction = true;

            if (OnLinkChangeTarget != null)
            {
                a.LinkBeingChanged = orgLink;
                a.NewTimeItemTarget = ti;
                a.MoveState = moveState;
                this.OnLinkChangeTarget(this, a);
            }
            
            if (a.ContinueWithDefaultAction)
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
        /// The old state is not passed on; handlers receive a MoveStateChangeArgs typed as
        /// EventArgs and must cast it to read the row and new state.
        /// </summary>
        internal void UpdateMoveState(GanttRow ganttRow, MoveState oldvalue, MoveState movestate)
        {
            if (OnMoveStateChange != null)
            {
                OnMoveStateChange(this, new MoveStateChangeArgs() { GanttRow = ganttRow, MoveState = movestate });
            }
        }

        #endregion

        #region OnVirtualizeTimeItemCheck

        public event EventHandler<OnVirtualizeTimeItemCheckArgs> OnVirtualizeTimeItemCheck;

        /// <summary>
        /// Items of hidden rows are collapsed without asking. Otherwise the suggestion is Visible,
        /// and a handler may change it using the scaler's visible start and stop, so a scaler must
        /// be registered whenever a handler is attached.
        /// </summary>
        internal Visibility VirtualizationDecideVisibility(GanttRowItem gri, Object item)
        {
            if (gri.GanttRow.ShowStatus)
            {
                Visibility vis  = Visibility.Visible;
                if (OnVirtualizeTimeItemCheck != null)
                {
                    OnVirtualizeTimeItemCheckArgs args = new OnVirtualizeTimeItemCheckArgs();
                    args.SuggestedVisibility = vis;
                    args.TimeItemObject = item;
                    args.VisibleAreaStart = DateScaler.StartTime;
                    args.VisibleAreaStop = DateScaler.StopTime;
                    args.GanttRow = gri.GanttRow;
                    OnVirtualizeTimeItemCheck(this, args);
                    vis = args.SuggestedVisibility;
                }

                return vis;
            }
            else
                return Visibility.Collapsed;
        }

        #endregion

        #region AsyncOperations

        /// <summary>
        /// Shown while dispatched updates are pending; placed in the holder grid on its first show.
        /// </summary>
        public FrameworkElement BusyAnimation { get; set; }

        /// <summary>
        /// Only when no dispatched update is pending: it enters now and leaves in a dispatched
        /// task, so the animation shows until the dispatcher runs that task. Registering ten rows
        /// in one go enters once, because the other nine see a count of 1.
        /// </summary>
        void PossibleStartBusyAnimation()
        {
            if (_TimeItemInDispatchUpdate == 0)
            {
                TimeItemInDispatchUpdateEnter();
                GanttRow.PerformTaskDispatched(this,() =>
                {
                    TimeItemInDispatchUpdateLeave();
                });
            }
        }

        /// <summary>
        /// Each enter must be paired with a leave. Only the step from 0 to 1 shows the animation;
        /// nested enters just count.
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
        /// Only the step back to 0 hides the animation; the element stays in the holder grid,
        /// collapsed.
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

        #endregion

        #region interaction mode

        /// <summary>
        /// Holds the enum's default value until one of the Enter methods runs; those methods only
        /// store the mode.
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
                return _interactionMode;
            }
        }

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
        /// The point is read in link layer coordinates; the target is whatever TimeItem is under
        /// it, or null, and the handler decides whether to create a link.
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

        #endregion

        /// <summary>
        /// Lets other classes in this assembly draw short-lived shapes above the time items without
        /// touching the user canvases.
        /// </summary>
        internal Canvas CanvasForTemporaryDrawing { get { return _CanvasForTemporaryDrawing; } }
    }
}
