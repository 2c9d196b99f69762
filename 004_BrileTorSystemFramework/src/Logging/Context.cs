/*
 * Gives each thread a lazily created logging context. The context holds the thread's name,
 * cultures and priority, the machine, user and application names, and a table of string
 * properties. CurrentContext stores one MutableContext per thread in a named thread data slot, so
 * code on the same thread shares and edits the same instance without passing it around. The
 * mutable form keeps a sorted name cache that is rebuilt only after a property is added or
 * removed. Copy turns it into an ImmutableContext snapshot whose names, values and thread fields
 * no longer change.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;

namespace BrileTor.SystemFramework.Logging
{
    /// <summary>
    /// Base type for the two nested forms; callers reach them only through CurrentContext and Copy,
    /// since both subclasses are private.
    /// </summary>
    public abstract class Context
    {
        /// <summary>
        /// Shared zero-length result that PropertyNames returns when there are no properties, so
        /// that case allocates no new array.
        /// </summary>
        protected static string[] EMPTY_STRING_ARRAY = new string[0];

        /// <summary>
        /// Suffixes stripped from the domain's friendly name when building an application name;
        /// matching is done against a lowercased copy, so "App.EXE" also loses its suffix.
        /// </summary>
        private static string[] FILE_EXTENSIONS = new string[] { ".asp", ".aspx", ".dll", ".exe" };

        /// <summary>
        /// First 16 characters of an uppercased random GUID, made once when the class is
        /// initialized; it names the thread data slot used by CurrentContext.
        /// </summary>
        private static readonly string GUID = Guid.NewGuid().ToString().ToUpper().Substring(0,16);

        protected string m_threadName;

        protected ThreadPriority m_threadPriority;

        protected CultureInfo m_culture;

        protected CultureInfo m_uiCulture;

        /// <summary>
        /// Read once when the class is initialized; every new MutableContext starts with this value
        /// as its system name.
        /// </summary>
        protected static string defaultSystemName = Environment.MachineName;

        protected string m_systemName;

        protected string m_applicationName;

        protected string m_userName;

        /// <summary>
        /// Indicates if properties of this instance can be changed.
        /// </summary>
        public abstract bool IsMutable
        {
            get;
        }

        public abstract string[] PropertyNames
        {
            get;
        }

        public abstract int PropertyCount
        {
            get;
        }

        public abstract string GetPropertyName(int index);

        public abstract string GetProperty(int index);

        public abstract string GetProperty(string propertyName);

        public abstract void Refresh();

        public abstract void ClearProperties();

        public abstract void RemoveProperty(string propertyName);

        public abstract void SetProperty(string propertyName, string propertyValue);

        public abstract Context Copy();

        /// <summary>
        /// Returns the calling thread's own context, creating and storing a MutableContext on first
        /// access; later calls on that thread return the same instance, including any names or
        /// properties set on it.
        /// </summary>
        public static Context CurrentContext
        {
            get
            {
                // GetNamedDataSlot returns the same slot for the same name, so all threads look up
                // one shared slot while the data stored in it is per thread.
                LocalDataStoreSlot slot = Thread.GetNamedDataSlot(GUID);

                Context context = (Context) Thread.GetData(slot);
                // Null means this thread has not asked yet; the new context captures the thread's
                // state at this moment, so Refresh is needed to pick up later changes to its name,
                // culture or priority.
                if (context == null)
                {
                    context = new MutableContext();
                    Thread.SetData(slot, context);
                }
                return context;
            }
        }

        public string ApplicationName
        {
            get { return m_applicationName; }
            set { m_applicationName = value;  }
        }

        public string SystemName
        {
            get { return m_systemName; }
            set { m_systemName = value;  }
        }

        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        public string ThreadName
        {
            get { return m_threadName; }
        }

        public CultureInfo Culture
        {
            get { return m_culture; }
        }

        public CultureInfo UICulture
        {
            get { return m_uiCulture; }
        }

        public ThreadPriority ThreadPriority
        {
            get { return m_threadPriority; }
        }

        #region Private Classes

        //=====================================================================
        // Private Classes
        //=====================================================================

        private sealed class MutableContext : Context
        {
            /// <summary>
            /// Maps each property name to its string value; SetProperty, RemoveProperty and
            /// ClearProperties keep the count and the sorted-name cache in step with it.
            /// </summary>
            private Hashtable m_properties;

            /// <summary>
            /// Cache of the keys, sorted, in slots 0 to m_propertyCount-1; it is valid only while
            /// m_arePropertyNamesChanged is false.
            /// </summary>
            private string[] m_propertyNames;

            private int m_propertyCount;

            /// <summary>
            /// Set when a key is added or removed; the next read by index or of PropertyNames
            /// rebuilds the cache and clears this flag.
            /// </summary>
            private bool m_arePropertyNamesChanged;

            #region Constructors

            public MutableContext()
            {
                // Both the table and the name cache start with 50 slots, so a context with fewer
                // than 50 properties never reallocates the cache.
                m_properties = new Hashtable(50, 0.5f);
                m_propertyNames = new string[50];
                m_propertyCount = 0;
                m_arePropertyNamesChanged = false;
                Thread currentThread = Thread.CurrentThread;
                m_threadName = currentThread.Name;
                m_culture = currentThread.CurrentCulture;
                m_uiCulture = currentThread.CurrentUICulture;
                m_threadPriority = currentThread.Priority;
                m_systemName = defaultSystemName;
                m_userName = Environment.UserName;

                // The setup's ApplicationName is preferred; a name is derived from the domain's
                // friendly name only when it is null.
                m_applicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName;
                if(m_applicationName == null)
                { 
                    m_applicationName = Thread.GetDomain().FriendlyName;
                    string lower = m_applicationName.ToLower();
                    for(int i = 0; i < FILE_EXTENSIONS.Length; i ++)
                    {
                        if(lower.EndsWith(FILE_EXTENSIONS[i]))
                        {
                            // Cuts the matched suffix by length from the original-case name, e.g.
                            // "Service.EXE" gives "Service"; the loop stops at the first suffix
                            // that matches.
                            m_applicationName = m_applicationName.Substring(0, m_applicationName.Length - FILE_EXTENSIONS[i].Length);
                            break;
                        }
                    }
                }
            }

            #endregion

            #region Private Properties

            public override int PropertyCount
            {
                get { return m_propertyCount; }
            }

            /// <summary>
            /// Returns a fresh array of the names in sorted order, so callers cannot alter the
            /// cache.
            /// </summary>
            public override string[] PropertyNames
            { 
                get
                {
                    if(m_arePropertyNamesChanged)
                    {
                        // The cache grows to twice the count when full. With 50 properties and a
                        // 50-slot cache, a 100-slot array is made. Otherwise the old entries are
                        // wiped so no stale names remain past the count.
                        if(m_propertyCount >= m_propertyNames.Length)
                            m_propertyNames = new string[m_propertyCount * 2];
                        else
                            Array.Clear(m_propertyNames, 0, m_propertyNames.Length);
                        if(m_propertyCount != 0)
                        {
                            IEnumerator enumerator = m_properties.Keys.GetEnumerator();
                            // Copies every key into consecutive slots from 0; the loop body is
                            // empty, and the assignment happens in the iterator part.
                            for(int i = 0; enumerator.MoveNext(); m_propertyNames[i ++] = (string) (enumerator.Current)) ;
                            // Only the first m_propertyCount slots are sorted, leaving the null
                            // tail alone; the index positions used by GetPropertyName and
                            // GetProperty(int) follow this order.
                            Array.Sort(m_propertyNames, 0, m_propertyCount);
                        }
                        m_arePropertyNamesChanged = false;
                    }

                    if(m_propertyCount == 0)
                        return EMPTY_STRING_ARRAY;

                    string[] result = new string[m_propertyCount];
                    Array.Copy(m_propertyNames, 0, result, 0, m_propertyCount);

                    return result;
                }
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Returns the name at a position in sorted order, rebuilding the cache first if keys
            /// changed; indices outside 0 to PropertyCount-1 throw IndexOutOfRangeException.
            /// </summary>
            public override string GetPropertyName(int index)
            {
                if(index < 0 || index >= m_propertyCount)
                    throw new IndexOutOfRangeException();

                if(m_arePropertyNamesChanged)
                {
                    if(m_propertyCount >= m_propertyNames.Length)
                        m_propertyNames = new string[m_propertyCount * 2];
                    else
                        Array.Clear(m_propertyNames, 0, m_propertyNames.Length);
                    if(m_propertyCount != 0)
                    {
                        IEnumerator enumerator = m_properties.Keys.GetEnumerator();
                        for(int i = 0; enumerator.MoveNext(); m_propertyNames[i ++] = (string) (enumerator.Current)) ;
                        Array.Sort(m_propertyNames, 0, m_propertyCount);
                    }
                    m_arePropertyNamesChanged = false;
                }

                return m_propertyNames[index];
            }

            /// <summary>
            /// Returns the value of the property whose name sits at this sorted position, so
            /// GetPropertyName(i) and GetProperty(i) describe the same entry.
            /// </summary>
            public override string GetProperty(int index)
            {
                if(index >= m_propertyCount)
                    throw new IndexOutOfRangeException();

                if(m_arePropertyNamesChanged)
                {
                    if(m_propertyCount >= m_propertyNames.Length)
                        m_propertyNames = new string[m_propertyCount * 2];
                    else
                        Array.Clear(m_propertyNames, 0, m_propertyNames.Length);

                    if(m_propertyCount != 0)
                    {
                        IEnumerator enumerator = m_properties.Keys.GetEnumerator();
                        for(int i = 0; enumerator.MoveNext(); m_propertyNames[i ++] = (string) (enumerator.Current)) ;
                        Array.Sort(m_propertyNames, 0, m_propertyCount);
                    }
                    m_arePropertyNamesChanged = false;
                }

                // Looks the value up by the cached name instead of storing values in the cache, so
                // a value overwritten by SetProperty is seen without a rebuild.
                return (string) m_properties[m_propertyNames[index]];
            }

            /// <summary>
            /// Direct table lookup; a null name and an unknown name both give null.
            /// </summary>
            public override string GetProperty(string propertyName)
            {
                if(propertyName == null)
                    return null;

                return (string) m_properties[propertyName];
            }

            /// <summary>
            /// Re-reads the thread fields from whatever thread calls it. Application, system and
            /// user names are filled only when null, so values assigned through their setters
            /// survive a refresh.
            /// </summary>
            public override void Refresh()
            {
                Thread currentThread = Thread.CurrentThread;
                m_threadName = currentThread.Name;
                m_culture = currentThread.CurrentCulture;
                m_uiCulture = currentThread.CurrentUICulture;
                m_threadPriority = currentThread.Priority;

                if(m_applicationName == null)
                { 
                    m_applicationName = AppDomain.CurrentDomain.SetupInformation.ApplicationName;
                    if(m_applicationName == null)
                    { 
                        m_applicationName = Thread.GetDomain().FriendlyName;
                        string lower = m_applicationName.ToLower();
                        for(int i = 0; i < FILE_EXTENSIONS.Length; i ++)
                        {
                            if(lower.EndsWith(FILE_EXTENSIONS[i]))
                            {
                                m_applicationName = m_applicationName.Substring(0, m_applicationName.Length - FILE_EXTENSIONS[i].Length);
                                break;
                            }
                        }
                    }
                }

                if(m_systemName == null)
                    m_systemName = Environment.MachineName;
                if(m_userName == null)
                    m_userName = Environment.UserName;
            }

            public override void ClearProperties()
            {
                m_properties.Clear();
                // The whole cache is cleared: names set since the last rebuild are counted but
                // not yet in it, so the count can exceed its length.
                Array.Clear(m_propertyNames, 0, m_propertyNames.Length);
                m_propertyCount = 0;
                m_arePropertyNamesChanged = false;
            }

            /// <summary>
            /// Ignores null and unknown names; the count drops and the cache is marked stale only
            /// when a key was actually removed.
            /// </summary>
            public override void RemoveProperty(string propertyName)
            {
                if(propertyName == null)
                    return;

                if(m_properties.ContainsKey(propertyName))
                {
                    m_properties.Remove(propertyName);
                    m_propertyCount --;
                    m_arePropertyNamesChanged = true;
                }
            }

            /// <summary>
            /// A null name throws ArgumentNullException; a null value removes the property instead
            /// of storing null, so the table never holds null values.
            /// </summary>
            public override void SetProperty(string propertyName, string propertyValue)
            {
                if(propertyName == null)
                    throw new ArgumentNullException();

                if(propertyValue == null)
                    RemoveProperty(propertyName);
                else
                {
                    // Only a new key changes the count and marks the name cache stale; overwriting
                    // an existing key keeps the cached order valid.
                    if(!m_properties.ContainsKey(propertyName))
                    {
                        m_arePropertyNamesChanged = true;
                        m_propertyCount ++;
                    }

                    m_properties[propertyName] = propertyValue;
                }
            }

            /// <summary>
            /// Snapshots the current state into an ImmutableContext; later changes to this context
            /// do not reach the copy.
            /// </summary>
            public override Context Copy()
            {
                return new ImmutableContext(this);
            }

            /// <summary>
            /// Indicates if properties of this instance can be changed.
            /// </summary>
            public override bool IsMutable
            {
                get { return true; }
            }

            #endregion
        }

        //=====================================================================

        private sealed class ImmutableContext : Context
        {
            /// <summary>
            /// Sorted names taken from the source's PropertyNames; propertyValues holds the
            /// matching values at the same indices.
            /// </summary>
            private string[] propertyNames;

            private string[] propertyValues;

            #region Constructors

            public ImmutableContext(MutableContext context)
            {
                m_threadName = context.m_threadName;
                m_culture = context.m_culture;
                m_uiCulture = context.m_uiCulture;
                m_threadPriority = context.m_threadPriority;
                m_applicationName = context.m_applicationName;
                m_systemName = context.m_systemName;
                m_userName = context.m_userName;

                // PropertyNames rebuilds the source's cache if needed and returns a fresh sorted
                // array, so this snapshot shares no array with the mutable context.
                propertyNames = context.PropertyNames;
                if(propertyNames.Length == 0)
                    propertyValues = EMPTY_STRING_ARRAY;
                else
                { 
                    propertyValues = new string[propertyNames.Length];
                    for(int i = 0; i < propertyValues.Length; i ++)
                        propertyValues[i] = context.GetProperty(propertyNames[i]);
                }
            }
 
             #endregion

            #region Private Properties

            public override int PropertyCount
            {
                get { return propertyNames.Length; }
            }
            
            /// <summary>
            /// Returns a copy of the snapshot names, so callers cannot change the snapshot.
            /// </summary>
            public override string[] PropertyNames
            {
                get
                {
                    int count = propertyNames.Length;

                    if(count == 0)
                        return EMPTY_STRING_ARRAY;
 
                    string[] outputs = new string[count];
                    Array.Copy(propertyNames, 0, outputs, 0, count);
                    return outputs;
                }
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// An out-of-range index throws IndexOutOfRangeException from the array access itself.
            /// </summary>
            public override string GetPropertyName(int index)
            {
                return propertyNames[index];
            }

            public override string GetProperty(int index)
            {
                return propertyValues[index];
            }

            /// <summary>
            /// Linear scan over the snapshot; a null name matches nothing and gives null, since no
            /// stored name equals null.
            /// </summary>
            public override string GetProperty(string propertyName)
            {
                for(int i = 0; i < propertyNames.Length; i ++)
                {
                    if(propertyNames[i].Equals(propertyName))
                        return propertyValues[i];
                }

                return null;
            }

            /// <summary>
            /// The mutators below accept calls and do nothing, so code written against Context can
            /// call them on either form without branching.
            /// </summary>
            public override void Refresh()
            {
            }

            public override void ClearProperties()
            {
            }

            public override void RemoveProperty(string propertyName)
            {
            }

            public override void SetProperty(string propertyName, string propertyValue)
            {
            }

            /// <summary>
            /// A snapshot cannot change, so it serves as its own copy.
            /// </summary>
            public override Context Copy()
            {
                return this;
            }

            /// <summary>
            /// Indicates if properties of this instance can be changed.
            /// </summary>
            public override bool IsMutable
            {
                get { return false; }
            }

            #endregion
        }

#endregion
    }
}
