using System;
using System.Drawing;
using System.Windows.Forms;

using BrileTor.PhotoDocument;

namespace BrileTor.PhotoDialog
{
	/// <summary>
	/// Shows one photo, turned by its rotation, as large as the screen allows on black. A key or
	/// a click closes it.
	/// </summary>
	public class PhotoFullScreenForm : Form
	{
		private Bitmap m_photo;
		private int m_rotation;

		public PhotoFullScreenForm(Bitmap photo, int rotation)
		{
			m_photo = photo;
			m_rotation = rotation;

			this.BackColor = Color.Black;
			this.FormBorderStyle = FormBorderStyle.None;
			this.WindowState = FormWindowState.Maximized;
			this.ShowInTaskbar = false;
			this.KeyPreview = true;
			this.Text = "Photo";
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			PhotoAlbumBrowser.DrawImage(e.Graphics, m_photo, m_rotation, ClientRectangle);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			Close();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			Close();
		}
	}
}
