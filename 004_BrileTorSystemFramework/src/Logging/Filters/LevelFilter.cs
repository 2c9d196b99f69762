using System;
using System.Collections;

namespace BrileTor.SystemFramework.Logging.Filters {
	/// <summary>
	/// A filter that filters on the severity levels of a log message.  This filter can function in
	/// either black-list or white-list mode just like all the other filters can. It uses the Flags
	/// technique to compare log severities, directly substituting bit operation for equals() implementations
	/// in order to improve performance. For user-defined log levels, the levels are compared by reference.
	/// </summary>
	/// <example>
	/// The following example shows how to construct a level filter.
	/// <code>Filter filter = new LevelFilter(Level.CRITICAL);</code>
	/// </example>
	public sealed class LevelFilter : Filter {
		/// <summary>
		/// Holds a sorted array of levels - to allow binary searches on it
		/// Insertions/Deletions are rare here
		/// This is alo used to find the user-defined levels faster
		/// </summary>
		private Level[] levelsArray;

		/// <summary>
		/// Holds a map indexed on the level as a key - used to check if a level exists in the
		/// current list
		/// </summary>
		private Hashtable levelsMap = new Hashtable();

		/// <summary>A list of levels for easy addition and removal</summary>
		private ArrayList levelsList = new ArrayList();

		/// <summary>
		/// This variable holds the flags for pre-defined severity levels mapped to an integer.
		/// When flags are manipulated for pre-defined levels, it is OR'ed in or OR'ed out with this variable.
		/// When the flags have to be tested, the flags are tested against this.
		/// </summary>
		private int levelFlags = 0;

		/// <summary>used for synchronizing purposes</summary>
		readonly object monitor = new object();

		/// <summary>Utility constructor.</summary>
		private LevelFilter() {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against the specified
		/// <paramref name="level"/>. Example: <c>LevelFilter(Level.CRITICAL)</c> would
		/// allow all CRITICAL messages through it or block them based upon the
        /// <c>isInclusive</c> value, which is true by default.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level">A <see cref='Level'/> that forms the basis for blocking or allowing a log message.</param>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="level"/> is null.</para>
		/// </exception>
		public LevelFilter(Level level) {
			// A null level is rejected before AddLevel, which would also throw on null.
			if (level == null)
				throw new ArgumentNullException();
			
        	// AddLevel fills levelsMap, levelsList, levelsArray and levelFlags together; Matches
        	// needs all of them.
        	AddLevel(level);
		}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against the specified
		/// <paramref name="level"/>. Example: <c>LevelFilter(Level.CRITICAL, false)</c> would
		/// allow all NON-CRITICAL messages through it or block them based upon the isInclusive value,
		/// which is false in this case.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="level"/> is null.</para>
		/// </exception>
		public LevelFilter(Level level, bool inclusive) {
			// Same null check as the single-level constructor.
			if (level == null)
				throw new ArgumentNullException();
			
			AddLevel(level);
            // The mode is set after the level is added, so AddLevel never depends on it.
            m_isInclusive = inclusive;
		}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against both the
        /// specified levels (<paramref name="level1"/> and <paramref name="level2"/>). It is
		/// simpler to construct filters by using this multi-parameter constructor instead of
		/// going through the <see cref='AddLevel'/> method. Example: <c>LevelFilter(Level.CRITICAL,
		/// Level.MAJOR)</c> would allow both CRITICAL and MAJOR messages through or block
		/// them based upon the isInclusive value, which is true by default.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2)
            : this(new Level[] { level1, level2 }) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against both
		/// the specified levels (<paramref name="level1"/> and <paramref name="level2"/>),
		/// passing in an initial value for the white-list/black-list parameter. Example:
		/// <c>LevelFilter(Level.CRITICAL, Level.MAJOR, false)</c> would allow both
		/// CRITICAL and MAJOR messages through it or block them based upon the isInclusive value, which
		/// is false in this case.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/>that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/>that forms the basis of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, bool inclusive)
            : this(new Level[] { level1, level2 }, inclusive) {}
		
		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against
        /// the specified levels (<paramref name="level1"/>, 
		/// <paramref name="level2"/> and <paramref name="level3"/> ). It is simpler to construct
		/// filters by using this multi-parameter constructor instead of going through the
		/// <see cref='AddLevel'/> method. Example: <c>LevelFilter(Level.CRITICAL, Level.MAJOR,
		/// Level.MINOR)</c> would allow all CRITICAL, MAJOR and MINOR messages through it or block
		/// them based upon the isInclusive value, which is true by default.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3)
            : this(new Level[] {level1, level2, level3 }) {}
		
		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that
        /// filters logs against the specified levels (<paramref name="level1"/>, 
		/// <paramref name="level2"/> and <paramref name="level3"/> ). It is simpler to construct
		/// filters by using this multi-parameter constructor instead of going through the
		/// <see cref='AddLevel'/> method, passing in an initial value for the
		/// white-list/black-list parameter. Example: <c>LevelFilter(Level.CRITICAL, Level.MAJOR,
		/// Level.MINOR, false)</c> would allow all CRITICAL, MAJOR and MINOR messages through
		/// it or block them based upon the isInclusive value, which is false in this case.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3, bool inclusive)
            : this(new Level[] {level1, level2, level3 }, inclusive) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against
		/// the specified levels (<paramref name="level1"/>, <paramref name="level2"/>,
		/// <paramref name="level3"/> and <paramref name="level4"/>). It is simpler to construct filters
		/// by using this multi-parameter constructor instead of going through the
		/// <see cref='AddLevel'/> method. Example:
		/// <c>LevelFilter(Level.CRITICAL, Level.MAJOR, Level.MINOR, Level.WARNING)</c> would allow
		/// all CRITICAL, MAJOR, MINOR and WARNING messages through it or block them based upon the isInclusive value,
		/// which is true by default.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level4">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3, Level level4)
            : this(new Level[] { level1, level2, level3, level4 }) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against
		/// the specified levels (<paramref name="level1"/>, <paramref name="level2"/>,
		/// <paramref name="level3"/> and <paramref name="level4"/>), passing in an initial value for the
		/// white-list/black-list parameter. It is
		/// simpler to construct filters by using this multi-parameter constructor instead of
		/// going through the <see cref='AddLevel'/>  method. Example:
		/// <c>LevelFilter(Level.CRITICAL, Level.MAJOR, Level.MINOR, Level.WARNING, false)</c>
		/// would allow all CRITICAL, MAJOR, MINOR and WARNING messages through it or block them based upon the
		/// isInclusive value, which is false in this case.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level4">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3, Level level4,
            bool inclusive) : this(new Level[] {level1, level2, level3, level4 },
            inclusive) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs
		/// against the specified levels (<paramref name="level1"/>, <paramref name="level2"/>,
		/// <paramref name="level3"/>, <paramref name="level4"/> and <paramref name="level5"/>).
		/// It is simpler to construct filters by using this multi-parameter
		/// constructor instead of going through the <see cref='AddLevel'/> method.
		/// Example: <c>LevelFilter(Level.CRITICAL, Level.MAJOR, Level.MINOR, Level.WARNING, Level.NOTICE)</c>
		/// would allow all CRITICAL, MAJOR, MINOR, WARNING and NOTICE messages through it or block them based
		/// upon the isInclusive value, which is true by default.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level4">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level5">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3,
            Level level4, Level level5) : this(new Level[] { level1, level2,
            level3, level4, level5 }) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against
		/// the specified levels (<paramref name="level1"/>, <paramref name="level2"/>,
		/// <paramref name="level3"/>, <paramref name="level4"/> and <paramref name="level5"/>), passing
		/// in an initial value for the white-list/black-list parameter. It is simpler to construct
		/// filters by using this multi-parameter constructor instead of going through the
		/// <see cref='AddLevel'/> method. Example:
		/// <c>LevelFilter(Level.CRITICAL, Level.MAJOR, Level.MINOR, Level.WARNING, Level.NOTICE, false)</c>
		/// would allow all CRITICAL, MAJOR, MINOR, WARNING and NOTICE messages through it or block them based
		/// upon the isInclusive value, which is false in this case.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level4">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level5">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3, Level level4,
            Level level5, bool inclusive) : this(new Level[] {level1, level2,
            level3, level4, level5 }, inclusive) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters logs against
		/// the specified levels (<paramref name="level1"/>, <paramref name="level2"/>,
		/// <paramref name="level3"/>, <paramref name="level4"/>, <paramref name="level5"/>
		/// and <paramref name="level6"/>). It is simpler to construct filters
		/// by using this multi-parameter constructor instead of going through the
		/// <see cref='AddLevel'/> method. Example:
		/// <c>LevelFilter(Level.CRITICAL, Level.MAJOR, Level.MINOR, Level.WARNING,
		/// Level.NOTICE, Level.INFORMATIONAL)</c> would allow all CRITICAL, MAJOR, MINOR, WARNING, NOTICE and
		/// INFORMATIONAL messages through it or block them based upon the isInclusive value, which
		/// is true by default.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level4">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level5">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level6">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3, Level level4,
            Level level5, Level level6) : this(new Level[] { level1, level2,
            level3, level4, level5, level6 }) {}

		/// <summary>
		/// Creates a <see cref='LevelFilter'/> object that filters
		/// logs against the specified levels (<paramref name="level1"/>, <paramref name="level2"/>,
		/// <paramref name="level3"/>, <paramref name="level4"/>, <paramref name="level5"/> and
		/// <paramref name="level6"/>), passing in an initial value for the white-list/black-list parameter.
		/// It is simpler to construct filters
		/// by using this multi-parameter constructor instead of going through the
		/// <see cref='AddLevel'/> method. Example:
		/// <c>LevelFilter(Level.CRITICAL, Level.MAJOR, Level.MINOR, Level.WARNING, Level.NOTICE,
		/// Level.INFORMATIONAL, false)</c> would allow all CRITICAL, MAJOR, MINOR, WARNING, NOTICE and
		/// INFORMATIONAL messages through it or block them based upon the isInclusive value, which
		/// is false in this case.
		/// </summary>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <param name="level1">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level2">A single <see cref='Level'/> that forms the basis of filtering.</param>
		/// <param name="level3">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level4">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level5">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="level6">A single <see cref='Level'/> that forms part of filtering.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when all the given levels are null.</para>
		/// </exception>
		public LevelFilter(Level level1, Level level2, Level level3, Level level4,
            Level level5, Level level6, bool inclusive) : this(new Level[] {
            level1, level2, level3, level4, level5, level6 }, inclusive) {}

		/// <summary>Creates a <see cref='LevelFilter'/> object.</summary>
		/// <param name="levels">An array of <see cref='Level'/>s.</param>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <remarks>
		/// This constructor filters logs against specified severity <c>levels</c> and
		/// defaults its behaviour to a white-list. If null is specified
		/// in the array of levels, then that entry is ignored.
		/// </remarks>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when the <paramref name="levels"/> array is null.</para>
		/// </exception>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when the array is empty or holds only null entries.</para>
		/// </exception>
		public LevelFilter(Level[] levels) : this(levels, true) {}

		/// <summary>Creates a <see cref='LevelFilter'/> object.</summary>
		/// <remarks>
		/// This constructor filters logs against specified severity <c>levels</c> and sets the
		/// behaviour of the filter to that specified by the boolean <c>inclusive</c> parameter. 
		/// If null is specified in the array of levels, then that entry is ignored. If <c>levels</c>
		/// is null or empty that would throw an exception..
		/// </remarks>
		/// <param name="levels">An array of <see cref='Level'/>s.</param>
		/// <param name="inclusive">Specifies if the filter acts like a white-list (true) or a
		/// black-list (false).</param>
		/// <returns>A <see cref='LevelFilter'/> instance.</returns>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when the <paramref name="levels"/> array is null.</para>
		/// </exception>
		/// <exception cref='ApplicationException'>
		/// <para>Thrown when the array is empty or holds only null entries.</para>
		/// </exception>
		public LevelFilter(Level[] levels, bool inclusive) {
			// A null array throws ArgumentNullException; an empty array or one holding only nulls
			// throws ApplicationException below.
			if (levels == null)
				throw new ArgumentNullException();
			
			// Empty input is rejected before any levels are added.
			if (levels.Length == 0)
				throw new ApplicationException("Can't create a level filter with no levels");

	        for (int i=0; i<levels.Length; ++i) {
	        	Level level = levels[i];
	        	// Null entries are skipped instead of thrown on, so mixed input such as {null,
	        	// CRITICAL} is accepted.
	        	if (level != null) AddLevel(level); 
			}

            // This catches arrays whose entries were all null; duplicates still count once,
            // because AddLevel ignores repeats.
            if (levelsList.Count == 0)
                throw new ApplicationException("Can't create a level filter with no levels");

			// Assigned only after the level set is known to be non-empty.
			m_isInclusive = inclusive;
		}


		/// <summary>
		/// Adds a <paramref name="level"/> to the
        /// <c>Levels</c> used to determine if a log event
        /// passes the filter or not.
		/// </summary>
		/// <param name="level">The <see cref="Level"/> object that has to be added to the level's list.</param>
		/// <remarks>
		/// Adds a new <paramref name="level"/> to the list of levels and re-sorts the levles list.
		/// <br>If adding a pre-defined level, its priority is added to the levelFlags variable.</br>
		/// </remarks>
		public void AddLevel(Level level) {
			// A null level is rejected before the lock, so nothing is changed on bad input.
			if (level == null)
				throw new ArgumentNullException();

			lock (monitor) {
				// The duplicate check must come first, otherwise a predefined priority would be
				// added to levelFlags twice and the sum would carry into another bit.
				if (levelsMap.ContainsKey(level))
					return;
				else {
					levelsMap[level] = level;
					levelsList.Add(level);
					// The flags are a plain sum and act as a bit OR only because each predefined
					// priority is a distinct power of two with no repeats; for example priorities
					// 1 and 4 give 5.
					if (level.IsPredefined) levelFlags += level.Priority;
					// A new array is built and swapped in, so Matches, which reads levelsArray
					// without the lock, never sees it half-filled.
					levelsArray = new Level[levelsList.Count];
					levelsList.CopyTo(levelsArray);
					// Array.Sort needs Level to be comparable; it throws if Level does not
					// implement IComparable.
					Array.Sort(levelsArray);
				}
			}
		}

		/// <summary>
		/// Removes a <paramref name="level"/> from the levels
        /// used to determing if a log event passes the filter or not.
		/// </summary>
		/// <param name="level">The <see cref="Level"/> object that has to be removed from the level's list.</param>
		/// <remarks>
		/// Removes the specified <paramref name="level"/> from the list of levels.
		/// <br>If the level being removed is pre-defined, its priority is subtracted from the levelFlags variable.</br>
		/// </remarks>
		public void RemoveLevel(Level level) {
			// Null is rejected, matching AddLevel.
			if (level == null)
				throw new ArgumentNullException();

			lock (monitor) {
				// Removing a level that is not present is a no-op, so levelFlags is never lowered
				// by a priority it never held.
				if (!levelsMap.ContainsKey(level)) 
					return;
				else {
					levelsMap.Remove(level);
					levelsList.Remove(level);
					// Subtraction undoes the earlier addition only because the map check above
					// guarantees the priority was counted exactly once.
					if (level.IsPredefined) levelFlags -= level.Priority;
					// Rebuilt and re-sorted under the lock and swapped in whole, as in AddLevel.
					levelsArray = new Level[levelsList.Count];
					levelsList.CopyTo(levelsArray);
					Array.Sort(levelsArray);
				}
			}
		}

		/// <summary>Property to return severity levels that the log event can contain.
		/// <br><b>Properties:</b></br>
		/// <br><b><c>get</c>:</b> Gets the severity levels of the filter object.</br>
		/// </summary>
		/// <remarks><para>
		/// This property returns a copy of the internal set. So updates to the returned set would
		/// have no effect on the filters datastructure.</para>
		/// </remarks>
		public Level[] Levels
		{
			// levelsArray is set by every public constructor, since each one reaches AddLevel, so
			// it is not null here.
			get {
				Level[] value = new Level[levelsArray.Length];
				Array.Copy(levelsArray, 0, value, 0, levelsArray.Length);
				
				return value;
			}
		}

		/// <summary>
		/// Tests if the <paramref name="_event"/> severity matches with those provided
		/// when the object is created.
		/// </summary>
		/// <param name="_event">The message object that has to be filtered.</param>
		/// <returns><c>true</c>, if the <c>Level</c> matches with any of
		/// those of the filter; <c>false</c> otherwise.</returns>
		/// <remarks>
		/// <para>First checks the pre-defined severity levels. This is done by adding up the
		/// individual priorities for the levels (priorities are powers of 2) and then masking it
		/// against the log event's priority.  This is done with only one operation on the CPU.
		/// User-defined levels are searched one by one.
		/// </para></remarks>
		protected override bool Matches(Event _event) {
			// The event must have a non-null Level; a null level throws here.
			Level level = _event.Level;
			// Predefined levels are tested by masking: with levelFlags 5 (priorities 1 and 4),
			// priority 4 gives 4 & 5 = 4, which is more than zero, so it matches. User-defined
			// levels never touch levelFlags.
			if (level.IsPredefined)
				return (levelFlags & level.Priority) > 0;
			else {
				// A local copy keeps the loop on one snapshot while another thread swaps in a new
				// array.
				Level[] tmp = levelsArray;
				// User-defined levels are compared by reference, so an equal but separate Level
				// instance does not match.
				for (int i=0; i<tmp.Length; ++i)
					if (tmp[i] == level) return true;
				
				return false;
			}
		} 
	}
}
