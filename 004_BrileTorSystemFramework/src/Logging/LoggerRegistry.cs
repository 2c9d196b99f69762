/*
 * Named registry of Logger instances: one default registry plus any made with
 * CreateLoggerRegistry, all tracked in a static list so CloseAll can reach them. Before every add,
 * remove and lookup, names are trimmed and, unless IsCaseSensitive is set, lowercased, so " Main"
 * and "main" are the same key. Each instance guards its table with its own monitor. It caches the
 * logger and name arrays, drops the caches on any change and rebuilds them on the next read.
 */
using System;
using System.Collections;

namespace BrileTor.SystemFramework.Logging
{
    public class LoggerRegistry
    {
        private static LoggerRegistry defaultInstance;

        /// <summary>
        /// Lists only the default registry and those made by CreateLoggerRegistry; one built with
        /// the public constructor is not added, so CloseAll does not reach it.
        /// </summary>
        private static ArrayList registries;

        private static object staticMonitor;

        public static LoggerRegistry DefaultInstance
        {
            get { return defaultInstance; }
        }

        public static LoggerRegistry CreateLoggerRegistry()
        {
            LoggerRegistry loggerRegistry = new LoggerRegistry();

            lock(staticMonitor)
            {
                registries.Add(loggerRegistry);
            }

            return loggerRegistry;
        }

        static LoggerRegistry()
        {
            // staticMonitor is created first, so it exists before any call to
            // CreateLoggerRegistry.
            staticMonitor = new object();
            defaultInstance = new LoggerRegistry();
            registries = new ArrayList();
            registries.Add(defaultInstance);
        }

        private bool isCaseSensitive;

        private Hashtable loggers;

        private Logger[] loggersArray;

        private string[] loggerNamesArray;

        private object monitor;

        #region Public Properties

        /// <summary>
        /// Affects only names normalized after the change; stored keys keep the case they were
        /// stored with.
        /// </summary>
        public bool IsCaseSensitive
        {
            get { return isCaseSensitive; }
            set { isCaseSensitive = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A null name or logger throws ArgumentNullException, and a name already registered throws
        /// ApplicationException; the same logger may be added under several names.
        /// </summary>
        public void AddLogger(string name, Logger logger)
        {
            if(name == null || logger == null)
                throw new ArgumentNullException();

            name = name.Trim();
            if(!isCaseSensitive)
                name = name.ToLower();

            lock(monitor)
            {
                if(loggers.ContainsKey(name))
                    throw new ApplicationException("A logger is already registered with the name '" + name + "'");

                loggers.Add(name, logger);
                // Nulling the caches makes Loggers and LoggerNames rebuild from the table on their
                // next read.
                loggersArray = null;
                loggerNamesArray = null;
            }
        }

        /// <summary>
        /// Removing an unknown name does nothing.
        /// </summary>
        public void RemoveLogger(string name)
        {
            if(name == null)
                throw new ArgumentNullException();

            name = name.Trim();
            if(!isCaseSensitive)
                name = name.ToLower();

            lock(monitor)
            {
                loggers.Remove(name);
                loggersArray = null;
                loggerNamesArray = null;
            }
        }

        /// <summary>
        /// Removes every name bound to this exact instance, compared by reference. Names are
        /// collected first because the table cannot be changed while its keys are being enumerated.
        /// </summary>
        public void RemoveLogger(Logger logger)
        {
            if(logger == null)
                throw new ArgumentNullException();

            ArrayList loggerNames = new ArrayList(20);

            lock(monitor)
            {
                IEnumerator enumerator = loggers.Keys.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    string name = (string) enumerator.Current;
                    if(loggers[name] == logger)
                        loggerNames.Add(name);
                }

                for(int i = loggerNames.Count - 1; i >= 0; i --)
                    loggers.Remove(loggerNames[i]);

                loggersArray = null;
                loggerNamesArray = null;
            }
        }

        /// <summary>
        /// A missing name throws rather than returning null; the message shows the normalized name.
        /// </summary>
        public Logger GetLogger(string name)
        {
            if(name == null)
                throw new ArgumentNullException();

            name = name.Trim();
            if(!isCaseSensitive)
                name = name.ToLower();

            Logger logger;
            lock(monitor)
            {
                logger = (Logger) loggers[name];
            }

            if(logger == null)
                throw new ApplicationException("No logger is registered with the name '" + name + "'");

            return logger;
        }

        /// <summary>
        /// Returns a copy of the cached array, in the table's enumeration order, not sorted.
        /// </summary>
        public Logger[] Loggers
        {
            get
            {
                lock(monitor)
                {
                    if(loggersArray == null)
                    {
                        int count = loggers.Values.Count;
                        loggersArray = new Logger[count];
                        loggers.Values.CopyTo(loggersArray, 0);
                    }

                    Logger[] outputs = new Logger[loggersArray.Length];
                    Array.Copy(loggersArray, 0, outputs, 0, loggersArray.Length);
                    return outputs;
                }
            }
        }

        /// <summary>
        /// Names are sorted once when the cache is rebuilt, then copied out on every call.
        /// </summary>
        public string[] LoggerNames
        {
            get 
            {
                lock(monitor)
                {
                    if(loggerNamesArray == null)
                    {
                        int count = loggers.Keys.Count;
                        loggerNamesArray = new string[count];
                        loggers.Keys.CopyTo(loggerNamesArray, 0);
                        Array.Sort(loggerNamesArray);
                    }

                    string[] outputs = new string[loggerNamesArray.Length];
                    Array.Copy(loggerNamesArray, 0, outputs, 0, loggerNamesArray.Length);
                    return outputs;
                }
            }
        }

        public void Clear()
        {
            lock(monitor)
            {
                loggers.Clear();
                loggersArray = null;
                loggerNamesArray = null;
            }
        }

        /// <summary>
        /// Closes each logger while holding the lock and ignores any exception, so one failing
        /// logger does not stop the rest; then empties the registry.
        /// </summary>
        public void Close()
        {
            Logger logger;
            lock(monitor)
            {
                IEnumerator enumerator = loggers.Values.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    logger = (Logger) enumerator.Current;
                    try
                    {
                        logger.Close();
                    }
                    catch
                    {
                    }
                }

                loggers.Clear();
                loggersArray = new Logger[0];
                loggerNamesArray = new string[0];
            }
        }

        /// <summary>
        /// Closes registries from the last created to the first, so the default registry at index 0
        /// is closed last; the registries stay in the list and remain usable.
        /// </summary>
        public static void CloseAll()
        {
            int n;
            lock(staticMonitor)
            {
                for(n = registries.Count - 1; n >= 0;  n --)
                    ((LoggerRegistry) registries[n]).Close();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts case-insensitive and empty, with empty cached arrays, so reads before any add
        /// need no rebuild.
        /// </summary>
        public LoggerRegistry()
        {
            isCaseSensitive = false;
            loggers = new Hashtable(1000);
            loggersArray = new Logger[0];
            loggerNamesArray = new string[0];
            monitor = new object();
        }

        #endregion
    }
}
