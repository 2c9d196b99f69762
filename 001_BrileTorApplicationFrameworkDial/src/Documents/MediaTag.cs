using System;
using System.Drawing;

using BrileTor.SystemFramework;

namespace BrileTor.ApplicationFramework.Documents
{
	/// <summary>
	/// What the browser knows of one media file: its type, names, dates, size and thumbnail.
	/// </summary>
	public class MediaTag
	{
		public MediaTag()
		{
		}

		public MediaType MediaType { get; set; }

		/// <summary>
		/// The file's name, without its folder.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The file's full path.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// The full path the file was first loaded from.
		/// </summary>
		public string OriginalFileName { get; set; }

		/// <summary>
		/// When the picture was taken, or else when the file was created.
		/// </summary>
		public DateTime FileDate { get; set; }

		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Size of the file in kilobytes.
		/// </summary>
		public float FileSize { get; set; }

		public Bitmap Thumbnail { get; set; }

		/// <summary>
		/// A shallow copy of the record, of its own type: it shares the thumbnail and any list it
		/// holds.
		/// </summary>
		public MediaTag Clone()
		{
			return (MediaTag) MemberwiseClone();
		}
	}
}
