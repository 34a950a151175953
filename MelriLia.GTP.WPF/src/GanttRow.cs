/*
 * Hosts one row of time items in a Gantt as a ListBox laid out by a GanttRowCanvas. The row finds
 * its owning Gantt by walking up the visual tree and registers with it. It takes its date scaler
 * either from direct assignment or from that Gantt. Layout passes track the row's visibility and
 * position so links are redrawn, and run pending collision detection, which spreads overlapping
 * items into sub-columns and can grow the row. Mouse handling runs in a fixed order:
 * HandleMouseDown sets MoveState and the down point, HandleMouseMove previews the total offset and
 * pans, and HandleMouseUp commits it and resets MoveState.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using System.Collections.ObjectModel;

namespace MelriLia.GTP
{
	public class GanttRow : ListBox
	{
		#region Frontend/Look and Feel
		/// <summary>
		/// Defaults to true, and GanttRow_LayoutUpdated flips it whenever it stops matching the
		/// row's visibility inside the owning Gantt, so it tracks that visibility.
		/// </summary>
		public static DependencyProperty ShowStatusProperty = DependencyProperty.Register
			("ShowStatus", typeof(bool), typeof(GanttRow), new PropertyMetadata(true, ShowStatusPropertyChanged));
		private static void ShowStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
        }
		public bool ShowStatus
		{
			get { return (bool)GetValue(ShowStatusProperty); }
			set { SetValue(ShowStatusProperty, value); }
		}

		/// <summary>
		/// These last-seen values let GanttRow_LayoutUpdated invalidate links only when the size or
		/// offset along the relevant axis has actually changed.
		/// </summary>
		private double _lastSeenActualWidth;
		private double _lastSeenActualHeight;
		private Point _lastSeenPosition;

		/// <summary>
		/// Runs after every layout pass. Layout changes do not reliably arrive as property changes,
		/// so visibility, on-screen status and position are compared here against earlier values,
		/// and any change asks the Gantt to rebuild links.
		/// </summary>
		private void GanttRow_LayoutUpdated(object sender, EventArgs e)
		{
			bool didUpdate = false;
			// When the visibility reported by MyExtensions.IsVisible differs from ShowStatus, the
			// status is toggled, the row is re-arranged and the Gantt is told the new value.
			if (MyExtensions.IsVisible(this, OwningGanttRef) != ShowStatus)
			{
				ShowStatus = !ShowStatus;
				this.InvalidateArrange();
				didUpdate = true;
				if (OwningGanttRef != null)
				{
					OwningGanttRef.GanttRowChangedVisibleStatus(this, ShowStatus);
					didUpdate = true;
				}
			}
			// ArrangeOverride positions items only while the row is on screen, so a row that was
			// off screen at its last arrange and is on screen now needs another arrange to place
			// its items.
			if (_rowvisibleOnLastArrange != RowScreenStatus.onscreen && CurrentlyOnScreen() == RowScreenStatus.onscreen)
			{
				this.InvalidateArrange();
				didUpdate = true;
			}
			if (didUpdate && OwningGanttRef != null)  OwningGanttRef.InvalidateLinks();
			if (OwningGanttRef != null && EffectiveDateScaler != null)
			{
				Point positionInGantt = new Point();
				// While the row is not visible the position stays at the origin, and no transform
				// to the Gantt is attempted.
				if (MyExtensions.IsVisible(this, null)) positionInGantt = TransformToVisual(OwningGanttRef).Transform(new Point());
				// In schedule mode only the width and X offset are compared, otherwise only the
				// height and Y offset. For example, in timeline mode a row pushed down from Y=40
				// to Y=60 inside the Gantt triggers one InvalidateLinks call and records 60.
				if (EffectiveDateScaler.ScheduleMode)
				{
					if (ActualWidth != _lastSeenActualWidth || positionInGantt.X != _lastSeenPosition.X)
					{
						this._lastSeenActualWidth = ActualWidth;
						this._lastSeenPosition = positionInGantt;
						OwningGanttRef.InvalidateLinks();
					}
				}
				else
				{
					if (ActualHeight != _lastSeenActualHeight || positionInGantt.Y != _lastSeenPosition.Y)
					{
						this._lastSeenActualHeight = ActualHeight;
						this._lastSeenPosition = positionInGantt;
						OwningGanttRef.InvalidateLinks();
					}
				}
			}
		}
		#endregion frontend/look and feel

		#region Actual Code
		/// <summary>
		/// Starts true and is cleared by ArrangeOverride. InvalidateTimeItems requests a measure
		/// only when the flag is false, so many calls between two arranges cost a single measure.
		/// </summary>
		private bool _invalidTimeItems = true;
#region events to backend code

		#region OnTimeItemChange

		public event EventHandler<OnTimeItemChangeArgs> OnTimeItemChange;

		///<summary>
		///called from timeItem when a timeItem has been Changed
		///if the callers allow false then calling method should retract the move!
		///when calling this method from timeItem when timeItem has been moved stop should be stop+diff
		///and start - should be start+diff
		///</summary>
		internal void RaiseOnTimeItemChangeEvent(TimeItem ti, ref TimeSpan diff)
		{
			if (OnTimeItemChange != null)
			{
				OnTimeItemChangeArgs e = new OnTimeItemChangeArgs();
				e.TimeItem = ti;
				e.Diff = diff;
                // Handlers also see the row's MoveState, so they can tell a move from a resize or
                // a link drag.
                e.MoveState = MoveState;
				OnTimeItemChange(this, e);
				if (e.Allow == false) diff = new TimeSpan(0);//setting diff = 0 retracts move.
				else diff = e.Diff;
			}
		}

		#endregion OnTimeItemChange

		#region MouseEnterGanttRowBackground

		/// <summary>
		/// These background mouse events are not raised by the row itself. They are raised only
		/// through the Channeled methods below.
		/// </summary>
		public event MouseEventHandler MouseEnterGanttRowBackground;
		#endregion

		#region MouseLeaveGanttRowBackground

		public event MouseEventHandler MouseLeaveGanttRowBackground;

		#endregion

		#region MouseLeftButtonDown

		public event MouseButtonEventHandler MouseLeftButtonDownGanttRowBackground;

		#endregion

		#region MouseLeftButtonUp

		public event MouseButtonEventHandler MouseLeftButtonUpGanttRowBackground;

		#endregion

		#region MouseMove

		public event MouseEventHandler MouseMoveGanttRowBackground;
		#endregion

		/// <summary>
		/// Each Channeled method re-raises a background mouse event with this row as sender and
		/// does nothing when there are no subscribers.
		/// </summary>
		internal void ChanneledMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (MouseLeftButtonDownGanttRowBackground != null) MouseLeftButtonDownGanttRowBackground(this, e);
		}

		internal void ChanneledMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (MouseLeftButtonUpGanttRowBackground != null) MouseLeftButtonUpGanttRowBackground(this, e);
		}

		internal void ChanneledMouseEnter(MouseEventArgs e)
		{
			if (MouseEnterGanttRowBackground != null) MouseEnterGanttRowBackground(this, e);
		}

		internal void ChanneledMouseLeave(MouseEventArgs e)
		{
			if (MouseLeaveGanttRowBackground != null) MouseLeaveGanttRowBackground(this, e);
		}

		internal void ChanneledMouseMove(MouseEventArgs e)
		{
			if (MouseMoveGanttRowBackground != null) MouseMoveGanttRowBackground(this, e);
		}
#endregion

		/// <summary>
		/// Collision detection is on by default. tdt holds the current detection run and is
		/// replaced on every DoCollisionDetect.
		/// </summary>
		private bool _CollisionDetect = true;
		TimeDistinctThread tdt = null;


		public GanttRow()
		{
			// The index must exist before any container is prepared, because
			// PrepareContainerForItemOverride adds to it.
			_internalindexofcontent = new System.Collections.ObjectModel.ObservableCollection<GanttRowItem>();

			//So templatebindings can pick up on this stuff
			this.HorizontalContentAlignment = HorizontalAlignment.Left;

			// Selection changes are forwarded to the Gantt so it can manage selection across rows.
			this.SelectionChanged += new SelectionChangedEventHandler(GanttRow_SL_SelectionChanged);

			// The layout hook drives visibility tracking and link invalidation, as described in
			// GanttRow_LayoutUpdated.
			this.LayoutUpdated += new EventHandler(GanttRow_LayoutUpdated);

			// The style and items panel template are static and are parsed once, on the first row
			// built. Every later row reuses the same instances.
			if (_defaultStyle == null)
			{
				InitDefaultStyleAndItemsPanelTemplate();
			}
			this.ItemsPanel = _itemsPanelTemplate;
			this.ItemContainerStyle = _defaultStyle;

			// The move canvas is only created here. It joins the visual tree later, in
			// MoveToMoveCanvas, the first time an item is dragged.
			_unclipedcanvasformove = new Canvas();
		}

		private static Style _defaultStyle;
		private static ItemsPanelTemplate _itemsPanelTemplate;

		/// <summary>
		/// Both objects are parsed from XAML strings at run time. The panel template hosts items in
		/// a GanttRowCanvas. The container style gives each GanttRowItem a transparent Grid with a
		/// 2-pixel content margin whose background changes while the item is selected.
		/// </summary>
		private void InitDefaultStyleAndItemsPanelTemplate()
		{//Trying to avoud the resource ordering problem in Silver and WPF. Xaml is NOT the same it seems...
			string xamlns = "xmlns:l='clr-namespace:MelriLia.GTP;assembly=MelriLia.GTP.WPF'";
			_itemsPanelTemplate = (XamlReader.Parse("<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " + xamlns + "><l:GanttRowCanvas/></ItemsPanelTemplate>") as ItemsPanelTemplate);
			_defaultStyle = (XamlReader.Parse("<Style xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " + xamlns + " TargetType='l:GanttRowItem'><Setter Property='SnapsToDevicePixels' Value='true'/><Setter Property='OverridesDefaultStyle' Value='true'/><Setter Property='Template'>  <Setter.Value>     <ControlTemplate  TargetType='l:GanttRowItem'>       <Grid         Name='Border'         Background='transparent'>         <ContentPresenter Margin='2,2,2,2'/>       </Grid>       <ControlTemplate.Triggers>         <Trigger Property='IsSelected' Value='true'>           <Setter TargetName='Border'                   Property='Background' Value='#CCCC'/>         </Trigger>       </ControlTemplate.Triggers>     </ControlTemplate>   </Setter.Value>  </Setter></Style>") as Style);
		}

		protected virtual void GanttRow_SL_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The event is dropped when the row has no owning Gantt.
			if (OwningGanttRef != null) OwningGanttRef.SelectionChanged(this, e);
		}

		/// <summary>
		/// Returns null without an owning Gantt. EffectiveDateScaler prefers a directly assigned
		/// scaler over this one.
		/// </summary>
		public DateScaler GanttDateScaler
		{
			get
			{
				Gantt g = OwningGanttRef;
				if (g != null) return g.DateScaler;
				else return null;
			}
		}

		/// <summary>
		/// The tree walk runs only while no owner is cached. Once found, the owner is kept until
		/// InitAncestorGanttRef runs again.
		/// </summary>
		public Gantt OwningGanttRef
		{
			get
			{
				if (_owningGanttRef == null) CheckForOwningGanttRef();
				return _owningGanttRef;
			}
		}

		/// <summary>
		/// The cached visual parent lets CheckForOwningGanttRef skip the ancestor walk when the row
		/// has not been reparented.
		/// </summary>
		DependencyObject _lastseenparent;
		Gantt _owningGanttRef;
		ContentControl _owningContentControl;
		public ContentControl OwningContentControl
		{
			get 
			{
                CheckForOwningGanttRef();
				return _owningContentControl; 
			}
		}

        /// <summary>
        /// The ancestors are walked only when the visual parent has changed and is not null. A row
        /// that merely loses its parent records null and keeps its current owner and registration.
        /// </summary>
        private void CheckForOwningGanttRef()
        {
            try
            {
                var p = VisualTreeHelper.GetParent(this);
                if (p != _lastseenparent)
                {// parent has changed go through the tree
                    _lastseenparent = p;
                    if (_lastseenparent != null)
                    {
                        this.InitAncestorGanttRef();
                    }
                }
            }
            catch { }// for some reason this.parent can throw an exception::::
		}

		/// <summary>
		/// Finds the nearest Gantt ancestor. The row moves its registration from the old Gantt to
		/// the new one only if the two differ, so repeat calls do not register twice.
		/// </summary>
		internal void InitAncestorGanttRef()
		{
			Gantt prevGantt = _owningGanttRef;
			_owningGanttRef = null;
            _owningContentControl = null;
			for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
			{
				if (parent is Gantt)
				{
					this._owningGanttRef = parent as Gantt;
					if (_owningGanttRef != prevGantt)
					{
						if (prevGantt != null) prevGantt.UnRegisterGanttRow(this);
						_owningGanttRef.RegisterGanttRow(this);
					}
					return;
				}
				// Records only the closest ContentControl between the row and the Gantt, because
				// the loop returns once it reaches the Gantt.
				if(parent is ContentControl && _owningContentControl==null)_owningContentControl = parent as ContentControl;
			}
			//No parent found here.
			if (prevGantt != null)
			{
				// The old Gantt is restored for a moment so that anything reached while
				// CleanForFree clears the selection and items source can still find it.
				// Unregistering follows, and then the reference is dropped.
				_owningGanttRef = prevGantt;
				CleanForFree();
				prevGantt.UnRegisterGanttRow(this);
				_owningGanttRef = null;
                _owningContentControl = null;
			}
		}
		
		/// <summary>
		/// The selection is cleared before the items source, and the Gantt reference is dropped
		/// only after both, so container cleanup during the items-source reset can still reach the
		/// old Gantt.
		/// </summary>
		private void CleanForFree()
		{//decouple from notify events
			this.SelectedItem = null;
			this.ItemsSource = null;
            _owningGanttRef = null;
            // Through the property, so the handler attached in the DateScaler setter is removed.
            this.DateScaler = null;
		}

        DateScaler _dateScalerDirectlyAssigned;
        /// <summary>
        /// The setter moves the position-out-of-date subscription from the old scaler to the new
        /// one. Assigning the same scaler again unsubscribes and then resubscribes, so only one
        /// handler stays attached.
        /// </summary>
        public DateScaler DateScaler
		{
            get { return _dateScalerDirectlyAssigned; }
            set 
            {
                if (_dateScalerDirectlyAssigned != null)  
                    _dateScalerDirectlyAssigned.OnTimeItemPositionsOutOfDate -= new EventHandler<EventArgs>(_dateScaler_OnTimeItemPositionsOutOfDate);
                _dateScalerDirectlyAssigned = value;
                if (_dateScalerDirectlyAssigned != null)
                    _dateScalerDirectlyAssigned.OnTimeItemPositionsOutOfDate += new EventHandler<EventArgs>(_dateScaler_OnTimeItemPositionsOutOfDate);
            }
		}

        /// <summary>
        /// A directly assigned scaler wins. Otherwise the owning Gantt's scaler is used, and the
        /// result is null when there is neither.
        /// </summary>
        public DateScaler EffectiveDateScaler
        {
            get
            {
                if (_dateScalerDirectlyAssigned == null)
                    return GanttDateScaler;
                else
                    return _dateScalerDirectlyAssigned;
            }
        }

		/// <summary>
		/// The screen status is refreshed on every call, but a new measure is requested only once
		/// until the next arrange clears the flag.
		/// </summary>
		internal void InvalidateTimeItems()
		{
			UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid();
			if(!_invalidTimeItems)//there is a designer bug where invallideTimeItems is called many times, I do not know why - doing this will prevent serveral Measure calls.
			{
				_invalidTimeItems = true;
				this.InvalidateMeasure();							
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Applying a template requires placing the time items again.
			this.InvalidateTimeItems();
		}

		private bool _isvis;

		/// <summary>
		/// Each arrange runs several steps in order: it clears the invalid flag, runs pending
		/// collision detection and follows the scaler when a Gantt exists, refreshes the screen
		/// status, and then repositions items only when the row is on screen.
		/// </summary>
		protected override Size ArrangeOverride(Size availableSize)
		{
            // Cleared with or without a Gantt, so the next invalidate measures the row again.
            _invalidTimeItems = false;
			if (OwningGanttRef != null)
			{
				_isvis = MyExtensions.IsVisible(this, OwningGanttRef);

				// Collision detection runs here lazily, at most once per batch of
				// CollisionDetectOutOfDate calls.
				if (_collisionDetectOutOfDate) DoCollisionDetect();
                
                UpdatePosition();
			}
			
			// The status recorded here is what GanttRow_LayoutUpdated compares against to catch
			// rows scrolling into view.
			UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid();

			if (RowvisibleOnLastArrange == RowScreenStatus.onscreen)
			{
				// Item updates are bracketed by Enter and Leave calls, which the Gantt receives as
				// a pair around the whole batch.
				this.TimeItemInDispatchUpdateEnter();
				foreach (GanttRowItem item in _internalindexofcontent)
				{
					item.UpdatePosition();
				}
				this.TimeItemInDispatchUpdateLeave();
			}
			return base.ArrangeOverride(availableSize);
		}

		/// <summary>
		/// Only records the current screen status, which ArrangeOverride and GanttRow_LayoutUpdated
		/// read back.
		/// </summary>
		private void UpdateRowScreenStatusAndPossiblyMarkTimeItemsAsInvalid()
		{
			_rowvisibleOnLastArrange = CurrentlyOnScreen(); 
		}
		RowScreenStatus _rowvisibleOnLastArrange;
		internal RowScreenStatus RowvisibleOnLastArrange
		{
			get { return _rowvisibleOnLastArrange; }
		}
		/// <summary>
		/// Returns Rect.Empty when there is no Gantt, the row is not visible, or no transform to
		/// the Gantt can be made. Otherwise it returns the rectangle spanned by the row's corners
		/// in Gantt coordinates.
		/// </summary>
		public Rect CurrentRowPositionInGanttCoords()
		{
			Gantt g = OwningGanttRef;
			if(g!=null && MyExtensions.IsVisible(this, g))
			{
				GeneralTransform t = GetTransformToGantt();
				if (t != null)
				{
					Point topLeft = this.TransformToVisual(g).Transform(new Point(0, 0));
					Point botRight = this.TransformToVisual(g).Transform(new Point(this.ActualWidth, this.ActualHeight));
					return new Rect(topLeft,botRight);
				}
			}
			return Rect.Empty;			
		}

		/// <summary>
		/// is the row onscreen compared to ref gui
		/// </summary>
		/// <returns></returns>
		public RowScreenStatus CurrentlyOnScreen()
		{
			// The default is onscreen, which is also the result without a Gantt or a usable
			// transform.
			RowScreenStatus ret = RowScreenStatus.onscreen;
			Gantt g = OwningGanttRef;
			if (g != null)
			{
				GeneralTransform toGantt = GetTransformToGantt();
				if (toGantt != null)
				{
					Point topLeft = toGantt.Transform(new Point(0, 0));
					Point botRight = toGantt.Transform(new Point(this.ActualWidth, this.ActualHeight));
					// Any overlap counts as onscreen. For example, in a Gantt 800 by 400, a row
					// whose top-left is at (0,450) is belowortheright, a row spanning Y -60 to -30
					// is aboveortotheleft, and a row spanning Y -10 to 20 is onscreen.
					if (topLeft.X > g.ActualWidth || topLeft.Y > g.ActualHeight) ret = RowScreenStatus.belowortheright;
					else if (botRight.X < 0 || botRight.Y < 0) ret = RowScreenStatus.aboveortotheleft;
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns null instead of letting TransformToVisual throw, for example when the row and
		/// the Gantt share no visual ancestor.
		/// </summary>
		private GeneralTransform GetTransformToGantt()
		{
			Gantt g = OwningGanttRef;
			if (g == null) return null;
			else
			{
				GeneralTransform t = null;
				try { t = this.TransformToVisual(g); }
				catch { return null; }
				return t;
			}
		}

		/// <summary>
		/// Used from parent Gantt if the datescaler changes
		/// time item positions should be updated.
		/// </summary>
		protected virtual void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
		{
			// Any change to the scaler's mapping makes every item position stale, so the items are
			// invalidated as a whole.
			InvalidateTimeItems();
		}
		private bool _FollowDateScalerPosition;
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
						// When following is switched on, the row first gets a fixed translate of
						// -100,-100, and UpdatePosition, queued on the dispatcher, later sets the
						// real offset. Switching off leaves the current transform in place.
						RenderTransform = new TranslateTransform() { X = -100, Y = -100 };
						PerformTaskDispatched(this, new Action(() => { UpdatePosition(); }));
					}
				}
			}
		}

        /// <summary>
        /// Places the row at the scaler's origin measured in the parent's coordinates. In schedule
        /// mode it follows Y, otherwise X. A new TranslateTransform is built only when the offset
        /// changed, and the cross axis resets to 0 when that happens.
        /// </summary>
        protected virtual void UpdatePosition()
		{
            if (OwningGanttRef != null && EffectiveDateScaler != null)
            {
                var parent = VisualTreeHelper.GetParent(this);
                if (parent is UIElement)
                {
                    GeneralTransform toGantt = this.EffectiveDateScaler.TransformToVisual(parent as UIElement);
                    Point p = toGantt.Transform(new Point());
                    if (EffectiveDateScaler.ScheduleMode)
                    {
                        if (FollowDateScalerPosition)
                        {
                            if (this.RenderTransform is TranslateTransform && (this.RenderTransform as TranslateTransform).Y == p.Y) { }
                            else this.RenderTransform = new TranslateTransform() { Y = p.Y };
                        }
                        // In schedule mode a row whose Height differs from the scaler's height
                        // asks the Gantt for an asynchronous size update.
                        if (this.Height != EffectiveDateScaler.ActualHeight)
                        {
                            OwningGanttRef.AsyncUpdateOfWidth(this);
                        }
                    }
                    else
                    {
                        if (FollowDateScalerPosition)
                        {
                            if (this.RenderTransform is TranslateTransform && (this.RenderTransform as TranslateTransform).X == p.X) { }
                            else this.RenderTransform = new TranslateTransform() { X = p.X };
                        }
                        // Outside schedule mode the target width is one less than the scaler's
                        // width, and the check is skipped while the scaler has no width. For
                        // example, a scaler 801 wide expects Width 800, so 799 triggers an update.
                        if (this.Width != EffectiveDateScaler.ActualWidth - 1 && EffectiveDateScaler.ActualWidth > 0)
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
	
		/// <summary>
		/// This index mirrors the live containers. It gains an entry in
		/// PrepareContainerForItemOverride and loses it in ClearContainerForItemOverride, and
		/// positioning, collision detection and lookups iterate it.
		/// </summary>
		private ObservableCollection<GanttRowItem> _internalindexofcontent;
		public ObservableCollection<GanttRowItem> InternalIndexOfContent
		{
			get { return _internalindexofcontent; }
			set { _internalindexofcontent = value; }
		}

		/// <summary>
		/// Taken from the first prepared container and assumed to be the panel shared by all items.
		/// RefreshTransformForMoveCanvas measures from it.
		/// </summary>
		private Panel _normalParent;//the parent of each ganttrowitem
		private Canvas _unclipedcanvasformove;

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			(element as GanttRowItem).Init(this, item);
			//Added to indexof..
			_internalindexofcontent.Add(element as GanttRowItem);
			if (_normalParent == null)
			{
				_normalParent = VisualTreeHelper.GetParent(element) as Panel;
				// The panel is captured once, and a GanttRowCanvas gets its FastInitGanttRow call
				// only then.
				if (_normalParent is GanttRowCanvas)(_normalParent as GanttRowCanvas).FastInitGanttRow(this);
			}
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
            // A new container needs a position, so an arrange is requested before it is handed
            // out.
            this.InvalidateArrange();

			return new GanttRowItem();
		}

		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
            // The Gantt is told before CleanForFree runs, while the container still gives access
            // to its TimeItem.
            if (OwningGanttRef != null) OwningGanttRef.TimeItemAboutToBeCleanedForFree((element as GanttRowItem).TimeItem);
            (element as GanttRowItem).CleanForFree();
			base.ClearContainerForItemOverride(element, item);
			_internalindexofcontent.Remove(element as GanttRowItem);
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			// Items that are already GanttRowItem objects serve as their own containers, and all
			// others get a new GanttRowItem.
			return (item is GanttRowItem);
		}

		MoveState _movestate = MoveState.none; 
		public MoveState MoveState
		{
			get { return _movestate; }
			internal set
			{
				// The Gantt is notified with both the old and new state, and only on a real
				// change.
				if (_movestate != value)
				{
					MoveState oldState = _movestate;
					_movestate = value;
					if (OwningGanttRef != null) OwningGanttRef.UpdateMoveState(this, oldState, _movestate);
				}
			}
		}

		/// <summary>
		/// Point should be a timer helpers position in row coords
		/// This one is mostly for overriding. Usually depending on mode und datascaler orientation, different methods will handle everything.
		/// </summary>
		public virtual void HandleMouseDown(TimeItem timeItem, Point positionInRow, Point positionInTimeItem, ref bool handled)
		{
			// Multi-selection is updated only when no move is in progress.
			if (MoveState == MoveState.none && OwningGanttRef != null) OwningGanttRef.UpdateMultiSelect(timeItem);
			// Every later diff in HandleMouseMove and HandleMouseUp is measured from this point.
			_downpoint = positionInRow;

            // In link-create mode a press always starts a link drag, whatever part of the item is
            // hit.
            if (OwningGanttRef != null && OwningGanttRef.InteractionMode == InteractionMode.LinkCreate)
            {
                this.MoveState = MelriLia.GTP.MoveState.linkCreate;
            }
            else
            {
			    // Resize edges override the move state and are checked even when AllowMove is
			    // false. For example, a press inside the west edge area ends as resizew.
			    if (timeItem.AllowMove) this.MoveState = MelriLia.GTP.MoveState.move;
			
			    if (timeItem.PointInResizeWArea(positionInTimeItem)) this.MoveState = MelriLia.GTP.MoveState.resizew;
			    else if (timeItem.PointInResizeEArea(positionInTimeItem)) this.MoveState = MelriLia.GTP.MoveState.resizee;
	
            }
			// The press is always reported as handled, even if MoveState stays none.
			handled = true;
		}

		public virtual void HandleMouseMove(TimeItem timeItem, Point positionGanttRow, Point positionTimeItem, bool isGesture , out bool rowsChangedReMeassure, bool allowRowScroll)
		{
			rowsChangedReMeassure = false;
			// Work happens only during a move and while the item holds mouse capture or the input
			// is a gesture.
			if (this.MoveState != MoveState.none && (timeItem.IsMouseCaptured || isGesture))
			{
				Point p = positionGanttRow;
				
				// The diff is the total offset since the press, not the step since the last event.
				// A press at X=100 followed by events at X=120 and X=130 gives diffs of 20 and
				// then 30.
				Point diff = new Point() { X = p.X - _downpoint.X, Y = p.Y - _downpoint.Y };
				if (diff.X != 0 || diff.Y != 0)
				{
					if (this.MoveState == MelriLia.GTP.MoveState.move)
					{
                        // With a Gantt, the move preview goes through it so that all selected
                        // items move together.
                        if (OwningGanttRef != null) OwningGanttRef.UpdatePositionOnThisAndSelected(timeItem, diff, diff);
                        else timeItem.UpdatePosition(diff, diff);
					}
					// An east resize offsets only the stop edge, and a west resize offsets only
					// the start edge.
					if (this.MoveState == MelriLia.GTP.MoveState.resizee)
						timeItem.UpdatePosition(new Point(0,0), diff);
					if (this.MoveState == MelriLia.GTP.MoveState.resizew)
						timeItem.UpdatePosition(diff, new Point());

                    if (this.MoveState == MelriLia.GTP.MoveState.linkCreate)
                    {
                        if (OwningGanttRef != null)
                        {
							// The link preview runs from the item's unmoved rectangle to a
							// zero-size rectangle at the pointer, both in the coordinates of the
							// temporary drawing canvas.
							GeneralTransform gtp = this.TransformToVisual(OwningGanttRef.CanvasForTemporaryDrawing);
                            Point noDiff = timeItem.TransformToVisual(OwningGanttRef.CanvasForTemporaryDrawing).Transform(new Point());
							Rect rectfromWithoutDiff = timeItem.GetRect(noDiff);
							TimeItemLinkItem.DrawLinkWhileItIsDraggedOut(OwningGanttRef, OwningGanttRef.CanvasForTemporaryDrawing, rectfromWithoutDiff, new Rect(gtp.Transform(p), new Size()));
                        }
                    }
					//then scroll the Gantt if done...
					if (EffectiveDateScaler.ScheduleMode)
					{
						// Past the edge of the scaler, the view pans by half the overshoot and the
						// down point shifts by the same amount, so later diffs account for the
						// pan. For example, p.Y = -40 pans by -20 and raises _downpoint.Y by 20.
						if (p.Y < 0)
						{
							EffectiveDateScaler.Pan(p.Y / 2);
							_downpoint.Y -= p.Y / 2;
						}
						if (p.Y > EffectiveDateScaler.ActualHeight)
						{
							EffectiveDateScaler.Pan((p.Y - EffectiveDateScaler.ActualHeight) / 2);
							_downpoint.Y -= (p.Y - EffectiveDateScaler.ActualHeight) / 2;
						}
						// Leaving the row across the other axis lets the Gantt decide on row
						// auto-scroll, with the direction taken from the side left. Its answer is
						// returned through rowsChangedReMeassure.
						if (OwningGanttRef != null)
							if (allowRowScroll)
							{
                                if (p.X < 0 || p.X > this.ActualWidth)
                                {
								rowsChangedReMeassure= OwningGanttRef.ConsiderRowAutoScroll(timeItem,p.X<0);
								}
							}
					}
					else
					{
						if (p.X < 0)
						{
							EffectiveDateScaler.Pan(p.X / 2);
							_downpoint.X -= p.X / 2;
						}
						if (p.X > EffectiveDateScaler.ActualWidth)
						{
							double movex = (p.X - EffectiveDateScaler.ActualWidth) / 2;
							EffectiveDateScaler.Pan(movex);
							_downpoint.X -= movex;
						}
						if (OwningGanttRef != null)
							if (allowRowScroll)
							{
                                if (p.Y < 0 || p.Y > this.ActualHeight)
                                {
								rowsChangedReMeassure= OwningGanttRef.ConsiderRowAutoScroll(timeItem,p.Y<0);
								}
							}
					}
				}
			}
			// The cursor is refreshed on every move, whether or not a drag is in progress.
			HandleCursor(timeItem ,positionTimeItem);
		}

		/// <summary>
		/// HandleMouseMove calls this.
		/// </summary>
		/// <param name="timeItem"></param>
		/// <param name="p"></param>
		protected virtual void HandleCursor(TimeItem timeItem,Point p)
		{
			// The default is Arrow. Over the active area, a resize edge gives SizeWE, or SizeNS in
			// schedule mode, and fixed-width items never show a resize cursor. Elsewhere in that
			// area the cursor is Hand. With a null item no cursor is set.
			Cursor cursor = Cursors.Arrow;
			if (timeItem != null)
			{
				if (timeItem.IsPointOverActiveArea(p))
				{
					if (!timeItem.FixedWidthUse && (timeItem.PointInResizeWArea(p) || timeItem.PointInResizeEArea(p)))
					{
						cursor = Cursors.SizeWE;
						if (EffectiveDateScaler.ScheduleMode)  cursor = Cursors.SizeNS;
					}
					else cursor = Cursors.Hand;
				}
				timeItem.Cursor = cursor;
			}
		}

        /// <summary>
        /// Set on mouse down and shifted by auto-panning in HandleMouseMove.
        /// </summary>
        private Point _downpoint;
		/// <summary>
		/// Point is the last known point from HandlMouseDown
		/// </summary>
        public virtual void HandleMouseUp(TimeItem timeItem,Point positionGanttRow ,  bool isGesture)
		{
			// Commits the total offset measured from the down point. A zero diff commits nothing,
			// and a move with a Gantt applies the change to all selected items.
			if (this.MoveState != MoveState.none && (timeItem.IsMouseCaptured || isGesture))
			{
				Point p = positionGanttRow;
				Point diff = new Point();
				diff.X = p.X - _downpoint.X;
				diff.Y = p.Y - _downpoint.Y;
				if (diff.X != 0 || diff.Y != 0)
				{
					if (this.MoveState == MelriLia.GTP.MoveState.move)
					{
						if (OwningGanttRef != null) OwningGanttRef.ApplyStartAndStopChange(diff);
                        else timeItem.ApplyStartAndStopChange(this, diff);
					}
					else if (this.MoveState == MelriLia.GTP.MoveState.resizee)
					{
						timeItem.ApplyStopChange(diff);
					}
					else if (this.MoveState == MelriLia.GTP.MoveState.resizew)
					{
						timeItem.ApplyStartChange(diff);
					}
                    else if (this.MoveState == MelriLia.GTP.MoveState.linkCreate)
                    {
                        if (OwningGanttRef != null)
                        {
                            // The preview drawing is cleared before the Gantt resolves the link
                            // target at the pointer in Gantt coordinates.
                            OwningGanttRef.CanvasForTemporaryDrawing.Children.Clear();
							OwningGanttRef.HandleLinkCreate(timeItem, this.TransformToVisual(OwningGanttRef).Transform(p));
                        }
                    }
				}
			}
			// MoveState is reset on every call, even when nothing was applied, so the Gantt always
			// hears the drag end.
			this.MoveState = MoveState.none;
		}

		/// <summary>
		/// This is a linear search by reference equality that returns null when no container holds
		/// the object.
		/// </summary>
		public virtual GanttRowItem GetGanttRowItemFromObject(object o)
		{
			foreach (GanttRowItem item in _internalindexofcontent)
			{
				if (item.Item == o) return item;
			}
			return null;
		}
		
		/// <summary>
		/// Panel to be used for moving the timeItems around all the other container groups.
		/// If constraining rows - the moveable part should usually be moved above the 
		/// constraining row, but it still has to be defined in a row context to be able to support the item concept.
		/// </summary>
		/// <returns></returns>
		protected Panel GetSuperParent()
		{
			// With a Gantt, its dedicated canvas is used. Without one, the nearest Grid ancestor
			// is used, and the result is null if there is none.
			if (OwningGanttRef != null)
			{
				return OwningGanttRef.CanvasForRowMoveCanvases;
			}
			else
			{
				for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
				{
					if (parent is Grid) return parent as Panel;
				}
				return null;
			}

		}

		/// <summary>
		/// _unclipedcanvasformove to be able to move to outside all overflow hidden grids like scrollviewers etc. This is handled here by 
		/// using the GetSuperParent method to find the "top" of the visual tree. To be sure that _unclipedcanvasformove behaves exactly like its
		/// normal parent, its transform property is set to the relative difference between the two. This often gives some flaws, but at least, 
		/// nothing is lost in the process.
		/// </summary>
		public virtual void MoveToMoveCanvas(GanttRowItem GanttRowItem)
		{
			Panel parent;
			FrameworkElement movable;
			GanttRowItem.TimeItem.GetMovableAndParent(out movable, out parent);
			// Items already on the move canvas are left alone. The canvas is added to the super
			// parent only once, placed at Z-index 1000 above its siblings, and realigned before
			// every move.
			if (parent != _unclipedcanvasformove)
			{
				if (VisualTreeHelper.GetParent(_unclipedcanvasformove) == null)
				{
					GetSuperParent().Children.Add(_unclipedcanvasformove);
				}
				Panel.SetZIndex(_unclipedcanvasformove, 1000);
				RefreshTransformForMoveCanvas();
				GanttRowItem.TimeItem.SetToMoveCanvas(_unclipedcanvasformove);
			}
		}

		/// <summary>
		/// Requires _normalParent to be set by a prepared container and the move canvas to be in
		/// the tree.
		/// </summary>
		internal void RefreshTransformForMoveCanvas()
		{
			// An offset of (0,0) is taken as layout not done yet: the parent is laid out, and the
			// offset is measured again.
			GeneralTransform t = this._normalParent.TransformToVisual(_unclipedcanvasformove.Parent as Panel);
			TranslateTransform tt = new TranslateTransform();
			Point p = t.Transform(new Point());
			if (p.X == 0 && p.Y == 0)
			{
				_normalParent.UpdateLayout();
				t = this._normalParent.TransformToVisual(_unclipedcanvasformove.Parent as Panel);
				p = t.Transform(new Point());
			}
			// The canvas is translated by the normal panel's offset, so the same coordinates mean
			// the same spot in both. For example, a panel at (120,45) translates the canvas by
			// (120,45).
			tt.X = p.X;
			tt.Y = p.Y;
			_unclipedcanvasformove.RenderTransform = tt;
		}
		/// <summary>
		/// GanttRowItem is in the one in canvas code (there is only one pr. timeitem)
		/// </summary>
		public virtual void MoveBackToNormalParent(GanttRowItem GanttRowItem_SL)
		{
			Panel parent;
			FrameworkElement movable;
			GanttRowItem_SL.TimeItem.GetMovableAndParent(out movable, out parent);
			// Only items currently on the move canvas are moved back, and each is then
			// repositioned in its normal panel.
			if (parent == _unclipedcanvasformove)
			{
				GanttRowItem_SL.TimeItem.SetToNormalCanvas(_unclipedcanvasformove);
				GanttRowItem_SL.TimeItem.UpdatePosition();
			}
		}

		public virtual bool IsPointInside(Point p)
		{
			// The bounds are inclusive, so in a row 200 wide a point at X=200 counts as inside.
			if (p.X >= 0 && p.Y >= 0 && p.X <= this.ActualWidth && p.Y <= this.ActualHeight) return true;
			else return false;
		}

        #region OnUserDrawTimeItem
        /// <summary>
        /// Raised when a time item asks the row to let user code create or draw a time item.
        /// </summary>
        public event EventHandler<NotifyTimeItem> OnUserDrawTimeItem;
        /// <summary>
        /// Can be used by timeItems that wants to use the creator functionality
        /// </summary>
        public virtual void UserDrawTimeItem(TimeItem timeItem)
        {
            // The time item is passed to subscribers wrapped in NotifyTimeItem, and nothing
            // happens without subscribers.
            if (OnUserDrawTimeItem != null) OnUserDrawTimeItem(this, new NotifyTimeItem() { TimeItem = timeItem });
        }
        #endregion

        #region Collision_detect

        /// <summary>
        /// Set by CollisionDetectOutOfDate and cleared at the start of DoCollisionDetect, so a
        /// burst of changes produces one arrange request.
        /// </summary>
        private bool _collisionDetectOutOfDate = false;
        
        /// <summary>
        /// UseConflictAreas has to be enabled for using TimeItemConflictGraphics.OwnerTimeItem set interactive
        /// It will then be populated with all conflict notes. Be carefull with this setting. The conflict areas 
        /// have to be created and updated whenever the gantt updates the collision detection, and for big gantt setups
        /// this can be a performance drag.
        /// </summary>
		public bool CollisionDetect_UseConflictAreas { get; set; }

        public bool CollisionDetect
        {
            get { return _CollisionDetect; }
            set
            {
                // Setting the property marks detection out of date even when the value is
                // unchanged.
                _CollisionDetect = value;
                this.CollisionDetectOutOfDate();
            }
        }

        internal void CollisionDetectOutOfDate()
        {
            if (!_collisionDetectOutOfDate)
            {
                _collisionDetectOutOfDate = true;
                this.InvalidateArrange();
            }
        }

        /// <summary>
        /// Receives a finished detection run. Each item with a reference and an owning Gantt gets
        /// its sub-column. Distinct positions 0 and 1 both map to offset 0, and position n maps to
        /// (n-1) times CollisionTimeItemOffset. With the default 5, position 3 gives 10.
        /// </summary>
        private void CollisionDetectCallback(object sender, EventArgs e)
        {
            int maxSubColumn = 0;
            for (int i = 0; i < tdt.List.Count; i++)
            {
                TimeDistinctItem item = tdt.List[i];
                if (item.Reference != null && OwningGanttRef != null)
				
				{	OwningGanttRef.HandleCollisionDetect(this, item);
				    if (item.DistinctPosition == 0) 
					{    item.Reference.SubColumn = 0; 
					}
					else
                    {   item.Reference.SubColumn = (item.DistinctPosition - 1) * CollisionTimeItemOffset; }

                    maxSubColumn = Math.Max(maxSubColumn, item.DistinctPosition); 
                    
					// One timestamp per item stamps the fresh conflict notes. The drop call using
					// that stamp runs even when no notes were collected.
					DateTime tstamp = DateTime.Now;
                    if (tdt.CollectConflictNotes && item.CollisionNotes != null)
                    {
                        item.Reference.UpdateConflictAreas(item.CollisionNotes, tstamp);
                    }
                    item.Reference.DropAllConflictAreasNonEqualToTimeStamp(tstamp);
                }
            }
            // This records the highest distinct position seen, or 0 when no item qualified.
            this.subColumnsFromCollisionDetect = maxSubColumn;
            if (IncreaseRowHeightOnCollision)
            {
				double minheight;
				// In schedule mode the row's MinWidth plays the role of the minimum height.
				if(EffectiveDateScaler.ScheduleMode)minheight = this.MinWidth;
				else minheight = this.MinHeight;
				// For example, a start height of 20, an offset of 5 and 3 sub-columns give 20 + 5
				// * 2 = 30. With 0 or 1 sub-columns the result stays 20.
				double newheight = IncreaseRow_StartHeight + CollisionTimeItemOffset * Math.Max(0,(SubColumnsFromCollisionDetect - 1)) ;
				if (minheight != newheight)
				{

					if (OnGanttRowMinHeightChange != null)
					{
						OnGanttRowMinHeightChangeArgs args = new OnGanttRowMinHeightChangeArgs();
						args.GanttRow = this;
						args.NewHeight = newheight;
						// A handler may rewrite NewHeight, and the row applies the size only if
						// that value still differs from the current minimum.
						OnGanttRowMinHeightChange(this, args);
						newheight = args.NewHeight;
					}
					if (newheight != minheight)
					{
						if (EffectiveDateScaler.ScheduleMode) this.MinWidth = newheight;
						else  this.MinHeight = newheight;
					}
                }
            }

        }

        public event EventHandler<OnGanttRowMinHeightChangeArgs> OnGanttRowMinHeightChange;

        private bool _IncreaseRowHeightOnCollision = true;
        public bool IncreaseRowHeightOnCollision
        {
            get { return _IncreaseRowHeightOnCollision; }
            set { _IncreaseRowHeightOnCollision = value; }
        }

        /// <summary>
        /// The starting size for the height formula in CollisionDetectCallback, default 20.
        /// </summary>
        public static DependencyProperty IncreaseRow_StartHeightProperty = DependencyProperty.Register
            ("IncreaseRow_StartHeight", typeof(double), typeof(GanttRow), new PropertyMetadata(20.0, IncreaseRow_StartHeightChanged));
        private static void IncreaseRow_StartHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double IncreaseRow_StartHeight
        {
            get { return (double)GetValue(IncreaseRow_StartHeightProperty); }
            set { SetValue(IncreaseRow_StartHeightProperty, value); }
        }

        /// <summary>
        /// The spacing per sub-column for overlapping items, default 5. It is used both for
        /// SubColumn values and for row growth.
        /// </summary>
        public static DependencyProperty CollisionTimeItemOffsetProperty = DependencyProperty.Register
            ("CollisionTimeItemOffset", typeof(double), typeof(GanttRow), new PropertyMetadata(5.0, CollisionTimeItemOffsetChanged));
        private static void CollisionTimeItemOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double CollisionTimeItemOffset
        {
            get { return (double)GetValue(CollisionTimeItemOffsetProperty); }
            set { SetValue(CollisionTimeItemOffsetProperty, value); }
        }

		/// <summary>
		/// Called from ArrangeOverride only once an owning Gantt is known. When the Gantt turns all
		/// detection off, the out-of-date flag stays set, so every later arrange checks again.
		/// </summary>
		internal void DoCollisionDetect()
        {
            if (this.OwningGanttRef.TurnOffAllCollisionDetect) return;
            _collisionDetectOutOfDate = false;
            // Any earlier run still pending is told to NeverMind before a new one replaces it.
            if (tdt != null) tdt.NeverMind();
            if (!CollisionDetect)
            {
                // When detection is disabled, the sub-column count drops to 0 and the items are
                // invalidated so they redraw without offsets.
                subColumnsFromCollisionDetect = 0;
                InvalidateTimeItems();
                return;
            }
            tdt = new TimeDistinctThread();
            tdt.CollectConflictNotes = CollisionDetect_UseConflictAreas;
            tdt.OnCollisionDetectDone += new EventHandler(CollisionDetectCallback);
            foreach (GanttRowItem gri in _internalindexofcontent)
            {
				if (gri.TimeItem != null)
                {
                    TimeDistinctItem t = new TimeDistinctItem();
                    TimeItem item = gri.TimeItem;
                    t.Start = item.Start;
                    t.Stop = item.Stop;
                    // Fixed-width items enter detection with zero length at their start.
                    if (item.FixedWidthUse) t.Stop = item.Start;
                    
                    t.Reference = item;
                    t.GroupKey = item.CollisionGroup;
                    tdt.List.Add(t);
                }
            }
            // The Gantt's CollisionDetectionSyncron setting chooses between Start_Syncron and
            // Start. Either way, results arrive through CollisionDetectCallback.
            if (OwningGanttRef !=null && OwningGanttRef.CollisionDetectionSyncron)tdt.Start_Syncron();
            else tdt.Start(this);

        }


		public int SubColumnsFromCollisionDetect
        {
            get { return subColumnsFromCollisionDetect; }
        }
        private int subColumnsFromCollisionDetect = 0;

        #endregion Collision_Detect

        public void CancelMoveState()
        {
            // Items are reset only when a move is in progress and the row has a selection. With a
            // Gantt every selected item in the Gantt is reset, and otherwise every item in this
            // row.
            if (this.MoveState != MoveState.none && this.SelectedIndex != -1)
            {
				if(OwningGanttRef !=null){
					foreach (TimeItem x in this.OwningGanttRef.SelectedTimeItems)
						{
							ResetTimeItem(x);
						}
				}else
				{
					foreach (GanttRowItem item in _internalindexofcontent)
					{
						ResetTimeItem(item.TimeItem);
					}
				}
			}
			// The state is cleared unconditionally, which also notifies the Gantt.
			this.MoveState = MoveState.none;
		}

		/// <summary>
		/// Capture is released first, then the item returns from the move canvas and gets a
		/// zero-size stop change applied.
		/// </summary>
		private void ResetTimeItem(TimeItem x){
						x.ReleaseMouseCapture();
                        x.GanttRowItem.MoveBackToNormalParent();
                        x.ApplyStopChange(new Point());

		}

		#region Time item update
		private bool _pendingUpdate = false;

		/// <summary>
		/// Keyed by the item itself, so an item queued several times before the dispatcher runs is
		/// updated once.
		/// </summary>
		Dictionary<TimeItem, TimeItem> _updatelist = new Dictionary<TimeItem, TimeItem>();

		internal void AddToPositionUpdateListIfNotThere(TimeItem timeItem)
		{
			
			if (!_updatelist.ContainsKey(timeItem)) _updatelist.Add(timeItem, timeItem);
			// Only one dispatcher callback is pending at a time. Three
			// AddToPositionUpdateListIfNotThere calls before it runs give one callback that
			// updates every queued item.
			if (!_pendingUpdate)
			{
				PerformTaskDispatched(this, new Action(() => { UpdatePositionAsync(); }));
				_pendingUpdate = true;
			}
		}
		internal void UpdatePositionAsync()
		{
			// The flag is cleared first so that the next add queues a fresh callback.
			_pendingUpdate = false;
			foreach (TimeItem timeItem in _updatelist.Values) timeItem.UpdatePositionAsync();
			_updatelist.Clear();
		}

		internal static void PerformTaskDispatched(DependencyObject disp, Action someAction)
		{
			// BeginInvoke returns at once, and the action runs later on the thread owning the
			// given object.
			disp.Dispatcher.BeginInvoke(someAction);
		}

		internal void TimeItemInDispatchUpdateEnter()
		{
			if(OwningGanttRef !=null)OwningGanttRef.TimeItemInDispatchUpdateEnter();		
		}
		internal void TimeItemInDispatchUpdateLeave()
		{
			if(OwningGanttRef !=null)OwningGanttRef.TimeItemInDispatchUpdateLeave();		
		}

		internal bool IsThisPartOfCurrentMove(TimeItem timeItem)
		{
			// An item counts as part of the current move only while the row is moving and the item
			// holds mouse capture.
			if (this.MoveState != MoveState.none)
			{
				if (timeItem.IsMouseCaptured) return true;
			}
			return false;
		}

		#endregion

		#endregion actual code
	}
}
