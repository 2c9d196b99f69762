/*
 * Checks what an image entry reads from a real media file: EXIF tags and dates from a camera
 * photo, the fallback to file times for a plain JPEG, and the thumbnail sizes for movie and sound
 * files. Each test writes into its own temporary folder, removed on Dispose. The camera photo
 * comes from TestMedia.SaveCameraPhoto, so the expected strings are the ones those tags should
 * format to, and the movie is made by ffmpeg.
 */
using System;
using System.Drawing;
using System.IO;
using BrileTor.PhotoDocument;
using BrileTor.SystemFramework;
using Xunit;

namespace BrileTor.Tests.PhotoDocument
{
    public class ImageEntryTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "brileTorMedia" + Guid.NewGuid().ToString("N"));

        public ImageEntryTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void CameraPhotoReportsItsExifTags()
        {
            string path = Path.Combine(dir, "IMG_0001.JPG");
            TestMedia.SaveCameraPhoto(path, "2020:05:06 07:08:09", "2021:01:02 03:04:05");

            ImageEntry entry = new ImageEntry(path);

            Assert.Equal(MediaType.Photo, entry.Tag.MediaType);
            Assert.Equal("Acme", entry.Manufacturer);
            Assert.Equal("Snap 3000", entry.Model);
            // The stored rational 10/2500 is shown unreduced as a fraction in seconds.
            Assert.Equal("10/2500 s", entry.ExposureTime);
            // Formatted with ToString("F1") so the expected decimal separator follows the current
            // culture, as the entry's own text does.
            Assert.Equal(4.0.ToString("F1"), entry.Aperture);
            Assert.Equal("35 mm", entry.FocalLength);
            Assert.Equal("Flash", entry.FlashMode);
            Assert.Equal("300 dpi", entry.HorizontalResolution);
            Assert.Equal("300 dpi", entry.VerticalResolution);
            // The modified and taken dates come from the EXIF strings "2021:01:02 03:04:05" and
            // "2020:05:06 07:08:09" written by SaveCameraPhoto.
            Assert.Equal(new DateTime(2021, 1, 2, 3, 4, 5), entry.PictureModifiedDate);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), entry.DateCreated);
            Assert.True(entry.FromCamera);
            Assert.Equal(new Size(64, 48), entry.ImageSize);
            // The preview fits within 180 by 180, and the cross product proves it keeps the 64:48
            // ratio exactly, as 180 by 135 would.
            Assert.True(entry.Preview.Width <= 180 && entry.Preview.Height <= 180);
            Assert.Equal(entry.Preview.Width * 48, entry.Preview.Height * 64);
        }

        [Fact]
        public void PhotoWithoutExifDatesTakesTheFileTime()
        {
            string path = Path.Combine(dir, "plain.jpg");
            TestMedia.SavePhoto(path, 30, 20, Color.Red);

            ImageEntry entry = new ImageEntry(path);

            Assert.False(entry.FromCamera);
            // With no EXIF taken date, the creation date falls back to the file's creation time.
            Assert.Equal(new FileInfo(path).CreationTime, entry.DateCreated);
            Assert.Equal("plain.jpg", entry.Name);
        }

        [Fact]
        public void MovieAndSoundFilesGetTheirThumbnails()
        {
            string movie = Path.Combine(dir, "clip.avi");
            TestMedia.SaveMovie(movie, 96, 64);
            string sound = Path.Combine(dir, "song.mp3");
            File.WriteAllBytes(sound, new byte[100]);

            ImageEntry movieEntry = new ImageEntry(movie);
            ImageEntry soundEntry = new ImageEntry(sound);

            Assert.Equal(MediaType.Video, movieEntry.Tag.MediaType);
            Assert.Equal(new Size(96, 64), movieEntry.Preview.Size);
            Assert.Equal(movieEntry.Tag.FileDate, movieEntry.Tag.ModifiedDate);
            Assert.Equal(MediaType.Audio, soundEntry.Tag.MediaType);
            // A sound file has no picture, so its preview takes the full 180 by 180 size.
            Assert.Equal(new Size(180, 180), soundEntry.Preview.Size);
            // Asked for 40 by 60, the sound preview comes out as a 40 by 40 square, the smaller
            // side of the request.
            Assert.Equal(new Size(40, 40), new ImageEntry(sound, new Size(40, 60)).Preview.Size);
        }
    }
}
