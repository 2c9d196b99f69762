using System.Text;

namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	/// <summary>
	/// Message token contained in a pattern.
	/// </summary>
	internal sealed class MessageToken : Token {
		/// <summary>
		/// Blank string.
		/// </summary>
		private const string BLANK_STRING = "";

		/// <summary>
		/// Ellipsis.
		/// </summary>
		private const string ELLIPSIS = "...";

		/// <summary>
		/// Space character.
		/// </summary>
		private const char SPACE_CHAR = ' ';

		/// <summary>
		/// Alignment.
		/// </summary>
		private Alignment alignment;

		/// <summary>
		/// Case.
		/// </summary>
		private Case __case;

		/// <summary>
		/// Minimum width.
		/// </summary>
		private int minimumWidth;

		/// <summary>
		/// Maximum width.
		/// </summary>
		private int maximumWidth;

		/// <summary>
		/// Creates a Message token.
		/// This is a private constructor to prevent direct instantiation.
		/// </summary>
		private MessageToken() : base() {
		}

		/// <summary>
		/// Creates a Message token.
		/// </summary>
		/// <param name="_text">Text.</param>
		/// <param name="_minimumWidth">Minimum width.</param>
		/// <param name="_maximumWidth">Maximum width.</param>
		/// <param name="_alignment">Alignment.</param>
		/// <param name="_case">Case.</param>
		public MessageToken(string _text, int _minimumWidth, int _maximumWidth,
				Alignment _alignment, Case _case): this() {
			// A negative minimum becomes 0, and a maximum below the minimum is raised to it. For
			// example, (5, 2) gives 5 and 5.
			type = TokenType.Message;
			text = _text;
			minimumWidth = System.Math.Max(_minimumWidth, 0);
			maximumWidth = System.Math.Max(minimumWidth, _maximumWidth);
			alignment = _alignment;
			__case = _case;
		}

		/// <summary>
		/// Gets the alignment.
		/// </summary>
		public Alignment Alignment {
			get {
				return alignment;
			}
		}

		/// <summary>
		/// Gets the case.
		/// </summary>
		public Case Case {
			get {
				return __case;
			}
		}

		/// <summary>
		/// Gets the minimum width.
		/// </summary>
		public int MinimumWidth {
			get {
				return minimumWidth;
			}
		}

		/// <summary>
		/// Gets the maximum width.
		/// </summary>
		public int MaximumWidth {
			get {
				return maximumWidth;
			}
		}

		/// <summary>
		/// Formats the token in the specified event.
		/// </summary>
		/// <param name="_event">Event.</param>
		/// <returns>Formatted token.</returns>
		public override string Format(Event _event) {
			// A null message is treated as missing: it gives "" or minimumWidth spaces, with no
			// case change.
			string buffer = _event.Message;

			if (buffer == null) {
				if (minimumWidth == 0) {
					buffer = BLANK_STRING;
				} else {
					buffer = BLANK_STRING.PadLeft(minimumWidth, SPACE_CHAR);
				}
			} else {
				if (buffer.Length < minimumWidth) {
					switch (alignment) {
						case Alignment.Center:
							// Spare width is split with the odd space on the right: width 8 and
							// "abc" give 2 spaces, "abc", then 3 spaces.
							int startIndex = (minimumWidth-buffer.Length)/2;
							if (startIndex>0) {
								buffer = buffer.PadLeft(buffer.Length+startIndex, SPACE_CHAR);
							}
							buffer = buffer.PadRight(minimumWidth, SPACE_CHAR);
							break;
						case Alignment.Left:
							buffer = buffer.PadRight(minimumWidth, SPACE_CHAR);
							break;
						case Alignment.Right:
							buffer = buffer.PadLeft(minimumWidth, SPACE_CHAR);
							break;
						case Alignment.Default:
							buffer = buffer.PadRight(minimumWidth, SPACE_CHAR);
							break;
					}
				} else if (buffer.Length > maximumWidth) {
					// An ellipsis is used only when maximumWidth exceeds 7 (twice its length plus
					// one), so at least five characters of text always remain. For example, width
					// 10 and a 15-character message give its first 7 characters then "...", 10 in
					// all. At a width of 7 or below the message is cut plainly.
					if (maximumWidth>ELLIPSIS.Length*2+1) {
						buffer = buffer.Substring(0, maximumWidth-ELLIPSIS.Length)+ELLIPSIS;
					} else {
						buffer = buffer.Substring(0, maximumWidth);
					}
				}
			}

			// Case is applied after cutting, so the ellipsis counts toward the width and is not
			// changed by it.
			switch (__case) {
				case Case.Lower:
					buffer = buffer.ToLower();
					break;
				case Case.Upper:
					buffer = buffer.ToUpper();
					break;
			}

			return buffer;
		}

		/// <summary>
		/// Formats the token in the specified event.
		/// </summary>
		/// <param name="_event">Event.</param>
		/// <param name="sb">String Builder.</param>
		public override void Format(Event _event, StringBuilder sb) {
			string buffer = _event.Message;

			// A missing message with a zero minimum appends nothing to sb.
			if (buffer == null) {
				if (minimumWidth == 0) {
					return;
				} else {
					sb.Append(BLANK_STRING.PadLeft(minimumWidth, SPACE_CHAR));
					return;
				}
			}

			if (buffer.Length < minimumWidth) {
				switch (alignment) {
					case Alignment.Center:
						int startIndex = (minimumWidth-buffer.Length)/2;
						if (startIndex>0) {
							buffer = buffer.PadLeft(buffer.Length+startIndex, SPACE_CHAR);
						}
						buffer = buffer.PadRight(minimumWidth, SPACE_CHAR);
						break;
					case Alignment.Left:
						buffer = buffer.PadRight(minimumWidth, SPACE_CHAR);
						break;
					case Alignment.Right:
						buffer = buffer.PadLeft(minimumWidth, SPACE_CHAR);
						break;
					case Alignment.Default:
						buffer = buffer.PadRight(minimumWidth, SPACE_CHAR);
						break;
				}
			} else if (buffer.Length > maximumWidth) {
				// This uses the same ellipsis rule as the string overload. Keep the two in step.
				if (maximumWidth>ELLIPSIS.Length*2+1) {
					buffer = buffer.Substring(0, maximumWidth-ELLIPSIS.Length)+ELLIPSIS;
				} else {
					buffer = buffer.Substring(0, maximumWidth);
				}
			}

			switch (__case) {
				case Case.Lower:
					sb.Append(buffer.ToLower());
					break;
				case Case.Upper:
					sb.Append(buffer.ToUpper());
					break;
				case Case.Default:
					sb.Append(buffer);
					break;
			}
		}
	}
}
