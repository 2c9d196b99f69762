using System;
using System.Collections;

namespace BrileTor.SystemFramework.Logging.Filters {
    /// <summary>
    /// A filter that filters on the system names of an <see cref='Event'/>.
    /// </summary>
    /// <remarks>
    /// <para>This filter accepts messages based on whether the system name of their
    /// <see cref='Context'/> matches any of the specified names or not. Multiple <see cref='SystemNames'/> are allowed and
    /// are matched irrespective of the order in which they are specified. If the same system name is added several times, only one is kept.
    /// </para>
    /// <para><see cref='Matches'/> method checks if the given <see cref='Event'/>'s system name matches with
    /// any of the specified system name.
    /// </para>
    /// </remarks>
    /// <example>
    /// The following example shows how to use <see cref='SystemNameFilter'/>.
    /// <code>
    /// Filter filter = new SystemNameFilter("Host1");
    /// </code>
    /// </example>
    public sealed class SystemNameFilter : Filter {

        /// <summary>Let us start off with having just the single name in an array for faster access.</summary>
        private string[] namesArray;

        /// <summary>We might provide with more system names later</summary>
        private Hashtable namesMap = new Hashtable(100);

        /// <summary>we are keeping a count of how many system names we have in the map</summary> 
        private int nameCount;

        /// <summary>used for synchronizing purposes</summary>
        private readonly object monitor = new object(); 

        /// <summary>Used instead of null so that we can push it into the hashtable</summary>
        private static object NULL = new object();

        /// <summary>
        /// <see cref='namesArray'/> is a single element, if all the names being added
        /// have the same value (being null is also a value). The isSingleName flag is used to
        /// quick check this situaion, without having to go through the entire namesArray
        /// </summary>
        private bool isSingleName;

        /// <summary>This holds a copy of the names string that makes this a single name filter</summary>
        private string singleName;

        /// <summary>Utility constructor.</summary>
        private SystemNameFilter() {}
        
        /// <summary>
        /// Creates a <see cref='SystemNameFilter'/> object that filters the system name of a 
        /// <see cref='Event'/> against the single given name.
        /// <br><b>Note:</b> Passing null as the <paramref name="name"/> value is a valid option.
        /// </br>
        /// </summary>
        /// <param name="name">A system name that forms the basis of filtering.</param>
        /// <returns>A <see cref='SystemNameFilter'/> instance.</returns>
        /// <remarks>
        /// Creates a new instance of the <see cref='SystemNameFilter'/> class.
        /// </remarks>
        public SystemNameFilter(string name) {
            // The array, the single-name flag and the map must describe the same set, because
            // Matches reads the flag and SystemNames reads the array.
            namesArray = new string[1];
            namesArray[0] = name;
            isSingleName = true;
            singleName = name;
            // Hashtable rejects null keys, so a null name is stored under the NULL sentinel.
            if (name == null) namesMap.Add(NULL, NULL);
            else namesMap.Add(name, name);
            // nameCount must equal the number of map keys; RemoveSystemName relies on it to keep
            // at least one name.
            nameCount = 1;
        }

        /// <summary>
        /// Creates a <see cref='SystemNameFilter'/> object that filters the system name of 
        /// a <see cref='Event'/> against the single given name.
        /// <br><b>Note:</b> Passing null as the <paramref name="name"/> value is a valid option.
        /// </br>
        /// </summary>
        /// <param name="name">A system name that forms the basis of filtering.</param>
        /// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
        /// black-list (false).</param>
        /// <returns>A <see cref='SystemNameFilter'/> instance.</returns>
        /// <remarks>
        /// Creates a new instance of the <see cref='SystemNameFilter'/> class.
        /// </remarks>
        public SystemNameFilter(string name, bool inclusive) {
            // Same setup as the one-argument constructor, plus the mode.
            namesArray = new string[1];
            namesArray[0] = name;
            isSingleName = true;
            singleName = name;
            if (name == null) namesMap.Add(NULL, NULL);
            else namesMap.Add(name, name);
            nameCount = 1;
            // Only the filter mode differs from the single-name constructor.
            m_isInclusive = inclusive;
        }

        /// <summary>
        /// Creates a <see cref='SystemNameFilter'/> object that filters the system name of 
        /// <see cref='Event'/>s against the given set of <paramref name="names"/>.
        /// <br><b>Note:</b> A null entry in <paramref name="names"/> is a valid option.
        /// </br>
        /// </summary>
        /// <param name="names">An array of system names to form the basis of filtering.</param>
        /// <exception cref='ArgumentNullException'>
        /// <para>Thrown when <paramref name="names"/> is null.</para>
        /// </exception>
        /// <exception cref='ArgumentException'>
        /// <para>Thrown when an empty <paramref name="names"/> is passed into the constructor.</para>
        /// </exception>
        /// <remarks>
        /// Creates a new instance of the <see cref='SystemNameFilter'/> class.
        /// </remarks>
        public SystemNameFilter(string[] names) {
            // A null array is rejected, but null names inside it are allowed.
            if (names == null)
                throw new ArgumentNullException();
            // At least one entry is required so the set never starts empty.
            if (names.Length == 0)
                throw new ArgumentException("Must add at least one name");

            object key;

            for (int i=0; i<names.Length; ++i) {
                key = names[i];
                // Duplicates collapse, so {"H", "H", null} gives two keys: "H" and NULL.
                if (key == null) key = NULL;
                if (!namesMap.ContainsKey(key))
                    namesMap.Add(key, key);
            }

            // Counted from the distinct keys; {"H", "H"} gives 1 and takes the single-name path.
            nameCount = namesMap.Keys.Count;
            
            if (nameCount == 1) {
                // With one distinct key, names[0] holds that value, even when it is null.
                singleName = names[0];
                namesArray = new string[1];
                namesArray[0] = singleName;
                isSingleName = true;
                // Returning early skips rebuilding the array from the map.
                return;
            }

            isSingleName = false;
            singleName = null;
            namesArray = new string[nameCount];
            // Hashtable enumeration order is not defined, so the array order is not guaranteed.
            IEnumerator iterator = namesMap.Keys.GetEnumerator();
            
            for (int i=0; i<nameCount; ++i) {
                iterator.MoveNext();
                key = iterator.Current;
                // The NULL sentinel is turned back into a null entry.
                if (key == NULL) namesArray[i] = null;
                else namesArray[i] = (string)key;
            }
        }

        /// <summary>
        /// Creates a <see cref='SystemNameFilter'/> object that filters the system name of
        /// <see cref='Event'/>s against the given set of <paramref name="names"/>.
        /// <br><b>Note:</b> A null entry in <paramref name="names"/> is a valid option.
        /// </br>
        /// </summary>
        /// <param name="names">An array of system names to form the basis of filtering.</param>
        /// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
        /// black-list (false).</param>
        /// <remarks>
        /// Creates a new instance of the <see cref='SystemNameFilter'/> class.
        /// </remarks>
        /// <exception cref='ArgumentNullException'>
        /// <para>Thrown when <paramref name="names"/> is null.</para>
        /// </exception>
        /// <exception cref='ArgumentException'>
        /// <para>Thrown when an empty <paramref name="names"/> is passed into the constructor.</para>
        /// </exception>
        public SystemNameFilter(string[] names, bool inclusive) {
            // Same rules as the constructor without the mode argument.
            if (names == null)
                throw new ArgumentNullException();
            if (names.Length == 0)
                throw new ArgumentException("Must add at least one name");

            object key;

            for (int i=0; i<names.Length; ++i) {
                key = names[i];
                // Null entries become the sentinel because Hashtable refuses null keys.
                if (key == null) key = NULL;
                if (!namesMap.ContainsKey(key))
                    namesMap.Add(key, key);
            }
            
            // The distinct-key count decides whether the single-name fast path applies.
            nameCount = namesMap.Keys.Count;
            
            if (nameCount == 1) {
                // All entries share one value here.
                singleName = names[0];
                namesArray = new string[1];
                namesArray[0] = singleName;
                isSingleName = true;
            }
            else {
                isSingleName = false;
                singleName = null;
                namesArray = new string[nameCount];
                // The order follows Hashtable enumeration.
                IEnumerator iterator = namesMap.Keys.GetEnumerator();

                for (int i=0; i<nameCount; ++i) {
                    iterator.MoveNext();
                    key = iterator.Current;
                    if (key == NULL) namesArray[i] = null;
                    else namesArray[i] = (string)key;
                }
            }

            // Set last, after the name set is built.
            m_isInclusive = inclusive;
        }

		/// <summary>
		/// The name used to add a system name to the set of system names
		/// on which this filter checks for matches.  If the name is
        /// already contained in the set, this method has no effect.
        /// <br><b>Note:</b> Passing null as the <paramref name="name"/> value is a valid option.
        /// </br>
        /// </summary>
        /// <param name="name">SystemName to add to the set.</param>
        /// <remarks>
        ///   <para>Adds the <paramref name="name"/> to an existing filter. This new name will
        /// be used to check for a match when the interface <see cref='Matches'/> is called.</para>
        /// </remarks>
        public void AddSystemName(string name) {
            // Null is stored under the NULL sentinel.
            if (name == null) {
                lock (monitor) {
                    if (!namesMap.ContainsKey(NULL)) {
                        namesMap.Add(NULL, NULL);
                        // Clearing the array makes SystemNames rebuild it lazily from the map.
                        namesArray = null;
                        nameCount++;
                        // A successful add always leaves more than one name, so the single-name
                        // fast path is turned off.
                        isSingleName = false;
                        singleName = null;
                    }
                }
            }
            else {
                lock (monitor) {
                    // A name already present is ignored, so nameCount rises only for a new key.
                    if (!namesMap.ContainsKey(name)) {
                        namesMap.Add(name, name);
                        namesArray = null;
                        nameCount++;
                        isSingleName = false;
                        singleName = null;
                    }
                }
            }
        }

		/// <summary>
		/// The name of a system name to be removed from the set of names
		/// on which this filter checks for matches.  If the name is
		/// not contained in the set, nothing happens.
        /// <br><b>Note:</b> Passing null as the <paramref name="name"/> value is a valid option.
        /// </br>
        /// </summary>
        /// <exception cref='ApplicationException'>
        /// <para>Thrown when the filter holds only one name.</para>
        /// </exception>
        /// <param name="name">
        	/// Remove system name from the set for this filter.</param>
        /// <remarks>
        ///   <para>Removes the <paramref name="name"/> from an existing filter. The removed name is
        /// no longer used to check for a match when the interface <see cref='Matches'/> is called.</para>
        /// </remarks>
        public void RemoveSystemName(string name) {
        	// Null is looked up under the NULL sentinel.
        	if (name == null) {
                lock (monitor) {
                    // The last-name check comes before the lookup, so with one name even removing
                    // an absent name throws.
                    if (nameCount == 1)
                        throw new ApplicationException("Can't remove the last name from the filter");
                    if (namesMap.ContainsKey(NULL)) {
                        namesMap.Remove(NULL);
                        // isSingleName is not restored, so after removals Matches always uses the
                        // map lookup.
                        namesArray = null;
                        nameCount--;
                    }
                }
        	}
        	else {
                lock (monitor) {
                    // This guard keeps the name set from becoming empty.
                    if (nameCount == 1)
                        throw new ApplicationException("Can't remove the last name from the filter");
                    if (namesMap.ContainsKey(name)) {
                        namesMap.Remove(name);
                        // Only a real removal clears the cached array.
                        namesArray = null;
                        nameCount--;
                    }
                }
        	}
        }

        /// <summary>
        /// A set of system name's that form the basis of filtering opertaion on an <c>SystemName</c>.
        /// </summary>
        /// <remarks>
        /// This propery returns a copy of the internal set. So updates to the returned set would
        /// have no effect on the filters datastructure.
        /// </remarks>
        public string[] SystemNames {
            get {
                string[] value;

                lock (monitor) {
                    // A null array means the map changed, so it is rebuilt here under the lock.
                    if (namesArray == null) {
                        namesArray = new string[nameCount];
                        IEnumerator iterator = namesMap.Keys.GetEnumerator();
                        
                        for (int i=0; i<nameCount; ++i) {
                            iterator.MoveNext();
                            if (iterator.Current == NULL)
                                namesArray[i] = null;
                            else
                                namesArray[i] = (string)iterator.Current;
                        }
                    }

                    // Callers get a copy, not the internal array.
                    value = new string[nameCount];
                    Array.Copy(namesArray, 0, value, 0, nameCount);
                }

                return value;
            }
        }

        /// <summary>
        /// Tests if the system name in a <see cref="Event"/>'s context matches with those provided
        ///  to the <see cref="SystemNameFilter"/> object.
        /// </summary>
        /// <param name="_event">The message object that has to be filtered.</param>
        /// <returns>true, if the system name matches with any of those of the filter;
        /// false, otherwise, or when the event has no context.</returns>
        /// <remarks>
        /// <para>Examines the given <paramref name="_event"/>'s
        /// system name with the set of system names held by the filter.</para>
        /// </remarks>
        protected override bool Matches(Event _event) {
        	Context context = _event.Context;
        	// An event without a context never matches. In exclusive mode this means the event
        	// passes the block-list, assuming the base class inverts the result.
        	if (context == null) return false;
        	
            // Names are compared case-sensitively by ordinal value, in both the single-name path
            // and the Hashtable lookup, under the lock that AddSystemName takes.
            lock (monitor) {
                if (isSingleName)
                    return string.Equals(singleName, context.SystemName);
                else if (context.SystemName == null)
                    return namesMap.ContainsKey(NULL);
                else
                    return namesMap.ContainsKey(context.SystemName);
            }
        } 
    }
}
