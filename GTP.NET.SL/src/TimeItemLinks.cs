/*
 * An items control that shows the links between time items, creates one TimeItemLinkItem container
 * per link and keeps its own list of live containers for lookup and invalidation. Invalidation is
 * deferred: InvalidateLinks only sets a flag, and the next measure pass tells every container that
 * its time items moved. Dragging a link end works as a small state machine. A click captures the
 * mouse and puts the focused link's start row into a reassign state, mouse moves record the
 * pointer and refresh the focused link, and button up connects the link to the time item under the
 * pointer and resets the state. While a drag is active,
 * UpdateTimeItemLinkTargetRectsBasedOnMoveState replaces the dragged end with the pointer
 * position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace MelriLia.GTP
{
    public class TimeItemLinks : System.Windows.Controls.ItemsControl
    {
        
        //--------------------------------------------------------------------------------------------
        // Member Fields
        //--------------------------------------------------------------------------------------------
        internal Gantt _owningGanttRef;
        /// <summary>
        /// Mirrors the prepared containers rather than Items: entries are added when a container is
        /// prepared and removed when it is cleared.
        /// </summary>
        private List<TimeItemLinkItem> _internalindexofcontent;
        /// <summary>
        /// Starts true, so the first measure pass invalidates every link.
        /// </summary>
        private bool _invalidLinks = true;
        /// <summary>
        /// True from a click on a link until button up, or until link focus is lost during a move.
        /// </summary>
        private bool _mbDown = false;
        /// <summary>
        /// Stays false until a move arrives in a link drag state; only after that is the stored
        /// pointer used.
        /// </summary>
        private bool _mouseHasBeenMoveWhenHeld = false;
        /// <summary>
        /// The row whose MoveState drives the drag, taken from the focused link's start item at
        /// click time and cleared on button up.
        /// </summary>
        GanttRow _ganttRowForMoveState;
        /// <summary>
        /// Pointer position relative to this control, from e.GetPosition(this).
        /// </summary>
        private Point _movePosForLinkReAssign;
        //--------------------------------------------------------------------------------------------
        // Member Methods and Properties
        //--------------------------------------------------------------------------------------------
        internal TimeItemLinks()
        {
            _internalindexofcontent = new List<TimeItemLinkItem>();

            // The panel is built from XAML text so it can refer to TimeItemLinkCanvas through a
            // clr-namespace mapping. The assembly name in the string must match the built assembly
            // for the type to resolve.
            string thisAssemblyName = "GTP.NET.SL";
            string ns = "xmlns:l='clr-namespace:MelriLia.GTP;assembly=" + thisAssemblyName + "'";
            ItemsPanelTemplate itemsPanel = System.Windows.Markup.XamlReader.Load("<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " + ns + "><l:TimeItemLinkCanvas /></ItemsPanelTemplate>") as ItemsPanelTemplate;
            this.ItemsPanel = itemsPanel;

            // Only button up and move are wired here; the press arrives through
            // HandleClickOnTimeItemLink.
            this.MouseLeftButtonUp += new MouseButtonEventHandler(TimeItemLinks_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(TimeItemLinks_MouseMove);

        }

        public Gantt OwningGanttRef
        {
            get {
                return _owningGanttRef;
            }
        }

        internal void InvalidateLinks()
        {
            _invalidLinks = true;
            this.InvalidateMeasure();
        }
        protected override System.Windows.Size MeasureOverride(System.Windows.Size finalSize)
        {
            if (_invalidLinks)
            {
                InvalidateAllLinks(this);
                // Clearing the flag after the loop means several InvalidateLinks calls before one
                // measure cost a single pass.
                _invalidLinks = false;
            }
            return base.MeasureOverride(finalSize);
        }
        private void _dateScaler_OnTimeItemPositionsOutOfDate(System.Object sender, EventArgs e)
        {
            this.InvalidateLinks();
        }
        private void InvalidateAllLinks(UIElement x)
        {
            foreach (TimeItemLinkItem t in _internalindexofcontent)
            {
                t.TimeItemMoved_Invalidate();
            }
        }
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as TimeItemLinkItem).Init(this, item);
            // Registered so that lookups and InvalidateAllLinks can reach this container.
            _internalindexofcontent.Add(element as TimeItemLinkItem);
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TimeItemLinkItem();
        }
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            (element as TimeItemLinkItem).CleanForFree();
            // The container is cleaned before the base clear and leaves the list only afterwards.
            base.ClearContainerForItemOverride(element, item);
            _internalindexofcontent.Remove(element as TimeItemLinkItem);
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // A TimeItemLinkItem placed directly in Items serves as its own container.
            return item is TimeItemLinkItem;
        }

        internal TimeItemLinkItem GetTimeItemLinkItemFromObject(object o)
        {
            // Linear search that compares Link by reference; returns null when no prepared
            // container shows that object.
            foreach (TimeItemLinkItem t in _internalindexofcontent)
            {
                if (t.Link == o)
                    return t;
            }
            return null;
        }

        internal void HandleClickOnTimeItemLink(TimeItemLinkItem timeItemLinkItem, bool clickOnStartPart, bool clickOnStopPart)
        {
            _mbDown = true;
            _mouseHasBeenMoveWhenHeld = false;

            if (timeItemLinkItem != null)
            {
                // Focus moves to the clicked link first, because GetGanttRowForMoveState reads the
                // row from the focused link's start item.
                OwningGanttRef.FocusedTimeItemLink = timeItemLinkItem.TimeItemLink;
            }
            CaptureMouse();
            _ganttRowForMoveState = GetGanttRowForMoveState();
            // The start end wins when both flags are set; with neither flag, MoveState is left
            // unchanged.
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
            else
                return null;
        }
        internal void UpdateTimeItemLinkTargetRectsBasedOnMoveState(TimeItemLinkItem timeItemLinkItem, ref Rect startrect, ref Rect stoprect)
        {
            if (timeItemLinkItem != null && timeItemLinkItem.StartTimeItem != null && timeItemLinkItem.StartTimeItem.GanttRow != null)
            {
                // Until the pointer has moved while held, both rects keep their values. After
                // that, the dragged end collapses to a zero-size rect at the pointer: the start
                // end for start reassign, and the stop end for stop reassign and link creation.
                // For example, a pointer at (120, 40) gives Rect(120, 40, 0, 0).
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
                // If link focus is lost during a drag, the held state is dropped and later moves
                // do nothing.
                if (OwningGanttRef != null && OwningGanttRef.FocusedTimeItemLink != null)
                {
                    if (_ganttRowForMoveState != null && OwningGanttRef.FocusedTimeItemLink.TimeItemLinkItem != null)
                    {
                        if (_ganttRowForMoveState.MoveState == MoveState.linkStartReassign || _ganttRowForMoveState.MoveState == MoveState.linkStopReassign || _ganttRowForMoveState.MoveState == MoveState.linkCreate)
                        {
                            _mouseHasBeenMoveWhenHeld = true;
                            // The pointer is stored before TryToUpdate runs, so the refresh can
                            // use the new position.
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
            // Only the two reassign states connect on release; a linkCreate drag skips this block
            // and gets only the general reset below.
            if (_ganttRowForMoveState != null && (_ganttRowForMoveState.MoveState == MoveState.linkStartReassign || _ganttRowForMoveState.MoveState == MoveState.linkStopReassign))
            {
                // The focused link or its container may be gone by now; the row state is reset anyway.
                TimeItemLinkItem tilink = OwningGanttRef.FocusedTimeItemLink != null ? OwningGanttRef.FocusedTimeItemLink.TimeItemLinkItem : null;
                // A click with no movement only resets the state. Otherwise the temporary drawing
                // is cleared and the link is handed, with the move state, to HandleLinkConnect for
                // the time item under the last pointer position.
                if (_mouseHasBeenMoveWhenHeld && tilink != null)
                {
                    tilink.TimeItemLink.DrawCanvas.Children.Clear();
                    TimeItem onti = OwningGanttRef.TimeFromPoint(_movePosForLinkReAssign);
                    if (onti != null)
                    {
                        OwningGanttRef.HandleLinkConnect(tilink.TimeItemLink, onti, _ganttRowForMoveState.MoveState);
                    }
                }
                // The state is reset before Update, so the refresh no longer sees a reassign
                // state.
                _ganttRowForMoveState.MoveState = MoveState.none;
                if (tilink != null) tilink.Update();
            }
            // These resets run on every button up, even when no drag was active.
            _mbDown = false;
            _movePosForLinkReAssign = new Point();
            _ganttRowForMoveState = null;
        }
        internal void TimeItemLinks_MouseMove(object sender, MouseEventArgs e)
        {
            GenericMove(e.GetPosition(this));
        }
        internal void TimeItemLinks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GenericUp();
            // Releases the capture taken in HandleClickOnTimeItemLink, after the drag state has
            // been reset.
            ReleaseMouseCapture();
        }
        internal void InvalidateFocus(TimeItemLink focusedTimeItemLink)
        {
            // Only the focused link's container is invalidated, using the same call that
            // InvalidateAllLinks makes on every container.
            if (focusedTimeItemLink != null && focusedTimeItemLink.TimeItemLinkItem != null)
                focusedTimeItemLink.TimeItemLinkItem.TimeItemMoved_Invalidate();
        }
    }
    public class TimeItemLinkCanvas : Canvas
    {
    }
}
