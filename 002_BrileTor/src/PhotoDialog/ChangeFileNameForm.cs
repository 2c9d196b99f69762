/*
 * Renames the image file behind an ImageEntry. The constructor shows the current path and seeds
 * the text box with the file name minus its extension. Each edit rebuilds the full target path
 * from the stored directory, the typed text and the fixed extension. OK moves the file to that
 * path and then updates the entry's tag.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using BrileTor.ApplicationFramework;
using BrileTor.ApplicationFramework.Documents;
using BrileTor.ExtendedInterface;
using BrileTor.PhotoDocument;
using BrileTor.SystemFramework;
using BrileTor.SystemFramework.Logging;

#endregion // Using directives

namespace BrileTor.PhotoDialog
{
	public class ChangeFileNameForm : Form
	{

		#region Constructor and Destructor

		public ChangeFileNameForm(ImageEntry inentry)
		{
			InitializeComponent();

			entry = inentry;
			labelFullName.Text = entry.Tag.FileName;
			FileInfo info = new FileInfo( entry.Tag.FileName );
			directory = info.DirectoryName;
			labelOldName.Text = info.Name;
			labelExtension.Text = info.Extension;
			// Base-name length, e.g. "photo.jpg" (9) minus ".jpg" (4) gives 5, so "photo"; with no
			// extension the whole name is kept.
			int length = info.Name.Length - info.Extension.Length;
			// InitializeComponent has already attached TextChanged, so a non-empty base name here
			// runs SetNewFilenameLabel and fills _fileName before the dialog is shown.
			textBoxNewFilename.Text = info.Name.Substring( 0, length );
		
		}

		#endregion // Constructor and Destructor

		#region Properties

		/// <summary>
		/// Full target path from SetNewFilenameLabel; null until the text box has changed.
		/// </summary>
		public string Filename
		{
			get { return _fileName; }
		}

		#endregion // Properties

		#region Methods

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChangeFileNameForm));
			this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
			this.xpButtonCancel = new BrileTor.ExtendedInterface.XPButton();
			this.xpButtonOk = new BrileTor.ExtendedInterface.XPButton();
			this.labelFullName = new System.Windows.Forms.Label();
			this.textBoxNewFilename = new System.Windows.Forms.TextBox();
			this.panelPreview = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelOldName = new System.Windows.Forms.Label();
			this.labelExtension = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// imageListIcons
			// 
			this.imageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
			this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// xpButtonCancel
			// 
			this.xpButtonCancel.AdjustImageLocation = new System.Drawing.Point(0, 0);
			this.xpButtonCancel.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
			this.xpButtonCancel.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
			this.xpButtonCancel.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Default;
			this.xpButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.xpButtonCancel.Image = ((System.Drawing.Bitmap)(resources.GetObject("xpButtonCancel.Image")));
			this.xpButtonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.xpButtonCancel.ImageIndex = 1;
			this.xpButtonCancel.ImageList = this.imageListIcons;
			this.xpButtonCancel.Location = new System.Drawing.Point(293, 128);
			this.xpButtonCancel.Name = "xpButtonCancel";
			this.xpButtonCancel.Pressed = false;
			this.xpButtonCancel.TabIndex = 5;
			this.xpButtonCancel.Text = "Cancel";
			this.xpButtonCancel.Type = BrileTor.ExtendedInterface.ButtonType.ToggleButton;
			// 
			// xpButtonOk
			// 
			this.xpButtonOk.AdjustImageLocation = new System.Drawing.Point(0, 0);
			this.xpButtonOk.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
			this.xpButtonOk.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
			this.xpButtonOk.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Default;
			this.xpButtonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.xpButtonOk.Image = ((System.Drawing.Bitmap)(resources.GetObject("xpButtonOk.Image")));
			this.xpButtonOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.xpButtonOk.ImageIndex = 0;
			this.xpButtonOk.ImageList = this.imageListIcons;
			this.xpButtonOk.Location = new System.Drawing.Point(184, 128);
			this.xpButtonOk.Name = "xpButtonOk";
			this.xpButtonOk.Pressed = false;
			this.xpButtonOk.TabIndex = 4;
			this.xpButtonOk.Text = "Ok";
			this.xpButtonOk.Type = BrileTor.ExtendedInterface.ButtonType.ToggleButton;
			this.xpButtonOk.Click += new System.EventHandler(this.xpButtonOk_Click);
			// 
			// labelFullName
			// 
			this.labelFullName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelFullName.Location = new System.Drawing.Point(96, 8);
			this.labelFullName.Name = "labelFullName";
			this.labelFullName.Size = new System.Drawing.Size(272, 40);
			this.labelFullName.TabIndex = 6;
			// 
			// textBoxNewFilename
			// 
			this.textBoxNewFilename.Location = new System.Drawing.Point(192, 96);
			this.textBoxNewFilename.Name = "textBoxNewFilename";
			this.textBoxNewFilename.Size = new System.Drawing.Size(128, 20);
			this.textBoxNewFilename.TabIndex = 7;
			this.textBoxNewFilename.Text = "";
			this.textBoxNewFilename.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.textBoxNewFilename.TextChanged += new System.EventHandler(this.textBoxNewFilename_TextChanged);
			// 
			// panelPreview
			// 
			this.panelPreview.Location = new System.Drawing.Point(8, 8);
			this.panelPreview.Name = "panelPreview";
			this.panelPreview.Size = new System.Drawing.Size(72, 72);
			this.panelPreview.TabIndex = 8;
			this.panelPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.panelPreview_Paint);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(96, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 20);
			this.label1.TabIndex = 9;
			this.label1.Text = "Old Filename:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(96, 96);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 20);
			this.label2.TabIndex = 10;
			this.label2.Text = "New Filename:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelOldName
			// 
			this.labelOldName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelOldName.Location = new System.Drawing.Point(192, 64);
			this.labelOldName.Name = "labelOldName";
			this.labelOldName.Size = new System.Drawing.Size(176, 20);
			this.labelOldName.TabIndex = 11;
			this.labelOldName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelExtension
			// 
			this.labelExtension.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelExtension.Location = new System.Drawing.Point(328, 96);
			this.labelExtension.Name = "labelExtension";
			this.labelExtension.Size = new System.Drawing.Size(40, 20);
			this.labelExtension.TabIndex = 12;
			this.labelExtension.Text = ".jpg";
			this.labelExtension.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ChangeFileNameForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(384, 166);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.labelExtension,
			this.labelOldName,
			this.label2,
			this.label1,
			this.panelPreview,
			this.textBoxNewFilename,
			this.labelFullName,
			this.xpButtonCancel,
			this.xpButtonOk});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeFileNameForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Change Filename";
			this.ResumeLayout(false);

		}
		#endregion

		private void SetNewFilenameLabel()
		{
			_fileName = "";
                
			// Avoids a doubled separator: "C:\" + "a" + ".jpg" gives "C:\a.jpg", while "C:\Photos"
			// gets "\" added to give "C:\Photos\a.jpg".
			if (directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				_fileName = directory + textBoxNewFilename.Text + labelExtension.Text;
			}
			else
			{
				_fileName = directory + Path.DirectorySeparatorChar + textBoxNewFilename.Text + labelExtension.Text ;
			}

			labelFullName.Text = _fileName;
		}

		private void panelPreview_Paint(object sender, PaintEventArgs e)
		{
			if (entry != null)
			{
				Utils.DrawBitmap(e.Graphics, entry.Preview, e.ClipRectangle);
			}
		}

		private void textBoxNewFilename_TextChanged(object sender, System.EventArgs e)
		{
			SetNewFilenameLabel();
		}

		private void xpButtonOk_Click(object sender, System.EventArgs e)
		{
			// The tag is updated only after Move returns, so a failed move, such as to a name
			// already taken, is shown to the user and leaves the entry on the existing name.
			try
			{
				File.Move( entry.Tag.FileName, _fileName );
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			entry.Tag.FileName = _fileName;
			// Name keeps only the last path segment, e.g. "a.jpg".
			entry.Tag.Name = Path.GetFileName( _fileName );
		}

		#endregion // Methods
                
		#region Variables

		private ImageList imageListIcons;
		private XPButton xpButtonCancel;
		private XPButton xpButtonOk;
		private Label labelFullName;
		private Panel panelPreview;
		private Label label1;
		private Label label2;
		private Label labelOldName;
		private Label labelExtension;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox textBoxNewFilename;
		private ImageEntry entry = null;
		/// <summary>
		/// Folder of the original file, set once in the constructor; renames never change it.
		/// </summary>
		private string directory;
		private string _fileName;

		#endregion // Variables
        
	}
}
