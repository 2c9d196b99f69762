/*
 * Carries glow settings, and the constructor sets the defaults: radius 10, brightness 0.75 and
 * sharpness 0.85.
 */
using System;
using System.Windows.Forms;

namespace BrileTor.SystemFramework
{
	[CLSCompliant(true)]
	public class GlowParams : ImageParam
	{
		public double radius;
		public double brightness;  				
		public double sharpness;

		public GlowParams()
		{
			radius = 10;
			brightness = 0.75;
			sharpness = 0.85;
		}
	}
}
