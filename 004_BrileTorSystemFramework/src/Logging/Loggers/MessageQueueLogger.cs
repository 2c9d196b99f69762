using System;
using System.Messaging;

using BrileTor.SystemFramework.Logging;
using BrileTor.SystemFramework.Logging.EventFormatters;
using BrileTor.SystemFramework.Logging.Common.Pattern.Patterns;

namespace BrileTor.SystemFramework.Logging.Loggers
{
	/// <summary>
    /// <p>
	/// This logger generates a Message entry in a specified queue. 
	/// Its constructors set the XMLEventFormatter for message formatting.
	/// Each Message's Label will be set by a content pattern that can be
	/// specified in this logger's constructor or with the property
	/// corresponding to its field.
    /// </p>
    /// <p>
    /// Each MessageQueueLogger object will create its own queue object.
    /// </p>
	/// <p>
	/// Configuration options for this logger include:
	/// <ul>
	/// <li><b>Server Address</b> - Address of the server where the message queue resides.
    /// <li><b>Queue Name</b> - The name of the queue where the logger will send its
    /// messages.
	/// <li><b>Summary Pattern</b> - The pattern that must be used to retrieve the 
    /// summary from an event and use it as a Message.Label for the queue entry.
	/// </ul>
	/// </p>
	/// </summary>
	public sealed class MessageQueueLogger : Logger
	{
        /// <summary>
        /// The private constructor prevents creating a logger without a queue name.
        /// </summary>
        private MessageQueueLogger() {
        }

        #region Fields

        private string serverAddress;
		private string queueName;
        private string queuePath;
        private string summaryPatternSource;
        private SummaryPattern summaryPattern;
        private object queueMonitor = new object();
        private MessageQueue queue;
		#endregion

		#region Construction/Finalization

        /// <summary>
        /// Creates a logger that sends to the queue <em>_queueName</em> on the
        /// server <em>_serverAddress</em>, labelling each message with the
        /// summary pattern <em>_summaryPattern</em>.
        /// 
        /// The summary pattern can be changed later with the SummaryPattern property.
        /// </summary>
        /// <exception cref="ArgumentNullException">If any one of the passed in strings are null.</exception>
        public MessageQueueLogger(string _serverAddress, string _queueName, string _summaryPattern) {
            if (_serverAddress == null || _queueName == null || _summaryPattern == null)
                throw new System.ArgumentNullException();
            
            // Setting ServerAddress calls InitializeQueue before QueueName is set, so the first
            // queue path ends in a backslash with an empty name. That queue is then replaced when
            // QueueName is set.
            ServerAddress = _serverAddress;
            QueueName = _queueName;
            // Each message body is the XML form of the event, and its label comes from the summary
            // pattern.
            m_eventFormatter = new XMLEventFormatter();
            summaryPatternSource = _summaryPattern;
            summaryPattern = new SummaryPattern(summaryPatternSource);
            // Context is enabled, so events carry context data for the XML body.
            IsContextEnabled = true;
        }

        /// <summary>
        /// Convenience constructor, same as above but with a default summary pattern.
        /// <pre>
        /// (serverAddress, queueName, "[{sn:uc}][{an:uc}][{ln:uc,1w}] {msg:30l}")
        /// </pre>
        /// </summary>
        /// <exception cref="ArgumentNullException">If any one of the passed in strings are null.</exception>
        public MessageQueueLogger(string _serverAddress, string _queueName) {
            if (_serverAddress == null || _queueName == null)
                throw new System.ArgumentNullException();

            ServerAddress = _serverAddress;
            QueueName = _queueName;
            m_eventFormatter = new XMLEventFormatter();
            summaryPatternSource = "[{sn:uc}][{an:uc}][{ln:uc,1w}] {msg:30l}";
            summaryPattern = new SummaryPattern(summaryPatternSource);
            IsContextEnabled = true;
        }

        /// <summary>
        /// Same as the above, except that it uses the local machine as the server
        /// address and a default summary pattern.
        /// </summary>
        public MessageQueueLogger(string _queueName) {
            if (_queueName == null)
                throw new System.ArgumentNullException();

            // The field is assigned directly because the setter would call InitializeQueue while
            // queueName is still null.
            serverAddress = ".";
            QueueName = _queueName;
            m_eventFormatter = new XMLEventFormatter();
            summaryPatternSource = "[{sn:uc}][{an:uc}][{ln:uc,1w}] {msg:30l}";
            summaryPattern = new SummaryPattern(summaryPatternSource);
            IsContextEnabled = true;
        }
        #endregion
            
        #region Properties

        /// <summary>
        /// Address of the server hosting the queue; null selects the local machine.
        /// </summary>
        public string ServerAddress {
            get {
                return serverAddress;
            }
            set {
                //Address validation
                if (value == null)
                    value = ".";
                value = value.Trim();  //strip white spaces
                if (value.Equals(""))
                    throw new System.ArgumentException("Invalid value (must contain non-whitespace characters)");

                //modify field
                lock (queueMonitor) {
                    this.serverAddress = value;
                    // The queue path takes the form server\name. Changing either part closes the
                    // current queue and reopens it immediately, even while the logger is not open.
                    queuePath = serverAddress + '\\' + queueName;
                    InitializeQueue();
                }
            }
        }

        /// <summary>
        /// Returns the SummaryPattern string.
        /// </summary>
        public string SummaryPattern {
            get {
                return this.summaryPatternSource;
            }
            set {
                // This setter locks monitor, not queueMonitor, so a label may be formatted with
                // either the old pattern or the new one. Setting null sends messages without a
                // label.
                lock (monitor) {
                    if (value == null) {
                        summaryPatternSource = null;
                        summaryPattern = null;
                    }
                    else {
                        // The pattern is parsed before any field changes, so an invalid pattern
                        // leaves the previous one in place.
                        SummaryPattern p = new SummaryPattern(value);
                        this.summaryPatternSource = value;
                        this.summaryPattern = p;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the name of the queue.
        /// </summary>
        public string QueueName {
            get {
                return queueName;
            }
            set {
                //Name validation
                if (value == null) throw new System.ArgumentNullException();
                value = value.Trim();  //strip white spaces
                if (value.Equals(""))
                    throw new System.ArgumentException("Invalid value (must contain non-whitespace characters)");

                //modify field
                lock (queueMonitor) {
                    this.queueName = value;
                    queuePath = serverAddress + '\\' + queueName;
                    InitializeQueue();
                }
            }
        }
        #endregion

        #region Private Support Methods

        /// <summary>
        /// Private method that initializes the Message Queue communications object.
        /// </summary>
        private void InitializeQueue() {
            lock (queueMonitor) {
                if (queue != null) {
                    try {
                        queue.Close();
                    } catch {}
                    queue = null;
                }

                try {
                    // Creation fails when the queue already exists, which is expected. Any real
                    // problem surfaces when the queue is opened on the next line.
                    MessageQueue.Create(queuePath);
                } catch {}

                try {
                    queue = new MessageQueue(queuePath);
                    // The formatter is limited to string bodies, matching the formatted event text
                    // that is sent.
                    queue.Formatter = new XmlMessageFormatter(new Type[]{typeof(string)});
                }
                catch(Exception e){
                    try{
                        // queue is still null if the constructor threw, and that exception is
                        // swallowed here.
                        queue.Close();
                    }catch{}
                    queue = null;
                    throw new System.ApplicationException("Couldn't open queue at '" + queuePath + "': " +
                        e.GetType().FullName + ": " + e.Message);
                }
            }
        }
        #endregion

        #region Writer Implementation

        protected override void AcquireResources() {
            this.InitializeQueue();
        }

        protected override void ReleaseResources() {
            lock (queueMonitor) {
                if (queue != null) {
                    try {
                        queue.Close();
                    } catch {}
                    queue = null;
                }
            }
        }

        protected override void Write(Event _event) {
            if(_event == null)
                return;

            lock (queueMonitor) {
                //If not sucessful in opening the connection, try again
                if (queue == null)
                    InitializeQueue();

                try {
                    Message message = new Message();
                    message.Body = this.m_eventFormatter.Format(_event);
                    if (summaryPattern != null)
                        message.Label = summaryPattern.Format(_event);

                    queue.Send(message);
                } catch(Exception exception) {
                    try {
                        // After a failed send the queue is discarded, so the next write reopens it
                        // instead of reusing a broken connection.
                        queue.Close();
                    } catch {}
                    queue = null;
                    throw new System.ApplicationException("Couldn't send message (" + exception.GetType().FullName + ": " + exception.Message + ")");
                }
            }
        }
        #endregion

        #region Constants
		private const string BLANK_STRING = "";
		private const string PERIOD = ".";
		private const string ELLIPSIS = "...";
		#endregion
    }
}
