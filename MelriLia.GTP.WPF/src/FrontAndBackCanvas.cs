/*
 * Canvas that, on each arrange, asks its owning Gantt to rebuild the back and foreground clip and
 * content. It does this only when the DateScaler is visible and the canvas has a nonzero size. It
 * caches the scaler's generation, the scaler's position relative to the canvas, and the Gantt's
 * generation. The costly update runs only when one of these three has changed since the last
 * arrange.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace MelriLia.GTP
{
   internal class FrontAndBackCanvas : Canvas
    {
        int _generationOnLastUpdate = 0;
        Gantt _owningGantt;
        long _lastDatescalergeneration;
        Point _lastdatescalerpos;
        internal FrontAndBackCanvas(Gantt owningGantt)
        {
            _owningGantt = owningGantt;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // A zero-sized canvas has nothing to clip, so the update is put off until a later
            // arrange with real size.
            if (_owningGantt.DateScaler != null && ActualHeight > 0 && ActualWidth > 0)
            {

                if (MyExtensions.IsVisible(_owningGantt.DateScaler, null))
                {
                    // The scaler's top-left corner in canvas coordinates. Scrolling changes this
                    // point even when neither generation has changed.
                    var p = _owningGantt.DateScaler.TransformToVisual(this).Transform(new Point(0, 0));
                    if (_owningGantt.DateScaler.Datescalergeneration != _lastDatescalergeneration ||
                        p != _lastdatescalerpos || _owningGantt.Generation > _generationOnLastUpdate)
                    {
                        _owningGantt.UpdateBackAndForegroundClip();
                        _owningGantt.UpdateBackAndForegroundContent();

                        _lastDatescalergeneration = _owningGantt.DateScaler.Datescalergeneration;
                        _lastdatescalerpos = p;
                        _generationOnLastUpdate = _owningGantt.Generation;
                    }
                }
            }
            return base.ArrangeOverride(finalSize);
        }

    }
}
