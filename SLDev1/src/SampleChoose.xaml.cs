/*
 * Shows one sample user control at a time inside SampleDisplayArea. Each button handler passes a
 * control type to UseSample. UseSample creates the control by reflection and swaps it into the
 * display area, retrying when creation or insertion throws.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SLDev1
{
    public partial class SampleChoose : UserControl
    {
        public SampleChoose()
        {
            InitializeComponent();
            // Deferred until after construction so the display area exists; if the toolkit tree
            // view sample could not be built, the Imdb sample is shown instead.
            Dispatcher.BeginInvoke(() => { Sample3_Click(null, null); if (SampleDisplayArea.Children.Count == 0) Sample4_Click(null, null); });
        }

        private void Sample1_Click(object sender, RoutedEventArgs e)
        {
            UseSample(typeof(GanttSample2));
        }

        private void UseSample(Type type)
        {
            // Makes up to five attempts, and each failure pauses the UI thread for half a second.
            // If every attempt throws while constructing, Clear is never reached, so the area
            // keeps its earlier content. When the area started empty, it stays empty, and that is
            // what the constructor's fallback checks for.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    var uc = Activator.CreateInstance(type) as UserControl;
                    SampleDisplayArea.Children.Clear();
                    SampleDisplayArea.Children.Add(uc);
                    // Stops retrying at the first success.
                    break;
                }
                catch
                {
                    Thread.Sleep(500);
                }
            }
        }


        private void Sample2_Click(object sender, RoutedEventArgs e)
        {
            UseSample(typeof(MoveBetweenControls));
        }

        private void Sample3_Click(object sender, RoutedEventArgs e)
        {
            UseSample(typeof(SampleUsingToolkitTreeview));
        }

        private void Sample4_Click(object sender, RoutedEventArgs e)
        {
            UseSample(typeof(Imdb));
        }

        private void Sample5_Click(object sender, RoutedEventArgs e)
        {
            UseSample(typeof(DateScalerSamples));
        }

    }
}
