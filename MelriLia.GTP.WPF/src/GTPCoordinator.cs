/*
 * Keeps the column widths of many grid rows in step. Each TreeViewMultiColumnRow registers with a
 * shared MultiColumnCoordinator when it loads or when its coordinator property is set, and
 * unregisters when it unloads or the property changes. UpdateSize pushes one list of widths to
 * every registered row, narrowing the first column by the row's LevelReduce. It then clips and
 * sizes each row to MaxWidth less that inset. MaxWidth is read inside UpdateSize, so it has to be
 * set first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace MelriLia.GTP
{
    public class MultiColumnCoordinator
    {
        private double _maxwidth;
        /// <summary>
        /// Holds each row at most once, because Reg and UnReg both check IndexOf before changing
        /// the list.
        /// </summary>
        private List<TreeViewMultiColumnRow> _TreeViewMultiColumnRowList = new List<TreeViewMultiColumnRow>();

        internal void UnReg(TreeViewMultiColumnRow treeViewMultiColumnRow)
        {
            if (_TreeViewMultiColumnRowList.IndexOf(treeViewMultiColumnRow) != -1)
                _TreeViewMultiColumnRowList.Remove(treeViewMultiColumnRow);
        }

        internal void Reg(TreeViewMultiColumnRow treeViewMultiColumnRow)
        {
            if (_TreeViewMultiColumnRowList.IndexOf(treeViewMultiColumnRow) == -1)
                _TreeViewMultiColumnRowList.Add(treeViewMultiColumnRow);
        }

        /// <summary>
        /// Column i of every row gets widths[i], and column 0 loses LevelReduce. For example,
        /// widths [200, 80] with LevelReduce 30 give 170 and 80. Rows with fewer columns ignore the
        /// extra widths, and extra columns keep their old width.
        /// </summary>
        public void UpdateSize(double[] columnwidths)
        {
            int iatcolumn = 0;

            foreach (double w in columnwidths)
            {
                foreach (TreeViewMultiColumnRow r in _TreeViewMultiColumnRowList)
                {
                    if (r.ColumnDefinitions.Count > iatcolumn)
                    {
                        double levelInset = 0;
                        if (iatcolumn == 0)
                            levelInset = r.LevelReduce;

                        // Math.Max keeps each width at least one, even when LevelReduce is as
                        // large as the given width.
                        r.ColumnDefinitions[iatcolumn].Width = new GridLength(Math.Max(1, w - levelInset));
                    }
                }

                iatcolumn++;
            }

            foreach (TreeViewMultiColumnRow r in _TreeViewMultiColumnRowList)
            {
                // For example, MaxWidth 500 and LevelReduce 30 give a clip 470 wide at the row's
                // ActualHeight, and a row Width of 468.
                RectangleGeometry myRectangleGeometry = new RectangleGeometry()
                {
                    Rect = new Rect(0, 0, Math.Max(1, this.MaxWidth - r.LevelReduce), r.ActualHeight)
                };

                // A row whose clip already has the same width and height is skipped entirely,
                // including its Width update, so no new geometry is set on repeat calls.
                if (r.Clip is RectangleGeometry)
                {
                    RectangleGeometry rg = r.Clip as RectangleGeometry;
                    if (rg.Rect.Width == myRectangleGeometry.Rect.Width)
                    {
                        if (rg.Rect.Height == myRectangleGeometry.Rect.Height)
                        {
                            continue;
                        }
                    }
                }

                r.Clip = myRectangleGeometry;
                // Width stays two less than the clip width, with one as the floor.
                double wanted = Math.Max(1, this.MaxWidth - r.LevelReduce - 2);

                if (r.Width != wanted)
                    r.Width = wanted;
            }
        }

        public double MaxWidth
        {
            get
            {
                return _maxwidth;
            }
            set
            {
                _maxwidth = value;
            }
        }
    }

    public class TreeViewMultiColumnRow : System.Windows.Controls.Grid
    {
        private double _levelReduce;

        public TreeViewMultiColumnRow()
        {
            this.Unloaded += new RoutedEventHandler(TreeViewMultiColumnRow_Unloaded);
            this.Loaded += new RoutedEventHandler(TreeViewMultiColumnRow_Loaded);
        }

        private void TreeViewMultiColumnRow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.MultiColumnCoordinator != null)
                this.MultiColumnCoordinator.Reg(this);
        }

        void TreeViewMultiColumnRow_Unloaded(object sender, RoutedEventArgs e)
        {
            // The coordinator itself stays set, so Loaded registers the row again.
            if (this.MultiColumnCoordinator != null)
                this.MultiColumnCoordinator.UnReg(this);
        }

        /// <summary>
        /// A plain field with no change notification, so a new value only takes effect at the next
        /// UpdateSize.
        /// </summary>
        public double LevelReduce
        {
            get => _levelReduce;
            set => _levelReduce = value;
        }

        // Using a DependencyProperty as the backing store for MultiColumnCoordinator.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MultiColumnCoordinatorProperty =
            DependencyProperty.Register("MultiColumnCoordinator", typeof(MultiColumnCoordinator), typeof(TreeViewMultiColumnRow), new PropertyMetadata(null, MultiColumnCoordinatorChanged));

        public MultiColumnCoordinator MultiColumnCoordinator
        {
            get
            {
                return (MultiColumnCoordinator)GetValue(MultiColumnCoordinatorProperty);
            }
            set
            {
                SetValue(MultiColumnCoordinatorProperty, value);
            }
        }

        /// <summary>
        /// Moves the row from the old coordinator's list to the new one. Registering again from
        /// Loaded does no harm, since Reg ignores duplicates.
        /// </summary>
        static void MultiColumnCoordinatorChanged(DependencyObject ASender, DependencyPropertyChangedEventArgs AArgs)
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
