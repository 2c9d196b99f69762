using System;
using System.Text;

namespace BrileTor.SystemFramework.Logging.Common.Pattern
{
	/// <summary>
	/// Base for all formatters. The source is parsed into tokens once, in the constructor, and each
	/// Format call walks the same tokens for every event.
	/// </summary>
	abstract class Pattern
	{
		protected string source;
		protected Token[] tokens;

		/// <summary>
		/// Private, so every subclass has to pass a source and get its tokens parsed.
		/// </summary>
		private Pattern()
		{
		}

        protected Pattern(string _source) :
            this(_source, true, true, true, true, true)
        {
        }

        protected Pattern(string _source,
					bool _isContextPropertyEnabled,
					bool _isEventPropertyEnabled,
					bool _isEventEnabled,
					bool _isMessageEnabled,
					bool _isDataEnabled)
		{
			if (_source == null)
			{
				throw new ArgumentNullException();
			}

			source = _source;
			// The flags decide which token kinds the parser produces. Each subclass passes its own
			// set.
			tokens = new PatternParser(_isContextPropertyEnabled,
										_isEventPropertyEnabled,
										_isEventEnabled,
										_isMessageEnabled,
										_isDataEnabled
									  ).Parse(source);
		}

		protected Pattern(string _source,
					bool _isContextPropertyEnabled,
					bool _isEventPropertyEnabled,
					bool _isEventEnabled,
					bool _isMessageEnabled,
					bool _isDataEnabled,
					char[] _separators)
		{
			if (_source == null)
			{
				throw new ArgumentNullException();
			}

			source = _source;
			tokens = new PatternParser(_isContextPropertyEnabled,
										_isEventPropertyEnabled,
										_isEventEnabled,
										_isMessageEnabled,
										_isDataEnabled,
										_separators
									  ).Parse(source);
		}

		/// <summary>
		/// Returns the original source pattern string.
		/// </summary>
		public string Source
		{
			get
			{
				return source;
			}
		}

		/// <summary>
		/// Read-only property that returns the tokens.
		/// </summary>
		public Token[] Tokens
		{
			get
			{
				// Returns a copy of the array, so callers cannot replace or reorder this pattern's
				// tokens. The Token objects are still shared, so setting Text on one changes this
				// pattern too.
				Token[] t = new Token[tokens.Length];
				Array.Copy(tokens, 0, t, 0, tokens.Length);
				return t;
			}
		}

		/// <summary>
		/// Abstract method to format the event based on initialzed pattern.
		/// </summary>
		/// <param name="e">The event item.</param>
		/// <returns>The formatted string of the pattern.</returns>
		public abstract string Format(Event e);

        // Append the result to the specified StringBuilder.
        public abstract void Format(Event e, StringBuilder sb);
	}
}
