using System;

namespace BrileTor.SystemFramework
{
	public enum HueRange
	{
		ALL_HUES = 0,
		RED_HUES, 
		YELLOW_HUES,
		GREEN_HUES,
		CYAN_HUES,
		BLUE_HUES,
		MAGENTA_HUES
	}

	/// 
	/// This structure is used to store various HSL parameters
	/// 
	[CLSCompliant(true)]
	public class HSLParam : ImageParam
	{
		/// <summary>
		/// Each value starts at 1.0 in the constructor rather than zero.
		/// </summary>
		public float Luminance, Hue, Saturation;
		/// <summary>
		/// By default the adjustment applies to every hue, not one band.
		/// </summary>
		public HueRange hueRange = HueRange.ALL_HUES;
		public HSLParam()
		{
			Luminance = 1.0f; Hue = 1.0f; Saturation = 1.0f;
		}
	}
}
