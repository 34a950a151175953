/*
 * Forwards mouse input from a transparent canvas to the GanttRow that contains it. The row is
 * either handed in through FastInitGanttRow or found the first time the GanttRow property is read,
 * by walking up the visual tree, and is then cached. Each mouse handler passes its event on
 * through the row's Channeled methods. A left-button press first reports the row to the owning
 * Gantt's SelectionChanged and only then forwards the press.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelriLia.GTP
{
  public class GanttRowCanvas : Canvas
  {
    /// <summary>
    /// Cached owning row. It stays null until it is injected or found, and once set the tree walk
    /// is not repeated, so moving the canvas to another parent keeps the old row.
    /// </summary>
    private GanttRow _ganttRow;

    public GanttRow GanttRow
    {
      get
      {
        EnsureGanttRowConnection();
        return _ganttRow;
      }
    }

    /// <summary>
    /// Lets the creator set the row directly, so the visual-tree search is never needed.
    /// </summary>
    internal void FastInitGanttRow(GanttRow ganttRow)
    {
      _ganttRow = ganttRow;
    }

    /// <summary>
    /// Climbs parents from the canvas upward and stops at the first GanttRow. If none is found, for
    /// example before the canvas is in the tree, the field stays null and the next read searches
    /// again.
    /// </summary>
    private void EnsureGanttRowConnection()
    {
      if (_ganttRow == null)
      {
        DependencyObject parentObject = VisualTreeHelper.GetParent(this);
        while (parentObject != null && _ganttRow == null)
        {
          if (parentObject is GanttRow)
          {
            _ganttRow = parentObject as GanttRow;
          }

          parentObject = VisualTreeHelper.GetParent(parentObject);
        }
      }
    }

    public GanttRowCanvas()
    {
      IsHitTestVisible = true;
      // A transparent brush, unlike a null background, lets the empty parts of the canvas receive
      // mouse events.
      Background = new SolidColorBrush(Colors.Transparent);

      MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(GanttRowCanvas_MouseLeftButtonDown);
      MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(GanttRowCanvas_MouseLeftButtonUp);
      MouseEnter += new System.Windows.Input.MouseEventHandler(GanttRowCanvas_MouseEnter);
      MouseLeave += new System.Windows.Input.MouseEventHandler(GanttRowCanvas_MouseLeave);
      MouseMove += new System.Windows.Input.MouseEventHandler(GanttRowCanvas_MouseMove);
    }

    /// <summary>
    /// Every handler reads GanttRow, so the first mouse event can trigger the parent search, and
    /// events that arrive while no row is found are dropped.
    /// </summary>
    protected virtual void GanttRowCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (GanttRow != null) GanttRow.ChanneledMouseMove(e);
    }

    protected virtual void GanttRowCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (GanttRow != null) GanttRow.ChanneledMouseLeave(e);
    }

    protected virtual void GanttRowCanvas_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (GanttRow != null) GanttRow.ChanneledMouseEnter(e);
    }

    protected virtual void GanttRowCanvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (GanttRow != null) GanttRow.ChanneledMouseLeftButtonUp(e);
    }

    protected virtual void GanttRowCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Leaves the press unhandled so it keeps routing to parent elements.
      e.Handled = false;
      // The owner is told about the selection before the row handles the press itself.
      if (GanttRow != null && GanttRow.OwningGanttRef != null)
      {
        GanttRow.OwningGanttRef.SelectionChanged(GanttRow, null);
      }

      if (GanttRow != null) GanttRow.ChanneledMouseLeftButtonDown(e);
    }
  }
}
