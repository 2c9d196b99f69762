/*
 * Kinds of media an item can be, with None as zero.
 */
namespace BrileTor.SystemFramework
{
	public enum MediaType
	{
		None = 0,
		Photo = 1,
		Audio = 2,
		Video = 3,
	}
}
