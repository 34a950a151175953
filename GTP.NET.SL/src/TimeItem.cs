/*
 * Places a time block on a Gantt row and keeps its size and position in step with its Start and
 * Stop times. When a time, sub-column or sizing setting changes, the item first attaches to its
 * enclosing GanttRowItem and flags a pending update, which invalidates that row item's measure.
 * UpdatePositionAsync then converts the times to pixels with the row's EffectiveDateScaler, sizes
 * the container and sets the translate transform, and skips the work when nothing it cached has
 * changed. Mouse input is handed to the GanttRow; drag offsets flow through UpdatePosition and the
 * row's time-change event before the Apply methods commit them to Start and Stop. The item also
 * keeps its link items and conflict areas, and the owning Gantt is notified of identity and
 * conflict changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;

namespace MelriLia.GTP
{
  /// <summary>
  /// As the name says TimeItems displays a certain time. Each TimeItem has a Start time,
  /// a Stop time, and it has a column (or row) number where it is located.
  /// You can either create Timeitems dynamically, or they can be added to the ItemControl contents via XAML.
  /// This also allows to use additional DataBindable properties in the Timeitem
  /// 
  /// </summary>
  public class TimeItem : Canvas
  {

    /// <summary>
    /// Defaults to DateTime.MinValue. A change re-attaches the item, asks for a new layout pass and
    /// marks the row's collision detection stale.
    /// </summary>
    public static DependencyProperty StartProperty = DependencyProperty.Register("Start", typeof(DateTime), typeof(TimeItem), new PropertyMetadata(DateTime.MinValue, new PropertyChangedCallback(StartChanged)));

    /// <summary>
    /// Start specifies the start time of the TimeItem
    /// </summary>
    public DateTime Start
    {
      get { return (DateTime)GetValue(StartProperty); }
      set { SetValue(StartProperty, value); }
    }

    /// <summary>
    /// Defaults to DateTime.MaxValue, so an item with neither time set spans the whole scale.
    /// </summary>
    public static DependencyProperty StopProperty = DependencyProperty.Register("Stop", typeof(DateTime), typeof(TimeItem), new PropertyMetadata(DateTime.MaxValue, new PropertyChangedCallback(StopChanged)));

    /// <summary>
    /// Stop specifies the stop time of the TimeItem
    /// </summary>
    public DateTime Stop
    {
      get { return (DateTime)GetValue(StopProperty); }
      set { SetValue(StopProperty, value); }
    }

    /// <summary>
    /// Date scaler generation seen at the last full layout pass. Together with the _last* fields
    /// below it acts as a cache key that lets UpdatePositionAsync return early. Decrementing it
    /// forces the next pass to run.
    /// </summary>
    private long _dsgen;
    private DateTime _lastStart;
    private DateTime _lastStop;
    private double _lastSubColumn;
    private double _lastGRLength;
    private RowScreenStatus _lastRowScreenStatus;

    #region Identity
    /// <summary>
    /// Changes are forwarded to the owning Gantt through UpdateIdentity, except while the element
    /// is being reparented.
    /// </summary>
    public static DependencyProperty IdentityProperty = DependencyProperty.Register("Identity", typeof(object), typeof(TimeItem), new PropertyMetadata(null, new PropertyChangedCallback(IdentityChanged)));
    public object Identity
    {
      get { return GetValue(IdentityProperty); }
      set { SetValue(IdentityProperty, value); }
    }
    #endregion

    #region CollisionGroup
    /// <summary>
    /// Defaults to an empty string. A change only marks the row's collision detection as out of
    /// date.
    /// </summary>
    public static DependencyProperty CollisionGroupProperty = DependencyProperty.Register("CollisionGroup", typeof(string), typeof(TimeItem), new PropertyMetadata("", new PropertyChangedCallback(CollisionGroupChanged)));
    public string CollisionGroup
    {
      get { return (string)GetValue(CollisionGroupProperty); }
      set { SetValue(CollisionGroupProperty, value); }
    }
    #endregion

    #region SubColumn
    /// <summary>
    /// Defaults to 1.0. UpdateTIPosition uses it as the offset across the time axis: Y in normal
    /// mode and X in schedule mode. Unlike Start and Stop, a change here does not mark collisions
    /// stale.
    /// </summary>
    public static DependencyProperty SubColumnProperty = DependencyProperty.Register("SubColumn", typeof(double), typeof(TimeItem), new PropertyMetadata(1.0, new PropertyChangedCallback(SubColumnChanged)));
    /// <summary>
    /// see Ganttrow.Column attached property
    /// </summary>
    public double SubColumn
    {
      get { return (double)GetValue(SubColumnProperty); }
      set { SetValue(SubColumnProperty, value); }
    }
    private static void SubColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).NeedPositionUpdate(false);
    }
    #endregion

    #region AllowMove
    public static DependencyProperty AllowMoveProperty = DependencyProperty.Register("AllowMove", typeof(bool), typeof(TimeItem), new PropertyMetadata(true));
    public bool AllowMove
    {
      get { return (bool)GetValue(AllowMoveProperty); }
      set { SetValue(AllowMoveProperty, value); }
    }
    #endregion

    #region AllowResizeEast
    /// <summary>
    /// Read by PointInResizeEArea; when false, no east resize zone is reported.
    /// </summary>
    public static DependencyProperty AllowResizeEastProperty = DependencyProperty.Register("AllowResizeEast", typeof(bool), typeof(TimeItem), new PropertyMetadata(true));
    public bool AllowResizeEast
    {
      get { return (bool)GetValue(AllowResizeEastProperty); }
      set { SetValue(AllowResizeEastProperty, value); }
    }
    #endregion

    #region AllowResizeWest
    /// <summary>
    /// Read by PointInResizeWArea; when false, no west resize zone is reported.
    /// </summary>
    public static DependencyProperty AllowResizeWestProperty = DependencyProperty.Register("AllowResizeWest", typeof(bool), typeof(TimeItem), new PropertyMetadata(true));
    public bool AllowResizeWest
    {
      get { return (bool)GetValue(AllowResizeWestProperty); }
      set { SetValue(AllowResizeWestProperty, value); }
    }
    #endregion

    #region PropertyChangedCallbacks

    /// <summary>
    /// Attaching must come first, because NeedPositionUpdate does nothing until a row item exists.
    /// The collision recheck only happens once a row is known.
    /// </summary>
    private static void StartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).NeedPositionUpdate(false);
      if( (d as TimeItem).GanttRow != null) (d as TimeItem).GanttRow.CollisionDetectOutOfDate();
    }
    private static void StopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).NeedPositionUpdate(false);
      if( (d as TimeItem).GanttRow != null) (d as TimeItem).GanttRow.CollisionDetectOutOfDate();
    }

    private static void IdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // SetToNormalCanvas clears and restores DataContext during reparenting, which can re-run a
      // binding on Identity. This guard keeps such transient values from reaching the owning
      // Gantt.
      if ((d as TimeItem)._insidecanvasmove) return;
      (d as TimeItem).EnsureGanttRowItemConnection();
      (d as TimeItem).UpdateIdentity(e.OldValue, e.NewValue);
    }

    private static void CollisionGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // After CleanForFree, the item must not reattach or touch the row. CleanForFree's own
      // DataContext reset can reach this callback.
      if ((d as TimeItem)._iscleanedforfree) return;
      (d as TimeItem).EnsureGanttRowItemConnection();
      if( (d as TimeItem).GanttRow != null) (d as TimeItem).GanttRow.CollisionDetectOutOfDate();
    }

    /// <summary>
    /// Forwards only when a row item, its row and the owning Gantt are all present; otherwise the
    /// identity change is not reported.
    /// </summary>
    protected virtual void UpdateIdentity(object oldValue, object newValue)
    {
      if (_li != null && _li.GanttRow != null && _li.GanttRow.OwningGanttRef != null)
      {
        _li.GanttRow.OwningGanttRef.UpdateIdentityOfTimeItem(this, oldValue, newValue);
      }
    }

    #endregion

    #region FixedWidth

    /// <summary>
    /// When set with FixedWidth &gt; 0, UpdatePositionAsync and GetRect draw a block FixedWidth
    /// pixels long centred on Start, and Stop no longer sets the length.
    /// </summary>
    private bool _FixedWidthUse = false;

    public bool FixedWidthUse
    {
      get { return _FixedWidthUse; }
      set { _FixedWidthUse = value; }
    }

    private double _FixedWidth;

    public double FixedWidth
    {
      get { return _FixedWidth; }
      set { _FixedWidth = value; }
    }

    #endregion

    #region PositionUpdates

    public virtual void UpdatePosition()
    {
      // Zero offsets mean no drag is in progress, so the pass lays the item out purely from Start
      // and Stop.
      UpdatePosition(new Point(), new Point());
    }

    internal void NeedPositionUpdate(bool fromwithinArrangeLoop)
    {
      // Inside the arrange loop the item is queued on the row at once. Outside it, the flag makes
      // sure only the first change invalidates measure, until the pass clears the flag. With no
      // row item nothing happens, so changes made before attaching rely on a later callback.
      if (fromwithinArrangeLoop)
      {
        UpdatePosition();
      }
      else
      {
        if (!NeedsPositionUpdate && _li != null)
        {
          NeedsPositionUpdate = true;
          _li.InvalidateMeasure();
        }
      }
    }

    internal bool NeedsPositionUpdate = false;

    /// <summary>
    /// Clears the flag so the next change invalidates measure again.
    /// </summary>
    internal void ResetPendingUpdates()
    {
      NeedsPositionUpdate = false;
    }

    public virtual void UpdatePosition(Point movediffstart, Point movediffstop)
    {
      // The offsets are pixel drag distances of the start and stop edges: both are equal for a
      // move, and only one is nonzero for a resize. They may be adjusted or zeroed here before
      // being stored for the next pass.
      ManageOnTimeChangeEventWhileMoving(ref movediffstart, ref movediffstop);
      _movediffstart = movediffstart;
      _movediffstop = movediffstop;
      if (_li != null) _li.GanttRow.AddToPositionUpdateListIfNotThere(this);
    }

    private void ManageOnTimeChangeEventWhileMoving(ref Point movediffstart, ref Point movediffstop)
    {
      Point tmove = new Point();
      // The start offset wins when both are set. For a move both are equal, so either one gives
      // the same span.
      if(movediffstart.X != 0 || movediffstart.Y != 0) tmove = movediffstart;
      else if(movediffstop.X != 0 || movediffstop.Y != 0) tmove = movediffstop;
      TimeSpan ts = TimeSpan.Zero;
      // With no offset there is no drag, so no change event is raised.
      if (tmove.X != 0 || tmove.Y != 0) ts = GetTimeDiffFromPointDiff(GanttRow,tmove);
      if (ts != TimeSpan.Zero) 
      {
        // Handlers get the span by ref and may change it. A zero result cancels the drag preview
        // below.
        GanttRow.RaiseOnTimeItemChangeEvent(this, ref ts);
        
        if (ts == TimeSpan.Zero) 
        {
          movediffstart = new Point();
          movediffstop = new Point();
        }
        else
        {
          //got something to record?
          double newMove;

          // The pixel offset is rebuilt from the possibly adjusted span, measured from Start, so a
          // handler's snapping shows on screen. Example: drag 37 px on a 10 px/hour scale gives
          // 3.7 h; a handler that rounds it to 4 h yields newMove = 40. Only the time-axis
          // component is replaced.
          if (GanttRow.EffectiveDateScaler.ScheduleMode== false)
          {
            newMove = GanttRow.EffectiveDateScaler.TimeToPixel(Start + ts) - GanttRow.EffectiveDateScaler.TimeToPixel(Start);
            // Only nonzero components are replaced, so a one-edge resize stays a one-edge resize.
            if (movediffstart.X != 0) movediffstart.X = newMove;
            if (movediffstop.X != 0) movediffstop.X = newMove;
          }
          else
          {
            newMove = GanttRow.EffectiveDateScaler.TimeToPixel(Start + ts) - GanttRow.EffectiveDateScaler.TimeToPixel(Start);
            if (movediffstart.Y != 0) movediffstart.Y = newMove;
            if (movediffstop.Y != 0) movediffstop.Y = newMove;
          }
        }
      }
    }

    private Point _movediffstart;
    private Point _movediffstop;

    #endregion

    #region PositionUpdatesAsync
    /// <summary>
    /// Does the actual layout: time to pixels, drag offsets, fixed width, visibility, size, then
    /// position and links.
    /// </summary>
    internal virtual void UpdatePositionAsync()
    {
      //all sets to 0 -> means moved by Mouseoperations
      // if moved by mouseoperation, do not consider length checks
      if (_li != null && _li.GanttRow != null && _li.GanttRow.EffectiveDateScaler != null)
      {
        DateScaler ds = _li.GanttRow.EffectiveDateScaler;
        
        // Row length along the time axis. It is compared with NaN handled separately below,
        // because NaN never equals NaN.
        double glength = _li.GanttRow.Width;
        if (ds.ScheduleMode) glength = _li.GanttRow.Height;

        // Skipped only when there is no drag and every cached input matches the last pass. Links
        // that are still invalid are re-arranged even then.
        if (
          _movediffstart.X == 0
        && _movediffstart.Y == 0
        && _movediffstop.X == 0
        && _movediffstop.Y == 0
        && ds.Datescalergeneration == _dsgen
        && (Start == _lastStart)
        && (Stop == _lastStop)
        && (SubColumn == _lastSubColumn)
        && (glength == _lastGRLength || Double.IsNaN(glength) && Double.IsNaN(_lastGRLength))
        && _lastRowScreenStatus == _li.GanttRow.RowvisibleOnLastArrange
        )
        {
          //force update of Linked Areas
          NotifyDeferedLinkUpdates();
          // nothing to do - we had already been called...
          return;
        }

        // The cache is refreshed before layout, so a repeated call with the same inputs hits the
        // early return.
        _lastGRLength = _li.GanttRow.Width;
        if (ds.ScheduleMode) _lastGRLength = _li.GanttRow.Height;
        _dsgen = ds.Datescalergeneration;
        _lastStart = Start;
        _lastStop = Stop;
        _lastSubColumn = SubColumn;
        _lastRowScreenStatus = _li.GanttRow.RowvisibleOnLastArrange;

        // Pixel positions along the time axis; the drag offsets are added on that axis only.
        // Example: Start at 100 px, Stop at 250 px and a move of +30 give 130 to 280, a length of
        // 150.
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

        // Centres the fixed block on the start position. Example: startpos 130 with FixedWidth 20
        // gives 120 to 140.
        if (FixedWidthUse && FixedWidth > 0)
        {
          timelength = FixedWidth;
          startpos -= FixedWidth / 2;
          stoppos = startpos + FixedWidth;
        }
        
        // A block whose stop lies before its start is not sized or placed at all.
        // NeedsPositionUpdate is cleared, so the next time change asks for a new pass.
        if (timelength < 0) { NeedsPositionUpdate = false; return; }

        // The time axis takes the computed length; the cross axis keeps the item's own Height
        // (normal mode) or Width (schedule mode).
        double elementWidth;
        double elementHeight;

        if (!ds.ScheduleMode)
        {
          elementWidth = timelength;
          elementHeight = Height;
        }
        else
        {
          elementHeight = timelength;
          elementWidth = Width;
        }
        
        // The container also covers the visual parent's margins. UpdateTIPosition subtracts the
        // leading margin so the content begins at startpos.
        double presenterWidth = elementWidth + _cp.Margin.Left + _cp.Margin.Right;
        double presenterHeight = elementHeight +_cp.Margin.Top + _cp.Margin.Bottom;

        // An item is treated as visible only if its span overlaps the row and the row was on
        // screen at the last arrange. Otherwise the container is collapsed to zero size.
        bool visOnScr = ShouldOrWillBeOnScreen(ds, startpos, stoppos) && _li.GanttRow.RowvisibleOnLastArrange == RowScreenStatus.onscreen;

        if (!visOnScr)
        {
          presenterWidth = 0;
          presenterHeight = 0;
        }

        bool somethingupdated = false;
        // A resize happens only when a size is unset (NaN) or differs by more than half a pixel,
        // so sub-pixel drift leaves the size alone.
        if (NotEq(presenterWidth, _li.Width) || NotEq(presenterHeight, _li.Height))
        {
          if (
            Double.IsNaN(_li.Width)
          || Double.IsNaN(_li.Height)
          || Math.Abs(presenterWidth - _li.Width) > 0.5
          || Math.Abs(presenterHeight - _li.Height) > 0.5
          )
          {
            somethingupdated = true;
            UpdateTISize(elementWidth, elementHeight, presenterWidth, presenterHeight);
          }
        }
        // An unchanged item that is off screen keeps its old transform.
        if (somethingupdated || visOnScr)
        {
          UpdateTIPosition(ref _movediffstart, ref _movediffstop, ds, startpos);
        }

        NotifyLinks();
      }
      // done.
      NeedsPositionUpdate = false;
    }

    /// <summary>
    /// Time axis: startpos minus the leading margin. Cross axis: SubColumn, plus the cross-axis
    /// drag offset when both edges carry the same nonzero one, which is a whole move across rows.
    /// In that case the row item is first handed to the move canvas.
    /// </summary>
    private void UpdateTIPosition(ref Point movediffstart, ref Point movediffstop, DateScaler ds, double startpos)
    {
      if (!ds.ScheduleMode)
      {
        _translateTransform.X = startpos - _cp.Margin.Left;
        if (movediffstop.Y != 0 && movediffstop.Y == movediffstart.Y)
        {
          //do the move hack that Puts this to the very toplevel when moving
          _li.MoveToMoveCanvas();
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
          //do the move hack that Puts this to the very toplevel when moving
          _li.MoveToMoveCanvas();
          _translateTransform.X = movediffstart.X + SubColumn;
        }
        else
          _translateTransform.X = SubColumn;
      }
    }

    /// <summary>
    /// The container receives dw and dh only if they are finite and inside plus or minus 20000. A
    /// user-drawn item sizes itself under the same check, and the row's UserDrawTimeItem runs only
    /// when both dimensions were accepted. Otherwise the named sized element, or the item itself,
    /// gets w and h with only infinity filtered out.
    /// </summary>
    private void UpdateTISize(double w, double h, double dw, double dh)
    {
      // we must always update this

      if (!double.IsInfinity(dw) && NotRidicolous(dw)) _li.Width = dw;
      if (!double.IsInfinity(dh) && NotRidicolous(dh)) _li.Height = dh;

      if (UserDrawn)
      {
        bool widthSet = false;
        bool heightSet = false;
          
        if (!double.IsInfinity(w) && NotRidicolous(w)) 
        {
          widthSet = true;
          Width = w;
        }
        if (!double.IsInfinity(h) && NotRidicolous(h)) 
        {
          heightSet = true;
          Height = h;
        }
        if (widthSet && heightSet) _li.GanttRow.UserDrawTimeItem(this);
      }
      else
      {
        FrameworkElement sizedElement = EnsureTimeItemSizedFE();
        if(sizedElement != null)
        {
          if (!double.IsInfinity(w)) sizedElement.Width = w;
          if (!double.IsInfinity(h)) sizedElement.Height = h;
        }
        else
        {
          if (!double.IsInfinity(w)) Width = w;
          if (!double.IsInfinity(h)) Height = h;
        }
      }
    }

    private bool NotRidicolous(double d)
    {
      // The bounds are exclusive: exactly 20000 is rejected.
      if (d < 20000 && d > -20000) return true;
      return false;
    }

    /// <summary>
    /// Uses the row's actual size when its explicit size is NaN. First it tests overlap of the new
    /// span: with a row length of 800, a span from 790 to 900 counts as visible, and one from -50
    /// to 0 does not.
    /// </summary>
    private bool ShouldOrWillBeOnScreen(DateScaler ds, double startpos, double stoppos)
    {
      double realgrlength;

      if (ds.ScheduleMode) 
      {
        if (double.IsNaN(GanttRow.Height))
          realgrlength = GanttRow.ActualHeight;
        else
          realgrlength = GanttRow.Height;
      }
      else
      {
        if (double.IsNaN(GanttRow.Width))
          realgrlength = GanttRow.ActualWidth;
        else
          realgrlength = GanttRow.Width;
      }

      // is anywhere visible?
      if (startpos < realgrlength && stoppos > 0)
      {
        return true;
      }
      else
      {
        // maybe now or later visible? 
        double pos;
        // Fallback uses the current transform and container size from the previous pass. An item
        // that was visible therefore gets one more real size and move instead of staying where it
        // was drawn.
        double stoppos2;
        
        if (ds.ScheduleMode)
        {
          pos = _translateTransform.Y;
          if (double.IsNaN(_li.Height))
            stoppos2 = pos;
          else
            stoppos2 = pos + _li.Height;
        }
        else
        {
          pos = _translateTransform.X;
          if (double.IsNaN(_li.Width))
            stoppos2 = pos;
          else
            stoppos2 = pos + _li.Width;
        }
        if (pos < realgrlength && stoppos2 > 0)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// NaN counts as different, so an unset size is always reported as needing an update. Otherwise
    /// the tolerance is 0.001.
    /// </summary>
    private bool NotEq(double p, double timelength)
    {
      if (double.IsNaN(p) || double.IsNaN(timelength)) return true;
      return Math.Abs(p - timelength) > 0.001;
    }

    /// <summary>
    /// Extent across the time axis: Height in normal mode, Width in schedule mode.
    /// </summary>
    private double GetNonTimeStretch()
    {
      if (!_li.GanttRow.EffectiveDateScaler.ScheduleMode)
        return Height;
      else
        return Width;
    }

    #endregion

    #region mainmethods

    /// <summary>
    /// Runs its body only once and does nothing before the item is in the visual tree or after
    /// CleanForFree. The search starts at the parent of the immediate visual parent and climbs to
    /// the first GanttRowItem. The transform moves to that row item so the whole container is
    /// positioned, and the item's own transform is cleared so offsets are not applied twice.
    /// </summary>
    public virtual void EnsureGanttRowItemConnection()
    {
      if (_li == null && !_iscleanedforfree)
      {
        _cp = VisualTreeHelper.GetParent(this) as FrameworkElement;
        if (_cp != null)
        {
          DependencyObject dp = VisualTreeHelper.GetParent(_cp);
          while (!(dp is GanttRowItem) && dp != null) dp = VisualTreeHelper.GetParent(dp);
          if (dp is GanttRowItem)
          {
            _li = dp as GanttRowItem;
            _li.SetTimeItem(this);
            _li.RenderTransform = _translateTransform;
            RenderTransform = null;
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// TimeItem constructor
    /// </summary>
    public TimeItem()
    {
      // Starts at -1000,-1000, so an item that has not yet been laid out sits outside the row's
      // visible area. The first visibility fallback also sees it as off screen.
      _translateTransform = new TranslateTransform();
      _translateTransform.X =  -1000 ;
      _translateTransform.Y =  -1000 ;
      MouseLeftButtonDown += new MouseButtonEventHandler(TimeItem_MouseLeftButtonDown);
      MouseLeftButtonUp += new MouseButtonEventHandler(TimeItem_MouseLeftButtonUp);
      MouseMove += new MouseEventHandler(TimeItem_MouseMove);
    }

    public virtual ContentPresenter ContentPresenter
    {
      // Null when the visual parent is not a ContentPresenter.
      get { return VisualTreeHelper.GetParent(this) as ContentPresenter; }
    }

    #region MouseHandling
    protected virtual void TimeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      bool handled = e.Handled;
      // The row decides what the press means. The handled flag is passed by ref so the row can set
      // it.
      this._li.GanttRow.HandleMouseDown(this, e.GetPosition(this._li.GanttRow), e.GetPosition(this),ref handled);
      e.Handled = handled;
      // The mouse is captured only once the row has entered a move state, so moves and the release
      // still arrive after the pointer leaves the item.
      if (this._li.GanttRow.MoveState != MoveState.none)
      {
        CaptureMouse();
      }
    }

    protected virtual void TimeItem_MouseMove(object sender, MouseEventArgs e)
    {
      bool needrefresh;
      // When the row reports a refresh is needed, layout is forced synchronously and the move
      // canvas transform is resynced, so the drag preview follows the pointer.
      this._li.GanttRow.HandleMouseMove(this, e.GetPosition(this._li.GanttRow), e.GetPosition(this),false, out needrefresh, true);
      if (needrefresh)
      {
        _li.GanttRow.UpdateLayout();
        _li.GanttRow.RefreshTransformForMoveCanvas();
      }

    }

    protected virtual void TimeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this._li.GanttRow.HandleMouseUp(this, e.GetPosition(this._li.GanttRow),false);
      // Capture is released on every button-up, whether or not a move was running.
      ReleaseMouseCapture();
    }

    internal bool IsMouseCaptured { get { return true; } }
    #endregion

    public GanttRowItem GanttRowItem
    {
      get
      {
        return _li;
      }
    }

    /// <summary>
    /// Null until EnsureGanttRowItemConnection has found a row item, and again after CleanForFree.
    /// </summary>
    public GanttRow GanttRow
    {
      get
      {
        if (_li==null) return null;
        else return _li.GanttRow;
      }
    }


    /// <summary>
    /// Set by SetToMoveCanvas to the panel the element was taken from; SetToNormalCanvas puts the
    /// element back there.
    /// </summary>
    private Panel _normalParent;

    public virtual Panel NormalParent
    {
      get { return _normalParent; }
      set { _normalParent = value; }
    }

    /// <summary>
    /// Cached result of the name lookup; the name setter clears it so the next access searches
    /// again.
    /// </summary>
    private FrameworkElement _timeItemSizedFrameworkElement=null;
    private string _timeItemSizedFrameworkElementName = null;

    public FrameworkElement TimeItemSizedFrameworkElement
    {
      get 
      {
        EnsureTimeItemSizedFE();
        return _timeItemSizedFrameworkElement;
      }
    }

    public string TimeItemSizedFrameworkElementName
    {
      get { return _timeItemSizedFrameworkElementName; }
      set
      {
        // null outprecalcedfe
        _timeItemSizedFrameworkElement = null;
        _timeItemSizedFrameworkElementName = value;
        // and force a recalc: the shifted generation gets past the early return, and the unset
        // container width lets the pass size the new element
        _dsgen = _dsgen - 1;
        if (_li != null) _li.Width = double.NaN;
        NeedPositionUpdate(false);
      }
    }

    protected virtual FrameworkElement EnsureTimeItemSizedFE()
    {
      // Searches only when nothing is cached and the name is non-empty. A failed search leaves
      // null, so it is retried on the next call.
      if (_timeItemSizedFrameworkElement == null && TimeItemSizedFrameworkElementName !=null && TimeItemSizedFrameworkElementName != "")
      {
        _timeItemSizedFrameworkElement = FindNameThatWorks(TimeItemSizedFrameworkElementName);
      }
      return _timeItemSizedFrameworkElement;
    }

    protected virtual FrameworkElement FindNameThatWorks(string TimeItemSizedFrameworkElementName)
    {
      return FindNameThatWorksContext(this,TimeItemSizedFrameworkElementName);
    }

    protected virtual FrameworkElement FindNameThatWorksContext(DependencyObject dp, string name)
    {
      // Depth-first, pre-order search through visual children only, returning the first element
      // whose Name matches. Elements not yet in the visual tree cannot be found.
      int children = VisualTreeHelper.GetChildrenCount(dp);
      for (int i = 0; i < children; i++)
      {
        DependencyObject dpc = VisualTreeHelper.GetChild(dp, i);
        if (dpc is FrameworkElement && (dpc as FrameworkElement).Name == name) return dpc as FrameworkElement;
        FrameworkElement fec = FindNameThatWorksContext(dpc, name);
        if (fec != null) return fec;
      }
      return null;
    }

    /// <summary>
    /// Switches UpdateTISize to sizing the item itself and calling the row's user draw, instead of
    /// sizing a named element.
    /// </summary>
    private bool _UserDrawn=false;
    public bool UserDrawn 
    {
      get { return _UserDrawn; } 
      set { _UserDrawn = value; }
    }

    /// <summary>
    /// Set in EnsureGanttRowItemConnection to the item's immediate visual parent. Its Margin is
    /// added to the container size and subtracted from the position.
    /// </summary>
    internal FrameworkElement _cp;
    private GanttRowItem _li;
    private TranslateTransform _translateTransform;
    /// <summary>
    /// Set by CleanForFree; it stops reattachment and the CollisionGroup callback.
    /// </summary>
    internal bool _iscleanedforfree;
    /// <summary>
    /// True only during SetToMoveCanvas and SetToNormalCanvas, where IdentityChanged is ignored.
    /// </summary>
    private bool _insidecanvasmove;

    /// <summary>
    /// Link items registered through LinkConnect, split by its isto flag. Both lists are notified
    /// in the same way.
    /// </summary>
    private List<TimeItemLinkItem> _linksTo = new List<TimeItemLinkItem>();
    private List<TimeItemLinkItem> _linksFrom = new List<TimeItemLinkItem>();

    public virtual void CleanForFree()
    {
      // The row item reference is cleared and the flag set before the presenter is removed and
      // DataContext reset. Callbacks those steps trigger therefore cannot reattach the item.
      _li = null;
      _iscleanedforfree = true;
      ContentPresenter cp = ContentPresenter;
      Panel parentPanel = VisualTreeHelper.GetParent(cp) as Panel;
      if (parentPanel != null) parentPanel.Children.Remove(cp);
      _timeItemSizedFrameworkElement = null;
      DataContext = null;
    }

    #region ResizeProperties

    public virtual bool PointInResizeWArea(Point posinTI)
    {
      // The west zone is the first 5 px along the time axis, measured from the item's top-left. No
      // zone is reported while the row has no date scaler.
      if (!AllowResizeWest) return false;
      if (_li.GanttRow.EffectiveDateScaler == null) return false;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == true)
      {
        if (posinTI.Y < 5d)
          return true;
      }
      else
      {
        if (posinTI.X < 5d)
          return true;
      }
      return false;
    }

    public virtual bool PointInResizeEArea(Point posinTI)
    {
      // The east zone is the last 5 px of the effective sized element. It uses the explicit Width
      // or Height, not the actual size.
      if (!AllowResizeEast) return false;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == true)
      {
        if (posinTI.Y > EffectiveTimeItemSizedElement.Height - 5d)
          return true;
      }
      else
      {
        if (posinTI.X > EffectiveTimeItemSizedElement.Width - 5d)
          return true;
      }
      return false;
    }

    #endregion

    #region startStopChangesAfterMouseMove
    public TimeSpan GetTimeDiffFromPointDiff(GanttRow applyRowContext, Point diff)
    {
      // Measured from Start's pixel position, so a non-linear scale still gives the right span.
      // Example: Start at 200 px and diff.X = 50 give PixelToTime(250) - Start. The given row's
      // scaler is used, which may belong to a row other than the item's own.
      TimeSpan res;
      if (applyRowContext.EffectiveDateScaler.ScheduleMode == false)
        res = applyRowContext.EffectiveDateScaler.PixelToTime(applyRowContext.EffectiveDateScaler.TimeToPixel(Start) + diff.X) - Start;
      else
        res =  applyRowContext.EffectiveDateScaler.PixelToTime(applyRowContext.EffectiveDateScaler.TimeToPixel(Start) + diff.Y) - Start;
      return res;
    }

    public virtual void ApplyStartAndStopChange(GanttRow applyRowContext, Point diff)
    {
      if (_li == null) return;
      DateTime tempstart = Start;
      DateTime tempstop = Stop;
      // Both times shift by the same handler-adjusted span. If anything throws, the old values are
      // restored. Afterwards the element returns to its normal parent and a layout pass is forced.
      try
      {
        //raise timechanging
        TimeSpan realdiff = GetTimeDiffFromPointDiff(applyRowContext,diff);
        applyRowContext.RaiseOnTimeItemChangeEvent(this, ref realdiff);
        Start = Start + realdiff;
        Stop = Stop + realdiff;
      }
      catch
      {
        Start = tempstart;
        Stop = tempstop;
      }
      if (_li != null) _li.MoveBackToNormalParent();
      EnsurePositionUpdate();
    }

    private void EnsurePositionUpdate()
    {
      // Shifting the cached generation defeats the early return, and true queues the item on the
      // row immediately.
      _dsgen = _dsgen - 1;
      NeedPositionUpdate(true);
    }

    public virtual void ApplyStopChange(Point diff)
    {
      // Measured from Stop's pixel position; only Stop moves. The change event may alter the span
      // first.
      TimeSpan ts;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
        ts = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Stop) + diff.X) - Stop;
      else
        ts = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Stop) + diff.Y) - Stop;
      
      this.GanttRow.RaiseOnTimeItemChangeEvent(this, ref ts );

      Stop = Stop + ts;
      EnsurePositionUpdate();
    }

    public virtual void ApplyStartChange(Point diff)
    {
      // Measured from Start's pixel position; only Start moves, after the change event may alter
      // the span.
      TimeSpan ts;
      if (_li.GanttRow.EffectiveDateScaler.ScheduleMode == false)
        ts = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Start) + diff.X) - Start;
      else
        ts = _li.GanttRow.EffectiveDateScaler.PixelToTime(_li.GanttRow.EffectiveDateScaler.TimeToPixel(Start) + diff.Y) - Start;
      
      this.GanttRow.RaiseOnTimeItemChangeEvent(this, ref ts );
      
      Start= Start +ts;
      EnsurePositionUpdate();
    }

    #endregion

    #region setMovedForm

    public virtual void SetToMoveCanvas(Canvas unclipedcanvasformove)
    {
      // Moves the outermost element under the nearest ancestor panel onto the given canvas and
      // keeps the shared transform on it. The guard silences IdentityChanged while it moves.
      _insidecanvasmove = true;
      try
      {
        FrameworkElement moveable;
        Panel moveparent;

        GetMovableAndParent(out moveable, out moveparent);

        moveparent.Children.Remove(moveable);
        NormalParent = moveparent;
        unclipedcanvasformove.Children.Add(moveable);
        moveable.RenderTransform = _translateTransform;
      }
      finally
      {
        _insidecanvasmove = false;
      }
    }

    internal void GetMovableAndParent(out FrameworkElement moveable, out Panel moveparent)
    {
      // Climbs from the content presenter until the parent is a Panel, so moveable ends up as that
      // panel's direct child. If the presenter's parent is already a panel, the presenter itself
      // is moved.
      moveable = ContentPresenter;
      DependencyObject dp = VisualTreeHelper.GetParent(moveable);
      for (; !(dp is Panel); dp = VisualTreeHelper.GetParent(dp))
      {
        moveable = dp as FrameworkElement;
      }
      moveparent = dp as Panel;
    }

    public virtual void SetToNormalCanvas(Canvas unclipedcanvasformove)
    {
      // Clears DataContext while the element moves back to NormalParent, then restores it on the
      // row item's TimeItem. The transform given in SetToMoveCanvas is removed.
      _insidecanvasmove = true;
      try
      {
        FrameworkElement moveable;
        Panel moveparent;

        GetMovableAndParent(out moveable, out moveparent);

        object dc = this.DataContext;
        this.DataContext = null;
        unclipedcanvasformove.Children.Remove(moveable);
        NormalParent.Children.Add(moveable);
        moveable.RenderTransform = null;
        GanttRowItem.TimeItem.DataContext = dc;
      }
      finally
      {
        _insidecanvasmove = false;
      }
    }
    #endregion

    #region LinkAssist

    public Point Point
    {
      get
      {
        // The container's top-left as last set by UpdateTIPosition, in row coordinates.
        return new Point(_translateTransform.X, _translateTransform.Y);
      }
    }

    public virtual Point GetMiddlePoint()
    {
      // Centre relative to the item's own origin, from the sized element's actual size.
      Point mid = new Point();
      if (EffectiveTimeItemSizedElement != null)
      {
        mid.X += EffectiveTimeItemSizedElement.ActualWidth / 2d;
        mid.Y += EffectiveTimeItemSizedElement.ActualHeight / 2d;
      }
      return mid;
    }

    public FrameworkElement EffectiveTimeItemSizedElement
    {
      // Returns the named element only if it has already been resolved. Unlike
      // TimeItemSizedFrameworkElement, this does not start a lookup.
      get
      {
        if (_timeItemSizedFrameworkElement != null)
          return _timeItemSizedFrameworkElement;
        else
          return this;
      }
    }

    internal void LinkUnConnect(bool isto, TimeItemLinkItem til)
    {
      if (isto)
      {
        // Removes one matching entry; an unknown link is ignored.
        _linksTo.Remove(til);
      }
      else
      {
        _linksFrom.Remove(til);
      }
    }

    public virtual void LinkConnect(bool isto, TimeItemLinkItem til)
    {
      // Duplicates are not checked, so a link added twice is notified twice.
      if (isto)
      {
        _linksTo.Add(til);
      }
      else
      {
        _linksFrom.Add(til);
      }
    }

    public virtual void NotifyLinks()
    {
      // Called after each full layout pass, so every link recomputes against the new position.
      foreach (TimeItemLinkItem tili in _linksTo)
      {
        tili.TimeItemMoved_Invalidate();
      }
      foreach (TimeItemLinkItem tili in _linksFrom)
      {
        tili.TimeItemMoved_Invalidate();
      }
    }

    internal virtual void NotifyDeferedLinkUpdates()
    {
      // On skipped passes, only links still flagged invalid are re-arranged.
      foreach (TimeItemLinkItem tili in _linksTo)
      {
        if (tili.IsInvalid) tili.InvalidateArrange();
      }
      foreach (TimeItemLinkItem tili in _linksFrom)
      {
        if (tili.IsInvalid) tili.InvalidateArrange();
      }
    }

    #endregion

    #region Conflict_Feature

    /// <summary>
    /// At most one area per conflicting item, found through CheckConflictForTimeItem.
    /// </summary>
    private List<ConflictArea> conflictAreas = new List<ConflictArea>();
    public List<ConflictArea> ConflictAreas { get { return conflictAreas; } }

    public bool IsPointOverActiveArea(Point p)
    {
      Rect r = new Rect(new Point(), new Point(EffectiveTimeItemSizedElement.ActualWidth, EffectiveTimeItemSizedElement.ActualHeight));
      return r.Contains(p);
    }
    
    /// <summary>
    /// if this timeitem has a conflictArea with the given ti, it is returned
    /// </summary>
    /// <param name="ti"></param>
    /// <returns></returns>
    public ConflictArea CheckConflictForTimeItem(TimeItem ti)
    {
      if (conflictAreas != null)
      {
        // Scans from the end by reference equality and returns the first match, or null.
        for (int i = ConflictAreas.Count - 1; i >= 0; i--)
        {
          ConflictArea CA = ConflictAreas[i];
          if (CA != null)
          {
            if (CA.ConflictingTimeItem == ti)
            {
              return CA;
            }
          }
        }
      }
      return null;
    }

    internal void UpdateConflictAreas(List<CollisionNote> aCollisionNotes, DateTime timestampForConflictAreas)
    {
      // For each note, an existing area is reused or a new one added, its overlap is copied, and
      // it is stamped. Calling DropAllConflictAreasNonEqualToTimeStamp with the same timestamp
      // afterwards removes areas no note refreshed.
      for (int i = 0; i < aCollisionNotes.Count; i++)
      {
        ConflictAreaUpdateKind uk = ConflictAreaUpdateKind.update;


        CollisionNote cn = aCollisionNotes[i];

        ConflictArea ca = CheckConflictForTimeItem(cn.InCollision.Reference);
        if (ca == null)
        {
          ca = new ConflictArea();
          ca.OwningTimeItem = this;
          ca.ConflictingTimeItem = cn.InCollision.Reference;
          conflictAreas.Add(ca);
          uk = ConflictAreaUpdateKind.add;
        }
        ca.ConflictDepth = cn.ConflictDepth;
        ca.Start = cn.OverlapStarts;
        ca.Stop = cn.OverlapStops;
        ca.TimeStamp = timestampForConflictAreas;

        if (this.GanttRow != null && this.GanttRow.OwningGanttRef != null)
        {
          this.GanttRow.OwningGanttRef.HandleOnConflictArea_Update(ca, uk);
        }
      }
    }

    internal void DropAllConflictAreasNonEqualToTimeStamp(DateTime timestampForConflictAreas)
    {
      if (conflictAreas != null)
      {
        // Iterates backwards so that removing an area does not skip the next one. The owning Gantt
        // is told before the area is cleaned up.
        for (int i = conflictAreas.Count - 1; i >= 0; i--)
        {
          ConflictArea CA = ConflictAreas[i];
          if (CA != null)
          {
            if (CA.TimeStamp != timestampForConflictAreas)
            {
              if (this.GanttRow != null && this.GanttRow.OwningGanttRef != null)
              {
                this.GanttRow.OwningGanttRef.HandleOnConflictArea_Update(CA, ConflictAreaUpdateKind.remove);
              }

              // then remove it
              CA.CleanForFree();
              conflictAreas.Remove(CA);
            }
          }
        }
      }
    }

    public Rect GetRect(Point topleft)
    {
      // Uses the owning Gantt's DateScaler, with negative lengths clamped to 0. Example: Start at
      // 100 px and Stop at 60 px give width 0; FixedWidth 20 gives 90 to 110. The cross dimension
      // comes from the row item's DesiredSize.
      if (this.GanttRow != null && this.GanttRow.OwningContentControl != null)
      {
        // we need to calculate the boundaries for collisiondetect
        double pstart = this.GanttRow.OwningGanttRef.DateScaler.TimeToPixel(this.Start);
        double pstop = this.GanttRow.OwningGanttRef.DateScaler.TimeToPixel(this.Stop);
        if (FixedWidthUse && FixedWidth > 0)
        {
          pstart -= FixedWidth / 2;
          pstop = pstart + FixedWidth;
        }
        double pwidth = Math.Max(0, pstop - pstart);
        if (this.GanttRow.OwningGanttRef.DateScaler.ScheduleMode)
        {
          return new Rect(topleft.X, topleft.Y, GanttRowItem.DesiredSize.Width, pwidth);
        }
        else
        {
          return new Rect(topleft.X, topleft.Y, pwidth,GanttRowItem.DesiredSize.Height);
        }
      }
      else return new Rect(topleft.X, topleft.Y, 0, 0);
    }

    #endregion

  }
}
