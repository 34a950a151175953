/*
 * Builds a random demo data set of tree rows and time items, plus random links between those
 * items. InitDemoData fills RootNodes with root rows, each holding sub rows that own the time
 * items, and fills Relations with pairs of item Ids. Both are ObservableCollections, so bound
 * views get change notifications as items are added. Neither collection is cleared, so calling
 * InitDemoData again appends to the existing data. The local list of all time items exists only so
 * that links can be drawn from the whole set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DemoDataModelForGTPNET_SL_WPF
{
    public class DemoDataModelForGTPNET
    {
        private ObservableCollection<TreeNodeData> _rootTreeNodeslist=new ObservableCollection<TreeNodeData>();
        public ObservableCollection<TreeNodeData> RootNodes
        {
            get
            {
                return _rootTreeNodeslist;
            }
        }

        private ObservableCollection<TimeItemRelationData> _listOfLinks = new ObservableCollection<TimeItemRelationData>(); 
        public ObservableCollection<TimeItemRelationData> Relations
        {
            get
            {
                return _listOfLinks;
            }
        }

        public void InitDemoData(int rootnodescount,int subnodescount,int timeitemspersubnodecount,int timeitemlinkscount)
        {
            #region RootNode
            var random=new Random();
            var listOfTimeItems = new List<TimeItemData>();
            for (int i = 0; i < rootnodescount; i++)
            {
                var treeNodeData = new TreeNodeData();
                // SuspendCalculations stays on while this root's sub rows and items are added, and
                // is turned back on with a single ChildTimeItemsWasChanged call once the root is
                // complete.
                treeNodeData.SuspendCalculations = true;
                _rootTreeNodeslist.Add(treeNodeData);
                treeNodeData.Text = "Row " + i;
                treeNodeData.Text2 = "Some text " + i;
                treeNodeData.IsGroupingTimeItemOwner = true;
                #region SubNodes

                for (int j = 0; j < subnodescount; j++)
                {
                    var treeNodeSubData = new TreeNodeData();
                    treeNodeData.SubNodes.Add(treeNodeSubData);
                    treeNodeSubData.Text = "SubRow " + i + "." + j;
                    treeNodeSubData.Text2 = "Some text " + j;
                    #region TimeItems
                    for (int k = 0; k < timeitemspersubnodecount; k++)
                    {
                        var newTimeItem = new TimeItemData(treeNodeSubData);
                        // Start is today plus (k + j % 5) * 3 days; for example j = 7, k = 2 gives
                        // (2 + 2) * 3 = 12 days.
                        newTimeItem.Start = DateTime.Today.AddDays((k+(j % 5)) * 3);
                        // Each item lasts between 0.5 and 2.5 days.
                        newTimeItem.Stop = newTimeItem.Start.AddDays(random.NextDouble() * 2 + 0.5);
                        newTimeItem.Progress = random.NextDouble();
                        // Each line appends one random letter from A to J (65 is 'A'), giving a
                        // three-letter label.
                        newTimeItem.Text += (Char)(random.Next(10) + 65);
                        newTimeItem.Text += (Char)(random.Next(10) + 65);
                        newTimeItem.Text += (Char)(random.Next(10) + 65);
                        listOfTimeItems.Add(newTimeItem);
                    }
                    #endregion
                }
                #endregion
                treeNodeData.SuspendCalculations = false;
                treeNodeData.ChildTimeItemsWasChanged();
            }
#endregion
            #region TimeItemLinks
            // A link needs two distinct items, so fewer than two items produces no links.
            if (listOfTimeItems.Count > 1)
            {
                for (int k = 0; k < timeitemlinkscount; k++)
                {
                    int errorcounter = 0;
                    var ti1 = listOfTimeItems[random.Next(listOfTimeItems.Count)];
                    TimeItemData ti2 = ti1;
                    // Up to six draws are tried to find a second item; if all of them hit ti1, no
                    // link is added, so Relations can end up with fewer than timeitemlinkscount
                    // entries, and duplicate pairs are possible.
                    while (ti2 == ti1 && errorcounter <= 5)
                    {
                        ti2 = listOfTimeItems[random.Next(listOfTimeItems.Count)];
                        errorcounter++;
                    }
                    if (ti1 != ti2)
                    {
                        Relations.Add(new TimeItemRelationData { Start = ti1.Id, Stop = ti2.Id });
                    }
                }
            }
            #endregion
        }

    }
}
