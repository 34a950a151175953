namespace MelriLia.GTP
{
	/// <summary>
	/// A ruler line of the scale, with x along the time axis and y across it.
	/// </summary>
	public class ScaleLine
	{
		public AreaEnum area;
		public double x1;
		public double y1;
		public double x2;
		public double y2;
	}
}
