/*
 * Contract for taking LoggerException instances, alongside Open and Close calls.
 */
namespace BrileTor.SystemFramework.Logging.Exceptions
{
	public interface IExceptionHandler
	{
		void Handle(LoggerException exception);
		void Open();
		void Close();
	}
}
