/*
 * Draws dependency links between pairs of time items on a Gantt chart as elbowed polylines with an
 * arrowhead. A TimeItemLink canvas holds the start and stop identities, the link style and the
 * brushes; when an identity changes, it binds itself to the TimeItemLinkItem that is its visual
 * parent and marks that item invalid. The item's ArrangeOverride hands invalid items to the owning
 * Gantt's HandleAsyncLinkUpdate. TryToUpdate resolves both time items, computes the endpoints with
 * GetLinkP1AndP2, and redraws into the link's DrawCanvas only when the endpoints or the selection
 * changed. Each segment is drawn as a thin visible line over a hit-testable line, and a click
 * reports whether the first or the last segment was hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Markup;
namespace MelriLia.GTP
{
    /// <summary>
    /// Visual container that is the parent of a TimeItemLink. It keeps the link object and the
    /// owning collection given by Init, caches the resolved start and stop time items, and
    /// remembers the last drawn endpoints so that unchanged redraws can be skipped.
    /// </summary>
    public class TimeItemLinkItem : ContentPresenter
    {
        private object _link;
        private TimeItemLinks _timeItemLinks;

        /// <summary>
        /// The hosted link, set by the link itself through SetTimeItemLink once it finds this item
        /// as its visual parent. StartTimeItem, StopTimeItem and the instance DrawLink read it
        /// directly, so they need it to be set.
        /// </summary>
        private TimeItemLink _til;

        /// <summary>
        /// Cached resolved time items. Each one is registered with LinkConnect while it is cached
        /// and released with LinkUnConnect when it is replaced or freed; the flag is false for the
        /// start side and true for the stop side.
        /// </summary>
        private TimeItem _lastKnownStartti;
        private TimeItem _lastKnownStopti;

        /// <summary>
        /// Endpoints and selection state of the last drawing. TryToUpdate compares against them to
        /// skip clearing and rebuilding the canvas when nothing changed.
        /// </summary>
        private Point _prevp1;
        private Point _prevp2;

        private Boolean _prevSelected;

        /// <summary>
        /// Starts true so that the first arrange pass requests an update.
        /// </summary>
        private Boolean _isInvalid = true;

        /// <summary>
        /// Hit-test lines of the first and last segment of the current drawing, recorded by
        /// DrawLine so the click handler can tell which end was clicked.
        /// </summary>
        private Line _startpart = null;
        private Line _stoppart = null;

        public TimeItemLinkItem()
        {
        }
        public object Link
        {
            get
            {
                return _link;
            }
        }

        /// <summary>
        /// Must run before OwningGanttRef is read, because that property dereferences the
        /// collection stored here.
        /// </summary>
        internal void Init(TimeItemLinks timeItemLinks, object link)
        {
            _timeItemLinks = timeItemLinks;
            _link = link;
        }

        public TimeItemLinks TimeItemLinks
        {
            get
            {
                return _timeItemLinks;
            }
        }

        /// <summary>
        /// Detaches the item: it frees the hosted link, which removes that link's draw canvas,
        /// disconnects both cached time items and drops the link and collection references.
        /// </summary>
        internal void CleanForFree()
        {
            if (_til != null)
                _til.CleanForFree();
            // The time items drop this link, so they no longer keep it or invalidate it.
            if (_lastKnownStartti != null)
                _lastKnownStartti.LinkUnConnect(false, this);
            if (_lastKnownStopti != null)
                _lastKnownStopti.LinkUnConnect(true, this);
            _lastKnownStartti = _lastKnownStopti = null;
            _link = null;
            _timeItemLinks = null;
        }

        internal void SetTimeItemLink(TimeItemLink timeItemLink)
        {
            _til = timeItemLink;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Arrange is the trigger for redrawing. Update and TimeItemMoved_Invalidate set the flag
        /// and invalidate measure, which leads to a new arrange pass, and here the owning Gantt is
        /// asked to handle the item. The flag is cleared only in TryToUpdate, so while that method
        /// returns early, every arrange repeats the request.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (_isInvalid && TimeItemLinks != null && TimeItemLinks.OwningGanttRef != null)
            {
                this.TimeItemLinks.OwningGanttRef.HandleAsyncLinkUpdate(this);
            }
            return base.ArrangeOverride(arrangeSize);
        }

        internal Boolean IsInvalid
        {
            get
            {
                return _isInvalid;
            }
        }

        /// <summary>
        /// Only marks the drawing stale; the redraw happens later through ArrangeOverride, not in
        /// this call.
        /// </summary>
        internal void Update()
        {
            _isInvalid = true;
            this.InvalidateMeasure();
        }
        internal void TimeItemMoved_Invalidate()
        {
            _isInvalid = true;
            this.InvalidateMeasure();
        }

        public Gantt OwningGanttRef
        {
            get 
            {
                return _timeItemLinks.OwningGanttRef;
            }
        }

        /// <summary>
        /// Resolves the start item from the link's StartIdentity. The cached item is reused only
        /// while its Identity still equals StartIdentity and it has not been cleaned; otherwise the
        /// Gantt looks it up by key. When the result differs from the cache, the old item is
        /// unconnected (unless it was cleaned) and the new one is connected. Reading this getter
        /// therefore has side effects, and a null lookup clears the cache.
        /// </summary>
        public TimeItem StartTimeItem
        {
            get
            {
                TimeItem ti;
                if (_lastKnownStartti != null && _lastKnownStartti.Identity == _til.StartIdentity && _lastKnownStartti._iscleanedforfree==false)
                    ti = _lastKnownStartti;
                else
                    ti = OwningGanttRef.FindTimeItemFromKey(_til.StartIdentity);
                
                if (ti != _lastKnownStartti)
                {
                    if (_lastKnownStartti != null && _lastKnownStartti._iscleanedforfree == false) _lastKnownStartti.LinkUnConnect(false, this);
                    _lastKnownStartti = ti;
                    if (_lastKnownStartti != null)
                    {
                        _lastKnownStartti.LinkConnect(false, this);
                    }
                }

                return ti;
            }
        }
        /// <summary>
        /// Mirror of StartTimeItem for StopIdentity, using true as the stop-side flag for connect
        /// and unconnect.
        /// </summary>
        public TimeItem StopTimeItem
        {
            get
            {
                TimeItem ti;
                if (_lastKnownStopti != null && _lastKnownStopti.Identity == _til.StopIdentity && _lastKnownStopti._iscleanedforfree == false)
                    ti = _lastKnownStopti;
                else
                    ti = OwningGanttRef.FindTimeItemFromKey(_til.StopIdentity);
                if (ti != _lastKnownStopti)
                {
                    if (_lastKnownStopti != null && _lastKnownStopti._iscleanedforfree == false) _lastKnownStopti.LinkUnConnect(true, this);
                    _lastKnownStopti = ti;
                    if (_lastKnownStopti != null) _lastKnownStopti.LinkConnect(true, this);
                }
                return ti;
            }
        }

        /// <summary>
        /// Redraws the link into the hosted link's DrawCanvas. It runs only when the link, the
        /// collection, the Gantt and its date scaler exist and both identities are set. If both
        /// ends are drawable but a row is not arranged or an item has no measured size yet, it
        /// returns with the invalid flag still set, so a later arrange retries.
        /// </summary>
        internal void TryToUpdate(Gantt gantt)
        {
            if (_til != null && TimeItemLinks != null && TimeItemLinks.OwningGanttRef != null && TimeItemLinks.OwningGanttRef.DateScaler != null)
            {
                if (this._til.StopIdentity != null && this._til.StartIdentity != null)
                {
                    TimeItem startti = this.StartTimeItem;
                    TimeItem stopti = this.StopTimeItem;

                    // Any end that is missing, cleaned, not visible or without a row hides the
                    // whole link (the else branch) rather than drawing part of it.
                    if (startti != null && stopti != null && startti._iscleanedforfree == false && stopti._iscleanedforfree == false && MyExtensions.IsVisible(startti, TimeItemLinks.OwningGanttRef) && MyExtensions.IsVisible(stopti, TimeItemLinks.OwningGanttRef) && startti.GanttRowItem != null && stopti.GanttRowItem != null)
                    {
                        if (stopti.GanttRowItem.IsArrangeValid == false || startti.GanttRowItem.IsArrangeValid == false)
                        {
                            return;
                        }
                        if (CheckIfOkForLink(startti) == false || CheckIfOkForLink(stopti) == false)
                        {
                            return;
                        }

                        // The draw canvas is attached to the link here and removed again by
                        // TimeItemLink.CleanForFree, so it is re-added whenever it is not the
                        // link's child.
                        if (_til != VisualTreeHelper.GetParent(_til.DrawCanvas))
                        {
                            _til.Children.Add(_til.DrawCanvas);
                        }

                        // Each item's top-left corner in draw-canvas coordinates.
                        // AdjustPointForTimeItem replaces it when the item's row is off screen,
                        // and the rectangle used afterwards comes from GetRect at that corner.
                        Point startpoint = startti.TransformToVisual(_til.DrawCanvas).Transform(new Point(0, 0));
                        AdjustPointForTimeItem(startti, ref startpoint);

                        Rect startrect = startti.GetRect(startpoint);

                        Point stoppoint = stopti.TransformToVisual(_til.DrawCanvas).Transform(new Point(0, 0));
                        AdjustPointForTimeItem(stopti, ref stoppoint);

                        Rect stoprect = stopti.GetRect(stoppoint);

                        //setup clip for canvas inorder to not draw outside groupPresenter area
                        if (gantt.ScheduleMode)
                        {
                            // In schedule mode time runs vertically (AdjustPointForTimeItem maps
                            // Start to Y). The clip therefore takes the start row's vertical
                            // extent and spans horizontally from the date scaler's right edge
                            // across the Gantt width.
                            Point spoint = startti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(new Point(0, 0));
                            RectangleGeometry r = new RectangleGeometry();

                            Point dsCorner = TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(_til.DrawCanvas).Transform(new Point(0, 0));

                            r.Rect = new Rect(dsCorner.X + TimeItemLinks.OwningGanttRef.DateScaler.ActualWidth, spoint.Y, gantt.ActualWidth, startti.GanttRow.ActualHeight);
                            _til.DrawCanvas.Clip = r;
                        }
                        else
                        {
                            // Otherwise time runs horizontally. The clip takes the start row's
                            // horizontal extent and spans from the date scaler's bottom edge down
                            // the Gantt height, which keeps lines off the scaler.
                            Point spoint = startti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(new Point(0, 0));
                            RectangleGeometry r = new RectangleGeometry();

                            Point dsCorner = TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(_til.DrawCanvas).Transform(new Point(0, 0));
                            r.Rect = new Rect(spoint.X, dsCorner.Y + TimeItemLinks.OwningGanttRef.DateScaler.ActualHeight, startti.GanttRow.ActualWidth, gantt.ActualHeight);
                            _til.DrawCanvas.Clip = r;
                        }

                        // Lets the collection substitute either target rectangle according to its
                        // move state. The rectangles it returns feed both the endpoints and the
                        // routing in DrawLink.
                        this.TimeItemLinks.UpdateTimeItemLinkTargetRectsBasedOnMoveState(this, ref startrect, ref stoprect);

                        Point p1, p2;

                        GetLinkP1AndP2(gantt, _til.TimeItemLinkStyle, startrect, stoprect, out p1, out p2);

                        // Selection is part of the redraw key because the brush of the hit line
                        // depends on it.
                        Boolean selected = gantt.FocusedTimeItemLink == _til;

                        // For example, if only the selection changes, p1 and p2 still match the
                        // previous values, but the canvas is rebuilt so the hit lines get
                        // LinkStrokeSelected.
                        if (p1 != this._prevp1 || p2 != this._prevp2 || selected != this._prevSelected)
                        {
                            if (_til != null)
                            {
                                _til.DrawCanvas.Children.Clear();
                            }
                            DrawLink(gantt, _til.DrawCanvas, p1, p2, startrect, selected);

                            _prevp1 = p1;
                            _prevp2 = p2;
                            _prevSelected = selected;
                        }
                        _isInvalid = false;
                    }
                    else
                    {
                        // Hidden case: clears any old drawing and resets the remembered endpoints.
                        // The flag is cleared as well, so arrange stops asking for updates until
                        // the item is invalidated again.
                        if (_til != null) _til.DrawCanvas.Children.Clear();
                        _prevp1 = new Point();
                        _prevp2 = new Point();
                        _isInvalid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a preview link with no TimeItemLink behind it. It always uses StartToStop routing
        /// and is unselected, and because existingtil is null, DrawLine and DrawArrow use their
        /// dark gray fallbacks and attach no click handler.
        /// </summary>
        internal static void DrawLinkWhileItIsDraggedOut(Gantt gantt, Canvas canvas, Rect startrect, Rect stoprect)
        {
            Point p1, p2;
            TimeItemLinkStyle style = TimeItemLinkStyle.StartToStop;
            GetLinkP1AndP2(gantt, style, startrect, stoprect, out p1, out p2);

            canvas.Children.Clear();
            DrawLink(gantt, canvas, p1, p2, startrect, false, style, null); 
        }

        /// <summary>
        /// For an item whose row lies before or after the visible area, replaces the corner with a
        /// row-relative point far off screen on the row axis (-100 before, 10000 after). The time
        /// axis stays at the pixel of the item's Start, and the point is then transformed from the
        /// row into draw-canvas coordinates, so the link runs out of view toward the hidden row.
        /// Rows that are on screen, or have any other status, keep the point unchanged.
        /// </summary>
        private void AdjustPointForTimeItem(TimeItem ti, ref Point topleft)
        {
            RowScreenStatus rss = ti.GanttRow.CurrentlyOnScreen();
            if (rss != RowScreenStatus.onscreen)
            {
                if (rss == RowScreenStatus.aboveortotheleft || rss == RowScreenStatus.belowortheright)
                {
                    if (TimeItemLinks.OwningGanttRef.DateScaler.ScheduleMode)
                    {
                        topleft.X = -100;
                        if (rss == RowScreenStatus.belowortheright)
                            topleft.X = 10000;
                        topleft.Y = TimeItemLinks.OwningGanttRef.DateScaler.TimeToPixel(ti.Start);
                    }
                    else
                    {
                        topleft.Y = -100;
                        if (rss == RowScreenStatus.belowortheright)
                            topleft.Y = 10000;
                        topleft.X = TimeItemLinks.OwningGanttRef.DateScaler.TimeToPixel(ti.Start);
                        
                    }
                    topleft = ti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(topleft);
                }
            }

        }

        /// <summary>
        /// A time item whose desired size still has a NaN width or height cannot be drawn against.
        /// TryToUpdate then leaves the link invalid and retries on a later arrange.
        /// </summary>
        private bool CheckIfOkForLink(TimeItem ti)
        {
            if (Double.IsNaN(ti.DesiredSize.Width) || Double.IsNaN(ti.DesiredSize.Height))
                return false;
            else
                return true;
        }

        /// <summary>
        /// The first word of the style picks the edge of the start rectangle and the second word
        /// the edge of the stop rectangle. In horizontal layout Start means the left edge and Stop
        /// the right edge, both at mid-height; in schedule mode Start means the top edge and Stop
        /// the bottom edge, both at mid-width. For example, StopToStart with startrect (0,0,100,20)
        /// and stoprect (150,40,50,20) gives p1 (100,10) and p2 (150,50). A style matching no case
        /// leaves its point at (0,0).
        /// </summary>
        internal static void GetLinkP1AndP2(Gantt gantt, TimeItemLinkStyle timeItemLinkStyle, Rect startrect, Rect stoprect, out Point p1, out Point p2)
        {
            p1 = new Point();
            p2 = new Point();

            if (gantt.ScheduleMode == false)
            {
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStart:
                        {
                            p1.X = startrect.Left;

                            p1.Y = startrect.Top + startrect.Height / 2;
                            break;
                        }
                    case TimeItemLinkStyle.StartToStop:
                        p1.X = startrect.Left;

                        p1.Y = startrect.Top + startrect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StopToStart:
                        p1.X = startrect.Left + startrect.Width;
                        p1.Y = startrect.Top + startrect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StopToStop:
                        p1.X = startrect.Left + startrect.Width;
                        p1.Y = startrect.Top + startrect.Height / 2;
                        break;
                }

                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStop:
                        p2.X = stoprect.Left + stoprect.Width;
                        p2.Y = stoprect.Top + stoprect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StopToStop:
                        p2.X = stoprect.Left + stoprect.Width;
                        p2.Y = stoprect.Top + stoprect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StartToStart:
                        p2.X = stoprect.Left;
                        p2.Y = stoprect.Top + stoprect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StopToStart:
                        p2.X = stoprect.Left;
                        p2.Y = stoprect.Top + stoprect.Height / 2;
                        break;
                }
            }
            else
            {
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStart:
                    case TimeItemLinkStyle.StartToStop:
                        p1.Y = startrect.Top;
                        p1.X = startrect.Left + startrect.Width / 2;
                        break;
                    case TimeItemLinkStyle.StopToStart:
                    case TimeItemLinkStyle.StopToStop:
                        p1.Y = startrect.Top + startrect.Height;
                        p1.X = startrect.Left + startrect.Width / 2;
                        break;
                }
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStop:
                    case TimeItemLinkStyle.StopToStop:
                        p2.Y = stoprect.Top + stoprect.Height;
                        p2.X = stoprect.Left + stoprect.Width / 2;
                        break;
                    case TimeItemLinkStyle.StartToStart:
                    case TimeItemLinkStyle.StopToStart:
                        p2.Y = stoprect.Top;
                        p2.X = stoprect.Left + stoprect.Width / 2;
                        break;
                }
            }
        }
        /// <summary>
        /// Uses the hosted link's style and passes the link, so its brushes, user-draw hook and
        /// click wiring apply.
        /// </summary>
        void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp,Rect startDrawRect, Boolean selected)
        {
            DrawLink(gantt,canvas,sp,tp,startDrawRect,selected,this._til.TimeItemLinkStyle, this._til);
        }
        /// <summary>
        /// Routes the link through six points: start, out to x cx1, across at y cy, over to x cx2,
        /// to the target's y, then into the target. Each end first steps 15 px outward from its
        /// edge, leftward for Start ends and rightward for Stop ends. The geometry is worked out as
        /// if the layout were horizontal; in schedule mode the inputs are swapped X for Y here and
        /// the output points are swapped back.
        /// </summary>
        internal static void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp, Rect startDrawRect, Boolean selected,TimeItemLinkStyle tilTimeItemLinkStyle,TimeItemLink existingtil)
        {
            if (gantt.ScheduleMode)
            {
                sp = new Point(sp.Y, sp.X);
                tp = new Point(tp.Y, tp.X);
                startDrawRect = new Rect(startDrawRect.Y, startDrawRect.X, startDrawRect.Height, startDrawRect.Width);
            }
            Double sy = sp.Y;
            Double cy;
            Double ty = tp.Y;
            Double sx = sp.X;
            Double cx1, cx2;
            Double tx = tp.X;

            Boolean leftarrow;
            Boolean rightarrow;

            Boolean horizontal = sy == ty;

            if(tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStart || tilTimeItemLinkStyle== TimeItemLinkStyle.StartToStop)
            {
                cx1 = sx - 15;
                leftarrow = true;
            }
            else
            {
                cx1 = sx + 15;
                leftarrow = false;
            }
            // A target Start end is entered from the left, so the arrowhead points toward +X
            // (arrowDir 1); a Stop end is entered from the right (arrowDir -1).
            if(tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStart || tilTimeItemLinkStyle == TimeItemLinkStyle.StopToStart)
            {
                cx2 = tx - 15;
                rightarrow = true;
            }
            else
            {
                cx2 = tx + 15;
                rightarrow = false;
            }
            // When sx, cx1 and cx2 run in one direction, the start leg already heads toward the
            // target, so cx1 moves onto cx2 and the two vertical legs merge. For example,
            // StopToStart with sx=100 and tx=200 gives cx1=115 and cx2=185; since 100<115<185, cx1
            // becomes 185 (unless the ends are on one row).
            Boolean usecx1 = true;
            if(sx < cx1 && cx1 < cx2)
            {
                usecx1 = false;
            }
            else if(sx > cx1 && cx1 > cx2)           
            {
                usecx1 = false;
            }
            if(usecx1==false)
            {
                if (horizontal == false)
                    cx1 = cx2;
            }
            // Otherwise the same test runs on cx1, cx2 and tx, and cx2 moves onto cx1. For
            // example, StartToStart with sx=100 and tx=200 gives cx1=85 and cx2=185; the first
            // test fails, 85<185<200 holds, so both bends sit at 85.
            if(usecx1)
            {
                if(cx1 < cx2 && cx2 < tx)
                {
                    usecx1 = false;
                }
                else if(cx1 > cx2 && cx2 > tx)
                {
                    usecx1 = false;
                }
                if(usecx1==false)
                {
                    if (horizontal == false)
                        cx2 = cx1;
                }
            }

            // On one row, a Stop-to-Start pair facing each other keeps the middle run at the row's
            // y and draws a straight line; every other same-row case detours 3 px below the start
            // rectangle. Across rows, cy is the target's y but no farther than 3 px outside the
            // start rectangle. For example, with sy=110, a start top of 100 and ty=40,
            // cy=max(40,97)=97.
            if(horizontal)
            {
                if ((sx < tx) && leftarrow == false && rightarrow == true)
                    cy = sy;
                else if (sx > tx && leftarrow == true && rightarrow == false)
                    cy = sy;
                else
                    cy = startDrawRect.Bottom + 3;
            }
            else
            {
                if (sy > ty)
                    cy = Math.Max(ty, startDrawRect.Top - 3);
                else
                    cy = Math.Min(ty, startDrawRect.Bottom + 3);
            }
      
            // In schedule mode each pair is built as (y, x), which undoes the swap made at the
            // start.
            Point[] points;
            if(gantt.ScheduleMode)
            {
                points = new Point[]{
                            new Point(sy,sx),
                            new Point(sy,cx1),
                            new Point(cy,cx1),
                            new Point(cy,cx2),
                            new Point(ty,cx2),
                            new Point(ty,tx)
                    };
            }
            else
            {
                points = new Point[]{
                            new Point(sx,sy),
                            new Point(cx1,sy),
                            new Point(cx1,cy),
                            new Point(cx2,cy),
                            new Point(cx2,ty),
                            new Point(tx,ty)
                    };
            }

            Int32 arrowDir = 1;
            if (rightarrow == false)
                arrowDir = -1;

            // When the link has UserDraw set, OnUserDraw is raised first; handlers may replace the
            // points and turn off standard drawing. Standard drawing reads points[0] to points[5],
            // so a replacement array needs at least six points if standard drawing stays on.
            Boolean continueStandardDraw = true;

            if (existingtil != null && existingtil.UserDraw)
            {
                existingtil.HandleUserDraw(ref points, ref continueStandardDraw,arrowDir);
            }

            if (continueStandardDraw)
            {
                // Only the first and the last segment are flagged as start and stop parts, which
                // is how a click reports which end was hit.
                DrawLine(canvas, points[0], points[1], selected, true, false, existingtil);
                DrawLine(canvas, points[1], points[2], selected, false, false, existingtil);
                DrawLine(canvas, points[2], points[3], selected, false, false, existingtil);
                DrawLine(canvas, points[3], points[4], selected, false, false, existingtil);
                DrawLine(canvas, points[4], points[5], selected, false, true, existingtil);

                // The arrowhead sits on the last point. In schedule mode the final segment is
                // vertical, so the arrowhead is vertical too.
                if (gantt.ScheduleMode)
                {
                    DrawArrow(canvas, arrowDir, false, points[5], selected, existingtil);
                }
                else
                {
                    DrawArrow(canvas, arrowDir, true, points[5], selected, existingtil);
                }
            }
        }

        /// <summary>
        /// Adds a 3 px triangle with its tip at tp and its base 3 px before the tip along the axis,
        /// on the side given by arrowDir. For example, horizontal with tp (200,50) and dir 1 gives
        /// (200,50), (197,47) and (197,53). The fill is the link's LinkStroke, or dark gray when
        /// there is no link.
        /// </summary>
        private static void DrawArrow(Canvas canvas, Int32 arrowDir, Boolean horizontal, Point tp, Boolean selected,TimeItemLink existingtil)
        {
            Polygon p = new Polygon();
            if (horizontal)
            {
                p.Points.Add(tp);
                p.Points.Add(new Point(tp.X - 3 * arrowDir, tp.Y - 3));
                p.Points.Add(new Point(tp.X - 3 * arrowDir, tp.Y + 3));
            }
            else
            {
                p.Points.Add(tp);
                p.Points.Add(new Point(tp.X - 3, tp.Y - 3 * arrowDir));
                p.Points.Add(new Point(tp.X + 3, tp.Y - 3 * arrowDir));
            }

            if (existingtil != null)
                p.Fill = existingtil.LinkStroke;
            else
                p.Fill = new SolidColorBrush(Colors.DarkGray);
            
            canvas.Children.Add(p);
        }

        /// <summary>
        /// Skips segments with NaN or infinite coordinates. Each remaining segment becomes two
        /// lines. l2 is hit-testable, drawn with the selected or non-selected brush at
        /// LinkStrokeSelectedThickness (5 px by default) and added first. l is the visible
        /// LinkStroke line (1 px by default), added on top but ignoring hits, so clicks land on l2.
        /// </summary>
        private static void DrawLine(Canvas canvas, Point p1,Point p2, Boolean selected, Boolean isstartpart, Boolean isstoppart,TimeItemLink til)
        {
            if (Double.IsNaN(p1.X) || Double.IsNaN(p1.Y) || Double.IsNaN(p2.X) || Double.IsNaN(p2.Y))
                return;
            if (Double.IsInfinity(p1.X) || Double.IsInfinity(p1.Y) || Double.IsInfinity(p2.X) || Double.IsInfinity(p2.Y))
                return;
            Line l = new Line();

            Line l2 = new Line();
            l2.IsHitTestVisible = true;

            l.IsHitTestVisible = false;

            l.X1 = p1.X;
            l.Y1 = p1.Y;
            l.X2 = p2.X;
            l.Y2 = p2.Y;

            l2.X1 = p1.X;
            l2.Y1 = p1.Y;
            l2.X2 = p2.X;
            l2.Y2 = p2.Y;
            
            if (til != null)
            {
                l.Stroke = til.LinkStroke;
                l.StrokeThickness = til.LinkStrokeThickness;
                if (selected)
                {
                    l2.Stroke = til.LinkStrokeSelected;
                    l2.StrokeThickness = til.LinkStrokeSelectedThickness;
                }
                else
                {
                    l2.Stroke = til.LinkStrokeNonSelected;
                    l2.StrokeThickness = til.LinkStrokeSelectedThickness;
                }
                if (isstartpart)
                    til.TimeItemLinkItem._startpart = l2;
                if (isstoppart)
                    til.TimeItemLinkItem._stoppart = l2;

                l2.MouseLeftButtonDown += til.TimeItemLinkItem.sl_MouseLeftButtonDown;
            }
            else
            {
                l.Stroke = new SolidColorBrush(Colors.DarkGray);
                l.StrokeThickness = 2;
                l2.Stroke = null;
            }

            canvas.Children.Add(l2);
            canvas.Children.Add(l);
        }

        /// <summary>
        /// Reports a click on any hit line to the collection, flagging whether it was the first
        /// segment or the last one; middle segments pass false for both.
        /// </summary>
        void sl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.TimeItemLinks != null)
            {
                this.TimeItemLinks.HandleClickOnTimeItemLink(this, sender == _startpart, sender == _stoppart);
            }

        }
        public TimeItemLink TimeItemLink
        {
            get
            {
                return _til;
            }
        }
    }
    
    /// <summary>
    /// Canvas that declares a link by the identities of its start and stop time items, plus a style
    /// and brushes. It draws nothing itself but hosts DrawCanvas, into which its TimeItemLinkItem
    /// draws.
    /// </summary>
    public class TimeItemLink : Canvas
    {
        /// <summary>
        /// Changing either identity connects to the parent item if that has not happened yet and
        /// marks the item for redraw. TimeItemLinkStyle has no change callback, so a new style
        /// takes effect only when something else invalidates the item.
        /// </summary>
        public static DependencyProperty StartIdentityProperty = DependencyProperty.Register("StartIdentity", typeof(object), typeof(TimeItemLink), new PropertyMetadata(null, StartIdentityChanged));
        public static DependencyProperty StopIdentityProperty = DependencyProperty.Register("StopIdentity", typeof(object), typeof(TimeItemLink), new PropertyMetadata(null, StopIdentityChanged));
        public static readonly DependencyProperty TimeItemLinkStyleProperty = DependencyProperty.Register("TimeItemLinkStyle", typeof(TimeItemLinkStyle), typeof(TimeItemLink), new PropertyMetadata(TimeItemLinkStyle.StartToStart));

        /// <summary>
        /// Found from the visual parent on an identity change. The lookup is retried on each
        /// identity change until it succeeds, but not after CleanForFree.
        /// </summary>
        private TimeItemLinkItem _li = null;
        private Canvas _drawCanvas = new Canvas();

        /// <summary>
        /// Stroke settings are plain fields, not dependency properties. Changing one invalidates
        /// nothing and is read only when lines are next drawn.
        /// </summary>
        private Double _linkStrokeThickness = 1;
        private Brush _linkStroke = new SolidColorBrush(Colors.Black);

        private Double _linkStrokeSelectedThickness = 5;
        private Brush _linkStrokeSelected = new SolidColorBrush(Colors.Yellow);

        private Brush _linkStrokeNonSelected = new SolidColorBrush(Colors.Transparent);
        internal Boolean _iscleanedforfree;

        /// <summary>
        /// Uses white with alpha 1 as the non-selected brush, so the hit lines are practically
        /// invisible but still stroked.
        /// </summary>
        public TimeItemLink()
        {
            Color c = Color.FromArgb(1, 255, 255, 255);
            _linkStrokeNonSelected = new SolidColorBrush(c);
        }
        public Object StartIdentity
        {
            get
            {
                return this.GetValue(StartIdentityProperty);
            }
            set
            {
                this.SetValue(StartIdentityProperty, value);
            }
        }

        public Object StopIdentity
        {
            get
            {
                return this.GetValue(StopIdentityProperty);
            }
            set
            {
                this.SetValue(StopIdentityProperty, value);
            }
        }

        /// <summary>
        /// Can be null
        /// </summary>
        public TimeItem StartTimeItem
        {
            get
            {
                if (TimeItemLinkItem == null)
                    return null;
                else
                    return TimeItemLinkItem.StartTimeItem;
            }
        }

        /// <summary>
        /// Can be null
        /// </summary>
        public TimeItem StopTimeItem
        {
            get
            {
                if (TimeItemLinkItem == null)
                    return null;
                else
                    return TimeItemLinkItem.StopTimeItem;
            }
        }


        public TimeItemLinkStyle TimeItemLinkStyle
        {
            get
            {
                return (TimeItemLinkStyle)GetValue(TimeItemLinkStyleProperty);
            }
            set
            {
                SetValue(TimeItemLinkStyleProperty, value);
            }
        }

        public Double LinkStrokeThickness
        {
            get
            {
                return _linkStrokeThickness;
            }
            set { _linkStrokeThickness = value; }
        }
        public Brush LinkStroke
        {
            get
            {
                return _linkStroke;
            }
            set
            {
                _linkStroke = value;
            }
        }

        public Double LinkStrokeSelectedThickness
        {
            get
            {
                return _linkStrokeSelectedThickness;
            }
            set
            {
                _linkStrokeSelectedThickness = value;
            }
        }

        public Brush LinkStrokeSelected
        {
            get
            {
                return _linkStrokeSelected;
            }
            set
            {
                _linkStrokeSelected = value;
            }
        }

        public Brush LinkStrokeNonSelected
        {
            get
            {
                return _linkStrokeNonSelected;
            }
            set
            {
                _linkStrokeNonSelected = value;
            }
        }

        /// <summary>
        /// Both identity callbacks do the same work. Before the link is in the visual tree, the
        /// parent lookup finds nothing, and within this class the connection is attempted only from
        /// these callbacks.
        /// </summary>
        static void StartIdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
            (d as TimeItemLink).Update();
        }

        static void StopIdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
            (d as TimeItemLink).Update();
        }

        private void Update()
        {
            if (TimeItemLinkItem != null)
            {
                TimeItemLinkItem.Update();
            }
        }
        public TimeItemLinkItem TimeItemLinkItem
        {
            get
            {
                return _li;
            }
        }
        private void EnsureTimeItemLinkItemConnection()
        {
            if (_li == null && _iscleanedforfree==false)
            {
                _li = VisualTreeHelper.GetParent(this) as TimeItemLinkItem;
                if (_li != null)
                    _li.SetTimeItemLink(this);
            }
        }

        public Canvas DrawCanvas
        {
            get
            {
                return _drawCanvas;
            }
        }

        private bool _userDraw;
        public bool UserDraw
        {
            set { _userDraw = value; }
            get { return _userDraw; }
        }

        /// <summary>
        /// Marks the link as cleaned, which stops further parent lookups, drops the item reference
        /// and detaches DrawCanvas from whatever panel holds it.
        /// </summary>
        internal void CleanForFree()
        {
            _iscleanedforfree = true;
            _li = null;
            if (this._drawCanvas.Parent is Panel)
                (this._drawCanvas.Parent as Panel).Children.Remove(this._drawCanvas);
        }

        public event EventHandler<LinkUserDrawEventArgs> OnUserDraw;
        /// <summary>
        /// With no subscribers nothing changes and standard drawing continues. The points are
        /// passed by reference, so handlers can edit the array or assign a new one; ArrowDir is not
        /// read back.
        /// </summary>
        internal void HandleUserDraw(ref Point[] points, ref Boolean continueStandardDraw, Int32 arrowDir)
        {
            if (OnUserDraw != null)
            {
                LinkUserDrawEventArgs args = new LinkUserDrawEventArgs();
                args.TimeItemLink = this;
                args.Points = points;
                args.ArrowDir = arrowDir;
                    
                OnUserDraw(this, args);
                continueStandardDraw = args.ContinueStandardDraw;
                points = args.Points;
            }

        }
    }


    /// <summary>
    /// ContinueStandardDraw defaults to true; a handler sets it to false to skip the standard lines
    /// and arrowhead and draw the link itself.
    /// </summary>
    public class LinkUserDrawEventArgs : EventArgs
    {        
        public TimeItemLink TimeItemLink;
        public Point[] Points;
        public Int32 ArrowDir;

        public Boolean ContinueStandardDraw = true;
    }
}
