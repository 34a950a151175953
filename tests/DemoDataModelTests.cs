/*
 * Tests for the demo data model: a helper fills a model through InitDemoData, and the tests check
 * the generated rows, sub-rows, bars and relations. Most tests exercise grouping bars. Changing a
 * child bar's Start or Stop must update the group bar above it. Moving a group bar must shift
 * every bar beneath it by the same amount, across several levels.
 */
using System;
using System.Linq;
using DemoDataModelForGTPNET_SL_WPF;
using Xunit;

namespace MelriLia.GTP.Tests
{
    public class DemoDataModelTests
    {
        /// <summary>
        /// Passes the counts to InitDemoData in the order roots, sub-rows per root, bars per
        /// sub-row, links.
        /// </summary>
        static DemoDataModelForGTPNET Make(int roots, int subs, int bars, int links)
        {
            var model = new DemoDataModelForGTPNET();
            model.InitDemoData(roots, subs, bars, links);
            return model;
        }

        /// <summary>
        /// Only the bars of direct sub-rows are compared. If no sub-row holds a bar, Min throws
        /// before any assertion runs.
        /// </summary>
        static void AssertGroupSpansChildren(TreeNodeData root)
        {
            var childBars = root.SubNodes.SelectMany(s => s.TimeItemData).ToList();
            Assert.Single(root.TimeItemData);
            Assert.Equal(childBars.Min(b => b.Start), root.TimeItemData[0].Start);
            Assert.Equal(childBars.Max(b => b.Stop), root.TimeItemData[0].Stop);
        }

        [Fact]
        public void InitDemoData_MakesRowsSubRowsAndBarsAsTheSampleAsks()
        {
            var model = Make(20, 10, 8, 8);

            Assert.Equal(20, model.RootNodes.Count);
            foreach (var root in model.RootNodes)
            {
                Assert.Null(root.Parent);
                Assert.True(root.IsGroupingTimeItemOwner);
                Assert.Equal(10, root.SubNodes.Count);
                AssertGroupSpansChildren(root);
                foreach (var sub in root.SubNodes)
                {
                    Assert.Same(root, sub.Parent);
                    Assert.Equal(8, sub.TimeItemData.Count);
                    for (int k = 0; k < sub.TimeItemData.Count; k++)
                    {
                        var bar = sub.TimeItemData[k];
                        // Example: a sub-row with Index 7 and k = 2 expects (2 + 7 % 5) * 3 = 12
                        // days after today. The modulo staggers sub-rows over five offsets.
                        Assert.Equal(DateTime.Today.AddDays((k + sub.Index % 5) * 3), bar.Start);
                        var days = (bar.Stop - bar.Start).TotalDays;
                        // Each bar lasts from half a day to two and a half days, both ends
                        // inclusive.
                        Assert.InRange(days, 0.5, 2.5);
                    }
                }
            }
        }

        [Fact]
        public void InitDemoData_LinksJoinOnlyTwoDistinctExistingBars()
        {
            var model = Make(3, 2, 2, 30);
            var ids = model.RootNodes.SelectMany(r => r.SubNodes).SelectMany(s => s.TimeItemData).Select(b => b.Id).ToList();

            // The requested 30 is only an upper bound. With 3 × 2 × 2 = 12 bars, at least one link
            // must exist.
            Assert.InRange(model.Relations.Count, 1, 30);
            foreach (var link in model.Relations)
            {
                Assert.NotEqual(link.Start, link.Stop);
                Assert.Contains(link.Start, ids);
                Assert.Contains(link.Stop, ids);
            }
            // A single bar can't be linked to anything.
            Assert.Empty(Make(1, 1, 1, 5).Relations);
        }

        [Fact]
        public void GroupingBar_FollowsAChildBarsStartAndStop()
        {
            // Zero links, so only the bars of three sub-rows with two bars each are involved.
            var root = Make(1, 3, 2, 0).RootNodes[0];
            var first = root.SubNodes[0].TimeItemData[0];
            var last = root.SubNodes[2].TimeItemData[1];

            first.Start = first.Start.AddDays(-4);
            AssertGroupSpansChildren(root);
            last.Stop = last.Stop.AddDays(7);
            AssertGroupSpansChildren(root);
            // Shrinking the latest bar pulls the group's end back to the next latest one.
            last.Stop = last.Start.AddHours(1);
            AssertGroupSpansChildren(root);
        }

        [Fact]
        public void GroupingBar_ThreeLevels_GrandparentFollowsAndMovesTheWholeTree()
        {
            // root group > middle group > leaf row with two bars
            var root = new TreeNodeData { IsGroupingTimeItemOwner = true };
            var middle = new TreeNodeData { IsGroupingTimeItemOwner = true };
            var leaf = new TreeNodeData();
            root.SubNodes.Add(middle);
            middle.SubNodes.Add(leaf);
            // No explicit add follows, so the later group assertions depend on this constructor
            // attaching the bar to leaf.
            var first = new TimeItemData(leaf) { Stop = DateTime.Today.AddDays(2) };
            first.Start = DateTime.Today.AddDays(1);
            var second = new TimeItemData(leaf) { Stop = DateTime.Today.AddDays(5) };
            second.Start = DateTime.Today.AddDays(3);

            second.Stop = second.Stop.AddDays(4);
            // Trace: second.Stop goes from day 5 to day 9, which becomes the middle group's Stop
            // and then the root's. The root's Start stays at day 1, taken from first.
            Assert.Equal(DateTime.Today.AddDays(9), middle.TimeItemData[0].Stop);
            Assert.Equal(DateTime.Today.AddDays(9), root.TimeItemData[0].Stop);
            Assert.Equal(DateTime.Today.AddDays(1), root.TimeItemData[0].Start);

            // Dragging the top group a day later moves the middle group and the leaf bars below it.
            root.TimeItemData[0].Start = root.TimeItemData[0].Start.AddDays(1);
            root.TimeItemData[0].Stop = root.TimeItemData[0].Stop.AddDays(1);
            // Shifting the root by one day moves first.Start from day 1 to 2 and second.Stop from
            // day 9 to 10. The middle group follows.
            Assert.Equal(DateTime.Today.AddDays(2), first.Start);
            Assert.Equal(DateTime.Today.AddDays(10), second.Stop);
            Assert.Equal(DateTime.Today.AddDays(2), middle.TimeItemData[0].Start);
            Assert.Equal(DateTime.Today.AddDays(10), middle.TimeItemData[0].Stop);
        }

        [Fact]
        public void GroupingBar_StartMovesEveryChildByTheSameDifference()
        {
            var root = Make(1, 3, 2, 0).RootNodes[0];
            var children = root.SubNodes.SelectMany(s => s.TimeItemData).ToList();
            var before = children.Select(c => (c.Start, c.Stop)).ToList();

            var group = root.TimeItemData[0];
            // Only Start is set, yet each child's Start and Stop both shift by 2.5 days, so the
            // bars move rather than resize.
            group.Start = group.Start.AddDays(2.5);

            for (int i = 0; i < children.Count; i++)
            {
                Assert.Equal(before[i].Start.AddDays(2.5), children[i].Start);
                Assert.Equal(before[i].Stop.AddDays(2.5), children[i].Stop);
            }
            // A move must not add a second group bar to the root.
            Assert.Single(root.TimeItemData);
        }
    }
}
