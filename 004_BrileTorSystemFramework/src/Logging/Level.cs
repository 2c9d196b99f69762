/*
 * Registry of named logging levels ordered by integer priority. Four static tables (by priority,
 * by lowercased name, by ID, and a priority-sorted list) are updated under one lock. AddLevel
 * builds new copies and swaps the references, so the lookup methods read them without locking. The
 * eight predefined levels are created by static field initializers that run in textual order,
 * after the tables and nextID declared above them. CreateLevel adds custom levels; duplicate
 * priorities, names or IDs throw ApplicationException.
 */
using System;
using System.Collections;
using System.Text;

namespace BrileTor.SystemFramework.Logging
{
    public sealed class Level : IComparable
    {
        /// <summary>
        /// AddLevel replaces this table wholesale rather than editing it; only the ID setter edits
        /// levelIDsMap in place.
        /// </summary>
        private static Hashtable levelPrioritiesMap = new Hashtable(50);

        private static Hashtable levelNamesMap = new Hashtable(50);

        private static Hashtable levelIDsMap = new Hashtable(50);

        private static ArrayList levelsList = new ArrayList(50);

        private static readonly object staticMonitor = new object();

        public readonly int Priority;

        public readonly string PriorityString;

        public readonly string Name;

        public readonly string NameLowerCase;

        public readonly string NameUpperCase;

        public readonly bool IsPredefined;

        private int id;

        private string idString;

        /// <summary>
        /// Starts after IDs 1 to 8, which the predefined levels use, so the first custom level
        /// created without an ID gets 9.
        /// </summary>
        private static int nextID = 9;

        /// <summary>
        /// Custom level names keep only these characters; all others are dropped before the blank
        /// check.
        /// </summary>
        private const string ACCEPTABLE_NAME_CHARACTERS = 
            "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ" + 
            "0123456789_-";

        private const string BLANK_STRING = "";

        /// <summary>
        /// Lookup is by lowercased name, so "WARNING" and "warning" find the same level; unknown
        /// names give null, and a null name throws from ToLower.
        /// </summary>
        public static Level GetLevel(string name)
        {
            return (Level) levelNamesMap[name.ToLower()];
        }

        /// <summary>
        /// Exact priority match only; no nearest level is chosen.
        /// </summary>
        public static Level GetLevel(int priority)
        {
            return (Level) levelPrioritiesMap[priority];
        }

        #region Public Properties

        public int ID
        {
            get { return id; }

            set 
            { 
                // Predefined levels refuse a new ID. For other levels, any ID already in the table
                // throws. Raising nextID past the new value keeps later automatic IDs from reusing
                // it: setting 20 makes the next automatic ID 21.
                if(IsPredefined)
                    throw new ApplicationException("Cannot set the ID of a predefined level");
                
                lock(staticMonitor)
                {
                    if(levelIDsMap.ContainsKey(value))
                        throw new ApplicationException("ID " + value + " is already in use");

                    levelIDsMap.Remove(id);
                    id = value;
                    idString = id.ToString();
                    levelIDsMap[id] = this;
                    if(value >= nextID)
                        nextID = value + 1;
                }
            }
        }

        public string IDString
        {
            get { return idString; }
        }

        #endregion

        #region Constructors

        private Level()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds and registers the level inside the lock, so another thread cannot take the
        /// automatic ID before registration; an invalid name throws before anything is registered.
        /// </summary>
        public static Level CreateLevel(int _priority, string _name)
        {
            if(_name == null)
                throw new ArgumentNullException();

            Level level;
            lock(staticMonitor)
            {
                level = new Level(_priority, _name);
                AddLevel(level);
            }
            return level;
        }

        /// <summary>
        /// Same as above with a caller-chosen ID; ValidateLevel rejects an ID that is already
        /// taken.
        /// </summary>
        public static Level CreateLevel(int _priority, string _name, int _id)
        {
            if(_name == null)
                throw new ArgumentNullException();

            Level level;
            lock(staticMonitor)
            {
                level = new Level(_priority, _name, _id);
                AddLevel(level);
            }
            return level;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shallow copy: keys and Level references are shared, and only the table is new.
        /// </summary>
        private static Hashtable CopyHashtable(Hashtable h)
        {
            Hashtable copy = new Hashtable(h.Count * 2);
            IEnumerator enumerator = h.Keys.GetEnumerator();
            while(enumerator.MoveNext()) 
            {
                object key = enumerator.Current;
                copy[key] = h[key];
            }
            return copy;
        }

        private static ArrayList CopyArrayList(ArrayList al)
        {
            ArrayList copy = new ArrayList(al.Count + 1);
            IEnumerator enumerator = al.GetEnumerator();
            while(enumerator.MoveNext())
                copy.Add(enumerator.Current);
            return copy;
        }

        /// <summary>
        /// Throws on the first clash, checked in the order priority, lowercased name, ID; names
        /// that differ only in case clash.
        /// </summary>
        private static void ValidateLevel(Level level)
        {
            if(levelPrioritiesMap.ContainsKey(level.Priority))
                throw new ApplicationException("A level already exists with the specified priority (" + level.Priority + ")");
            if(levelNamesMap.ContainsKey(level.NameLowerCase))
                throw new ApplicationException("A level already exists with the specified name (" + level.NameLowerCase + ")");
            if(levelIDsMap.ContainsKey(level.ID))
                throw new ApplicationException("A level already exists with the specified ID (" + level.ID + ")");
        }

        /// <summary>
        /// Validation runs outside the try, so clashes reach the caller; the new tables are
        /// assigned only after all four are built.
        /// </summary>
        private static void AddLevel(Level level)
        {
            lock(staticMonitor)
            {
                ValidateLevel(level);
                try
                { 
                    Hashtable newLevelPrioritiesMap = CopyHashtable(levelPrioritiesMap);
                    Hashtable newLevelNamesMap = CopyHashtable(levelNamesMap);
                    Hashtable newLevelIDsMap = CopyHashtable(levelIDsMap);
                    ArrayList newLevelsList = CopyArrayList(levelsList);

                    newLevelPrioritiesMap.Add(level.Priority, level);
                    newLevelNamesMap.Add(level.NameLowerCase, level);
                    newLevelIDsMap.Add(level.ID, level);
                    newLevelsList.Add(level);
                    // Sort uses CompareTo, which keeps the list in ascending priority.
                    newLevelsList.Sort();

                    levelPrioritiesMap = newLevelPrioritiesMap;
                    levelNamesMap = newLevelNamesMap;
                    levelIDsMap = newLevelIDsMap;
                    levelsList = newLevelsList;
                }
                catch(Exception)
                {
                }
            }
        }

        #endregion

        #region Constructors

        private Level(int _priority, string _name)
        {
            // Name cleaning example: "  My Level! " trims to "My Level!", then loses the space and
            // "!" to give "MyLevel"; a name with no allowed characters, such as "***", throws.
            _name = _name.Trim();
            StringBuilder newNameBuilder = new StringBuilder(_name.Length);
            for(int i = 0; i < _name.Length; i ++)
            {
                char c = _name[i];
                if(ACCEPTABLE_NAME_CHARACTERS.IndexOf(c) >= 0)
                    newNameBuilder.Append(c);
            }
            _name = newNameBuilder.ToString();
            if(_name.Equals(BLANK_STRING))
                throw new ApplicationException("Invalid name");

            Priority = _priority;
            PriorityString = _priority.ToString();
            Name = _name;
            NameLowerCase = Name.ToLower();
            NameUpperCase = Name.ToUpper();
            IsPredefined = false;

            // Skips IDs already taken: if another level was given 9, this level takes 10 and
            // nextID becomes 11.
            while(levelIDsMap.ContainsKey(nextID))
                nextID ++;
            id = nextID ++;
            idString = id.ToString();
        }

        private Level(int _priority, string _name, int _id)
        {
            _name = _name.Trim();
            StringBuilder newNameBuilder = new StringBuilder(_name.Length);
            for(int i = 0; i < _name.Length; i ++)
            {
                char c = _name[i];
                if(ACCEPTABLE_NAME_CHARACTERS.IndexOf(c) >= 0)
                    newNameBuilder.Append(c);
            }
            _name = newNameBuilder.ToString();
            if(_name.Equals(BLANK_STRING))
                throw new ApplicationException("Invalid name");

            Priority = _priority;
            PriorityString = _priority.ToString();
            Name = _name;
            NameLowerCase = Name.ToLower();
            NameUpperCase = Name.ToUpper();
            IsPredefined = false;
            id = _id;
            idString = id.ToString();
        }

        /// <summary>
        /// Used only by the predefined static fields; the name forms are passed in rather than
        /// computed, and the level registers itself at construction.
        /// </summary>
        private Level(int _id, int _priority, string _name, string _nameLowerCase, string _nameUpperCase, bool _isPredefined)
        {
            if(_name == null)
                throw new ArgumentNullException();

            _name = _name.Trim();
            if(_name.Equals(BLANK_STRING))
                throw new ApplicationException("Invalid name");

            id = _id;
            idString = ID.ToString();
            Priority = _priority;
            PriorityString = _priority.ToString();
            Name = _name;
            NameLowerCase = _nameLowerCase;
            NameUpperCase = _nameUpperCase;
            IsPredefined = _isPredefined;

            AddLevel(this);
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// The gaps between predefined priorities let custom levels fall between them: priority 100
        /// sorts between Config (64) and Info (512).
        /// </summary>
        public static readonly Level Debug = new Level(1, 1, "Debug", "debug", "DEBUG", true);

        public static readonly Level Verbose = new Level(2, 8, "Verbose", "verbose", "VERBOSE", true);

        public static readonly Level Config  = new Level(3, 64, "Config", "config", "CONFIG", true);

        public static readonly Level Info  = new Level(4, 512, "Info", "info", "INFO", true);

        public static readonly Level Warning  = new Level(5, 4096, "Warning", "warning", "WARNING", true);

        public static readonly Level Exception = new Level(6, 32768, "Exception", "exception", "EXCEPTION", true);

        /// <summary>
        /// All and None bracket every possible priority at int.MinValue and int.MaxValue; they are
        /// not marked predefined, so their IDs can be reassigned.
        /// </summary>
        public static readonly Level All = new Level(7, int.MinValue, "All", "all", "ALL", false);

        public static readonly Level None = new Level(8, int.MaxValue, "None", "none", "NONE", false);

        #endregion

        #region Public Methods - Level comparison

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Compares by priority only; a non-Level argument throws InvalidCastException.
        /// </summary>
        public int CompareTo(object o)
        {
            return Priority.CompareTo(((Level) o).Priority);
        }

        /// <summary>
        /// Each operator compares priorities, e.g. Warning (4096) &gt; Info (512) is true; null
        /// operands throw.
        /// </summary>
        public static bool operator < (Level _level1, Level _level2)
        {
            return _level1.Priority < _level2.Priority;
        }

        public static bool operator <= (Level _level1, Level _level2)
        {
            return _level1.Priority <= _level2.Priority;
        }

        public static bool operator > (Level _level1, Level _level2)
        {
            return _level1.Priority > _level2.Priority;
        }

        public static bool operator >= (Level _level1, Level _level2)
        {
            return _level1.Priority >= _level2.Priority;
        }

        #endregion
    }
}
