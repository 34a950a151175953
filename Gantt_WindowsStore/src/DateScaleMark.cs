namespace MelriLia.GTP
{
	/// <summary>
	/// One marker of the scale: the start of a time unit, at LinePos pixels along the time axis.
	/// LongIntervall marks the upper band, which counts in the next coarser unit.
	/// </summary>
	public class DateScaleMark
	{
		public double LinePos { get; set; }
		public AreaEnum Area { get; set; }
		public bool LongIntervall { get; set; }
		public TimeResolution Resolution { get; set; }
	}
}
