using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BrileTor.PhotoDocument
{
	public delegate void ImageChangedHandler(object sender, ImageChangedArgs e);

	/// <summary>
	/// Tells which entry a click selected or deselected.
	/// </summary>
	public class ImageChangedArgs : EventArgs
	{
		private int m_index;

		public ImageChangedArgs(int index)
		{
			m_index = index;
		}

		public int Index
		{
			get { return m_index; }
		}
	}

	/// <summary>
	/// Shows an album's thumbnails in rows, each fitted into a square of the album's PreviewSize
	/// and turned by its entry's rotation, the selected ones marked; it scrolls when they do not
	/// fit. With FitToPage it shows the CurrentIndex photo alone, fitted to the control. A click
	/// selects one entry, Ctrl adds or removes one and Shift selects a range; the selection is
	/// kept in the entries' Selected flags.
	/// </summary>
	public class PhotoAlbumBrowser : Panel
	{
		private const int SPACING = 10;

		private PhotoAlbumDocument m_album;
		private int m_previewSize = 75;
		private int m_currentIndex = 0;
		private int m_anchorIndex = 0;
		private bool m_fitToPage = false;
		private bool m_usePreview = false;
		private bool m_controlPressed = false;
		private bool m_shiftPressed = false;
		private SelectedImageCollection m_selectedItems;
		private SelectedIndexCollection m_selectedIndices;

		public event ImageChangedHandler SelectedImageChanged;

		public PhotoAlbumBrowser()
		{
			m_selectedItems = new SelectedImageCollection(this);
			m_selectedIndices = new SelectedIndexCollection(this);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			AutoScroll = true;
		}

		#region Properties
		public PhotoAlbumDocument Album
		{
			get { return m_album; }
			set
			{
				if (m_album != null)
					m_album.ImagesChanged -= new EventHandler(Album_ImagesChanged);
				m_album = value;
				if (m_album != null)
					m_album.ImagesChanged += new EventHandler(Album_ImagesChanged);
				UpdateLayout();
			}
		}

		/// <summary>
		/// The album shown, under its document name.
		/// </summary>
		public PhotoAlbumDocument Document
		{
			get { return Album; }
			set { Album = value; }
		}

		/// <summary>
		/// Size of the thumbnails: the album's PreviewSize.
		/// </summary>
		public int PreviewSize
		{
			get { return m_album != null ? m_album.PreviewSize : m_previewSize; }
			set
			{
				m_previewSize = value;
				if (m_album != null)
					m_album.PreviewSize = value;
				UpdateLayout();
			}
		}

		public int CurrentIndex
		{
			get { return m_currentIndex; }
			set
			{
				m_currentIndex = value;
				Invalidate();
			}
		}

		public bool FitToPage
		{
			get { return m_fitToPage; }
			set
			{
				m_fitToPage = value;
				UpdateLayout();
			}
		}

		/// <summary>
		/// Whether FitToPage shows the entry's large preview instead of its photo.
		/// </summary>
		public bool UsePreview
		{
			get { return m_usePreview; }
			set { m_usePreview = value; }
		}

		/// <summary>
		/// Whether a click adds or removes one entry, as with the Ctrl key held.
		/// </summary>
		public bool ControlPressed
		{
			get { return m_controlPressed; }
			set { m_controlPressed = value; }
		}

		/// <summary>
		/// Whether a click selects a range, as with the Shift key held.
		/// </summary>
		public bool ShiftPressed
		{
			get { return m_shiftPressed; }
			set { m_shiftPressed = value; }
		}

		public SelectedImageCollection SelectedItems
		{
			get { return m_selectedItems; }
		}

		public SelectedIndexCollection SelectedIndices
		{
			get { return m_selectedIndices; }
		}
		#endregion

		#region Selection
		public void SelectAll()
		{
			SetSelected(0, int.MaxValue, true);
		}

		public void DeselectAll()
		{
			SetSelected(0, int.MaxValue, false);
		}

		/// <summary>
		/// Adds the entry at <em>index</em> to the selection.
		/// </summary>
		public void SelectImage(int index)
		{
			SetSelected(index, index, true);
		}

		private void SetSelected(int first, int last, bool selected)
		{
			if (m_album == null)
				return;
			lock (m_album.Images.SyncRoot)
			{
				for (int i = Math.Max(0, first); i <= last && i < m_album.Images.Count; i++)
					if (m_album.Images[i].Selected != selected)
						m_album.Images[i].Selected = selected;
			}
		}

		/// <summary>
		/// Index of the thumbnail at a point of the control, or -1.
		/// </summary>
		private int IndexAt(Point point)
		{
			int cell = PreviewSize + SPACING;
			int x = point.X - AutoScrollPosition.X - SPACING / 2;
			int y = point.Y - AutoScrollPosition.Y - SPACING / 2;
			if (m_album == null || m_fitToPage || x < 0 || y < 0 || x / cell >= Columns)
				return -1;
			int index = y / cell * Columns + x / cell;
			return index < m_album.Images.Count ? index : -1;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			int index = IndexAt(e.Location);
			if (index < 0 || e.Button != MouseButtons.Left)
				return;

			bool control = m_controlPressed || (ModifierKeys & Keys.Control) != 0;
			bool shift = m_shiftPressed || (ModifierKeys & Keys.Shift) != 0;
			if (control)
			{
				ImageEntry entry = m_album.Images[index];
				entry.Selected = !entry.Selected;
			}
			else
			{
				DeselectAll();
				if (shift)
					SetSelected(Math.Min(m_anchorIndex, index), Math.Max(m_anchorIndex, index), true);
				else
					SelectImage(index);
			}
			if (!shift)
				m_anchorIndex = index;

			ImageChangedHandler handler = SelectedImageChanged;
			if (handler != null)
				handler(this, new ImageChangedArgs(index));
		}
		#endregion

		#region Drawing
		private int Columns
		{
			get { return Math.Max(1, (ClientSize.Width - SPACING) / (PreviewSize + SPACING)); }
		}

		/// <summary>
		/// Sets the scrolling area to the rows of thumbnails, and repaints.
		/// </summary>
		private void UpdateLayout()
		{
			int count = m_album == null ? 0 : m_album.Images.Count;
			int rows = (count + Columns - 1) / Columns;
			AutoScrollMinSize = m_fitToPage ? Size.Empty : new Size(0, rows * (PreviewSize + SPACING) + SPACING);
			Invalidate();
		}

		private void Album_ImagesChanged(object sender, EventArgs e)
		{
			if (!InvokeRequired)
				UpdateLayout();
			else if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(UpdateLayout));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateLayout();
		}

		/// <summary>
		/// Draws <em>image</em> turned by <em>rotation</em> degrees, as large as it fits in
		/// <em>bounds</em>, centred.
		/// </summary>
		public static void DrawImage(Graphics graphics, Image image, int rotation, Rectangle bounds)
		{
			if (image == null)
				return;
			bool sideways = rotation % 180 != 0;
			float width = sideways ? image.Height : image.Width;
			float height = sideways ? image.Width : image.Height;
			float scale = Math.Min(bounds.Width / width, bounds.Height / height);

			GraphicsState state = graphics.Save();
			graphics.TranslateTransform(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
			graphics.RotateTransform(rotation);
			graphics.ScaleTransform(scale, scale);
			graphics.DrawImage(image, -image.Width / 2f, -image.Height / 2f, image.Width, image.Height);
			graphics.Restore(state);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			base.OnPaint(e);
			if (m_album == null)
				return;

			if (m_fitToPage)
			{
				if (m_currentIndex < 0 || m_currentIndex >= m_album.Images.Count)
					return;
				ImageEntry entry = m_album.Images[m_currentIndex];
				Image image = entry.Preview;
				if (m_usePreview)
				{
					entry.CreateLargePreview();
					image = entry.LargePreview != null ? entry.LargePreview : image;
				}
				else
				{
					if (!entry.PhotoCreated)
						entry.CreatePhoto();
					image = entry.Photo != null ? entry.Photo : image;
				}
				DrawImage(e.Graphics, image, entry.Rotation, ClientRectangle);
				return;
			}

			int size = PreviewSize;
			int cell = size + SPACING;
			int columns = Columns;
			lock (m_album.Images.SyncRoot)
			{
				for (int i = 0; i < m_album.Images.Count; i++)
				{
					ImageEntry entry = m_album.Images[i];
					Rectangle box = new Rectangle(SPACING + i % columns * cell + AutoScrollPosition.X,
						SPACING + i / columns * cell + AutoScrollPosition.Y, size, size);
					if (!box.IntersectsWith(e.ClipRectangle))
						continue;
					if (entry.Selected)
					{
						Rectangle mark = box;
						mark.Inflate(SPACING / 2 - 1, SPACING / 2 - 1);
						e.Graphics.FillRectangle(SystemBrushes.Highlight, mark);
					}
					DrawImage(e.Graphics, entry.Preview, entry.Rotation, box);
				}
			}
		}
		#endregion

		#region Selection collections
		/// <summary>
		/// The selected entries, in album order.
		/// </summary>
		public class SelectedImageCollection
		{
			private PhotoAlbumBrowser m_browser;

			internal SelectedImageCollection(PhotoAlbumBrowser browser)
			{
				m_browser = browser;
			}

			public int Count
			{
				get { return m_browser.SelectedIndices.Count; }
			}

			public ImageEntry this[int index]
			{
				get { return m_browser.m_album.Images[m_browser.SelectedIndices[index]]; }
			}

			public void Clear()
			{
				m_browser.DeselectAll();
			}
		}

		/// <summary>
		/// The album positions of the selected entries, in order.
		/// </summary>
		public class SelectedIndexCollection
		{
			private PhotoAlbumBrowser m_browser;

			internal SelectedIndexCollection(PhotoAlbumBrowser browser)
			{
				m_browser = browser;
			}

			private System.Collections.ArrayList Indices
			{
				get
				{
					System.Collections.ArrayList indices = new System.Collections.ArrayList();
					PhotoAlbumDocument album = m_browser.m_album;
					if (album != null)
					{
						lock (album.Images.SyncRoot)
						{
							for (int i = 0; i < album.Images.Count; i++)
								if (album.Images[i].Selected)
									indices.Add(i);
						}
					}
					return indices;
				}
			}

			public int Count
			{
				get { return Indices.Count; }
			}

			public int this[int index]
			{
				get { return (int) Indices[index]; }
			}

			public void Clear()
			{
				m_browser.DeselectAll();
			}
		}
		#endregion
	}
}
