/*
 * Shows the links between time items as containers on a custom canvas panel. It keeps its own list
 * of the realized containers so it can redraw them all, or find one by its link. Redraw requests
 * only set a flag and invalidate measure, so several requests become one pass in the next
 * MeasureOverride. It also runs the drag that reassigns a link end: a click on an end sets the
 * move state on the row of the focused link's start item and captures the mouse. Mouse moves
 * record the pointer and redraw that link with the dragged end at the pointer. Button-up connects
 * the end to the time item under the pointer and clears all drag state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Input;


namespace MelriLia.GTP
{
    public class TimeItemLinks: ItemsControl
    {
        internal Gantt _owningGanttRef;
        /// <summary>
        /// Starts true so the first measure pass redraws every link.
        /// </summary>
        bool _invalidLinks = true;
        /// <summary>
        /// Containers are added when prepared and removed when cleared, so this holds only links
        /// that currently have a container.
        /// </summary>
        private List<TimeItemLinkItem> _internalindexofcontent;

        internal TimeItemLinks(): base()
        {
            _internalindexofcontent = new List<TimeItemLinkItem>();
            string thisAssemblyName = "MelriLia.GTP.WPF";

            // The panel template is parsed at runtime, and the assembly name is needed so the l:
            // prefix resolves to TimeItemLinkCanvas.
            ItemsPanel = (ItemsPanelTemplate)(XamlReader.Parse("<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:l='clr-namespace:MelriLia.GTP;assembly=" + thisAssemblyName + "'><l:TimeItemLinkCanvas /></ItemsPanelTemplate>"));
            MouseLeftButtonUp += new MouseButtonEventHandler(TimeItemLinks_MouseLeftButtonUp);
            MouseMove += new MouseEventHandler(TimeItemLinks_MouseMove);
        }

        public Gantt OwningGanttRef
        {
            get { return _owningGanttRef;  }
        }

        internal void InvalidateLinks()
        {
            _invalidLinks = true;
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size finalSize)
        {
            if (_invalidLinks)
            {
                // Clearing the flag after the redraw means any invalidation raised during a pass
                // leads to another one.
                InvalidateAllLinks(this);
                _invalidLinks = false;
            }
            return base.MeasureOverride(finalSize);
        }

        void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateLinks();
        }

        private void InvalidateAllLinks(UIElement v)
        {
            foreach (TimeItemLinkItem timeitemlinkitem in _internalindexofcontent)
            {
                timeitemlinkitem.TimeItemMoved_Invalidate();
            }
        }

        protected override void PrepareContainerForItemOverride(System.Windows.DependencyObject element, object item)
        {
            // Base preparation runs first, then the container is bound to this control and its
            // link and indexed for redraws and lookups.
            base.PrepareContainerForItemOverride(element, item);

            (element as TimeItemLinkItem).Init(this, item);
            _internalindexofcontent.Add(element as TimeItemLinkItem);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimeItemLinkItem();
        }

        protected override void ClearContainerForItemOverride(System.Windows.DependencyObject element, object item)
        {
            (element as TimeItemLinkItem).CleanForFree();
            base.ClearContainerForItemOverride(element, item);
            _internalindexofcontent.Remove(element as TimeItemLinkItem);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are link containers are used as they are, and are still
            // initialised and indexed in PrepareContainerForItemOverride.
            return (item is TimeItemLinkItem);
        }

        internal TimeItemLinkItem GetTimeItemLinkItemFromObject(object o)
        {
            // Linear search by reference to the link object. Returns null when the link has no
            // realized container.
            foreach (TimeItemLinkItem tlitem in _internalindexofcontent)
            {
                if (tlitem.Link == o)
                    return tlitem;
            }
            return null;
        }

        #region move timeitemlink
        /// <summary>
        /// Drag state. The button is held, the pointer has moved since the press, and the row whose
        /// MoveState drives this drag.
        /// </summary>
        bool _mbDown = false;
        bool _mouseHasBeenMoveWhenHeld = false;
        GanttRow _ganttRowForMoveState;

        internal void HandleClickOnTimeItemLink(TimeItemLinkItem timeItemLinkItem, bool clickOnStartPart, bool clickOnStopPart)
        {
            _mbDown = true;
            _mouseHasBeenMoveWhenHeld = false;
            if (timeItemLinkItem != null)
            {
                // The focused link must be set before the next lookup, because the move-state row
                // comes from the focused link's start item.
                OwningGanttRef.FocusedTimeItemLink = timeItemLinkItem.TimeItemLink;
            }
            CaptureMouse();

            _ganttRowForMoveState = GetGanttRowForMoveState();

            if (clickOnStartPart)
                _ganttRowForMoveState.MoveState = MoveState.linkStartReassign;
            else if (clickOnStopPart)
                _ganttRowForMoveState.MoveState = MoveState.linkStopReassign;
            // nothing on create here..
        }

        internal GanttRow GetGanttRowForMoveState()
        {
            if (OwningGanttRef != null && OwningGanttRef.FocusedTimeItemLink != null && OwningGanttRef.FocusedTimeItemLink.StartTimeItem != null)
            {
                return OwningGanttRef.FocusedTimeItemLink.StartTimeItem.GanttRow;
            }
            return null;
        }

        /// <summary>
        /// Last pointer position in this control's coordinates. It is reset to the origin on
        /// button-up.
        /// </summary>
        Point _movePosForLinkReAssign;

        internal void UpdateTimeItemLinkTargetRectsBasedOnMoveState(TimeItemLinkItem timeItemLinkItem, ref Rect startrect, ref Rect stoprect)
        {
            if (timeItemLinkItem != null && timeItemLinkItem.StartTimeItem != null && timeItemLinkItem.StartTimeItem.GanttRow != null)
            {
                // Only after a real movement is an end replaced by a zero-size rect at the
                // pointer, so a plain click leaves the link drawn between its time items. Link
                // creation also moves the stop end.
                if (timeItemLinkItem.StartTimeItem.GanttRow.MoveState == MoveState.linkStartReassign && _mouseHasBeenMoveWhenHeld)
                {
                    startrect = new Rect(_movePosForLinkReAssign, _movePosForLinkReAssign);
                }
                else if (timeItemLinkItem.StartTimeItem.GanttRow.MoveState == MoveState.linkStopReassign && _mouseHasBeenMoveWhenHeld)
                {
                    stoprect = new Rect(_movePosForLinkReAssign, _movePosForLinkReAssign);
                }
                else if (timeItemLinkItem.StartTimeItem.GanttRow.MoveState == MoveState.linkCreate && _mouseHasBeenMoveWhenHeld)
                {
                    stoprect = new Rect(_movePosForLinkReAssign, _movePosForLinkReAssign);
                }
            }
        }

        private void GenericMove(Point pos)
        {
            if (_mbDown)
            {

                if (OwningGanttRef != null && OwningGanttRef.FocusedTimeItemLink != null)
                {
                    if (_ganttRowForMoveState != null && OwningGanttRef.FocusedTimeItemLink.TimeItemLinkItem != null)
                    {
                        if (_ganttRowForMoveState.MoveState == MoveState.linkStartReassign ||
                            _ganttRowForMoveState.MoveState == MoveState.linkStopReassign ||
                            _ganttRowForMoveState.MoveState == MoveState.linkCreate)
                        {
                            // The link redraws through TryToUpdate, which reads the new position
                            // back through UpdateTimeItemLinkTargetRectsBasedOnMoveState.
                            _mouseHasBeenMoveWhenHeld = true;
                            _movePosForLinkReAssign = pos;
                            OwningGanttRef.FocusedTimeItemLink.TimeItemLinkItem.TryToUpdate(OwningGanttRef);
                        }
                    }
                }
                else
                    _mbDown = false;
            }
        }

        private void GenericUp()
        {
            if (_ganttRowForMoveState != null && (_ganttRowForMoveState.MoveState == MoveState.linkStartReassign ||
                    _ganttRowForMoveState.MoveState == MoveState.linkStopReassign))
            {
                // The focused link or its container may be gone by now; the row state is reset anyway.
                TimeItemLinkItem li = OwningGanttRef.FocusedTimeItemLink != null ? OwningGanttRef.FocusedTimeItemLink.TimeItemLinkItem : null;
                if (_mouseHasBeenMoveWhenHeld && li != null)
                {
                    // The drag drawing is cleared before a reconnect is tried. If no time item
                    // lies under the pointer, the link keeps its old ends.
                    li.TimeItemLink.DrawCanvas.Children.Clear();
                    TimeItem ti = OwningGanttRef.TimeFromPoint(_movePosForLinkReAssign);
                    if (ti != null)
                    {
                        OwningGanttRef.HandleLinkConnect(li.TimeItemLink, ti, _ganttRowForMoveState.MoveState);
                    }
                }
                // The row state is reset whether or not a connection was made. The update then
                // redraws the link between its real ends.
                _ganttRowForMoveState.MoveState = MoveState.none;
                if (li != null) li.Update();
            }

            // Always cleared, including after a creation drag or a click with no move state, so
            // the next press starts clean.
            _mbDown = false;
            _movePosForLinkReAssign = new Point();
            _ganttRowForMoveState = null;
        }

        internal void TimeItemLinks_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            GenericMove(e.GetPosition(this));
        }

        internal void TimeItemLinks_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GenericUp();
            // Capture is released after GenericUp, so the drop is handled while this control still
            // owns the mouse.
            ReleaseMouseCapture();
        }

        internal void InvalidateFocus(TimeItemLink focusedTimeItemLink)
        {
            // Redraws only the focused link's container, not every link.
            if (focusedTimeItemLink != null && focusedTimeItemLink.TimeItemLinkItem != null)
                focusedTimeItemLink.TimeItemLinkItem.TimeItemMoved_Invalidate();
        }
        #endregion
    }

    public class TimeItemLinkCanvas: Canvas
    {
        public TimeItemLinkCanvas(): base()
        {
        }
    }
}
