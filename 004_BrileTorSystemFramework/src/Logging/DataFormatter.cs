using System;
using System.Collections;
using System.Text;

using BrileTor.SystemFramework.Logging.Common;

namespace BrileTor.SystemFramework.Logging
{
	/// <summary>
	/// Base of the formatters that render an event's data. It holds the format strings of the
	/// simple types, the sorting options, the depth limit and the type formatters that render
	/// other types.
	/// </summary>
	public abstract class DataFormatter
	{
		#region Type Constants
		protected static readonly Type BOOLEAN = typeof(bool);
		protected static readonly Type INT16 = typeof(short);
		protected static readonly Type INT32 = typeof(int);
		protected static readonly Type INT64 = typeof(long);
		protected static readonly Type UINT16 = typeof(ushort);
		protected static readonly Type UINT32 = typeof(uint);
		protected static readonly Type UINT64 = typeof(ulong);
		protected static readonly Type BYTE = typeof(byte);
		protected static readonly Type SBYTE = typeof(sbyte);
		protected static readonly Type CHAR = typeof(char);
		protected static readonly Type STRING = typeof(string);
		protected static readonly Type SINGLE = typeof(float);
		protected static readonly Type DOUBLE = typeof(double);
		protected static readonly Type DECIMAL = typeof(decimal);
		protected static readonly Type DATE_TIME = typeof(DateTime);
		protected static readonly Type TIMESPAN = typeof(TimeSpan);
		#endregion

		#region Fields
		/// <summary>
		/// Format strings of the simple types; null formats with ToString().
		/// </summary>
		protected string m_dateTimeFormat = null;
		protected string m_decimalFormat = null;
		protected string m_doubleFormat = null;
		protected string m_floatFormat = null;
		protected string m_integerFormat = null;
		protected string m_longFormat = null;
		protected string m_trueValue = "true";
		protected string m_falseValue = "false";
		protected bool m_isKeySortingEnabled = true;
		protected bool m_isListSortingEnabled = false;

		private int maximumDepth = 10;
		private Hashtable typeFormatters = new Hashtable();
		#endregion

		protected DataFormatter()
		{
		}

		#region Properties
		/// <summary>
		/// Deepest level of nested lists and maps that is written out.
		/// </summary>
		public int MaximumDepth
		{
			get { return maximumDepth; }
			set { maximumDepth = Math.Max(0, value); }
		}

		public ICollection TypeFormatters
		{
			get { return typeFormatters.Values; }
		}
		#endregion

		#region Public Methods
		public abstract DataFormatter Copy();

		public abstract string Format(object o);

		public abstract void Format(object o, StringBuilder sb);

		/// <summary>
		/// Binds <em>formatter</em> to this data formatter for its supported type, replacing any
		/// formatter of that type.
		/// </summary>
		public void AddTypeFormatter(TypeFormatter formatter)
		{
			if (formatter == null)
				throw new ArgumentNullException();

			formatter.DataFormatter = this;
			typeFormatters[formatter.SupportedType] = formatter;
		}

		/// <summary>
		/// The formatter of <em>t</em>, or else of its nearest base type; null if there is none.
		/// </summary>
		public TypeFormatter GetTypeFormatter(Type t)
		{
			for (; t != null; t = t.BaseType)
			{
				TypeFormatter formatter = (TypeFormatter) typeFormatters[t];
				if (formatter != null)
					return formatter;
			}
			return null;
		}
		#endregion

		#region Protected Support Methods
		protected object[] GetElements(IEnumerable enumerable)
		{
			ArrayList elements = new ArrayList();
			foreach (object o in enumerable)
				elements.Add(o);
			return elements.ToArray();
		}

		protected object[] GetKeys(IDictionary dictionary)
		{
			object[] keys = new object[dictionary.Count];
			dictionary.Keys.CopyTo(keys, 0);
			return keys;
		}

		protected object[] Sort(IEnumerable enumerable)
		{
			object[] elements = GetElements(enumerable);
			Array.Sort(elements, ElementComparer.Instance);
			return elements;
		}

		protected object[] SortKeys(IDictionary dictionary)
		{
			object[] keys = GetKeys(dictionary);
			Array.Sort(keys, ElementComparer.Instance);
			return keys;
		}

		/// <summary>
		/// The ISO 8601 zone of the given date, as the event time zone pattern gives it.
		/// </summary>
		protected string GetLocalTimeZone(int month, int day)
		{
			bool isDaylightSavings = month < 4 || month > 10 ||
				(month == 4 && day <= 2) || (month == 10 && day >= 30);
			return isDaylightSavings ? Constants.ISO_8601_DAYLIGHT_SAVINGS_TIME_ZONE : Constants.ISO_8601_TIME_ZONE;
		}
		#endregion

		/// <summary>
		/// Orders values of one comparable type by value, and anything else by type name, then
		/// text; null comes first.
		/// </summary>
		private sealed class ElementComparer : IComparer
		{
			public static readonly ElementComparer Instance = new ElementComparer();

			public int Compare(object x, object y)
			{
				if (x == null || y == null)
					return (x == null ? 0 : 1) - (y == null ? 0 : 1);
				if (x.GetType() == y.GetType() && x is IComparable)
					return ((IComparable) x).CompareTo(y);

				int result = string.CompareOrdinal(x.GetType().FullName, y.GetType().FullName);
				return result != 0 ? result : string.CompareOrdinal(x.ToString(), y.ToString());
			}
		}
	}
}
