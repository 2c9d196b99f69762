using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrileTor.ExtendedInterface
{
	public enum BtnShape
	{
		Rectangle
	}

	public enum ControlState
	{
		Normal
	}

	/// <summary>
	/// Default draws a standard button; Flat a flat one, as on the status bars.
	/// </summary>
	public enum XPStyle
	{
		Default,
		Flat
	}

	/// <summary>
	/// A ToggleButton turns Pressed on and off at each click.
	/// </summary>
	public enum ButtonType
	{
		Normal,
		Pushbutton,
		ToggleButton
	}

	/// <summary>
	/// A button with a shape, a style and a pressed state of its own. A pressed button is drawn
	/// sunken.
	/// </summary>
	public class XPButton : Button
	{
		private BtnShape m_shape = BtnShape.Rectangle;
		private ControlState m_state = ControlState.Normal;
		private XPStyle m_style = XPStyle.Default;
		private ButtonType m_type = ButtonType.Normal;
		private Point m_adjustImageLocation = Point.Empty;
		private bool m_pressed = false;

		public XPButton()
		{
		}

		#region Properties
		/// <summary>
		/// Offset of the image from where its alignment puts it.
		/// </summary>
		public Point AdjustImageLocation
		{
			get { return m_adjustImageLocation; }
			set
			{
				m_adjustImageLocation = value;
				Invalidate();
			}
		}

		public BtnShape BtnShape
		{
			get { return m_shape; }
			set { m_shape = value; }
		}

		public ControlState BtnState
		{
			get { return m_state; }
			set { m_state = value; }
		}

		public XPStyle BtnStyle
		{
			get { return m_style; }
			set
			{
				m_style = value;
				FlatStyle = value == XPStyle.Flat ? FlatStyle.Flat : FlatStyle.Standard;
				if (value == XPStyle.Flat)
					FlatAppearance.BorderSize = 0;
			}
		}

		public ButtonType Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		public bool Pressed
		{
			get { return m_pressed; }
			set
			{
				m_pressed = value;
				Invalidate();
			}
		}
		#endregion

		protected override void OnClick(EventArgs e)
		{
			if (m_type == ButtonType.ToggleButton)
				Pressed = !m_pressed;
			base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_adjustImageLocation != Point.Empty)
				e.Graphics.TranslateTransform(m_adjustImageLocation.X, m_adjustImageLocation.Y);
			base.OnPaint(e);
			e.Graphics.ResetTransform();
			if (m_pressed)
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
		}
	}
}
