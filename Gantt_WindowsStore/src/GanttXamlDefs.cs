using Windows.UI.Xaml.Controls;

namespace MelriLia.GTP
{
    /// <summary>
    /// The user control that the library's XAML type table activates for its definitions.
    /// </summary>
    public class GanttXamlDefs : UserControl
    {
    }
}
