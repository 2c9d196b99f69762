/*
 * Wraps one media file (photo, audio or video) as a read-only list of its EXIF properties,
 * together with a PhotoEntry tag that holds its name, paths, dates, size, rating and thumbnail.
 * The constructors fill the tag. Photos are opened once to copy their properties and either the
 * embedded thumbnail or a thumbnail fitted to 180 pixels. Audio gets a fitted music icon, and
 * video gets a frame from ImageGrabber; other constructors wrap an in-memory bitmap or an existing
 * tag. The full photo and the 480-pixel large preview are built later on demand by CreatePhoto and
 * CreateLargePreview, and Dispose releases those two. Several setters and the preview methods
 * notify the owning PhotoAlbumDocument through ImagesUpdated, while the EXIF accessors turn
 * properties into display text and CompareTo orders entries by the key chosen in SortedBy.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

using BrileTor.ApplicationFramework;
using BrileTor.ApplicationFramework.Documents;
using BrileTor.SystemFramework;

namespace BrileTor.PhotoDocument
{
	/// <summary>
	/// Sort keys for CompareTo: Name by string comparison, FileDate, FileSize in KiB, and Rating.
	/// </summary>
	public enum SortedBy
	{
		Filename,
		Filedate,
		Filesize,
		Rating
	}

	/// <summary>
	/// Each item in the inherited InnerList is an EXIFPropertyItem copied from the source image;
	/// outside code reads them through the indexer and ItemForEXIFCode but cannot add or remove
	/// them. The file facts and the thumbnail all live in the PhotoEntry tag, so replacing Tag
	/// replaces them together.
	/// </summary>
	public class ImageEntry : System.Collections.ReadOnlyCollectionBase, IDisposable, ICloneable, IComparable
    {
        /// <summary>
        /// Bounding box, in pixels, that thumbnails are fitted into by PreviewSize; the large
        /// preview uses the 480 box below.
        /// </summary>
        private const int _previewSize = 180;
        private const int _previewLargeSize = 480;

		private Bitmap m_preview = null;
        private Bitmap m_photo = null;
        /// <summary>
        /// Starts as a fresh document rather than null, so notifications have a target until
        /// Document is set; setting it to null stops them, since each caller checks for null.
        /// </summary>
        private PhotoAlbumDocument m_doc = new PhotoAlbumDocument();
        private DateTime shotOnDate = DateTime.MinValue;
        private bool bSelected = false;
		private bool m_previewDirty = false;
        private bool m_photoCreated = false;
        /// <summary>
        /// Pixel format of the image as loaded; stays 0 for entries built from a PhotoEntry.
        /// </summary>
        private PixelFormat pixelFormat = 0;
        private PhotoEntry _tag = new PhotoEntry();
        /// <summary>
        /// Sort key and direction used when CompareTo is called on this entry.
        /// </summary>
        private SortedBy _comparing = SortedBy.Filename;
        private bool bAscending = true;
        /// <summary>
        /// Property id whose bytes the photo constructors decode as an embedded thumbnail.
        /// </summary>
        private const int THUMBNAIL_DATA = 0x501B;

        /// <summary>
        /// Leaves the EXIF list empty and the tag at its defaults apart from FromCamera.
        /// </summary>
        public ImageEntry()
        {
            _tag.FromCamera = false;
        }

        /// <summary>
        /// Reads the file and fills the tag according to its media type; a type other than photo,
        /// audio or video leaves the tag with only MediaType set. Exceptions from opening the file
        /// or the grabber are not caught here and reach the caller.
        /// </summary>
        public ImageEntry(string file)
        {
            MediaType mediaType = Utils.GetMediaType(file);
            FileInfo info = new FileInfo(file);

            _tag.MediaType = mediaType;

            if (mediaType == MediaType.Photo)
            {
                // The image is loaded from the file by name: GDI+ under Mono reads the EXIF
                // properties only from a file it opens itself, not from a stream. The file stays
                // open until the image is disposed at the end of this branch.
                Image newImage = Image.FromFile(file);

                // Format and size are taken from the file as stored, before any thumbnail is made.
                this.pixelFormat = newImage.PixelFormat;
                _tag.PhotoSize = newImage.Size;
                int[] propIds = newImage.PropertyIdList;

                // Each property becomes one EXIFPropertyItem; one that cannot be read or wrapped
                // is dropped without stopping the loop.
                foreach (int i in propIds)
                {
                    try
                    {
                        PropertyItem item = newImage.GetPropertyItem(i);

                        if (i == THUMBNAIL_DATA)
                        {
                            Byte[] bits = item.Value;
                            // The bytes are copied into their own stream, read from its start, and
                            // the decoded image is copied, so the thumbnail depends neither on the
                            // property buffer nor on the stream. If the bytes do not decode, the
                            // catch skips this property, and the thumbnail is then made from the
                            // image below.
                            MemoryStream outStream = new MemoryStream(bits.Length);
                            outStream.Write(bits, 0, bits.Length);
                            outStream.Position = 0;
                            using (Image embedded = Image.FromStream(outStream))
                                _tag.Thumbnail = new Bitmap(embedded);
                            outStream.Close();
                        }

                        EXIFPropertyItem eItem = new EXIFPropertyItem(item);

                        this.InnerList.Add(eItem);
                    }
                    catch
                    {
                        continue;
                    }
                }

                // With no usable embedded thumbnail, one is scaled to fit 180 by 180: a 4000 by
                // 3000 photo gives 180 by 135.
                if (_tag.Thumbnail == null)
                {
                    Size newSize = this.PreviewSize(newImage, _previewSize, _previewSize);

                    _tag.Thumbnail = (Bitmap)newImage.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero);

                    // If GDI+ returns no thumbnail, the file is opened a second time as a Bitmap
                    // and the same size is tried again.
                    if (_tag.Thumbnail == null)
                    {
                        Bitmap iBitmap = new Bitmap(file);

                        _tag.Thumbnail = (Bitmap)iBitmap.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero);
                        iBitmap.Dispose();
                    }
                }

                // Picks the earlier of the two EXIF dates. A missing or unparsable tag yields
                // DateTime.MinValue, which is always the earlier one, so one missing date is
                // enough to send the entry to the fallback below.
                if(PictureModifiedDate > PictureTakenDate)
                    _tag.FileDate = PictureTakenDate;
                else
                    _tag.FileDate = PictureModifiedDate;

                // Any date in year 1, which includes DateTime.MinValue, counts as no camera date;
                // the file's creation time is used and FromCamera is false.
                if (_tag.FileDate.Year == DateTime.MinValue.Year)
                {
                    _tag.FileDate = info.CreationTime;
                    _tag.FromCamera = false;
                }
                else
                    _tag.FromCamera = true;

                _tag.Name = info.Name;
                _tag.FileName = file;
                _tag.OriginalFileName = file;
                // Size is stored in KiB: a 2,097,152 byte file gives 2048.
                _tag.FileSize = ((float)info.Length) / 1024;
                // ModifiedDate starts equal to FileDate; CheckPreview later compares the file's
                // write time against it.
                _tag.ModifiedDate = _tag.FileDate;

                // Disposing the image here releases the file it was opened from.
                newImage.Dispose();
            }
            else if (mediaType == MediaType.Audio)
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                // Audio has no image, so the music icon embedded in the assembly becomes the
                // thumbnail and no EXIF items are added.
                Image newImage = Image.FromStream(myAssembly.GetManifestResourceStream("BrileTor.PhotoBrowser.music.ico"));

                //no exif until we get a decent mp3 library
                _tag.FileDate = info.CreationTime;

                // The icon is fitted to the 180 box, which can enlarge it: a 32 by 32 icon has
                // both ratios at 5.625 and becomes 180 by 180.
                Size newSize = this.PreviewSize(newImage, _previewSize, _previewSize);
                // Drawing into a new 32bpp ARGB bitmap gives the thumbnail its own pixels, so the
                // icon can be disposed below.
                Bitmap newBitmap = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format32bppArgb);
                Graphics newGraph = Graphics.FromImage(newBitmap);

                try
                {
                    newGraph.DrawImage(newImage, new Rectangle(new Point(0, 0), new Size(newBitmap.Width, newBitmap.Height)), 
                        0, 0, newImage.Width, newImage.Height, GraphicsUnit.Pixel);
                }
                finally
                {
                    if (newGraph != null)
                        newGraph.Dispose();
                }

                _tag.Thumbnail = newBitmap;
                _tag.FromCamera = false;
                _tag.Name = info.Name;
                _tag.FileName = file;
                _tag.OriginalFileName = file;
                _tag.FileSize = ((float)info.Length) / 1024;
                _tag.ModifiedDate = _tag.FileDate;

                newImage.Dispose();
            }
            else if (mediaType == MediaType.Video)
            {
                // The grabber supplies one frame as Image. The frame is copied at its full size
                // and pixel format, not fitted to the preview box, and the grabber is disposed
                // once the copy is made.
                ImageGrabber newGrabber = new ImageGrabber(file);

                Bitmap newBitmap = new Bitmap(newGrabber.Image.Size.Width, newGrabber.Image.Size.Height, newGrabber.Image.PixelFormat);
                Graphics newGraph = Graphics.FromImage(newBitmap);

                try
                {
                    newGraph.DrawImageUnscaled(newGrabber.Image, 0, 0, newGrabber.Image.Width, newGrabber.Image.Height);
                }
                finally
                {
                    if (newGraph != null)
                        newGraph.Dispose();
                }

                _tag.Thumbnail = newBitmap;

                // Video gets no EXIF dates, so the creation time becomes the file date and
                // FromCamera is false.
                _tag.FileDate = info.CreationTime;
                _tag.FromCamera = false;

                _tag.Name = info.Name;
                _tag.FileName = file;
                _tag.OriginalFileName = file;
                _tag.FileSize = ((float)info.Length) / 1024;
                _tag.ModifiedDate = _tag.FileDate;

                newGrabber.Dispose();
            }
        }

        /// <summary>
        /// Same as the single-argument constructor, except the music icon is fitted to
        /// thumbNailSize. Photos still use the fixed 180 preview size.
        /// </summary>
        public ImageEntry(string file, Size thumbNailSize)
        {
            MediaType mediaType = Utils.GetMediaType(file);
            FileInfo info = new FileInfo(file);

            _tag.MediaType = mediaType;

            if (mediaType == MediaType.Photo)
            {
                Image newImage = Image.FromFile(file);

                this.pixelFormat = newImage.PixelFormat;
                _tag.PhotoSize = newImage.Size;
                int[] propIds = newImage.PropertyIdList;

                foreach (int i in propIds)
                {
                    try
                    {
                        PropertyItem item = newImage.GetPropertyItem(i);

                        if (i == THUMBNAIL_DATA)
                        {
                            Byte[] bits = item.Value;
                            MemoryStream outStream = new MemoryStream(bits.Length);
                            outStream.Write(bits, 0, bits.Length);
                            outStream.Position = 0;
                            using (Image embedded = Image.FromStream(outStream))
                                _tag.Thumbnail = new Bitmap(embedded);
                            outStream.Close();
                        }

                        EXIFPropertyItem eItem = new EXIFPropertyItem(item);

                        this.InnerList.Add(eItem);
                    }
                    catch
                    {
                        continue;
                    }
                }

                if (_tag.Thumbnail == null)
                {
                    Size newSize = this.PreviewSize(newImage, _previewSize, _previewSize);

                    _tag.Thumbnail = (Bitmap)newImage.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero);

                    if (_tag.Thumbnail == null)
                    {
                        Bitmap iBitmap = new Bitmap(file);

                        _tag.Thumbnail = (Bitmap)iBitmap.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero);
                        iBitmap.Dispose();
                    }
                }

                if(PictureModifiedDate > PictureTakenDate)
                    _tag.FileDate = PictureTakenDate;
                else
                    _tag.FileDate = PictureModifiedDate;

                // Only the exact DateTime.MinValue counts as missing here, where the
                // single-argument constructor tests just the year.
                if (_tag.FileDate == DateTime.MinValue)
                {
                    _tag.FileDate = info.CreationTime;
                    _tag.FromCamera = false;
                }
                else
                    _tag.FromCamera = true;

                _tag.Name = info.Name;
                _tag.FileName = file;
                _tag.OriginalFileName = file;
                _tag.FileSize = ((float)info.Length) / 1024;
                _tag.ModifiedDate = _tag.FileDate;

                newImage.Dispose();
            }
            else if (mediaType == MediaType.Audio)
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                Image newImage = Image.FromStream(myAssembly.GetManifestResourceStream("BrileTor.PhotoBrowser.music.ico"));

                //no exif until we get a decent mp3 library
                _tag.FileDate = info.CreationTime;

                // The icon is fitted inside thumbNailSize keeping its aspect. A 32 by 32 icon in a
                // 120 by 90 box has ratios 3.75 and 2.8125; the smaller one wins, giving 90 by 90.
                Size newSize = this.PreviewSize(newImage, thumbNailSize.Width, thumbNailSize.Height);
                Bitmap newBitmap = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format32bppArgb);
                Graphics newGraph = Graphics.FromImage(newBitmap);

                try
                {
                    newGraph.DrawImage(newImage, new Rectangle(new Point(0, 0), new Size(newBitmap.Width, newBitmap.Height)), 
                        0, 0, newImage.Width, newImage.Height, GraphicsUnit.Pixel);
                }
                finally
                {
                    if (newGraph != null)
                        newGraph.Dispose();
                }

                _tag.Thumbnail = newBitmap;
                _tag.FromCamera = false;
                _tag.Name = info.Name;
                _tag.FileName = file;
                _tag.OriginalFileName = file;
                _tag.FileSize = ((float)info.Length) / 1024;
                _tag.ModifiedDate = _tag.FileDate;

                newImage.Dispose();
            }
            else if (mediaType == MediaType.Video)
            {
                ImageGrabber newGrabber = new ImageGrabber(file);

                Bitmap newBitmap = new Bitmap(newGrabber.Image.Size.Width, newGrabber.Image.Size.Height, newGrabber.Image.PixelFormat);
                Graphics newGraph = Graphics.FromImage(newBitmap);

                try
                {
                    newGraph.DrawImageUnscaled(newGrabber.Image, 0, 0, newGrabber.Image.Width, newGrabber.Image.Height);
                }
                finally
                {
                    if (newGraph != null)
                        newGraph.Dispose();
                }

                _tag.Thumbnail = newBitmap;

                _tag.FileDate = info.CreationTime;
                _tag.FromCamera = false;

                _tag.Name = info.Name;
                _tag.FileName = file;
                _tag.OriginalFileName = file;
                _tag.FileSize = ((float)info.Length) / 1024;
                _tag.ModifiedDate = _tag.FileDate;

                newGrabber.Dispose();
            }
        }

        /// <summary>
        /// Wraps a bitmap already in memory. The entry keeps a normalized 32bpp ARGB copy as its
        /// Photo, and the bitmap passed in stays with the caller.
        /// </summary>
        public ImageEntry(Bitmap bitmap)
        {
            //////////////////////////////
            // copy to normalize pixel format
            Bitmap newBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(newBitmap))
            {
                g.DrawImage(bitmap, new Rectangle(new Point(0, 0), new Size(newBitmap.Width, newBitmap.Height)),
                    0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel);
            }
            //////////////////////////////

            this.pixelFormat = newBitmap.PixelFormat;

            _tag.PhotoSize = newBitmap.Size;

            // Properties are read from the normalized copy, not from the bitmap passed in.
            int[] propIds = newBitmap.PropertyIdList;

            foreach (int i in propIds)
            {
                try
                {
                    PropertyItem item = newBitmap.GetPropertyItem(i);

                    EXIFPropertyItem eItem = new EXIFPropertyItem(item);

                    this.InnerList.Add(eItem);
                }
                catch
                {
                    continue;
                }
            }

            // The thumbnail is always made by scaling to fit 180 by 180; no embedded thumbnail is
            // looked for.
            Size newSize = this.PreviewSize(newBitmap, _previewSize, _previewSize);

            _tag.Thumbnail = (Bitmap)newBitmap.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero);

            _tag.FromCamera = false;
            // With no file behind the entry, the names are empty and the size is zero; FileDate
            // and ModifiedDate keep the tag's defaults.
            _tag.Name = "";
            _tag.FileName = "";
            _tag.OriginalFileName = "";
            _tag.FileSize = 0;

            // Setting Photo notifies the document, and PhotoCreated tells callers the full image
            // is already present.
            Photo = newBitmap;
            PhotoCreated = true;
        }

        /// <summary>
        /// Takes the tag as given, sharing the same PhotoEntry object with the caller. The EXIF
        /// list stays empty, so every EXIF accessor returns empty text or DateTime.MinValue, and no
        /// photo exists until CreatePhoto runs.
        /// </summary>
        public ImageEntry(PhotoEntry inTag)
        {
            _tag = inTag;
            PhotoCreated = false;
        }

		/// <summary>
		/// Releases the full photo and the large preview but not the thumbnail held by the tag.
		/// Clones share both of these bitmaps, so disposing one entry also disposes them for its
		/// clones.
		/// </summary>
		public void Dispose()
		{
            if (m_photo != null)
                m_photo.Dispose();
            if (m_preview != null)
                m_preview.Dispose();
		}

		/// <summary>
		/// Reads and writes take the entry's own lock, the same lock the other locked properties
		/// use.
		/// </summary>
		internal PhotoAlbumDocument Document
		{
			get
			{
				lock (this)
				{
					return m_doc;
				}
			}
			set
			{
				lock (this)
				{
					m_doc = value;
				}
			}
		}

        /// <summary>
        /// Returned and replaced without locking or notifying the document.
        /// </summary>
        public PhotoEntry Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public int Rating
        {
            get { return _tag.Rating; }
            set { _tag.Rating = value; }
        }

        public int Rotation
        {
            get { return _tag.Rotation; }
            set { _tag.Rotation = value; }
        }

        /// <summary>
        /// Size as recorded in the tag when the entry was built, not measured from any bitmap held
        /// now.
        /// </summary>
        public Size ImageSize
        {
            get
            {
                Size retVal;

                lock (this)
                {
                    retVal = _tag.PhotoSize;
                }

                return retVal;
            }
        }

        public float FileSize
        {
            get
            {
                float retVal;

                lock (this)
                {
                    retVal = _tag.FileSize;
                }

                return retVal;
            }
        }

        public int Width
        {
            get
            {
                int retVal;

                lock (this)
                {
                    retVal = _tag.PhotoSize.Width;
                }

                return retVal;
            }
        }

        public int Height
        {
            get
            {
                int retVal;

                lock (this)
                {
                    retVal = _tag.PhotoSize.Height;
                }

                return retVal;
            }
        }

		public bool Selected
		{
			get 
			{
                bool retVal;

                lock (this)
                {
                    retVal = bSelected;
                }

                return retVal;
			}
			// Notifies the document on every set, even when the value does not change, and does so
			// while holding the entry's lock.
			set
			{
				lock (this)
				{
					bSelected = value;

					if (m_doc != null)
						m_doc.ImagesUpdated();
				}
			}
		}

        public bool FromCamera
        {
            get { return _tag.FromCamera; }
            set { _tag.FromCamera = value; }
        }

        public string Name
        {
            get
            {
                return _tag.Name;
            }
            set { _tag.Name = value; }
        }

        public string FileName
        {
            get
            {
                return _tag.FileName;
            }
            set { _tag.FileName = value; }
        }

        public string OriginalFileName
        {
            get
            {
                return _tag.OriginalFileName;
            }
            set { _tag.OriginalFileName = value; }
        }

        public bool Edited
        {
            get
            {
                return _tag.Edited;
            }

            set { _tag.Edited = value; }
        }

		[XmlAttribute]
		public bool PreviewDirty
		{
			// Also reports dirty when there is no thumbnail at all, so an entry whose thumbnail
			// was cleared reads as dirty even after the flag is reset.
			get
			{
				bool retVal;

				lock (this)
				{
					retVal = m_previewDirty || (_tag.Thumbnail == null);
				}

				return retVal;
			}
            // The document is notified only when the flag actually changes.
            set { 

                lock(this)
                {
                    if (m_previewDirty != value)
                    {
                        m_previewDirty = value;

                        if (m_doc != null)
                            m_doc.ImagesUpdated();
                    }
                }
            }
		}

		[XmlAttribute]
        public DateTime DateCreated
        {
            get
            {
                DateTime retVal;

                lock (this)
                {
                    retVal = _tag.FileDate;
                }

                return retVal;
            }
            // Writes FileDate only; unlike DateModified, it does not run CheckPreview.
            set
            {
                lock (this)
                {
                    _tag.FileDate = value;
                }
            }
        }

		[XmlAttribute]
		public DateTime DateModified
		{
			get
			{
                DateTime retVal;

                lock (this)
                {
                    retVal = _tag.ModifiedDate;
                }

                return retVal;
			}
			// After the date is stored, CheckPreview compares it with the file's last write time.
			// A date older than the file marks the preview dirty and is replaced by the file's
			// time.
			set
			{
				lock (this)
				{
					_tag.ModifiedDate = value;

					CheckPreview();
				}
			}
		}

		public string Path
		{
			get
			{
				string retVal;

				lock (this)
				{
					retVal = _tag.FileName;
				}

				return retVal;
			}
			// Changing the path reruns CheckPreview against the new file's write time.
			set
			{
				lock (this)
				{
					_tag.FileName = value;

					CheckPreview();
				}
			}
		}

        /// <summary>
        /// The tag's small thumbnail; the setter does not lock, does not dispose the old bitmap and
        /// does not notify the document.
        /// </summary>
        [XmlIgnore]
        public Bitmap Preview
        {
            get
            {
                Bitmap retVal;

                lock (this)
                {
                    retVal = _tag.Thumbnail;
                }

                return retVal;
            }
            set { _tag.Thumbnail = value; }
        }

        /// <summary>
        /// The 480-pixel preview built by CreateLargePreview; setting it to null lets
        /// CreateLargePreview build a new one.
        /// </summary>
        [XmlIgnore]
        public Bitmap LargePreview
        {
            get
            {
                Bitmap retVal;

                lock (this)
                {
                    retVal = m_preview;
                }

                return retVal;
            }
            set { m_preview = value; }
        }

		/// <summary>
		/// Carries the thumbnail through XML serialization as PNG bytes in an element named
		/// Preview; with no thumbnail this is an empty array.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[XmlElement("Preview")]
		public byte[] PreviewBits
		{
			get 
			{
                byte[] retVal;

                lock (this)
                {
                    if (_tag.Thumbnail != null)
                    {
                        // Each read encodes the thumbnail again, so every read returns a new
                        // array.
                        MemoryStream stream = new MemoryStream();
                        _tag.Thumbnail.Save(stream, ImageFormat.Png);

                        retVal = stream.ToArray();
                    }
                    else
                        retVal = new byte[0];
                }

                return retVal;
			}
			set 
			{
				lock (this)
				{
					// The old thumbnail is disposed before the bytes are checked. An empty array
					// therefore leaves the entry with no thumbnail, and a null array throws after
					// the old thumbnail is gone.
					if (_tag.Thumbnail != null)
					{
						_tag.Thumbnail.Dispose();
						_tag.Thumbnail = null;
					}

					if (value.Length > 0)
					{
                        // The stream stays open because Image.FromStream needs its stream for the
                        // life of the image; CheckPreview then compares the stored dates with the
                        // file.
                        _tag.Thumbnail = (Bitmap)Image.FromStream(new MemoryStream(value));
                        CheckPreview();
                    }
				}
			}
		}

		public Bitmap Photo
		{
			get { return m_photo; }
			// The entry owns the bitmap it is given and disposes the previous one before storing
			// the new one.
			set
			{
				if (m_photo != null)
					m_photo.Dispose();

				m_photo = value;

				if (m_doc != null)
					m_doc.ImagesUpdated();
			}
		}

        /// <summary>
        /// Set by CreatePhoto and the bitmap constructor; cleared by the tag constructor and by
        /// Clone.
        /// </summary>
        public bool PhotoCreated
        {
            get { return m_photoCreated; }
            set { m_photoCreated = value; }
        }

		/// <summary>
		/// Loads the full image from FileName with embedded color management and keeps a 32bpp ARGB
		/// copy as Photo. Media other than photos leave everything unchanged. On any failure the
		/// flag becomes false and m_photo is not replaced, and the document is not notified either
		/// way.
		/// </summary>
		public void CreatePhoto()
		{
            Bitmap photo = null;

            try
            {
                if (_tag.MediaType == MediaType.Photo)
                {
                    photo = (Bitmap)Image.FromFile(_tag.FileName, true);

                    //////////////////////////////
                    // copy to normalize pixel format
                    Bitmap newBitmap = new Bitmap(photo.Width, photo.Height, PixelFormat.Format32bppArgb);

                    using (Graphics g = Graphics.FromImage(newBitmap))
                    {
                        g.DrawImage(photo, new Rectangle(new Point(0, 0), new Size(newBitmap.Width, newBitmap.Height)),
                            0, 0, photo.Width, photo.Height, GraphicsUnit.Pixel);
                    }
                    //////////////////////////////

                    // A photo made before is released as it is replaced.
                    if (m_photo != null)
                        m_photo.Dispose();
                    m_photo = newBitmap;
                    m_photoCreated = true;
                }
            }
            catch (Exception)
            {
                 m_photoCreated = false;
            }
            finally
            {
                // The loaded image is always disposed, which releases the file; only the copy is
                // kept.
                if (photo != null)
                    photo.Dispose();
            }
		}

        /// <summary>
        /// Builds the 480-pixel preview only once: while m_preview is set, calls do nothing. Any
        /// failure leaves m_preview null.
        /// </summary>
        public void CreateLargePreview()
        {
            Bitmap photo = null;

            try
            {
                if (_tag.MediaType == MediaType.Photo && m_preview == null)
                {
                    photo = (Bitmap)Image.FromFile(_tag.FileName, true);

                    //////////////////////////////
                    // copy to normalize pixel format
                    Bitmap newBitmap = new Bitmap(photo.Width, photo.Height, PixelFormat.Format32bppArgb);

                    using (Graphics g = Graphics.FromImage(newBitmap))
                    {
                        g.DrawImage(photo, new Rectangle(new Point(0, 0), new Size(newBitmap.Width, newBitmap.Height)),
                            0, 0, photo.Width, photo.Height, GraphicsUnit.Pixel);
                    }
                    //////////////////////////////

                    Size newSize = this.PreviewSize(newBitmap, _previewLargeSize, _previewLargeSize);
                    // Fitted to 480 by 480: a 4000 by 3000 photo has ratios 0.12 and 0.16, so the
                    // preview is 480 by 360.
                    m_preview = (Bitmap)newBitmap.GetThumbnailImage(newSize.Width, newSize.Height, null, IntPtr.Zero);

                    if (newBitmap != null)
                        newBitmap.Dispose();
                }
            }
            catch (Exception)
            {
                m_preview = null;
            }
            finally
            {
                if (photo != null)
                    photo.Dispose();
            }
        }

        /// <summary>
        /// Disposes and drops the thumbnail, notifying the document only when there was one; any
        /// exception is swallowed.
        /// </summary>
        public void ClearPreview()
        {
            try
            {
                if (_tag.Thumbnail != null)
                {
                    _tag.Thumbnail.Dispose();
                    _tag.Thumbnail = null;

                    if (m_doc != null)
                        m_doc.ImagesUpdated();
                }
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Marks the preview dirty when the file was written after the stored ModifiedDate, then
		/// moves ModifiedDate up to that write time so the same change is not reported twice.
		/// Nothing happens without a file name, a stored date and a thumbnail.
		/// </summary>
		private void CheckPreview()
		{
			if (_tag.FileName != null && _tag.ModifiedDate != DateTime.MinValue && _tag.Thumbnail != null && File.GetLastWriteTime(_tag.FileName) > _tag.ModifiedDate)
			{
				// The field is set directly rather than through PreviewDirty, so the notification
				// below is the only one sent.
				m_previewDirty = true;
                _tag.ModifiedDate = File.GetLastWriteTime(_tag.FileName);

				if (m_doc != null)
					m_doc.ImagesUpdated();
			}
		}

		/// <summary>
		/// Fits the thumbnail's size into width by height. With no thumbnail, the full image at
		/// Path is opened just to read its size, which throws if the file cannot be opened.
		/// </summary>
		public Size PreviewSize(int width, int height)
		{
            Size retVal;

            if(_tag.Thumbnail == null)
            {
                using (Image full = Image.FromFile(Path))
                {
                    retVal = PreviewSize(full, width, height);
                }
            }
            else
                return PreviewSize(_tag.Thumbnail, width, height);

            return retVal;
        }

        /// <summary>
        /// Scales by the smaller of the two ratios, so the result fits both limits and keeps the
        /// aspect ratio, with each side at least 1 pixel. For a 10000 by 10 image in a 180 box the
        /// ratio is 0.018, giving 180 by 1. The checked casts throw OverflowException rather than
        /// wrap when a result exceeds int.
        /// </summary>
        private Size PreviewSize(Image image, int width, int height)
        {
            Size iSize = image.Size;

            float widthRatio = ((float)width) / iSize.Width;
            float heightRatio = ((float)height) / iSize.Height;

            float ratio = Math.Min(widthRatio, heightRatio);

            width = checked((int)Math.Max(iSize.Width * ratio, 1));
            height = checked((int)Math.Max(iSize.Height * ratio, 1));

            return new Size(width, height);
        }

		/// <summary>
		/// Resets the dirty flag and discards the thumbnail. PreviewDirty then reads true again,
		/// through the missing thumbnail, until a new one is assigned.
		/// </summary>
		public void PopulatePreview(int width, int height)
		{
			m_previewDirty = false;

			// With no thumbnail this opens the file at Path, so an unreadable file throws here
			// before the document is notified.
			PreviewSize(width, height);

			if (_tag.Thumbnail != null)
			{
				_tag.Thumbnail.Dispose();
				_tag.Thumbnail = null;
			}

			if (m_doc != null)
				m_doc.ImagesUpdated();
		}

		/// <summary>
		/// A shallow copy: the EXIF list, the photo and the large preview are shared with this
		/// entry. The tag is copied and the thumbnail bitmap cloned into the copy. Any failure,
		/// including a null Preview, returns null.
		/// </summary>
		public object Clone()
		{
			try
			{
                ImageEntry newEntry = (ImageEntry)this.MemberwiseClone();

                // The copy gets its own tag, so its thumbnail leaves the original's in place.
                newEntry._tag = (PhotoEntry)_tag.Clone();
                newEntry.Preview = (Bitmap)Preview.Clone();
                // The copy keeps a reference to the same m_photo but reports that no photo was
                // created.
                newEntry.PhotoCreated = false;

				return newEntry;
			}
			catch
			{
				return null;
			}
		}

        #region EXIF Info
        /// <summary>
        /// Reads the first byte of the raw Flash value. Only 0, 1, 5 and 7 get text; any other
        /// value, or a missing or empty property, gives an empty string.
        /// </summary>
        public string FlashMode
        {
            get
            {
                string flashModeString = "";

                EXIFPropertyItem modeItem = ItemForEXIFCode(KnownEXIFIDCodes.Flash);

                if (modeItem != null)
                {
                    try
                    {
                        switch (modeItem.Value[0])
                        {
                            case 0:
                                flashModeString = "No Flash";
                                break;

                            case 1:
                                flashModeString = "Flash";
                                break;

                            case 5:
                                flashModeString = "Flash Fired, No Strobe Return";
                                break;

                            case 7:
                                flashModeString = "Flash With Strobe Return";
                                break;

                            default:
                                flashModeString = "";
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                return flashModeString;
            }
        }

        public string FocalLength
        {
            get
            {
                string focalLengthString = "";

                EXIFPropertyItem focusItem = ItemForEXIFCode(KnownEXIFIDCodes.FocalLength);
                if (focusItem != null)
                {
                    try
                    {
                        EXIFRational value = focusItem.ParsedRational;

                        // Divides the rational and rounds to whole millimetres: 50/1 gives "50 mm"
                        // and 473/10 gives "47 mm".
                        focalLengthString = String.Format("{0:N0} mm", value.Numerator * 1.0 / value.Denominator);
                    }
                    catch
                    {
                    }
                }

                return focalLengthString;
            }
        }

        public string ExposureTime
        {
            get
            {
                string exposureString = "";

                EXIFPropertyItem expoItem = ItemForEXIFCode(KnownEXIFIDCodes.ExposureTime);
                if (expoItem != null)
                {
                    try
                    {
                        EXIFRational value = expoItem.ParsedRational;

                        // The fraction is shown as stored, not reduced: 1/125 gives "1/125 s" and
                        // 10/1250 gives "10/1250 s".
                        exposureString = String.Format("{0}/{1} s", value.Numerator, value.Denominator);
                    }
                    catch
                    {
                    }
                }

                return exposureString;
            }
        }

        public string Aperture
        {
            get
            {
                string fStopString = "";
                EXIFPropertyItem apeItem = ItemForEXIFCode(KnownEXIFIDCodes.ApertureValue);

                if (apeItem != null)
                {
                    try
                    {
                        EXIFRational value = apeItem.ParsedRational;

                        // Treats the rational as an APEX aperture value and converts it as the
                        // square root of 2 raised to that power: 4/1 gives "4.0", and 5/1 gives
                        // about 5.66, shown as "5.7".
                        double fstop = Math.Pow(Math.Sqrt(2), value.Numerator * 1.0 / value.Denominator);

                        fStopString = String.Format("{0:F1}", fstop);
                    }
                    catch
                    {
                    }
                }

                return fStopString;
            }
        }

        public string Model
        {
            get
            {
                return(this.parseEXIFString(KnownEXIFIDCodes.Model));
            }
        }

        public string Manufacturer
        {
            get
            {
                return(this.parseEXIFString(KnownEXIFIDCodes.Manufacturer));
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return(this.parseEXIFString(KnownEXIFIDCodes.Software));
            }
        }

        public string HorizontalResolution
        {
            get
            {
                return(this.parseResolution(KnownEXIFIDCodes.XResolution));
            }

        }

        public string VerticalResolution
        {
            get
            {
                return(this.parseResolution(KnownEXIFIDCodes.YResolution));
            }

        }

        public string DatePictureTaken
        {
            get
            {
                return(this.parseEXIFDateTime(KnownEXIFIDCodes.DateTimeOriginal));
            }
        }

        /// <summary>
        /// The same property as DatePictureTaken, but as a DateTime that is DateTime.MinValue when
        /// absent or unparsable; the file constructors compare it with PictureModifiedDate.
        /// </summary>
        public DateTime PictureTakenDate
        {
            get
            {
                return(this.originalEXIFDateTime(KnownEXIFIDCodes.DateTimeOriginal));
            }
        }

        public DateTime PictureModifiedDate
        {
            get
            {
                return(this.originalEXIFDateTime(KnownEXIFIDCodes.DateTime));
            }
        }


        public string ModifiedPictureDate
        {
            get
            {
                return(this.parseEXIFDateTime(KnownEXIFIDCodes.DateTime));
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue for a missing property or one whose ParsedDate throws.
        /// </summary>
        private DateTime originalEXIFDateTime(KnownEXIFIDCodes dateItem)
        {
            DateTime resultDate = DateTime.MinValue;

            EXIFPropertyItem dateInfo = ItemForEXIFCode(dateItem);
			if (dateInfo != null)
			{
				try
				{
					resultDate = dateInfo.ParsedDate;
				}
				catch
				{
				}
			}

            return(resultDate);
        }

        private string parseEXIFDateTime(KnownEXIFIDCodes dateItem)
        {
            string resultDate = "";

            EXIFPropertyItem dateInfo = ItemForEXIFCode(dateItem);

            if (dateInfo != null)
            {
                try
                {
                    DateTime value = dateInfo.ParsedDate;

                    // Short date then long time, both in the current culture's format; empty text
                    // when the property is missing or unparsable.
                    resultDate = String.Format("{0:d} {1:T}", value, value);
                }
                catch
                {
                }
            }

            return(resultDate);

        }

        /// <summary>
        /// Empty text when the property is missing or ParsedString throws.
        /// </summary>
        private string parseEXIFString(KnownEXIFIDCodes stringItem)
        {
            string resultValue = "";

            EXIFPropertyItem stringInfo = ItemForEXIFCode(stringItem);

            if (stringInfo != null)
            {
                try
                {
                    resultValue = stringInfo.ParsedString;
                }
                catch
                {
                }
            }

            return(resultValue);

        }

        /// <summary>
        /// Needs both the unit and the count property; if either is missing the result is empty
        /// text. The count is divided out and rounded, then the unit's first byte picks the suffix,
        /// with dpi for anything but 3: 300/1 with unit 2 gives "300 dpi", and with unit 3 gives
        /// "300 dpcm".
        /// </summary>
        private string parseResolution(KnownEXIFIDCodes resolutionAxis)
        {
            string resolutionString = "";

            EXIFPropertyItem resUnitInfo = ItemForEXIFCode(KnownEXIFIDCodes.ResolutionUnit);
            EXIFPropertyItem resCountInfo = ItemForEXIFCode(resolutionAxis);

            if(resUnitInfo != null && resCountInfo != null)
            {
                try
                {
                    EXIFRational value = resCountInfo.ParsedRational;

                    double resolutionValue = value.Numerator * 1.0 / value.Denominator;

                    resolutionString = String.Format("{0:N0}", resolutionValue);

                    switch (resUnitInfo.Value[0])
                    {
                        case 2:		// inches
                            resolutionString += " dpi";
                            break;

                        case 3:		// centimeters
                            resolutionString += " dpcm";
                            break;

                        default:
                            resolutionString += " dpi";
                            break;
                    }
                }
                catch
                {
                }
            }

            return(resolutionString);

        }

        #endregion EXIF Info


        /// <summary>
        /// Linear search returning the first item with the code, or null when none matches, so each
        /// lookup costs one pass over the list.
        /// </summary>
        public EXIFPropertyItem ItemForEXIFCode(KnownEXIFIDCodes code)
        {
            EXIFPropertyItem theItem = null;

            foreach(EXIFPropertyItem eItem in this.InnerList)
            {
                if(eItem.EXIFCode == code)
                {
                    theItem = eItem;

                    break;
                }
            }

            return(theItem);
        }

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException from the underlying
        /// ArrayList.
        /// </summary>
        public EXIFPropertyItem this[int index]
        {
            get{ return((EXIFPropertyItem) this.InnerList[index]); }
        }

        public PixelFormat PixelFormat
        {
            get { return (this.pixelFormat); }
        }

        #region IComparable
        public SortedBy SortedBy
        {
            get { return _comparing; }

            set { _comparing = value; }
        }

        public bool SortAscending
        {
            get { return bAscending; }

            set { bAscending = value; }
        }

        /// <summary>
        /// Orders by this entry's SortedBy and SortAscending and ignores the other entry's
        /// settings, so a consistent sort needs the same settings on every entry. A non-ImageEntry
        /// argument throws InvalidCastException, and null throws when its Tag is read.
        /// </summary>
        public int CompareTo(object o)
        {
            ImageEntry other = (ImageEntry)o;

            int retVal=0;
            switch (_comparing)
            {
                case SortedBy.Filename:
                    // Descending order swaps the operands instead of negating the result.
                    if (bAscending)
                        retVal = String.Compare(this.Tag.Name, other.Tag.Name);
                    else
                        retVal = String.Compare(other.Tag.Name, this.Tag.Name);
                    break;
                case SortedBy.Filedate:
                    if (bAscending)
                        retVal = DateTime.Compare(this.Tag.FileDate, other.Tag.FileDate);
                    else
                        retVal = DateTime.Compare(other.Tag.FileDate, this.Tag.FileDate);
                    break;
                case SortedBy.Filesize:
                    // Sizes are in KiB. With ascending order, 120.5 against 80 gives 1; with
                    // descending order it gives -1. Equal sizes give 0 either way.
                    if (this.Tag.FileSize > other.Tag.FileSize)
                    {
                        if (bAscending)
                            retVal = 1;
                        else
                            retVal = -1;
                    }
                    else if (this.Tag.FileSize < other.Tag.FileSize)
                    {
                        if (bAscending)
                            retVal = -1;
                        else
                            retVal = 1;
                    }
                    else
                        retVal = 0;
                    break;
                case SortedBy.Rating:
                    if (this.Tag.Rating > other.Tag.Rating)
                    {
                        if (bAscending)
                            retVal = 1;
                        else
                            retVal = -1;
                    }
                    else if (this.Tag.Rating < other.Tag.Rating)
                    {
                        if (bAscending)
                            retVal = -1;
                        else
                            retVal = 1;
                    }
                    else
                        retVal = 0;

                    break;
                default:
                    break;

            }
            return retVal;
        }
        #endregion
	}
}
