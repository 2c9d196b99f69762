using System;

namespace BrileTor.SystemFramework	
{
	/// 
	/// This structure is used by the Monochrome filter
	/// 

	[CLSCompliant(true)]
	public class MonochromeParam : ImageParam
	{
		/// <summary>
		/// Zero darkness is the default; the filter defines the range used.
		/// </summary>
		public int Darkness = 0;
		public MonochromeParam()
		{
		}
	}
}
