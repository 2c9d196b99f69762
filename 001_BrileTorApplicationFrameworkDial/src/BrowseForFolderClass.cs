using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BrileTor.ApplicationFramework.DialogBoxes {
  /// <summary>
  /// Derives from FolderNameEditor only to reach its nested FolderBrowser class.
  /// </summary>
  public class BrowseForFolderClass : FolderNameEditor {

    private System.Windows.Forms.Design.FolderNameEditor.FolderBrowser myFolderBrowser;

    public string BrowseForFolder( string title ) {
      myFolderBrowser = new FolderBrowser();
      myFolderBrowser.Description = title;
      myFolderBrowser.ShowDialog();

      string directoryPath = myFolderBrowser.DirectoryPath;

      // An empty path is returned as is, so callers get an empty string when nothing was chosen.
      if ( directoryPath.Length > 0 ) {
        // Appends a trailing separator only when missing, so "C:\Data" becomes "C:\Data\" while a
        // drive root like "C:\" stays unchanged.
        if ( directoryPath.Substring( directoryPath.Length - 1, 1 ) != System.IO.Path.DirectorySeparatorChar.ToString() ) {
          directoryPath += System.IO.Path.DirectorySeparatorChar;
        }
      }

      return directoryPath;
    }

  } // public class BrowseForFolderClass : FolderNameEditor 

} // namespace BrileTor.ApplicationFramework.DialogBoxes 
