/*
 * Renders one field of a logging Event as text, either returned as a string or appended to a
 * caller's StringBuilder. The constructor fixes the width bounds, alignment and case. Both Format
 * overloads use the same switch over the property type. Level, ID, category, code and month or
 * weekday names go on to the width, alignment and case steps. Numeric timestamp parts, week
 * numbers and the time-zone ID are emitted at once from static string tables and skip those steps.
 * GetLocalTimeZone holds the same month and day rule that both overloads also write out inline.
 */
using System;
using System.Text;

namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	/// <summary>
	/// Event Property token contained in a pattern.
	/// </summary>
	internal sealed class EventPropertyToken : Token {
		/// <summary>
		/// Colon character.
		/// </summary>
		private const char COLON_CHAR = ':';

		/// <summary>
		/// Hyphen character.
		/// </summary>
		private const char HYPHEN_CHAR = '-';

		/// <summary>
		/// Period character.
		/// </summary>
		private const char PERIOD_CHAR = '.';

		/// <summary>
		/// Space character.
		/// </summary>
		private const char SPACE_CHAR = ' ';

		/// <summary>
		/// Blank String.
		/// </summary>
		private const string BLANK_STRING = "";

		/// <summary>
		/// Space character.
		/// </summary>
		private const char SPACE = ' ';

		/// <summary>
		/// Time zone.
		/// </summary>
		private static string timeZone = Constants.ISO_8601_TIME_ZONE;

		/// <summary>
		/// Daylight savings time zone.
		/// </summary>
		private static string daylightSavingsTimeZone = Constants.ISO_8601_DAYLIGHT_SAVINGS_TIME_ZONE;

		/// <summary>
		/// Month names.
		/// </summary>
		private static string[] monthNames = Constants.MonthNames;

		/// <summary>
		/// Month short names.
		/// </summary>
		private static string[] monthShortNames = Constants.MonthShortNames;

		/// <summary>
		/// Weekday names.
		/// </summary>
		private static string[] weekdayNames = Constants.WeekdayNames;

		/// <summary>
		/// Weekday short names.
		/// </summary>
		private static string[] weekdayShortNames = Constants.WeekdayShortNames;

		/// <summary>
		/// Year Strings.
		/// </summary>
		private static string[] yearStrings = Constants.YearStrings;

		/// <summary>
		/// Date Strings.
		/// </summary>
		private static string[] dateStrings = Constants.DateStrings;

		/// <summary>
		/// Millisecond Strings.
		/// </summary>
		private static string[] millisecondStrings = Constants.MillisecondStrings;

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
		private EventPropertyType propertyType;

		/// <summary>
		/// Creates an Event Property token.
		/// This is a private constructor to prevent direct instantiation.
		/// </summary>
		private EventPropertyToken() : base() {
		}

		/// <summary>
		/// Creates a Event Property token.
		/// </summary>
		/// <param name="_propertyType">Property type.</param>
		/// <param name="_text">Text.</param>
		/// <param name="_minimumWidth">Minimum width.</param>
		/// <param name="_maximumWidth">Maximum width.</param>
		/// <param name="_alignment">Alignment.</param>
		/// <param name="_case">Case.</param>
		public EventPropertyToken(EventPropertyType _propertyType, string _text,
				int _minimumWidth, int _maximumWidth, Alignment _alignment,
				Case _case): this() {
			// type and text are inherited from Token; type tags this instance as an event-property
			// token.
			type = TokenType.EventProperty;
			propertyType = _propertyType;
			text = _text;
			// Negative minimums become 0, and the maximum is raised to at least the minimum, so
			// padding never exceeds the truncation limit: (-3, 2) gives 0 and 2, (10, 5) gives 10
			// and 10.
			minimumWidth = System.Math.Max(_minimumWidth, 0);
			maximumWidth = System.Math.Max(minimumWidth, _maximumWidth);
			alignment = _alignment;
			__case = _case;
		}

		/// <summary>
		/// Gets the property type.
		/// </summary>
		public EventPropertyType PropertyType {
			get {
				return propertyType;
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
			// year is a scratch int reused below for the month, the weekday number and the week
			// number, not only for the year.
			string buffer = null;
			StringBuilder sb;
			int year, length, startIndex;

			// Cases that break leave buffer set for the width, alignment and case steps below;
			// cases that return emit their text directly and ignore those settings.
			switch (propertyType) {
				case EventPropertyType.LevelID:
					buffer = _event.Level.IDString;
					break;
				case EventPropertyType.LevelName:
					buffer = _event.Level.Name;
					break;
				case EventPropertyType.LevelPriority:
					buffer = _event.Level.PriorityString;
					break;
				case EventPropertyType.ID:
					buffer = _event.ID;
					break;
				case EventPropertyType.Category:
					buffer = _event.Category;
					break;
				case EventPropertyType.Code:
					buffer = _event.Code;
					break;
				case EventPropertyType.Year:					
					year = _event.Timestamp.Year;
					// The year table is used only when the year is a valid index into it;
					// otherwise the year is written with int.ToString.
					return year<yearStrings.Length?yearStrings[year]:year.ToString();
				case EventPropertyType.Month:
					// dateStrings is indexed by Month (1–12), Day (1–31), Hour (0–23), Minute and
					// Second (0–59), and by the week-of-year value (up to 53), so it must hold at
					// least 60 entries.
					return dateStrings[_event.Timestamp.Month];
				case EventPropertyType.Day:
					return dateStrings[_event.Timestamp.Day];
				case EventPropertyType.Hour:
					return dateStrings[_event.Timestamp.Hour];
				case EventPropertyType.Minute:
					return dateStrings[_event.Timestamp.Minute];
				case EventPropertyType.Second:
					return dateStrings[_event.Timestamp.Second];
				case EventPropertyType.Millisecond:
					// millisecondStrings serves both Millisecond (0–999) and DayOfYear (1–366), so
					// it must hold at least 1000 entries.
					return millisecondStrings[_event.Timestamp.Millisecond];
				case EventPropertyType.Date:
					// 10 is only an initial capacity; the builder grows if the table strings are
					// longer.
					sb = new StringBuilder(10);
				
					year = _event.Timestamp.Year;
					if (year < yearStrings.Length) {
						sb.Append(yearStrings[year]).Append(HYPHEN_CHAR);
					} else {
						sb.Append(year.ToString()).Append(HYPHEN_CHAR);
					}
					sb.Append(dateStrings[_event.Timestamp.Month]).Append(HYPHEN_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Day]);
				
					return sb.ToString();
				case EventPropertyType.Time:
					sb = new StringBuilder(12);
				
					sb.Append(dateStrings[_event.Timestamp.Hour]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Minute]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Second]).Append(PERIOD_CHAR);
					sb.Append(millisecondStrings[_event.Timestamp.Millisecond]);
				
					return sb.ToString();
				case EventPropertyType.Timestamp:
					// Same date and time pieces as the Date and Time cases, joined by a single
					// space; 23 is again only a starting capacity.
					sb = new StringBuilder(23);
				
					// Append the date part.
					year = _event.Timestamp.Year;
					if (year < yearStrings.Length) {
						sb.Append(yearStrings[year]).Append(HYPHEN_CHAR);
					} else {
						sb.Append(year.ToString()).Append(HYPHEN_CHAR);
					}
					sb.Append(dateStrings[_event.Timestamp.Month]).Append(HYPHEN_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Day]).Append(SPACE_CHAR);
				
					// Append the time part.
					sb.Append(dateStrings[_event.Timestamp.Hour]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Minute]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Second]).Append(PERIOD_CHAR);
					sb.Append(millisecondStrings[_event.Timestamp.Millisecond]);
				
					return sb.ToString();
				case EventPropertyType.TimeZone:
					// year holds the month here. Months 1–3 and 11–12 give
					// daylightSavingsTimeZone, and May through September give timeZone. In April,
					// days 1–2 give daylightSavingsTimeZone and day 3 on gives timeZone. In
					// October, days 1–29 give timeZone and days 30–31 give
					// daylightSavingsTimeZone.
					year = _event.Timestamp.Month;
					switch (year) {
						case 1:
						case 2:
						case 3:
							return daylightSavingsTimeZone;						
						case 4:
							return _event.Timestamp.Day>2?timeZone:daylightSavingsTimeZone;						
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
							return timeZone;						
						case 10:
							return _event.Timestamp.Day<30?timeZone:daylightSavingsTimeZone;					
						case 11:
						case 12:
							return daylightSavingsTimeZone;
						// DateTime.Month is always 1–12, so this branch is not reached by a real
						// timestamp.
						default:
							return timeZone;					
					}
				case EventPropertyType.MonthName:
					// The name tables are indexed by Month directly (1–12), so they need an entry
					// at index 12; index 0 is never read by this lookup.
					buffer = monthNames[_event.Timestamp.Month];
					break;
				case EventPropertyType.MonthShortName:
					buffer = monthShortNames[_event.Timestamp.Month];
					break;
				case EventPropertyType.Weekday:
					// DayOfWeek runs from Sunday = 0 to Saturday = 6, so this yields 1–7 with
					// Sunday as 1.
					year = ((int)_event.Timestamp.DayOfWeek)+1;
					return year.ToString();
				case EventPropertyType.WeekdayName:
					// Unlike Weekday, the name tables are indexed from 0, so their Sunday entry
					// sits at index 0.
					buffer = weekdayNames[(int)_event.Timestamp.DayOfWeek];
					break;
				case EventPropertyType.WeekdayShortName:
					buffer = weekdayShortNames[(int)_event.Timestamp.DayOfWeek];
					break;
				case EventPropertyType.DayOfYear:
					return millisecondStrings[_event.Timestamp.DayOfYear];
				case EventPropertyType.WeekOfMonth:
					// Integer division splits the month at days 7, 14, 21 and 28, not at calendar
					// weeks. Days 1–6 give 1, day 7 gives 2, and day 31 gives 5.
					year = (_event.Timestamp.Day/7)+1;
					return year.ToString();
				case EventPropertyType.WeekOfYear:
					// Same split over the year: DayOfYear 1–6 gives 1, 7 gives 2, and 366 gives
					// 53.
					return dateStrings[(_event.Timestamp.DayOfYear/7)+1];
			}

			// A null field value yields either an empty string or minimumWidth spaces, for example
			// five spaces when minimumWidth is 5; it returns before case conversion.
			if (buffer == null) {
				if (minimumWidth == 0) {
					buffer = BLANK_STRING;
				} else {
					buffer = BLANK_STRING.PadLeft(minimumWidth, SPACE);
				}
				return buffer;
			}

			length = buffer.Length;
			// Padding and truncation exclude each other: text shorter than minimumWidth is padded,
			// and only text longer than maximumWidth is cut. A maximum of 0, from passing 0 for
			// both widths, cuts every non-empty value to an empty string.
			if (length < minimumWidth) {
				switch (alignment) {
					case Alignment.Center:
						// Integer division puts the smaller half of the padding on the left. For
						// example, "ab" at width 7 gives startIndex 2, then "  ab", then right
						// padding to "  ab   ".
						startIndex = (minimumWidth-length)/2;
						if (startIndex>0) {
							buffer = buffer.PadLeft(length+startIndex, SPACE);
						}
						buffer = buffer.PadRight(minimumWidth, SPACE);
						break;
					case Alignment.Left:
						buffer = buffer.PadRight(minimumWidth, SPACE);
						break;
					case Alignment.Right:
						buffer = buffer.PadLeft(minimumWidth, SPACE);
						break;
					// Default pads on the right, like Left; any other Alignment value leaves short
					// text unpadded.
					case Alignment.Default:
						buffer = buffer.PadRight(minimumWidth, SPACE);
						break;
				}
			} else if (length > maximumWidth) {
				// Keeps the first maximumWidth characters with no marker that text was cut.
				buffer = buffer.Substring(0, maximumWidth);
			}

			// Case is applied after padding or truncation, and padding spaces are not affected by
			// it. Parameterless ToLower and ToUpper use the current culture; other Case values
			// leave the text unchanged.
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
			// Same selection, padding and truncation as the string overload, but the result is
			// appended to sb instead of being returned.
			string buffer = null;
			int year;

			switch (propertyType) {
				case EventPropertyType.LevelID:
					buffer = _event.Level.IDString;
					break;
				case EventPropertyType.LevelName:
					buffer = _event.Level.Name;
					break;
				case EventPropertyType.LevelPriority:
					buffer = _event.Level.PriorityString;
					break;
				case EventPropertyType.ID:
					buffer = _event.ID;
					break;
				case EventPropertyType.Category:
					buffer = _event.Category;
					break;
				case EventPropertyType.Code:
					buffer = _event.Code;
					break;
				case EventPropertyType.Year:
					// As in the string overload, these fields append straight to sb and bypass
					// width, alignment and case, and a year past the table is written as a number.
					year = _event.Timestamp.Year;
					sb.Append(year<yearStrings.Length?yearStrings[year]:year.ToString());
					return;
				case EventPropertyType.Month:
					sb.Append(dateStrings[_event.Timestamp.Month]);
					return;
				case EventPropertyType.Day:
					sb.Append(dateStrings[_event.Timestamp.Day]);
					return;
				case EventPropertyType.Hour:
					sb.Append(dateStrings[_event.Timestamp.Hour]);
					return;
				case EventPropertyType.Minute:
					sb.Append(dateStrings[_event.Timestamp.Minute]);
					return;
				case EventPropertyType.Second:
					sb.Append(dateStrings[_event.Timestamp.Second]);
					return;
				case EventPropertyType.Millisecond:
					sb.Append(millisecondStrings[_event.Timestamp.Millisecond]);
					return;
				case EventPropertyType.Date:
					year = _event.Timestamp.Year;
					sb.Append(year<yearStrings.Length?yearStrings[year]:year.ToString()).Append(HYPHEN_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Month]).Append(HYPHEN_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Day]);
					return;
				case EventPropertyType.Time:
					sb.Append(dateStrings[_event.Timestamp.Hour]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Minute]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Second]).Append(PERIOD_CHAR);
					sb.Append(millisecondStrings[_event.Timestamp.Millisecond]);
					return;
				case EventPropertyType.Timestamp:
					// Append the date part.
					year = _event.Timestamp.Year;
					sb.Append(year<yearStrings.Length?yearStrings[year]:year.ToString()).Append(HYPHEN_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Month]).Append(HYPHEN_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Day]).Append(SPACE_CHAR);

					// Append the time part.
					sb.Append(dateStrings[_event.Timestamp.Hour]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Minute]).Append(COLON_CHAR);
					sb.Append(dateStrings[_event.Timestamp.Second]).Append(PERIOD_CHAR);
					sb.Append(millisecondStrings[_event.Timestamp.Millisecond]);
					return;
				case EventPropertyType.TimeZone:
					switch (_event.Timestamp.Month) {
						case 1:
						case 2:
						case 3:
							sb.Append(daylightSavingsTimeZone);
							return;						
						case 4:
							if (_event.Timestamp.Day>2) {
								sb.Append(timeZone);
								return;
							}
							sb.Append(daylightSavingsTimeZone);
							return;						
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
							sb.Append(timeZone);
							return;						
						case 10:
							if (_event.Timestamp.Day<30) {
								sb.Append(timeZone);
								return;
							}
							sb.Append(daylightSavingsTimeZone);
							return;					
						case 11:
						case 12:
							sb.Append(daylightSavingsTimeZone);
							return;
						default:
							sb.Append(timeZone);
							return;					
					}
				case EventPropertyType.MonthName:
					buffer = monthNames[_event.Timestamp.Month];
					break;
				case EventPropertyType.MonthShortName:
					buffer = monthShortNames[_event.Timestamp.Month];
					break;
				case EventPropertyType.Weekday:
					year = ((int)_event.Timestamp.DayOfWeek)+1;
					// Append(int) writes the decimal digits of the 1–7 weekday number.
					sb.Append(year);
					return;
				case EventPropertyType.WeekdayName:
					buffer = weekdayNames[(int)_event.Timestamp.DayOfWeek];
					break;
				case EventPropertyType.WeekdayShortName:
					buffer = weekdayShortNames[(int)_event.Timestamp.DayOfWeek];
					break;
				case EventPropertyType.DayOfYear:
					sb.Append(millisecondStrings[_event.Timestamp.DayOfYear]);
					return;
				case EventPropertyType.WeekOfMonth:
					year = (_event.Timestamp.Day/7)+1;
					sb.Append(year);
					return;
				case EventPropertyType.WeekOfYear:
					sb.Append(dateStrings[(_event.Timestamp.DayOfYear/7)+1]);
					return;
			}

			// With minimumWidth 0 a null field appends nothing at all, matching the empty string
			// returned by the other overload.
			if (buffer == null) {
				if (minimumWidth == 0) {
					return;
				} else {
					sb.Append(BLANK_STRING.PadLeft(minimumWidth, SPACE));
					return;
				}
			}

			int length = buffer.Length;
			int startIndex;
			if (length < minimumWidth) {
				switch (alignment) {
					case Alignment.Center:
						startIndex = (minimumWidth-length)/2;
						if (startIndex>0) {
							buffer = buffer.PadLeft(length+startIndex, SPACE);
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
			} else if (length > maximumWidth) {
				buffer = buffer.Substring(0, maximumWidth);
			}

			// Only these three Case values append; a Case value outside them writes nothing to sb
			// for this token.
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

		/// <summary>
		/// Gets the local time zone ID.
		/// </summary>
		/// <param name="month">Month.</param>
		/// <param name="day">Day.</param>
		/// <returns>Local time zone ID.</returns>
		private static string GetLocalTimeZone(int month, int day) {
			// Returns the same ID as the inline TimeZone cases for any month and day, for example
			// April 2 gives daylightSavingsTimeZone and October 29 gives timeZone; a month outside
			// 1–12 gives timeZone.
			switch (month) {
				case 1:
				case 2:
				case 3:
					return daylightSavingsTimeZone;
				case 4:
					return day>2?timeZone:daylightSavingsTimeZone;
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					return timeZone;
				case 10:
					return day<30?timeZone:daylightSavingsTimeZone;
				case 11:
				case 12:
					return daylightSavingsTimeZone;
				default:
					return timeZone;
			}
		}
	}
}
