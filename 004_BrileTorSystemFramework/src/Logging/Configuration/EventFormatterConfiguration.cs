/*
 * Declares two public classes, neither with any members or behavior.
 */
namespace BrileTor.SystemFramework.Logging.Configuration {
	public class EventFormatterConfiguration {}

	public class EventFormatterFactory {}
}
