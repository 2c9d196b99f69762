/*
 * Drives the photo browser's main window through its menu items and buttons, using a real
 * temporary folder, then checks the album, the files on disk and the window's controls. The
 * constructor gives each test a new folder of three JPEGs loaded without subfolders and a new
 * window; Dispose closes the window and deletes the folder. BrowserWindow.Answer catches the
 * dialogs that commands open, by polling the open forms on a timer while the command runs. Private
 * controls are reached by their field names.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrileTor.PhotoDialog;
using BrileTor.PhotoDocument;
using BrileTor.Tests.PhotoDocument;
using Xunit;

namespace BrileTor.Tests.PhotoBrowser
{
    /// <summary>
    /// The main window's commands, on a loaded folder of three photos: c.jpg is the smallest
    /// and was taken first, a.jpg is the largest, b.jpg was taken last.
    /// </summary>
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the "N"
        /// format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "brileTorCommands" + Guid.NewGuid().ToString("N"));
        private readonly BrowserWindow window;
        private readonly PhotoAlbumBrowser preview;

        public CommandTests()
        {
            Directory.CreateDirectory(dir);
            // c.jpg is written through TestMedia with the two date strings shown, and the date
            // sort test expects this to put it first.
            TestMedia.SaveCameraPhoto(Path.Combine(dir, "c.jpg"), "2019:01:01 10:00:00", "2019:01:01 10:00:00");
            // Random pixels compress poorly, so the 200x120 a.jpg is the largest file and the
            // 100x80 b.jpg comes next, as the size sort expects.
            SaveNoisyPhoto(Path.Combine(dir, "a.jpg"), 200, 120);
            SaveNoisyPhoto(Path.Combine(dir, "b.jpg"), 100, 80);
            window = new BrowserWindow();
            window.Load(dir, false);
            preview = window.Get<PhotoAlbumBrowser>("photoPreview");
        }

        public void Dispose()
        {
            window.Dispose();
            Directory.Delete(dir, true);
        }

        private static void SaveNoisyPhoto(string path, int width, int height)
        {
            // Seeding with the width gives each photo the same noise on every run.
            Random random = new Random(width);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        private void Click(string menuItem)
        {
            window.Get<MenuItem>(menuItem).PerformClick();
        }

        private string Names()
        {
            // Entry names in album order, joined with commas, for example "a.jpg,b.jpg,c.jpg" just
            // after loading.
            return string.Join(",", preview.Album.Images.Cast<ImageEntry>().Select(e => e.Name));
        }

        private string ShownFile()
        {
            // Second column of the property list's first row, which the view tests expect to name
            // the photo being shown.
            return window.Get<ListView>("listViewProperty").Items[0].SubItems[1].Text;
        }

        [Fact]
        public void SortReordersTheThumbnails()
        {
            Assert.Equal("a.jpg,b.jpg,c.jpg", Names());
            // Sorting by size gives c, b, a, smallest first, and the sort button's caption becomes
            // the sort's name after two spaces.
            Click("menuItemSortByFileSize");
            Assert.Equal("c.jpg,b.jpg,a.jpg", Names());
            Assert.Equal("  File size", window.Get<Button>("xpButtonSortBy").Text);
            Click("menuItemSortByFileDate");
            // Only c.jpg's place is asserted; the order of a.jpg and b.jpg, which were written
            // moments apart, is left unchecked.
            Assert.Equal("c.jpg", Names().Split(',')[0]);
            Click("menuItemSortByFilename");
            Assert.Equal("a.jpg,b.jpg,c.jpg", Names());
        }

        [Fact]
        public void ViewsChangeTheThumbnailSizeAndShowOnePhoto()
        {
            // The views map to thumbnail sizes 75, 150 and 60. Small is chosen last, so FitToPage
            // is seen off before the single-photo view.
            Click("menuItemViewMedium");
            Assert.Equal(75, preview.Album.PreviewSize);
            Click("menuItemBrowserLargeThumbnail");
            Assert.Equal(150, preview.Album.PreviewSize);
            Click("menuItemViewSmall");
            Assert.Equal(60, preview.Album.PreviewSize);
            Assert.False(preview.FitToPage);

            // The single-photo view starts at index 0. Left from the first photo wraps to index 2
            // (c.jpg), and Right from there wraps back to 0 (a.jpg).
            Click("menuItemViewMaximum");
            Assert.True(preview.FitToPage);
            Assert.True(window.Get<Button>("xpButtonLeft").Visible);
            Assert.Equal(0, preview.CurrentIndex);
            window.Get<Button>("xpButtonLeft").PerformClick();
            Assert.Equal(2, preview.CurrentIndex);
            Assert.Equal("c.jpg", ShownFile());
            window.Get<Button>("xpButtonRight").PerformClick();
            Assert.Equal(0, preview.CurrentIndex);
            Assert.Equal("a.jpg", ShownFile());
            // The full image may be made after the click returns, so messages are handled for up
            // to five seconds until PhotoCreated is true.
            Assert.True(BrowserWindow.Pump(() => preview.Album.Images[0].PhotoCreated, 5));
        }

        [Fact]
        public void SelectAllAndDeselectAll()
        {
            Click("menuItemBrowserSelectAll");
            Assert.Equal(3, preview.SelectedItems.Count);
            Click("menuItemBrowserDeselectAll");
            Assert.Equal(0, preview.SelectedItems.Count);
        }

        [Fact]
        public void RenameChangesTheSelectedFileKeepingItsExtension()
        {
            // Renaming b.jpg to "a" clashes with a.jpg. The nested Answer presses the first button
            // of the message box whose caption matches the rename dialog's, and the folder and
            // album stay unchanged.
            preview.SelectImage(1);
            Form refused = null;
            BrowserWindow.Answer<ChangeFileNameForm>(() => Click("menuItemBrowserRename"), form =>
            {
                BrowserWindow.Get<TextBox>(form, "textBoxNewFilename").Text = "a";
                refused = BrowserWindow.Answer<Form>(() => BrowserWindow.Get<Button>(form, "xpButtonOk").PerformClick(),
                    box => box.Controls.OfType<Button>().First().PerformClick(), box => box != form && box.Text == form.Text);
            });
            Assert.Equal("Change Filename", refused.Text);
            Assert.Equal(3, Directory.GetFiles(dir).Length);
            Assert.Equal("b.jpg", preview.Album.Images[1].Name);

            // Renaming to "beach" should keep the .jpg extension and update both the file on disk
            // and the entry's FileName and Name.
            BrowserWindow.Answer<ChangeFileNameForm>(() => Click("menuItemBrowserRename"), form =>
            {
                BrowserWindow.Get<TextBox>(form, "textBoxNewFilename").Text = "beach";
                BrowserWindow.Get<Button>(form, "xpButtonOk").PerformClick();
            });

            string renamed = Path.Combine(dir, "beach.jpg");
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(Path.Combine(dir, "b.jpg")));
            Assert.Equal(renamed, preview.Album.Images[1].FileName);
            Assert.Equal("beach.jpg", preview.Album.Images[1].Name);
        }

        [Fact]
        public void RenameAllMovesEveryFileIntoTheFolderChosen()
        {
            string folder = Path.Combine(dir, "trip");
            // A batch rename into a subfolder should number the files 001 to 003, empty the loaded
            // folder, keep album order and point the directory label at the new folder.
            BrowserWindow.Answer<BatchRenameForm>(() => Click("menuItemBrowserRenameAll"), form =>
            {
                BrowserWindow.Get<TextBox>(form, "textBoxBaseName").Text = "Trip";
                BrowserWindow.Get<TextBox>(form, "textBoxFolder").Text = folder;
                BrowserWindow.Get<Button>(form, "buttonOk").PerformClick();
            });

            Assert.Equal(new[] { "Trip 001.jpg", "Trip 002.jpg", "Trip 003.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(Path.Combine(folder, "Trip 002.jpg"), preview.Album.Images[1].FileName);
            Assert.Equal(folder, window.Get<Label>("labelDirectory").Text);
        }

        [Fact]
        public void DeleteTakesEntriesOutOfTheAlbumOnly()
        {
            // Indexes 0 and 2 are selected together; after Yes in the delete warning, only b.jpg
            // is left.
            preview.SelectImage(0);
            preview.SelectImage(2);
            Form box = BrowserWindow.Answer<Form>(() => Click("menuItemBrowserDelete"), form =>
                form.Controls.OfType<Button>().First(b => b.Text == "Yes").PerformClick(),
                form => form.Text == "Photo Browser Delete Warning");
            Assert.Equal("Photo Browser Delete Warning", box.Text);
            Assert.Equal("b.jpg", Names());

            // Each delete click in the single-photo view removes the shown entry, and a click on
            // the empty album changes nothing. All three files are still on disk afterwards.
            Click("menuItemViewMaximum");
            window.Get<Button>("xpButtonDelete").PerformClick();
            Assert.Empty(preview.Album.Images);
            window.Get<Button>("xpButtonDelete").PerformClick();
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void RotateTurnsTheSelectedPhotoLeft()
        {
            // Each rotate command, from the menu or the button, subtracts 90 degrees from the
            // selected entry only: -90, then -180, while entry 0 stays at 0.
            preview.SelectImage(1);
            Click("menuItemBrowserRotate");
            Assert.Equal(-90, preview.Album.Images[1].Rotation);
            window.Get<Button>("xpButtonRotate").PerformClick();
            Assert.Equal(-180, preview.Album.Images[1].Rotation);
            Assert.Equal(0, preview.Album.Images[0].Rotation);
        }

        [Fact]
        public void ExpandedViewCollapsesAndRestoresTheLeftPanel()
        {
            // The width is saved before collapsing, so the test can check that expanding restores
            // it exactly; the check mark follows the collapsed state.
            Panel left = window.Get<Panel>("panelLeft");
            int width = left.Width;
            Click("menuItemBrowserExpandedView");
            Assert.False(left.Visible);
            Assert.True(window.Get<MenuItem>("menuItemBrowserExpandedView").Checked);
            Click("menuItemBrowserExpandedView");
            Assert.True(left.Visible);
            Assert.Equal(width, left.Width);
        }

        [Fact]
        public void FullScreenShowsTheTurnedPhotoUntilAKey()
        {
            preview.SelectImage(0);
            preview.Album.Images[0].Rotation = -90;
            // The full-screen form should copy the -90 rotation and hold the 200x120 photo
            // unturned. Escape is sent by calling the protected OnKeyDown through reflection, and
            // it should hide the form.
            PhotoFullScreenForm shown = BrowserWindow.Answer<PhotoFullScreenForm>(() => Click("menuItemShowFullScreen"), form =>
            {
                Assert.Equal(-90, BrowserWindow.Get<int>(form, "m_rotation"));
                Assert.Equal(new Size(200, 120), BrowserWindow.Get<Bitmap>(form, "m_photo").Size);
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) });
            });

            Assert.NotNull(shown);
            Assert.False(shown.Visible);
            Assert.False(preview.Album.Images[0].PhotoCreated);
        }

        [Fact]
        public void SetAsWallpaperWritesTheTurnedPhotoAndCallsUser32()
        {
            // The file named by WALLPAPER_RECORD should receive the written bitmap's path. The
            // bitmap lies under Data/Wall Papers, is named after the photo, and is 120x200 because
            // -90 swaps a.jpg's 200x120.
            string record = Path.Combine(dir, "wallpaper.txt");
            Environment.SetEnvironmentVariable("WALLPAPER_RECORD", record);
            preview.SelectImage(0);
            preview.Album.Images[0].Rotation = -90;
            Click("menuItemSetaswallpaper");

            string bmp = Path.Combine(Application.StartupPath, "Data", "Wall Papers", "a.bmp");
            Assert.Equal(bmp, File.ReadAllText(record).Trim());
            using (Bitmap wallpaper = new Bitmap(bmp))
                Assert.Equal(new Size(120, 200), wallpaper.Size);
        }

        [Fact]
        public void HelpAndWebsiteOpenTheirAddressesRefreshRepaintsAndExitCloses()
        {
            // An executable script named IExplore.exe is put first on PATH and appends its
            // arguments to opened.txt, so each address the window opens becomes a line there.
            string opened = Path.Combine(dir, "opened.txt");
            string browser = Path.Combine(dir, "bin");
            Directory.CreateDirectory(browser);
            File.WriteAllText(Path.Combine(browser, "IExplore.exe"), "#!/bin/sh\necho \"$*\" >> \"" + opened + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(browser, "IExplore.exe") + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));

            // F1, sent through the protected OnKeyUp, the Help item and the idle Cancel button
            // (captioned Help) make three help openings; Add Photos makes the fourth. Only the
            // text after each line's last slash is compared.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(window.Form, new object[] { new KeyEventArgs(Keys.F1) });
            Click("menuItemBrowserHelp");
            window.Get<Button>("xpButtonCancel").PerformClick();
            Click("menuItemBrowserAddPhotos");
            // The script runs in separate processes, so the test waits up to ten seconds for all
            // four lines.
            BrowserWindow.Pump(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 4, 10);
            Assert.Equal(new[] { "BrowserHelp.aspx", "BrowserHelp.aspx", "BrowserHelp.aspx", "www.vendor-site.example" },
                File.ReadAllLines(opened).Select(l => l.Substring(l.LastIndexOf('/') + 1)));

            bool painted = false;
            // The Paint handler is added just before Refresh, so that only a repaint caused by
            // Refresh sets the flag.
            preview.Paint += delegate { painted = true; };
            Click("menuItemBrowserRefresh");
            Assert.True(BrowserWindow.Pump(() => painted, 5));

            // Exit should hide the main window, which is checked through Visible.
            Click("menuItemBrowserExit");
            Assert.False(window.Form.Visible);
        }
    }
}
