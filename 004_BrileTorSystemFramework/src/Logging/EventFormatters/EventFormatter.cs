namespace BrileTor.SystemFramework.Logging.EventFormatters
{
	/// <summary>
	/// Turns an event into the text a logger writes.
	/// </summary>
	public abstract class EventFormatter
	{
		protected EventFormatter()
		{
		}

		public abstract string Format(Event _event);
	}
}
