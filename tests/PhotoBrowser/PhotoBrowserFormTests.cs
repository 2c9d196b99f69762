/*
 * Drives the photo browser window end to end: opening, folder selection, loading thumbnails,
 * cancelling, the property list and error logging. Each test writes its media into a fresh
 * temporary folder, opens the window through BrowserWindow, and reads named controls with Get.
 * Loads run on a worker thread that reports progress through the form title, so tests watch
 * TextChanged to see or interrupt that progress. The assembly turns off parallel test runs, since
 * these windows share the one log file and the process-wide UI state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrileTor.PhotoDocument;
using BrileTor.SystemFramework;
using BrileTor.Tests.PhotoDocument;
using Raccoom.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrileTor.Tests.PhotoBrowser
{
    public class PhotoBrowserFormTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "brileTorPhotos" + Guid.NewGuid().ToString("N"));

        public PhotoBrowserFormTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void StartOpensTheWindowAndTheAboutBox()
        {
            using (BrowserWindow window = new BrowserWindow())
            {
                Assert.True(window.AboutBoxShown);
                Assert.True(window.Form.Visible);
                Assert.Equal("Photo-Essence Photo Browser", window.Form.Text);
            }
        }

        [Fact]
        public void SelectingAFolderShowsItsPath()
        {
            // An empty subfolder is enough: the test only checks that selecting it shows its full
            // path.
            Directory.CreateDirectory(Path.Combine(dir, "Holiday"));
            using (BrowserWindow window = new BrowserWindow())
            {
                TreeViewFolderBrowser tree = window.Get<TreeViewFolderBrowser>("folderTreeView");
                // The tree uses Unix-style paths, so the walk starts at the node whose path is
                // "/".
                TreeNode node = tree.Nodes.Cast<TreeNode>().First(n => ((TreeNodePath) n).Path == "/");
                // Walks down one node per path segment; with a temp path of "/tmp/" the segments
                // are "tmp", the GUID folder and "Holiday". Each node is expanded first so its
                // children exist before they are searched.
                foreach (string name in new[] { Path.GetTempPath().Trim('/'), Path.GetFileName(dir), "Holiday" })
                {
                    node.Expand();
                    node = node.Nodes.Cast<TreeNode>().First(n => n.Text == name);
                }
                tree.SelectedNode = node;

                Assert.Equal(Path.Combine(dir, "Holiday"), window.Get<Label>("labelDirectory").Text);
            }
        }
    
        [Fact]
        public void LoadMakesOneThumbnailPerMediaFile()
        {
            TestMedia.SavePhoto(Path.Combine(dir, "b.jpg"), 40, 30, Color.Red);
            // The camera photo is written second but named a.jpg, so the expected order below
            // shows the album sorted by name, not by write order.
            TestMedia.SaveCameraPhoto(Path.Combine(dir, "a.jpg"), "2020:05:06 07:08:09", "2021:01:02 03:04:05");
            File.WriteAllBytes(Path.Combine(dir, "song.mp3"), new byte[2048]);
            // A text file and a photo in a subfolder are the cases the first, non-recursive load
            // must leave out.
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not media");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            TestMedia.SavePhoto(Path.Combine(dir, "sub", "c.png"), 20, 20, Color.Blue);
            // The expected total counts only the four media files, notes.txt excluded, turned into
            // kilobytes to match the format the status bar uses.
            float kilobytes = new[] { "b.jpg", "a.jpg", "song.mp3", "sub/c.png" }.Sum(f => new FileInfo(Path.Combine(dir, f)).Length) / 1024f;

            using (BrowserWindow window = new BrowserWindow())
            {
                List<string> titles = new List<string>();
                // Records every title the form takes, so the progress titles shown during the load
                // can be checked after it ends.
                window.Form.TextChanged += delegate { titles.Add(window.Form.Text); };
                PhotoAlbumBrowser preview = window.Get<PhotoAlbumBrowser>("photoPreview");

                window.Load(dir, false);
                // The first load is not recursive: three media files, sorted a, b, song, while
                // notes.txt and sub/c.png are left out.
                Assert.Equal(new[] { "a.jpg", "b.jpg", "song.mp3" }, preview.Album.Images.Cast<ImageEntry>().Select(e => e.Name));
                Assert.Equal("3 Item(s)", window.Get<StatusBarPanel>("spMessage").Text);
                // While working, the title reads "Generating thumbnail: n of total" followed by a
                // percentage; the last step is 3 of 3, and the next assertion shows the plain
                // title is restored afterwards.
                Assert.Contains(titles, t => t.EndsWith("% complete") && t.StartsWith("Generating thumbnail: 3 of 3"));
                Assert.Equal("Photo-Essence Photo Browser", window.Form.Text);

                // The recursive load adds sub/c.png, giving four entries, and the size panel then
                // shows the sum of all four files.
                window.Load(dir, true);
                Assert.Equal(4, preview.Album.Images.Count);
                Assert.Equal(Utils.FormatFileSize(kilobytes), window.Get<StatusBarPanel>("spTotalSize").Text);
                // Once no load is running, the cancel button shows "Help" instead.
                Assert.Equal("Help", window.Get<Button>("xpButtonCancel").Text);
            }
        }

        [Fact]
        public void CancelStopsARunningLoad()
        {
            // Sixty photos make the load last long enough for the cancel click to land while the
            // worker is still running.
            for (int i = 0; i < 60; i++)
                TestMedia.SavePhoto(Path.Combine(dir, "p" + i + ".jpg"), 8, 8, Color.Green);

            using (BrowserWindow window = new BrowserWindow())
            {
                Button cancel = window.Get<Button>("xpButtonCancel");
                window.Form.TextChanged += delegate
                {
                    // Clicks cancel at the first thumbnail's progress title, and only while the
                    // worker thread is still running.
                    if (window.Form.Text.StartsWith("Generating thumbnail: 1 of") && window.Form.IsThreadRunning)
                        cancel.PerformClick();
                };
                window.Load(dir, false);

                // A cancelled load keeps the entries made so far, fewer than sixty, and still
                // writes an item count to the status bar.
                Assert.True(window.Get<PhotoAlbumBrowser>("photoPreview").Album.Images.Count < 60);
                Assert.EndsWith(" Item(s)", window.Get<StatusBarPanel>("spMessage").Text);
                Assert.False(window.Form.IsThreadRunning);
            }
        }

        private static string[] Rows(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void SelectedPhotoFillsThePropertyList()
        {
            TestMedia.SaveCameraPhoto(Path.Combine(dir, "a.jpg"), "2020:05:06 07:08:09", "2021:01:02 03:04:05");
            TestMedia.SavePhoto(Path.Combine(dir, "b.jpg"), 40, 30, Color.Red);

            using (BrowserWindow window = new BrowserWindow())
            {
                window.Load(dir, false);
                PhotoAlbumBrowser preview = window.Get<PhotoAlbumBrowser>("photoPreview");
                // OnMouseDown is protected, so it is invoked through reflection; a left click at
                // (15, 15) falls on the first thumbnail, which is a.jpg after sorting.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(preview, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 15, 15, 0) });
                ListView list = window.Get<ListView>("listViewProperty");

                string[] file = { "Filename", "Date Created", "Date Modified", "Image Format", "Width", "Height", "File Size" };
                string[] exif = { "Camera Maker", "Camera Model", "Horizontal Resolution", "Vertical Resolution", "Resolution Unit", "Date Modified", "Exposure Time", "Date Taken", "Aperture Value", "Flash", "Focal Length" };
                // The full view lists 7 file rows and then 11 EXIF rows, 18 in all.
                Assert.Equal(file.Concat(exif), Rows(list));
                Assert.Equal("a.jpg", list.Items[0].SubItems[1].Text);
                // Row 4 is Width, 64 pixels for the camera photo; row 13 is the seventh EXIF row,
                // Exposure Time, whose stored 10/2500 reads as 0.004 s.
                Assert.Equal("64", list.Items[4].SubItems[1].Text);
                Assert.Equal("0.004 s", list.Items[13].SubItems[1].Text);

                // The EXIF-only view still keeps the Filename row at the top, while the file-only
                // view shows just the seven file rows.
                window.Get<MenuItem>("menuItemPropertyEXIF").PerformClick();
                Assert.Equal(new[] { "Filename" }.Concat(exif), Rows(list));
                window.Get<MenuItem>("menuItemPropertyFile").PerformClick();
                Assert.Equal(file, Rows(list));
            }
        }

        [Fact]
        public void BrokenPhotoIsSkippedAndLogged()
        {
            string log = Utils.GetLogFileFullName();
            // Deleting the log first means the checks below see only what this run writes.
            File.Delete(log);
            TestMedia.SavePhoto(Path.Combine(dir, "good.jpg"), 40, 30, Color.Red);
            File.WriteAllText(Path.Combine(dir, "broken.jpg"), "this is no photo");

            using (BrowserWindow window = new BrowserWindow())
            {
                window.Load(dir, false);
                // The broken file is skipped, so only good.jpg is loaded and the count reads one
                // item.
                Assert.Equal("good.jpg", window.Get<PhotoAlbumBrowser>("photoPreview").Album.Images[0].Name);
                Assert.Equal("1 Item(s)", window.Get<StatusBarPanel>("spMessage").Text);
            }

            string text = File.ReadAllText(log);
            Assert.Contains("[E]  DocumentManager:GetPhotoTakenDate - Error", text);
            // System.Drawing reports an unreadable image as OutOfMemoryException; the log must not
            // carry that text.
            Assert.DoesNotContain("OutOfMemory", text);
        }
    }
}
