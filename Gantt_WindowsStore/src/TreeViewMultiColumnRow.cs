/*
 * Grid for one tree row whose columns are sized by a shared MultiColumnCoordinator. The row is
 * registered with its coordinator when the property is set and again on each load, and
 * unregistered when it unloads or the coordinator is replaced. LevelReduce tells the coordinator
 * how far this row is indented.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MelriLia.GTP
{
   public class TreeViewMultiColumnRow : Grid
   {
      public TreeViewMultiColumnRow()
      {
         Loaded += TreeViewMultiColumnRow_Loaded;
         Unloaded += TreeViewMultiColumnRow_Unloaded;
      }

      /// <summary>
      /// Registering both here and in the property callback does no harm, because Reg ignores a row
      /// that is already in the list.
      /// </summary>
      private void TreeViewMultiColumnRow_Loaded(object sender, RoutedEventArgs e)
      {
         if (this.MultiColumnCoordinator != null)
            this.MultiColumnCoordinator.Reg(this);
      }

      private void TreeViewMultiColumnRow_Unloaded(object sender, RoutedEventArgs e)
      {
         // The coordinator itself stays set, so Loaded registers the row again.
         if (this.MultiColumnCoordinator != null)
            this.MultiColumnCoordinator.UnReg(this);
      }

      private double _levelReduce;
      /// <summary>
      /// Read by the coordinator to shrink the first column, the clip and the row width; a change
      /// takes effect only at the next UpdateSize.
      /// </summary>
      public double LevelReduce
      {
         get { return _levelReduce; }
         set { _levelReduce = value; }
      }

      public MultiColumnCoordinator MultiColumnCoordinator
      {
         get { return (MultiColumnCoordinator)GetValue(MultiColumnCoordinatorProperty); }
         set { SetValue(MultiColumnCoordinatorProperty, value); }
      }

      public static readonly DependencyProperty MultiColumnCoordinatorProperty = DependencyProperty.Register("MultiColumnCoordinator", typeof(MultiColumnCoordinator), typeof(TreeViewMultiColumnRow), new PropertyMetadata(null,
      new PropertyChangedCallback(MultiColumnCoordinatorChanged)));

      /// <summary>
      /// Moves the row from the old coordinator to the new one as soon as the property changes,
      /// whether or not the row is currently loaded.
      /// </summary>
      private static void MultiColumnCoordinatorChanged(DependencyObject ASender, DependencyPropertyChangedEventArgs AArgs)
      {
         if (AArgs.OldValue != AArgs.NewValue)
         {
            if (AArgs.OldValue != null)
            {
               (AArgs.OldValue as MultiColumnCoordinator).UnReg(ASender as TreeViewMultiColumnRow);

            }
            if (AArgs.NewValue != null)
            {
               (AArgs.NewValue as MultiColumnCoordinator).Reg(ASender as TreeViewMultiColumnRow);
            }
         }
      }
   }
}
