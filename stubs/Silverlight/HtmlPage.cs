// Stand-in for Silverlight: System.Windows.Browser.HtmlPage, of which only IsEnabled is called.
using System.ComponentModel;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        /// <summary>False only in a designer, where Silverlight has no page.</summary>
        public static bool IsEnabled
        {
            get { return !DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }
}
