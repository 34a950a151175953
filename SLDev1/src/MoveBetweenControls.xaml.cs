using System;
using System.Windows.Controls;
using DemoDataModelForGTPNET_SL_WPF;
using MelriLia.GTP;

namespace SLDev1
{
    /// <summary>
    /// Two charts: a bar dropped outside its own chart moves, data and all, to the row of the
    /// other chart that lies under it.
    /// </summary>
    public partial class MoveBetweenControls : UserControl
    {
        public MoveBetweenControls()
        {
            InitializeComponent();

            upperChart.gantt1.OnTimeItemExternalDrop += gantt_OnTimeItemExternalDrop;
            lowerChart.gantt1.OnTimeItemExternalDrop += gantt_OnTimeItemExternalDrop;
        }

        private void gantt_OnTimeItemExternalDrop(object sender, ExternalDropArgs e)
        {
            Gantt other = sender == upperChart.gantt1 ? lowerChart.gantt1 : upperChart.gantt1;
            GanttRow newRow = other.FindRowForTimeItem(e.TimeItem);
            TimeItemData data = e.TimeItem.DataContext as TimeItemData;
            TreeNodeData oldNode = e.OldRow.DataContext as TreeNodeData;
            TreeNodeData newNode = newRow == null ? null : newRow.DataContext as TreeNodeData;
            // Dropped beside the other chart's rows: the bar goes back to where it was.
            if (data == null || oldNode == null || newNode == null)
            {
                e.RevertMoveInTime = true;
                return;
            }

            oldNode.TimeItemData.Remove(data);
            TimeItemData moved = new TimeItemData(newNode);
            moved.Start = data.Start;
            moved.Stop = data.Stop;
            moved.Progress = data.Progress;
            moved.Text = data.Text;
        }
    }
}
