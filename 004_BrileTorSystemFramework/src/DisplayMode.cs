/*
 * Four ways of showing an image, numbered zero to three.
 */
namespace BrileTor.SystemFramework
{
	public enum DisplayMode
	{
		Stretch = 0,
		ZoomToFit = 1,
		Scroll = 2,
		ActualSize = 3,
	}
}
