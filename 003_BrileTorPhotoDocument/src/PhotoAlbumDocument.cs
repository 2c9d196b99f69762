using System;
using System.Collections;

namespace BrileTor.PhotoDocument
{
	/// <summary>
	/// An album: the image entries it holds and the size their thumbnails are shown at. Every
	/// change raises ImagesChanged, so that a view can repaint; the event may come from a worker
	/// thread that adds entries.
	/// </summary>
	public class PhotoAlbumDocument
	{
		private ImageEntryCollection m_images;
		private int m_previewSize = 75;

		public event EventHandler ImagesChanged;

		public PhotoAlbumDocument()
		{
			m_images = new ImageEntryCollection(this);
		}

		public ImageEntryCollection Images
		{
			get { return m_images; }
		}

		/// <summary>
		/// Width and height, in pixels, of the square each thumbnail is fitted into.
		/// </summary>
		public int PreviewSize
		{
			get { return m_previewSize; }
			set
			{
				m_previewSize = value;
				ImagesUpdated();
			}
		}

		/// <summary>
		/// Tells the views that the album or one of its entries changed.
		/// </summary>
		public void ImagesUpdated()
		{
			EventHandler handler = ImagesChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Orders the entries by <em>sortedBy</em>, ascending or descending.
		/// </summary>
		public void Sort(SortedBy sortedBy, bool ascending)
		{
			lock (m_images.SyncRoot)
			{
				foreach (ImageEntry entry in m_images)
				{
					entry.SortedBy = sortedBy;
					entry.SortAscending = ascending;
				}
				m_images.Sort();
			}
			ImagesUpdated();
		}

		/// <summary>
		/// Takes the selected entries out of the album.
		/// </summary>
		public void RemoveSelected()
		{
			lock (m_images.SyncRoot)
			{
				for (int i = m_images.Count - 1; i >= 0; i--)
				{
					if (m_images[i].Selected)
						m_images.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Position of <em>entry</em> in the album, or -1.
		/// </summary>
		public int GetImageIndex(ImageEntry entry)
		{
			return m_images.IndexOf(entry);
		}
	}

	/// <summary>
	/// The entries of an album. An entry added to it belongs to the album's document.
	/// </summary>
	public class ImageEntryCollection : CollectionBase
	{
		private PhotoAlbumDocument m_doc;

		internal ImageEntryCollection(PhotoAlbumDocument doc)
		{
			m_doc = doc;
		}

		public ImageEntry this[int index]
		{
			get { return (ImageEntry) List[index]; }
		}

		/// <summary>
		/// Guards the list against a worker thread adding entries while a view reads them.
		/// </summary>
		public object SyncRoot
		{
			get { return InnerList.SyncRoot; }
		}

		public int Add(ImageEntry entry)
		{
			lock (SyncRoot)
			{
				return List.Add(entry);
			}
		}

		public void Remove(ImageEntry entry)
		{
			lock (SyncRoot)
			{
				List.Remove(entry);
			}
		}

		public int IndexOf(ImageEntry entry)
		{
			return List.IndexOf(entry);
		}

		internal void Sort()
		{
			InnerList.Sort();
		}

		protected override void OnInsert(int index, object value)
		{
			((ImageEntry) value).Document = m_doc;
		}

		protected override void OnInsertComplete(int index, object value)
		{
			m_doc.ImagesUpdated();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			m_doc.ImagesUpdated();
		}

		protected override void OnClearComplete()
		{
			m_doc.ImagesUpdated();
		}
	}
}
