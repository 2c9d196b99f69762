/*
 * Declares an empty class and a factory whose CreateFilter returns null for any input.
 */
namespace BrileTor.SystemFramework.Logging.Configuration {
	public class FilterConfiguration {}

	public abstract class FilterFactory {
		public static Filter CreateFilter(FilterConfiguration configuration) {
			return null;
		}
	}
}
