using System;
using System.Drawing;
using System.IO;

namespace BrileTor.SystemFramework
{
	/// <summary>
	/// Helpers shared by the photo browser: media types, file names, and the text and drawing of
	/// the values it shows.
	/// </summary>
	public sealed class Utils
	{
		/// <summary>
		/// Extensions, upper case with a leading period, of each media type the browser searches
		/// for.
		/// </summary>
		private static readonly string[] photoExtensions = {
			".BMP", ".JPG", ".JPEG", ".PNG", ".GIF", ".TIFF", ".TIF", ".EXIF", ".EMF", ".WMF", ".ICO",
			".PCD", ".PSD", ".CUT", ".IFF", ".LBM", ".KOA", ".MNG", ".PBM", ".PCX", ".PGM", ".RAS",
			".TGA", ".WBMP", ".XBM", ".XPM" };
		private static readonly string[] videoExtensions = {
			".AVI", ".QT", ".MOV", ".MPG", ".MPEG", ".M1V" };
		private static readonly string[] audioExtensions = {
			".WAV", ".MPA", ".MP2", ".MP3", ".AU", ".AIF", ".AIFF", ".SND", ".MID", ".MIDI", ".RMI" };

		private const string LOG_FILE_NAME = "PhotoBrowser.log";
		private const string HELP_FILE_NAME = "PhotoBrowser.chm";

		private Utils()
		{
		}

		/// <summary>
		/// The media type of <em>file</em> by its extension, in any case; None if it is none of
		/// the browser's.
		/// </summary>
		public static MediaType GetMediaType(string file)
		{
			string extension = Path.GetExtension(file).ToUpperInvariant();

			if (Array.IndexOf(photoExtensions, extension) >= 0)
				return MediaType.Photo;
			if (Array.IndexOf(audioExtensions, extension) >= 0)
				return MediaType.Audio;
			if (Array.IndexOf(videoExtensions, extension) >= 0)
				return MediaType.Video;
			return MediaType.None;
		}

		/// <summary>
		/// The log file, beside the program's own files.
		/// </summary>
		public static string GetLogFileFullName()
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LOG_FILE_NAME);
		}

		/// <summary>
		/// The help file, beside the program's own files.
		/// </summary>
		public static string GetHelpNamespace()
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HELP_FILE_NAME);
		}

		public static string ShortDateTime(DateTime dateTime)
		{
			return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
		}

		/// <summary>
		/// The format of a media file, named by its extension: "JPEG" for "a.jpeg".
		/// </summary>
		public static string GetMediaFormat(string fileName)
		{
			return Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant();
		}

		/// <summary>
		/// A size given in kilobytes, as "512 KB" below a megabyte and as "3.5 MB" from there on.
		/// </summary>
		public static string FormatFileSize(float kilobytes)
		{
			if (kilobytes < 1024 && kilobytes > 0)
				return kilobytes.ToString("0") + " KB";
			return (kilobytes / 1024).ToString("0.##") + " MB";
		}

		/// <summary>
		/// Draws <em>bitmap</em> as large as it fits in <em>rect</em>, keeping its aspect,
		/// centred.
		/// </summary>
		public static void DrawBitmap(Graphics graphics, Bitmap bitmap, Rectangle rect)
		{
			if (bitmap == null || rect.Width <= 0 || rect.Height <= 0)
				return;

			float scale = Math.Min((float) rect.Width / bitmap.Width, (float) rect.Height / bitmap.Height);
			int width = Math.Max(1, (int) (bitmap.Width * scale));
			int height = Math.Max(1, (int) (bitmap.Height * scale));
			graphics.DrawImage(bitmap, rect.X + (rect.Width - width) / 2, rect.Y + (rect.Height - height) / 2, width, height);
		}
	}
}
