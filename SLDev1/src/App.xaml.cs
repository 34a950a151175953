/*
 * Starts the program by making a new SampleChoose the root visual.
 */
using System;
using System.Windows;

namespace SLDev1
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new SampleChoose();
        }
    }
}
