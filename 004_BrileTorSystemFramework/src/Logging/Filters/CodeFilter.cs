using System;
using System.Collections;

namespace BrileTor.SystemFramework.Logging.Filters {
	/// <summary>
	/// A filter that filters on event codes of an <see cref='Event'/>.
	/// </summary>
	/// <remarks>
	/// <para>This filter accepts messages based on whether their event codes match any of the specified
	/// codes or not. Multiple codes are allowed and are matched irrespective of the order in which
	/// they are specified. If the same code is added several times, only one is kept.
	/// </para>
	/// <para><see cref='Matches'/> method checks if the given <see cref='Event'/>'s code matches with
	/// any of the specified codes.
	/// </para>
	/// </remarks>
	/// <example>
	/// The following example shows how to use <see cref='CodeFilter'/>.
	/// <code>
	/// Filter filter = new CodeFilter("Code1");
	/// </code>
	/// </example>
	public sealed class CodeFilter : Filter {
		/// <summary>Let us start off with having just the single code name in an array for faster access.</summary>
		private string[] codesArray;

		/// <summary>We might provide with more code names later</summary>
		private Hashtable codesMap = new Hashtable(100);

		/// <summary>we are keeping a count of how many code names we have in the map</summary> 
		private int codeCount;

		/// <summary>used for synchronizing purposes</summary>
		private readonly object monitor = new object(); 

		/// <summary>Used instead of null so that we can push it into the hashtable</summary>
		private static object NULL = new object();

		/// <summary>
		/// <see cref='codesArray'/> is a single element, if all the codes being added
		/// have the same value (being null is also a value). The isSingleCode flag is
		/// used to quick check this situaion, without having to go through the entire 
		/// codesArray
		/// </summary>
		private bool isSingleCode;

		/// <summary>This holds a copy of the Code string that makes this a single code filter</summary>
		private string singleCode;

		/// <summary>Utility constructor.</summary>
		private CodeFilter() {}
		
		/// <summary>
		/// Creates a <see cref='CodeFilter'/> object that filters the code of a 
		/// <see cref='Event'/> against the single given code.
		/// <br><b>Note:</b> Passing null as the <paramref name="code"/> value is a valid option.
		/// </br>
		/// </summary>
		/// <param name="code">An event code that forms the basis of filtering.</param>
		/// <returns>A <see cref='CodeFilter'/> instance.</returns>
		/// <remarks>
		/// Creates a new instance of the <see cref='CodeFilter'/> class.
		/// </remarks>
		public CodeFilter(string code) {
			// The array, the single-code flag and the map must describe the same set, because
			// Matches reads the flag and Codes reads the array without rebuilding them.
			codesArray = new string[1];
			codesArray[0] = code;
			isSingleCode = true;
			singleCode = code;
			// Hashtable rejects a null key, so null is stored under the shared NULL sentinel and
			// translated back to null when the array is rebuilt.
			if (code == null) codesMap.Add(NULL, NULL);
			else codesMap.Add(code, code);
			// codeCount must equal the number of map keys; RemoveCode relies on it to refuse
			// removing the last code.
			codeCount = 1;
		}

		/// <summary>
		/// Creates a <see cref='CodeFilter'/> object that filters the code of 
		/// a <see cref='Event'/> against the single given code.
		/// <br><b>Note:</b> Passing null as the <paramref name="code"/> value is a valid option.
		/// </br>
		/// </summary>
		/// <param name="code">An event code that forms the basis of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <returns>A <see cref='CodeFilter'/> instance.</returns>
		/// <remarks>
		/// Creates a new instance of the <see cref='CodeFilter'/> class.
		/// </remarks>
		public CodeFilter(string code, bool inclusive) {
			// Same setup as the one-argument constructor; only the inclusive mode differs.
			codesArray = new string[1];
			codesArray[0] = code;
			isSingleCode = true;
			singleCode = code;
			if (code == null) codesMap.Add(NULL, NULL);
			else codesMap.Add(code, code);
			codeCount = 1;
			// Assigned after the code set is built, so the filter mode is the only thing this
			// overload adds.
			m_isInclusive = inclusive;
		}

		/// <summary>
		/// Creates a <see cref='CodeFilter'/> object that filters the code of 
		/// <see cref='Event'/>s against the given set of <paramref name="codes"/>.
		/// <br><b>Note:</b> A null entry in <paramref name="codes"/> is a valid option.
		/// </br>
		/// </summary>
		/// <param name="codes">An array of event codes to form the basis of filtering.</param>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="codes"/> is null.</para>
		/// </exception>
		/// <exception cref='ArgumentException'>
		/// <para>Thrown when an empty <paramref name="codes"/> is passed into the constructor.</para>
		/// </exception>
		/// <remarks>
		/// Creates a new instance of the <see cref='CodeFilter'/> class.
		/// </remarks>
		public CodeFilter(string[] codes) {
			// A null array is rejected here, but null entries inside it are accepted and mapped to
			// NULL below.
			if (codes == null)
				throw new ArgumentNullException();
			// At least one entry is required so the filter never starts with an empty code set.
			if (codes.Length == 0)
				throw new ArgumentException("Must add at least one EventCode");
			object key;

			for (int i=0; i<codes.Length; ++i) {
				key = codes[i];
				// Duplicates collapse here, so {"A", "A", null} gives two keys: "A" and NULL.
				if (key == null) key = NULL;
				if (!codesMap.ContainsKey(key))
					codesMap.Add(key, key);
			}

			// The count comes from the distinct keys, not from codes.Length; {"A", "A"} gives 1.
			codeCount = codesMap.Keys.Count;
            
			if (codeCount == 1) {
				// With one distinct key every entry holds the same value, so codes[0] is that
				// value, including when it is null.
				singleCode = codes[0];
				codesArray = new string[1];
				codesArray[0] = singleCode;
				isSingleCode = true;
				// Returning early skips the enumeration below, which would otherwise rebuild the
				// same one-element array.
				return;
			}

			isSingleCode = false;
			singleCode = null;
			codesArray = new string[codeCount];
			// Hashtable key order is not defined, so codesArray and Codes give no guaranteed
			// order.
			IEnumerator iterator = codesMap.Keys.GetEnumerator();
			
			for (int i=0; i<codeCount; ++i) {
				iterator.MoveNext();
				key = iterator.Current;
				// Reference comparison against the sentinel turns the stored placeholder back into
				// a null entry.
				if (key == NULL) codesArray[i] = null;
				else codesArray[i] = (string)key;
			}
		}

		/// <summary>
		/// Creates a <see cref='CodeFilter'/> object that filters the code of
		/// <see cref='Event'/>s against the given set of <paramref name="codes"/>.
		/// <br><b>Note:</b> A null entry in <paramref name="codes"/> is a valid option.
		/// </br>
		/// </summary>
		/// <param name="codes">An array of event codes to form the basis of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <remarks>
		/// Creates a new instance of the <see cref='CodeFilter'/> class.
		/// </remarks>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="codes"/> is null.</para>
		/// </exception>
		/// <exception cref='ArgumentException'>
		/// <para>Thrown when an empty <paramref name="codes"/> is passed into the constructor.</para>
		/// </exception>
		public CodeFilter(string[] codes, bool inclusive) {
			// Same rules as the constructor without the mode argument: null array rejected, empty
			// array rejected.
			if (codes == null)
				throw new ArgumentNullException();
			if (codes.Length == 0)
				throw new ArgumentException("Must add at least one EventCode");
			object key;

			for (int i=0; i<codes.Length; ++i) {
				key = codes[i];
				// Null entries become the NULL sentinel because Hashtable refuses null keys.
				if (key == null) key = NULL;
				if (!codesMap.ContainsKey(key))
					codesMap.Add(key, key);
			}
			
			// The distinct-key count decides whether the single-code fast path applies.
			codeCount = codesMap.Keys.Count;
			
			if (codeCount == 1) {
				// Every entry shares one value here, so codes[0] stands for the whole set.
				singleCode = codes[0];
				codesArray = new string[1];
				codesArray[0] = singleCode;
				isSingleCode = true;
			}
			else {
				isSingleCode = false;
				singleCode = null;
				codesArray = new string[codeCount];
				// The array order follows Hashtable enumeration and is not stable across changes.
				IEnumerator iterator = codesMap.Keys.GetEnumerator();
				
				for (int i=0; i<codeCount; ++i) {
					iterator.MoveNext();
					key = iterator.Current;
					if (key == NULL) codesArray[i] = null;
					else codesArray[i] = (string)key;
				}
			}

			// Set last, after the code set is complete.
			m_isInclusive = inclusive;
		}

		/// <summary>
		/// Adds a <paramref name="code"/> to the set of codes
		/// on which this filter checks for matches.  If the code is
		/// already contained in the set, this method has no effect.
		/// <br><b>Note:</b> Passing null as the <paramref name="code"/> value is a valid option.
		/// </br>
		/// </summary>
		/// <param name="code">Code to add to the set for this filter.</param>
		/// <remarks>
		///   <para>Adds the <paramref name="code"/> to an existing filter. This new code will
		/// be used to check for a match when the interface <see cref='Matches'/> is called.</para>
		/// </remarks>
		public void AddCode(string code) {
			// Null goes under the NULL sentinel because Hashtable cannot hold a null key.
			if (code == null) {
				lock (monitor) {
					if (!codesMap.ContainsKey(NULL)) {
						codesMap.Add(NULL, NULL);
						// Clearing the array forces Codes to rebuild it lazily from the map on the
						// next read.
						codesArray = null;
						codeCount++;
						// Any successful add leaves more than one code, so the single-code fast
						// path in Matches must be turned off.
						isSingleCode = false;
						singleCode = null;
					}
				}
			}
			else {
				lock (monitor) {
					// A code already present is ignored, so codeCount rises only for a new key.
					if (!codesMap.ContainsKey(code)) {
						codesMap.Add(code, code);
						codesArray = null;
						codeCount++;
						isSingleCode = false;
						singleCode = null;
					}
				}
			}
		}

		/// <summary>
		/// Removes <paramref name="code"/> from the set of codes
		/// on which this filter checks for matches.  If the code is
		/// not contained in the set, nothing happens.
		/// <br><b>Note:</b> Passing null as the <paramref name="code"/> value is a valid option.
		/// </br>
		/// </summary>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when the filter holds only one code.</para>
		/// </exception>
		/// <param name="code">
		/// Code to remove from the set for this filter.</param>
		/// <remarks>
		///   <para>Removes the <paramref name="code"/> from an existing filter. The removed code is
		/// no longer used to check for a match when the interface <see cref='Matches'/> is called.</para>
		/// </remarks>
		public void RemoveCode(string code) {
			// The last-code check comes before the lookup, so with one code even removing an
			// absent code throws.
			if (code == null) {
				lock (monitor) {
					if (codeCount == 1)
						throw new ApplicationException("Can't remove the last EventCode from the filter");
					if (codesMap.ContainsKey(NULL)) {
						codesMap.Remove(NULL);
						// Dropping the array makes Codes rebuild it from the map; isSingleCode
						// stays false even if one code remains, so Matches takes the map lookup.
						codesArray = null;
						codeCount--;
					}
				}
			}
			else {
				lock (monitor) {
					// This guard keeps the set from becoming empty, which the constructors also
					// forbid.
					if (codeCount == 1)
						throw new ApplicationException("Can't remove the last EventCode from the filter");
					if (codesMap.ContainsKey(code)) {
						// The array is cleared only when something was removed; absent codes leave
						// state untouched.
						codesMap.Remove(code);
						codesArray = null;
						codeCount--;
					}
				}
			}
		}

		/// <summary>
		/// A set of codes that form the basis of the filtering operation on an event's code.
		/// </summary>
		/// <remarks>
		/// This propery returns a copy of the internal set. So updates to the returned set would
		/// have no effect on the filters datastructure.
		/// </remarks>
		public string[] Codes {
			get {
				string[] value;

				lock (monitor) {
					// A null array means an Add or Remove changed the map since the last rebuild,
					// so it is rebuilt under the same lock.
					if (codesArray == null) {
						codesArray = new string[codeCount];
						IEnumerator iterator = codesMap.Keys.GetEnumerator();
						
						for (int i=0; i<codeCount; ++i) {
							iterator.MoveNext();
							if (iterator.Current == NULL)
								codesArray[i] = null;
							else
								codesArray[i] = (string)iterator.Current;
						}
					}

					// Callers get a copy, so changing the returned array cannot alter the filter.
					value = new string[codeCount];
					Array.Copy(codesArray, 0, value, 0, codeCount);
				}

				return value;
			}
		}

		/// <summary>
		/// Tests if the code in a <see cref="Event"/> matches with those provided
		///  to the <see cref="CodeFilter"/> object.
		/// </summary>
		/// <param name="_event">The message object that has to be filtered.</param>
		/// <returns>true, if the code matches with any of those of the filter;
		/// false, otherwise.</returns>
		/// <remarks>
		/// <para>Examines the given <paramref name="_event"/>'s
		/// code with the set of codes held by the filter.</para>
		/// </remarks>
		protected override bool Matches(Event _event) {
			// Matches takes the lock, so the flag and the single code are read as AddCode left
			// them. The single-code path compares with ==, which for strings compares values, and
			// null equals null.
			lock (monitor) {
				if (isSingleCode) return singleCode == _event.Code;
				else if (_event.Code == null) return codesMap.ContainsKey(NULL);
				else return codesMap.ContainsKey(_event.Code);
			}
		} 
	}
}
