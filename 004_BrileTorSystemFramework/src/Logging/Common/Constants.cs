/*
 * Holds shared lookup tables for log formatting. The tables are English month and weekday names,
 * plus zero-padded number strings that the static constructor builds once, so formatters can index
 * into them instead of formatting each value. The name properties hand out copies, while the
 * number-string properties return the shared arrays themselves.
 */
using System;
namespace BrileTor.SystemFramework.Logging.Common {
	/// <summary>
	///  Implements constants.
	/// </summary>
	internal sealed class Constants {
		/// <summary>
		/// Local UTC offset text such as "+01:00", read with the "zzz" format at two fixed dates
		/// when the class initialises, so the values reflect the machine's zone at that moment.
		/// </summary>
		internal static readonly string ISO_8601_TIME_ZONE;
		internal static readonly string ISO_8601_DAYLIGHT_SAVINGS_TIME_ZONE;
		internal static readonly Version VERSION;
		/// <summary>
		/// Indexed by value: dateStrings covers 0 to 60 as two digits, and millisecondStrings
		/// covers 0 to 999 as three digits, so 7 gives "007".
		/// </summary>
		private static string[] dateStrings = new string[61];
		private static string[] millisecondStrings = new string[1000];
		/// <summary>
		/// Only indexes 1900 to 2100 are filled; any other year reads null.
		/// </summary>
		private static string[] yearStrings = new string[2101];
		/// <summary>
		/// Slot 0 is empty so month numbers 1 to 12 index directly.
		/// </summary>
		private static string[] monthNames = new string[] {"", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"};
		private static string[] monthShortNames = new string[] {"", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
		/// <summary>
		/// Ordered from Sunday, matching the numeric values of DayOfWeek.
		/// </summary>
		private static string[] weekdayNames = new string[] {"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday"};
		private static string[] weekdayShortNames = new string[] {"Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"};

		/// <summary>
		/// Returns a fresh copy on each call, so callers cannot alter the shared table.
		/// </summary>
		internal static string[] MonthNames {
			get {
				string[] names = monthNames;
				string[] newNames = new string[names.Length];
				Array.Copy(names, 0, newNames, 0, newNames.Length);
				return newNames;
			}
		}
		internal static string[] MonthShortNames {
			get {
				string[] names = monthShortNames;
				string[] newNames = new string[names.Length];
				Array.Copy(names, 0, newNames, 0, newNames.Length);
				return newNames;
			}
		}
		internal static string[] WeekdayNames {
			get {
				string[] names = weekdayNames;
				string[] newNames = new string[names.Length];
				Array.Copy(names, 0, newNames, 0, newNames.Length);
				return newNames;
			}
		}
		internal static string[] WeekdayShortNames {
			get {
				string[] names = weekdayShortNames;
				string[] newNames = new string[names.Length];
				Array.Copy(names, 0, newNames, 0, newNames.Length);
				return newNames;
			}
		}
		static Constants() {
			ISO_8601_TIME_ZONE = new DateTime(2000, 7, 1).ToString("zzz");
			ISO_8601_DAYLIGHT_SAVINGS_TIME_ZONE = new DateTime(2000, 1, 1).ToString("zzz");
			VERSION = new Version(1, 1);
			string zeroString;
			//Milliseconds
			zeroString = "00";
			for (int i = 0; i < 10; ++i) {
				millisecondStrings[i] = zeroString + i;
			}
			zeroString = "0";
			for (int i = 10; i < 100; ++i) {
				millisecondStrings[i] = zeroString + i;
			}
			for (int i = 100; i < 1000; ++i) {
				millisecondStrings[i] = i.ToString();
			}
			//Seconds, Minutes, and Days
			zeroString = "0";
			for (int i = 0; i < 10; ++i) {
				dateStrings[i] = zeroString + i;
			}
			for (int i = 10; i <= 60; ++i) {
				dateStrings[i] = i.ToString();
			}
			//Years
			for (int i = 1900; i <= 2100; ++i) {
				yearStrings[i] = i.ToString();
			}
		}

		private Constants() {
		}

		/// <summary>
		/// Returns the shared array itself, so a write by any caller changes it for every other
		/// caller.
		/// </summary>
		internal static string[] DateStrings {
			get {
				return dateStrings;
			}
		}
		internal static string[] MillisecondStrings {
			get {
				return millisecondStrings;
			}
		}
		internal static string[] YearStrings {
			get {
				return yearStrings;
			}
		}
	}
}
