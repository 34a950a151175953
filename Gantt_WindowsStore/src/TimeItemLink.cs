/*
 * Draws dependency links between two time items of a Gantt chart as right-angled polylines ending
 * in a small arrow. A TimeItemLink canvas holds the two endpoint identities, the link style and
 * the brushes. When an identity changes, it finds its visual parent TimeItemLinkItem and flags it
 * for redraw. The item's arrange pass then hands itself to the owning Gantt. TryToUpdate resolves
 * both time items by key, registers with them through LinkConnect, computes anchor points and
 * redraws the link's own DrawCanvas only when the anchors or the selection changed. ScheduleMode
 * makes time run vertically, so anchor choice, routing and arrow direction all swap X and Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MelriLia.GTP
{
    /// <summary>
    /// Hosts one TimeItemLink as its content and owns the link's resolution and drawing state: the
    /// cached endpoint time items, the last drawn anchors and the hit-test lines at the two ends of
    /// the link.
    /// </summary>
    public class TimeItemLinkItem : ContentPresenter
    {
        /// <summary>
        /// Opaque object passed to Init and exposed through Link; nothing here reads it otherwise.
        /// </summary>
        object _link;

        TimeItemLinks _timeItemLinks;

        /// <summary>
        /// The hosted link canvas, set by TimeItemLink once it finds this item as its visual
        /// parent; while it is null, TryToUpdate does nothing.
        /// </summary>
        TimeItemLink _til = null;

        /// <summary>
        /// Cached results of the last StartTimeItem/StopTimeItem lookups, and also the items this
        /// link is currently connected to through LinkConnect, so these are the ones disconnected
        /// on change or cleanup.
        /// </summary>
        TimeItem _lastKnownStartti = null;
        TimeItem _lastKnownStopti = null;

        /// <summary>
        /// Starts true so the first arrange requests a drawing pass; TryToUpdate clears it only
        /// after it has either drawn the link or cleared it.
        /// </summary>
        bool _isInvalid = true;

        internal void CleanForFree()
        {
            // Marks the link canvas cleaned, which stops it reconnecting to a parent item, and
            // detaches its DrawCanvas.
            if (_til!=null) _til.CleanForFree();
            // The time items drop this link, so they no longer keep it or invalidate it.
            if (_lastKnownStartti != null) _lastKnownStartti.LinkUnConnect(false, this);
            if (_lastKnownStopti != null) _lastKnownStopti.LinkUnConnect(true, this);
            // Dropping the references ends the connection bookkeeping; OwningGanttRef needs the
            // collection, so the item is not usable for lookups afterwards.
            _lastKnownStartti = _lastKnownStopti = null;
            _link = null;
            _timeItemLinks = null;
        }

        public object Link
        {
            get { return _link; }
        }

        /// <summary>
        /// Anchors and selection state of the last drawing; TryToUpdate compares against them to
        /// skip rebuilding identical shapes.
        /// </summary>
        Point _prevp1, _prevp2;
        bool _prevSelected = false;

        /// <summary>
        /// Hit-test lines of the first and last segment of the current drawing, set by DrawLine so
        /// that a click can report which end was hit.
        /// </summary>
        Line _startpart = null, _stoppart = null;

        public TimeItemLinkItem()
        {
        }


        /// <summary>
        /// Binds the item to its collection and link object; OwningGanttRef dereferences the
        /// collection, so it needs this call first.
        /// </summary>
        internal void Init(TimeItemLinks timeItemLinks, object link)
        {
            _timeItemLinks = timeItemLinks;
            _link = link;
        }

        public TimeItemLinks TimeItemLinks
        {
            get { return _timeItemLinks; }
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
        /// While the item is flagged and attached to a Gantt, each arrange hands it to
        /// HandleAsyncLinkUpdate until TryToUpdate clears the flag; the arrange size itself is the
        /// base result.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (_isInvalid && TimeItemLinks != null && TimeItemLinks.OwningGanttRef != null)
            {
                TimeItemLinks.OwningGanttRef.HandleAsyncLinkUpdate(this);
            }

            return base.ArrangeOverride(arrangeSize);
        }

        internal bool IsInvalid
        {
            get { return _isInvalid; }
        }

        /// <summary>
        /// Update and TimeItemMoved_Invalidate do the same thing: they flag a redraw and invalidate
        /// measure, so that a new layout pass reaches ArrangeOverride.
        /// </summary>
        internal void Update()
        {
            _isInvalid = true;
            InvalidateMeasure();
        }

        internal void TimeItemMoved_Invalidate()
        {
            _isInvalid = true;
            InvalidateMeasure();
        }

        /// <summary>
        /// Requires Init to have run; after CleanForFree the collection is null and this getter
        /// fails.
        /// </summary>
        public Gantt OwningGanttRef
        {
            get
            {
                return _timeItemLinks.OwningGanttRef;
            }
        }

        /// <summary>
        /// Resolves the start item with side effects. It reuses the cached item while its Identity
        /// still equals StartIdentity and it is not cleaned; otherwise it asks the Gantt to look
        /// the key up. When the result differs from the cache, the old item is disconnected
        /// (skipped if already cleaned) and the new one is connected with the flag false. Reading
        /// this property therefore keeps the registration current. Requires _til to be set.
        /// </summary>
        public TimeItem StartTimeItem
        {
            get
            {
                TimeItem ti;
                if (_lastKnownStartti != null && _lastKnownStartti.Identity == _til.StartIdentity && !_lastKnownStartti._iscleanedforfree) ti = _lastKnownStartti; else ti = OwningGanttRef.FindTimeItemFromKey(_til.StartIdentity);
                if (ti != _lastKnownStartti)
                {
                    if ((_lastKnownStartti != null) && (!_lastKnownStartti._iscleanedforfree)) _lastKnownStartti.LinkUnConnect(false, this);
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
        /// Same caching and reconnection as StartTimeItem, but using StopIdentity and the flag
        /// true. A null lookup result disconnects the old item and leaves the cache empty.
        /// </summary>
        public TimeItem StopTimeItem
        {
            get
            {
                TimeItem ti;
                if (_lastKnownStopti != null && _lastKnownStopti.Identity == _til.StopIdentity && !_lastKnownStopti._iscleanedforfree) ti = _lastKnownStopti; else ti = OwningGanttRef.FindTimeItemFromKey(_til.StopIdentity);
                if (ti != _lastKnownStopti)
                {
                    if ((_lastKnownStopti != null) && (!_lastKnownStopti._iscleanedforfree)) _lastKnownStopti.LinkUnConnect(true, this);
                    _lastKnownStopti = ti;
                    if (_lastKnownStopti != null) _lastKnownStopti.LinkConnect(true, this);
                }

                return ti;
            }
        }

        /// <summary>
        /// Redraws the link into the link's DrawCanvas. An early return at the outer guards or at
        /// CheckIfOkForLink leaves the item flagged, so the next arrange asks again. Once both
        /// items are examined, the outcome is either a drawing or an empty canvas, and the flag is
        /// cleared.
        /// </summary>
        internal void TryToUpdate(Gantt gantt)
        {
            if (_til != null && TimeItemLinks != null && TimeItemLinks.OwningGanttRef != null && TimeItemLinks.OwningGanttRef.DateScaler != null)
            {
                if (_til.StopIdentity != null && _til.StartIdentity != null)
                {
                    // Reading the properties here also keeps the time item connections in step
                    // with the current identities.
                    TimeItem startti, stopti;
                    startti = StartTimeItem;
                    stopti = StopTimeItem;

                    // Both items must exist, be uncleaned, be visible in this Gantt and sit in a
                    // row; otherwise the else branch clears the drawing.
                    if (startti != null && stopti != null && !startti._iscleanedforfree && !stopti._iscleanedforfree && startti.IsVisible(TimeItemLinks.OwningGanttRef) && stopti.IsVisible(TimeItemLinks.OwningGanttRef) && startti.GanttRowItem!=null && stopti.GanttRowItem!=null)
                    {
                        // A NaN desired size returns before drawing, leaving the flag set so a
                        // later arrange retries.
                        if (!CheckIfOkForLink(startti)) return;
                        if (!CheckIfOkForLink(stopti)) return;

                        // kolla att vi inte syns...
                        if (_til != Windows.UI.Xaml.Media.VisualTreeHelper.GetParent(_til.DrawCanvas))
                        {
                            // CleanForFree detaches DrawCanvas from its panel, so it is re-added
                            // to the link canvas whenever it is not already its child.
                            _til.Children.Add(_til.DrawCanvas);
                        }

                        // Each item's top-left in DrawCanvas coordinates is corrected for rows
                        // scrolled out of view before GetRect builds the item rectangle from it.
                        Point sp = startti.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                        AdjustPointForTimeItem(startti, ref sp);

                        Rect startrect = startti.GetRect(sp);

                        Point tp = stopti.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                        AdjustPointForTimeItem(stopti, ref tp);

                        Rect stoprect = stopti.GetRect(tp);

                        // The clip keeps the drawing off the date scaler. In ScheduleMode it
                        // starts at the scaler's right edge, spans the Gantt's width and covers
                        // the start row's height. Otherwise it starts below the scaler's bottom
                        // edge, spans the Gantt's height and covers the start row's width.
                        if (gantt.ScheduleMode)
                        {
                            // Vi loggar bara rad!
                            var rowpoint = startti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(new Point());

                            var clip = new RectangleGeometry();

                            var dsCorner = this.TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(_til.DrawCanvas).Transform(new Point());

                            clip.Rect = new Rect(dsCorner.X+this.TimeItemLinks.OwningGanttRef.DateScaler.ActualWidth, rowpoint.Y , gantt.ActualWidth , startti.GanttRow.ActualHeight);
                            _til.DrawCanvas.Clip = clip;
                        }
                        else
                        {
                            // Vi loggar bara rad!
                            var rowpoint = startti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(new Point());

                            var clip = new RectangleGeometry();

                            var dsCorner = this.TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(_til.DrawCanvas).Transform(new Point());

                            clip.Rect = new Rect(  rowpoint.X , dsCorner.Y+this.TimeItemLinks.OwningGanttRef.DateScaler.ActualHeight ,  startti.GanttRow.ActualWidth , gantt.ActualHeight);
                            _til.DrawCanvas.Clip = clip;
                        }


                        // Lets the collection replace either rectangle according to its move state
                        // before anchors are computed; the same rectangles are then used for
                        // drawing.
                        TimeItemLinks.UpdateTimeItemLinkTargetRectsBasedOnMoveState(this, ref startrect, ref stoprect);


                        Point p1, p2;
                        // Anchors come from the link's current style; the start rectangle is also
                        // passed to DrawLink so that the route keeps clear of the start item.
                        GetLinkP1AndP2(gantt, _til.TimeItemLinkStyle, startrect, stoprect, out p1, out p2);

                        var selected = gantt.FocusedTimeItemLink == _til;

                        // Shapes are rebuilt only when an anchor or the selection changed;
                        // otherwise the existing lines stay.
                        if (p1 != _prevp1 || p2 != _prevp2 || selected != _prevSelected)
                        {
                            if (_til != null)
                            {
                                // Old shapes are removed first because DrawLink only adds
                                // children.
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
                        // Resetting the remembered anchors to the origin makes the next visible
                        // pass compare unequal and draw again.
                        if (_til != null) _til.DrawCanvas.Children.Clear();
                        _prevp1 = new Point();
                        _prevp2 = new Point();

                        _isInvalid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a preview link between two rectangles onto any canvas, always in StartToStop style
        /// and without a TimeItemLink. The lines are therefore dark gray, the hit-test lines have
        /// no stroke and no click handler is attached.
        /// </summary>
        internal static void DrawLinkWhileItIsDraggedOut(Gantt gantt, Canvas canvas, Rect startrect, Rect stoprect)
        {
            Point p1, p2;
            TimeItemLinkStyle timeItemLinkStyle = TimeItemLinkStyle.StartToStop;
            GetLinkP1AndP2(gantt, timeItemLinkStyle, startrect, stoprect, out p1, out p2);
            canvas.Children.Clear();
            DrawLink(gantt, canvas, p1, p2, startrect, false, timeItemLinkStyle, null);
        }

        /// <summary>
        /// For a row scrolled out of view, replaces the measured position with a point far outside
        /// the canvas across rows (-100 before, 10000 after) and at the item's start time along the
        /// time axis. The point is built in row coordinates and then mapped to DrawCanvas, so the
        /// link still heads off screen toward the hidden item. Any other non-onscreen status keeps
        /// the measured point.
        /// </summary>
        private void AdjustPointForTimeItem(TimeItem ti, ref Point topleft)
        {
            RowScreenStatus rowstatus = ti.GanttRow.CurrentlyOnScreen();
            if (rowstatus!= RowScreenStatus.onscreen)
            {
                if (rowstatus== RowScreenStatus.aboveortotheleft || rowstatus== RowScreenStatus.belowortheright)
                {
                    if (this.TimeItemLinks.OwningGanttRef.DateScaler.ScheduleMode)
                    {
                        topleft.X = -100;
                        if (rowstatus == RowScreenStatus.belowortheright) topleft.X = 10000;
                        topleft.Y = this.TimeItemLinks.OwningGanttRef.DateScaler.TimeToPixel(ti.Start);
                    }
                    else
                    {
                        topleft.Y = -100;
                        if (rowstatus == RowScreenStatus.belowortheright) topleft.Y = 10000;
                        topleft.X = this.TimeItemLinks.OwningGanttRef.DateScaler.TimeToPixel(ti.Start);
                    }
                    topleft = ti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(topleft);
                }
            }
        }

        /// <summary>
        /// Rejects an item whose DesiredSize has a NaN dimension; any other size, zero included,
        /// passes.
        /// </summary>
        private bool CheckIfOkForLink(TimeItem ti)
        {
            Size size = ti.DesiredSize;
            if (double.IsNaN(size.Width) || double.IsNaN(size.Height)) return false;

            return true;
        }

        /// <summary>
        /// Picks the start anchor p1 on startrect and the end anchor p2 on stoprect. With a
        /// horizontal time axis, a start-side end uses the rectangle's left edge and a stop-side
        /// end its right edge, both at mid height. In ScheduleMode, start means the top edge and
        /// stop the bottom edge, both at mid width. Example: StopToStart with startrect
        /// (0,0,100,20) and stoprect (150,40,80,20) gives p1 (100,10) and p2 (150,50).
        /// </summary>
        internal static void GetLinkP1AndP2(Gantt gantt, TimeItemLinkStyle timeItemLinkStyle, Rect startrect, Rect stoprect, out Point p1, out Point p2)
        {
            p1 = new Point();
            p2 = new Point();
            if (gantt.ScheduleMode)
            {
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStart:
                        {
                            p1.Y = startrect.Top;
                            p1.X = startrect.Left + startrect.Width / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StartToStop:
                        {
                            p1.Y = startrect.Top;
                            p1.X = startrect.Left + startrect.Width / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStart:
                        {
                            p1.Y = startrect.Top + startrect.Height;
                            p1.X = startrect.Left + startrect.Width / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStop:
                        {
                            p1.Y = startrect.Top + startrect.Height;
                            p1.X = startrect.Left + startrect.Width / 2;
                        }
                        break;
                }
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStop:
                        {
                            p2.Y = stoprect.Top + stoprect.Height;
                            p2.X = stoprect.Left + stoprect.Width / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStop:
                        {
                            p2.Y = stoprect.Top + stoprect.Height;
                            p2.X = stoprect.Left + stoprect.Width / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StartToStart:
                        {
                            p2.Y = stoprect.Top;
                            p2.X = stoprect.Left + stoprect.Width / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStart:
                        {
                            p2.Y = stoprect.Top;
                            p2.X = stoprect.Left + stoprect.Width / 2;
                        }
                        break;
                }
            }
            else
            {
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStart:
                        {
                            p1.X = startrect.Left;
                            p1.Y = startrect.Top + startrect.Height / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StartToStop:
                        {
                            p1.X = startrect.Left;
                            p1.Y = startrect.Top + startrect.Height / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStart:
                        {
                            p1.X = startrect.Left + startrect.Width;
                            p1.Y = startrect.Top + startrect.Height / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStop:
                        {
                            p1.X = startrect.Left + startrect.Width;
                            p1.Y = startrect.Top + startrect.Height / 2;
                        }
                        break;
                }
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStop:
                        {
                            p2.X = stoprect.Left + stoprect.Width;
                            p2.Y = stoprect.Top + stoprect.Height / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStop:
                        {
                            p2.X = stoprect.Left + stoprect.Width;
                            p2.Y = stoprect.Top + stoprect.Height / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StartToStart:
                        {
                            p2.X = stoprect.Left;
                            p2.Y = stoprect.Top + stoprect.Height / 2;
                        }
                        break;
                    case TimeItemLinkStyle.StopToStart:
                        {
                            p2.X = stoprect.Left;
                            p2.Y = stoprect.Top + stoprect.Height / 2;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Instance shortcut that draws with the hosted link's style, brushes and user-draw hook.
        /// </summary>
        private void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp, Rect startDrawRect, bool selected)
        {
            DrawLink(gantt, canvas, sp, tp, startDrawRect, selected, _til.TimeItemLinkStyle, _til);
        }

        /// <summary>
        /// Routes an orthogonal six-point polyline from sp to tp. In ScheduleMode both points and
        /// the start rectangle are first swapped into a horizontal-time frame, and the points are
        /// swapped back when built. Each end gets a 15-pixel stub (cx1, cx2): to the left of a
        /// start-side anchor and to the right of a stop-side one. cy is the level of the middle
        /// run.
        /// </summary>
        internal static void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp, Rect startDrawRect, bool selected, TimeItemLinkStyle tilTimeItemLinkStyle, TimeItemLink existingtil)
        {
            if (gantt.ScheduleMode)
            { // Invert X/Y!
                sp = new Point(sp.Y,sp.X);
                tp = new Point(tp.Y, tp.X);
                startDrawRect = new Rect(startDrawRect.Y,startDrawRect.X,startDrawRect.Height,startDrawRect.Width);
            }
            double sy = sp.Y;
            double cy;
            double ty = tp.Y;
            double sx = sp.X, cx1, cx2;
            double tx = tp.X;
            bool leftarrow, rightarrow;
            // Equal y means both anchors lie on one line; then the stubs are never merged below,
            // and cy decides between a straight run and a detour.
            bool horizontal = (sy == ty);

            if (tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStart || tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStop)
            {
                cx1 = sx - 15;
                leftarrow = true;
            }
            else
            {
                cx1 = sx + 15;
                leftarrow = false;
            }

            // StartToStart and StopToStart approach the target from the left, so the last segment
            // runs rightward and the arrow direction becomes positive.
            if (tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStart || tilTimeItemLinkStyle == TimeItemLinkStyle.StopToStart)
            {
                cx2 = tx - 15;
                rightarrow = true;
            }
            else
            {
                cx2 = tx + 15;
                rightarrow = false;
            }

            // If the first stub already points toward the second, the route turns at cx2 instead,
            // collapsing the two vertical runs into one. Example: StopToStart from (100,20) to
            // (200,60) gives cx1 115 and cx2 185; since 100<115<185, cx1 becomes 185.
            bool usecx1 = true;
            if (sx < cx1 && cx1 < cx2)
            {
                usecx1 = false;
            }
            else if (sx > cx1 && cx1 > cx2)
            {
                usecx1 = false;
            }

            if (!usecx1)
            {
                if (!horizontal) cx1 = cx2;
            }

            // Otherwise, if the second stub lies between cx1 and the target, the route turns at
            // cx1. Example: StartToStart from (100,y) to (200,y2) gives cx1 85 and cx2 185; the
            // first test fails, 85<185<200 holds, so cx2 becomes 85.
            if (usecx1)
            {
                if (cx1 < cx2 && cx2 < tx)
                {
                    usecx1 = false;
                }
                else if (cx1 > cx2 && cx2 > tx)
                {
                    usecx1 = false;
                }
                if (!usecx1)
                {
                    if (!horizontal) cx2 = cx1;
                }
            }


            // On one line, a straight run (cy = sy) is used only for StopToStart with the target
            // to the right or StartToStop with the target to the left; every other case detours 3
            // pixels below the start rectangle.
            if (horizontal)
            {
                if ((sx < tx && !leftarrow && rightarrow) || (sx > tx && leftarrow != false && !rightarrow))
                    cy = sy;
                else
                    cy = startDrawRect.Bottom + 3;
            }
            else
            {
                // Otherwise the middle run sits 3 pixels outside the start rectangle on the side
                // facing the target, but never beyond the target's level. Continuing the
                // StopToStart example with a start bottom of 30: cy = min(60, 33) = 33, giving
                // (100,20),(185,20),(185,33),(185,33),(185,60),(200,60).
                if (sy > ty) //uppifrån
                    cy = Math.Max(ty, startDrawRect.Top - 3); //startde överst? ta dit, annars, ta halen först!
                else
                    cy = Math.Min(ty, startDrawRect.Bottom + 3);
            }
            // In ScheduleMode the coordinates are swapped back to screen orientation; either way
            // the array has six points, start first and target last.
            Point[] points;
            if (gantt.ScheduleMode)
                points = new Point[] { new Point(sy, sx), new Point(sy, cx1), new Point(cy, cx1), new Point(cy, cx2), new Point(ty, cx2), new Point(ty, tx) };
            else
                points = new Point[] { new Point(sx, sy), new Point(cx1, sy), new Point(cx1, cy), new Point(cx2, cy), new Point(cx2, ty), new Point(tx, ty) };

            // The arrow points toward +X (+Y in ScheduleMode) when the target is entered on its
            // start side, and the other way for a stop side.
            int arrowDir = 1;
            if (!rightarrow)
                arrowDir = -1;

            bool drawLink = true;
            // With UserDraw on, subscribers may replace the points and suppress the standard
            // drawing; the standard drawing below reads points 0 to 5.
            if (existingtil != null && existingtil.UserDraw)
            {
                existingtil.HandleUserDraw(ref points, ref drawLink, arrowDir);
            }

            if (drawLink)
            {
                // Only the first and last segments are flagged, so their hit-test lines are
                // remembered as the start and stop parts for clicks.
                DrawLine(canvas, points[0], points[1], selected, true, false, existingtil);
                DrawLine(canvas, points[1], points[2], selected, false, false, existingtil);
                DrawLine(canvas, points[2], points[3], selected, false, false, existingtil);
                DrawLine(canvas, points[3], points[4], selected, false, false, existingtil);
                DrawLine(canvas, points[4], points[5], selected, false, true, existingtil);
                // The arrow sits on the final point along the time axis: horizontal normally,
                // vertical in ScheduleMode.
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
        /// Fills a triangle with its tip at tp and its base 3 pixels back against arrowDir,
        /// reaching 3 pixels to each side. Example: horizontal, arrowDir 1 and tp (200,60) give the
        /// corners (200,60), (197,57) and (197,63).
        /// </summary>
        private static void DrawArrow(Canvas canvas, int arrowDir, bool horizontal, Point tp, bool selected, TimeItemLink existingtil)
        {
            Polygon arrow = new Polygon();
            if (horizontal)
            {
                arrow.Points.Add(tp);
                arrow.Points.Add(new Point(tp.X - 3 * arrowDir, tp.Y - 3));
                arrow.Points.Add(new Point(tp.X - 3 * arrowDir, tp.Y + 3));
            }
            else
            {
                arrow.Points.Add(tp);
                arrow.Points.Add(new Point(tp.X - 3, tp.Y - 3 * arrowDir));
                arrow.Points.Add(new Point(tp.X + 3, tp.Y - 3 * arrowDir));
            }
            if (existingtil != null) arrow.Fill = existingtil.LinkStroke; else arrow.Fill = new SolidColorBrush(Colors.DarkGray);
            canvas.Children.Add(arrow);
        }


        /// <summary>
        /// Adds two copies of the segment. Underneath is a hit-testable line at the selection
        /// thickness, using the selected or non-selected brush; above it is the visible line with
        /// hit testing off, so clicks land on the wider line. Segments with a NaN or infinite
        /// coordinate are dropped.
        /// </summary>
        private static void DrawLine(Canvas canvas, Point p1, Point p2, bool selected, bool isstartpart, bool isstoppart, TimeItemLink til)
        {
            if (double.IsNaN(p1.X) || double.IsNaN(p1.Y) || double.IsNaN(p2.X) || double.IsNaN(p2.Y)) return;
            if (double.IsInfinity(p1.X) || double.IsInfinity(p1.Y) || double.IsInfinity(p2.X) || double.IsInfinity(p2.Y)) return;

            Line line = new Line();
            Line selectline = new Line();
            selectline.IsHitTestVisible = true;
            line.IsHitTestVisible = false;

            line.X1 = p1.X;
            line.Y1 = p1.Y;
            line.X2 = p2.X;
            line.Y2 = p2.Y;
            selectline.X1 = p1.X;
            selectline.Y1 = p1.Y;
            selectline.X2 = p2.X;
            selectline.Y2 = p2.Y;


            if (til != null)
            {
                line.Stroke = til.LinkStroke;
                line.StrokeThickness = til.LinkStrokeThickness;
                if (selected)
                {
                    selectline.Stroke = til.LinkStrokeSelected;
                    selectline.StrokeThickness = til.LinkStrokeSelectedThickness;
                }
                else
                {
                    selectline.Stroke = til.LinkStrokeNonSelected;
                    // Both states use the selection thickness, so the click target keeps its width
                    // whether or not the link is selected.
                    selectline.StrokeThickness = til.LinkStrokeSelectedThickness;
                }
                if (isstartpart) til.TimeItemLinkItem._startpart = selectline;
                if (isstoppart) til.TimeItemLinkItem._stoppart = selectline;
                // Each new hit-test line gets its own handler; lines from earlier drawings are
                // removed when the canvas children are cleared.
                selectline.PointerPressed += new Windows.UI.Xaml.Input.PointerEventHandler(til.TimeItemLinkItem.sl_PointerPressed);
            }
            else
            {
                line.Stroke = new SolidColorBrush(Colors.DarkGray);
                line.StrokeThickness = 2;
                selectline.Stroke = null;
            }
            canvas.Children.Add(selectline);
            canvas.Children.Add(line);
        }
   
        /// <summary>
        /// Reports the click to the collection, together with whether the pressed line is the first
        /// or last segment of the current drawing.
        /// </summary>
        private void sl_PointerPressed(object sender, Windows.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (TimeItemLinks != null)
            {
                TimeItemLinks.HandleClickOnTimeItemLink(this, sender == _startpart, sender == _stoppart, e.Pointer);
            }
        }

        public TimeItemLink TimeItemLink
        {
            get { return _til; }
        }


    }

    /// <summary>
    /// Canvas placed as the content of a TimeItemLinkItem; it holds the endpoint identities, the
    /// style, the brushes and the DrawCanvas that the item draws into, plus the optional user-draw
    /// hook.
    /// </summary>
    public class TimeItemLink : Canvas
    {
        /// <summary>
        /// Changing either identity connects this canvas to its parent item if needed and flags the
        /// item for redraw.
        /// </summary>
        public static DependencyProperty StartIdentityProperty = DependencyProperty.Register("StartIdentity", typeof(object), typeof(TimeItemLink), new PropertyMetadata(null, StartIdentityChanged));
        public static DependencyProperty StopIdentityProperty = DependencyProperty.Register("StopIdentity", typeof(object), typeof(TimeItemLink), new PropertyMetadata(null, StopIdentityChanged));

        /// <summary>
        /// Defaults to StartToStart; unlike the identities, it has no change callback registered.
        /// </summary>
        public static readonly DependencyProperty TimeItemLinkStyleProperty = DependencyProperty.Register("TimeItemLinkStyle", typeof(TimeItemLinkStyle), typeof(TimeItemLink), new PropertyMetadata(TimeItemLinkStyle.StartToStart));

        /// <summary>
        /// Set by CleanForFree; once set, EnsureTimeItemLinkItemConnection no longer looks for a
        /// parent item.
        /// </summary>
        internal bool _iscleanedforfree = false;

        public object StartIdentity
        {
            get { return GetValue(StartIdentityProperty); }
            set { SetValue(StartIdentityProperty, value); }
        }

        public object StopIdentity
        {
            get { return GetValue(StopIdentityProperty); }
            set { SetValue(StopIdentityProperty, value); }
        }

        /// <summary>
        /// Returns null until the parent item is connected; otherwise it defers to the item, which
        /// may connect time items as a side effect.
        /// </summary>
        public TimeItem StartTimeItem
        {
            get
            {
                if (TimeItemLinkItem == null)
                    return null;

                return TimeItemLinkItem.StartTimeItem;

            }
        }

        public TimeItem StopTimeItem
        {
            get
            {
                if (TimeItemLinkItem == null)
                    return null;

                return TimeItemLinkItem.StopTimeItem;

            }
        }

        public TimeItemLinkStyle TimeItemLinkStyle
        {
            get { return (TimeItemLinkStyle)GetValue(TimeItemLinkStyleProperty); }
            set { SetValue(TimeItemLinkStyleProperty, value); }
        }

        /// <summary>
        /// Brush and thickness settings are plain fields, read each time DrawLine or DrawArrow
        /// runs, so changes appear at the next rebuild of the shapes.
        /// </summary>
        double _linkStrokeThickness=1;
        public double LinkStrokeThickness
        {
            get { return _linkStrokeThickness;}
            set { _linkStrokeThickness=value;}
        }

        Brush _linkStroke=new SolidColorBrush(Colors.Black);
        public Brush LinkStroke
        {
            get { return _linkStroke;}
            set { _linkStroke=value;}
        }

        double _linkStrokeSelectedThickness = 5;
        public double LinkStrokeSelectedThickness
        {
            get { return _linkStrokeSelectedThickness; }
            set { _linkStrokeSelectedThickness = value; }
        }

        Brush _linkStrokeSelected = new SolidColorBrush(Colors.Yellow);
        public Brush LinkStrokeSelected
        {
            get { return _linkStrokeSelected; }
            set { _linkStrokeSelected = value; }
        }

        Brush _linkStrokeNonSelected = new SolidColorBrush(Colors.Transparent);
        public Brush LinkStrokeNonSelected
        {
            get { return _linkStrokeNonSelected; }
            set { _linkStrokeNonSelected = value; }
        }

        /// <summary>
        /// The non-selected brush becomes white with alpha 1 out of 255: practically invisible, yet
        /// still a painted stroke on the hit-test lines.
        /// </summary>
        public TimeItemLink()
        {
            _linkStrokeNonSelected = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
        }

        private static void StartIdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
            (d as TimeItemLink).Update();
        }

        private static void StopIdentityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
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

        TimeItemLinkItem _li = null;
        public TimeItemLinkItem TimeItemLinkItem
        {
            get { return _li; }
        }

        /// <summary>
        /// Resolves the item once from the visual parent; if the canvas is not yet in the tree, _li
        /// stays null and is tried again on the next identity change.
        /// </summary>
        private void EnsureTimeItemLinkItemConnection()
        {
            if (_li == null && !_iscleanedforfree)
            {
                _li = Windows.UI.Xaml.Media.VisualTreeHelper.GetParent(this) as TimeItemLinkItem;
                if (_li != null)
                    _li.SetTimeItemLink(this);
            }
        }

        /// <summary>
        /// Separate canvas holding all drawn shapes; TryToUpdate adds it as a child of this canvas,
        /// and CleanForFree removes it from whatever panel holds it.
        /// </summary>
        private Canvas _drawCanvas = new Canvas();

        public Canvas DrawCanvas
        {
            get { return _drawCanvas; }
        }
        /// <summary>
        /// After this call the canvas stays disconnected: _li is dropped and the flag blocks
        /// reconnection.
        /// </summary>
        internal void CleanForFree()
        {
            _iscleanedforfree = true;
            _li = null;
            if (DrawCanvas.Parent is Panel) (DrawCanvas.Parent as Panel).Children.Remove(DrawCanvas);
        }

        bool _userDraw = false;

        public bool UserDraw
        {
            get { return _userDraw; }
            set { _userDraw = value; }
        }
        public event EventHandler<LinkUserDrawEventArgs> OnUserDraw;
        /// <summary>
        /// Runs only when there are subscribers. The handler receives the current points and arrow
        /// direction, may replace the array and decides whether the standard drawing follows. With
        /// no subscribers, both refs stay as they were.
        /// </summary>
        internal void HandleUserDraw(ref Point[] points, ref bool continueStandardDraw,int arrowDir)
        {
            if (OnUserDraw != null)
            {
                var eventArgs = new LinkUserDrawEventArgs() {Points=points,ArrowDir = arrowDir};
                eventArgs.TimeItemLink = this;
                OnUserDraw(this, eventArgs);
                continueStandardDraw = eventArgs.ContinueStandardDraw;
                points = eventArgs.Points;
            }
        }
    }
}
