using System;

namespace BrileTor.SystemFramework
{
	/// <summary>
	/// Common base of the parameter sets that the image effects take.
	/// </summary>
	[CLSCompliant(true)]
	public class ImageParam
	{
		public ImageParam()
		{
		}
	}
}
