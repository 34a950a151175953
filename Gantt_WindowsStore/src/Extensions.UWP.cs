/*
 * Adds an extension method that lets a GeneralTransform map a point through TransformPoint.
 */
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using Windows.Foundation;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls.Primitives;

namespace MelriLia.GTP
{
    public static class Extensions
    {
		public static Point Transform(this GeneralTransform gt, Point p)
		{
			return gt.TransformPoint(p);
		}

	}


}
