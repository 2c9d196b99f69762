using System;
using System.Collections;

namespace BrileTor.SystemFramework.Logging.Filters {
	/// <summary>
	/// Creates a composite filter out of two or more filters.
	/// </summary>
	/// <remarks>
	/// Depending on the type of the filter, composite makes a logical AND or OR of
	/// the children's results. If the composite filter is inclusive, then it does a logical AND
	/// and if it is exclusive then it does a logical OR.
	/// </remarks>
	/// <example>
	/// The following example shows how to construct a <see cref='CompositeFilter'/> consisting
	/// of 2 per-defined filters:
	/// <code>
	/// CompositeFilter compositeFilter = new CompositeFilter();
	/// compositeFilter.AddChild(new CodeFilter("Code1"));
	/// compositeFilter.AddChild(new SystemNameFilter("Host1"));
	/// </code>
	/// </example>
	public sealed class CompositeFilter : Filter {
        /// <summary>A list of children that are not accessed very frequently.</summary>
		private ArrayList filterList;

        /// <summary>An array of children for fast access.</summary>
        private Filter[] filterArray;

        /// <summary>used for synchronizing purposes</summary>
        readonly object monitor = new object();

        /// <summary>
		/// Creates an empty <see cref='CompositeFilter'/> object with an inclusive
		/// operator of logical AND.
		/// </summary>
		/// <returns>The composite filter.</returns>
		public CompositeFilter() {
            // Starts with zero children; with no children Accepts returns true when inclusive and
            // false when exclusive.
            filterList = new ArrayList(20);
            // filterArray is never null, so Accepts and Children can read it without a check.
            filterArray = new Filter[0];
			// The default mode is inclusive, which makes Accepts an AND over the children.
			m_isInclusive = true;
		}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 1 <see cref='Filter'/> specified, with an inclusive operator of logical AND.
		/// </summary>
		/// <param name="filter1">Child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1)
            : this(new Filter[] {filter1}) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 2 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2)
            : this(new Filter[] {filter1, filter2}) {}

        /// <summary>
		/// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 3 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
		/// </summary>
		/// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
		/// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2,
            Filter filter3) : this(new Filter[] {filter1, filter2,
            filter3 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 4 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2,
            Filter filter3, Filter filter4) : this(new Filter[] {filter1,
            filter2, filter3, filter4 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 5 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <param name="filter5">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2,
            Filter filter3, Filter filter4, Filter filter5) : this(
            new Filter[] {filter1, filter2, filter3, filter4, filter5 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 6 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <param name="filter5">A child <see cref='Filter'/>.</param>
        /// <param name="filter6">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2,
            Filter filter3, Filter filter4, Filter filter5, Filter filter6)
            : this(new Filter[] {filter1, filter2, filter3, filter4, filter5,
            filter6 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 7 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <param name="filter5">A child <see cref='Filter'/>.</param>
        /// <param name="filter6">A child <see cref='Filter'/>.</param>
        /// <param name="filter7">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2,
            Filter filter3, Filter filter4, Filter filter5, Filter filter6,
            Filter filter7) : this(new Filter[] {filter1, filter2, filter3,
            filter4, filter5, filter6, filter7 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 8 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <param name="filter5">A child <see cref='Filter'/>.</param>
        /// <param name="filter6">A child <see cref='Filter'/>.</param>
        /// <param name="filter7">A child <see cref='Filter'/>.</param>
        /// <param name="filter8">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2, Filter filter3,
            Filter filter4, Filter filter5, Filter filter6, Filter filter7,
            Filter filter8) : this(new Filter[] {filter1, filter2, filter3,
            filter4, filter5, filter6, filter7, filter8 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 9 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <param name="filter5">A child <see cref='Filter'/>.</param>
        /// <param name="filter6">A child <see cref='Filter'/>.</param>
        /// <param name="filter7">A child <see cref='Filter'/>.</param>
        /// <param name="filter8">A child <see cref='Filter'/>.</param>
        /// <param name="filter9">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2, Filter filter3,
            Filter filter4, Filter filter5, Filter filter6, Filter filter7,
            Filter filter8, Filter filter9) : this(new Filter[]
            { filter1, filter2, filter3, filter4, filter5, filter6, filter7,
            filter8, filter9 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of 10 <see cref='Filter'/>s specified, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filter1">A child <see cref='Filter'/>.</param>
        /// <param name="filter2">A child <see cref='Filter'/>.</param>
        /// <param name="filter3">A child <see cref='Filter'/>.</param>
        /// <param name="filter4">A child <see cref='Filter'/>.</param>
        /// <param name="filter5">A child <see cref='Filter'/>.</param>
        /// <param name="filter6">A child <see cref='Filter'/>.</param>
        /// <param name="filter7">A child <see cref='Filter'/>.</param>
        /// <param name="filter8">A child <see cref='Filter'/>.</param>
        /// <param name="filter9">A child <see cref='Filter'/>.</param>
        /// <param name="filter10">A child <see cref='Filter'/>.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter filter1, Filter filter2, Filter filter3,
            Filter filter4, Filter filter5, Filter filter6, Filter filter7,
            Filter filter8, Filter filter9, Filter filter10) : this(
            new Filter[] { filter1, filter2, filter3, filter4, filter5,
            filter6, filter7, filter8, filter9, filter10 }) {}

        /// <summary>
        /// Creates a <see cref='CompositeFilter'/> object that constructs a composite
        /// out of the specified <see cref='Filter'/> array, with an inclusive operator of logical AND.
        /// </summary>
        /// <param name="filters">An array of child <see cref='Filter'/>s.</param>
        /// <returns>The composite filter.</returns>
        public CompositeFilter(Filter[] filters) {
            // A null array is treated as no children instead of throwing.
            if (filters == null) {
                filters = new Filter[0];
            }

            // Create an array list of the size of the number of filters being
            // passed in initially plus a small increment. This way the number
            // of resize operations is kept to a minimum.
            filterList = new ArrayList(filters.Length+5);
            
            // Each child is kept once; nulls are skipped and duplicates are found with
            // ArrayList.Contains, which uses Equals.
            Filter filter;
            
            for (int i=0; i<(filters.Length); ++i) {
                filter = filters[i];
                if (filter != null && !filterList.Contains(filter))
                    filterList.Add(filter);
            }
            
            // The array snapshot must be built after the list is final, because Accepts reads only
            // the array.
            filterArray = new Filter[filterList.Count];
            filterList.CopyTo(filterArray);
            
            // Array-based constructors always start inclusive.
            m_isInclusive = true; // default is AND
        }

        /// <summary>
		/// Adds the specified <paramref name="filter"/> to the
        /// set of <paramref name="filter"/>s being used to create this
        /// composite. If the specified <paramref name="filter"/> is null, then
        /// an exception is thrown.
		/// </summary>
		/// <param name="filter">
		/// Specifies a <see cref='Filter'/> to be added to the
		/// existing <see cref='CompositeFilter'/>.
		/// </param>
        /// <exception cref='ArgumentNullException'>
        /// <para>Thrown when <paramref name="filter"/> is null.</para>
        /// </exception>
        /// <remarks>
        /// Adds the child filter to the existing composite filter. The child filter and
        /// it's behavior i.e., inclusive/exclusive as specified while constructing it
        /// is considered while finding a match on the composite filter.
        /// </remarks>
        public void AddChild(Filter filter) {
            // Null children are rejected, so Accepts never calls a method on a null entry.
            if (filter == null)
                throw new ArgumentNullException();

            Filter[] tmp;

            // A new array is built and swapped in whole, never edited in place, so a reader
            // holding the old array sees a consistent set.
            lock (monitor) {
                // Adding a filter that is already present does nothing, so no child is counted
                // twice.
                if (!filterList.Contains(filter))  {
                    filterList.Add(filter);
                    tmp = new Filter[filterList.Count];
                    filterList.CopyTo(tmp);
                    filterArray = tmp;
                }
            }
        }

        /// <summary>
		/// Removes the specifies <paramref name="filter"/> from
        /// the composite filter if it exists. If the specified filter
        /// does not exist, this method has no effect. If the
        /// specified <paramref name="filter"/> is null, an exception is
        /// thrown.
		/// </summary>
		/// <param name="filter">
		/// <see cref='Filter'/> to be removed from the existing <see cref='CompositeFilter'/>.
		/// </param>
        /// <exception cref='ArgumentNullException'>
        /// <para>Thrown when <paramref name="filter"/> is null.</para>
        /// </exception>
        /// <remarks>
        /// Removes the child filter from an existing composite filter. The child filter
        /// is no longer used while determining a match for the composite filter.
        /// </remarks>
        public void RemoveChild(Filter filter) {
			// Null is rejected even though removing null would otherwise have no effect.
			if (filter == null)
				throw new ArgumentNullException();

            Filter[] tmp;

            // Copy-on-write like AddChild: Accepts may still be running over the previous array.
            lock (monitor) {
                if (filterList.Contains(filter)) {
                    filterList.Remove(filter);
                    tmp = new Filter[filterList.Count];
                    filterList.CopyTo(tmp);
                    filterArray = tmp;
                }
            }
        }

        /// <summary>
        /// Clears all the filters from the composite filter. Note that the children's
        /// inclusive property remains as is.
        /// </summary>
        public void ClearChildren() {
            // Swapping in a fresh empty array leaves any running Accepts with its own snapshot.
            lock (monitor) {
                filterList.Clear();
                filterArray = new Filter[0];
            }
        }

        /// <value>Provides the filters that are part of this composite.</value>
		/// <remarks>
        /// This property returns a copy of the internal set. So updates to the returned set would
        /// have no effect on the filters datastructure.
        /// </remarks>
        public Filter[] Children {
            // Reads without the lock; a single reference read gives one consistent snapshot of the
            // children.
            get {
                // filterArray is never null
                Filter[] tmp = filterArray, value = new Filter[tmp.Length];
                // A copy is returned so callers cannot change the live child array.
                Array.Copy(tmp, 0, value, 0, tmp.Length);
				return value;
            }
        }

        /// <summary>
		/// Tests if the log <paramref name="_event"/> is accepted by the child filters
		/// of the composite filter.
		/// </summary>
		/// <param name="_event">
		/// The message object that has to be filtered.
		/// </param>
		/// <returns>
		/// When inclusive, <c>true</c> if every child filter accepts the log <paramref name="_event"/>;
        /// when exclusive, <c>true</c> if any child filter accepts it; <c>false</c>, otherwise.
        /// </returns>
		/// <remarks>
        /// Delegates to the <see cref='Filter.Accepts'/> method of every contained filter.
        /// </remarks>
        public override bool Accepts(Event _event) {
            // The filterArray is always stable throughout the method
            Filter[] filterArray = this.filterArray;

            // Inclusive means AND and stops at the first reject; with no children it returns true.
            if (m_isInclusive) {
	            // Must satisfy ALL child filters to return true
                for (int i=0; i<filterArray.Length; ++i)
                    if (!filterArray[i].Accepts(_event)) return false;

                // Reached only when every child accepted, or when there are no children.
                return true;
            }
            else {
                // Must satisfy ANY of the child filters to return true
                for (int i=0; i<filterArray.Length; ++i)
                    if (filterArray[i].Accepts(_event)) return true;

                // Exclusive means OR; with no children nothing accepts, so it returns false.
                return false;
            }
        }
    }
}
