/*
 * Contract for a source that gets, loads and saves a logging Configuration.
 */
namespace BrileTor.SystemFramework.Logging.Configuration
{
	public interface ConfigurationSource
	{
		Configuration GetConfiguration();
		Configuration LoadConfiguration();
		void SaveConfiguration(Configuration configuration);
	}
}
