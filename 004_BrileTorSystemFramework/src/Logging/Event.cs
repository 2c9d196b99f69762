/*
 * Holds one log event: a timestamp fixed at construction, plus level, message, data, category,
 * code, ID and context. Each settable property is write-once: its setter assigns only while the
 * field is still null, so a value given to a constructor or set earlier cannot be replaced.
 * ToString renders the event through one XMLEventFormatter shared by all events.
 */
using System;
using BrileTor.SystemFramework.Logging.EventFormatters;

namespace BrileTor.SystemFramework.Logging
{
    public sealed class Event
    {
        /// <summary>
        /// One formatter instance serves all events; it is created when the class is initialized.
        /// </summary>
        private static EventFormatter eventFormatter = new XMLEventFormatter();

        private Context context;

        private string id;

        private Level level;

        private DateTime timestamp;

        private string message;

        private object data;

        private string category;

        private string code;

        #region Public Properties

        public Context Context
        {
            get { return context; }

            set 
            { 
                // The first non-null value wins; later assignments are ignored silently rather
                // than throwing.
                if(context == null)
                    context = value;
            }
        }

        public string ID
        {
            get { return id; }

            set
            { 
                if(id == null)
                    id = value;
            }
        }

        public Level Level
        {
            get { return level; }

            set
            { 
                // Level is a class, so this is a reference null check; a level passed to a
                // constructor blocks any later set.
                if(level == null)
                    level = value;
            }
        }

        /// <summary>
        /// Read-only; only the constructors set it.
        /// </summary>
        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        public string Message
        {
            get { return message; }

            set
            { 
                if(message == null)
                    message = value;
            }
        }

        public object Data
        {
            get { return data; }

            set
            { 
                if(data == null)
                    data = value;
            }
        }

        public string Category
        {
            get { return category; }

            set
            { 
                if(category == null)
                    category = value;
            }
        }

        public string Code
        {
            get { return code; }

            set
            { 
                if(code == null)
                    code = value;
            }
        }

        #endregion

        #region Constructors

        public Event()
        {
            // Stamps local time from DateTime.Now; every other field starts null and may be set
            // once through the properties.
            timestamp = DateTime.Now;
        }

        public Event(DateTime _timestamp)
        {
            timestamp = _timestamp;
        }

        /// <summary>
        /// A null argument here leaves that property settable once later, while a non-null one
        /// fixes it for good.
        /// </summary>
        public Event(Level _level, string _message, object _data, string _category, string _code)
        {
            timestamp = DateTime.Now;
            level = _level;
            message = _message;
            data = _data;
            category = _category;
            code = _code;
            // Context and ID start null, so each can still be assigned once afterwards.
            context = null;
            id = null;
        }

        public Event(DateTime _timestamp, Level _level, string _message, object _data, string _category, string _code)
        {
            timestamp = _timestamp;
            level = _level;
            message = _message;
            data = _data;
            category = _category;
            code = _code;
            context = null;
            id = null;
        }

        public Event(Level _level, string _message, object _data, string _category, string _code, string _id)
        {
            timestamp = DateTime.Now;
            level = _level;
            message = _message;
            data = _data;
            category = _category;
            code = _code;
            id = _id;
            context = null;
        }

        public Event(DateTime _timestamp, Level _level, string _message, object _data, string _category, string _code, string _id)
        {
            timestamp = _timestamp;
            level = _level;
            message = _message;
            data = _data;
            category = _category;
            code = _code;
            id = _id;
            context = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The text is whatever the shared formatter produces for this event.
        /// </summary>
        public override string ToString()
        {
            return eventFormatter.Format(this);
        }

        #endregion
   }

}
