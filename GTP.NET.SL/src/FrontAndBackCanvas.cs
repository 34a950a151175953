/*
 * Redraws the Gantt's back and foreground layers only when something they depend on has changed.
 * Each arrange pass checks the owning Gantt's date scaler. If the scaler's generation counter, its
 * position relative to this canvas, or the Gantt's own generation differs from what was recorded
 * at the last update, the Gantt recomputes clip and content. The new values are then stored.
 * Measuring is left to Canvas.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelriLia.GTP
{
    internal class FrontAndBackCanvas : Canvas
    {
        #region fields

        Gantt _owningGantt;
        /// <summary>
        /// Snapshot of the date scaler's state at the last update, compared on every arrange pass.
        /// </summary>
        long _lastDatescalergeneration;
        private Point _lastdatescalerpos;
        #endregion

        internal FrontAndBackCanvas(Gantt owningGantt)
            : base()
        {
            _owningGantt = owningGantt;
        }

        /// <summary>
        /// Starts at 0, so the Gantt generation test alone fires only once Generation exceeds 0.
        /// </summary>
        int _generationOnLastUpdate = 0;

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Skips the check until layout has given this canvas a nonzero size.
            if (_owningGantt.DateScaler != null && this.ActualHeight > 0 && this.ActualWidth > 0)
            {

                if ( _owningGantt.DateScaler.IsVisible(null))
                {

                    // Where the scaler's top-left corner lies in this canvas's coordinates, so a
                    // shift of the scaler relative to this canvas triggers an update.
                    var datePos = _owningGantt.DateScaler.TransformToVisual(this).Transform(new Point(0, 0));
                    if (_owningGantt.DateScaler.Datescalergeneration != _lastDatescalergeneration || datePos != _lastdatescalerpos || _owningGantt.Generation > _generationOnLastUpdate)
                    {
                        _owningGantt.UpdateBackAndForegroundClip();
                        _owningGantt.UpdateBackAndForegroundContent();
                        _lastDatescalergeneration = _owningGantt.DateScaler.Datescalergeneration;
                        _lastdatescalerpos = datePos;
                        _generationOnLastUpdate = _owningGantt.Generation;
                    }
                }
            }
            return base.ArrangeOverride(finalSize);
        }
    }
}
