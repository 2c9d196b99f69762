/*
 * Checks that automatic reconnection keeps only the catalogue records whose name and sizes match a
 * photo in an open album. Each test instance makes its own temporary folder and deletes it on
 * Dispose. The test fills the folder with real JPEG files, hands an album and a record list to a
 * progress form, and starts the manager's background work. It then pumps window messages until the
 * form reports its end, and checks the filtered record list and the rebuilt document.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using BrileTor.ApplicationFramework;
using BrileTor.ApplicationFramework.Documents;
using BrileTor.PhotoDialog;
using BrileTor.PhotoDocument;
using BrileTor.Tests.PhotoDocument;
using Xunit;

namespace BrileTor.Tests.PhotoBrowser
{
    public class DocumentManagerTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps concurrent or leftover runs from sharing a folder; xUnit
        /// builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "brileTorConnect" + Guid.NewGuid().ToString("N"));

        public DocumentManagerTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Progress form whose DoEnd only raises a flag, so the test can poll for the end of the
        /// background work without showing any UI.
        /// </summary>
        private class Owner : ProgressForm
        {
            public bool Ended;
            protected override void DoEnd() { Ended = true; }
        }

        /// <summary>
        /// Writes a plain olive JPEG of the given size into the test folder and loads it as an
        /// album entry, so the entry carries real image and file sizes.
        /// </summary>
        private ImageEntry Photo(string name, int width, int height)
        {
            TestMedia.SavePhoto(Path.Combine(dir, name), width, height, Color.Olive);
            return new ImageEntry(Path.Combine(dir, name));
        }

        /// <summary>
        /// Builds a catalogue record that copies the pixel and file size of an image under any
        /// name, so a test can vary the name or a size on its own.
        /// </summary>
        private static PhotoEntry Record(ImageEntry image, string name)
        {
            PhotoEntry record = new PhotoEntry();
            record.Name = name;
            record.PhotoSize = image.ImageSize;
            record.FileSize = image.FileSize;
            return record;
        }

        [Fact]
        public void AutoConnectKeepsTheRecordsThatMatchAnAlbumImage()
        {
            PhotoAlbumDocument album = new PhotoAlbumDocument();
            ImageEntry a = Photo("a.jpg", 40, 30), b = Photo("b.jpg", 50, 30);
            album.Images.Add(a);
            album.Images.Add(b);
            // The three records differ from an album photo in one way each: matchB copies b
            // exactly; otherName has a's sizes under a name not in the album; otherSize has a's
            // name and file size but its width is changed from 40 to 41 on the next line.
            PhotoEntry matchB = Record(b, "b.jpg"), otherName = Record(a, "z.jpg"), otherSize = Record(a, "a.jpg");
            otherSize.PhotoSize = new Size(41, 30);

            Owner owner = new Owner();
            // Reading Handle forces the form's window handle to exist before the manager starts
            // its work.
            Assert.NotEqual(IntPtr.Zero, owner.Handle);
            owner.ObjectList = new ArrayList { otherName, matchB, otherSize };
            owner.Document = album;
            DocumentManager manager = new DocumentManager(owner);
            manager.AutoConnectMissingFiles();
            // Pumps messages until DoEnd has set Ended, giving up after the limit of 20; the
            // assertion fails if the work never finished.
            Assert.True(BrowserWindow.Pump(() => owner.Ended, 20));
            manager.Dispose();

            // Only the record matching b by name, width, height and file size is left, even though
            // it sat in the middle of the list.
            Assert.Equal(new object[] { matchB }, owner.ObjectList.Cast<object>());
            PhotoAlbumDocument connected = (PhotoAlbumDocument) owner.Document;
            Assert.Equal(new[] { "b.jpg" }, connected.Images.Cast<ImageEntry>().Select(e => e.Name));
            // The reconnected document holds a new entry for b.jpg rather than the instance the
            // album was built from.
            Assert.NotSame(b, connected.Images[0]);
            Assert.Equal(2, owner.Count);
            owner.Dispose();
        }
    }
}
