using System;

using BrileTor.SystemFramework.Logging.Common.Pattern.Patterns;
using BrileTor.SystemFramework.Logging.DataFormatters;

namespace BrileTor.SystemFramework.Logging.EventFormatters
{
	/// <summary>
	/// Formats an event by a pattern such as "{ts}{z}  [{ln:1w}]  {msg}{data}", then appends the
	/// suffix. Event data is formatted by the data formatter, a FlatDataFormatter by default.
	/// </summary>
	public class PatternEventFormatter : EventFormatter
	{
		private FullPattern pattern;
		private string suffix = null;

		/// <exception cref="ArgumentNullException">If the pattern is null.</exception>
		public PatternEventFormatter(string _pattern)
		{
			if (_pattern == null)
				throw new ArgumentNullException();

			pattern = new FullPattern(_pattern, new FlatDataFormatter());
		}

		public string Suffix
		{
			get { return suffix; }
			set { suffix = value; }
		}

		public DataFormatter DataFormatter
		{
			set { pattern.DataFormatter = value; }
		}

		public override string Format(Event _event)
		{
			if (suffix == null)
				return pattern.Format(_event);
			return pattern.Format(_event) + suffix;
		}
	}
}
