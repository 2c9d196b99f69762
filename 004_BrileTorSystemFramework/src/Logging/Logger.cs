using System;
using System.Text;
using System.Threading;

using BrileTor.SystemFramework.Logging.EventFormatters;
using BrileTor.SystemFramework.Logging.Exceptions;
using BrileTor.SystemFramework.Logging.Loggers;

namespace BrileTor.SystemFramework.Logging
{
	/// <summary>
	/// Base of every logger. Events below <see cref="Level"/> are dropped; the rest are written
	/// at once, or, with buffering on, kept and written in batches when the buffer fills, when the
	/// auto flush timer fires and when the logger is closed. The settings can only be changed
	/// while the logger is closed.
	/// </summary>
	public abstract class Logger
	{
		#region Fields
		protected EventFormatter m_eventFormatter;
		protected Encoding m_encoding = Encoding.UTF8;
		protected readonly object monitor = new object();

		private bool m_isOpen = false;
		private bool m_isBufferingEnabled = false;
		private bool m_isContextEnabled = false;
		private int m_bufferSize = 1000;
		private int m_autoFlushInterval = 0;
		private Level m_level = Level.All;
		private IExceptionHandler m_exceptionHandler = new ConsoleExceptionHandler();

		private Event[] m_buffer;
		private int m_bufferCount;
		private Timer m_flushTimer;
		#endregion

		#region Construction
		protected Logger()
		{
		}

		/// <summary>
		/// Creates a logger that writes to the file <em>path</em>, each event formatted by
		/// <em>pattern</em>.
		/// </summary>
		public static Logger CreateFileLogger(string path, string pattern)
		{
			return new FileLogger(path, pattern);
		}
		#endregion

		#region Properties
		public bool IsOpen
		{
			get { return m_isOpen; }
		}

		public bool IsBufferingEnabled
		{
			get { return m_isBufferingEnabled; }
			set
			{
				lock (monitor)
				{
					CheckClosed();
					m_isBufferingEnabled = value;
				}
			}
		}

		/// <summary>
		/// Number of events kept before a batch is written; at least one.
		/// </summary>
		public int BufferSize
		{
			get { return m_bufferSize; }
			set
			{
				lock (monitor)
				{
					CheckClosed();
					m_bufferSize = Math.Max(1, value);
				}
			}
		}

		/// <summary>
		/// Milliseconds between automatic flushes of the buffer; zero turns them off.
		/// </summary>
		public int AutoFlushInterval
		{
			get { return m_autoFlushInterval; }
			set
			{
				lock (monitor)
				{
					CheckClosed();
					m_autoFlushInterval = Math.Max(0, value);
				}
			}
		}

		/// <summary>
		/// Whether each event carries a snapshot of the logging thread's context.
		/// </summary>
		public bool IsContextEnabled
		{
			get { return m_isContextEnabled; }
			set
			{
				lock (monitor)
				{
					CheckClosed();
					m_isContextEnabled = value;
				}
			}
		}

		/// <summary>
		/// Threshold: events of a lower priority are dropped.
		/// </summary>
		public Level Level
		{
			get { return m_level; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				lock (monitor)
				{
					CheckClosed();
					m_level = value;
				}
			}
		}

		/// <summary>
		/// Receives what goes wrong while events are written.
		/// </summary>
		public IExceptionHandler ExceptionHandler
		{
			get { return m_exceptionHandler; }
		}
		#endregion

		#region Public Methods
		public void Open()
		{
			lock (monitor)
			{
				if (m_isOpen)
					return;

				m_exceptionHandler.Open();
				AcquireResources();
				if (m_isBufferingEnabled)
				{
					m_buffer = new Event[m_bufferSize];
					m_bufferCount = 0;
					if (m_autoFlushInterval > 0)
						m_flushTimer = new Timer(new TimerCallback(OnFlushTimer), null, m_autoFlushInterval, m_autoFlushInterval);
				}
				m_isOpen = true;
			}
		}

		public void Close()
		{
			lock (monitor)
			{
				if (!m_isOpen)
					return;

				if (m_flushTimer != null)
				{
					m_flushTimer.Dispose();
					m_flushTimer = null;
				}
				Flush();
				m_buffer = null;
				try
				{
					ReleaseResources();
				}
				finally
				{
					m_isOpen = false;
					m_exceptionHandler.Close();
				}
			}
		}

		/// <summary>
		/// Logs <em>message</em> at <em>level</em>, unless the level is below the logger's.
		/// </summary>
		/// <exception cref="ApplicationException">If the logger is not open.</exception>
		public void Log(Level level, string message)
		{
			if (level == null)
				throw new ArgumentNullException();
			if (level < m_level)
				return;

			Event _event = new Event(level, message, null, null, null);
			if (m_isContextEnabled)
				_event.Context = Context.CurrentContext.Copy();

			lock (monitor)
			{
				if (!m_isOpen)
					throw new ApplicationException("The logger is not open");

				if (m_isBufferingEnabled)
				{
					m_buffer[m_bufferCount++] = _event;
					if (m_bufferCount == m_buffer.Length)
						Flush();
					return;
				}

				try
				{
					Write(_event);
				}
				catch (Exception e)
				{
					m_exceptionHandler.Handle(new LoggerException(this, _event, e));
				}
			}
		}
		#endregion

		#region Writer Implementation
		protected abstract void AcquireResources();

		protected abstract void ReleaseResources();

		protected abstract void Write(Event _event);

		/// <summary>
		/// Writes the first <em>length</em> events of a batch, one by one.
		/// </summary>
		protected virtual void Write(Event[] events, int length)
		{
			for (int i = 0; i < length; ++i)
			{
				try
				{
					Write(events[i]);
				}
				catch (Exception e)
				{
					m_exceptionHandler.Handle(new LoggerException(this, events[i], e));
				}
			}
		}
		#endregion

		#region Private Support Methods
		private void CheckClosed()
		{
			if (m_isOpen)
				throw new ApplicationException("This property cannot be set while the logger is open");
		}

		/// <summary>
		/// Writes out the buffered events; the caller holds the monitor.
		/// </summary>
		private void Flush()
		{
			if (m_buffer == null || m_bufferCount == 0)
				return;

			int count = m_bufferCount;
			m_bufferCount = 0;
			try
			{
				Write(m_buffer, count);
			}
			catch (Exception e)
			{
				m_exceptionHandler.Handle(new LoggerException(this, m_buffer[0], e));
			}
			Array.Clear(m_buffer, 0, count);
		}

		private void OnFlushTimer(object state)
		{
			lock (monitor)
			{
				if (m_isOpen)
					Flush();
			}
		}

		/// <summary>
		/// The default handler: reports each failure on the standard error stream.
		/// </summary>
		private sealed class ConsoleExceptionHandler : IExceptionHandler
		{
			public void Handle(LoggerException exception)
			{
				Console.Error.WriteLine(exception.ToString());
			}

			public void Open()
			{
			}

			public void Close()
			{
			}
		}
		#endregion
	}
}
