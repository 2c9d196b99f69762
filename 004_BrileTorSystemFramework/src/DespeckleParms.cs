/*
 * Holds the settings for the despeckle filter; every field stays at zero or false until a caller
 * sets it.
 */
using System;

namespace BrileTor.SystemFramework
{
	public enum FilterType
	{
		FILTER_ADAPTIVE = 0,
		FILTER_RECURSIVE = 1,
	}

	/// 
	/// Despeckle filter parameter structure.
	/// 
	/// 
	[CLSCompliant(true)]
	public class DespeckleParms : ImageParam
	{
		public int Radius, BlackLevel, WhiteLevel;
		public bool Adaptive, Recursive;
		public DespeckleParms()
		{
		}
	}
}
