using System;
using System.Text;


namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	/// <summary>
	/// Context Property token contained in a pattern.
	/// </summary>
	internal sealed class ContextPropertyToken : Token {
		/// <summary>
		/// Blank String.
		/// </summary>
		private const string BLANK_STRING = "";

		/// <summary>
		/// Space character.
		/// </summary>
		private const char SPACE = ' ';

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
		/// Property type.
		/// </summary>
		private ContextPropertyType propertyType;

		/// <summary>
		/// Property name.
		/// </summary>
		private string propertyName;

		/// <summary>
		/// Creates a Context Property token.
		/// This is a private constructor to prevent direct instantiation.
		/// </summary>
		private ContextPropertyToken() : base() {
		}

		/// <summary>
		/// Creates a Context Property token.
		/// </summary>
		/// <param name="_propertyType">Property type.</param>
		/// <param name="_propertyName">Property name.</param>
		/// <param name="_text">Text.</param>
		/// <param name="_minimumWidth">Minimum width.</param>
		/// <param name="_maximumWidth">Maximum width.</param>
		/// <param name="_alignment">Alignment.</param>
		/// <param name="_case">Case.</param>
		public ContextPropertyToken(ContextPropertyType _propertyType, string _propertyName,
				string _text, int _minimumWidth, int _maximumWidth, Alignment _alignment,
				Case _case): this() {
			// A negative minimum becomes 0, and a maximum below the minimum is raised to it. For
			// example, (5, 2) gives 5 and 5, so every value is padded or cut to exactly 5
			// characters. Because the maximum is never below the minimum, padding and cutting can
			// never both apply.
			type = TokenType.ContextProperty;
			propertyType = _propertyType;
			propertyName = _propertyName;
			text = _text;
			minimumWidth = System.Math.Max(_minimumWidth, 0);
			maximumWidth = System.Math.Max(minimumWidth, _maximumWidth);
			alignment = _alignment;
			__case = _case;
		}

		/// <summary>
		/// Gets the property type.
		/// </summary>
		public ContextPropertyType PropertyType {
			get {
				return propertyType;
			}
		}

		/// <summary>
		/// Gets the property name.
		/// </summary>
		public string PropertyName {
			get {
				return propertyName;
			}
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
			// Both Format overloads follow the same steps. The string overload returns the text
			// that this overload's twin appends to the builder.
			Context context = _event.Context;
			string buffer = null;

			// If there is no context, or the property type is not listed, buffer stays null and
			// the token prints as minimumWidth spaces.
			if (context != null) {
				switch (propertyType) {
					case ContextPropertyType.ApplicationName:
						buffer = context.ApplicationName;
						break;
					case ContextPropertyType.SystemName:
						buffer = context.SystemName;
						break;
					case ContextPropertyType.UserName:
						buffer = context.UserName;
						break;
					case ContextPropertyType.ThreadName:
						buffer = context.ThreadName;
						break;
					case ContextPropertyType.ThreadPriority:
						buffer = context.ThreadPriority.ToString();
						break;
					case ContextPropertyType.Property:
						// The value is looked up by propertyName. A property that is absent or
						// holds null is treated as missing, the same as a null context.
						object value = context.GetProperty(propertyName);
						if (value != null) {
							buffer = value.ToString();
						}
						break;
				}
			}

			// A missing value gives "" or minimumWidth spaces, and the case step below leaves it
			// unchanged.
			if (buffer == null) {
				if (minimumWidth == 0) {
					buffer = BLANK_STRING;
				} else {
					buffer = BLANK_STRING.PadLeft(minimumWidth, SPACE);
				}
			} else {
				if (buffer.Length < minimumWidth) {
					switch (alignment) {
						case Alignment.Center:
							// Spare width is split with the odd space on the right: width 10 and
							// "abc" give 3 spaces, "abc", then 4 spaces. When the difference is 1,
							// startIndex is 0 and all the padding goes on the right.
							int startIndex = (minimumWidth-buffer.Length)/2;
							if (startIndex>0) {
								buffer = buffer.PadLeft(buffer.Length+startIndex, SPACE);
							}
							buffer = buffer.PadRight(minimumWidth, SPACE);
							break;
						case Alignment.Left:
							buffer = buffer.PadRight(minimumWidth, SPACE);
							break;
						case Alignment.Right:
							buffer = buffer.PadLeft(minimumWidth, SPACE);
							break;
						case Alignment.Default:
							buffer = buffer.PadRight(minimumWidth, SPACE);
							break;
					}
				} else if (buffer.Length > maximumWidth) {
					// The value is cut plainly here, with no ellipsis as MessageToken adds.
					buffer = buffer.Substring(0, maximumWidth);
				}
			}

			// Case is applied after padding and cutting, so widths count the original characters.
			// ToLower and ToUpper follow the current culture.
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
			Context context = _event.Context;
			string buffer = null;

			if (context != null) {
				switch (propertyType) {
					case ContextPropertyType.ApplicationName:
						buffer = context.ApplicationName;
						break;
					case ContextPropertyType.SystemName:
						buffer = context.SystemName;
						break;
					case ContextPropertyType.UserName:
						buffer = context.UserName;
						break;
					case ContextPropertyType.ThreadName:
						buffer = context.ThreadName;
						break;
					case ContextPropertyType.ThreadPriority:
						buffer = context.ThreadPriority.ToString();
						break;
					case ContextPropertyType.Property:
						object value = context.GetProperty(propertyName);
						if (value != null) {
							buffer = value.ToString();
						}
						break;
				}
			}

			// A missing value with a zero minimum appends nothing to sb.
			if (buffer == null) {
				if (minimumWidth == 0) {
					return;
				} else {
					sb.Append(BLANK_STRING.PadLeft(minimumWidth, SPACE));
					return;
				}
			}

			if (buffer.Length < minimumWidth) {
				switch (alignment) {
					case Alignment.Center:
						int startIndex = (minimumWidth-buffer.Length)/2;
						if (startIndex>0) {
							buffer = buffer.PadLeft(buffer.Length+startIndex, SPACE);
						}
						buffer = buffer.PadRight(minimumWidth, SPACE);
						break;
					case Alignment.Left:
						buffer = buffer.PadRight(minimumWidth, SPACE);
						break;
					case Alignment.Right:
						buffer = buffer.PadLeft(minimumWidth, SPACE);
						break;
					case Alignment.Default:
						buffer = buffer.PadRight(minimumWidth, SPACE);
						break;
				}
			} else if (buffer.Length > maximumWidth) {
				buffer = buffer.Substring(0, maximumWidth);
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
