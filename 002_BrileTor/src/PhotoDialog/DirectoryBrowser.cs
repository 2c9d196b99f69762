using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BrileTor.PhotoDialog
{
	/// <summary>
	/// Searches a folder, and its subfolders when SearchSubdirectory is set, on a thread of its
	/// own for the files whose extension is in a list such as "BMP|JPG|JPEG". It raises Dir for
	/// each folder and Match for each file found, then Completed; Cancelled instead after
	/// CancelAndWait, and Failed if the search fails. Every event is raised on the owner's thread,
	/// in the order of the search.
	/// </summary>
	public class DirectoryBrowser
	{
		public delegate void MatchEvent(string name);

		public event EventHandler Completed;
		public event EventHandler Cancelled;
		public event MatchEvent Match;
		public event MatchEvent Dir;
		public event ThreadExceptionEventHandler Failed;

		private Control m_owner;
		private string m_path;
		private Hashtable m_extensions = new Hashtable();
		private bool m_searchSubdirectory = false;
		private volatile bool m_cancel = false;
		private Thread m_thread;

		/// <summary>
		/// Prepares a search of <em>path</em> for the extensions in <em>extensions</em>,
		/// separated by '|', in any case and without their period.
		/// </summary>
		public DirectoryBrowser(Control owner, string path, string extensions)
		{
			m_owner = owner;
			m_path = path;
			foreach (string extension in extensions.Split('|'))
				m_extensions["." + extension.ToUpperInvariant()] = extension;
		}

		public bool SearchSubdirectory
		{
			get { return m_searchSubdirectory; }
			set { m_searchSubdirectory = value; }
		}

		public void Start()
		{
			m_thread = new Thread(new ThreadStart(Search));
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		/// <summary>
		/// Stops the search and waits for its thread to end.
		/// </summary>
		public void CancelAndWait()
		{
			m_cancel = true;
			if (m_thread != null)
				m_thread.Join();
		}

		private void Search()
		{
			try
			{
				Search(m_path);
				if (m_cancel)
					Raise(Cancelled, new object[] { this, EventArgs.Empty });
				else
					Raise(Completed, new object[] { this, EventArgs.Empty });
			}
			catch (Exception e)
			{
				Raise(Failed, new object[] { this, new ThreadExceptionEventArgs(e) });
			}
		}

		private void Search(string folder)
		{
			Raise(Dir, new object[] { folder });
			foreach (string file in Directory.GetFiles(folder))
			{
				if (m_cancel)
					return;
				if (m_extensions.ContainsKey(Path.GetExtension(file).ToUpperInvariant()))
					Raise(Match, new object[] { file });
			}

			if (!m_searchSubdirectory)
				return;
			foreach (string subfolder in Directory.GetDirectories(folder))
			{
				if (m_cancel)
					return;
				Search(subfolder);
			}
		}

		/// <summary>
		/// Queues the event on the owner's thread, so that the search never waits for it.
		/// </summary>
		private void Raise(Delegate handler, object[] args)
		{
			if (handler != null)
				m_owner.BeginInvoke(handler, args);
		}
	}
}
