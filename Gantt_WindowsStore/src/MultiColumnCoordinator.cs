/*
 * Keeps column widths and clipping consistent across a set of tree rows. Rows add and remove
 * themselves through Reg and UnReg, and UpdateSize then pushes one width per column index to every
 * registered row. Each row's indent, LevelReduce, is subtracted from its first column and from its
 * clip and width, so nested rows still line up at the right edge set by MaxWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MelriLia.GTP
{
   public class MultiColumnCoordinator
   {
      private List<TreeViewMultiColumnRow> _TreeViewMultiColumnRowList = new List<TreeViewMultiColumnRow>();

      internal void UnReg(TreeViewMultiColumnRow treeViewMultiColumnRow)
      {
         if (_TreeViewMultiColumnRowList.IndexOf(treeViewMultiColumnRow) != -1)
            _TreeViewMultiColumnRowList.Remove(treeViewMultiColumnRow);
      }

      internal void Reg(TreeViewMultiColumnRow treeViewMultiColumnRow)
      {
         // The IndexOf check keeps each row in the list once, so repeated registration from
         // loading and from property changes adds no duplicates.
         if (_TreeViewMultiColumnRowList.IndexOf(treeViewMultiColumnRow) == -1)
            _TreeViewMultiColumnRowList.Add(treeViewMultiColumnRow);
      }

      /// <summary>
      /// Widths are applied by column index: a row with fewer columns ignores the extra widths, and
      /// columns beyond the array keep their current width.
      /// </summary>
      public void UpdateSize(double[] columnwidths) 
      {
         int j = 0;
         foreach (double width in columnwidths)
         {
            foreach (TreeViewMultiColumnRow currow in _TreeViewMultiColumnRowList)
            {
               if (currow.ColumnDefinitions.Count > j)
               {
                  double levelOffset = 0;
                  // Only the first column absorbs the row's indent: width 100 with LevelReduce 20
                  // gives 80, and the result never drops below 1.
                  if (j==0)
                     levelOffset = currow.LevelReduce;
                  currow.ColumnDefinitions[j].Width = new GridLength(Math.Max(1,width - levelOffset));
               }
            }
            j++;
         }
         foreach (TreeViewMultiColumnRow currow in _TreeViewMultiColumnRowList)
         {
            RectangleGeometry recGeo = new RectangleGeometry() { Rect = new Windows.Foundation.Rect(0, 0, Math.Max(1, MaxWidth - currow.LevelReduce), currow.ActualHeight) };
            if (currow.Clip != null)
            {
               RectangleGeometry recGeooriginal = currow.Clip;
               // When the existing clip already has this size the row is skipped entirely,
               // including the width update below.
               if (recGeooriginal.Rect.Width == recGeo.Rect.Width && recGeooriginal.Rect.Height == recGeo.Rect.Height)
               {
                  continue;
               }
            }

            currow.Clip = recGeo;
            // The row is two less than its clip: MaxWidth 500 and LevelReduce 20 give a clip of
            // 480 and a width of 478.
            double dblWidth = Math.Max(1,MaxWidth - currow.LevelReduce - 2);
            if (currow.Width != dblWidth)
               currow.Width = dblWidth;
         }
      }

      private double _maxwidth;

      /// <summary>
      /// Set this before UpdateSize; while it is 0, every clip and row width falls to the minimum
      /// of 1.
      /// </summary>
      public double MaxWidth
      {
         get { return _maxwidth; }
         set { _maxwidth = value; }
      }



   }
}
