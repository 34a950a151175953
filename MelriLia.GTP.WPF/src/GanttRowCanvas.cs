/*
 * A transparent canvas that forwards its mouse events to the GanttRow it sits in. The row is
 * either given directly with FastInitGanttRow or found on first access by walking up the visual
 * tree, then cached. A left-button press first reports the row to its owning Gantt reference's
 * SelectionChanged, then forwards the press. Events are dropped while no GanttRow is found.
 */
using System.Windows.Controls;
using System.Windows;

namespace MelriLia.GTP
{
    public class GanttRowCanvas : Canvas
    {
        private GanttRow _ganttRow;

        public GanttRow GanttRow
        {
            get
            {
                EnsureGanttRowConnection();
                return this._ganttRow;
            }
        }

        internal void FastInitGanttRow(GanttRow ganttRow)
        {
            this._ganttRow = ganttRow;
        }

        /// <summary>
        /// Stops at the nearest GanttRow ancestor. If there is none, the field stays null and the
        /// walk repeats on the next access.
        /// </summary>
        private void EnsureGanttRowConnection()
        {
            if (this._ganttRow == null)
            {
                DependencyObject o = System.Windows.Media.VisualTreeHelper.GetParent(this);
                while ((o != null) && (this._ganttRow == null))
                {
                    if (o is GanttRow) this._ganttRow = o as GanttRow;
                    o = System.Windows.Media.VisualTreeHelper.GetParent(o);
                }
            }
        }

        public GanttRowCanvas()
            : base()
        {
            this.IsHitTestVisible = true;
            // A transparent brush, unlike a null background, makes the empty area hit-testable, so
            // mouse events fire over the whole canvas.
            this.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(GanttRowCanvas_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(GanttRowCanvas_MouseLeftButtonUp);
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(GanttRowCanvas_MouseEnter);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(GanttRowCanvas_MouseLeave);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(GanttRowCanvas_MouseMove);
        }

        /// <summary>
        /// The handlers are virtual so a derived canvas can change or extend the forwarding.
        /// </summary>
        protected virtual void GanttRowCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.GanttRow != null) this.GanttRow.ChanneledMouseMove(e);
        }

        protected virtual void GanttRowCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.GanttRow != null) this.GanttRow.ChanneledMouseLeave(e);
        }

        protected virtual void GanttRowCanvas_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.GanttRow != null) this.GanttRow.ChanneledMouseEnter(e);
        }

        protected virtual void GanttRowCanvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.GanttRow != null) this.GanttRow.ChanneledMouseLeftButtonUp(e);
        }

        protected virtual void GanttRowCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Leaves the routed event unhandled so it keeps bubbling to the elements above.
            e.Handled = false;

            if (this.GanttRow != null) if (this.GanttRow.OwningGanttRef != null)
                {
                    // Selection is reported before the press is forwarded, so the row is already
                    // selected when it handles the press.
                    this.GanttRow.OwningGanttRef.SelectionChanged(this.GanttRow, null);
                }
            if (this.GanttRow != null) this.GanttRow.ChanneledMouseLeftButtonDown(e);
        }
    }
}
