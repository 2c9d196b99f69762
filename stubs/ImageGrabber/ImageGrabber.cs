// Stand-in for the video frame grabber that ImageEntry uses for movies. The original decoded the
// movie through the platform's video codecs, which are not to be had here; this replacement
// hands the file to ffmpeg (Debian's package) and reads back the movie's first frame.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace BrileTor.PhotoDocument
{
	/// <summary>
	/// The first frame of a movie file, as a bitmap.
	/// </summary>
	public class ImageGrabber : IDisposable
	{
		private Bitmap m_image;

		/// <exception cref="InvalidOperationException">If ffmpeg gives no frame for the file.</exception>
		public ImageGrabber(string file)
		{
			ProcessStartInfo info = new ProcessStartInfo("ffmpeg",
				"-v error -i \"" + file + "\" -frames:v 1 -f image2pipe -vcodec png -");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;

			using (Process ffmpeg = Process.Start(info))
			{
				MemoryStream frame = new MemoryStream();
				string errors = null;
				ffmpeg.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) { errors += e.Data; };
				ffmpeg.BeginErrorReadLine();
				ffmpeg.StandardOutput.BaseStream.CopyTo(frame);
				ffmpeg.WaitForExit();

				if (ffmpeg.ExitCode != 0 || frame.Length == 0)
					throw new InvalidOperationException("No frame could be read from '" + file + "': " + errors);

				frame.Position = 0;
				m_image = new Bitmap(frame);
			}
		}

		public Image Image
		{
			get { return m_image; }
		}

		public void Dispose()
		{
			if (m_image != null)
				m_image.Dispose();
		}
	}
}
