/*
 * Declares four corner directions and the parameter set for the shadow effect, which extends
 * ImageParam. Its defaults are a shadow width and margin of 8, no border, a transparency of 1.0, a
 * white background, black shadow and border, and soft shadow and preview switched on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BrileTor.SystemFramework
{	
	public enum Directions
	{
		TOP_RIGHT = 0,
		TOP_LEFT = 1,
		BOTTOM_LEFT = 2,
		BOTTOM_RIGHT = 3,
	}

	/// <summary>
	/// This structure is used by the Color Shadow effect.
	/// </summary>
	[CLSCompliant(true)]
	public class ShadowParms : ImageParam
	{
		public int ShadowWidth			= 8;
		public int BorderWidth			= 0;
		public int Margin				= 8;
		/// <summary>
		/// This is a plain int; the default 0 matches the value of Directions.TOP_RIGHT.
		/// </summary>
		public int ShadowDirection		= 0;
		public double ShadowTransparency 	= 1.0f;
		
		public Color BackColor 			= Color.White;
		public Color ShadowColor 		= Color.Black;
		public Color BorderColor 		= Color.Black;

		public bool SoftShadow			= true;
		public bool Preview				= true;

		public ShadowParms()
		{
		}
	}	
}
