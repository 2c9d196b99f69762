using System;
namespace BrileTor.SystemFramework
{
	/// 
	/// This structure is used by the Unsharp Mask filter
	///
	[CLSCompliant(true)]
	public class UnsharpMaskParam : ImageParam
	{
		public double radius;
		public double amount;
		public int threshold;
		public bool has_alpha;
		public UnsharpMaskParam()
		{
			radius = 5.0;
			amount = 0.5;
			// A zero threshold means every pixel is eligible for sharpening.
			threshold = 0;
		}
	}
}
