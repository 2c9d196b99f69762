using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BrileTor.ScrollingAbout
{
	/// <summary>
	/// Scrolls lines of text upwards, each in its own font and brush: every ScrollingTime
	/// milliseconds the text moves ScrollingStep pixels, and when the last line has left the top
	/// it comes in again from the bottom. Yoffset is how far the text has scrolled.
	/// </summary>
	public class ScrollingAboutControl : Control
	{
		private ArrayList m_lines = new ArrayList();
		private Timer m_timer = new Timer();
		private int m_lineSpacing = 5;
		private int m_scrollingStep = 1;
		private int m_xMargin = 20;
		private int m_yMargin = 20;
		private int m_yoffset = 0;

		private class DisplayLine
		{
			public string Text;
			public Font Font;
			public Brush Brush;
		}

		public ScrollingAboutControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer, true);
			m_timer.Interval = 100;
			m_timer.Tick += new EventHandler(OnTick);
		}

		#region Properties
		/// <summary>
		/// Pixels between two lines.
		/// </summary>
		public int LineSpacing
		{
			get { return m_lineSpacing; }
			set { m_lineSpacing = value; }
		}

		/// <summary>
		/// Pixels the text moves at each tick.
		/// </summary>
		public int ScrollingStep
		{
			get { return m_scrollingStep; }
			set { m_scrollingStep = value; }
		}

		/// <summary>
		/// Milliseconds between two ticks.
		/// </summary>
		public int ScrollingTime
		{
			get { return m_timer.Interval; }
			set { m_timer.Interval = Math.Max(1, value); }
		}

		/// <summary>
		/// Left margin of the text.
		/// </summary>
		public int XMargin
		{
			get { return m_xMargin; }
			set { m_xMargin = value; }
		}

		/// <summary>
		/// Space left at the top and the bottom, where the text enters and leaves.
		/// </summary>
		public int YMargin
		{
			get { return m_yMargin; }
			set { m_yMargin = value; }
		}

		public int Yoffset
		{
			get { return m_yoffset; }
			set { m_yoffset = value; }
		}
		#endregion

		/// <summary>
		/// Adds a line below the others.
		/// </summary>
		public void AddDisplayText(string text, string fontName, float size, FontStyle style, Brush brush)
		{
			DisplayLine line = new DisplayLine();
			line.Text = text;
			line.Font = new Font(fontName, size, style);
			line.Brush = brush;
			m_lines.Add(line);
			Invalidate();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			m_timer.Start();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_timer.Dispose();
				foreach (DisplayLine line in m_lines)
					line.Font.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnTick(object sender, EventArgs e)
		{
			m_yoffset += m_scrollingStep;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			int textHeight = 0;
			foreach (DisplayLine line in m_lines)
				textHeight += line.Font.Height + m_lineSpacing;

			// The text starts below the bottom margin and wraps once it has left the top one.
			int travel = Height + textHeight;
			if (m_yoffset > travel)
				m_yoffset = 0;

			e.Graphics.SetClip(new Rectangle(0, m_yMargin, Width, Math.Max(0, Height - 2 * m_yMargin)));
			float y = Height - m_yMargin - m_yoffset;
			foreach (DisplayLine line in m_lines)
			{
				e.Graphics.DrawString(line.Text, line.Font, line.Brush, m_xMargin, y);
				y += line.Font.Height + m_lineSpacing;
			}
		}
	}
}
