using System;
using Windows.UI.Xaml.Controls;

namespace MelriLia.GTP
{
	/// <summary>
	/// The arguments of the text out override event.
	/// </summary>
	public class TextOutOverrideArgs : System.EventArgs
	{
		/// <summary>Gets the <see cref="TextBlock"/> of the current value/date/description text</summary>
		public Windows.UI.Xaml.Controls.TextBlock TextBlock;

		/// <summary>Gets a flag indicating whether it's large schema's TextBlock</summary>
		public bool IsLargeSchemaText;

		/// <summary>Gets a flag indicating whether it's the upper band</summary>
		public bool IsUpperBand;

		/// <summary>Gets the date of the current <see cref="TextBlock"/>.</summary>
		public DateTime Time;

		/// <summary>The <see cref="AreaEnum"/> of this <see cref="GTP"/></summary>
		public AreaEnum Area;

		/// <summary>The <see cref="Resolution"/> of this <see cref="GTP"/></summary>
		public TimeResolution Resolution;

		/// <summary>
		/// Sets the <see cref="Canvas"/> to be used instead to get or set the 
		/// <see cref="Windows.UI.Xaml.FrameworkElement.Width"/> and 
		/// <see cref="Windows.UI.Xaml.FrameworkElement.Height"/> of the scheme's large text.
		/// </summary>
		public Windows.UI.Xaml.Controls.Canvas ReturnCanvasToUseInstead;
	}
}
