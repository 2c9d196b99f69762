using System.Collections;
using System.Drawing;

namespace BrileTor.ApplicationFramework.Documents
{
	/// <summary>
	/// A photo's record: what every media file has, and the photo's size, origin, rating and
	/// rotation, with the properties read from it in the order they were added.
	/// </summary>
	public class PhotoEntry : MediaTag
	{
		private ArrayList m_properties = new ArrayList();

		public PhotoEntry()
		{
		}

		public Size PhotoSize { get; set; }

		/// <summary>
		/// Whether FileDate is the date a camera recorded.
		/// </summary>
		public bool FromCamera { get; set; }

		public int Rating { get; set; }

		/// <summary>
		/// Degrees the photo is turned by when shown.
		/// </summary>
		public int Rotation { get; set; }

		public bool Edited { get; set; }

		public void AddProperty(PhotoProperty property)
		{
			m_properties.Add(property);
		}

		/// <summary>
		/// The photo's properties, in the order they were added.
		/// </summary>
		public PhotoProperty[] GetProperty()
		{
			return (PhotoProperty[]) m_properties.ToArray(typeof(PhotoProperty));
		}
	}
}
