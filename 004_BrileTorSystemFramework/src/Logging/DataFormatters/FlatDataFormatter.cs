/*
 * Writes data recursively: the public Format appends the prefix and starts at depth 0, and each
 * dictionary key, dictionary value or list element is written one level deeper. Values nested past
 * MaximumDepth become "...". A null value nested inside the data is written as NULL.
 */
using System;
using System.Collections;
using System.Text;

namespace BrileTor.SystemFramework.Logging.DataFormatters
{
	/// <summary>
	/// Formats event data on one line, after the prefix: lists as [a, b], maps as {k=v, ...},
	/// other values by their type formatter, format string or ToString(). Null data gives no
	/// text at all.
	/// </summary>
	public sealed class FlatDataFormatter : DataFormatter
	{
		private const string ELEMENT_SEPARATOR = ", ";
		private const string ELLIPSIS = "...";
		private const string NULL_VALUE = "NULL";

		private string prefix = null;

		public FlatDataFormatter()
			: base()
		{
		}

		/// <summary>
		/// Text written before the data.
		/// </summary>
		public string Prefix
		{
			get { return prefix; }
			set { prefix = value; }
		}

		public override DataFormatter Copy()
		{
			FlatDataFormatter df = new FlatDataFormatter();

			// Each type formatter is copied and added through AddTypeFormatter, which binds the
			// copy to the new formatter rather than to this one.
			foreach (TypeFormatter tf in TypeFormatters)
			{
				df.AddTypeFormatter(tf.Copy());
			}
			df.m_dateTimeFormat = this.m_dateTimeFormat;
			df.m_decimalFormat = this.m_decimalFormat;
			df.m_doubleFormat = this.m_doubleFormat;
			df.m_falseValue = this.m_falseValue;
			df.m_floatFormat = this.m_floatFormat;
			df.m_integerFormat = this.m_integerFormat;
			df.m_isKeySortingEnabled = this.m_isKeySortingEnabled;
			df.m_isListSortingEnabled = this.m_isListSortingEnabled;
			df.m_longFormat = this.m_longFormat;
			df.m_trueValue = this.m_trueValue;
			df.MaximumDepth = this.MaximumDepth;
			df.prefix = this.prefix;

			return df;
		}

		public override string Format(object o)
		{
			StringBuilder sb = new StringBuilder(64);
			Format(o, sb);
			return sb.ToString();
		}

		public override void Format(object o, StringBuilder sb)
		{
			// Null top-level data writes nothing, not even the prefix.
			if (o == null)
				return;

			sb.Append(prefix);
			Format(o, sb, 0);
		}

		private void Format(object o, StringBuilder sb, int depth)
		{
			if (o == null)
			{
				sb.Append(NULL_VALUE);
				return;
			}
			// With MaximumDepth 0, the list [1, 2] is written as "[..., ...]". The list itself is
			// at depth 0, but its elements are at depth 1, which is past the limit.
			if (depth > MaximumDepth)
			{
				sb.Append(ELLIPSIS);
				return;
			}

			Type t = o.GetType();
			// Strings are tested before IEnumerable because a string is enumerable and would
			// otherwise be written as a list of characters.
			if (t == STRING)
			{
				sb.Append((string) o);
			}
			else if (t == BOOLEAN)
			{
				sb.Append((bool) o ? m_trueValue : m_falseValue);
			}
			else if (o is IDictionary)
			{
				IDictionary dictionary = (IDictionary) o;
				object[] keys = m_isKeySortingEnabled ? SortKeys(dictionary) : GetKeys(dictionary);
				sb.Append('{');
				for (int i = 0; i < keys.Length; i++)
				{
					if (i > 0)
						sb.Append(ELEMENT_SEPARATOR);
					Format(keys[i], sb, depth + 1);
					sb.Append('=');
					Format(dictionary[keys[i]], sb, depth + 1);
				}
				sb.Append('}');
			}
			else if (o is IEnumerable)
			{
				object[] elements = m_isListSortingEnabled ? Sort((IEnumerable) o) : GetElements((IEnumerable) o);
				sb.Append('[');
				for (int i = 0; i < elements.Length; i++)
				{
					if (i > 0)
						sb.Append(ELEMENT_SEPARATOR);
					Format(elements[i], sb, depth + 1);
				}
				sb.Append(']');
			}
			else
			{
				// A type formatter wins over a format string. The cast to IFormattable holds
				// because GetFormat returns a format only for numeric types and DateTime. The null
				// provider means the current culture is used.
				TypeFormatter formatter = GetTypeFormatter(t);
				string format = GetFormat(t);
				if (formatter != null)
					formatter.Format(o, sb);
				else if (format != null)
					sb.Append(((IFormattable) o).ToString(format, null));
				else
					sb.Append(o.ToString());
			}
		}

		/// <summary>
		/// The format string set for the simple type <em>t</em>, or null.
		/// </summary>
		private string GetFormat(Type t)
		{
			// char and TimeSpan get no format string, so they fall through to ToString().
			if (t == INT32 || t == INT16 || t == UINT16 || t == UINT32 || t == BYTE || t == SBYTE)
				return m_integerFormat;
			if (t == INT64 || t == UINT64)
				return m_longFormat;
			if (t == SINGLE)
				return m_floatFormat;
			if (t == DOUBLE)
				return m_doubleFormat;
			if (t == DECIMAL)
				return m_decimalFormat;
			if (t == DATE_TIME)
				return m_dateTimeFormat;
			return null;
		}
	}
}
