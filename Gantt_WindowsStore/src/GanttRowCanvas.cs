/*
 * Canvas that serves as a Gantt row's surface and reports presses on it as a selection of its
 * owning GanttRow. The row link is either set directly through FastInitGanttRow or found lazily by
 * the GanttRow getter.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;

namespace MelriLia.GTP
{
   public class GanttRowCanvas:Windows.UI.Xaml.Controls.Canvas
   {
      private GanttRow _ganttRow;

      public GanttRowCanvas()
      {
         // A background makes presses on the row's empty area reach the handler.
         Background = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Colors.Transparent);
         PointerPressed += GanttRowCanvas_PointerPressed;
      }

      public GanttRow GanttRow
      {
         get
         {
            EnsureGanttRowConnection();
            return _ganttRow;
         }
      }
      internal void FastInitGanttRow(GanttRow ganttRow)
      {
         _ganttRow = ganttRow;
      }
      private void EnsureGanttRowConnection()
      {
         if (_ganttRow == null)
         {
            // Walks up from the nearest parent and stops at the first GanttRow; if none is found
            // the field stays null and the next get searches again.
            for(DependencyObject v = Windows.UI.Xaml.Media.VisualTreeHelper.GetParent(this); v!= null && _ganttRow == null; v = Windows.UI.Xaml.Media.VisualTreeHelper.GetParent(v))
            {
               if (v is GanttRow)
               {
                  _ganttRow = v as GanttRow;
               }
            }
         }
      }

      private void GanttRowCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
      { 
         // Reads the field, not the property, so no tree search runs here; a press before the row
         // is linked is ignored.
         if (_ganttRow != null && _ganttRow.OwningGanttRef != null)
         {
            _ganttRow.OwningGanttRef.SelectionChanged(_ganttRow, null);
         }
      }
    }
}
