using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.Storage;
using Windows.Globalization.NumberFormatting;
using Windows.Globalization;
using Windows.ApplicationModel.Resources;
using Windows.ApplicationModel.Resources.Core;
using Windows.UI.ApplicationSettings;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Interop;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Xaml.Data;
using Windows.System;
using Windows.UI.Xaml.Input;
using Windows.UI;

namespace MelriLia.GTP
{
    public  class TimeItem : Windows.UI.Xaml.Controls.Canvas
    {


        #region Start
        /// <summary>
        /// The dependency property for the Start
        /// </summary>   
        public static DependencyProperty StartProperty = DependencyProperty.Register("Start", typeof(DateTime),typeof(TimeItem),new PropertyMetadata(DateTime.MinValue,StartChanged));
        /// <summary>
        /// Gets or sets the Start
        /// </summary>
        public DateTime Start
        {
            get
            {
                return (DateTime)GetValue(StartProperty);
            }
            set
            {
                SetValue(StartProperty, value);
            }
        }
        #endregion // Start

        #region Stop
        /// <summary>
        /// The dependency property for the Stop
        /// </summary>   
        public static DependencyProperty StopProperty = DependencyProperty.Register("Stop", typeof(DateTime), typeof(TimeItem), new PropertyMetadata(DateTime.MaxValue, StopChanged));
        /// <summary>
        /// Gets or sets the Stop
        /// </summary>
        public DateTime Stop
        {
            get
            {
                return (DateTime)GetValue(StopProperty);
            }
            set
            {
                SetValue(StopProperty, value);
            }
        }
        #endregion // Stop

        #region Identity
        /// <summary>
        /// The dependency property for the Identity
        /// </summary>        
        public static DependencyProperty IdentityProperty = DependencyProperty.Register("Identity", typeof(Object), typeof(TimeItem), new PropertyMetadata(null,IdentityChanged));
        /// <summary>
        /// Gets or sets the Identity
        /// </summary>
        public Object Identity
        {
            get
            {
                return GetValue(IdentityProperty);
            }
            set
            {
                SetValue(IdentityProperty, value);
            }
        }
        #endregion // Identity

        #region CollisionGroup
        /// <summary>
        /// The dependency property for the CollsionGroup
        /// </summary>   
        public static DependencyProperty CollisionGroupProperty = DependencyProperty.Register("CollisionGroup", typeof(string), typeof(TimeItem), new PropertyMetadata("", CollisionGroupChanged));
       
        /// <summary>
        /// Gets or sets the CollisionGroup
        /// </summary>
        public string CollisionGroup
        {
            get
            {
                return (string)GetValue(CollisionGroupProperty);
            }
            set
            {
                SetValue(CollisionGroupProperty, value);
            }
        }
        #endregion // CollisionGroup

        #region SubColumn
        /// <summary>
        ///  The dependency property for the SubColumn
        /// </summary>
        public static DependencyProperty SubColumnProperty = DependencyProperty.Register("SubColumn", typeof(double), typeof(TimeItem), new PropertyMetadata(1.0, SubColumnChanged));

        /// <summary>
        /// Gets or sets the SubColumn
        /// </summary>
        public double SubColumn
        {
            get
            {
                return (double)GetValue(SubColumnProperty);

            }
            set
            {
                SetValue(SubColumnProperty, value);


            }
        }

       
        #endregion // SubColumn


        #region DependencyPropertyIntercepts
        private static void SubColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
          
            (d as TimeItem).EnsureGanttRowItemConnection();
         
            (d as TimeItem).NeedPositionUpdate(false);
          
        }

        private static void StartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItem).EnsureGanttRowItemConnection();

            (d as TimeItem).NeedPositionUpdate(false);
            // Changing the times can change overlaps, so the row's collision data is marked stale.
            if ((d as TimeItem).GanttRow != null)
                (d as TimeItem).GanttRow.CollisionDetectOutOfDate();
         
        }

        private static void StopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItem).EnsureGanttRowItemConnection();

            (d as TimeItem).NeedPositionUpdate(false);
            if ((d as TimeItem).GanttRow != null)
                (d as TimeItem).GanttRow.CollisionDetectOutOfDate();
           
        }

        private bool _insidecanvasmove;
        private static void IdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Changes of Identity during a move between canvases come from the DataContext being
            // cleared and set again, and must not be reported as real identity changes.
            if ((d as TimeItem)._insidecanvasmove) return;
            (d as TimeItem).EnsureGanttRowItemConnection();
            (d as TimeItem).UpdateIdentity(e.OldValue, e.NewValue);
        }

        private static void CollisionGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A bar removed from its row no longer reports collision group changes.
            if ((d as TimeItem)._iscleanedforfree) return;
            (d as TimeItem).EnsureGanttRowItemConnection();
            if ((d as TimeItem).GanttRow != null) (d as TimeItem).GanttRow.CollisionDetectOutOfDate();
        }

        /// <summary>
        /// Override to handle updates to Identity.  
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected virtual void UpdateIdentity(Object oldValue, Object newValue)
        {

            if (this._li != null && this._li.GanttRow != null && this._li.GanttRow.OwningGanttRef!=null)
            {
                this._li.GanttRow.OwningGanttRef.UpdateIdentityOfTimeItem(this, oldValue, newValue);
            }
        }


        #endregion //DependencyPropertyIntercepts

        #region Fixed Width
        /// <summary>
        /// Marker for  time item uses fixedWidth
        /// </summary>
        public bool FixedWidthUse { get; set; }
        /// <summary>
        /// If time item uses fixedwidth, contains value for fixedwidth
        /// </summary>
        public double FixedWidth { get; set; }
        #endregion


       
    
        /// <summary>
        /// Forces to update of the render position of the time item on its GanttRow
        /// </summary>
        public virtual void UpdatePosition()
        {
            UpdatePosition(new Point() , new Point());
        }

        
        internal void NeedPositionUpdate(bool fromwithinArrangeLoop)
        {
                  
            // Inside the arrange loop the update is queued at once, since a further invalidation
            // would not be seen until the next pass.
            if (fromwithinArrangeLoop)
            {
                    UpdatePosition();
            }
            else
            {
                // Only the first request between passes invalidates the measure; later ones are
                // merged until ResetPendingUpdates or the position pass clears the flag. Without
                // an item host nothing can be laid out, so nothing is requested.
                if (!NeedsPositionUpdate && _li != null)
                {
                    NeedsPositionUpdate = true;

                    
                    _li.InvalidateMeasure();
                }
            }
        }

        internal void ResetPendingUpdates()
        {
            NeedsPositionUpdate = false;
        }

        internal bool NeedsPositionUpdate;
        long _dsgen;
        DateTime _lastStart;
        DateTime _lastStop;
        double _lastSubColumn;
        double _lastGRLength;
        RowScreenStatus _lastRowScreenStatus;
        Point _movediffstart;
        Point _movediffstop;
        internal FrameworkElement _cp;
        private GanttRowItem _li;
        private TranslateTransform _translateTransform;
        private List<TimeItemLinkItem> _linksTo;
        private List<TimeItemLinkItem> _linksFrom;
        private List<ConflictArea> conflictAreas;

        public TimeItem()
        {
            _linksTo = new List<TimeItemLinkItem>();
            _linksFrom = new List<TimeItemLinkItem>();
            conflictAreas = new List<ConflictArea>();
            // The starting offset is far outside the row, so the item is not drawn at the origin
            // before its first layout pass.
            _translateTransform = new TranslateTransform() { X = -1000, Y = -1000 };
            PointerPressed += TimeItem_PointerPressed;
            PointerMoved += TimeItem_PointerMoved;
            PointerReleased += TimeItem_PointerReleased;
        }

        /// <summary>
        /// Forces to update of the render position of the time item on its GanttRow with an expected screen relational diff.
        /// The screen diff point values is interpreted according to the orientation of the gantt row. In a x oriented gantt row the x value is considered,
        /// in a y gantt row the y-values are applied.
        /// </summary>
        /// <param name="movediffstart">diff value for time item start position</param>
        /// <param name="movediffstop">diff value for time item stop position</param>
        public virtual void UpdatePosition(Point movediffstart, Point movediffstop)
        {
            
            // The row's change handler may shrink, alter or veto the time shift that the drag
            // offsets stand for, so the offsets are adjusted before they are stored for the next
            // layout pass.
            ManageOnTimeChangeEventWhileMoving(ref movediffstart, ref movediffstop);
            _movediffstart = movediffstart;
            _movediffstop = movediffstop;

            // The actual layout work runs later in UpdatePositionAsync, when the row handles its
            // position update list; the offsets are stored here for that pass.
            if (this._li != null)
                this._li.GanttRow.AddToPositionUpdateListIfNotThere(this);
            
        }

        private void ManageOnTimeChangeEventWhileMoving(ref Point movediffstart, ref Point movediffstop)
        {

            // The start offset wins when both are set, since a whole-bar move sets both to the
            // same value.
            Point relevantvalue = new Point();

            if (movediffstart.X != 0 || movediffstart.Y != 0)
                relevantvalue = movediffstart;
            else if (movediffstop.X != 0 || movediffstop.Y != 0)
                relevantvalue = movediffstop;

            TimeSpan timediff = TimeSpan.Zero;


            if (relevantvalue.X != 0 || relevantvalue.Y != 0)
            
                timediff = GetTimeDiffFromPointDiff(GanttRow, relevantvalue);

            // Only a non-zero time shift is offered to the row's change handler; a plain repaint
            // without a drag raises no event.
            if (timediff != TimeSpan.Zero)
            {
                this.GanttRow.RaiseOnTimeItemChangeEvent(this, ref timediff);

                // The handler vetoed the move by setting the shift to zero, so both offsets are
                // dropped and the bar stays where its times place it.
                if (timediff == TimeSpan.Zero)
                {
                    //forget that values
                    movediffstart = new Point();
                    movediffstop = new Point();
                }
                else
                {
                    // The accepted shift is turned back into pixels from Start, so it snaps to
                    // what the handler allowed. For example, if a 37 pixel drag was rounded by the
                    // handler to one hour and the scaler shows 30 pixels per hour, both non-zero
                    // offsets become 30.
                    double diff;
                    // Only the axis that carries time is rewritten: X in a horizontal row, Y in
                    // schedule mode. The other axis keeps the raw drag offset, which later decides
                    // whether the bar is shown in the move canvas.
                    if (!this.GanttRow.EffectiveDateScaler.ScheduleMode)
                    {
                        diff = this.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start + timediff) - this.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start);
                        if (movediffstart.X != 0)
                            movediffstart.X = diff;
                        if (movediffstop.X != 0)
                            movediffstop.X = diff;
                    }
                    else
                    {
                        diff = this.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start + timediff) - this.GanttRow.EffectiveDateScaler.TimeToPixel(this.Start);
                        if (movediffstart.Y != 0)
                            movediffstart.Y = diff;
                        if (movediffstop.Y != 0)
                            movediffstop.Y = diff;

                    }

                    
                }
            }

        }

        internal virtual void UpdatePositionAsync()
        {
            if (this._li != null && this._li.GanttRow != null && this._li.GanttRow.EffectiveDateScaler != null)
            {
                DateScaler ds = this._li.GanttRow.EffectiveDateScaler;

                double grlength = this._li.GanttRow.Width;
                if (ds.ScheduleMode)
                    grlength = this._li.GanttRow.Height;

                // The cached state is only trusted when no drag offset is pending and nothing that
                // feeds the layout has changed since the last pass: scaler generation, start,
                // stop, sub column, row length and row visibility. NaN never equals NaN, so an
                // unset row length is compared by checking both sides for NaN.
                if (_movediffstart.X == 0 && _movediffstart.Y == 0
                    && _movediffstop.X == 0 && _movediffstop.Y == 0
                    && ds.Datescalergeneration == _dsgen
                    && Start == _lastStart
                    && Stop == _lastStop
                    && SubColumn == _lastSubColumn
                    && (grlength == _lastGRLength || (double.IsNaN(grlength) && double.IsNaN(_lastGRLength)))
                    && _lastRowScreenStatus == this.GanttRow.RowvisibleOnLastArrange)
                {
                    //Nothing of interest to the timeitem is changed, and the positions seems valid
                    //thus update link positions if needed
                    NotifyDeferedLinkUpdates();
                    return;
                }

                // The row length is read again rather than copying grlength; both come from the
                // same Width or Height depending on schedule mode.
                _lastGRLength = this._li.GanttRow.Width;
                if (ds.ScheduleMode)
                    _lastGRLength = this._li.GanttRow.Height;

                _dsgen = ds.Datescalergeneration;
                _lastStart =Start;
                _lastStop = Stop;
                _lastSubColumn = SubColumn;
                _lastRowScreenStatus = this.GanttRow.RowvisibleOnLastArrange; 


                // Positions are in row pixels along the time axis. For example, if Start maps to
                // 100 and Stop to 250 and the stop edge is being dragged by 20, the bar spans 100
                // to 270 and is 170 long.
                double startpos = ds.TimeToPixel(Start);

                double stoppos = ds.TimeToPixel(Stop);

                if (!ds.ScheduleMode)
                {
                    stoppos += _movediffstop.X;
                    startpos += _movediffstart.X;

                }
                else
                {
                    stoppos += _movediffstop.Y;
                    startpos += _movediffstart.Y;

                }


                double timelength = stoppos - startpos;


                // A fixed width bar is centred on Start and Stop is ignored. For example, with
                // Start at 100 and FixedWidth 40 the bar spans 80 to 120.
                if (FixedWidthUse && FixedWidth > 0)
                {

                    timelength = FixedWidth;
                    startpos -= FixedWidth / 2;
                    stoppos = startpos + FixedWidth;
                    
                }


                // A stop before the start gives a negative length; the bar is left as it was.
                // NeedsPositionUpdate is cleared, so a later NeedPositionUpdate(false) requests
                // another measure.
                if (timelength < 0)
                {
                    NeedsPositionUpdate = false;
                    return;
                }

                double elementWidth;
                double elementHeight;
                
                if (!ds.ScheduleMode)
                {
                    elementWidth = timelength;
                    elementHeight = this.Height;
                }
                else
                {
                    elementHeight = timelength;
                    elementWidth = this.Width;
                }

                // The item host also carries the content presenter's margins, so the host size is
                // the bar size plus the margins on both sides.
                double presenterWidth = elementWidth + _cp.Margin.Left + _cp.Margin.Right;
                double presenterHeight = elementHeight + _cp.Margin.Top + _cp.Margin.Bottom;
                // A bar outside the visible range, or on a row that was not on screen in the last
                // arrange, is shrunk to zero so it takes no layout room.
                bool onScreen = ShouldOrWillBeOnScreen(ds, startpos, stoppos) && this.GanttRow.RowvisibleOnLastArrange == RowScreenStatus.onscreen ;
                if (!onScreen)
                {
                    presenterWidth = 0;
                    presenterHeight = 0;
                }
                bool mustupdatetimeitemsize = false;
                // A size change within a thousandth is ignored, and a real change is applied only
                // if it exceeds half a pixel or the host size is still unset (NaN). This keeps
                // sub-pixel rounding from causing endless resize passes.
                if (NotEq(presenterWidth, _li.Width) || NotEq(presenterHeight, _li.Height))
                {
                    if (double.IsNaN(_li.Width) || double.IsNaN(_li.Height) || Math.Abs(presenterWidth-_li.Width) > .5 || Math.Abs(presenterHeight - _li.Height) > .5)
                    {
                        mustupdatetimeitemsize = true;
                        UpdateTISize(elementWidth, elementHeight,presenterWidth, presenterHeight);
                       
                    }
                }


                // The transform is updated when the size changed or the bar is visible, so bars
                // that stay off screen skip the move.
                if (mustupdatetimeitemsize || onScreen)
                {
                    UpdateTIPosition(ref _movediffstart, ref _movediffstop, ds, startpos);
                }

                // Links are told about every recomputed position, even when the bar is off screen,
                // because a link may still end on a visible bar.
                NotifyLinks();
            }

            // Cleared even when there is no row or scaler, so a detached bar does not keep asking
            // for measure passes.
            NeedsPositionUpdate = false;
        }

        private void UpdateTIPosition(ref Point movediffstart, ref Point movediffstop, DateScaler ds, double startpos)
        {
            if (!ds.ScheduleMode)
            {
                // The margin is subtracted because the transform moves the item host, whose
                // content starts after its left margin.
                _translateTransform.X = startpos - _cp.Margin.Left;
                // Equal non-zero offsets across the time axis mean the whole bar is being dragged
                // to another row, so it is lifted into the move canvas to be drawn outside the
                // row's clipping.
                if (movediffstop.Y != 0 && movediffstop.Y == movediffstart.Y)
                {
                    this._li.MoveToMoveCanvas();
                    // SubColumn is used as a pixel offset across the row.
                    _translateTransform.Y = movediffstart.Y + SubColumn;
                }
                else
                    _translateTransform.Y = SubColumn;
            }
            else
            {
                _translateTransform.Y = startpos - _cp.Margin.Top;
                if (movediffstop.X != 0 && movediffstop.X == movediffstart.X)
                {
                    this._li.MoveToMoveCanvas();
                    _translateTransform.X = movediffstart.X + SubColumn;
                }
                else
                    _translateTransform.X = SubColumn;
            }
        }

        private void UpdateTISize(double w, double h, double dw, double dh)
        {
            // Sizes beyond plus or minus 20000 pixels are not applied to the host.
            if (!(double.IsInfinity(dw)) && NotRidicolous(dw) )
                 _li.Width = dw;
            if (!(double.IsInfinity(dh)) && NotRidicolous(dh))
                _li.Height = dh;
                  
            if (UserDrawn)
            {
                bool widthSet = false;
                bool heightSet = false;
                if (!double.IsInfinity(w) &&  NotRidicolous(w) )
                {
                    widthSet = true;
                    this.Width = w;
                }
                if (!double.IsInfinity(h) && NotRidicolous(h) )
                {
                    heightSet = true;
                    this.Height = h;
                }

                // The user draw callback runs only when both sides got a usable size.
                if (widthSet && heightSet)
                    _li.GanttRow.UserDrawTimeItem(this);
            }
            else
            {
                // When a sized element is named, it takes the bar size and the host keeps its own
                // layout; otherwise the bar itself is sized.
                FrameworkElement sizedElement=EnsureTimeItemSizedFE();
                if (sizedElement != null)
                {
                    if (!double.IsInfinity(w))
                        sizedElement.Width = w;
                    if (!double.IsInfinity(h))
                        sizedElement.Height = h;

                }
                else
                {

                    if (!double.IsInfinity(w))
                        this.Width = w;
                    if (!double.IsInfinity(h))
                        this.Height = h;
                }
            }
        }

        private bool NotRidicolous(double d)
        {
            return d < 20000 && d > -20000;
        }

        private bool ShouldOrWillBeOnScreen(DateScaler ds, double startpos, double stoppos)
        {

            double limit;

            if (ds.ScheduleMode)
            {
                if (_li.GanttRow.Height.Equals(double.NaN))
                    limit = this._li.GanttRow.ActualHeight;
                else
                    limit = this._li.GanttRow.Height;

            }
            else
            {
                if (_li.GanttRow.Width.Equals(double.NaN))
                    limit = this._li.GanttRow.ActualWidth;
                else
                    limit = this._li.GanttRow.Width;

            }

            // The bar is on screen if its computed span overlaps the range from 0 to the row
            // length; NaN row sizes fall back to the actual size.
            if (startpos < limit && stoppos > 0)
            {
                return true;
            }

            // Otherwise the span where the bar is drawn now is checked, so a bar leaving the view
            // is still laid out once more and its old image is moved away.
            double starttrans, stoptrans;

            if (ds.ScheduleMode)
            {
                starttrans = _translateTransform.Y;
                if (_li.Height.Equals(double.NaN))
                    stoptrans = starttrans;
                else
                    stoptrans = starttrans + _li.Height;

            }
            else
            {
                starttrans = _translateTransform.X;
                if (_li.Width.Equals(double.NaN))
                    stoptrans = starttrans;
                else
                    stoptrans = starttrans + _li.Width;

            }

            if (starttrans < limit && stoptrans > 0)
            {
                return true;
            }

            return false;

        }

        private bool NotEq(double p, Double timelength)
        {
            // NaN never compares equal, so an unset size always counts as a change.
            if (double.IsNaN(p) || double.IsNaN(timelength))
                return true;
            return Math.Abs(p - timelength) > .001;
        }

        private double GetNonTimeStretch()
        {
            if (!_li.GanttRow.EffectiveDateScaler.ScheduleMode)
            {
                    return this.Height;
            }
            else
            {
                    return this.Width;
            }

        }

        /// <summary>
        /// <para>Override this to handle the described functionality</para>
        /// <para>If a TimeItemSizedFrameworkElementName is set, attempts to locate it and report back its FrameworkElement</para>
        /// <para>If not found returns null</para> 
        /// <para>The aggregate of DesiredSize.(Width|Height) of the TimeItem is the sum of it's visible components.  
        /// This method finds someone that serves as size determinator for routines that need to do their own sizing</para>
        /// </summary>
        /// <returns></returns>
        protected virtual FrameworkElement EnsureTimeItemSizedFE()
        {

            // The lookup result is cached; setting TimeItemSizedFrameworkElementName clears the
            // cache so the next call searches again. A null or empty name never searches.
            if (_timeItemSizedFrameworkElement == null && this.TimeItemSizedFrameworkElementName != null && this.TimeItemSizedFrameworkElementName!="")
            {
                _timeItemSizedFrameworkElement = FindNameThatWorks(this.TimeItemSizedFrameworkElementName);
            }
            return _timeItemSizedFrameworkElement;
          

        }

        /// <summary>
        /// Locate a named element in the Visual Tree below this time item.
        /// </summary>
        /// <param name="TimeItemSizedFrameworkElementName"></param>
        /// <returns></returns>
        protected virtual FrameworkElement FindNameThatWorks(string TimeItemSizedFrameworkElementName)
        {
            return  FindNameThatWorksContext(this, TimeItemSizedFrameworkElementName);
        }


        /// <summary>
        /// Depth-first search through the visual tree below dp; the first element in tree order
        /// with a matching Name wins, and this element itself is not checked.
        /// </summary>
        protected virtual FrameworkElement FindNameThatWorksContext(DependencyObject dp, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(dp);
            
            for (int i = 0; i < count; i++)
            {
                DependencyObject dc = VisualTreeHelper.GetChild(dp, i);
                if (dc is FrameworkElement && (dc as FrameworkElement).Name == name)
                    return dc as FrameworkElement;

                FrameworkElement fe = FindNameThatWorksContext(dc, name);
                if (fe != null)
                    return fe;
            }
            return null;
        }

        /// <summary>
        /// Gets or sets where in UserDrawn
        /// </summary>
        public bool UserDrawn { get; set; }
        /// <summary>
        /// Gets the associated Gantt item.
        /// </summary>
        public GanttRowItem GanttRowItem
        {
            get { return _li; }
        }

        /// <summary>
        /// Gets the associated Gantt Row.
        /// </summary>
        public GanttRow GanttRow
        {
            get
            {
                if (_li == null)
                    return null;
                return _li.GanttRow;
            }
        }


        internal bool _iscleanedforfree;

        /// <summary>
        /// Has to be called if a time item somehow gets disconnected from the GanttRow
        /// </summary>
        public virtual void EnsureGanttRowItemConnection()
        {
            // Runs only once per connection and never after CleanForFree, so a bar being removed
            // is not linked to a host again.
            if (_li == null && !_iscleanedforfree)
            {

                // The direct parent is kept as _cp because its margins are added to the host size
                // and subtracted from the transform.
                _cp= VisualTreeHelper.GetParent(this) as FrameworkElement;

                DependencyObject obj = null;
                if (_cp != null)
                {
                    obj = VisualTreeHelper.GetParent(_cp);
                    // The tree above the presenter is walked until the first GanttRowItem; if none
                    // is found the bar stays unconnected and the call can be repeated later.
                    while (!(obj is GanttRowItem) && obj != null)
                        obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj is GanttRowItem)
                {
                    _li = obj as GanttRowItem;
                    _li.SetTimeItem(this);
                    // The transform is moved from the bar to its host, so dragging and placing
                    // move the whole host with the presenter.
                    _li.RenderTransform = _translateTransform;
                    this.RenderTransform = null;
                }
            }
        }




        #region CaptureMouse Surrogate
        /// <summary>
        /// Boolean inidcation if the mouse is captured by this item
        /// </summary>
        public bool IsMouseCaptured
        {
            get { return this.PointerCaptures.Count() > 0; }
        }
        #endregion
        private void TimeItem_PointerPressed(object sender, PointerRoutedEventArgs e)
        {

            bool handled = e.Handled;
            _li.GanttRow.HandleMouseDown(this, e.GetCurrentPoint(_li.GanttRow).Position, e.GetCurrentPoint(this).Position, ref handled);
            e.Handled = handled;
            // The pointer is captured only when the row has started a move or resize, so later
            // move and release events keep arriving here even when the pointer leaves the bar.
            if (_li.GanttRow.MoveState != MoveState.none)
            {
                this.CapturePointer(e.Pointer);
            }
        }

        private void TimeItem_PointerMoved(object sender, PointerRoutedEventArgs e)
        {

            bool handled;
            _li.GanttRow.HandleMouseMove(this, e.GetCurrentPoint(_li.GanttRow).Position, e.GetCurrentPoint(this).Position, false, out handled, false);
            if (_li.GanttRow.MoveState != MoveState.none)
            {
                this.CapturePointer(e.Pointer);
            }
   
        }

        private void TimeItem_PointerReleased(object sender, PointerRoutedEventArgs e)
        {

            _li.GanttRow.HandleMouseUp(this, e.GetCurrentPoint(_li.GanttRow).Position, false);
            // All captures are released so another element can receive the pointer after a drag.
            this.ReleasePointerCaptures();
        }

        /// <summary>
        /// Gets the normal parent that contains the time item
        /// </summary>
        public virtual Panel NormalParent { get; set; }

        /// <summary>
        /// Gets the content presenter that contains the time item
        /// </summary>
        public virtual ContentPresenter ContentPresenter
        {
            get { return VisualTreeHelper.GetParent(this) as ContentPresenter; }
        }




        /// <summary>
        /// Gets the TimeItemSizedFramework, if not set tries to locate it by the name in TimeItemSizedFrameworkElementName property.
        /// </summary>
        public FrameworkElement TimeItemSizedFrameworkElement
        {
            get
            {


                EnsureTimeItemSizedFE();
                return _timeItemSizedFrameworkElement;
            }
        }

        private FrameworkElement _timeItemSizedFrameworkElement;
        /// <summary>
        /// Normally assigned from Xaml data template. When set, the specified element is located in the visual tree
        /// and is "sized" during timeitem updates.
        /// </summary>
        public string TimeItemSizedFrameworkElementName { get { return _timeItemSizedFrameworkElementName; } set { _timeItemSizedFrameworkElement = null; _timeItemSizedFrameworkElementName = value; _dsgen = _dsgen - 1; if (_li != null) _li.Width = double.NaN; NeedPositionUpdate(false); } }
        private string _timeItemSizedFrameworkElementName;

        /// <summary>
        /// When an time item is removed  from a gantt row, do this to base class to refelect this action.
        /// </summary>
        public virtual void CleanForFree()
        {
            // The connection is dropped first and the flag set before the presenter is taken out
            // of its panel, so property changes raised while detaching do not reconnect the bar.
            _li = null;
            _iscleanedforfree = true;
            ContentPresenter cp = this.ContentPresenter;
            Panel parentPanel = VisualTreeHelper.GetParent(cp) as Panel;
            if (parentPanel != null)
                parentPanel.Children.Remove(cp);
            _timeItemSizedFrameworkElement = null;
            // Clearing the DataContext releases the bindings to the data item.
            this.DataContext = null;


        }

        /// <summary>
        /// Checks if the point is where the west arrow is on the timeitem.
        /// </summary>
        /// <param name="posinTI"></param>
        /// <returns></returns>
        public virtual bool PointInResizeWArea(Point posinTI)
        {
            if (!this.AllowResizeWest)
                return false;

            if (null == this._li.GanttRow.EffectiveDateScaler)
                return false;

            if (this._li.GanttRow.EffectiveDateScaler.ScheduleMode)
            {
                // The west handle is the first 5 pixels along the time axis.
                return posinTI.Y < 5;
            }
            else
            {
                return posinTI.X < 5;
            }

        }

        #region AllowMove
        /// <summary>
        /// The dependency property for the <see cref="AllowMove"/>
        /// </summary>    
        public static DependencyProperty AllowMoveProperty = DependencyProperty.Register("AllowMove", typeof(bool), typeof(TimeItem), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowMove.
        /// </summary>
        public bool AllowMove
        {
            get
            {
                return (bool)GetValue(AllowMoveProperty);
            }
            set
            {
                SetValue(AllowMoveProperty, value);


            }
        }
        #endregion

        #region AllowResizeEast
        /// <summary>
        /// The dependency property for the <see cref="AllowResizeEast"/>
        /// </summary>    
        public static DependencyProperty AllowResizeEastProperty = DependencyProperty.Register("AllowResizeEast", typeof(bool), typeof(TimeItem), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowResizeEast.
        /// </summary>
        public bool AllowResizeEast
        {
            get
            {
                return (bool)GetValue(AllowResizeEastProperty);
            }
            set
            {
                SetValue(AllowResizeEastProperty, value);

            }
        }
        #endregion

        #region AllowResizeWest
        /// <summary>
        /// The dependency property for the <see cref="AllowResizeWest"/>
        /// </summary>    
        public static DependencyProperty AllowResizeWestProperty = DependencyProperty.Register("AllowResizeWest", typeof(bool), typeof(TimeItem), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowResizeWest.
        /// </summary>
        public bool AllowResizeWest
        {
            get
            {
                return (bool)GetValue(AllowResizeWestProperty);
            }
            set
            {
                SetValue(AllowResizeWestProperty, value);

            }
        }
        #endregion
        /// <summary>
        /// Checks if the point is where the east arrow is on the timeitem.
        /// </summary>
        /// <param name="posinTI"></param>
        /// <returns></returns>
        public virtual bool PointInResizeEArea(Point posinTI)
        {
           

            if (!this.AllowResizeEast)
                return false;


            if (_li.GanttRow.EffectiveDateScaler.ScheduleMode)
            {
                // The east handle is the last 5 pixels of the sized element along the time axis.
                return posinTI.Y > (this.EffectiveTimeItemSizedElement.Height - 5);
            }
            else
            {
                return posinTI.X > (this.EffectiveTimeItemSizedElement.Width - 5);
            }
        }
        /// <summary>
        /// Calculates time difference from a pixel difference in the context of a corresponding gantt row.
        /// </summary>
        /// <param name="applyRowContext"></param>
        /// <param name="diff"></param>
        /// <returns></returns>
        public TimeSpan GetTimeDiffFromPointDiff(GanttRow applyRowContext, Point diff)
        {
            

            // The pixel offset is applied at Start's own position, so scalers that are not linear
            // in time still give the correct shift. For example, with 30 pixels per hour, a 15
            // pixel drag gives a 30 minute shift.
            TimeSpan td;
            if (!applyRowContext.EffectiveDateScaler.ScheduleMode)
                td = applyRowContext.EffectiveDateScaler.PixelToTime(applyRowContext.EffectiveDateScaler.TimeToPixel(Start) + diff.X) - Start;
            else
                td = applyRowContext.EffectiveDateScaler.PixelToTime(applyRowContext.EffectiveDateScaler.TimeToPixel(Start) + diff.Y) - Start;

            return td;
        }
        /// <summary>
        /// Modifies the time item start and stop property to honor an actual change of either.
        /// </summary>
        /// <param name="applyRowContext"></param>
        /// <param name="diff"></param>
        public virtual void ApplyStartAndStopChange(GanttRow applyRowContext, Point diff)
        {


            if (_li == null)
                return;

            //Apply POINT DIFF

            DateTime ostart = Start;
            DateTime ostop = Stop;
            try
            {

                TimeSpan td = GetTimeDiffFromPointDiff(applyRowContext,  diff);


                // The row's handler may change or veto the shift before it is applied to both
                // times, so the duration stays the same.
                applyRowContext.RaiseOnTimeItemChangeEvent(this, ref td);



                Start = Start + td;
                Stop = Stop + td;
            }
            catch
            {
                //Roll back in case of an exception
                this.Start = ostart;
                this.Stop = ostop;
            }


            // _li is checked again because setting the times can run property change code.
            if (_li != null)
                _li.MoveBackToNormalParent();
            EnsurePositionUpdate();
          

        }

        /// <summary>
        /// Invalidates the DateScaler generation seen last and forces a position recompute.
        /// </summary>
        private void EnsurePositionUpdate()
        {
            // Lowering the remembered generation makes it differ from the scaler's current
            // generation, so the next position pass cannot take the early exit even when the times
            // look unchanged.
            _dsgen--;

            // Passing true lays the bar out now instead of waiting for the next measure pass.
            this.NeedPositionUpdate(true);
        }

        /// <summary>
        /// Applies a change to the stop property which honors the pixel diff value based on the corresponding gantt row context
        /// </summary>
        /// <param name="diff"></param>
        public virtual void ApplyStopChange(Point diff)
        {
            // The shift is measured at Stop's pixel position, so only the stop edge moves.
            TimeSpan td;
            if (!_li.GanttRow.EffectiveDateScaler.ScheduleMode)

                td = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Stop) + diff.X) - Stop;
            else

                td = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Stop) + diff.Y) - Stop;
            this.GanttRow.RaiseOnTimeItemChangeEvent(this, ref td);

            Stop = Stop + td;

            EnsurePositionUpdate();

        }
        /// <summary>
        /// Applies a change to the start property which honors the pixel diff value based on the corresponding gantt row context
        /// </summary>
        /// <param name="diff"></param>
        public virtual void ApplyStartChange(Point diff)
        {
            
            // The shift is measured at Start's pixel position, so only the start edge moves.
            TimeSpan td;
            if (!_li.GanttRow.EffectiveDateScaler.ScheduleMode)
                td = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Start) + diff.X) - Start;
            else
                td = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Start) + diff.Y) - Start;
            this.GanttRow.RaiseOnTimeItemChangeEvent(this, ref td);
            Start = Start + td;


            EnsurePositionUpdate();

        }

        /// <summary>
        /// Moves the time item from its normal parent into a move canvas
        /// </summary>
        /// <param name="unclipedcanvasformove"></param>
        public virtual void SetToMoveCanvas(Canvas unclipedcanvasformove)
        {
              // The flag blocks identity change reports while the presenter is moved between
              // panels.
              _insidecanvasmove = true;
                  
            try
            {

                FrameworkElement moveable;
                Panel moveparent;
                GetMovableAndParent(out moveable, out moveparent);

                moveparent.Children.Remove(moveable);
                // The panel the bar was taken from is kept so SetToNormalCanvas can put it back.
                NormalParent = moveparent;

                unclipedcanvasformove.Children.Add(moveable);
                // In the move canvas the moved element carries the transform, so the bar stays at
                // the same place on screen.
                moveable.RenderTransform = _translateTransform;
            }

            finally
            {
                _insidecanvasmove = false;
            }

        }


        /// <summary>
        /// Walks up from the content presenter to the nearest Panel; moveable is the child of that
        /// panel that holds the bar, so it can be taken out and put back as one piece.
        /// </summary>
        internal void GetMovableAndParent(out FrameworkElement moveable, out Panel moveparent)
        {
            moveable = ContentPresenter;
            DependencyObject currentparent = VisualTreeHelper.GetParent(moveable);
            while (!(currentparent is Panel))
            {
                moveable = currentparent as FrameworkElement;
                currentparent = VisualTreeHelper.GetParent(currentparent);
            }
            moveparent = currentparent as Panel;
        }

        /// <summary>
        /// puts the time item back from the move canvas to its normal parent.
        /// </summary>
        /// <param name="unclipedcanvasformove"></param>
        public virtual void SetToNormalCanvas(Canvas unclipedcanvasformove)
        {
            
            _insidecanvasmove = true;
            try
            {
                
                    FrameworkElement moveable;
                    Panel moveparent;
                    GetMovableAndParent(out moveable, out moveparent);

                    // The DataContext is kept aside and cleared during the move, then set again
                    // once the element is back in its normal panel.
                    object dc = this.DataContext;
                    this.DataContext = null;
                    unclipedcanvasformove.Children.Remove(moveable);

                    NormalParent.Children.Add(moveable);
                    // Back in the normal panel the transform is taken off the moved element, so
                    // position comes from the host transform again.
                    moveable.RenderTransform = null;

                    this.GanttRowItem.TimeItem.DataContext = dc;
                
            }
            finally
            {
                  _insidecanvasmove = false;
            }
        }

        /// <summary>
        /// Gets the transland transform of this item
        /// </summary>
        public Point Point
        {
            get { return new Point(_translateTransform.X, _translateTransform.Y);}
        }

        /// <summary>
        /// DOES NOT INCLUDE border of timeitem and border of content presenter
        /// </summary>
        /// <returns></returns>
        public virtual Point GetMiddlePoint()
        {
            // The middle is relative to the sized element's own top left corner and uses its
            // actual rendered size.
            Point p = new Point();

            if (EffectiveTimeItemSizedElement != null)
            {
                p.X += this.EffectiveTimeItemSizedElement.ActualWidth / 2;
                p.Y += this.EffectiveTimeItemSizedElement.ActualHeight / 2;
            }
            return p;
        }

        

        /// <summary>
        /// Gets either this or the timeItemSizedFrameworkElement if exists
        /// </summary>
        public FrameworkElement EffectiveTimeItemSizedElement
        {
            get
            {
                if (_timeItemSizedFrameworkElement != null)
                    return _timeItemSizedFrameworkElement;
                else
                    return this;
            }
        }

       



        /// <summary>
        /// Removes the link from the list for its direction; isto chooses between links to this bar
        /// and links from it.
        /// </summary>
        internal void LinkUnConnect(bool isto, TimeItemLinkItem til)
        {
            if (isto)
            {
                _linksTo.Remove(til);
            }
            else
            {
                _linksFrom.Remove(til);
            }
        }

        /// <summary>
        /// Use this method to connect a link to a timeitem after the link has already rendered (eg from a databound mode)
        /// </summary>
        /// <param name="isto"></param>
        /// <param name="til"></param>
        public virtual void LinkConnect(bool isto, TimeItemLinkItem til)
        {
            if (isto)
            {
                _linksTo.Add(til);
            }
            else
            {
                _linksFrom.Add(til);
            }
        }

        /// <summary>
        /// Drives Invalidate on all links. Unless neccessary, use UpdatePosition instead.
        /// </summary>
        public virtual void NotifyLinks()
        {
            foreach (TimeItemLinkItem tili in this._linksTo)
            {
                tili.TimeItemMoved_Invalidate();
                
            }
            foreach (TimeItemLinkItem tili in this._linksFrom)
            {
                tili.TimeItemMoved_Invalidate();
            }
        }

        /// <summary>
        /// Links that are already invalid get a new arrange pass when the bar itself did not move.
        /// </summary>
        internal virtual void NotifyDeferedLinkUpdates()
        {
            foreach (TimeItemLinkItem tili in this._linksTo)
            {
                if (tili.IsInvalid)
                    tili.InvalidateArrange();
            }
            foreach (TimeItemLinkItem tili in this._linksFrom)
            {
                if (tili.IsInvalid)
                    tili.InvalidateArrange();
            }

        }

        /// <summary>
        /// Rect around active area. If there is a specificc TIunitelement specfied, only that elements actual width
        /// and height is taken into account.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool IsPointOverActiveArea(Point p)
        {
            return new Rect(new Point(0, 0), new Point(this.EffectiveTimeItemSizedElement.ActualWidth, this.EffectiveTimeItemSizedElement.ActualHeight)).Contains(p);
        }




        

        #region ConflictAreas
        /// <summary>
        /// enumerator of conflit areas within the time item. 
        /// </summary>
        public List<ConflictArea> ConflictAreas { get { return conflictAreas; } }
        /// <summary>
        /// Checks if the time item has a conflict area specified for the other place to its coordinates.
        /// </summary>
        /// <param name="ti"></param>
        /// <returns></returns>
        public ConflictArea CheckConflictForTimeItem(TimeItem ti)
        {
            if (conflictAreas != null)
            {


                // The list is walked from the end; the last area entered for the other bar is
                // returned, and null when there is none.
                for (var i = ConflictAreas.Count - 1; i >= 0; i--)
                {
                    var ca = ConflictAreas[i];
                    if (ca != null )
                    {
                        if (ca.ConflictingTimeItem == ti)
                        {
                            return ca;

                        }

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each collision note updates the existing area for the other bar or adds a new one. All
        /// touched areas get the same time stamp, so areas not renewed in this pass can be dropped
        /// by DropAllConflictAreasNonEqualToTimeStamp.
        /// </summary>
        internal void UpdateConflictAreas(List<CollisionNote> aCollisionNotes, DateTime timestampForConflictAreas)
        {
          

            for (int i = 0; i < aCollisionNotes.Count; i++)
            {
                ConflictAreaUpdateKind updatekind = ConflictAreaUpdateKind.update;
                var note = aCollisionNotes[i];
                var conflictArea = CheckConflictForTimeItem(note.InCollision.Reference);
                if (conflictArea == null)
                {
                    conflictArea = new ConflictArea();
                    conflictArea.OwningTimeItem = this;
                    conflictArea.ConflictingTimeItem = note.InCollision.Reference;
                    conflictAreas.Add(conflictArea);
                    updatekind = ConflictAreaUpdateKind.add;
                }

                conflictArea.ConflictDepth = note.ConflictDepth;
                conflictArea.Start = note.OverlapStarts;
                conflictArea.Stop = note.OverlapStops;
                conflictArea.TimeStamp = timestampForConflictAreas;
                if (this.GanttRow != null && this.GanttRow.OwningGanttRef != null)
                {
                    this.GanttRow.OwningGanttRef.HandleOnConflictArea_Update(conflictArea, updatekind);
                }

            }
        }

        /// <summary>
        /// The list is walked backwards because entries are removed while it is read. The owning
        /// chart is told about each removal before the area is freed.
        /// </summary>
        internal void DropAllConflictAreasNonEqualToTimeStamp(DateTime timestampForConflictAreas)
        {
            if (conflictAreas != null)
            {
                for (var i = conflictAreas.Count-1; i>=0; i--)
                {
                    var ca = ConflictAreas[i];
                    if (ca != null)
                    {
                        if (ca.TimeStamp != timestampForConflictAreas)
                        {
                            if (this.GanttRow != null && this.GanttRow.OwningGanttRef != null)
                            {
                                this.GanttRow.OwningGanttRef.HandleOnConflictArea_Update(ca, ConflictAreaUpdateKind.remove);
                            }
                            ca.CleanForFree();
                            conflictAreas.Remove(ca);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Gets the physical, clipped, visible rect relative to the underlying control content
        /// and expects the upper left io where that content starts
        /// </summary>
        /// <param name="topleft"></param>
        /// <returns></returns>
        public Rect GetRect(Point topleft)
        {
           
                // Sizes come from the chart's date scaler, so the rect follows Start and Stop even
                // while a drag offset is still pending. A negative span is limited to zero, and
                // without an owning content control the rect is empty.
                if (this.GanttRow != null && this.GanttRow.OwningContentControl != null)
                {
                    double left = this.GanttRow.OwningGanttRef.DateScaler.TimeToPixel(this.Start);
                    double right = this.GanttRow.OwningGanttRef.DateScaler.TimeToPixel(this.Stop);
                    if (FixedWidthUse && FixedWidth > 0)
                    {

                        left -= FixedWidth / 2;
                        right = left + FixedWidth;

                    }
                    double width = Math.Max(0, right - left);
                    // In schedule mode time runs vertically, so the span becomes the height and
                    // the host's desired width is used.
                    if (this.GanttRow.OwningGanttRef.DateScaler.ScheduleMode)
                    {
                        return new Rect(topleft.X, topleft.Y, this.GanttRowItem.DesiredSize.Width, width);
                    }
                    else
                    {
                        return new Rect(topleft.X, topleft.Y, width, this.GanttRowItem.DesiredSize.Height);
                    }
                }
                else
                    return new Rect(topleft.X, topleft.Y, 0, 0);
           
        }
        #endregion
    }
}
