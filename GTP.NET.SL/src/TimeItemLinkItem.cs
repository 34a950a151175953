/*
 * A ContentPresenter that hosts one TimeItemLink and draws it as a six-point orthogonal path,
 * ending in an arrow, between the link's start and stop time items. Update and
 * TimeItemMoved_Invalidate mark it invalid and invalidate measure; while it is invalid,
 * ArrangeOverride passes it to the owning Gantt's HandleAsyncLinkUpdate. TryToUpdate resolves both
 * end items, maps their rects into DrawCanvas coordinates, clips the canvas, computes attachment
 * points from the link style and redraws only when those points or the selection changed. Resolved
 * end items are cached, and LinkConnect and LinkUnConnect tell them when they gain or lose this
 * link. Each drawn segment is paired with a wider hit-test line, whose clicks go to
 * TimeItemLinks.HandleClickOnTimeItemLink.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Windows.Input;

namespace MelriLia.GTP
{
    public class TimeItemLinkItem : ContentPresenter
    {
        object _link;
        TimeItemLinks _timeItemLinks;

        /// <summary>
        /// Set by TimeItemLink.EnsureTimeItemLinkItemConnection. Most members read it without a
        /// null check, so they need the link to be registered first.
        /// </summary>
        TimeItemLink _til;

        /// <summary>
        /// End items resolved last time, kept so each lookup can skip FindTimeItemFromKey and so
        /// the right item gets LinkUnConnect when an end changes.
        /// </summary>
        TimeItem _lastKnownStartti = null;
        TimeItem _lastKnownStopti = null;
      
        /// <summary>
        /// Endpoints and selection state of the last drawing; TryToUpdate redraws only when one of
        /// them differs.
        /// </summary>
        Point _prevp1;
        Point _prevp2;
        bool _prevSelected = false;

        /// <summary>
        /// Starts true, so the first arrange pass asks the Gantt for an update. It turns false only
        /// when TryToUpdate either draws the link or clears it.
        /// </summary>
        bool _isInvalid = true;

        public TimeItemLinkItem():base()
        {

        }

        public object Link
        {
            get { return _link; }
        }

        /// <summary>
        /// Must run before OwningGanttRef is used, because that property dereferences
        /// _timeItemLinks.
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

        /// <summary>
        /// The child link is cleaned first, so it will not register with a parent again.
        /// </summary>
        internal void CleanForFree()
        {
            if(_til != null) _til.CleanForFree();
            // The time items drop this link, so they no longer keep it or invalidate it.
            if (_lastKnownStartti != null) _lastKnownStartti.LinkUnConnect(false, this);
            if (_lastKnownStopti != null) _lastKnownStopti.LinkUnConnect(true, this);
            // Clearing the cache lets a later end lookup resolve from scratch instead of reusing
            // freed items.
            _lastKnownStartti = _lastKnownStopti = null;

            // After this, OwningGanttRef would dereference a null _timeItemLinks.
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
        /// While the link is invalid, every arrange pass hands this item to the Gantt until
        /// TryToUpdate clears the flag. A link whose ends never resolve therefore keeps being
        /// handed over.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (_isInvalid && this.TimeItemLinks != null && this.TimeItemLinks.OwningGanttRef != null)
            {
               this.TimeItemLinks.OwningGanttRef.HandleAsyncLinkUpdate(this);
            }

            return base.ArrangeOverride(arrangeSize);
        }

        internal bool IsInvalid
        {
            get { return _isInvalid; }
        }

        /// <summary>
        /// InvalidateMeasure makes layout run measure and then arrange, which is where
        /// ArrangeOverride sees the invalid flag.
        /// </summary>
        internal void Update()
        {
            _isInvalid = true;
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Does the same as Update; this entry point is kept apart for end-item moves.
        /// </summary>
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
        /// Resolves the start item, reusing the cached one while it still carries the same identity
        /// reference and has not been freed. Anything else falls back to FindTimeItemFromKey,
        /// including a boxed value-type key, which fails the reference comparison.
        /// </summary>
        public TimeItem StartTimeItem
        {
            get
            {
                TimeItem timeitem;
                if ((_lastKnownStartti != null && _lastKnownStartti.Identity == _til.StartIdentity && !_lastKnownStartti._iscleanedforfree))
                    timeitem = _lastKnownStartti;
                else
                    timeitem = OwningGanttRef.FindTimeItemFromKey(_til.StartIdentity);


                // A change of item moves the registration: the old item, unless freed, gets
                // LinkUnConnect(false, this) and the new one gets LinkConnect(false, this). The
                // false argument marks the start end; StopTimeItem passes true.
                if(timeitem != _lastKnownStartti)
                {
                    if(_lastKnownStartti != null && !_lastKnownStartti._iscleanedforfree)
                        _lastKnownStartti.LinkUnConnect(false, this);

                    _lastKnownStartti = timeitem;

                    if (_lastKnownStartti != null)
                    {
                        _lastKnownStartti.LinkConnect(false, this);
                        
                    }
                }

                // Can be null when no item matches the key; in that case the cache becomes null
                // too.
                return timeitem;
            }
        }

        public TimeItem StopTimeItem
        {
            get
            {
                TimeItem timeitem;
                // Uses the same caching and reconnect rules as StartTimeItem, with true as the end
                // flag.
                if ((_lastKnownStopti != null && _lastKnownStopti.Identity == _til.StopIdentity && !_lastKnownStopti._iscleanedforfree))
                    timeitem = _lastKnownStopti;
                else
                    timeitem = OwningGanttRef.FindTimeItemFromKey(_til.StopIdentity);

                if (timeitem != _lastKnownStopti)
                {
                    if (_lastKnownStopti != null && !_lastKnownStopti._iscleanedforfree)
                        _lastKnownStopti.LinkUnConnect(true, this);

                    _lastKnownStopti = timeitem;

                    if(_lastKnownStopti != null) _lastKnownStopti.LinkConnect(true, this);
                }

                return timeitem;
            }
        }



        /// <summary>
        /// Draws the link when both ends resolve to live, visible items that are placed in rows. If
        /// they do not, it clears the drawing. Returning early because the link is unregistered,
        /// the Gantt or DateScaler is missing, an identity is null, or an item is unmeasured leaves
        /// _isInvalid true, so a later arrange pass tries again.
        /// </summary>
        internal void TryToUpdate(Gantt gantt)
        {
           

            if (_til != null)
            {

                if (this.TimeItemLinks != null && this.TimeItemLinks.OwningGanttRef != null && this.TimeItemLinks.OwningGanttRef.DateScaler != null)
                {
                    if(_til.StopIdentity != null && _til.StartIdentity != null)
                    {
                        // These getters also keep the LinkConnect and LinkUnConnect registrations
                        // in step with the current identities.
                        TimeItem t1 = StartTimeItem;
                        TimeItem t2 = StopTimeItem;

                     
                        if (t1 != null && t2 != null && !t1._iscleanedforfree && !t2._iscleanedforfree && t1.IsVisible(this.TimeItemLinks.OwningGanttRef) && t2.IsVisible(this.TimeItemLinks.OwningGanttRef) &&
                            t1.GanttRowItem != null && t2.GanttRowItem != null)
                        {
                            if (!CheckIfOkForLink(t1) || !CheckIfOkForLink(t2))
                            {
                                //if one the items are not yet measured then return!
                                return;
                            }

                            // DrawCanvas is parented to this link lazily; it is added once and
                            // stays a child on later calls.
                            if (_til != VisualTreeHelper.GetParent(_til.DrawCanvas))
                            {
                                _til.Children.Add(_til.DrawCanvas);
                            }

                            // Each item's top-left corner is taken in DrawCanvas coordinates, so
                            // both rects and the clip share one space.
                            Point p0 = t1.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                            // When the item's row is off-screen, this replaces the corner with a
                            // point far outside the view, so the link still runs toward the hidden
                            // item.
                            AdjustPointForTimeItem(t1, ref p0);
                            Rect startDrawRect = t1.GetRect(p0);

                            Point p = t2.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                            AdjustPointForTimeItem(t2, ref p);
                            Rect t2Position = t2.GetRect(p);

                            // The clip keeps drawing off the DateScaler and limits it to a band
                            // along the start item's row. In ScheduleMode the band starts right of
                            // the DateScaler and is the row's height tall; otherwise it starts
                            // below the DateScaler and is the row's width wide.
                            if (gantt.ScheduleMode)
                            {
                                Point timeItemLinkRowTopLeftInCanvas = t1.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                                RectangleGeometry rg = new RectangleGeometry();
                                Point dsCorner = this.TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                                rg.Rect = new Rect(dsCorner.X + this.TimeItemLinks.OwningGanttRef.DateScaler.ActualWidth, timeItemLinkRowTopLeftInCanvas.Y, gantt.ActualWidth, t1.GanttRow.ActualHeight);
                                _til.DrawCanvas.Clip = rg;
                            }
                            else
                            {
                                Point timeItemLinkRowTopLeftInCanvas = t1.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                                RectangleGeometry rg = new RectangleGeometry();
                                Point dsCorner = this.TimeItemLinks.OwningGanttRef.DateScaler.TransformToVisual(_til.DrawCanvas).Transform(new Point());
                                rg.Rect = new Rect(timeItemLinkRowTopLeftInCanvas.X, dsCorner.Y + this.TimeItemLinks.OwningGanttRef.DateScaler.ActualHeight, t1.GanttRow.ActualWidth, gantt.ActualHeight);
                                _til.DrawCanvas.Clip = rg;
                            }

                            // TimeItemLinks may change either rect by reference for the current
                            // move state before the ends are computed.
                            this.TimeItemLinks.UpdateTimeItemLinkTargetRectsBasedOnMoveState(this, ref startDrawRect, ref t2Position);
                            
                            Point sp;
                            Point tp;
                            GetLinkP1AndP2(gantt, _til.TimeItemLinkStyle, startDrawRect, t2Position, out sp, out tp);

                            // Selection is a reference check against the Gantt's focused link.
                            bool selected = gantt.FocusedTimeItemLink == _til;


                            // The clip above is refreshed on every call, but segments are rebuilt
                            // only when an end point or the selection changed. This avoids
                            // recreating the lines and re-subscribing their click handlers on each
                            // pass.
                            if (sp != _prevp1 || tp != _prevp2 || selected != _prevSelected)
                            {
                                if (_til != null)
                                {
                                    _til.DrawCanvas.Children.Clear();
                                }
                                this.DrawLink(gantt,_til.DrawCanvas, sp, tp, startDrawRect, selected);

                                _prevp1 = sp;
                                _prevp2 = tp;
                                _prevSelected = selected;
                            }

                            _isInvalid = false;
                        }
                        else
                        {
                            // An end is missing, freed, hidden or not in a row, so the drawing is
                            // removed. Resetting the stored points to the origin makes the
                            // comparison differ next time, unless both new ends are exactly at the
                            // origin.
                            if (_til != null) _til.DrawCanvas.Children.Clear();
                            _prevp1 = new Point();
                            _prevp2 = new Point();

                            _isInvalid = false;
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Draws a preview link with no TimeItemLink behind it. The style is fixed to StartToStop,
        /// the canvas is cleared first, and DrawLine then uses a dark gray line of width 2 with no
        /// hit line.
        /// </summary>
        internal static void DrawLinkWhileItIsDraggedOut(Gantt gantt, Canvas canvas, Rect startrect, Rect stoprect)
        {
            Point sp;
            Point tp;


            TimeItemLinkStyle tilstyle = TimeItemLinkStyle.StartToStop;

            GetLinkP1AndP2(gantt, tilstyle, startrect, stoprect, out sp, out tp);
            canvas.Children.Clear();

            DrawLink(gantt, canvas, sp, tp, startrect, false, tilstyle, null);
        }


        /// <summary>
        /// Example outside ScheduleMode: a row above the view gets the corner
        /// (TimeToPixel(ti.Start), -100) in row coordinates, and a row below gets Y = 10000. The
        /// point is then mapped into DrawCanvas. ScheduleMode swaps the roles of X and Y. An
        /// on-screen row leaves topleft untouched.
        /// </summary>
        private void AdjustPointForTimeItem(TimeItem ti, ref Point topleft)
        {
            RowScreenStatus status = ti.GanttRow.CurrentlyOnScreen();
            if (status != RowScreenStatus.onscreen)
            {
                if(status == RowScreenStatus.aboveortotheleft || status == RowScreenStatus.belowortheright)
                {
                    if(this.TimeItemLinks.OwningGanttRef.DateScaler.ScheduleMode)
                    {
                        topleft.X = -100;
                        if (status == RowScreenStatus.belowortheright) topleft.X = 10000;
                        topleft.Y = this.TimeItemLinks.OwningGanttRef.DateScaler.TimeToPixel(ti.Start);
                    }
                    else
                    {
                        topleft.Y = -100;
                        if (status == RowScreenStatus.belowortheright) topleft.Y = 10000;
                        topleft.X = this.TimeItemLinks.OwningGanttRef.DateScaler.TimeToPixel(ti.Start);
                    }

                    topleft = ti.GanttRow.TransformToVisual(_til.DrawCanvas).Transform(topleft);
                }
            }
        }

        /// <summary>
        /// NaN desired-size values mean the item has not been measured yet, so GetRect would not
        /// give a usable position.
        /// </summary>
        private bool CheckIfOkForLink(TimeItem ti)
        {
            if( double.IsNaN(ti.DesiredSize.Width)  || double.IsNaN(ti.DesiredSize.Height)) return false;
            else return true;
        }

        /// <summary>
        /// Picks one attachment point on each rect from the style: the start side of the first item
        /// and the start or stop side of the second. Example outside ScheduleMode with StopToStart,
        /// startrect (10,20,100,30) and stoprect (200,60,50,30): p1 is the right-edge midpoint
        /// (110,35) and p2 is the left-edge midpoint (200,75). ScheduleMode uses the top and bottom
        /// midpoints instead.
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
            else
            {
                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStart:
                    case TimeItemLinkStyle.StartToStop:
                        p1.X = startrect.Left;
                        p1.Y = startrect.Top + startrect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StopToStart:
                    case TimeItemLinkStyle.StopToStop:
                        p1.X = startrect.Left + startrect.Width;
                        p1.Y = startrect.Top + startrect.Height / 2;
                        break;
                }

                switch (timeItemLinkStyle)
                {
                    case TimeItemLinkStyle.StartToStop:
                    case TimeItemLinkStyle.StopToStop:
                        p2.X = stoprect.Left+ stoprect.Width;
                        p2.Y = stoprect.Top + stoprect.Height / 2;
                        break;
                    case TimeItemLinkStyle.StartToStart:
                    case TimeItemLinkStyle.StopToStart:
                        p2.X = stoprect.Left;
                        p2.Y = stoprect.Top + stoprect.Height / 2;
                        break;
                }
            }
        }

        private void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp, Rect startDrawRect, bool selected)
        {
            DrawLink(gantt, canvas, sp, tp, startDrawRect, selected, _til.TimeItemLinkStyle, _til);
        }



        /// <summary>
        /// ScheduleMode swaps X and Y here, so one horizontal routing scheme serves both
        /// orientations; the points are swapped back when the path is built. The path runs out 15
        /// px from the start point to cx1, then vertically to cy, across to cx2, vertically to ty,
        /// and finally into tp.
        /// </summary>
        internal static void DrawLink(Gantt gantt, Canvas canvas, Point sp, Point tp, Rect startDrawRect, bool selected, TimeItemLinkStyle tilTimeItemLinkStyle, TimeItemLink existingtil)
        {
            const double len = 15;
            if (gantt.ScheduleMode)
            {
                sp = new Point(sp.Y, sp.X);
                tp = new Point(tp.Y, tp.X);
                startDrawRect = new Rect(startDrawRect.Y, startDrawRect.X, startDrawRect.Height, startDrawRect.Width);
            }
            
            double sy = sp.Y;
                                                                                       
            double cy;
            double ty = tp.Y;
                                       
            double sx = sp.X;
                        
            double cx1;
            double cx2;
            double tx = tp.X;

            bool setOutZeroFor1;
            bool setOutZeroFor2;
            // Exact equality of Y values only; start and target on the same line change how cx1,
            // cx2 and cy are chosen below.
            bool straightLine = sy == ty;
            
            //CalculateSprops
            if (tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStart || tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStop)
            {

                // Start-side styles leave the start item leftward, and the flag records that; the
                // stop side uses the same rule for the target.
                cx1 = sx - len;
                setOutZeroFor1 = true;
            }
            else
            {
                cx1 = sx + len;
                setOutZeroFor1 = false;
            }
            
            //CalculateTprops
            if (tilTimeItemLinkStyle == TimeItemLinkStyle.StartToStart || tilTimeItemLinkStyle == TimeItemLinkStyle.StopToStart)
            {
                cx2 = tx - len;
                setOutZeroFor2 = true;
            }
            else
            {
                cx2 = tx + len;
                setOutZeroFor2 = false;
            }

            // If the target's stub lies further along the start's outward direction, both bends
            // use cx2, and the mirror case below uses cx1. Example: sx = 110, cx1 = 125, cx2 =
            // 185. Because 110 < 125 < 185, cx1 becomes 185, so the path turns only once
            // horizontally.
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
                if (!straightLine) cx1 = cx2;
            }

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
                    if (!straightLine) cx2 = cx1;
                }
            }

            // On a shared Y, the path stays straight at sy only for StopToStart with the target to
            // the right, or StartToStop with the target to the left. Every other case detours 3 px
            // below the start rect's bottom.
            if (straightLine)
            {
                if (!((!(sx < tx) || setOutZeroFor1 || !setOutZeroFor2)
                   && (!(sx > tx && setOutZeroFor1) || setOutZeroFor2)))
                {
                    cy = sy;
                }
                else
                {
                    cy = startDrawRect.Bottom + 3;
                }
            }
            else
            {
                // Between different rows, the middle run stays within the start rect's edge, 3 px
                // beyond it, or the target's Y. Example: sy = 35, ty = 75 and bottom = 50 give cy
                // = min(75, 53) = 53.
                if (sy > ty) cy = Math.Max(ty, startDrawRect.Top - 3); else cy = Math.Min(ty, startDrawRect.Bottom + 3);
            }

            Point[] pointsToDraw;

            if (gantt.ScheduleMode)
            {
                pointsToDraw = new Point[] { new Point(sy, sx), new Point(sy, cx1), new Point(cy, cx1), new Point(cy,cx2),new Point(ty,cx2),new Point(ty,tx)  };
            }
            else
            {
                pointsToDraw = new Point[] { new Point(sx, sy), new Point(cx1, sy), new Point(cx1, cy), new Point(cx2,cy),new Point(cx2,ty),new Point( tx,ty) };
            }

            // An arrow entering from the target's leading side (setOutZeroFor2) points forward;
            // otherwise it points back.
            int arrowDir = 1;
            if (!setOutZeroFor2) arrowDir = -1;

            bool continueStandardDraw = true;

            if (existingtil != null && existingtil.UserDraw)
            {
                existingtil.HandleUserDraw(ref pointsToDraw, ref continueStandardDraw, arrowDir);
            }

            // DrawLine is handed segments 0 to 5 directly, so pointsToDraw must keep at least six
            // entries. The first and last segments are flagged so a click can tell which end was
            // hit.
            if (continueStandardDraw)
            {
                DrawLine(canvas, pointsToDraw[0], pointsToDraw[1], selected, true, false, existingtil);
                DrawLine(canvas, pointsToDraw[1], pointsToDraw[2], selected, false, false, existingtil);
                DrawLine(canvas, pointsToDraw[2], pointsToDraw[3], selected, false, false, existingtil);
                DrawLine(canvas, pointsToDraw[3], pointsToDraw[4], selected, false, false, existingtil);
                DrawLine(canvas, pointsToDraw[4], pointsToDraw[5], selected, false, true, existingtil);

                if(gantt.ScheduleMode)
                    DrawArrow(canvas, arrowDir, false, pointsToDraw[5], selected, existingtil);
                else
                    DrawArrow(canvas, arrowDir, true, pointsToDraw[5], selected, existingtil);
            }
        }

  
        /// <summary>
        /// A 3 px triangle with its tip at tp. When horizontal, arrowDir 1 puts the base on the
        /// left, so the arrow points right; when vertical, arrowDir 1 puts the base above, so it
        /// points down.
        /// </summary>
        private static void DrawArrow(Canvas canvas, int arrowDir, bool horizontal, Point tp, bool selected, TimeItemLink existingtil)
        {
            Polygon poly = new Polygon();
            if (horizontal)
            {
                poly.Points.Add(tp);
                poly.Points.Add(new Point(tp.X - 3 * arrowDir, tp.Y - 3));
                poly.Points.Add(new Point(tp.X - 3 * arrowDir, tp.Y + 3));
            }
            else
            {
                poly.Points.Add(tp);
                poly.Points.Add(new Point(tp.X - 3, tp.Y - 3 * arrowDir));
                poly.Points.Add(new Point(tp.X + 3, tp.Y - 3 * arrowDir));
            }

            if(existingtil != null) poly.Fill = existingtil.LinkStroke;
            else poly.Fill = new SolidColorBrush(Colors.DarkGray);

            canvas.Children.Add(poly);
        }

        /// <summary>
        /// Segments with a NaN or infinite end point are skipped. Each remaining segment becomes
        /// two lines: laux, a hit-testable line at the selected thickness, and the visible line l,
        /// which ignores hits. laux is added first, so l is drawn over it.
        /// </summary>
        private static void DrawLine(Canvas canvas, Point p1, Point p2, bool selected, bool isstartpart, bool isstoppart, TimeItemLink til)
        {
            if (Double.IsNaN(p1.X) || Double.IsNaN(p1.Y) || Double.IsNaN(p2.X) || Double.IsNaN(p2.Y)) return;
            if (Double.IsInfinity(p1.X) || Double.IsInfinity(p1.Y) || Double.IsInfinity(p2.X) || Double.IsInfinity(p2.Y)) return;

            Line l = new Line();
            Line laux = new Line();

            laux.IsHitTestVisible = true;
            l.IsHitTestVisible = false;

            l.X1 = p1.X;
            l.Y1 = p1.Y;
            l.X2 = p2.X;
            l.Y2 = p2.Y;

            laux.X1 = p1.X;
            laux.Y1 = p1.Y;
            laux.X2 = p2.X;
            laux.Y2 = p2.Y;

            if (til != null)
            {
                l.Stroke = til.LinkStroke;


                l.StrokeThickness = til.LinkStrokeThickness;
                if (selected)
                {
                    laux.Stroke = til.LinkStrokeSelected;
                    laux.StrokeThickness = til.LinkStrokeSelectedThickness;
                }
                else
                {
                    laux.Stroke = til.LinkStrokeNonSelected;
                    laux.StrokeThickness = til.LinkStrokeSelectedThickness;
                }


                // Records the first and last hit lines so sl_MouseLeftButtonDown can report which
                // end of the link was clicked.
                if (isstartpart) til.TimeItemLinkItem._startpart = laux;
                if (isstoppart) til.TimeItemLinkItem._stoppart = laux;
                laux.MouseLeftButtonDown += new MouseButtonEventHandler(til.TimeItemLinkItem.sl_MouseLeftButtonDown);
            }
            else
            {
                // A preview with no link behind it gets no hit stroke and no click handler.
                l.Stroke = new SolidColorBrush(Colors.DarkGray);
                l.StrokeThickness = 2;
                laux.Stroke = null;
                
            }
            canvas.Children.Add(laux);
            canvas.Children.Add(l);
        }

        /// <summary>
        /// Passes along whether the click landed on the first or the last segment's hit line; any
        /// middle segment reports neither.
        /// </summary>
        private void sl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.TimeItemLinks != null)
            {
                this.TimeItemLinks.HandleClickOnTimeItemLink(this,sender == _startpart, sender == _stoppart);
            }
        }

        public TimeItemLink TimeItemLink
        {
            get
            {
                return _til;
            }
        }

        Line _startpart = null;
        Line _stoppart = null;
    }
}
