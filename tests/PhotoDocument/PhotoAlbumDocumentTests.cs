/*
 * Checks the album document's sorting, selection events, removal and index lookup using entries
 * built only from catalogue records, with no files on disk. Each entry gets a distinct name, day,
 * size and rating so every sort key gives its own order. The test counts ImagesChanged events to
 * show that both adding entries and changing their selection raise it.
 */
using System;
using System.Linq;
using BrileTor.ApplicationFramework.Documents;
using BrileTor.PhotoDocument;
using Xunit;

namespace BrileTor.Tests.PhotoDocument
{
    public class PhotoAlbumDocumentTests
    {
        /// <summary>
        /// Builds an entry from a catalogue record alone, setting only the fields the sorts
        /// compare: name, file date in January 2020, file size and rating.
        /// </summary>
        private static ImageEntry Entry(string name, int day, float size, int rating)
        {
            PhotoEntry tag = new PhotoEntry();
            tag.Name = name;
            tag.FileDate = new DateTime(2020, 1, day);
            tag.FileSize = size;
            tag.Rating = rating;
            return new ImageEntry(tag);
        }

        private static string Names(PhotoAlbumDocument album)
        {
            return string.Join(",", album.Images.Cast<ImageEntry>().Select(e => e.Name));
        }

        [Fact]
        public void AlbumSortsRemovesAndFindsEntries()
        {
            PhotoAlbumDocument album = new PhotoAlbumDocument();
            int changes = 0;
            album.ImagesChanged += delegate { changes++; };
            // b has day 3, size 10 and rating 2, against c with 1, 30, 1 and a with 2, 20, 3.
            ImageEntry b = Entry("b.jpg", 3, 10, 2);
            album.Images.Add(b);
            album.Images.Add(Entry("c.jpg", 1, 30, 1));
            album.Images.Add(Entry("a.jpg", 2, 20, 3));
            Assert.Equal(3, changes);

            album.Sort(SortedBy.Filename, true);
            Assert.Equal("a.jpg,b.jpg,c.jpg", Names(album));
            album.Sort(SortedBy.Filename, false);
            Assert.Equal("c.jpg,b.jpg,a.jpg", Names(album));
            // By date ascending: c on day 1, a on day 2, b on day 3; by size ascending b (10), a
            // (20), c (30); by rating ascending c (1), b (2), a (3).
            album.Sort(SortedBy.Filedate, true);
            Assert.Equal("c.jpg,a.jpg,b.jpg", Names(album));
            album.Sort(SortedBy.Filedate, false);
            Assert.Equal("b.jpg,a.jpg,c.jpg", Names(album));
            album.Sort(SortedBy.Filesize, true);
            Assert.Equal("b.jpg,a.jpg,c.jpg", Names(album));
            album.Sort(SortedBy.Filesize, false);
            Assert.Equal("c.jpg,a.jpg,b.jpg", Names(album));
            album.Sort(SortedBy.Rating, true);
            Assert.Equal("c.jpg,b.jpg,a.jpg", Names(album));
            album.Sort(SortedBy.Rating, false);
            Assert.Equal("a.jpg,b.jpg,c.jpg", Names(album));
            // After the descending rating sort the order is a, b, c, so b sits at index 1.
            Assert.Equal(1, album.GetImageIndex(b));

            changes = 0;
            b.Selected = true;
            // Index 2 holds c, so b and c are selected and only a remains after RemoveSelected.
            album.Images[2].Selected = true;
            Assert.Equal(2, changes);
            album.RemoveSelected();
            Assert.Equal("a.jpg", Names(album));
            // A removed entry is reported as -1, not found.
            Assert.Equal(-1, album.GetImageIndex(b));
        }
    }
}
