/*
 * Implements one row of a Gantt chart as a ListBox whose item containers are GanttRowItem objects
 * laid out on a GanttRowCanvas. The row finds and registers with its owning Gantt by walking up
 * the visual tree, and it unregisters and releases its items when it leaves that tree. Arrange
 * passes run any pending collision detection, move the row to follow its date scaler, and
 * reposition the item containers only while the row is on screen. Mouse handlers driven by the
 * Gantt keep a MoveState for move, resize and link creation, and they commit the change on mouse
 * up. Queued position updates and the initial follow step are run later through the element's
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace MelriLia.GTP
{
/// <summary>
/// A list control whose items are placed on a time axis given by a DateScaler. That scaler can be
/// assigned to the row directly or taken from the owning Gantt.
/// </summary>
public class GanttRow : ListBox
{
  /// <summary>
  /// The last size and gantt-relative position seen by GanttRow_LayoutUpdated, along the axis
  /// across time. When these change, the gantt's links are invalidated.
  /// </summary>
  private double _lastSeenActualWidth;
  private double _lastSeenActualHeight;
  private Point _lastSeenPosition;

  #region init
  /// <summary>
  /// Shared by all rows. The first constructed row loads both, and every later row reuses the same
  /// instances.
  /// </summary>
  private static Style _defaultStyle;
  private static ItemsPanelTemplate _itemsPanelTemplate;

        /// <summary>
        /// Defaults to true. GanttRow_LayoutUpdated flips it so that it tracks
        /// MyExtensions.IsVisible for this row relative to the gantt, and then reports the change
        /// to the gantt.
        /// </summary>
        public static DependencyProperty ShowStatusProperty = DependencyProperty.Register("ShowStatus", typeof(bool), typeof(GanttRow), new PropertyMetadata(true, new PropertyChangedCallback(ShowStatusPropertyChanged)));
        private static void ShowStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowStatus
        {
            get { return (bool)GetValue(ShowStatusProperty); }
            set { SetValue(ShowStatusProperty, value); }
        }
        /// <summary>
        /// Starts as true, so InvalidateTimeItems requests no measure until the first
        /// ArrangeOverride has cleared it.
        /// </summary>
        private bool _invalidTimeItems = true;
        private MoveState _movestate=MoveState.none;
  /// <summary>
  /// Subscribes to selection and layout updates, and installs the shared panel template and
  /// container style. The unclipped move canvas is created here but is only attached to the tree by
  /// the first MoveToMoveCanvas.
  /// </summary>
  public GanttRow()
        {
            this._internalindexofcontent = new ObservableCollection<GanttRowItem>();
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            this.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(GanttRow_SL_SelectionChanged);
            this.LayoutUpdated += new EventHandler(GanttRow_LayoutUpdated);

            // Only the style is tested, because InitDefaultStyleAndItemsPanelTemplate always
            // assigns both statics together.
            if (_defaultStyle == null)
                {
                    InitDefaultStyleAndItemsPanelTemplate();
                }

                ItemsPanel = _itemsPanelTemplate;
                ItemContainerStyle = _defaultStyle;

            _unclipedcanvasformove = new Canvas();
        }

        /// <summary>
        /// Parses runtime XAML into an items panel of GanttRowCanvas and a GanttRowItem style. The
        /// style's template is a transparent Grid holding a ContentPresenter with a margin of 2 on
        /// every side. The "l" prefix maps to the library's namespace in the GTP.NET.SL assembly.
        /// </summary>
        private void InitDefaultStyleAndItemsPanelTemplate()
        {
            string sNS = "xmlns:l='clr-namespace:MelriLia.GTP;assembly=GTP.NET.SL'";

                _itemsPanelTemplate =
                    System.Windows.Markup.XamlReader.Load(
                    "<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " + sNS + ">" +
                        "<l:GanttRowCanvas/>" +
                    "</ItemsPanelTemplate>") as ItemsPanelTemplate;
                _defaultStyle = System.Windows.Markup.XamlReader.Load(
            @"<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " + sNS + @" TargetType='l:GanttRowItem'><Setter Property='Template'>  <Setter.Value>     <ControlTemplate  TargetType='l:GanttRowItem'>       <Grid         Name='Border'         Background='transparent'>         <ContentPresenter Margin='2,2,2,2'/>       </Grid>     </ControlTemplate>   </Setter.Value>  </Setter></Style>") as Style;
        }
        #endregion

  #region mouseevents
  #region on time item changed
  public event System.EventHandler<OnTimeItemChangeArgs> OnTimeItemChange;
  
  /// <summary>
  /// Lets subscribers veto or rewrite a pending time change through the ref parameter. If Allow is
  /// false the diff becomes zero, and otherwise it takes the handler's Diff. With no subscriber,
  /// diff is returned unchanged. For example, a handler that clears Allow on a two-hour drag makes
  /// the caller apply zero.
  /// </summary>
  internal void RaiseOnTimeItemChangeEvent(TimeItem ti, ref TimeSpan diff)
  {
   if (this.OnTimeItemChange != null)
   {
    OnTimeItemChangeArgs v = new OnTimeItemChangeArgs() { TimeItem = ti, Diff = diff, MoveState = MoveState };
    this.OnTimeItemChange(this, v);
    if (!v.Allow)
    {
     diff = TimeSpan.Zero;
    }
    else
    {
     diff = v.Diff;
    }
   }
  }
  #endregion


  /// <summary>
  /// These background mouse events are raised only through the Channeled methods below, which the
  /// gantt calls.
  /// </summary>
  public event MouseEventHandler MouseEnterGanttRowBackground;

  public event MouseEventHandler MouseLeaveGanttRowBackground;

  public event MouseButtonEventHandler MouseLeftButtonDownGanttRowBackground;

  public event MouseButtonEventHandler MouseLeftButtonUpGanttRowBackground;

  public event MouseEventHandler MouseMoveGanttRowBackground;
  #endregion

  #region mousedrawrelated

  //the gantt object kindly asks us to fire these events
  internal void ChanneledMouseLeftButtonDown(MouseButtonEventArgs e)
  {
   if (this.MouseLeftButtonDownGanttRowBackground != null)
    this.MouseLeftButtonDownGanttRowBackground(this, e);
  }
  internal void ChanneledMouseLeftButtonUp(MouseButtonEventArgs e)
  {
   if (this.MouseLeftButtonUpGanttRowBackground != null)
    this.MouseLeftButtonUpGanttRowBackground(this, e);
  }
  internal void ChanneledMouseEnter(MouseEventArgs e)
  {
   if (this.MouseEnterGanttRowBackground != null)
    this.MouseEnterGanttRowBackground(this, e);
  }
  internal void ChanneledMouseLeave(MouseEventArgs e)
  {
   if (this.MouseLeaveGanttRowBackground != null)
    this.MouseLeaveGanttRowBackground(this, e);
  }
  internal void ChanneledMouseMove(MouseEventArgs e)
  {
   if (this.MouseMoveGanttRowBackground != null)
    this.MouseMoveGanttRowBackground(this, e);
  }
    /// <summary>
    /// Forwards every selection change in this row to the owning gantt, so selection can be
    /// coordinated across rows.
    /// </summary>
    protected virtual void GanttRow_SL_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.OwningGanttRef != null)
            this.OwningGanttRef.SelectionChanged(this, e);
    }

  #endregion

  #region inRepresenterring Gantt
  /// <summary>
  /// The owning gantt's scaler, or null while no gantt has been found.
  /// </summary>
  public DateScaler GanttDateScaler
  {
   get
   {
    Gantt g = OwningGanttRef ;
    if (g != null)
     return g.DateScaler;
    return null;
   }
  }
        /// <summary>
        /// Visibility relative to the gantt, set on every arrange that has a gantt.
        /// </summary>
        private bool _isvis;
        private RowScreenStatus _rowvisibleOnLastArrange;

  /// <summary>
  /// The visual parent seen at the last check. The ancestor search is rerun only when this parent
  /// changes to a non-null value.
  /// </summary>
  private DependencyObject _lastseenparent;
        private Gantt _owningGanttRef;

        /// <summary>
        /// Resolves the gantt lazily on first use. Once a gantt is found, this getter does not look
        /// again; only OwningContentControl and LayoutUpdated-driven paths trigger a recheck.
        /// </summary>
        public Gantt OwningGanttRef
        {
            get
            {
                if (_owningGanttRef == null)
                   CheckForOwningGanttRef();
                   return _owningGanttRef;
            }

        }
        ContentControl _owningContentControl;

        /// <summary>
        /// Rechecks the visual parent on every read, so reading this can register the row with a
        /// different gantt or clean it up.
        /// </summary>
        public ContentControl OwningContentControl
        {
         get
         {
          CheckForOwningGanttRef();
          return _owningContentControl;
         }
        }
        /// <summary>
        /// Exceptions from the tree query are swallowed, and the previous state is kept. When the
        /// parent becomes null, only the cached parent is updated, and the old gantt reference
        /// stays in place.
        /// </summary>
        void CheckForOwningGanttRef()
        {
            try
            {
                DependencyObject dobj = VisualTreeHelper.GetParent(this);
                if (dobj != _lastseenparent)
                {
                    _lastseenparent = dobj;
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
        /// Walks up from the row, and the first Gantt found wins. If it differs from the previous
        /// one, the row unregisters from the old gantt and registers with the new. The nearest
        /// ContentControl between the row and the gantt is recorded, or null if there is none.
        /// </summary>
        internal void InitAncestorGanttRef()
        {
           Gantt premovinggantt = _owningGanttRef;
           _owningGanttRef = null;
           _owningContentControl = null;
           //do a really dum search up first checking for gantt control
          for (DependencyObject dobj = VisualTreeHelper.GetParent(this); dobj != null; dobj = VisualTreeHelper.GetParent(dobj))
           {
            if (dobj is Gantt)
            {
             _owningGanttRef = dobj as Gantt;
             if (_owningGanttRef != premovinggantt)
             {
              if (premovinggantt != null)
               premovinggantt.UnRegisterGanttRow(this);
              _owningGanttRef.RegisterGanttRow(this);
             }
             return;
            }
            // The null test keeps the nearest ContentControl, not outer ones.
            if ((dobj is ContentControl) && (_owningContentControl == null))
             _owningContentControl = dobj as ContentControl;
           }

           // No gantt was found above the row any more. The old reference is restored briefly so
           // that clearing ItemsSource in CleanForFree runs ClearContainerForItemOverride with the
           // gantt still known, which tells it about each freed TimeItem.
           if (premovinggantt != null)
           {
            _owningGanttRef = premovinggantt;
            CleanForFree();
            premovinggantt.UnRegisterGanttRow(this);
            _owningGanttRef = null;
            _owningContentControl = null;
           }
        }

        /// <summary>
        /// Clears the selection before the items, so releasing the containers does not happen while
        /// an item is still selected. It also detaches the directly assigned scaler.
        /// </summary>
        void CleanForFree()
        {
            SelectedItem = null;
            ItemsSource = null;

            _owningGanttRef = null;
            // Through the property, so the old scaler's event handler is removed as well.
            DateScaler = null;
        
        }

        /// <summary>
        /// A scaler set on the row itself. When non-null it overrides the gantt's scaler in
        /// EffectiveDateScaler.
        /// </summary>
        private DateScaler _dateScalerDirectlyAssigned;

        /// <summary>
        /// Moves the OnTimeItemPositionsOutOfDate subscription from the old scaler to the new one.
        /// Assigning the same instance again unsubscribes and resubscribes, so at most one handler
        /// is attached.
        /// </summary>
        public DateScaler DateScaler
        {
            get { return _dateScalerDirectlyAssigned; }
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
        /// Prefers the directly assigned scaler and falls back to the gantt's. It is null when
        /// neither exists.
        /// </summary>
        public DateScaler EffectiveDateScaler
        {
            get
            {
                if (_dateScalerDirectlyAssigned == null)
                {
                    return GanttDateScaler;
                }
                else
                    return _dateScalerDirectlyAssigned;
            }
        }

        /// <summary>
        /// Refreshes the screen status, then requests at most one measure between arranges.
        /// ArrangeOverride clears the flag, so repeated calls before the next arrange only update
        /// the status.
        /// </summary>
        internal void InvalidateTimeItems()
        {
            UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid();
            if (!_invalidTimeItems)
            {
                _invalidTimeItems = true;
                InvalidateMeasure();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Items may already be present before the template exists, so their positions are
            // marked out of date once the template is applied.
            InvalidateTimeItems();
        }
        #region collisiondetect
        /// <summary>
        /// Runs in this order: pending collision detection first, so that sub columns are current;
        /// then the row's own follow position; then the per-item positions. Items are positioned
        /// only when the row is on screen, and the gantt is told when that batch begins and ends.
        /// </summary>
        protected override Size ArrangeOverride(Size availableSize)
        {
            // Reset before positioning, with or without a gantt, so a later InvalidateTimeItems
            // can request another measure pass.
            _invalidTimeItems = false;
            if (OwningGanttRef != null)
            {
             _isvis = MyExtensions.IsVisible(this, OwningGanttRef);
            
             if (_collisionDetectOutOfDate) DoCollisionDetect();
             UpdatePosition();
            }
            UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid();
            // Rows off screen skip the per-item work. GanttRow_LayoutUpdated invalidates arrange
            // again when the row comes back on screen.
            if (RowvisibleOnLastArrange == RowScreenStatus.onscreen)
                {
             TimeItemInDispatchUpdateEnter();
             foreach (GanttRowItem gri in _internalindexofcontent)
             {
              gri.UpdatePosition();
             }
             TimeItemInDispatchUpdateLeave();
            }
            return base.ArrangeOverride(availableSize);
        }

        /// <summary>
        /// Only stores the current screen status. ArrangeOverride and GanttRow_LayoutUpdated
        /// compare against it.
        /// </summary>
        void UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid()
        {
          _rowvisibleOnLastArrange = CurrentlyOnScreen();
        }

  
 

        /// <summary>
        /// _CollisionDetect is the user switch, tdt is the most recent detection run, and
        /// _collisionDetectOutOfDate means a run is pending for the next arrange.
        /// </summary>
        private bool _CollisionDetect = true;
        private TimeDistinctThread tdt = null;
        private bool _collisionDetectOutOfDate = false;

        /// <summary>
        /// Gets the screen status of the row from the last arrange
        /// </summary>
        internal RowScreenStatus RowvisibleOnLastArrange
        {
            get { return _rowvisibleOnLastArrange; }
        }
        /// <summary>
        /// Maps the row's corners into gantt coordinates. It returns Rect.Empty when there is no
        /// gantt, when the row is not visible to it, or when no transform can be obtained.
        /// </summary>
        public Rect CurrentRowPositionInGanttCoords()
        {
         Gantt g = OwningGanttRef;
         if ((g != null)&& MyExtensions.IsVisible(this, g))
         {
           GeneralTransform gt = GetTransformToGantt();
           if (gt != null)
           {
             Point tl = TransformToVisual(g).Transform(new Point(0, 0));
             Point br = TransformToVisual(g).Transform(new Point( ActualWidth,  ActualHeight));
             return new Rect(tl, br);
           }
         }
         return Rect.Empty;
        }
        /// <summary>
        /// Compares the row's bounds in gantt coordinates with the gantt's size. Any overlap counts
        /// as onscreen, and onscreen is also the answer when there is no gantt or no transform. For
        /// example, with a gantt of 800x600, a row whose top-left is (0,650) is belowortheright,
        /// and one whose bottom-right is (900,-5) is aboveortotheleft. The below/right test runs
        /// first.
        /// </summary>
        public RowScreenStatus CurrentlyOnScreen()
        {
         RowScreenStatus st = RowScreenStatus.onscreen;
         Gantt g = OwningGanttRef;
         if (g != null)
         {
          GeneralTransform gt = GetTransformToGantt();
          if (gt != null)
          {
           Point tl = gt.Transform(new Point(0,0));
           Point br = gt.Transform(new Point( ActualWidth,  ActualHeight));

           if ((tl.X > g.ActualWidth) || (tl.Y > g.ActualHeight))
            st = RowScreenStatus.belowortheright;
           else if ((br.X < 0) || (br.Y < 0))
            st = RowScreenStatus.aboveortotheleft;
          }
         }

         return st;
        }

        /// <summary>
        /// Returns a transform only while the gantt is visible under the application root. If
        /// TransformToVisual throws, for example when the elements are not in one tree, the result
        /// is null.
        /// </summary>
        private GeneralTransform GetTransformToGantt()
        {
         Gantt g = OwningGanttRef;
         if (g == null) return null;
         GeneralTransform gt=null;
         try
         {
          if (MyExtensions.IsVisible(g, Application.Current.RootVisual))
           gt = TransformToVisual(g);
         }
         catch
         {
          return null;
         }
         return gt;
        }

        /// <summary>
        /// The scaler raises this when time positions must be recomputed, for example after a pan
        /// or zoom.
        /// </summary>
        protected virtual void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateTimeItems();
        }

        private bool _FollowDateScalerPosition=false;


        /// <summary>
        /// Turning this on parks the row at the translate offset (-100,-100) and queues an
        /// UpdatePosition on the dispatcher, which replaces that offset with the real one. Turning
        /// it off leaves the current RenderTransform as it is.
        /// </summary>
        public bool FollowDateScalerPosition
        {
            get { return _FollowDateScalerPosition; }
            set
            {
                if (_FollowDateScalerPosition != value)
                {
                    _FollowDateScalerPosition = value;
                    if (_FollowDateScalerPosition)
                    {
                       RenderTransform = new TranslateTransform
                                      {
                                       X = -100,
                                       Y = -100
                                      };
                       PerformTaskDispatched(this, () => { UpdatePosition(); });
                    }
                }
            }
        }
        /// <summary>
        /// internal positioning for 
        /// </summary>
        protected virtual void UpdatePosition()
        {
         if ((OwningGanttRef != null) && (EffectiveDateScaler != null))
          {
            DependencyObject parent = VisualTreeHelper.GetParent(this)  ;
            if (parent is UIElement)
            {
             GeneralTransform gt =
                 EffectiveDateScaler.TransformToVisual(parent as UIElement);
                     Point absolutePositionInCanvas = gt.Transform(new Point(0, 0));

             if (EffectiveDateScaler.ScheduleMode)
             {
              if (FollowDateScalerPosition)
              {
                            if (RenderTransform is TranslateTransform && ((RenderTransform as TranslateTransform).Y == absolutePositionInCanvas.Y))
                            { }
                            else
                                RenderTransform = new TranslateTransform
                                                      {
                                                          Y = absolutePositionInCanvas.Y
                                                      };
               }
              
              // A height that differs from the scaler's makes the gantt resize the row
              // asynchronously, rather than resizing it here in the middle of a layout pass.
              if (Height != EffectiveDateScaler.ActualHeight)
              {
               OwningGanttRef.AsyncUpdateOfWidth(this);
              }

             }
             else
             {
              
                        if (FollowDateScalerPosition)
                        {
                            if (RenderTransform is TranslateTransform && ((RenderTransform as TranslateTransform).X == absolutePositionInCanvas.X))
                            { }
                            else
                                RenderTransform = new TranslateTransform
                                {
                                    X = absolutePositionInCanvas.X
                                };
               }
              // The expected width is one less than the scaler's. For example, a scaler at 500
              // wide and a row at 480 triggers AsyncUpdateOfWidth, while a row at 499 does not. A
              // scaler of width 0 never triggers it.
              if ((Width != EffectiveDateScaler.ActualWidth - 1) && (EffectiveDateScaler.ActualWidth > 0))
              {
               OwningGanttRef.AsyncUpdateOfWidth(this);
              }
             }
            }
          }
        }
        /// <summary>
        /// A layout handler that reruns UpdatePosition.
        /// </summary>
        private void _lastpassParentsParent_LayoutUpdated(object sender, EventArgs e)
        {
            UpdatePosition();
        }
        #endregion


        #endregion

        #region indexofcontent

        /// <summary>
        /// Holds the containers realized for this row. PrepareContainerForItemOverride adds them
        /// and ClearContainerForItemOverride removes them. Arrange, collision detection and
        /// GetGanttRowItemFromObject read them. Assigning a new collection does not carry the old
        /// entries over.
        /// </summary>
        private ObservableCollection<GanttRowItem> _internalindexofcontent;
        public ObservableCollection<GanttRowItem> InternalIndexOfContent
        {
            get { return _internalindexofcontent; }
            set { _internalindexofcontent = value; }
        }
        /// <summary>
        /// Binds the container to this row and its item, then indexes it. The first prepared
        /// container reveals the items panel, and a GanttRowCanvas is initialised with this row
        /// just once.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as GanttRowItem).Init(this, item);

            _internalindexofcontent.Add(element as GanttRowItem);

            // Set once and never reset. RefreshTransformForMoveCanvas needs it, so a container
            // must have been prepared before any move.
            if (_normalParent == null)
            {
                _normalParent = VisualTreeHelper.GetParent(element) as Panel;
                if (_normalParent is GanttRowCanvas)
                   (_normalParent as GanttRowCanvas).FastInitGanttRow(this);
            }
        }
        /// <summary>
        /// Invalidates arrange so the container created here is positioned on the next pass.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            InvalidateArrange();
            return new GanttRowItem();
        }
        private Panel _normalParent = null;
        private Canvas _unclipedcanvasformove;
        /// <summary>
        /// Notifies the gantt first, while the container still holds its TimeItem, then cleans the
        /// container and removes it from the index.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (OwningGanttRef != null)
             OwningGanttRef.TimeItemAboutToBeCleanedForFree((element as GanttRowItem).TimeItem);
            (element as GanttRowItem).CleanForFree();
            base.ClearContainerForItemOverride(element, item);
            _internalindexofcontent.Remove(element as GanttRowItem);

        }
        /// <summary>
        /// GanttRowItem objects placed directly in Items serve as their own containers.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GanttRowItem;
        }
        #endregion

        #region move handling
        /// <summary>
        /// Reports every real transition to the gantt with both the old and the new state. Setting
        /// the current value does nothing.
        /// </summary>
        public MoveState MoveState
        {
            get { return _movestate; }
            internal set
            {
             if (_movestate != value)
             {
              MoveState oldState = _movestate;
              _movestate = value;
              if (OwningGanttRef != null)
               OwningGanttRef.UpdateMoveState(this, oldState, _movestate);
             }
            }
        }

        /// <summary>
        /// Chooses the drag mode at mouse down and stores the press point that later diffs are
        /// measured from. Link-create mode takes precedence. Otherwise AllowMove gives move, and a
        /// resize edge then overrides it even when AllowMove is false, with the west edge tested
        /// first. If nothing applies, the state is left unchanged. The event is always marked
        /// handled.
        /// </summary>
        public virtual void HandleMouseDown(TimeItem timeItem, Point positionInRow, Point positionInTimeItem, ref bool handled)
        {
         // Multi-selection is only updated when no drag is in progress.
         if ((MoveState == MoveState.none) && (OwningGanttRef != null))
                    OwningGanttRef.UpdateMultiSelect(timeItem);

         _downpoint = positionInRow;

         if ((OwningGanttRef != null) && (OwningGanttRef.InteractionMode == InteractionMode.LinkCreate))
         {
          MoveState = MelriLia.GTP.MoveState.linkCreate;
         }
         else
         {
          if (timeItem.AllowMove)
           MoveState = MelriLia.GTP.MoveState.move;

          if (timeItem.PointInResizeWArea(positionInTimeItem))
           MoveState = MelriLia.GTP.MoveState.resizew;
          else if (timeItem.PointInResizeEArea(positionInTimeItem))
           MoveState = MelriLia.GTP.MoveState.resizee;
         }

         handled = true;
        }

        Point _downpoint;

        /// <summary>
        /// Applies the offset from the press point to the dragged item, and does so only while the
        /// item holds the mouse capture or the input is a gesture. Move shifts both ends, a resizee
        /// drag shifts only the end, and a resizew drag shifts only the start.
        /// rowsChangedReMeassure is set only when the gantt auto-scrolled rows.
        /// </summary>
        public virtual void HandleMouseMove(TimeItem timeItem, Point positionGanttRow, Point positionTimeItem, bool isGesture, out bool rowsChangedReMeassure
                                    , bool allowRowScroll)
        {
            rowsChangedReMeassure = false;
            if (MoveState != MoveState.none)
            {
                Point tslocal = positionGanttRow;
             if (timeItem.IsMouseCaptured || isGesture)
             {
                Point movediff = new Point
                {
                    X = tslocal.X - _downpoint.X,
                    Y = tslocal.Y - _downpoint.Y
                };
              // Zero offsets are skipped entirely, so nothing is redrawn for them.
              if ((movediff.X != 0) || (movediff.Y != 0))//worksaround windowless mode acceleration issue
              {
                 if (MoveState == MoveState.move)
                 {
                  if (OwningGanttRef != null)
                   OwningGanttRef.UpdatePositionOnThisAndSelected(timeItem, movediff, movediff);
                  else
                   timeItem.UpdatePosition(movediff, movediff);
                 }
                 if (MoveState == MoveState.resizee)
                     timeItem.UpdatePosition(new Point(0, 0), movediff);
                 if (MoveState == MoveState.resizew)
                     timeItem.UpdatePosition(movediff, new Point(0, 0));
                 if (MoveState == MoveState.linkCreate)
                 {
                  if (OwningGanttRef != null)
                  {
                   // The line is drawn on the gantt's temporary canvas, from the source item's
                   // rectangle to a zero-size rectangle at the pointer.
                   GeneralTransform g = TransformToVisual(OwningGanttRef.CanvasForTemporaryDrawing);                  
                   Point posti = timeItem.TransformToVisual(OwningGanttRef.CanvasForTemporaryDrawing).Transform(new Point(0, 0));
                   Rect toDrawFrom =  timeItem.GetRect(posti);

                   TimeItemLinkItem.DrawLinkWhileItIsDraggedOut(OwningGanttRef, OwningGanttRef.CanvasForTemporaryDrawing, toDrawFrom, new Rect(g.Transform(tslocal), new Size()));
                  }
                 }

                 // Pointer overshoot past the scaler along the time axis pans the scaler by half
                 // the overshoot. The press point is shifted by the same amount so the next diff
                 // includes the panned distance. For example, at Y -30 the scaler pans by -15 and
                 // _downpoint.Y rises by 15.
                 if (EffectiveDateScaler.ScheduleMode)
                 {
                  if (tslocal.Y < 0)
                  {
                   EffectiveDateScaler.Pan((tslocal.Y) / 2);
                   _downpoint.Y -= (tslocal.Y) / 2;
                  }
                  if (tslocal.Y > EffectiveDateScaler.ActualHeight)
                  {
                   EffectiveDateScaler.Pan((tslocal.Y - EffectiveDateScaler.ActualHeight) / 2);
                            _downpoint.Y -= (tslocal.Y - EffectiveDateScaler.ActualHeight) / 2;
                  }
                            // In schedule mode rows lie side by side, so leaving the row
                            // horizontally asks the gantt whether to scroll rows, with the
                            // direction given by the sign.
                            if ((OwningGanttRef != null) && allowRowScroll)
                            {
                                if (tslocal.X < 0 || (tslocal.X > ActualWidth))
                                {
                                    rowsChangedReMeassure = OwningGanttRef.ConsiderRowAutoScroll(timeItem, tslocal.X < 0);
                                }
                            }
                        }
                        else
                        {
                  if (tslocal.X < 0)
                  {
                   EffectiveDateScaler.Pan((tslocal.X) / 2);
                   _downpoint.X -= (tslocal.X) / 2;
                  }
                  if (tslocal.X > EffectiveDateScaler.ActualWidth)
                  {
                   // For example, with a scaler 1000 wide and the pointer at X 1040, the pan is 20
                   // and _downpoint.X drops by 20.
                   double panby = (tslocal.X - EffectiveDateScaler.ActualWidth) / 2;
                   EffectiveDateScaler.Pan(panby);
                   _downpoint.X -= panby;
                  }
                            // In the horizontal layout, leaving the row above or below asks the
                            // gantt whether to scroll rows.
                            if ((OwningGanttRef != null)&& allowRowScroll)
                            {
                                if (tslocal.Y < 0 || (tslocal.Y > ActualHeight))
                                {
                                    rowsChangedReMeassure = OwningGanttRef.ConsiderRowAutoScroll(timeItem, tslocal.Y < 0);
                                }
                            }
                        }

                    }
                }
            }

            // The cursor is refreshed on every move, even when no drag is in progress.
            HandleCursor(timeItem, positionTimeItem);
        }

        /// <summary>
        /// Uses an arrow by default. Over an item's active area, a resize edge shows SizeWE, or
        /// SizeNS in ScheduleMode, unless the item uses a fixed width; elsewhere in that area it
        /// shows Hand. With a null item, no cursor is set.
        /// </summary>
        protected virtual void HandleCursor(TimeItem timeItem, Point p)
        {
         
            Cursor c = Cursors.Arrow;
            if (timeItem != null)
            {

                if (timeItem.IsPointOverActiveArea(p))
                {
                 if (!timeItem.FixedWidthUse &&(timeItem.PointInResizeWArea(p) || timeItem.PointInResizeEArea(p)))
                 {
                  c = Cursors.SizeWE;
                  if (EffectiveDateScaler.ScheduleMode)
                   c = Cursors.SizeNS;
                 }
                 else
                  c = Cursors.Hand;
                }
                timeItem.Cursor = c;
            }
        }
        #endregion
        /// <summary>
        /// Commits the drag using the total offset from the press point, which includes any pan
        /// adjustments. With a gantt, a move is applied through it so the selected items move too.
        /// Link creation clears the temporary drawing and passes the release point in gantt
        /// coordinates. MoveState is reset to none in every case, even without capture.
        /// </summary>
        public virtual void HandleMouseUp(TimeItem timeItem, Point positionGanttRow, bool isGesture)
        {
         if (MoveState != MoveState.none)
         {
          if (timeItem.IsMouseCaptured || isGesture)
          {
           Point tslocal = positionGanttRow;
           Point movediff=new Point();
           {
            movediff.X = tslocal.X - _downpoint.X;
            movediff.Y = tslocal.Y - _downpoint.Y;
            if ((movediff.X != 0) || (movediff.Y != 0))
            {
             if (MoveState == MoveState.move)
             {
              if (OwningGanttRef != null)
               OwningGanttRef.ApplyStartAndStopChange(movediff);
              else
               timeItem.ApplyStartAndStopChange(this, movediff);
             }
             else
              if (MoveState == MoveState.resizee)
              {
               timeItem.ApplyStopChange(movediff);
              }
              else
               if (MoveState == MoveState.resizew)
               {
                timeItem.ApplyStartChange(movediff);
               }
               else
               if (MoveState == MoveState.linkCreate)
               {
                if (OwningGanttRef != null)
                {
                 OwningGanttRef.CanvasForTemporaryDrawing.Children.Clear();
                 OwningGanttRef.HandleLinkCreate(timeItem, TransformToVisual(OwningGanttRef).Transform(positionGanttRow));
                }
               }
             
            }
           }
          }
         }
         MoveState = MoveState.none;
        }

        /// <summary>
        /// Linear search by reference equality on the bound item. It returns null when the item has
        /// no realized container.
        /// </summary>
        public virtual GanttRowItem GetGanttRowItemFromObject(Object o)
        {
            foreach (GanttRowItem gri in _internalindexofcontent)
            {
                if (gri.Item == o)
                    return gri;
            }
            return null;
        }

        /// <summary>
        /// Prefers the gantt's canvas for row move canvases, and without a gantt it uses the
        /// nearest Grid ancestor. It returns null if neither exists.
        /// </summary>
        protected Panel GetSuperParent()
        {
         if (OwningGanttRef != null)
         {
          return OwningGanttRef.CanvasForRowMoveCanvases;
         }
            DependencyObject dob = VisualTreeHelper.GetParent(this);
            while (dob != null)
            {
                if (dob is Grid)
                    return dob as Panel;
                dob = VisualTreeHelper.GetParent(dob);
            }
            return null;
        }
        /// <summary>
        /// Lifts an item onto the unclipped move canvas so it can be dragged past the row's bounds.
        /// The canvas is attached to the super parent the first time only, raised to z-index 1000,
        /// and aligned with the normal panel before the item is added. Nothing happens if the item
        /// is already there.
        /// </summary>
        public virtual void MoveToMoveCanvas(GanttRowItem GanttRowItem)
        {
            Panel p2; FrameworkElement fe;
            GanttRowItem.TimeItem.GetMovableAndParent(out fe, out p2);
            if (p2 != _unclipedcanvasformove)
            {

                if (VisualTreeHelper.GetParent(_unclipedcanvasformove) == null)
                {
                    GetSuperParent().Children.Add(_unclipedcanvasformove);

                }
                Canvas.SetZIndex(_unclipedcanvasformove, 1000);
                RefreshTransformForMoveCanvas();
                GanttRowItem.TimeItem.SetToMoveCanvas(_unclipedcanvasformove);
            }
        }
        /// <summary>
        /// Places the move canvas so that its origin matches the normal panel's origin within the
        /// move canvas's parent, which keeps item coordinates identical on both. It needs
        /// _normalParent to be set and the move canvas to be attached.
        /// </summary>
        internal void RefreshTransformForMoveCanvas()
        {
            GeneralTransform toworking = _normalParent.TransformToVisual(_unclipedcanvasformove.Parent as Panel);
            TranslateTransform tt = new TranslateTransform();
            tt.X = toworking.Transform(new Point(0, 0)).X;
            tt.Y = toworking.Transform(new Point(0, 0)).Y;
            _unclipedcanvasformove.RenderTransform = tt;
        }
        /// <summary>
        /// Acts only when the item currently sits on the move canvas. Its position is recomputed
        /// after it returns, because the two panels may have moved apart.
        /// </summary>
        public virtual void MoveBackToNormalParent(GanttRowItem GanttRowItem_SL)
        {
            Panel p2; FrameworkElement fe;
            GanttRowItem_SL.TimeItem.GetMovableAndParent(out fe, out p2);
            if (p2 == _unclipedcanvasformove)
            {
                GanttRowItem_SL.TimeItem.SetToNormalCanvas(_unclipedcanvasformove);
                GanttRowItem_SL.TimeItem.UpdatePosition();
            }
        }
        /// <summary>
        /// The bounds are inclusive, so (0,0) and (ActualWidth,ActualHeight) both count as inside.
        /// </summary>
        public virtual bool IsPointInside(Point p)
        {
            if ((p.X >= 0) && (p.Y >= 0) && (p.X <= ActualWidth) && (p.Y <= ActualHeight))
                return true;
            return false;
        }
        #region ontimeitem user drawing
        /// <summary>
        /// Lets handlers draw custom content for a time item. UserDrawTimeItem raises it once per
        /// call.
        /// </summary>
        public event EventHandler<NotifyTimeItem> OnUserDrawTimeItem;

        public virtual void UserDrawTimeItem(TimeItem timeItem)
        {
         if (this.OnUserDrawTimeItem != null)
          this.OnUserDrawTimeItem(this, new NotifyTimeItem() { TimeItem = timeItem });
        }
        #endregion

        /// <summary>
        /// Copied into the detection run as CollectConflictNotes at the next DoCollisionDetect.
        /// Changing it does not schedule a run by itself.
        /// </summary>
        public bool CollisionDetect_UseConflictAreas
        {
         get { return _collisionconflict; }
         set { _collisionconflict = value; } 
        }
        private bool _collisionconflict=false;

  #region collisiondetect
        /// <summary>
        /// Any TimeItem depending on start and stop should be in order of start descending to detect collision
        /// </summary>
        public bool CollisionDetect
        {
            get { return _CollisionDetect; }
            set
            {
                // Marks detection as pending even when the value is unchanged.
                _CollisionDetect = value;
                CollisionDetectOutOfDate();
            }
        }
  /// <summary>
  /// Coalesces requests, so arrange is invalidated only on the first mark. DoCollisionDetect clears
  /// the flag.
  /// </summary>
  internal void CollisionDetectOutOfDate()
        {
         if (!_collisionDetectOutOfDate)
         {
          _collisionDetectOutOfDate = true;
          InvalidateArrange();
         }
        }

        private int subColumnsFromCollisionDetect = 0;
  /// <summary>
  /// Runs when a detection pass completes. Each item's DistinctPosition becomes a sub column
  /// offset: position 0 and position 1 both give 0, and position n gives (n-1) times
  /// CollisionTimeItemOffset. For example, with an offset of 5, positions 1, 2 and 3 give 0, 5 and
  /// 10. The highest position is kept for height growth. Without a gantt no item is updated, and
  /// the maximum stays 0.
  /// </summary>
  private void CollisionDetectCallback(object sender, EventArgs e)
  {
            int maxSubColumn = 0;
   for (int i = 0; i < tdt.List.Count; i++)
   {
    TimeDistinctItem tdi = tdt.List[i];
    if ((tdi.Reference != null) && (OwningGanttRef != null))
    {
                    OwningGanttRef.HandleCollisionDetect(this, tdi);
                    if (tdi.DistinctPosition == 0)
                   {
                    tdi.Reference.SubColumn = 0;
      
                   }
                    else
                   {
                    tdi.Reference.SubColumn = (tdi.DistinctPosition - 1) * CollisionTimeItemOffset;
                   }
                    maxSubColumn = Math.Max(maxSubColumn, tdi.DistinctPosition);

                    // Conflict areas updated in this pass receive this timestamp, so the drop call
                    // that follows can remove those left from earlier passes.
                    DateTime tstamp = DateTime.Now;
                    if (tdt.CollectConflictNotes)
                    {
                        if (tdi.CollisionNotes != null)
                        {
                            tdi.Reference.UpdateConflictAreas(tdi.CollisionNotes, tstamp);
                        }
                    }

                    tdi.Reference.DropAllConflictAreasNonEqualToTimeStamp(tstamp);
    }
   }
            subColumnsFromCollisionDetect = maxSubColumn;

   // The needed size is the start height plus one offset per position beyond the first. For
   // example, a start of 20, an offset of 5 and a maximum position of 3 give 30. Handlers may
   // replace the value. ScheduleMode writes MinWidth instead of MinHeight, and nothing is written
   // when the value already matches.
   if (IncreaseRowHeightOnCollision)
   {
    //increase row height if needed
    double minheight = 0;
    if (EffectiveDateScaler.ScheduleMode)
     minheight = MinWidth;
    else
     minheight = MinHeight;
    double neededheight = IncreaseRow_StartHeight;
    neededheight += CollisionTimeItemOffset * Math.Max(0 , SubColumnsFromCollisionDetect-1) ;
    if (minheight != neededheight)
    {
     if (OnGanttRowMinHeightChange != null)
     {
      OnGanttRowMinHeightChangeArgs v=new OnGanttRowMinHeightChangeArgs();
      v.GanttRow = this;
      v.NewHeight = neededheight;
      OnGanttRowMinHeightChange(this, v);
      neededheight = v.NewHeight;
     }
     if (neededheight != minheight)
     {
      if (EffectiveDateScaler.ScheduleMode)
       MinWidth = neededheight;
      else
       MinHeight = neededheight;
     }
    }
   }
  }

  /// <summary>
  /// Raised before the row's minimum height (or width in ScheduleMode) is changed after collision
  /// detection. Handlers may change NewHeight.
  /// </summary>
  public event EventHandler<OnGanttRowMinHeightChangeArgs> OnGanttRowMinHeightChange;
        
        /// <summary>
        /// Default true. It is read only when detection completes.
        /// </summary>
        public bool IncreaseRowHeightOnCollision
        {
         get
         {
          return _IncreaseRowHeightOnCollision;
         }
         set
         {
          _IncreaseRowHeightOnCollision = value;
         }
        }
  private bool _IncreaseRowHeightOnCollision = true;

        public double IncreaseRow_StartHeight
  {
   get { return (double)GetValue(IncreaseRow_StartHeightProperty); } 
   set { SetValue(IncreaseRow_StartHeightProperty, value); } 
  }
        /// <summary>
        /// Defaults to 20 and is the base size before collision growth is added.
        /// </summary>
        public static DependencyProperty IncreaseRow_StartHeightProperty = DependencyProperty.Register("IncreaseRow_StartHeight", typeof(double), typeof(GanttRow), new PropertyMetadata(20d, new PropertyChangedCallback(IncreaseRow_StartHeightChanged)));
        private static void IncreaseRow_StartHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
  

        /// <summary>
        /// offset for each subcolumn
        /// </summary>
        public double CollisionTimeItemOffset
        {
            get { return (double)(GetValue(CollisionTimeItemOffsetProperty)); }
            set { SetValue(CollisionTimeItemOffsetProperty, value); }
        }
        private static void CollisionTimeItemOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){ }

        /// <summary>
        /// Defaults to 5 per sub column.
        /// </summary>
        public static DependencyProperty CollisionTimeItemOffsetProperty = DependencyProperty.Register("CollisionTimeItemOffset", typeof(double), typeof(GanttRow), new PropertyMetadata(5d, new PropertyChangedCallback(CollisionTimeItemOffsetChanged)));

        /// <summary>
        /// Called from ArrangeOverride only while a gantt is known. When the gantt turns detection
        /// off, the pending flag is left set, so each later arrange checks again. Any earlier run
        /// is cancelled before a new one starts. Disabling detection here zeroes the sub columns
        /// and invalidates the items.
        /// </summary>
        internal void DoCollisionDetect()
        {
         if (OwningGanttRef.TurnOffAllCollisionDetect)
          return;
            _collisionDetectOutOfDate = false;
            if (tdt != null)
                tdt.NeverMind();
            if (!_CollisionDetect)
            {
             subColumnsFromCollisionDetect = 0;
             InvalidateTimeItems();
             return;
            }

      tdt = new TimeDistinctThread();
      tdt.CollectConflictNotes = CollisionDetect_UseConflictAreas;
      tdt.OnCollisionDetectDone += CollisionDetectCallback;

            foreach (GanttRowItem gri in _internalindexofcontent)
            {
                if (gri.TimeItem != null)
                {
            TimeDistinctItem tdi = new TimeDistinctItem();
             TimeItem ti = gri.TimeItem;
                    tdi.Start = ti.Start;
                    tdi.Stop = ti.Stop;
                    // Fixed-width items take part as zero-length intervals at their start.
                    if (ti.FixedWidthUse)
                        tdi.Stop = ti.Start;
                    tdi.Reference = ti;
                    tdi.GroupKey = ti.CollisionGroup;
            
            tdt.List.Add(tdi);
                }
            }
            // The gantt decides whether the pass runs inline or in the background. Either way,
            // CollisionDetectCallback applies the results.
            if (OwningGanttRef.CollisionDetectionSyncron)
                tdt.Start_Syncron();
            else
                tdt.Start(this);
        }

  /// <summary>
  /// The highest DistinctPosition from the last completed pass, or 0 after detection was disabled.
  /// </summary>
  public int SubColumnsFromCollisionDetect
        {
         get { return subColumnsFromCollisionDetect; }
        }

        #region reset when escape is pressed
        /// <summary>
        /// Reverts an in-progress drag. Items are reset only when a drag is active and this row has
        /// a selection. With a gantt, all of the gantt's selected items are reset; otherwise every
        /// item in this row is. The state always ends as none.
        /// </summary>
        public void CancelMoveState()
        {
            if ((MoveState != MoveState.none) && (base.SelectedIndex != -1))
          {
           if (OwningGanttRef != null)
           {
            TimeItem[] tis = OwningGanttRef.SelectedTimeItems;
            foreach (TimeItem x in tis)
            {
             ResetTimeItem(x);
            }
           }
           else   
            foreach (GanttRowItem x in _internalindexofcontent)
            {
             ResetTimeItem(x.TimeItem);
            }
          }
          MoveState = MoveState.none;

        }
        /// <summary>
        /// Releases capture, returns the item to its normal panel, and applies a zero stop change
        /// so the item is redrawn at its stored times.
        /// </summary>
        private void ResetTimeItem(TimeItem x)
        {
         x.ReleaseMouseCapture();
         x.GanttRowItem.MoveBackToNormalParent();
         x.ApplyStopChange(new Point());//reset artwork
        }
        #endregion

        #endregion

        /// <summary>
        /// Used as a set of items awaiting a position update. _pendingUpdate ensures that only one
        /// flush is queued at a time.
        /// </summary>
        Dictionary<TimeItem, TimeItem> _updatelist = new Dictionary<TimeItem, TimeItem>();

        bool _pendingUpdate = false;

        //invoked from only one point of code take care not to be invoked multiple times
        //in the same stack as it is really  expensive
        
        internal void AddToPositionUpdateListIfNotThere(TimeItem timeItem)
        {
            if (!_updatelist.ContainsKey(timeItem))
             _updatelist.Add(timeItem, timeItem);
            if (!_pendingUpdate)
            {
                _pendingUpdate = true;
                PerformTaskDispatched(this, () => { UpdatePositionAsync(); });
            }
        }
        /// <summary>
        /// REALLY IT IS SYNCRON 
        /// </summary>
        internal void UpdatePositionAsync()
        {
            _pendingUpdate = false;
            foreach (TimeItem c in _updatelist.Values)
                c.UpdatePositionAsync();
            _updatelist.Clear();
        }
        #region dispatcher helpers for asyncronous updates
        /// <summary>
        /// Queues the action on the element's dispatcher, so it runs after the current call stack
        /// returns.
        /// </summary>
        internal static void PerformTaskDispatched(DependencyObject disp, Action someAction)
        {
         disp.Dispatcher.BeginInvoke(someAction);
        }

     /// <summary>
     /// Both bracket calls do nothing while the row has no gantt.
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
        #endregion


        /// <summary>
        /// True only during an active drag, and only for the item that currently holds the mouse
        /// capture.
        /// </summary>
        internal bool IsThisPartOfCurrentMove(TimeItem timeItem)
        {
         if (MoveState != MoveState.none)
         {
          if (timeItem.IsMouseCaptured)
           return true;
         }
         return false;
        }

        /// <summary>
        /// Keeps ShowStatus in step with visibility. A change invalidates arrange and tells the
        /// gantt. A row that has come back on screen also gets a fresh arrange. Either case makes
        /// the gantt redraw its links.
        /// </summary>
        private void GanttRow_LayoutUpdated(object sender, EventArgs e)
        {
            bool layoutUpdatedHasChangedSomething = false;
            if (MyExtensions.IsVisible(this, OwningGanttRef) != ShowStatus)
            {
             ShowStatus = !ShowStatus;
             InvalidateArrange();
             layoutUpdatedHasChangedSomething = true;
             if (OwningGanttRef != null)
             {
              OwningGanttRef.GanttRowChangedVisibleStatus(this,ShowStatus);
              layoutUpdatedHasChangedSomething = true;
             }
            }
            if ((_rowvisibleOnLastArrange != RowScreenStatus.onscreen) && (CurrentlyOnScreen() == RowScreenStatus.onscreen))
            {
             InvalidateArrange();
             layoutUpdatedHasChangedSomething = true;
            }
            if (layoutUpdatedHasChangedSomething && OwningGanttRef!=null)
             OwningGanttRef.InvalidateLinks();

            // Tracks the size and position across the time axis: width and X in ScheduleMode,
            // height and Y otherwise. A change invalidates links. While the row is not visible,
            // the position is taken as (0,0).
            if ((OwningGanttRef != null) &&(EffectiveDateScaler!= null))
            {
             Point realposition = new Point();
             if (MyExtensions.IsVisible(this, null)) realposition = (TransformToVisual(OwningGanttRef).Transform(new Point()));
             if (EffectiveDateScaler.ScheduleMode)
             {
              if (ActualWidth != _lastSeenActualWidth || realposition.X != _lastSeenPosition.X)
              {
               _lastSeenActualWidth = ActualWidth;
               _lastSeenPosition = realposition;
               OwningGanttRef.InvalidateLinks();
              }
             }
             else
             {
              if (ActualHeight != _lastSeenActualHeight || realposition.Y != _lastSeenPosition.Y)
              {
               _lastSeenActualHeight = ActualHeight;
               _lastSeenPosition = realposition;
               OwningGanttRef.InvalidateLinks();
              }
             }
            }
        }
    }

}
