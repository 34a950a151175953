// Stand-in for the Silverlight Toolkit's TreeView and HierarchicalDataTemplate, handing on to WPF's own.
namespace Microsoft.Windows.Controls
{
    public class TreeView : System.Windows.Controls.TreeView
    {
    }

    public class HierarchicalDataTemplate : System.Windows.HierarchicalDataTemplate
    {
    }
}
