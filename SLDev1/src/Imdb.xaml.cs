/*
 * Shows a few films as rows, each with one bar that runs from the start of today for the film's
 * running time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SLDev1
{
    /// <summary>
    /// A few films, one row each, with the film's running time as a bar from the start of the
    /// scale's day.
    /// </summary>
    public partial class Imdb : UserControl
    {
        public class Film
        {
            public string Title { get; set; }
            public int Year { get; set; }
            public int RunningTimeMinutes { get; set; }

            public DateTime Start { get { return DateTime.Today; } }
            /// <summary>
            /// Stop adds the running time to today's midnight, so a 153 minute film ends at 02:33.
            /// </summary>
            public DateTime Stop { get { return Start.AddMinutes(RunningTimeMinutes); } }
            /// <summary>
            /// Each film is its own single bar, so every row carries exactly one bar.
            /// </summary>
            public IEnumerable<Film> Bars { get { return new[] { this }; } }
        }

        public Imdb()
        {
            InitializeComponent();

            films.ItemsSource = new List<Film>
            {
                new Film { Title = "Metropolis", Year = 1927, RunningTimeMinutes = 153 },
                new Film { Title = "Citizen Kane", Year = 1941, RunningTimeMinutes = 119 },
                new Film { Title = "Casablanca", Year = 1942, RunningTimeMinutes = 102 },
                new Film { Title = "Seven Samurai", Year = 1954, RunningTimeMinutes = 207 },
                new Film { Title = "Vertigo", Year = 1958, RunningTimeMinutes = 128 },
                new Film { Title = "2001: A Space Odyssey", Year = 1968, RunningTimeMinutes = 149 },
                new Film { Title = "The Godfather", Year = 1972, RunningTimeMinutes = 175 },
            };
            // The scale covers four hours from midnight, so the longest running time, 207 minutes,
            // ends at 03:27 and still fits.
            datescaler1.StartTime = DateTime.Today;
            datescaler1.StopTime = DateTime.Today.AddHours(4);
        }
    }
}
