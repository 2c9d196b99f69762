using System;

namespace BrileTor.SystemFramework	
{	
	/// <summary>
	/// This structure is used by the Color Balance filter.
	/// </summary>
	/// 
	[CLSCompliant(true)]
	public class ColorBalanceParam : ImageParam
	{
		public int Red = 0;
		public int Green = 0;
		public int Blue = 0;		
		/// <summary>
		/// Shifts apply to midtones unless another tonal range is chosen.
		/// </summary>
		public TransferMode TransferMode = BrileTor.SystemFramework.TransferMode.MIDTONES;
		/// <summary>
		/// Luminosity is kept by default while the colour balance changes.
		/// </summary>
		public bool PreserveLuminosity = true;

		public ColorBalanceParam()
		{
		}
	}
}
