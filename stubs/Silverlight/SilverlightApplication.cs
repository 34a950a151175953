// Stand-in for Silverlight: the members of Application that only Silverlight has, handing on to WPF.
using System.Reflection;
using System.Windows.Interop;

namespace System.Windows
{
    public static class SilverlightApplication
    {
        extension(Application application)
        {
            /// <summary>The main window's content; setting it shows it in the main window.</summary>
            public UIElement RootVisual
            {
                get { return application.MainWindow == null ? null : application.MainWindow.Content as UIElement; }
                set
                {
                    if (application.MainWindow == null)
                        application.MainWindow = new Window();
                    application.MainWindow.Content = value;
                    application.MainWindow.Show();
                }
            }

            /// <summary>The host of the program: its Source is where the program runs from.</summary>
            public SilverlightHost Host
            {
                get { return new SilverlightHost(new Uri((Assembly.GetEntryAssembly() ?? application.GetType().Assembly).Location)); }
            }
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost(Uri source)
        {
            Source = source;
        }

        public Uri Source { get; private set; }
    }
}
