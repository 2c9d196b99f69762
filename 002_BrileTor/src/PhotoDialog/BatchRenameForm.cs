/*
 * Lets the user pick a base name and a folder, then on OK moves each file of the collection there
 * as the base name plus a three-digit number, keeping its extension. Each entry's FileName and
 * Name are updated to match, and DirectoryName reads the folder box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using BrileTor.ApplicationFramework.DialogBoxes;
using BrileTor.PhotoDocument;

namespace BrileTor.PhotoDialog
{
	/// <summary>
	/// Renames every file of an album to a base name and a number, keeping each extension, and
	/// moves them into the folder chosen: "Holiday 001.jpg", "Holiday 002.jpg" and so on. The
	/// entries follow their files.
	/// </summary>
	public class BatchRenameForm : Form
	{
		private ImageEntryCollection m_images;
		private TextBox textBoxBaseName;
		private TextBox textBoxFolder;
		private Button buttonBrowse;
		private Button buttonOk;
		private Button buttonCancel;

		public BatchRenameForm(ImageEntryCollection images)
		{
			m_images = images;
			InitializeComponent();
			// With an empty collection the folder box starts blank.
			if (images.Count > 0)
				textBoxFolder.Text = Path.GetDirectoryName(images[0].FileName);
		}

		/// <summary>
		/// The folder the files were renamed into.
		/// </summary>
		public string DirectoryName
		{
			get { return textBoxFolder.Text; }
		}

		private void InitializeComponent()
		{
			Label labelBaseName = new Label();
			Label labelFolder = new Label();
			this.textBoxBaseName = new TextBox();
			this.textBoxFolder = new TextBox();
			this.buttonBrowse = new Button();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();

			labelBaseName.Text = "Base name:";
			labelBaseName.Location = new Point(12, 15);
			labelBaseName.Size = new Size(70, 20);
			this.textBoxBaseName.Name = "textBoxBaseName";
			this.textBoxBaseName.Text = "Photo";
			this.textBoxBaseName.Location = new Point(85, 12);
			this.textBoxBaseName.Size = new Size(280, 20);
			labelFolder.Text = "Folder:";
			labelFolder.Location = new Point(12, 45);
			labelFolder.Size = new Size(70, 20);
			this.textBoxFolder.Name = "textBoxFolder";
			this.textBoxFolder.Location = new Point(85, 42);
			this.textBoxFolder.Size = new Size(250, 20);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Text = "...";
			this.buttonBrowse.Location = new Point(340, 41);
			this.buttonBrowse.Size = new Size(25, 22);
			this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Text = "&OK";
			this.buttonOk.Location = new Point(204, 80);
			this.buttonOk.Size = new Size(75, 23);
			this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(290, 80);
			this.buttonCancel.Size = new Size(75, 23);

			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(380, 115);
			this.Controls.AddRange(new Control[] {
				labelBaseName, this.textBoxBaseName, labelFolder, this.textBoxFolder,
				this.buttonBrowse, this.buttonOk, this.buttonCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Rename All";
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			string folder = new BrowseForFolderClass().BrowseForFolder("Choose the folder of the renamed photos");
			// An empty result leaves the folder box as it was.
			if (folder.Length > 0)
				textBoxFolder.Text = folder;
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			string folder = textBoxFolder.Text;
			// Creates the folder if it is missing; an existing folder is left as it is.
			Directory.CreateDirectory(folder);
			for (int i = 0; i < m_images.Count; i++)
			{
				ImageEntry entry = m_images[i];
				// Numbers start at 1 and are padded to three digits: base "Photo", i = 11 and
				// ".jpg" give "Photo 012.jpg". From 1000 on, the numbers simply grow longer.
				string name = string.Format("{0} {1:000}{2}", textBoxBaseName.Text, i + 1, Path.GetExtension(entry.FileName));
				string fileName = Path.Combine(folder, name);
				File.Move(entry.FileName, fileName);
				// Each entry is updated right after its own move, so if a later move throws, the
				// earlier entries already match their files and DialogResult stays unset.
				entry.FileName = fileName;
				entry.Name = name;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
