// Stand-in for Silverlight: XamlReader.Load(string), handing on to WPF's XamlReader.Parse.
using System.Windows.Markup;

namespace System.Windows
{
    public static class SilverlightXamlReader
    {
        extension(XamlReader)
        {
            public static object Load(string xaml)
            {
                return XamlReader.Parse(xaml);
            }
        }
    }
}
