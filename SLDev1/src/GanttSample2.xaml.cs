using System;
using System.Linq;
using System.Windows.Controls;
using DemoDataModelForGTPNET_SL_WPF;

namespace SLDev1
{
    /// <summary>
    /// A chart over the demo data: every root row and sub row as one row of a plain list, with the
    /// demo links between the bars.
    /// </summary>
    public partial class GanttSample2 : UserControl
    {
        DemoDataModelForGTPNET _demoDataModelForGTPNET;

        public GanttSample2()
        {
            InitializeComponent();

            _demoDataModelForGTPNET = new DemoDataModelForGTPNET();
            _demoDataModelForGTPNET.InitDemoData(5, 4, 5, 10);

            rows.ItemsSource = _demoDataModelForGTPNET.RootNodes.SelectMany(root => new[] { root }.Concat(root.SubNodes)).ToList();
            gantt1.TimeItemLinksItemsSource = _demoDataModelForGTPNET.Relations;
            datescaler1.StopTime = datescaler1.StartTime.AddDays(21);
        }
    }
}
