/*
 * Extension that treats a UI element as visible whenever its Visibility is anything other than
 * Collapsed.
 */
namespace MelriLia.GTP
{
    public static class MyExtensions
    {
        public static bool IsVisible(this Windows.UI.Xaml.UIElement theOne, Windows.UI.Xaml.UIElement inContext)
        {
            return !(theOne.Visibility == Windows.UI.Xaml.Visibility.Collapsed);
        }
    }
}
