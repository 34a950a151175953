// Stand-in for Silverlight: VisualTreeHelper.FindElementsInHostCoordinates, handing on to WPF's hit test.
using System.Collections.Generic;

namespace System.Windows.Media
{
    public static class SilverlightVisualTreeHelper
    {
        extension(VisualTreeHelper)
        {
            /// <summary>
            /// The elements of the subtree under a point given relative to the root visual, top-most
            /// first, each hit element followed by its ancestors up to the subtree.
            /// </summary>
            public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
            {
                UIElement root = Application.Current == null ? null : Application.Current.RootVisual;
                Point p = root != null && root != subtree ? root.TranslatePoint(intersectingPoint, subtree) : intersectingPoint;
                List<UIElement> res = new List<UIElement>();
                VisualTreeHelper.HitTest(subtree, null, hit =>
                {
                    for (DependencyObject d = hit.VisualHit; d != null; d = d == subtree ? null : VisualTreeHelper.GetParent(d))
                        if (d is UIElement && !res.Contains((UIElement)d))
                            res.Add((UIElement)d);
                    return HitTestResultBehavior.Continue;
                }, new PointHitTestParameters(p));
                return res;
            }
        }
    }
}
