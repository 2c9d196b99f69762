/*
 * Declares an empty LoggerConfiguration class and a LoggerFactory whose two creation methods
 * return null for any configuration.
 */
namespace BrileTor.SystemFramework.Logging.Configuration {
	public class LoggerConfiguration {}

	public abstract class LoggerFactory {
		public static Logger[] CreateLoggers(Configuration configuration) {
			return null;
		}

		public static Logger CreateLogger(LoggerConfiguration configuration) {
			return null;
		}
	}
}
