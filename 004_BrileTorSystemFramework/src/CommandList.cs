using System.Collections;

namespace BrileTor.SystemFramework
{
	/// <summary>
	/// The shell commands registered for a file type.
	/// </summary>
	internal class CommandList : ArrayList
	{
	}
}
