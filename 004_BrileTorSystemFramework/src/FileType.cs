/*
 * Groups one file type's extension, names, content type, icon location and command list.
 */
namespace BrileTor.SystemFramework
{
	internal struct FileType
	{
		public CommandList Commands;
		public string Extension;
		public string ProperName;
		public string FullName;
		public string ContentType;
		public string IconPath;
		public short IconIndex;
	}
}
