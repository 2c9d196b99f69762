// Stand-in for the folder tree control library (Raccoom.Windows.Forms) that the photo browser
// lists its folders with; that library is not to be had here. This replacement is a TreeView of
// the real folders: the root shows RootFolder and the file-system roots, a node's subfolders are
// filled when it opens, and Populate selects a folder.
using System;
using System.IO;
using System.Windows.Forms;

namespace Raccoom.Windows.Forms
{
	public enum CheckboxBehaviorMode
	{
		None
	}

	/// <summary>
	/// A tree node standing for a folder.
	/// </summary>
	public class TreeNodePath : TreeNode
	{
		private string m_path;

		public TreeNodePath(string text, string path) : base(text)
		{
			m_path = path;
		}

		/// <summary>
		/// The folder's full path.
		/// </summary>
		public string Path
		{
			get { return m_path; }
		}
	}

	/// <summary>
	/// Gives a folder node its subfolders.
	/// </summary>
	public class TreeViewFolderBrowserDataProvider
	{
		/// <summary>
		/// Fills <em>node</em> with its subfolders, each with a placeholder child when it has
		/// subfolders of its own, so that it can be opened.
		/// </summary>
		public virtual void FillSubfolders(TreeNodePath node)
		{
			node.Nodes.Clear();
			string[] folders;
			try
			{
				folders = Directory.GetDirectories(node.Path);
			}
			catch (Exception)
			{
				return;
			}
			Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
			foreach (string folder in folders)
				node.Nodes.Add(CreateNode(System.IO.Path.GetFileName(folder), folder));
		}

		public TreeNodePath CreateNode(string text, string path)
		{
			TreeNodePath node = new TreeNodePath(text, path);
			node.Nodes.Add(new TreeNode());
			return node;
		}
	}

	/// <summary>
	/// A tree of the file system's folders.
	/// </summary>
	public class TreeViewFolderBrowser : TreeView
	{
		private CheckboxBehaviorMode m_checkboxBehaviorMode = CheckboxBehaviorMode.None;
		private TreeViewFolderBrowserDataProvider m_dataSource;
		private Environment.SpecialFolder m_rootFolder = Environment.SpecialFolder.Desktop;

		public TreeViewFolderBrowser()
		{
		}

		public CheckboxBehaviorMode CheckboxBehaviorMode
		{
			get { return m_checkboxBehaviorMode; }
			set { m_checkboxBehaviorMode = value; }
		}

		public TreeViewFolderBrowserDataProvider DataSource
		{
			get { return m_dataSource; }
			set { m_dataSource = value; }
		}

		/// <summary>
		/// The folder shown first, above the file-system roots.
		/// </summary>
		public Environment.SpecialFolder RootFolder
		{
			get { return m_rootFolder; }
			set { m_rootFolder = value; }
		}

		/// <summary>
		/// Fills the tree's roots, then opens the nodes down to <em>folder</em> and selects it.
		/// </summary>
		public void Populate(Environment.SpecialFolder folder)
		{
			if (m_dataSource == null)
				return;

			BeginUpdate();
			Nodes.Clear();
			string root = Environment.GetFolderPath(m_rootFolder);
			if (Directory.Exists(root))
				Nodes.Add(m_dataSource.CreateNode(Path.GetFileName(root.TrimEnd(Path.DirectorySeparatorChar)), root));
			foreach (string drive in Directory.GetLogicalDrives())
				Nodes.Add(m_dataSource.CreateNode(drive, drive));
			EndUpdate();

			string target = Environment.GetFolderPath(folder);
			TreeNodeCollection nodes = Nodes;
			TreeNodePath found = null;
			while (nodes != null)
			{
				TreeNodePath next = null;
				foreach (TreeNode node in nodes)
				{
					TreeNodePath pathNode = node as TreeNodePath;
					if (pathNode != null && IsWithin(target, pathNode.Path))
					{
						next = pathNode;
						break;
					}
				}
				if (next == null)
					break;
				found = next;
				if (string.Equals(next.Path.TrimEnd(Path.DirectorySeparatorChar), target.TrimEnd(Path.DirectorySeparatorChar)))
					break;
				next.Expand();
				nodes = next.Nodes;
			}
			if (found != null)
				SelectedNode = found;
		}

		private static bool IsWithin(string path, string folder)
		{
			folder = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return (path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(folder);
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			TreeNodePath node = e.Node as TreeNodePath;
			if (node != null && m_dataSource != null)
				m_dataSource.FillSubfolders(node);
			base.OnBeforeExpand(e);
		}
	}
}
