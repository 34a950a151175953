using System.Collections.Generic;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Controls;

namespace MelriLia.GTP
{
    /// <summary>
    /// Routes pointer events from the target into a GestureRecognizer limited to scale and X/Y
    /// translation, for pan and zoom.
    /// </summary>
    public class GestureStuff
    {
        // Gesture recognizer for the target.

        protected GestureRecognizer _gestureRecognizer;

        protected FrameworkElement _target;
        protected FrameworkElement _reference;
        public FrameworkElement Target { get { return _target; } }
        public FrameworkElement Reference { get { return _reference; } }

        /// <summary>
        /// The surrounding element is the reference whose coordinates the move points are given in;
        /// the target receives the pointer events.
        /// </summary>
        public GestureStuff(FrameworkElement surrounding, FrameworkElement target)
        {
            _target = target;
            _reference = surrounding;

            // Keep track of the pointer moved, pressed and released events
            // so that these can be routed to the gesture recognizer.
            _target.PointerMoved += OnPointerMoved;
            _target.PointerPressed += _target_PointerPressed;
            _target.PointerReleased += _target_PointerReleased;

            // Initialize the gesture recognizer.
            _gestureRecognizer = new GestureRecognizer();

            _gestureRecognizer.GestureSettings =
            GestureSettings.ManipulationScale |
            GestureSettings.ManipulationTranslateX |
            GestureSettings.ManipulationTranslateY;
        }

        public GestureRecognizer GestureRecognizer { get { return _gestureRecognizer; } }

        // Routes the pointer moved event to the gesture recognizer.
        void OnPointerMoved(object sender, PointerRoutedEventArgs args)
        {
			try
			{
				// Points are taken relative to the reference element, so manipulation deltas come
				// in its coordinates rather than the moving target's.
				_gestureRecognizer.ProcessMoveEvents(args.GetIntermediatePoints(_reference));  // 🚀 this is the WinStore version of adding a ManipulationDeltaEventHandler
			}
			catch { }
            // Handled so parent elements do not react to the same move.
            args.Handled = true;
        }

        // Routes the pointer released event to the gesture recognizer.
        void _target_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            // Only the first intermediate point is passed on to the recognizer.
            System.Collections.Generic.IList<PointerPoint> points = e.GetIntermediatePoints(_reference);
			try
			{
				_gestureRecognizer.ProcessUpEvent(points[0]);
			}
			catch { }
            // Runs on every release, even when ProcessUpEvent threw, so each gesture is always
            // completed.
            _gestureRecognizer.CompleteGesture();

            e.Handled = true;
        }

        // Routes the pointer pressed event to the gesture recognizer.
        void _target_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            System.Collections.Generic.IList<PointerPoint> points = e.GetIntermediatePoints(_reference);
			try
			{
				_gestureRecognizer.ProcessDownEvent(points[0]);
			}
			catch { }

            // Handled so the press is not routed on to parents.
            e.Handled = true;
        }
    }
}
