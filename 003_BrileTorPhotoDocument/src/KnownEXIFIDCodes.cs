namespace BrileTor.PhotoDocument
{
	/// <summary>
	/// Ids of the EXIF tags the browser reads.
	/// </summary>
	public enum KnownEXIFIDCodes
	{
		Manufacturer		= 0x010F,
		Model				= 0x0110,
		XResolution			= 0x011A,
		YResolution			= 0x011B,
		ResolutionUnit		= 0x0128,
		Software			= 0x0131,
		DateTime			= 0x0132,
		ExposureTime		= 0x829A,
		DateTimeOriginal	= 0x9003,
		ApertureValue		= 0x9202,
		Flash				= 0x9209,
		FocalLength			= 0x920A
	}
}
