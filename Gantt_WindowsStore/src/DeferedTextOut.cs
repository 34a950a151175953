using System;

namespace MelriLia.GTP
{
	/// <summary>
	/// A scale label, laid out by the engine and drawn later by the control: its text, the pixel
	/// along the time axis it is centred on, and the y of the line above it.
	/// </summary>
	public class DeferedTextOut
	{
		public string text;
		public double center;
		public double y;
		public AreaEnum area;
		public bool longIntervall;
		public DateTime drawMarker;
		public TimeResolution resolution;
	}
}
