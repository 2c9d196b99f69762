using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrileTor.ExtendedSplitter
{
	public enum VisualStyles
	{
		VS2000
	}

	/// <summary>
	/// A splitter that hides and shows the control beside it, ControlToHide, at each
	/// ToggleState. With UseAnimations the control's width changes by AnimationStep
	/// pixels every AnimationDelay milliseconds; with ExpandParentForm the form grows and shrinks
	/// with it.
	/// </summary>
	public class CollapsibleSplitter : Splitter
	{
		private Control m_controlToHide;
		private int m_animationDelay = 20;
		private int m_animationStep = 20;
		private bool m_useAnimations = false;
		private bool m_expandParentForm = false;
		private Border3DStyle m_borderStyle3D = Border3DStyle.Flat;
		private VisualStyles m_visualStyle = VisualStyles.VS2000;
		private int m_expandedWidth;

		public CollapsibleSplitter()
		{
		}

		#region Properties
		public Control ControlToHide
		{
			get { return m_controlToHide; }
			set { m_controlToHide = value; }
		}

		public int AnimationDelay
		{
			get { return m_animationDelay; }
			set { m_animationDelay = value; }
		}

		public int AnimationStep
		{
			get { return m_animationStep; }
			set { m_animationStep = Math.Max(1, value); }
		}

		public bool UseAnimations
		{
			get { return m_useAnimations; }
			set { m_useAnimations = value; }
		}

		public bool ExpandParentForm
		{
			get { return m_expandParentForm; }
			set { m_expandParentForm = value; }
		}

		public Border3DStyle BorderStyle3D
		{
			get { return m_borderStyle3D; }
			set
			{
				m_borderStyle3D = value;
				Invalidate();
			}
		}

		public VisualStyles VisualStyle
		{
			get { return m_visualStyle; }
			set { m_visualStyle = value; }
		}
		#endregion

		/// <summary>
		/// Collapses the control to hide when it shows, and restores it when it is hidden.
		/// </summary>
		public void ToggleState()
		{
			if (m_controlToHide == null)
				return;

			bool collapse = m_controlToHide.Visible;
			Form form = FindForm();
			if (collapse)
				m_expandedWidth = m_controlToHide.Width;
			int change = collapse ? -m_expandedWidth : m_expandedWidth;

			if (m_useAnimations)
			{
				m_controlToHide.Visible = true;
				for (int width = m_controlToHide.Width; collapse ? width > 0 : width < m_expandedWidth; )
				{
					width = collapse ? Math.Max(0, width - m_animationStep) : Math.Min(m_expandedWidth, width + m_animationStep);
					m_controlToHide.Width = width;
					m_controlToHide.Parent.Update();
					System.Threading.Thread.Sleep(m_animationDelay);
				}
			}
			m_controlToHide.Width = m_expandedWidth;
			m_controlToHide.Visible = !collapse;
			if (m_expandParentForm && form != null)
				form.Width += change;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, m_borderStyle3D);
		}
	}
}
