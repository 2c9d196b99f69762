using System;
using System.Text;

namespace BrileTor.SystemFramework.Logging.Common.Pattern.Patterns
{
	/// <summary>
	/// The pattern is for supporting formatting summary info.
	/// </summary>
	sealed class SummaryPattern : Pattern
	{
		private const string BLANK_STRING = "";

		/// <summary>
		/// Constructor of SummaryPattern.
		/// </summary>
		/// <param name="source">String pattern.</param>
		/// <exception>If the source is null, ArgumentNullException will be thrown.</exception>
		public SummaryPattern(string source) : base(source, true, true, false, true, false)
		{
		}

		/// <summary>
		/// Format the event based on this pattern.
		/// </summary>
		/// <param name="e">The event log which need to be formatted.</param>
		/// <returns>String of formatted pattern.</returns>
		public override string Format(Event e)
		{
			// Tokens append directly into sb through Format(e, sb) instead of returning
			// intermediate strings.
			StringBuilder sb = new StringBuilder(80);

			Token t;
			for (int i = 0; i < tokens.Length; ++i)
			{
				// format each token
				t = tokens[i];

				switch(t.Type)
				{
					case TokenType.Text:
						sb.Append(t.Text);
						break;

					case TokenType.Separator:
						sb.Append(t.Text);
						break;

					case TokenType.ContextProperty:
						t.Format(e, sb);
						break;

					case TokenType.EventProperty:
						t.Format(e, sb);
						break;

					case TokenType.Message:
						((MessageToken)t).Format(e, sb);
						break;
				}
			}

			return sb.ToString();
		}

        /// <summary>
        /// Append the formatted event to the specified StringBuilder.
        /// </summary>
        /// <param name="e">Event</param>
        /// <param name="sb">StringBuilder</param>
		public override void Format(Event e, StringBuilder sb)
		{
			Token t;
			for (int i = 0; i < tokens.Length; ++i)
			{
				// format each token
				t = tokens[i];

				switch(t.Type)
				{
					case TokenType.Text:
						sb.Append(t.Text);
						break;

					case TokenType.Separator:
						sb.Append(t.Text);
						break;

					case TokenType.ContextProperty:
						t.Format(e, sb);
						break;

					case TokenType.EventProperty:
						t.Format(e, sb);
						break;

					case TokenType.Message:
						((MessageToken)t).Format(e, sb);
						break;
				}
			}
		}
	}
}
