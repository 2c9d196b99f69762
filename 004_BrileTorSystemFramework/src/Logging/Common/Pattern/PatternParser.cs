/*
 * Turns a log layout pattern into an array of tokens: literal runs become TextToken objects, and
 * each recognised {name(arg):hints} placeholder becomes a typed token carrying width, alignment
 * and case settings. Two static hashtables, filled once by the static constructor, map token names
 * and aliases to TokenInfo entries, and hint names and suffixes to FormattingHintInfo entries.
 * Parse scans for brace pairs and hands each inner string to ParseToken, which splits out name,
 * argument and hints and calls ParseFormattingHints. A placeholder that ParseToken rejects
 * (unknown, malformed or of a disabled kind) yields null and is kept as literal text.
 */
using System;
using System.Collections;
namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	internal sealed class PatternParser {
		private const string BLANK_STRING = "";
		private const char COLON_CHAR = ':';
		private const char OPEN_PARENTHESIS_CHAR = '(';
		private const char CLOSE_PARENTHESIS_CHAR = ')';
		private const char OPEN_CURLY_BRACE_CHAR = '{';
		private const char CLOSE_CURLY_BRACE_CHAR = '}';
		private const char EQUALS_SIGN_CHAR = '=';
		/// <summary>
		/// Shared single token returned for null or empty input; callers get this same instance
		/// each time.
		/// </summary>
		private static TextToken EMPTY_TEXT_TOKEN = new TextToken(BLANK_STRING);
		private static char[] EMPTY_CHAR_ARRAY = new char[0];
		/// <summary>
		/// A hint string such as "20l;a=c" or "20l,a=c" is split on either character into separate
		/// hints.
		/// </summary>
		private static char[] FORMATTING_HINT_SEPARATORS = new char[] {';', ','};
		/// <summary>
		/// Parse normalises every LF or CR LF line break in a pattern to this CR LF pair.
		/// </summary>
		private static string NEW_LINE = new string(new char[] {'\r', '\n'});
		private static string NEW_LINE_CHAR = "\n";

		/// <summary>
		/// Each entry is registered under its name and, when not null, its alternate name. All keys
		/// are lowercase because ParseToken lowercases the placeholder name before lookup. No key
		/// may repeat, since Hashtable.Add throws on a duplicate; the static constructor would then
		/// fail and the type could not be used.
		/// </summary>
		private static TokenInfo[] tokenInfoArray = new TokenInfo[] {
		                                                            	//context tokens
		                                                            	new ContextPropertyTokenInfo("applicationname", "an",
		                                                            	                             ContextPropertyType.ApplicationName),
		                                                            	new ContextPropertyTokenInfo("systemname", "sn",
		                                                            	                             ContextPropertyType.SystemName),
		                                                            	new ContextPropertyTokenInfo("username", "un",
		                                                            	                             ContextPropertyType.UserName),
		                                                            	new ContextPropertyTokenInfo("threadname", "tn",
		                                                            	                             ContextPropertyType.ThreadName),
		                                                            	new ContextPropertyTokenInfo("threadpriority", "tp",
		                                                            	                             ContextPropertyType.ThreadPriority),
		                                                            	new ContextPropertyTokenInfo("property", "p", ContextPropertyType.Property),
		                                                            	//Event property tokens
		                                                            	new EventPropertyTokenInfo("levelid", "li", EventPropertyType.LevelID),
		                                                            	new EventPropertyTokenInfo("levelname", "ln", EventPropertyType.LevelName),
		                                                            	new EventPropertyTokenInfo("levelpriority", "lp",
		                                                            	                           EventPropertyType.LevelPriority),
		                                                            	new EventPropertyTokenInfo("id", null, EventPropertyType.ID),
		                                                            	new EventPropertyTokenInfo("category", "cat", EventPropertyType.Category),
		                                                            	new EventPropertyTokenInfo("code", "cod", EventPropertyType.Code),
		                                                            	new EventPropertyTokenInfo("year", "yyyy", EventPropertyType.Year),
		                                                            	new EventPropertyTokenInfo("month", "mm", EventPropertyType.Month),
		                                                            	new EventPropertyTokenInfo("day", "dd", EventPropertyType.Day),
		                                                            	new EventPropertyTokenInfo("hour", "h", EventPropertyType.Hour),
		                                                            	new EventPropertyTokenInfo("minute", "m", EventPropertyType.Minute),
		                                                            	new EventPropertyTokenInfo("second", "s", EventPropertyType.Second),
		                                                            	new EventPropertyTokenInfo("millisecond", "ms", EventPropertyType.Millisecond),
		                                                            	new EventPropertyTokenInfo("date", "dt", EventPropertyType.Date),
		                                                            	new EventPropertyTokenInfo("time", "tm", EventPropertyType.Time),
		                                                            	new EventPropertyTokenInfo("timestamp", "ts", EventPropertyType.Timestamp),
		                                                            	new EventPropertyTokenInfo("zone", "z", EventPropertyType.TimeZone),
		                                                            	new EventPropertyTokenInfo("monthname", "mn", EventPropertyType.MonthName),
		                                                            	new EventPropertyTokenInfo("monthshortname", "msn",
		                                                            	                           EventPropertyType.MonthShortName),
		                                                            	new EventPropertyTokenInfo("weekday", "wd", EventPropertyType.Weekday),
		                                                            	new EventPropertyTokenInfo("weekdayname", "wdn", EventPropertyType.WeekdayName),
		                                                            	new EventPropertyTokenInfo("weekdayshortname", "wdsn",
		                                                            	                           EventPropertyType.WeekdayShortName),
		                                                            	new EventPropertyTokenInfo("dayofyear", "doy", EventPropertyType.DayOfYear),
		                                                            	new EventPropertyTokenInfo("weekofmonth", "wom", EventPropertyType.WeekOfMonth),
		                                                            	new EventPropertyTokenInfo("weekofyear", "woy", EventPropertyType.WeekOfYear),
		                                                            	//event, data, and message tokens
		                                                            	new EventTokenInfo("event", null),
		                                                            	new MessageTokenInfo("message", "msg"),
		                                                            	new DataTokenInfo("data", null)
		                                                            };

		/// <summary>
		/// Keyed by lowercase token name or alias, valued by the matching TokenInfo; filled in the
		/// static constructor and afterwards only read by ParseToken.
		/// </summary>
		private static Hashtable tokenInfoMap = new Hashtable(111);
		/// <summary>
		/// Keyed by each hint's long name and by its one-letter suffix, both pointing at the same
		/// FormattingHintInfo.
		/// </summary>
		private static Hashtable formattingHintInfoMap = new Hashtable(111);

		/// <summary>
		/// Per-instance switches checked in ParseToken; a placeholder of a disabled kind yields
		/// null and so stays as literal text in Parse's output.
		/// </summary>
		private bool isContextPropertyEnabled;
		private bool isEventPropertyEnabled;
		private bool isEventEnabled;
		private bool isDataEnabled;
		private bool isMessageEnabled;
		private char[] separators;

		/// <summary>
		/// Builds both lookup tables. The suffixes registered here are the characters the shorthand
		/// hint form reads from the end of a hint: "20l" means maximum width 20, "10s" minimum
		/// width 10, "8w" both widths, "ca" centre alignment and "uc" upper case.
		/// </summary>
		static PatternParser() {
			TokenInfo tokenInfo;
			for (int i = 0; i < tokenInfoArray.Length; ++i) {
				tokenInfo = tokenInfoArray[i];
				tokenInfoMap.Add(tokenInfo.Name, tokenInfo);
				if (tokenInfo.AlternateName != null) {
					tokenInfoMap.Add(tokenInfo.AlternateName, tokenInfo);
				}
			}
			FormattingHintInfo info;
			//MaximumWidthHint
			info = new MaximumWidthHintInfo("maxwidth", "l");
			formattingHintInfoMap.Add(info.Name, info);
			formattingHintInfoMap.Add(info.Suffix, info);
			//MinimumWidthHint
			info = new MinimumWidthHintInfo("minwidth", "s");
			formattingHintInfoMap.Add(info.Name, info);
			formattingHintInfoMap.Add(info.Suffix, info);
			//WidthHint
			info = new WidthHintInfo("width", "w");
			formattingHintInfoMap.Add(info.Name, info);
			formattingHintInfoMap.Add(info.Suffix, info);
			//AlignmentHint
			AlignmentHintInfo alignmentInfo = new AlignmentHintInfo("align", "a");
			alignmentInfo.AddAlignment("c", Alignment.Center);
			alignmentInfo.AddAlignment("center", Alignment.Center);
			alignmentInfo.AddAlignment("l", Alignment.Left);
			alignmentInfo.AddAlignment("left", Alignment.Left);
			alignmentInfo.AddAlignment("r", Alignment.Right);
			alignmentInfo.AddAlignment("right", Alignment.Right);
			formattingHintInfoMap.Add(alignmentInfo.Name, alignmentInfo);
			formattingHintInfoMap.Add(alignmentInfo.Suffix, alignmentInfo);
			//CaseHint
			CaseHintInfo caseInfo = new CaseHintInfo("case", "c");
			caseInfo.AddCase("l", Case.Lower);
			caseInfo.AddCase("lower", Case.Lower);
			caseInfo.AddCase("u", Case.Upper);
			caseInfo.AddCase("upper", Case.Upper);
			formattingHintInfoMap.Add(caseInfo.Name, caseInfo);
			formattingHintInfoMap.Add(caseInfo.Suffix, caseInfo);
		}

		/// <summary>
		/// Enables every token kind and uses no separators.
		/// </summary>
		public PatternParser() : this(true, true, true, true, true, null) {
		}

		public PatternParser(
			bool _isContextPropertyEnabled,
			bool _isEventPropertyEnabled,
			bool _isEventEnabled,
			bool _isMessageEnabled,
			bool _isDataEnabled
			) : this(_isContextPropertyEnabled, _isEventPropertyEnabled, _isEventEnabled, _isMessageEnabled, _isDataEnabled, null) {
		}

		/// <summary>
		/// The separator array is copied, so later changes by the caller do not reach this parser;
		/// null or empty input shares one static empty array instead.
		/// </summary>
		public PatternParser(
			bool _isContextPropertyEnabled,
			bool _isEventPropertyEnabled,
			bool _isEventEnabled,
			bool _isMessageEnabled,
			bool _isDataEnabled,
			char[] _separators
			) {
			isContextPropertyEnabled = _isContextPropertyEnabled;
			isEventPropertyEnabled = _isEventPropertyEnabled;
			isEventEnabled = _isEventEnabled;
			isMessageEnabled = _isMessageEnabled;
			isDataEnabled = _isDataEnabled;
			if (_separators == null || _separators.Length == 0) {
				separators = EMPTY_CHAR_ARRAY;
			} else {
				separators = new char[_separators.Length];
				Array.Copy(_separators, 0, separators, 0, separators.Length);
			}
		}

		public bool IsContextPropertyEnabled {
			get {
				return isContextPropertyEnabled;
			}
			set {
				isContextPropertyEnabled = value;
			}
		}

		public bool IsEventEnabled {
			get {
				return isEventEnabled;
			}
			set {
				isEventEnabled = value;
			}
		}

		public bool IsEventPropertyEnabled {
			get {
				return isEventPropertyEnabled;
			}
			set {
				isEventPropertyEnabled = value;
			}
		}

		public bool IsDataEnabled {
			get {
				return isDataEnabled;
			}
			set {
				isDataEnabled = value;
			}
		}

		/// <summary>
		/// Returns tokens in pattern order, keeping literal text between placeholders as TextToken
		/// runs. For example, "a{msg}b{x}" gives TextToken "a", a MessageToken, then TextToken
		/// "b{x}", because the unknown {x} is left in the text. Null or empty input yields a
		/// one-element array holding the shared empty text token.
		/// </summary>
		public Token[] Parse(string text) {
			if (text == null) {
				return new Token[] {EMPTY_TEXT_TOKEN};
			}
			// Replacing newlines first means every later index refers to the widened text, not the
			// text the caller passed.
			// Line breaks that are already CR LF are first made LF, so they are not widened twice.
			text = text.Replace(NEW_LINE, NEW_LINE_CHAR).Replace(NEW_LINE_CHAR, NEW_LINE);
			int length = text.Length;
			if (length == 0) {
				return new Token[] {EMPTY_TEXT_TOKEN};
			}

			//build up list of tokens by searching for curly braces
			ArrayList list = new ArrayList(50);
			// beginIndex marks the start of text not yet emitted. It only advances past a brace
			// pair that produced a token, so rejected placeholders are swept into the next literal
			// run.
			int beginIndex = 0;
			int endIndex = 0;
			int openBraceIndex = text.IndexOf(OPEN_CURLY_BRACE_CHAR, beginIndex);
			while (openBraceIndex >= 0) {
				Token token = null;
				// The first close brace after the open brace ends the candidate, so braces do not
				// nest. With "{{msg}" the candidate "{msg" is rejected, the scan retries from the
				// second brace, and the result is TextToken "{" followed by a MessageToken.
				endIndex = text.IndexOf(CLOSE_CURLY_BRACE_CHAR, openBraceIndex);
				// An open brace with no close brace after it ends scanning, and everything from
				// beginIndex on becomes one trailing text run.
				if (endIndex < 0) {
					//no more close curly braces found, so leave loop
					break;
				}
				token = ParseToken(text.Substring(openBraceIndex + 1, (endIndex - openBraceIndex) - 1));
				if (token != null) {
					// Text between the last emitted token and this open brace is flushed first, so
					// the output order matches the pattern.
					if (openBraceIndex > beginIndex) {
						list.Add(new TextToken(text.Substring(beginIndex, openBraceIndex - beginIndex)));
					}
					list.Add(token);
					beginIndex = endIndex + 1;
				}
				if (token == null) {
					//there was no token, search for next open curly brace
					if (openBraceIndex < (text.Length - 1)) {
						// Retrying from the next character, not from after the close brace, lets a
						// later open brace inside the rejected candidate start a placeholder.
						openBraceIndex = text.IndexOf(OPEN_CURLY_BRACE_CHAR, openBraceIndex + 1);
					}
				} else {
					//there was a token, begin searching from currently found close curly brace
					openBraceIndex = text.IndexOf(OPEN_CURLY_BRACE_CHAR, endIndex);
				}
			}
			// Whatever follows the last accepted placeholder, including any rejected or unclosed
			// braces, becomes the final text run.
			if (beginIndex < length) {
				list.Add(new TextToken(text.Substring(beginIndex, text.Length - beginIndex)));
			}
			if (list.Count == 0) {
				return new Token[] {EMPTY_TEXT_TOKEN};
			}
			Token[] tokens = new Token[list.Count];
			list.CopyTo(tokens);
			return tokens;
		}

		/// <summary>
		/// Reads the inside of one brace pair in the form name, name(arg), name:hints or
		/// name(arg):hints and returns the matching token. It returns null when the text is empty,
		/// starts with '(' or ':', names no known token, or names a disabled kind. For example,
		/// "property(user):20l" gives name "property", argument "user" and hints "20l". Each
		/// returned token keeps the braced source text.
		/// </summary>
		public Token ParseToken(string text) {
			if (text == null || text.Length == 0) {
				return null;
			}
			string name = null;
			string arg = null;
			string formatting = null;
			// The colon is taken as the last one in the text and the parenthesis as the first, so
			// hints run from the last colon to the end and the argument runs from the first '(' to
			// the last ')'.
			int colonIndex = text.LastIndexOf(COLON_CHAR);
			int openParenIndex = text.IndexOf(OPEN_PARENTHESIS_CHAR);
			if (openParenIndex < 0) {
				if (colonIndex < 0) {
					name = text;
				} else {
					if (colonIndex == 0) {
						return null;
					}
					name = text.Substring(0, colonIndex);
					// A trailing colon with nothing after it leaves formatting null, so the
					// defaults apply unchanged.
					if (colonIndex < (text.Length - 1)) {
						formatting = text.Substring(colonIndex + 1, text.Length - (colonIndex + 1));
					}
				}
			} else {
				if (openParenIndex == 0) {
					return null;
				}
				if (colonIndex < 0) {
					name = text.Substring(0, openParenIndex);
					if (openParenIndex < (text.Length - 1)) {
						int closeParen = text.LastIndexOf(CLOSE_PARENTHESIS_CHAR);
						// An empty argument such as "property()", or a missing ')', leaves arg
						// null, which the Property branch then rejects.
						if (closeParen > (openParenIndex + 1)) {
							arg = text.Substring(openParenIndex + 1, (closeParen - openParenIndex) - 1);
						}
					}
				} else {
					// When the parenthesis precedes the last colon, the name is the part before
					// the parenthesis, taken from the text up to the first colon.
					if (openParenIndex < colonIndex) {
						string temp = text.Split(COLON_CHAR)[0];
						name = temp.Substring(0, openParenIndex);
						int closeParen = text.LastIndexOf(CLOSE_PARENTHESIS_CHAR);
						if (closeParen > (openParenIndex + 1)) {
							arg = text.Substring(openParenIndex + 1, (closeParen - openParenIndex) - 1);
						}
						if (colonIndex < (text.Length - 1)) {
							formatting = text.Substring(colonIndex + 1, text.Length - (colonIndex + 1));
						}
					} else {
						// Here the colon comes before the parenthesis, so the parenthesis belongs
						// to the hints and no argument is read; "msg:(x)" gives name "msg" and
						// hints "(x)".
						if (colonIndex == 0) {
							return null;
						}
						name = text.Substring(0, colonIndex);
						if (colonIndex < (text.Length - 1)) {
							formatting = text.Substring(colonIndex + 1, text.Length - (colonIndex + 1));
						}
					}
				}
			}

			// Trimming and lowercasing let "{ MSG }" or "{Message}" match the lowercase keys.
			name = name.Trim().ToLower();

			if (tokenInfoMap.ContainsKey(name)) {
				TokenInfo tokenInfo = (TokenInfo) tokenInfoMap[name];
				switch (tokenInfo.TokenType) {
					case TokenType.ContextProperty: {
						if (isContextPropertyEnabled) {
							// Starts from the kind's shared defaults and overrides only the hints
							// present in the pattern.
							FormattingHints defaultFormattingHints = ContextPropertyTokenInfo.DefaultFormattingHints;
							if (formatting != null) {
								defaultFormattingHints = ParseFormattingHints(formatting, defaultFormattingHints);
							}
							ContextPropertyTokenInfo contextTokenInfo = (ContextPropertyTokenInfo) tokenInfo;
							// Only the generic property kind needs an argument naming the
							// property; without one the placeholder stays literal, while other
							// context kinds ignore any argument.
							if (contextTokenInfo.PropertyType == ContextPropertyType.Property) {
								if (arg == null) {
									return null;
								}
								return new ContextPropertyToken(contextTokenInfo.PropertyType, arg, OPEN_CURLY_BRACE_CHAR + text + CLOSE_CURLY_BRACE_CHAR, defaultFormattingHints.MinimumWidth, defaultFormattingHints.MaximumWidth, defaultFormattingHints.Alignment, defaultFormattingHints.Case);
							}
							return new ContextPropertyToken(contextTokenInfo.PropertyType, null, OPEN_CURLY_BRACE_CHAR + text + CLOSE_CURLY_BRACE_CHAR, defaultFormattingHints.MinimumWidth, defaultFormattingHints.MaximumWidth, defaultFormattingHints.Alignment, defaultFormattingHints.Case);
						}
						return null;
					}
					case TokenType.EventProperty: {
						if (isEventPropertyEnabled) {
							FormattingHints defaultFormattingHints = EventPropertyTokenInfo.DefaultFormattingHints;
							if (formatting != null) {
								defaultFormattingHints = ParseFormattingHints(formatting, defaultFormattingHints);
							}
							EventPropertyTokenInfo eventTokenInfo = (EventPropertyTokenInfo) tokenInfo;
							return new EventPropertyToken(eventTokenInfo.PropertyType, OPEN_CURLY_BRACE_CHAR + text + CLOSE_CURLY_BRACE_CHAR, defaultFormattingHints.MinimumWidth, defaultFormattingHints.MaximumWidth, defaultFormattingHints.Alignment, defaultFormattingHints.Case);
						}
						return null;
					}
					case TokenType.Event: {
						if (isEventEnabled) {
							// Event and data tokens take no hints; any formatting after a colon is
							// split out but not used.
							return new EventToken(OPEN_CURLY_BRACE_CHAR + text + CLOSE_CURLY_BRACE_CHAR);
						}
						return null;
					}
					case TokenType.Message: {
						if (isMessageEnabled) {
							FormattingHints defaultFormattingHints = MessageTokenInfo.DefaultFormattingHints;
							if (formatting != null) {
								defaultFormattingHints = ParseFormattingHints(formatting, defaultFormattingHints);
							}
							return new MessageToken(OPEN_CURLY_BRACE_CHAR + text + CLOSE_CURLY_BRACE_CHAR, defaultFormattingHints.MinimumWidth, defaultFormattingHints.MaximumWidth, defaultFormattingHints.Alignment, defaultFormattingHints.Case);
						}
						return null;
					}
					case TokenType.Data: {
						if (isDataEnabled) {
							return new DataToken(OPEN_CURLY_BRACE_CHAR + text + CLOSE_CURLY_BRACE_CHAR);
						}
						return null;
					}
					default: {
						return null;
					}
				}
			} else {
				return null;
			}
		}

		/// <summary>
		/// Applies each hint in turn over the given defaults, so later hints win. "20l;a=c" yields
		/// maximum width 20 and centre alignment, and "w=8" sets both widths to 8. Unknown names,
		/// unknown alignment or case values and unparsable numbers are ignored rather than failing,
		/// leaving the previous value. The result goes through the FormattingHints constructor,
		/// which adjusts the widths.
		/// </summary>
		private static FormattingHints ParseFormattingHints(string text, FormattingHints defaults) {
			if (text == null) {
				return defaults;
			}
			Alignment alignment = defaults.Alignment;
			Case _case = defaults.Case;
			int maximumWidth = defaults.MaximumWidth;
			int minimumWidth = defaults.MinimumWidth;
			string[] hints = text.Split(FORMATTING_HINT_SEPARATORS);
			for (int i = 0; i < hints.Length; ++i) {
				string temp = hints[i].Trim();
				// Lowercasing here means hint names and alignment or case values match regardless
				// of case.
				temp = temp.ToLower();
				string name, value;
				// The name=value form is used only when '=' is past the first character; only the
				// text between the first and second '=' is taken as the value.
				if (temp.IndexOf(EQUALS_SIGN_CHAR) > 0) {
					string[] pair = temp.Split(EQUALS_SIGN_CHAR);
					name = pair[0].Trim();
					value = pair[1].Trim();
				} else {
					// Otherwise the last character is the hint key and the rest is its value, so a
					// hint shorter than two characters carries no value and is skipped.
					if (temp.Length < 2) {
						continue;
					}
					name = temp.Substring(temp.Length - 1, 1).Trim();
					value = temp.Substring(0, temp.Length - 1).Trim();
				}
				// Hashtable returns null for a missing key, so an unrecognised hint name falls
				// through with no effect.
				FormattingHintInfo fhInfo = (FormattingHintInfo) formattingHintInfoMap[name];
				if (fhInfo != null) {
					switch (fhInfo.FormattingHintType) {
						case FormattingHintInfo.ALIGNMENT: {
							AlignmentHintInfo ahInfo = (AlignmentHintInfo) fhInfo;
							// HasMapping is checked first because unboxing a missing entry to the
							// enum would throw.
							if (ahInfo.HasMapping(value)) {
								alignment = ahInfo.GetAlignment(value);
							}
							break;
						}
						case FormattingHintInfo.CASE: {
							CaseHintInfo chInfo = (CaseHintInfo) fhInfo;
							if (chInfo.HasMapping(value)) {
								_case = chInfo.GetCase(value);
							}
							break;
						}
						case FormattingHintInfo.MAXIMUM_WIDTH: {
							// A non-numeric or out-of-range value makes int.Parse throw; the
							// exception is caught and the earlier width stays.
							try {
								maximumWidth = int.Parse(value);
							} catch {
							}
							break;
						}
						case FormattingHintInfo.MINIMUM_WIDTH: {
							try {
								minimumWidth = int.Parse(value);
							} catch {
							}
							break;
						}
						// Width sets both bounds to the same number, giving a fixed-width field
						// once the constructor has adjusted it.
						case FormattingHintInfo.WIDTH: {
							try {
								int widthValue = int.Parse(value);
								maximumWidth = widthValue;
								minimumWidth = widthValue;
							} catch {
							}
							break;
						}
					}
				}
			}
			return new FormattingHints(minimumWidth, maximumWidth, alignment, _case);
		}

		/// <summary>
		/// Immutable bundle of the four settings passed to token constructors; the static defaults
		/// can be shared because none of its fields can change.
		/// </summary>
		private class FormattingHints {
			public readonly int MinimumWidth;
			public readonly int MaximumWidth;
			public readonly Alignment Alignment;
			public readonly Case Case;

			private FormattingHints() {
			}

			/// <summary>
			/// Keeps the widths consistent: a negative minimum becomes 0, and the maximum is raised
			/// to at least the minimum. So min 10 with max 5 becomes 10 and 10, and min -3 with max
			/// 5 becomes 0 and 5.
			/// </summary>
			public FormattingHints(int minimumWidth, int maximumWidth, Alignment alignment, Case _case) {
				MinimumWidth = Math.Max(minimumWidth, 0);
				MaximumWidth = Math.Max(MinimumWidth, maximumWidth);
				Alignment = alignment;
				Case = _case;
			}
		}

		/// <summary>
		/// Base for hint descriptors. FormattingHintType selects the branch in
		/// ParseFormattingHints, and Name and Suffix are both registered as lookup keys.
		/// </summary>
		private abstract class FormattingHintInfo {
			public const int ALIGNMENT = 0;
			public const int CASE = 1;
			public const int MAXIMUM_WIDTH = 2;
			public const int MINIMUM_WIDTH = 3;
			public const int WIDTH = 4;

			public int FormattingHintType;
			public string Name;
			public string Suffix;
		}

		/// <summary>
		/// Maps lowercase alignment words and letters to Alignment values; only keys added in the
		/// static constructor are accepted.
		/// </summary>
		private sealed class AlignmentHintInfo : FormattingHintInfo {
			private Hashtable alignmentMap = new Hashtable(50);

			private AlignmentHintInfo() {
			}

			public AlignmentHintInfo(string name, string suffix) {
				FormattingHintType = FormattingHintInfo.ALIGNMENT;
				Name = name;
				Suffix = suffix;
			}

			public void AddAlignment(string key, Alignment a) {
				alignmentMap.Add(key, a);
			}

			public bool HasMapping(string s) {
				return alignmentMap.ContainsKey(s);
			}

			public Alignment GetAlignment(string s) {
				return (Alignment) alignmentMap[s];
			}
		}

		/// <summary>
		/// Maps lowercase case words and letters to Case values; only keys added in the static
		/// constructor are accepted.
		/// </summary>
		private sealed class CaseHintInfo : FormattingHintInfo {
			private Hashtable caseMap = new Hashtable(50);

			private CaseHintInfo() {
			}

			public CaseHintInfo(string name, string suffix) {
				FormattingHintType = FormattingHintInfo.CASE;
				Name = name;
				Suffix = suffix;
			}

			public void AddCase(string key, Case c) {
				caseMap.Add(key, c);
			}

			public bool HasMapping(string s) {
				return caseMap.ContainsKey(s);
			}

			public Case GetCase(string s) {
				return (Case) caseMap[s];
			}
		}

		/// <summary>
		/// The three width descriptors differ only in the type code they set, which decides which
		/// width fields ParseFormattingHints writes.
		/// </summary>
		private sealed class MaximumWidthHintInfo : FormattingHintInfo {
			private MaximumWidthHintInfo() {
			}

			public MaximumWidthHintInfo(string name, string suffix) {
				FormattingHintType = FormattingHintInfo.MAXIMUM_WIDTH;
				Name = name;
				Suffix = suffix;
			}
		}

		private sealed class MinimumWidthHintInfo : FormattingHintInfo {
			private MinimumWidthHintInfo() {
			}

			public MinimumWidthHintInfo(string name, string suffix) {
				FormattingHintType = FormattingHintInfo.MINIMUM_WIDTH;
				Name = name;
				Suffix = suffix;
			}
		}

		private sealed class WidthHintInfo : FormattingHintInfo {
			private WidthHintInfo() {
			}

			public WidthHintInfo(string name, string suffix) {
				FormattingHintType = FormattingHintInfo.WIDTH;
				Name = name;
				Suffix = suffix;
			}
		}

		/// <summary>
		/// Lookup entry for a token name. TokenType picks the ParseToken branch, and subclasses add
		/// any extra detail such as the property kind.
		/// </summary>
		private abstract class TokenInfo {
			public string Name;
			public string AlternateName;
			public TokenType TokenType;
		}

		private sealed class ContextPropertyTokenInfo : TokenInfo {
			public ContextPropertyType PropertyType;
			/// <summary>
			/// No width limits, left alignment and default case; ParseToken starts from these
			/// before applying a placeholder's hints.
			/// </summary>
			public static readonly FormattingHints DefaultFormattingHints = new FormattingHints(0, int.MaxValue, Alignment.Left, Case.Default);

			private ContextPropertyTokenInfo() {
			}

			public ContextPropertyTokenInfo(string name, string alternateName, ContextPropertyType propertyType) {
				TokenType = TokenType.ContextProperty;
				Name = name;
				AlternateName = alternateName;
				PropertyType = propertyType;
			}
		}

		private sealed class EventPropertyTokenInfo : TokenInfo {
			public EventPropertyType PropertyType;
			/// <summary>
			/// Same defaults as for context properties, held separately for this token kind.
			/// </summary>
			public static readonly FormattingHints DefaultFormattingHints = new FormattingHints(0, int.MaxValue, Alignment.Left, Case.Default);

			private EventPropertyTokenInfo() {
			}

			public EventPropertyTokenInfo(string name, string alternateName, EventPropertyType propertyType) {
				TokenType = TokenType.EventProperty;
				Name = name;
				AlternateName = alternateName;
				PropertyType = propertyType;
			}
		}

		/// <summary>
		/// Carries only a name and alias, since event tokens take no argument or hints.
		/// </summary>
		private sealed class EventTokenInfo : TokenInfo {
			private EventTokenInfo() {
			}

			public EventTokenInfo(string name, string alternateName) {
				TokenType = TokenType.Event;
				Name = name;
				AlternateName = alternateName;
			}
		}

		private sealed class MessageTokenInfo : TokenInfo {
			/// <summary>
			/// Same unrestricted defaults, applied to message tokens before their hints.
			/// </summary>
			public static readonly FormattingHints DefaultFormattingHints = new FormattingHints(0, int.MaxValue, Alignment.Left, Case.Default);

			private MessageTokenInfo() {
			}

			public MessageTokenInfo(string name, string alternateName) {
				TokenType = TokenType.Message;
				Name = name;
				AlternateName = alternateName;
			}
		}

		/// <summary>
		/// Carries only a name and alias, since data tokens take no argument or hints.
		/// </summary>
		private sealed class DataTokenInfo : TokenInfo {
			private DataTokenInfo() {
			}

			public DataTokenInfo(string name, string alternateName) {
				TokenType = TokenType.Data;
				Name = name;
				AlternateName = alternateName;
			}
		}
	}
}
