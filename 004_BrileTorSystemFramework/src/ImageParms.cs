/*
 * Basic adjustment settings: brightness, contrast and sharpen start at zero, and each color
 * channel value starts at 1.0.
 */
using System;

namespace BrileTor.SystemFramework
{
	[CLSCompliant(true)]
	public class ImageParms : ImageParam
	{
		public int Brightness = 0, Contrast = 0, Sharpen = 0;
		public double Red = 1.0f, Green = 1.0f, Blue = 1.0f;
		public ImageParms()
		{
		}

	}
}
