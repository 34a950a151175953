/*
 * Builds a demo from one generated data model: its root nodes fill a tree view, and its relations
 * become the Gantt chart's time item links. Event handlers then decorate the chart. The foreground
 * and background layers each get a marker placed through the date scaler. A tagged time item is
 * redrawn as a custom polygon. Layout and height changes are passed on to shared column widths and
 * row grids.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DemoDataModelForGTPNET_SL_WPF;
using Microsoft.Windows.Controls;
using MelriLia.GTP;
using System.Windows.Shapes;

namespace SLDev1
{
    public partial class SampleUsingToolkitTreeview : UserControl
    {
        DemoDataModelForGTPNET _demoDataModelForGTPNET;

        public SampleUsingToolkitTreeview()
        {
            InitializeComponent();

            _demoDataModelForGTPNET = new DemoDataModelForGTPNET();
            _demoDataModelForGTPNET.InitDemoData(20, 10, 8, 8);

            treeview1.ItemsSource = _demoDataModelForGTPNET.RootNodes;
            gantt1.TimeItemLinksItemsSource = _demoDataModelForGTPNET.Relations;
            // The visible range is ten days from the scaler's current start time.
            datescaler1.StopTime = datescaler1.StartTime.AddDays(10);

            gantt1.OnDrawBackground += new EventHandler<GanttUserDrawArgs>(gantt1_OnDrawBackground);
            gantt1.OnDrawForeground += new EventHandler<GanttUserDrawArgs>(gantt1_OnDrawForeground);
        }

        void gantt1_OnDrawForeground(object sender, GanttUserDrawArgs e)
        {
            // The layer is cleared on every draw so repeated redraws do not stack copies of the
            // marker.
            e.Canvas.Children.Clear();

            Canvas canvas = new Canvas();
            e.Canvas.Children.Add(canvas);
            // The left edge is recomputed on each draw from the current time, converted to pixels
            // by the date scaler. The top edge is fixed.
            Canvas.SetLeft(canvas, gantt1.DateScaler.TimeToPixel(DateTime.Now));
            Canvas.SetTop(canvas, 440);

            Ellipse ellipse = new Ellipse();
            canvas.Children.Add(ellipse);
            ellipse.Stroke = new SolidColorBrush(Colors.Blue);
            ellipse.StrokeThickness = 3;
            ellipse.Width = 100;
            ellipse.Height = 20;

            TextBlock textblock = new TextBlock();
            canvas.Children.Add(textblock);
            textblock.Text = "Easily add your own time dependant stuff\n in the foreground";
        }

        void gantt1_OnDrawBackground(object sender, GanttUserDrawArgs e)
        {
            e.Canvas.Children.Clear();

            Canvas canvas= new Canvas();
            e.Canvas.Children.Add(canvas);
            // Placed three days after now and 15 pixels lower than the foreground marker.
            Canvas.SetLeft(canvas, gantt1.DateScaler.TimeToPixel(DateTime.Now.AddDays(3)));
            Canvas.SetTop(canvas, 455);

            Ellipse ellipse = new Ellipse();
            canvas.Children.Add(ellipse);
            ellipse.Stroke = new SolidColorBrush(Colors.Green);
            ellipse.StrokeThickness = 3;
            ellipse.Width = 100;
            ellipse.Height = 20;

            TextBlock textblock = new TextBlock();
            canvas.Children.Add(textblock);
            textblock.Text = "Easily add your own time dependant stuff\nin the background";
        }

        private void Span_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as Canvas).Children.Clear();

            // The canvas is emptied first, then refilled with a black bar 30 pixels high and as
            // wide as the new size, so the bar follows every resize.
            var r = new Rectangle();
            r.Width = e.NewSize.Width;
            r.Height = 30;
            r.Fill = new SolidColorBrush(Colors.Black);
            (sender as Canvas).Children.Add(r);
        }

        private void GanttRow_OnUserDrawTimeItem(object sender, NotifyTimeItem e)
        {
            // Only a time item whose Tag is a string equal to "TheSpan" is redrawn; all others
            // keep their default look.
            if (e.TimeItem.Tag is string && ((string)e.TimeItem.Tag).CompareTo("TheSpan")==0)
            {
                e.TimeItem.Children.Clear();

                // Traced for a width of 100, the outline runs (0,0), (100,0), (100,10), (90,20),
                // (80,10), (20,10), (10,20), (0,10). That makes a bar 10 high whose two ends drop
                // into points 20 deep.
                var polygon = new Polygon();
                polygon.Points.Add(new Point(0, 0));
                polygon.Points.Add(new Point(e.TimeItem.Width,0));
                polygon.Points.Add(new Point(e.TimeItem.Width,10));
                polygon.Points.Add(new Point(e.TimeItem.Width-10,20));
                polygon.Points.Add(new Point(e.TimeItem.Width-20,10));
                polygon.Points.Add(new Point(20, 10));
                polygon.Points.Add(new Point(10, 20));
                polygon.Points.Add(new Point(0, 10));

                polygon.Stroke = new SolidColorBrush(Colors.Red);
                polygon.StrokeThickness = 1;
                
                polygon.Fill = new SolidColorBrush(Colors.Black);
                e.TimeItem.Children.Add(polygon);
            }
        }

        private void datagrid1_LayoutUpdated(object sender, EventArgs e)
        {
            MultiColumnCoordinator muc = this.Resources["MCC"] as MultiColumnCoordinator;
            if (muc != null)
            {
                // Each column's Width.Value is copied in order. The coordinator's cap is the
                // Gantt's first column width less 10, so 300 gives 290, before the widths are
                // passed on.
                double[] columnWidth = new double[datagrid1.Columns.Count];
                for (int i = 0; i < datagrid1.Columns.Count; i++)
                    columnWidth[i] = datagrid1.Columns[i].Width.Value;
                muc.MaxWidth = gantt1.ColumnDefinitions[0].ActualWidth-10;
                muc.UpdateSize(columnWidth);
            }
        }

        /// <summary>
        /// Applies the new minimum height to the Grid two levels above the row, reached through the
        /// row's parent Canvas.
        /// </summary>
        private void GanttRow_OnGanttRowMinHeightChange(object sender, OnGanttRowMinHeightChangeArgs e)
        {
            ((e.GanttRow.Parent as Canvas).Parent as Grid).MinHeight = e.NewHeight;
        }

    }
}
