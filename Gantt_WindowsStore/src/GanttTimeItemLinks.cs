/*
 * An items control that draws links between time items and lets the user drag a link end onto
 * another item. Each generated TimeItemLinkItem is kept in an internal list, so InvalidateLinks
 * can mark them all for the next measure pass and a link object can be mapped back to its
 * container. A click on a link end focuses the link, captures the pointer and puts the start
 * item's row into a reassign move state; pointer moves record the position and redraw the focused
 * link, and release hands the item under the last position to the Gantt before resetting the
 * state.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;
using Windows.UI.Xaml.Input;
using Windows.UI.Input;
using Windows.Foundation;

namespace MelriLia.GTP
{
    public class TimeItemLinks : ItemsControl
    {
        internal Gantt _owningGanttRef;
        /// <summary>
        /// Set by InvalidateLinks and consumed by the next MeasureOverride, so several
        /// invalidations before one layout pass cost a single sweep over the links.
        /// </summary>
        private bool _invalidLinks;

        /// <summary>
        /// Every container prepared and not yet cleared, in preparation order; searched linearly by
        /// GetTimeItemLinkItemFromObject.
        /// </summary>
        private List<TimeItemLinkItem> _internalindexofcontent = new List<TimeItemLinkItem>();

        public Gantt OwningGanttRef { get { return _owningGanttRef; } }

        internal TimeItemLinks()
        {
            // The items panel comes from XAML so that its type is found through this library's
            // XAML metadata.
            ItemsPanel = Windows.UI.Xaml.Markup.XamlReader.Load("<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:l='using:MelriLia.GTP'><l:TimeItemLinkCanvas /></ItemsPanelTemplate>") as ItemsPanelTemplate;
            PointerMoved += TimeItemLinks_PointerMoved;
            PointerReleased += TimeItemLinks_PointerReleased;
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
                InvalidateAllLinks(this);
                _invalidLinks = false;
            }
            return base.MeasureOverride(finalSize);
        }

        private void _dateScaler_OnTimeItemPositionsOutOfDate(object sender, EventArgs e)
        {
            InvalidateLinks();
        }

        private void InvalidateAllLinks(UIElement x)
        {
            foreach (TimeItemLinkItem li in _internalindexofcontent)
            {
                li.TimeItemMoved_Invalidate();
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as TimeItemLinkItem).Init(this, item);
            _internalindexofcontent.Add(element as TimeItemLinkItem);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimeItemLinkItem();
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            (element as TimeItemLinkItem).CleanForFree();
            base.ClearContainerForItemOverride(element, item);
            _internalindexofcontent.Remove(element as TimeItemLinkItem);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // A TimeItemLinkItem placed directly in Items serves as its own container instead of
            // being wrapped.
            return (item is TimeItemLinkItem);
        }

        internal TimeItemLinkItem GetTimeItemLinkItemFromObject(object o)
        {
            foreach (TimeItemLinkItem x in _internalindexofcontent)
            {
                // Matches Link by reference and returns the first hit, or null when the object has
                // no container.
                if (x.Link == o) return x;
            }
            return null;
        }

        /// <summary>
        /// Drag state shared by the click handler and the pointer move and release handlers:
        /// whether the pointer is held, whether it moved since the press, the row whose MoveState
        /// drives the drag, and the last pointer position in this control's coordinates.
        /// </summary>
        private bool _mbDown;
        private bool _mouseHasBeenMoveWhenHeld;
        private GanttRow _ganttRowForMoveState;
        private Point _movePosForLinkReAssign;

        internal void HandleClickOnTimeItemLink(TimeItemLinkItem timeItemLinkItem, bool clickOnStartPart, bool clickOnStopPart, Pointer pointer)
        {
            _mbDown = true;
            _mouseHasBeenMoveWhenHeld = false;

            if (timeItemLinkItem != null)
            {
                OwningGanttRef.FocusedTimeItemLink = timeItemLinkItem.TimeItemLink;
            }
            CapturePointer(pointer);
            // The row comes from the focused link's start item; a click on neither end leaves its
            // move state unchanged.
            _ganttRowForMoveState = GetGanttRowForMoveState();
            if (clickOnStartPart)
                _ganttRowForMoveState.MoveState = MoveState.linkStartReassign;
            else if (clickOnStopPart)
                _ganttRowForMoveState.MoveState = MoveState.linkStopReassign;
        }

        internal GanttRow GetGanttRowForMoveState()
        {
            if (OwningGanttRef != null && OwningGanttRef.FocusedTimeItemLink != null && OwningGanttRef.FocusedTimeItemLink.StartTimeItem != null)
            {
                return OwningGanttRef.FocusedTimeItemLink.StartTimeItem.GanttRow;
            }
            return null;
        }

        internal void UpdateTimeItemLinkTargetRectsBasedOnMoveState(TimeItemLinkItem timeItemLinkItem, ref Rect startrect, ref Rect stoprect)
        {
            if (timeItemLinkItem != null && timeItemLinkItem.StartTimeItem != null && timeItemLinkItem.StartTimeItem.GanttRow != null)
            {
                // The dragged end becomes a zero-size rect at the pointer only after the pointer
                // has moved while held; a plain click keeps the real target rects. In linkCreate
                // the stop end follows the pointer.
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
                        if (_ganttRowForMoveState.MoveState == MoveState.linkStartReassign || _ganttRowForMoveState.MoveState == MoveState.linkStopReassign || _ganttRowForMoveState.MoveState == MoveState.linkCreate)
                        {
                            _mouseHasBeenMoveWhenHeld = true;
                            _movePosForLinkReAssign = pos;
                            // Asks the focused link's container to redraw against the new
                            // position.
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
            if (_ganttRowForMoveState != null && (_ganttRowForMoveState.MoveState == MoveState.linkStartReassign || _ganttRowForMoveState.MoveState == MoveState.linkStopReassign)) // finally trigger the event
            {
                // The focused link or its container may be gone by now; the row state is reset anyway.
                TimeItemLinkItem linkitem = OwningGanttRef.FocusedTimeItemLink != null ? OwningGanttRef.FocusedTimeItemLink.TimeItemLinkItem : null;
                // A release without movement connects nothing; otherwise the drawn link is cleared
                // and the item under the last pointer position, if any, goes to the Gantt with the
                // state saying which end was dragged.
                if (_mouseHasBeenMoveWhenHeld && linkitem != null)
                {
                    linkitem.TimeItemLink.DrawCanvas.Children.Clear();
                    TimeItem ti = OwningGanttRef.TimeFromPoint(_movePosForLinkReAssign);
                    if (ti != null)
                    {
                        OwningGanttRef.HandleLinkConnect(linkitem.TimeItemLink, ti, _ganttRowForMoveState.MoveState);
                    }
                }
                // Reset before the redraw, so UpdateTimeItemLinkTargetRectsBasedOnMoveState leaves
                // the rects alone from now on.
                _ganttRowForMoveState.MoveState = MoveState.none;
                if (linkitem != null) linkitem.Update();
            }
            // The drag fields are cleared on every release, whatever the move state.
            _mbDown = false;
            _movePosForLinkReAssign = new Point(0, 0);
            _ganttRowForMoveState = null;
        }

        private void TimeItemLinks_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            GenericMove(e.GetCurrentPoint(this).Position);
        }

        private void TimeItemLinks_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            GenericUp();
            this.ReleasePointerCaptures();
        }

        internal void InvalidateFocus(TimeItemLink focusedTimeItemLink)
        {
            // Only a link that already has a container is invalidated; otherwise nothing happens.
            if (focusedTimeItemLink != null && focusedTimeItemLink.TimeItemLinkItem != null)
                focusedTimeItemLink.TimeItemLinkItem.TimeItemMoved_Invalidate();
        }
    }

    /// <summary>
    /// Empty canvas subclass named by the items panel template in the constructor.
    /// </summary>
    public class TimeItemLinkCanvas : Canvas
    {
    }
}
