/*
 * Hosts the bars of one Gantt row as a ListBox whose items are wrapped in GanttRowItem containers
 * and laid out on a GanttRowCanvas panel. The row finds its owning Gantt by walking up the visual
 * tree, registers with it, and unregisters when no Gantt is found any more. Layout passes drive
 * most of the work: the LayoutUpdated handler tracks visibility, size and position and asks the
 * Gantt to redraw links, while ArrangeOverride runs pending collision detection, aligns the row
 * with the effective DateScaler and repositions every container when the row is on screen. Pointer
 * input must arrive as HandleMouseDown, then HandleMouseMove, then HandleMouseUp: down stores the
 * start point and MoveState, move previews the offset and pans near the edges, and up commits the
 * change and resets the state. Collision detection assigns sub-columns and may grow the row's
 * minimum size, and position updates for TimeItems are batched and flushed once per dispatcher
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;
using Windows.UI.Xaml.Data;
using Windows.Foundation;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.System;
using System.Collections.ObjectModel;

namespace MelriLia.GTP
{
    /// <summary>
    /// A GanttRow, is a graphical indicator of a rowposition and time reference points for the diplayed timedistinctitems
    /// The row can lay anywhere in priciple.
    /// </summary>
    public class GanttRow : ListBox
    {
        #region GanttRow GanttRowStatus property
        /// <summary>
        /// Defaults to true. The value mirrors the row's visibility inside the Gantt as last seen
        /// by GanttRow_LayoutUpdated; if it is set from outside to a value that disagrees with
        /// actual visibility, the next layout pass flips it back and notifies the Gantt again.
        /// </summary>
        public static DependencyProperty ShowStatusProperty = DependencyProperty.Register("ShowStatus", typeof(bool), typeof(GanttRow), new PropertyMetadata(true, ShowStatusPropertyChanged));
        private static void ShowStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }
        /// <summary>
        ///The change of status is done by LayOutUpdated statements, so the change will not be done innstantaniously, but when LayOutUpdated is fired
        /// </summary>
        public bool ShowStatus
        {
            set { SetValue(ShowStatusProperty, value); }
            get { return (bool)GetValue(ShowStatusProperty); }
        }
        /// <summary>
        /// Runs after every layout pass, so each check compares against stored state and only acts
        /// on change. It syncs ShowStatus with real visibility, forces a new arrange when the row
        /// comes on screen, asks the Gantt to redraw links whenever anything changed, and finally
        /// watches the row's size and position along the axis that matters for links in the current
        /// scaler mode.
        /// </summary>
        private void GanttRow_LayoutUpdated(object sender, object e)
        {
            bool layoutUpdatedHasChangedSomething = false;
            // Comparing with the stored flag makes this block run once per visibility change
            // rather than on every layout pass.
            if (this.IsVisible(OwningGanttRef) != ShowStatus)
            {
                ShowStatus = !ShowStatus;
                this.InvalidateArrange();
                layoutUpdatedHasChangedSomething = true;
                if (OwningGanttRef != null)
                {
                    OwningGanttRef.GanttRowChangedVisibleStatus(this, ShowStatus);
                    layoutUpdatedHasChangedSomething = true;
                }
            }
            // ArrangeOverride only repositions item containers when the status it recorded is
            // onscreen, so a row that scrolled into view since its last arrange would keep stale
            // item positions without this extra arrange.
            if (_rowvisibleOnLastArrange != RowScreenStatus.onscreen && CurrentlyOnScreen() == RowScreenStatus.onscreen)
            {
                this.InvalidateArrange();
                layoutUpdatedHasChangedSomething = true;
            }


            if (layoutUpdatedHasChangedSomething && OwningGanttRef != null)
                OwningGanttRef.InvalidateLinks();

            if (OwningGanttRef != null && EffectiveDateScaler != null)
            {
                Point p = new Point();
                // An invisible row keeps p at (0,0), so TransformToVisual is only attempted for
                // visible rows.
                if (this.IsVisible(null)) p = this.TransformToVisual(OwningGanttRef).Transform(new Point());

                // In schedule mode only width and X are compared, otherwise height and Y; a change
                // on the other axis does not redraw links. For example, in normal mode a row
                // moving from Y=40 to Y=60 invalidates links, while a move in X alone does not.
                if (EffectiveDateScaler.ScheduleMode)
                {
                    if (ActualWidth != _lastSeenActualWidth || p.X != _lastSeenPosition.X)
                    {
                        _lastSeenActualWidth = ActualWidth;
                        _lastSeenPosition = p;
                        OwningGanttRef.InvalidateLinks();
                    }
                }
                else
                {
                    if (ActualHeight != _lastSeenActualHeight || p.Y != _lastSeenPosition.Y)
                    {
                        _lastSeenActualHeight = ActualHeight;
                        _lastSeenPosition = p;
                        OwningGanttRef.InvalidateLinks();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The content index must exist before any container is prepared, because
        /// PrepareContainerForItemOverride adds to it. The move canvas is created here but only
        /// enters the visual tree on the first MoveToMoveCanvas call.
        /// </summary>
        public GanttRow()
        {
            _internalindexofcontent = new ObservableCollection<GanttRowItem>();
            SelectionChanged += GanttRow_SL_SelectionChanged;
            LayoutUpdated += GanttRow_LayoutUpdated;

            // The panel template and container style are static, so only the first GanttRow built
            // loads them and all later rows share the same instances.
            if (_defaultStyle == null)
                InitDefaultStyleAndItemsPanelTemplate();
            ItemsPanel = _itemsPanelTemplate;
            ItemContainerStyle = _defaultStyle;

            _unclipedcanvasformove = new Canvas();
        }

        #region GanttRow  Static properties
        /// <summary>
        /// Shared by every GanttRow instance; null until the first constructor runs.
        /// </summary>
        private static Style _defaultStyle;
        private static ItemsPanelTemplate _itemsPanelTemplate;

        /// <summary>
        ///  Just a helper method. The main use is to keep templates inline, to increase code readabillity,
        ///  There is no significant difference in speed between inline or not
        /// </summary>
        private void InitDefaultStyleAndItemsPanelTemplate()
        {
            // The l prefix maps to this library's namespace so the XAML parser can resolve
            // GanttRowCanvas and GanttRowItem.
            string xmlnsl = "xmlns:l='using:MelriLia.GTP'";
            // items Panel
            ItemsPanelTemplate itemsPanelTemplate = XamlReader.Load(
                 "<ItemsPanelTemplate " +
                    "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                    xmlnsl + ">" +
                        "<l:GanttRowCanvas/>" +
                 "</ItemsPanelTemplate>") as ItemsPanelTemplate;
            // Because the panel is a GanttRowCanvas, PrepareContainerForItemOverride can call
            // FastInitGanttRow on it. The container style below replaces the GanttRowItem template
            // with a transparent Grid holding a ContentPresenter with a 2-unit margin, so each
            // item's look comes only from its content.
            _itemsPanelTemplate = itemsPanelTemplate;
            // default Style
             _defaultStyle = XamlReader.Load(
            "<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                 xmlnsl + " " +
                 "TargetType='l:GanttRowItem'>" +
                "<Setter Property='Template'>" +
                    "  <Setter.Value>" +
                    "     <ControlTemplate  TargetType='l:GanttRowItem'>" +
                    "       <Grid" +
                    "         Name='Border'" +
                    "         Background='transparent'>" +
                    "         <ContentPresenter Margin='2,2,2,2'/>" +
                    "       </Grid>" +
                    "     </ControlTemplate>" +
                    "   </Setter.Value>" +
                    "  </Setter>" +
            "</Style>") as Style;

        }
        #endregion

        /// <summary>
        /// Rasied in the GanttRow just before the TimeItem starts beeing moved, initiated by a users tappings
        /// when it is complited, OnTimeItemChangeEnd is fired
        /// </summary>
        public event EventHandler<OnTimeItemChangeArgs> OnTimeItemChange;
        // Raise TimeItem change event
        internal void RaiseOnTimeItemChangeEvent(TimeItem ti, ref TimeSpan diff)
        {
            // diff is passed by reference so handlers can veto or alter the change: if a handler
            // sets Allow to false, a 2-hour diff becomes zero; otherwise whatever Diff the handler
            // leaves is written back. With no subscribers diff is left untouched.
            if (OnTimeItemChange != null)
            {
                OnTimeItemChangeArgs args = new OnTimeItemChangeArgs();
                args.TimeItem = ti;
                args.Diff = diff;
                args.MoveState = this.MoveState;

                OnTimeItemChange(this, args);
                if (args.Allow == false)
                    diff = new TimeSpan(0);
                else
                    diff = args.Diff;
            }
        }

        #region GanttRow SL_Events
        /// <summary>
        /// Selection changes are passed on to the owning Gantt; without a Gantt they stop here.
        /// </summary>
        protected virtual void GanttRow_SL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OwningGanttRef != null)
                OwningGanttRef.SelectionChanged(this, e);
        }


        #endregion

        #region GanttRow UltilityCode
        /// <summary>
        /// Returns the DateScaler to use, encapsulates the choise of using a DateSacler directly or the one in the parentGantt.
        /// get = For external usage  
        /// </summary>
        public DateScaler GanttDateScaler
        {
            // Always the Gantt's scaler, even when a scaler is assigned directly to the row;
            // EffectiveDateScaler makes that choice. Returns null when the row is not inside a
            // Gantt.
            get
            {
                Gantt gantt = OwningGanttRef;
                if (gantt != null)
                    return gantt.DateScaler;
                return null;
            }
        }
        #endregion

        #region GanttRow Ancestor Gantt search, and Brother Registration
        /// <summary>
        /// Last width, height and position seen by the LayoutUpdated handler, used to detect
        /// changes that need links redrawn.
        /// </summary>
        private double _lastSeenActualWidth, _lastSeenActualHeight;

        Point _lastSeenPosition;
        /// <summary>
        /// Immediate visual parent seen on the last check, so the ancestor walk only runs when the
        /// parent changes.
        /// </summary>
        private DependencyObject _lastseenparent;
        private Gantt _owningGanttRef;
        /// <summary>
        /// Gets the Gantt in witch the GanttRow belongs
        /// </summary>
        public Gantt OwningGanttRef
        {
            // While no Gantt is known, every access re-checks the tree; once one is found this
            // getter stops looking, and a later move to another Gantt is picked up through
            // OwningContentControl or a direct InitAncestorGanttRef call.
            get
            {
                if (_owningGanttRef == null) CheckForOwningGanttRef(); // lazy eval
                return _owningGanttRef;
            }
        }
        private ContentControl _owningContentControl;
        public ContentControl OwningContentControl
        {
            // Unlike OwningGanttRef, this getter checks the parent on every access.
            get { CheckForOwningGanttRef(); return _owningContentControl; }
        }
        /// <summary>
        /// When the parent becomes null only the cache is updated and the current Gantt reference
        /// is kept. Exceptions from the tree access or the walk are swallowed, so callers get
        /// whatever references are stored at that moment.
        /// </summary>
        private void CheckForOwningGanttRef()
        {
            try
            {
                DependencyObject obj = VisualTreeHelper.GetParent(this);

                if (obj != _lastseenparent)  // aggresive caching
                {
                    _lastseenparent = obj;
                    if (_lastseenparent != null)
                    {
                        InitAncestorGanttRef();
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Clears both references, then walks ancestors upward. The first ContentControl met below
        /// the Gantt is recorded; at the first Gantt the row registers with it and unregisters from
        /// the previous one if the Gantt changed. If no Gantt is found but one was known, the row
        /// is cleaned and unregistered from it.
        /// </summary>
        internal void InitAncestorGanttRef()
        {
            Gantt oldref = _owningGanttRef;
            _owningGanttRef = null;
            _owningContentControl = null;

            DependencyObject obj = VisualTreeHelper.GetParent(this);
            while (obj != null)
            {
                if (obj is Gantt)
                {
                    // Registration only happens when the Gantt found differs from the previous
                    // one, so walking up to the same Gantt again does not register twice.
                    _owningGanttRef = obj as Gantt; // found a gantt somewhere higher up the chain
                    // who would this rows mistress be?
                    if (_owningGanttRef != oldref) // new sons mother a.k.a new owner
                    {
                        if (oldref != null) // say goodbye to family then.
                            oldref.UnRegisterGanttRow(this);


                        _owningGanttRef.RegisterGanttRow(this);
                    }
                    return;
                }
                // the first ContentControl is the owning one.
                if (obj is ContentControl && _owningContentControl == null)
                    _owningContentControl = obj as ContentControl;

                obj = VisualTreeHelper.GetParent(obj);
            }

            // found no mother, he is old and ill.
            if (oldref != null) // but has a family
            {
                // The old Gantt is restored for the duration of CleanForFree: clearing ItemsSource
                // releases the containers through ClearContainerForItemOverride, which reports
                // each TimeItem to OwningGanttRef. CleanForFree itself nulls the field, which is
                // why the unregister call uses oldref.
                _owningGanttRef = oldref;
                CleanForFree();
                oldref.UnRegisterGanttRow(this); // so leave him some time to say goodbye.
                _owningGanttRef = null;
                _owningContentControl = null;
            }
        }
        /// <summary>
        /// Selection is cleared before the items are removed, then the containers are released by
        /// dropping ItemsSource, and the directly assigned scaler is detached last.
        /// </summary>
        private void CleanForFree()
        {
            this.SelectedItem = null;
            this.ItemsSource = null;
            _owningGanttRef = null;
            // Through the property, so the old scaler's event handler is removed as well.
            DateScaler = null;
        }

        #endregion

        #region GanttRow Free float, for the north star
        /// <summary>
        /// Contains the value of the DateScaler it self, not the effective dateScaler to use, this is returned by EffectiveDateScaler.
        /// </summary>
        private DateScaler _dateScalerDirectlyAssigned;

        /// <summary>
        ///  The DateScaler directly assigned to this row, if any.
        /// </summary>
        public DateScaler DateScaler
        {
            get { return _dateScalerDirectlyAssigned; }
            // Detaches from the old scaler before attaching to the new one, so assigning the same
            // scaler again still leaves exactly one subscription, and assigning null leaves none.
            set
            {
                if (_dateScalerDirectlyAssigned != null)
                    _dateScalerDirectlyAssigned.OnTimeItemPositionsOutOfDate -= _dateScaler_OnTimeItemPositionsOutOfDate;
                _dateScalerDirectlyAssigned = value;
                if (_dateScalerDirectlyAssigned != null)
                    _dateScalerDirectlyAssigned.OnTimeItemPositionsOutOfDate += _dateScaler_OnTimeItemPositionsOutOfDate;
            }
        }

        /// <summary>
        /// Returns the effective DateScaler, witch is the DateScaler directly assigned or the DateScaler in OwningGanttRef
        /// </summary>
        public DateScaler EffectiveDateScaler
        {
            // A directly assigned scaler wins; otherwise the Gantt's is used, and the result is
            // null when neither exists.
            get 
            {
                if (_dateScalerDirectlyAssigned == null)
                {
                    return GanttDateScaler;
                }
                return _dateScalerDirectlyAssigned;
            }
        }
        /// <summary>
        /// is set to true when the TimeItems of the row are invalidated, and reset on the next arrange.
        /// </summary>
        private bool _invalidTimeItems = false;

        /// <summary>
        /// Sets all TimeItems to OutOfDate, the changes will be rendered, when the row is visible
        /// </summary>
        internal void InvalidateTimeItems()
        {
            // Screen status is refreshed first. Measure is invalidated only on the first call
            // after an arrange, because ArrangeOverride resets the flag; repeated calls in between
            // cost nothing more.
            UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid();

            if (!_invalidTimeItems)
            {
                _invalidTimeItems = true;
                this.InvalidateMeasure();
            }
        }
        protected override void OnApplyTemplate()
        {
            // Invalidating here makes the first arrange after templating position every item.
            base.OnApplyTemplate();
            InvalidateTimeItems();
        }
        private bool _isvis = false;
        protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size availableSize)
        {
            // The flag is cleared at the start, so invalidations raised during this arrange (for
            // example DoCollisionDetect with collision detection off) schedule another pass.
            _invalidTimeItems = false; // no matter the status, if the DateScaler is changed, its Items are invalidated with this change
            if (OwningGanttRef != null)
            {
                bool vis = this.IsVisible(OwningGanttRef);

                if (vis != _isvis)
                {
                }
                _isvis = vis;

                // DoCollisionDetect reads OwningGanttRef directly, so it is only called inside
                // this Gantt check.
                if (_collisionDetectOutOfDate)
                    DoCollisionDetect();
                UpdatePosition();
            }
            
            UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid();

            // Off-screen rows skip repositioning their containers; the LayoutUpdated handler
            // forces a new arrange when they come on screen. The Enter and Leave calls bracket the
            // loop for the Gantt and must stay paired.
            if (RowvisibleOnLastArrange == RowScreenStatus.onscreen)
            {
                TimeItemInDispatchUpdateEnter();
                foreach (GanttRowItem gri in _internalindexofcontent)
                    gri.UpdatePosition();
                TimeItemInDispatchUpdateLeave();

            }

            return base.ArrangeOverride(availableSize);
        }

        /// <summary>
        /// Stores the current screen status in the field read by ArrangeOverride and by the
        /// LayoutUpdated handler.
        /// </summary>
        private void UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid()
        {
            RowScreenStatus oldstatus = RowvisibleOnLastArrange;
            _rowvisibleOnLastArrange = CurrentlyOnScreen();
            if (oldstatus != RowvisibleOnLastArrange && RowvisibleOnLastArrange == RowScreenStatus.onscreen)
            {
            }
        }

        /// <summary>
        /// Holds the enum's default value until the first status update.
        /// </summary>
        private RowScreenStatus _rowvisibleOnLastArrange;

        internal RowScreenStatus RowvisibleOnLastArrange
        {
            get { return _rowvisibleOnLastArrange; }
        }
        /// <summary>
        /// The current position of the gantt row in gantt coordinates
        /// </summary>
        /// <returns></returns>
        public Rect CurrentRowPositionInGanttCoords()
        {
            // Returns Rect.Empty when there is no Gantt, the row is not visible or the transform
            // cannot be built. A row whose top-left maps to (0,40) with size 800 by 30 gives
            // Rect(0,40,800,30).
            Gantt gantt = OwningGanttRef;
            if (gantt != null && this.IsVisible(gantt))
            {
                GeneralTransform gt = GetTransformToGantt();
                if (gt != null)
                {
                    Point p1 = this.TransformToVisual(gantt).Transform(new Point(0, 0));
                    Point p2 = this.TransformToVisual(gantt).Transform(new Point(this.ActualWidth, this.ActualHeight));

                    return new Rect(p1, p2);
                }
            }
            return Rect.Empty;
        }
        /// <summary>
        /// return the decsribes position to the gantt in witch the gantt row belongs
        /// </summary>
        /// <returns></returns>
        public RowScreenStatus CurrentlyOnScreen()
        {           
            // Starts as onscreen, so a row without a Gantt or without a usable transform counts as
            // on screen. The top-left corner is tested against the Gantt's far edges and the
            // bottom-right against zero, so partly visible rows stay onscreen. With a Gantt 600
            // high, a row whose top maps to Y=650 is belowortheright and one whose bottom maps to
            // Y=-5 is aboveortotheleft.
            RowScreenStatus status = RowScreenStatus.onscreen;
            Gantt gantt = OwningGanttRef;
            if (gantt != null)
            {
                GeneralTransform gt = GetTransformToGantt();
                if (gt != null)
                {
                    Point p1 = gt.Transform(new Point(0, 0));
                    Point p2 = gt.Transform(new Point(this.ActualWidth, this.ActualHeight)); 
                    if (p1.X > gantt.ActualWidth || p1.Y > gantt.ActualHeight)
                        status = RowScreenStatus.belowortheright;
                    else if (p2.X < 0 || p2.Y < 0)
                        status = RowScreenStatus.aboveortotheleft;
                }
            }
            return status;
        }

        private GeneralTransform GetTransformToGantt()
        {
            // Returns null when there is no Gantt or TransformToVisual throws; callers treat null
            // as no usable position.
            Gantt gantt = OwningGanttRef;
            if (gantt == null)
                return null;
            else
            {
                GeneralTransform gtf = null;
                try
                {
                    gtf = this.TransformToVisual(gantt);
                }
                catch
                { return null; }
                return gtf;
            }
        }

        /// <summary>
        /// Only attached to a directly assigned scaler, through the DateScaler setter.
        /// </summary>
        protected virtual void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateTimeItems();
        }
        private bool _FollowDateScalerPosition;
        public bool FollowDateScalerPosition
        {
            get { return _FollowDateScalerPosition; }
            // Acts only on a real change. Enabling shifts the row by -100,-100 and queues
            // UpdatePosition on the dispatcher, which then installs a transform aligned with the
            // scaler; disabling leaves the current RenderTransform in place.
            set
            {
                if (_FollowDateScalerPosition != value)
                {
                    _FollowDateScalerPosition = value;
                    if (_FollowDateScalerPosition)
                    {
                        TranslateTransform tf = new TranslateTransform();
                        tf.X = -100;
                        tf.Y = -100;
                        this.RenderTransform = tf;

                        PerformTaskDispatched(this, () =>
                        {
                            UpdatePosition();
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Finds the scaler's origin in the coordinates of the row's visual parent; if that
        /// transform throws, p stays (0,0). In schedule mode the row follows the scaler in Y and
        /// its Height is compared with the scaler's height; otherwise it follows in X and its Width
        /// is compared with the scaler's width minus one. A new transform is only created when the
        /// coordinate differs, so repeated arranges do not replace it needlessly.
        /// </summary>
        protected virtual void UpdatePosition()
        {
            DateScaler ds = this.EffectiveDateScaler;
            if (OwningGanttRef != null && ds != null)
            {
                DependencyObject obj = VisualTreeHelper.GetParent(this);// content pres
                if (obj is UIElement)
                {
                    GeneralTransform gt = ds.TransformToVisual(obj as UIElement);
                    Point p = default(Point);

                    try
                    {
                        p = gt.Transform(new Point());
                    }
                    catch
                    {
                    }
                    if (ds.ScheduleMode)
                    {
                        if (FollowDateScalerPosition)
                        {
                            // The new transform carries only Y, so any X offset from the previous
                            // transform is dropped.
                            if (RenderTransform is TranslateTransform && (RenderTransform as TranslateTransform).Y == p.Y)
                            {
                            }
                            else
                            {
                                TranslateTransform tf = new TranslateTransform();
                                tf.Y = p.Y;
                                RenderTransform = tf;
                            }
                        }

                        if (this.Height != ds.ActualHeight)
                        {
                            OwningGanttRef.AsyncUpdateOfWidth(this);
                        }
                    }
                    else
                    {
                        if (FollowDateScalerPosition)
                        {
                            if (RenderTransform is TranslateTransform && (RenderTransform as TranslateTransform).X == p.X)
                            {
                            }
                            else
                            {
                                TranslateTransform tf = new TranslateTransform();
                                tf.X = p.X;
                                RenderTransform = tf;
                            }
                        }

                        // Example: a scaler 801 wide expects a row 800 wide, so any other width
                        // asks the Gantt for an asynchronous update; a scaler with zero width is
                        // ignored.
                        if (this.Width != ds.ActualWidth - 1 && ds.ActualWidth > 0)
                        {
                            OwningGanttRef.AsyncUpdateOfWidth(this);
                        }
                    }
                }
            }
        }
        private void _lastpassParentsParent_LayoutUpdated(object sender, EventArgs e)
        {
            UpdatePosition();
        }
        #endregion

        #region Internal index of Related FrameworkElements (GanttRowItems)
        private ObservableCollection<GanttRowItem> _internalindexofcontent;
        /// <summary>
        /// Filled in PrepareContainerForItemOverride and emptied in ClearContainerForItemOverride;
        /// collision detection, repositioning and lookups all iterate it. The setter replaces the
        /// list wholesale.
        /// </summary>
        public ObservableCollection<GanttRowItem> InternalIndexOfContent
        {
            get { return _internalindexofcontent; }
            set { _internalindexofcontent = value; }
        }
        private Panel _normalParent;
        private Canvas _unclipedcanvasformove;
        /// <summary>
        /// Each container is bound to this row and the item, then indexed. The first container also
        /// fixes the items panel as _normalParent, which RefreshTransformForMoveCanvas later needs.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as GanttRowItem).Init(this, item);

            _internalindexofcontent.Add(element as GanttRowItem);

            if (_normalParent == null)
            {
                _normalParent = VisualTreeHelper.GetParent(element) as Panel;
                if (_normalParent is GanttRowCanvas)
                    (_normalParent as GanttRowCanvas).FastInitGanttRow(this); // save time for simple, common layout type
            }

        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each new container triggers an arrange, so its position is computed once it is in
            // place.
            InvalidateArrange();
            return new GanttRowItem();
        }
        /// <summary>
        /// The Gantt is told about the TimeItem before the container is cleaned, while the
        /// container still refers to it; the container leaves the index last.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (OwningGanttRef != null) OwningGanttRef.TimeItemAboutToBeCleanedForFree((element as GanttRowItem).TimeItem);
            (element as GanttRowItem).CleanForFree();
            base.ClearContainerForItemOverride(element, item);
            _internalindexofcontent.Remove(element as GanttRowItem);
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are GanttRowItems are used as their own containers.
            return item is GanttRowItem;
        }
        #endregion

        #region Mouse and touch Handling
        private MoveState _movestate;
        public MoveState MoveState
        {
            get { return _movestate; }
            // The Gantt is notified with old and new state only when the value really changes.
            internal set
            {
                if (_movestate != value)
                {
                    MoveState last = _movestate;
                    _movestate = value;
                    if (OwningGanttRef != null) OwningGanttRef.UpdateMoveState(this, last, _movestate);
                }
            }
        }

        /// <summary>
        /// Row-coordinate start of the current gesture; edge panning in HandleMouseMove shifts it.
        /// </summary>
        private Point _downpoint;

        /// <summary>
        /// Multi-selection is only updated when no move is in progress. In LinkCreate mode the
        /// state is always linkCreate; otherwise move is chosen if the item allows it, and a hit in
        /// a resize area then overrides it, even for items that cannot move. If nothing matches,
        /// MoveState keeps its previous value. The event is always marked handled.
        /// </summary>
        public virtual void HandleMouseDown(TimeItem timeItem, Point positionInRow, Point positionInTimeItem, ref bool handled)
        {
            if (MoveState == MoveState.none && OwningGanttRef != null) OwningGanttRef.UpdateMultiSelect(timeItem);
            _downpoint = positionInRow;

            if (OwningGanttRef != null && OwningGanttRef.InteractionMode == InteractionMode.LinkCreate)
            {
                MoveState = MoveState.linkCreate;
            }
            else
            {
                // default behaviour
                if (timeItem.AllowMove)
                    MoveState = MoveState.move;

                if (timeItem.PointInResizeWArea(positionInTimeItem))
                    MoveState = MoveState.resizew;
                else if (timeItem.PointInResizeEArea(positionInTimeItem))
                    MoveState = MoveState.resizee;
            }

            handled = true;

        }
        /// <summary>
        /// Works only during a move state and while the item holds the pointer or the input is a
        /// gesture. The offset s is the current point minus _downpoint: down at (100,10) and now at
        /// (130,12) gives s=(30,2), and a zero offset does nothing. rowsChangedReMeassure reports
        /// whether the Gantt changed rows through auto-scroll.
        /// </summary>
        public virtual void HandleMouseMove(TimeItem timeItem, Point positionGanttRow, Point positionTimeItem, bool isGesture, out bool rowsChangedReMeassure, bool allowRowScroll)
        {
            rowsChangedReMeassure = false;
            if (MoveState != MoveState.none && (timeItem.IsMouseCaptured || isGesture))
            {
                Point newPoint = positionGanttRow;
                Point s = new Point()
                {
                    X = newPoint.X - _downpoint.X,
                    Y = newPoint.Y - _downpoint.Y,
                }; // prohibit removal, and select will need to know what was hit

                if (s.X != 0 || s.Y != 0)
                {
                    if (MoveState == MoveState.move)
                    {
                        if (OwningGanttRef != null)
                            OwningGanttRef.UpdatePositionOnThisAndSelected(timeItem, s, s); // timeItem is the TimeItem witch positions is changed
                        else
                            timeItem.UpdatePosition(s, s);

                    }
                    if (MoveState == MoveState.resizee)
                        timeItem.UpdatePosition(new Point(), s);
                    if (MoveState == MoveState.resizew)
                        timeItem.UpdatePosition(s, new Point());

                    if (MoveState == MoveState.linkCreate)
                    {
                        //NOTICE two passes unnessecary, gohst are moved twice
                        if (OwningGanttRef != null)
                        {
                            // Both the row point and the item's origin are mapped into the
                            // temporary drawing canvas; the pointer end of the link is a zero-size
                            // rectangle.
                            GeneralTransform gt = this.TransformToVisual(OwningGanttRef.CanvasForTemporaryDrawing);
                            Point downpoint = timeItem.TransformToVisual(OwningGanttRef.CanvasForTemporaryDrawing).Transform(new Point());
                            Rect ri = timeItem.GetRect(downpoint);

                            TimeItemLinkItem.DrawLinkWhileItIsDraggedOut(
                                OwningGanttRef,
                                OwningGanttRef.CanvasForTemporaryDrawing,
                                ri,
                                new Rect(gt.Transform(newPoint), new Size()));
                        }
                    }
                    if (MoveState == MoveState.timeItemCreate)
                    {
                        if (OwningGanttRef != null)
                        {
                        }
                    }

                    // EffectiveDateScaler is read without a null check here, so moves need a
                    // scaler. Beyond the start edge the scaler pans by half the overshoot and
                    // _downpoint moves by the same amount: in normal mode a pointer at X=-40 pans
                    // by -20 and raises _downpoint.X by 20, so later offsets drop by 20.
                    if (EffectiveDateScaler.ScheduleMode)
                    {
                        if (newPoint.Y < 0)
                        {
                            EffectiveDateScaler.Pan(newPoint.Y / 2);
                            _downpoint.Y -= newPoint.Y / 2;
                            // cause loss of point at edge, rough situation for precise control but give sufficient control
                            // of more important fast scrolls.  
                        }
                        if (newPoint.Y > EffectiveDateScaler.ActualHeight)
                        {
                            EffectiveDateScaler.Pan((newPoint.Y - EffectiveDateScaler.ActualHeight) / 2);
                            _downpoint.Y -= (newPoint.Y - EffectiveDateScaler.ActualHeight) / 2;
                        }
                        // Leaving the row across the other axis lets the Gantt consider scrolling
                        // rows; the flag passed is true when the pointer left before the row's
                        // start.
                        if (OwningGanttRef != null && allowRowScroll)
                            if (newPoint.X < 0 || newPoint.X > this.ActualWidth)
                            {
                                rowsChangedReMeassure = OwningGanttRef.ConsiderRowAutoScroll(timeItem, newPoint.X < 0);
                            }
                    }
                    else
                    {
                        if (newPoint.X < 0)
                        {
                            EffectiveDateScaler.Pan(newPoint.X / 2);
                            _downpoint.X -= newPoint.X / 2;
                            // cause loss of point at edge, rough situation for precise control but give sufficient control
                            // of more important fast scrolls.  
                        }
                        if (newPoint.X > EffectiveDateScaler.ActualWidth)
                        {
                            // Example: with a scaler 800 wide and the pointer at X=860, o is 30,
                            // so the scaler pans 30 and _downpoint.X drops by 30.
                            double o = (newPoint.X - EffectiveDateScaler.ActualWidth) / 2;
                            EffectiveDateScaler.Pan(o);
                            _downpoint.X -= o;
                        }
                        if (OwningGanttRef != null && allowRowScroll)
                            if (newPoint.Y < 0 || newPoint.Y > this.ActualHeight)
                            {
                                rowsChangedReMeassure = OwningGanttRef.ConsiderRowAutoScroll(timeItem, newPoint.Y < 0);
                            }
                    }
                }
            }
            // Called on every move, with or without a move state; the default does nothing and
            // exists for overrides.
            HandleCursor(timeItem, positionTimeItem); // gives empty consil so far.
        }
        protected virtual void HandleCursor(TimeItem timeItem, Point p) { }


        /// <summary>
        /// Commits the offset measured since HandleMouseDown: a move goes through the Gantt for all
        /// selected items when there is one, resizes change only the stop or only the start, and a
        /// link drag clears the temporary canvas before the Gantt handles the drop point in its own
        /// coordinates.
        /// </summary>
        public virtual void HandleMouseUp(TimeItem timeItem, Point positionGanttRow, bool isGesture)
        {
            if (MoveState != MoveState.none && (timeItem.IsMouseCaptured || isGesture))
            {
                Point newPoint = positionGanttRow;
                Point s;// prohibit removal, and select will need to know what was hit
                s = new Point();
                s.X = newPoint.X - _downpoint.X;
                s.Y = newPoint.Y - _downpoint.Y;

                if (s.X != 0 || s.Y != 0)
                {
                    if (MoveState == MoveState.move)
                    {
                        if (OwningGanttRef != null) OwningGanttRef.ApplyStartAndStopChange(s);
                        else timeItem.ApplyStartAndStopChange(this, s);
                    }
                    else if (MoveState == MoveState.resizee)
                    {
                        timeItem.ApplyStopChange(s);
                    }
                    else if (MoveState == MoveState.resizew)
                    {
                        timeItem.ApplyStartChange(s);
                    }
                    else if (MoveState == MoveState.linkCreate)
                    {
                        if (OwningGanttRef != null)
                        {
                            // delete temporary ghost link
                            OwningGanttRef.CanvasForTemporaryDrawing.Children.Clear();
                            OwningGanttRef.HandleLinkCreate(timeItem, this.TransformToVisual(OwningGanttRef).Transform(newPoint));
                        }
                    }
                }
            }
            // Reset even when the pointer was not captured, so a stray release always ends the
            // gesture.
            MoveState = MoveState.none;
        }


        /// <summary>
        /// Gets the GanttRowItem that holds the given item
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual GanttRowItem GetGanttRowItemFromObject(Object o)
        {
            // Linear search by reference equality; returns null when no container holds the item.
            foreach (GanttRowItem gri in _internalindexofcontent)
            {
                if (gri.Item == o) return gri;
            }
            return null;
        }

        #endregion

        #region Universal Move and Input Position Controll Using A Supper RootLevel Canvas


        /// <summary>
        /// The super parent is an area containing all move candidates, befor input controll is invoked, to prevent  clipping
        /// Some competative frameworks are made to work withuot a singel unclipable area, some are not -- WPF is not.
        /// </summary>
        /// <returns></returns>
        protected Panel GetSuperParent()
        {
            // With a Gantt its move-canvas host is used; otherwise the nearest Grid ancestor, or
            // null when there is none.
            if (OwningGanttRef != null)
            {
                return OwningGanttRef.CanvasForRowMoveCanvases;
            }
            else
            {
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                while (parent != null)
                {
                    if (parent is Grid)
                    {
                        return parent as Panel;
                    }
                    parent = VisualTreeHelper.GetParent(parent);
                }
                return null;
            }
        }

        /// <summary>
        /// Move a ContentControl to the MoveArea
        /// </summary>
        /// <param name="GanttRowItem"></param>
        public virtual void MoveToMoveCanvas(GanttRowItem GanttRowItem)
        {
            // Only reparents an item that is not already on the move canvas. The canvas is added
            // to the super parent on first use, so GetSuperParent must return a panel then; its
            // transform is refreshed on every move so its origin matches the items panel.
            Panel currentpanel;
            FrameworkElement movable;
            GanttRowItem.TimeItem.GetMovableAndParent(out movable, out currentpanel);
            if (currentpanel != _unclipedcanvasformove)
            {
                if (VisualTreeHelper.GetParent(_unclipedcanvasformove) == null)
                {
                    GetSuperParent().Children.Add(_unclipedcanvasformove);
                }
                // A z-index of 1000 keeps dragged items above the other children of the super
                // parent.
                Canvas.SetZIndex(_unclipedcanvasformove, 1000);
                RefreshTransformForMoveCanvas();
                GanttRowItem.TimeItem.SetToMoveCanvas(_unclipedcanvasformove);
            }
        }
        /// <summary>
        /// Needs _normalParent (set once a container has been prepared) and a move canvas already
        /// parented. An origin of (0,0) is taken as not yet laid out: layout is forced and the
        /// transform read once more. A panel at (0,120) in the super parent gives the canvas a
        /// translation of Y=120.
        /// </summary>
        internal void RefreshTransformForMoveCanvas()
        {
            // if its structure is maintained the main layout pattern will not change
            GeneralTransform gt = _normalParent.TransformToVisual(_unclipedcanvasformove.Parent as Panel);
            TranslateTransform itransform = new TranslateTransform();
            Point p = gt.Transform(new Point(0, 0));
            if (p.X == 0 && p.Y == 0)
            {
                _normalParent.UpdateLayout();

                gt = _normalParent.TransformToVisual(_unclipedcanvasformove.Parent as Panel);
                p = gt.Transform(new Point(0, 0));
            }
            itransform.X = p.X;
            itransform.Y = p.Y;
            _unclipedcanvasformove.RenderTransform = itransform;
        }

        /// <summary>
        /// Move back a ContentControl to the its original Parent if possible, if not to nearest possible
        /// </summary>
        /// <param name="GanttRowItem_SL"></param>
        public virtual void MoveBackToNormalParent(GanttRowItem GanttRowItem_SL)
        {
            Panel currentpanel;
            FrameworkElement movable;
            GanttRowItem_SL.TimeItem.GetMovableAndParent(out movable, out currentpanel);
            // Only items currently on the move canvas go back; they are then repositioned for
            // their normal parent.
            if (currentpanel == _unclipedcanvasformove)
            {
                GanttRowItem_SL.TimeItem.SetToNormalCanvas(_unclipedcanvasformove);
                GanttRowItem_SL.TimeItem.UpdatePosition();
            }
        }
        #endregion

        #region GanttRow Detect if point is belonging to this GanttRow
        public virtual bool IsPointInside(Point p)
        {
            // Bounds are inclusive and p is in row coordinates: for a row 800 by 30, (800,30) is
            // inside and (-1,5) is not.
            if (p.X >= 0 && p.Y >= 0 && p.X <= this.ActualWidth && p.Y <= this.ActualHeight)
                return true;
            else
                return false;
        }
        #endregion

        #region GanttRow UserDraw
        public event EventHandler<NotifyTimeItem> OnUserDrawTimeItem;
        /// <summary>
        /// Paints the outer buonduaries of a TimeItem, in OnUsererInput mode
        /// </summary>
        /// <param name="timeItem"></param>
        public virtual void UserDrawTimeItem(TimeItem timeItem)
        {
            // Raised synchronously; without subscribers nothing happens.
            if (OnUserDrawTimeItem != null)
                OnUserDrawTimeItem(this, new NotifyTimeItem() { TimeItem = timeItem });
        }
        #endregion

        /// <summary>
        /// Copied into each new detection run as CollectConflictNotes.
        /// </summary>
        private bool _collisionDetectUseConflictAreas;

        public bool CollisionDetect_UseConflictAreas
        {
            get => _collisionDetectUseConflictAreas;
            set => _collisionDetectUseConflictAreas = value;
        }

        private bool _CollisionDetect = false;
        public bool CollisionDetect
        {
            get { return _CollisionDetect; }
            // Any assignment, even of the same value, marks detection out of date and so triggers
            // a new run.
            set
            {
                _CollisionDetect = value;
                CollisionDetectOutOfDate();
            }
        }
        private bool _collisionDetectOutOfDate = false;
        /// <summary>
        /// Repeated calls before the next arrange coalesce into one; ArrangeOverride runs
        /// DoCollisionDetect and clears the flag.
        /// </summary>
        internal void CollisionDetectOutOfDate()
        {
            if (!_collisionDetectOutOfDate)
            {
                _collisionDetectOutOfDate = true;
                this.InvalidateArrange();
            }
        }
        /// <summary>
        /// The detection run in progress; each new run replaces it after the previous one is told
        /// NeverMind.
        /// </summary>
        private TimeDistinctThread tdt;
        /// <summary>
        /// For each result with a TimeItem and a Gantt, the Gantt handles it and the item gets a
        /// sub-column offset: positions 0 and 1 give 0, and each position above that adds
        /// CollisionTimeItemOffset, so with offset 5 positions 2 and 3 give 5 and 10. The highest
        /// position becomes SubColumnsFromCollisionDetect.
        /// </summary>
        private void CollisionDetectCallback(object sender, EventArgs e)
        {
            // maximum number of distinctions per system makes up the column count
            int columndistinctions = 0;
            for (int i = 0; i < tdt.List.Count; i++)
            {
                TimeDistinctItem tdi = tdt.List[i];
                if (tdi.Reference != null && OwningGanttRef != null)
                {
                    OwningGanttRef.HandleCollisionDetect(this, tdi);
                    if (tdi.DistinctPosition == 0) { tdi.Reference.SubColumn = 0; }
                    else
                    {
                        tdi.Reference.SubColumn =
                        ((tdi.DistinctPosition) - 1) * CollisionTimeItemOffset;
                    }
                    columndistinctions = Math.Max(columndistinctions, tdi.DistinctPosition);

                    // Conflict areas are stamped with this time and any area carrying another
                    // stamp is then dropped, so only the areas from this result remain.
                    DateTime tstamp = DateTime.Now;
                    // NOTES is updated apon each tick, witch causes duplicates gfx
                    if (tdt.CollectConflictNotes && tdi.CollisionNotes != null)
                    {
                        tdi.Reference.UpdateConflictAreas(tdi.CollisionNotes, tstamp);
                    }
                    // performs cleanup of conflicts not touched by set ticks
                    tdi.Reference.DropAllConflictAreasNonEqualToTimeStamp(tstamp);
                }
            }
            subColumnsFromCollisionDetect = columndistinctions;
            // newheight is StartHeight plus offset times one less than the sub-column count: start
            // 20, offset 5 and three sub-columns give 30. A handler may change the value; it then
            // goes to MinWidth in schedule mode and to MinHeight otherwise.
            if (IncreaseRowHeightOnCollision)
            {
                double minheight;
                if (EffectiveDateScaler.ScheduleMode)
                    minheight = this.MinWidth;
                else
                    minheight = this.MinHeight;
                // equals 0 or "minumum" someone entered needed for the indirect requirement on collisionsdetect to be done on every arrangeoverride
                double newheight = IncreaseRow_StartHeight + CollisionTimeItemOffset * Math.Max(0, SubColumnsFromCollisionDetect - 1);

                if (minheight != newheight)
                {
                    // handle the potential change, which may be changed in caller
                    if (OnGanttRowMinHeightChange != null)
                    {
                        OnGanttRowMinHeightChangeArgs args = new OnGanttRowMinHeightChangeArgs();
                        args.GanttRow = this;
                        args.NewHeight = newheight;

                        OnGanttRowMinHeightChange(this, args);
                        newheight = args.NewHeight;
                    }
                    if (newheight != minheight)
                    {
                        if (EffectiveDateScaler.ScheduleMode)
                            this.MinWidth = newheight;
                        else
                            this.MinHeight = newheight;
                    }
                }
            }
        }

        /// <summary>
        /// Raised only when the computed size differs from the current minimum; the handler can
        /// replace NewHeight.
        /// </summary>
        public event EventHandler<OnGanttRowMinHeightChangeArgs> OnGanttRowMinHeightChange;

        public bool IncreaseRowHeightOnCollision
        {
            get { return _IncreaseRowHeightOnCollision; }
            set { _IncreaseRowHeightOnCollision = value; }
        }
        /// <summary>
        /// Default 20; base row size used when growing rows on collision.
        /// </summary>
        public static DependencyProperty IncreaseRow_StartHeightProperty = DependencyProperty.Register("IncreaseRow_StartHeight", typeof(double), typeof(GanttRow), new PropertyMetadata(20d, IncreaseRow_StartHeightChanged));
        private static void IncreaseRow_StartHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }
        public double IncreaseRow_StartHeight
        {
            get { return (double)GetValue(IncreaseRow_StartHeightProperty); }
            set { SetValue(IncreaseRow_StartHeightProperty, value); }
        }
        private bool _IncreaseRowHeightOnCollision = false;



        /// <summary>
        /// Default 5; step per sub-column both for item offsets and for row growth.
        /// </summary>
        public static DependencyProperty CollisionTimeItemOffsetProperty = DependencyProperty.Register("CollisionTimeItemOffset", typeof(double), typeof(GanttRow), new PropertyMetadata(5d, CollisionTimeItemOffsetChanged));
        private static void CollisionTimeItemOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }
        public double CollisionTimeItemOffset
        {
            get { return (double)GetValue(CollisionTimeItemOffsetProperty); }
            set { SetValue(CollisionTimeItemOffsetProperty, value); }
        }


        /// <summary>
        /// If the Gantt turns detection off globally, the out-of-date flag stays set, so the check
        /// runs again at the next arrange. With detection off the sub-column count is reset and
        /// items are re-laid out. Otherwise a run is built from every container with a TimeItem;
        /// fixed-width items get a zero-length span. The callback is attached before starting, so a
        /// synchronous run also reports.
        /// </summary>
        internal void DoCollisionDetect()
        {
            if (OwningGanttRef.TurnOffAllCollisionDetect)
                return;
            _collisionDetectOutOfDate = false;
            if (tdt != null) tdt.NeverMind();
            if (!CollisionDetect)
            {
                subColumnsFromCollisionDetect = 0;
                this.InvalidateTimeItems(); // increaserowheight
            }
            else
            {
                tdt = new MelriLia.GTP.TimeDistinctThread();
                tdt.CollectConflictNotes = CollisionDetect_UseConflictAreas;
                tdt.OnCollisionDetectDone += this.CollisionDetectCallback;
                foreach (GanttRowItem gri in _internalindexofcontent)
                {
                    if (gri.TimeItem != null)
                    {
                        TimeDistinctItem t = new TimeDistinctItem();
                        TimeItem ti = gri.TimeItem;
                        t.Start = ti.Start;
                        t.Stop = ti.Stop;
                        if (ti.FixedWidthUse) t.Stop = ti.Start; // dodge harmfull detection
                        t.Reference = ti;
                        t.GroupKey = ti.CollisionGroup;
                        tdt.List.Add(t);
                    }
                }
                if (OwningGanttRef.CollisionDetectionSyncron)
                    tdt.Start_Syncron();
                else
                    tdt.Start(this);
            }
        }
        /// <summary>
        /// Highest distinct position from the last callback; 0 while detection is off.
        /// </summary>
        private int subColumnsFromCollisionDetect = 0;
        public int SubColumnsFromCollisionDetect
        {
            get { return subColumnsFromCollisionDetect; }
        }
        #region GanttRow Outside moved

        /// <summary>
        /// Items are only reset when a move is in progress and the row has a selection: with a
        /// Gantt its selected TimeItems, otherwise every item in this row. The state always ends as
        /// none.
        /// </summary>
        public void CancelMoveState()
        {
            if (MoveState != MoveState.none && this.SelectedIndex != -1)
            {
                if (OwningGanttRef != null)
                {
                    foreach (TimeItem x in OwningGanttRef.SelectedTimeItems)
                    {
                        ResetTimeItem(x);
                    }
                }
                else
                {
                    foreach (GanttRowItem gri in _internalindexofcontent)
                    {
                        ResetTimeItem(gri.TimeItem);
                    }
                }
            }
            MoveState = MelriLia.GTP.MoveState.none;
        }

        /// <summary>
        /// Null entries are skipped. Capture is released, the item returns to its normal parent,
        /// and a zero stop change is applied.
        /// </summary>
        private void ResetTimeItem(TimeItem x)
        {
            if (x == null)
                return;
            x.ReleasePointerCaptures();
            x.GanttRowItem.MoveBackToNormalParent();
            x.ApplyStopChange(new Point());
        }
        #endregion
        #region GanttRow UserMovePerformancce
        /// <summary>
        /// Used as a set keyed by the TimeItem itself, so an item queued twice is updated once.
        /// </summary>
        Dictionary<TimeItem, TimeItem> _updatelist = new Dictionary<TimeItem, TimeItem>();

        private bool _pendingUpdate;
        /// <summary>
        /// The first add schedules one dispatcher flush; later adds before it runs join the same
        /// batch. Three items moved in one pass are updated by a single dispatched call.
        /// </summary>
        internal void AddToPositionUpdateListIfNotThere(TimeItem timeItem)
        {
            // BindTimeItem after TaskSequence (http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcherpriority.aspx)
            // Build in layout changes will be done before this,
            // it could be due to scaling or move
            // this statement aggregates position updates for all TimeItems in this Row
            if (!_updatelist.ContainsKey(timeItem))
                _updatelist.Add(timeItem, timeItem);

            if (!_pendingUpdate)
            {
                _pendingUpdate = true;
                PerformTaskDispatched(this, () =>
                {
                    UpdatePositionAsync();
                });
            }
        }
        internal void UpdatePositionAsync()
        {
            // The flag is cleared first, so items added after this flush schedule a new one.
            _pendingUpdate = false;
            foreach (TimeItem timeItem in _updatelist.Values)
                timeItem.UpdatePositionAsync();
            _updatelist.Clear();
        }

        /// <summary>
        /// Queues the action on the element's dispatcher at Normal priority and returns without
        /// waiting for it.
        /// </summary>
        internal static void PerformTaskDispatched(DependencyObject disp, Action someAction)
        {
            disp.Dispatcher.RunAsync(global::Windows.UI.Core.CoreDispatcherPriority.Normal, new Windows.UI.Core.DispatchedHandler(
                   () => { someAction(); }));
        }

        /// <summary>
        /// Forwarded to the Gantt; calls must be paired with TimeItemInDispatchUpdateLeave, as
        /// ArrangeOverride does.
        /// </summary>
        internal void TimeItemInDispatchUpdateEnter()
        {
            if (OwningGanttRef != null)
                OwningGanttRef.TimeItemInDispatchUpdateEnter();
        }
        internal void TimeItemInDispatchUpdateLeave()
        {
            if (OwningGanttRef != null)
                OwningGanttRef.TimeItemInDispatchUpdateLeave();
        }
        /// <summary>
        /// True only during a move state for an item that holds pointer capture; gesture-driven
        /// moves without capture return false.
        /// </summary>
        internal bool IsThisPartOfCurrentMove(TimeItem timeItem)
        {
            if (MoveState != MoveState.none)
                if (timeItem.IsMouseCaptured)
                    return true;
            return false;
        }
        #endregion
    }
}
