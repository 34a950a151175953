/*
 * Decides whether a Silverlight UI element is shown within a given ancestor by walking up the
 * visual tree, and defines three event-argument classes that carry Gantt row height values and
 * time item changes.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;

namespace MelriLia.GTP
{
    public static class MyExtensions
    {
        /// <summary>
        /// Checks whether an object is visible relative to a context parent.
        /// </summary>
        /// <param name="theOne">Object to check</param>
        /// <param name="inContext">Context. If null, Application.Current.RootVisual is taken.</param>
        /// <returns>Whether this object is visible in this context</returns>
        public static bool IsVisible(this UIElement theOne, UIElement inContext)
        {
            // With no context given, the application's root visual is used; if that is also null,
            // the element counts as not visible.
            if (inContext == null)
                inContext = Application.Current.RootVisual;
            if (inContext == null)
                return false;
            if (inContext.Visibility == Visibility.Collapsed || theOne.Visibility == Visibility.Collapsed)
                return false;
            DependencyObject d = VisualTreeHelper.GetParent(theOne);
            // Climbs one parent at a time: meeting inContext proves the element sits under it,
            // while a collapsed ancestor met first hides the element.
            while (d != null)
            {
                if (d == inContext)
                    return true;
                if (d is UIElement)
                {
                    if ((d as UIElement).Visibility == Visibility.Collapsed)
                        return false;
                }
                d = VisualTreeHelper.GetParent(d);
                if (d== inContext )
                    return true;
            }
            // The tree top was reached without meeting inContext, so the element is not inside
            // that context.
            return false;
        }
    }

    public class OnGanttRowMinHeightChangeArgs : EventArgs
    {
        public GanttRow GanttRow;
        public double NewHeight;
        public double CurrentValue;
    }
    public class OnTimeItemChangeArgs: EventArgs
    {
        public TimeItem TimeItem;
        public TimeSpan Diff;
        /// <summary>
        /// Defaults to true, so it stays set unless a handler clears it.
        /// </summary>
        public bool Allow = true;
        public MoveState MoveState;
    }
    public class NotifyTimeItem : EventArgs
    {
        public TimeItem TimeItem;
    }
}
