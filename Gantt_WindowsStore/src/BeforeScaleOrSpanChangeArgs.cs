using System;

namespace MelriLia.GTP
{
	/// <summary>
	/// The arguments of the before scale or span change event.
	/// </summary>
	public class BeforeScaleOrSpanChangeArgs : System.EventArgs
	{
		/// <summary>What causes the change: code, a user's zoom or pan, or an animation.</summary>
		public DateScalerChangeKind ChangeKind;

		/// <summary>The start time the scale is about to show.</summary>
		public DateTime NewStartTime;

		/// <summary>The stop time the scale is about to show.</summary>
		public DateTime NewStopTime;
	}
}
