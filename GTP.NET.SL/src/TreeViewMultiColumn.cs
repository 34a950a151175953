/*
 * Keeps the column widths of many grid rows in step. Each TreeViewMultiColumnRow registers with
 * the MultiColumnCoordinator set on it, both when the property changes and when the row loads. It
 * unregisters when it unloads or gets another coordinator. UpdateSize pushes one set of column
 * widths to every registered row, shrinking the first column by the row's LevelReduce. It then
 * clips and sizes each row to MaxWidth minus that same reduction, so MaxWidth should be set first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelriLia.GTP
{
  public class MultiColumnCoordinator
  {
    private double _maxwidth;

    /// <summary>
    /// Reg and UnReg check membership, so a row is listed at most once even though the property
    /// callback and Loaded both register it.
    /// </summary>
    private List<TreeViewMultiColumnRow> _TreeViewMultiColumnRowList = new List<TreeViewMultiColumnRow>();

    internal void UnReg(TreeViewMultiColumnRow treeViewMultiColumnRow)
    {
      if (!(_TreeViewMultiColumnRowList.IndexOf(treeViewMultiColumnRow) == -1)) _TreeViewMultiColumnRowList.Remove(treeViewMultiColumnRow);
    }

    internal void Reg(TreeViewMultiColumnRow treeViewMultiColumnRow)
    {
      if (_TreeViewMultiColumnRowList.IndexOf(treeViewMultiColumnRow) == -1) _TreeViewMultiColumnRowList.Add(treeViewMultiColumnRow);
    }

    /// <summary>
    /// Column i gets its width only in rows with more than i column definitions; extra widths are
    /// ignored. Example: widths {120, 80} with LevelReduce 20 give 100 px and 80 px. Results below
    /// 1 are raised to 1.
    /// </summary>
    public void UpdateSize(double[] columnwidths)
    {
      int i = 0;
      foreach(double width in columnwidths)
      {
        foreach(TreeViewMultiColumnRow tmcr in _TreeViewMultiColumnRowList)
        {
          if (tmcr.ColumnDefinitions.Count > i)
          {
            double levelOffset = 0;
            if (i == 0) levelOffset = tmcr.LevelReduce;
            tmcr.ColumnDefinitions[i].Width = new System.Windows.GridLength(Math.Max(1,width - levelOffset), System.Windows.GridUnitType.Pixel);
          }
        }
        i++;
      }

      // Example: MaxWidth 300 and LevelReduce 20 give a clip 280 wide and the row's current
      // ActualHeight tall, with row Width 278.
      foreach (TreeViewMultiColumnRow tmcr in _TreeViewMultiColumnRowList)
      {
        var rg = new System.Windows.Media.RectangleGeometry();
        rg.Rect = new System.Windows.Rect(0, 0, Math.Max(1, MaxWidth - tmcr.LevelReduce), tmcr.ActualHeight);
        if (tmcr.Clip is System.Windows.Media.RectangleGeometry)
        {
          System.Windows.Media.RectangleGeometry rgo = tmcr.Clip as System.Windows.Media.RectangleGeometry;
          // A row whose clip already has this size is skipped entirely, including the Width update
          // below.
          if (rgo.Rect.Width == rg.Rect.Width && rgo.Rect.Height ==
              rg.Rect.Height)
          {
            continue;
          }
        }

        tmcr.Clip = rg;
        // Width stays 2 px narrower than the clip and is assigned only when it differs.
        double d = Math.Max(1, MaxWidth - tmcr.LevelReduce - 2);
        if (!(tmcr.Width == d)) tmcr.Width = d;
      }
    }

    /// <summary>
    /// It is 0 until set, so with LevelReduce zero or more every clip and row width falls to the 1
    /// px minimum.
    /// </summary>
    public double MaxWidth
    {
      get { return _maxwidth; }
      set { _maxwidth = value; }
    }
  }

  public class TreeViewMultiColumnRow : Grid
  {
    public TreeViewMultiColumnRow()
    {
      Unloaded += TreeViewMultiColumnRow_Unloaded;
      Loaded += TreeViewMultiColumnRow_Loaded;
    }

    private void TreeViewMultiColumnRow_Loaded(object sender, RoutedEventArgs e)
    {
      if (MultiColumnCoordinator != null) MultiColumnCoordinator.Reg(this);
    }

    private void TreeViewMultiColumnRow_Unloaded(object sender, RoutedEventArgs e)
    {
      // The coordinator itself stays set, so Loaded registers the row again.
      if (MultiColumnCoordinator != null) MultiColumnCoordinator.UnReg(this);
    }

    /// <summary>
    /// Subtracted from the first column and from the clip and row width. A change takes effect only
    /// on the next UpdateSize.
    /// </summary>
    private double _levelReduce;

    public double LevelReduce
    {
      set
      {
        _levelReduce = value;
      }
      get
      {
        return _levelReduce;
      }
    }

    public MultiColumnCoordinator MultiColumnCoordinator
    {
      get { return (MultiColumnCoordinator)GetValue(MultiColumnCoordinatorProperty); }
      set { SetValue(MultiColumnCoordinatorProperty, value); }
    }

    public static readonly DependencyProperty MultiColumnCoordinatorProperty = DependencyProperty.Register("MultiColumnCoordinator", typeof(MultiColumnCoordinator), typeof(TreeViewMultiColumnRow), new PropertyMetadata(null, new PropertyChangedCallback(MultiColumnCoordinatorChanged)));

    /// <summary>
    /// Moves the row from the old coordinator's list to the new one; setting null only unregisters.
    /// The values are compared by reference.
    /// </summary>
    private static void MultiColumnCoordinatorChanged(DependencyObject ASender, DependencyPropertyChangedEventArgs AArgs)
    {
      if (!(AArgs.OldValue == AArgs.NewValue))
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
