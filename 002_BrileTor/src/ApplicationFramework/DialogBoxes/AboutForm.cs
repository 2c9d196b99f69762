/*
 * An about dialog. The designer code builds a scrolling text control and two buttons. When the
 * form loads, it resets the control's spacing, margins and timing, then queues the display lines
 * in order, each with its own font, size, style and brush. The Learn More button starts a browser
 * process with a web address, and Close shuts the form and disposes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;
using System.Diagnostics; 
using BrileTor.ScrollingAbout; 
using BrileTor.ExtendedInterface; 


namespace BrileTor.ApplicationFramework.DialogBoxes
{
	/// <summary>
	/// Summary description for AboutForm.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private BrileTor.ExtendedInterface.XPButton xpButtonClose;
		private BrileTor.ScrollingAbout.ScrollingAboutControl scrollingAboutControl1;
		private BrileTor.ExtendedInterface.XPButton xpButtonBuyNow;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// These styles are set after InitializeComponent, so they apply to the built form.
			// AllPaintingInWmPaint, UserPaint and DoubleBuffer together route painting through one
			// buffered pass to cut flicker. ResizeRedraw repaints the whole client area on resize.
			SetStyle(ControlStyles.AllPaintingInWmPaint
				|ControlStyles.UserPaint
				|ControlStyles.ResizeRedraw
				|ControlStyles.SupportsTransparentBackColor
				|ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true only when called through Dispose(), so the designer container is
			// released then. A finalizer call skips it and goes straight to the base class.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.xpButtonClose = new BrileTor.ExtendedInterface.XPButton();
			this.scrollingAboutControl1 = new BrileTor.ScrollingAbout.ScrollingAboutControl();
			this.xpButtonBuyNow = new BrileTor.ExtendedInterface.XPButton();
			this.SuspendLayout();
			// 
			// xpButtonClose
			// 
			this.xpButtonClose.AdjustImageLocation = new System.Drawing.Point(0, 0);
			this.xpButtonClose.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
			this.xpButtonClose.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
			this.xpButtonClose.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Default;
			this.xpButtonClose.Location = new System.Drawing.Point(368, 376);
			this.xpButtonClose.Name = "xpButtonClose";
			this.xpButtonClose.Pressed = false;
			this.xpButtonClose.Size = new System.Drawing.Size(88, 23);
			this.xpButtonClose.TabIndex = 1;
			this.xpButtonClose.Text = "&Close";
			this.xpButtonClose.Type = BrileTor.ExtendedInterface.ButtonType.Normal;
			this.xpButtonClose.Click += new System.EventHandler(this.xpButtonClose_Click);
			// 
			// scrollingAboutControl1
			// 
			this.scrollingAboutControl1.BackColor = System.Drawing.SystemColors.ControlText;
			this.scrollingAboutControl1.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.scrollingAboutControl1.LineSpacing = 20;
			this.scrollingAboutControl1.Location = new System.Drawing.Point(16, 16);
			this.scrollingAboutControl1.Name = "scrollingAboutControl1";
			this.scrollingAboutControl1.ScrollingStep = 1;
			this.scrollingAboutControl1.ScrollingTime = 100;
			this.scrollingAboutControl1.Size = new System.Drawing.Size(440, 344);
			this.scrollingAboutControl1.TabIndex = 1;
			this.scrollingAboutControl1.XMargin = 30;
			this.scrollingAboutControl1.YMargin = 20;
			this.scrollingAboutControl1.Yoffset = 0;
			// 
			// xpButtonBuyNow
			// 
			this.xpButtonBuyNow.AdjustImageLocation = new System.Drawing.Point(0, 0);
			this.xpButtonBuyNow.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
			this.xpButtonBuyNow.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
			this.xpButtonBuyNow.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Default;
			this.xpButtonBuyNow.Location = new System.Drawing.Point(232, 376);
			this.xpButtonBuyNow.Name = "xpButtonBuyNow";
			this.xpButtonBuyNow.Pressed = false;
			this.xpButtonBuyNow.Size = new System.Drawing.Size(88, 23);
			this.xpButtonBuyNow.TabIndex = 0;
			this.xpButtonBuyNow.Text = "&Learn More";
			this.xpButtonBuyNow.Type = BrileTor.ExtendedInterface.ButtonType.Normal;
			this.xpButtonBuyNow.Click += new System.EventHandler(this.xpButtonBuyNow_Click);
			// 
			// AboutForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 414);
			this.Controls.Add(this.xpButtonBuyNow);
			this.Controls.Add(this.scrollingAboutControl1);
			this.Controls.Add(this.xpButtonClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About Brightleaf";
			this.Load += new System.EventHandler(this.AboutForm_Load);
			this.ResumeLayout(false);

		}

		#endregion
		/// <summary>
		/// Launches the browser executable by name with the address as its argument, so it relies
		/// on the system finding that executable.
		/// </summary>
		private void BuyNow()
		{
			Process.Start("IExplore.exe", "www.brightleaf.example");
		}


		private void AboutForm_Load(object sender, System.EventArgs e)
		{
			// Load runs after the constructor, so these values replace the designer's. LineSpacing
			// goes from 20 to 5, XMargin from 30 to 20, and ScrollingTime from 100 to 150; the
			// other two stay the same.
			scrollingAboutControl1.LineSpacing = 5; 
			scrollingAboutControl1.XMargin = 20; 
			scrollingAboutControl1.YMargin = 20; 
			scrollingAboutControl1.ScrollingStep = 1; 
			scrollingAboutControl1.ScrollingTime = 150;

			// Lines are queued in call order, so reordering these calls reorders the scrolling
			// text. Each call passes the text, font family, point size, style and brush.
			scrollingAboutControl1.AddDisplayText("Brightleaf PhotoBrowser Version 2.0", "Arial Black", 12, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("Copyright (c)2005 - 2007 Brightleaf Corporation, All rights reserved", "Arial Black", 12, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("This product is provided to you by:", "Arial Black", 10, FontStyle.Regular, Brushes.Olive);
			scrollingAboutControl1.AddDisplayText("Brightleaf Corporation", "Arial Black", 10, FontStyle.Underline, Brushes.Violet);
			scrollingAboutControl1.AddDisplayText("It is a part of a digital photo album program.", "Arial Black", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("If you are interested in learning more of our product,", "Arial Black", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("click on Learn More button will take to our web sit: ", "Arial Black", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("http://www.brightleaf.example", "Arial Black", 10, FontStyle.Regular, Brushes.Olive);
			scrollingAboutControl1.AddDisplayText("where you can learn more about the product ", "Arial Black", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("or download a free trial version of the product ", "Arial Black", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("or you can buy a full version of the product", "Arial Black", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("This product is licensed for:", "Arial Black", 10, FontStyle.Italic, Brushes.Olive);
			scrollingAboutControl1.AddDisplayText("Personal Use Only", "Arial Black", 10, FontStyle.Underline, Brushes.Violet);
			// Adds an entry with no text between the license lines and the warning block.
			scrollingAboutControl1.AddDisplayText("", "Arial Black", 10, FontStyle.Underline, Brushes.Violet);
			scrollingAboutControl1.AddDisplayText("Warning: This computer program is protected by copyright law", "Microsoft Sans Serif", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("and international treaties. Unauthorized reproduction or", "Microsoft Sans Serif", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("distribution of this program, or any portion of it, may result", "Microsoft Sans Serif", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("in severe civil and criminal penalties, and will be prosecutted to", "Microsoft Sans Serif", 10, FontStyle.Regular, Brushes.White);
			scrollingAboutControl1.AddDisplayText("the maximum extent possible under the law.", "Microsoft Sans Serif", 10, FontStyle.Regular, Brushes.White);
		}

		/// <summary>
		/// Dispose follows Close so the form's handle and the components container are released
		/// right away. The instance cannot be shown again afterwards.
		/// </summary>
		private void xpButtonClose_Click(object sender, System.EventArgs e)
		{
			this.Close(); 
			this.Dispose(); 
		}

		/// <summary>
		/// The Learn More button is wired here and delegates to BuyNow.
		/// </summary>
		private void xpButtonBuyNow_Click(object sender, System.EventArgs e)
		{
			BuyNow(); 
		}
	}
}
