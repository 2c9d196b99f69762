/*
 * Declares three public classes that have no members or behavior.
 */
namespace BrileTor.SystemFramework.Logging.Configuration {
	public class Configuration {}

	public class XMLConfigurationSource {}

	public class XMLFileConfigurationSource {}
}
