/*
 * Internal enums for logging format patterns. They say what kind a token is, which context or
 * event property it reads, and which letter case and alignment apply.
 */
using System;
using System.ComponentModel;

namespace BrileTor.SystemFramework.Logging.Common.Pattern
{
	#region Token Types...
	internal enum TokenType
	{
		Text,
		Separator,
		ContextProperty,
		EventProperty,
		Event,
		Message,
		Data
	}

	internal enum ContextPropertyType
	{
		ApplicationName,
		SystemName,
		UserName,
		ThreadName,
		ThreadPriority,
		Property
	}

	internal enum EventPropertyType
	{
		LevelID,
		LevelName,
		LevelPriority,
		ID,
		Category,
		Code,
		Year,
		Month,
		Day,
		Hour,
		Minute,
		Second,
		Millisecond,
		Date,
		Time,
		Timestamp,
		TimeZone,
		MonthName,
		MonthShortName,
		Weekday,
		WeekdayName,
		WeekdayShortName,
		DayOfYear,
		WeekOfMonth,
		WeekOfYear
	}

	/// <summary>
	/// This shares its name with the public Case in Logging.Xml, but the two are separate types
	/// with different members.
	/// </summary>
	internal enum Case
	{
		Lower,
		Upper,
		Default
	}

	internal enum Alignment
	{
		Center,
		Left,
		Right,
		Default
	}
	#endregion
}
