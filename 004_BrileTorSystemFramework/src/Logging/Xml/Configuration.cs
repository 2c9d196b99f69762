/*
 * Naming options: four letter-case styles and three word-separator choices.
 */
using System.Xml;

namespace BrileTor.SystemFramework.Logging.Xml
{
	public enum Case
	{
		Lower,
		Upper,
		HeadsDownCamel,
		HeadsUpCamel
	}

	public enum Separator
	{
		Hyphen,
		None,
		Underscore
	}
}
