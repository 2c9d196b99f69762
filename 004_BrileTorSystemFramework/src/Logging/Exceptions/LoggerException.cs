/*
 * Wraps an exception that a logger hit while writing, together with that logger and the event. The
 * message names the logger's type and the inner exception's message, and leaves either part empty
 * when it is null.
 */
using System;

namespace BrileTor.SystemFramework.Logging.Exceptions
{
	/// <summary>
	/// A failure of a logger while it wrote an event.
	/// </summary>
	public class LoggerException : ApplicationException
	{
		private Logger logger;
		private Event _event;

		public LoggerException(Logger _logger, Event _loggedEvent, Exception _innerException)
			: base("The logger " + (_logger == null ? "" : _logger.GetType().Name) + " failed to write an event: " +
				(_innerException == null ? "" : _innerException.Message), _innerException)
		{
			logger = _logger;
			_event = _loggedEvent;
		}

		public Logger Logger
		{
			get { return logger; }
		}

		public Event Event
		{
			get { return _event; }
		}
	}
}
