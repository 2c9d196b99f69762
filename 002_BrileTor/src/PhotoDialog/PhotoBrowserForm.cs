/*
 * Hosts a two-pane photo browser window: a folder tree and property list on the left, and a
 * thumbnail or single-photo view with status-bar buttons on the right. Clicking Load hands the
 * chosen directory and an extension list to a DirectoryBrowser, whose Match events collect file
 * paths into fileNames. When the scan completes, is cancelled or fails, the form resets its search
 * controls and passes those paths and the shared PhotoAlbumDocument to a DocumentManager, while
 * the progress overrides near the end of the class drive the bar and, in DoEnd, sort the album and
 * update the totals. Menus and buttons change view size, sort order, property filter and rotation,
 * acting on the displayed photo in photo mode or on the thumbnail selection otherwise.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using Raccoom.Windows.Forms;
using System.Runtime.InteropServices; //Calling Win32 API

using BrileTor.ApplicationFramework;
using BrileTor.ApplicationFramework.Documents;
using BrileTor.PhotoDocument;
using BrileTor.SystemFramework;
using BrileTor.SystemFramework.Logging;



namespace BrileTor.PhotoDialog
{
	/// <summary>
	/// Summary description for PhotoBrowserForm.
	/// </summary>
	public class PhotoBrowserForm : BrileTor.ApplicationFramework.ProgressForm
	{	private System.Windows.Forms.Panel panelLeft;
        private System.Windows.Forms.StatusBar statusBarLeft;
        private BrileTor.ExtendedSplitter.CollapsibleSplitter collapsibleSplitterVertical;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.StatusBar statusBarRight;
        private System.Windows.Forms.Panel panelLeftTop;
        private System.Windows.Forms.Splitter splitterLeftTop;
        private System.Windows.Forms.Panel panelLeftBottom;
        private TreeViewFolderBrowser folderTreeView;
        private System.Windows.Forms.ListView listViewProperty;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.StatusBarPanel statusBarPanelButton;
        private System.Windows.Forms.StatusBarPanel statusBarPanelSpring;
        private System.Windows.Forms.ImageList imageListIcons;
        private BrileTor.ExtendedInterface.XPButton xpButtonProperty;
        private System.ComponentModel.IContainer components;

		#region Private Variables 
		private System.Windows.Forms.ContextMenu contextMenuProp;
        private System.Windows.Forms.MenuItem menuItemPropertyAll;
        private System.Windows.Forms.MenuItem menuItemPropertyEXIF;
        private System.Windows.Forms.MenuItem menuItemPropertyFile;
        private System.Windows.Forms.MenuItem menuItemViewSmall;
        private System.Windows.Forms.MenuItem menuItemViewMedium;
        private System.Windows.Forms.MenuItem menuItemViewLarge;
        private System.Windows.Forms.MenuItem menuItemViewMaximum;
        private System.Windows.Forms.ContextMenu contextMenuViewSize;
        private System.Windows.Forms.ContextMenu contextMenuSortBy;
        private System.Windows.Forms.MenuItem menuItemSortByFilename;
        private System.Windows.Forms.MenuItem menuItemSortByFileDate;
        private System.Windows.Forms.MenuItem menuItemSortByFileSize;
        private BrileTor.ExtendedInterface.XPButton xpButtonSortBy;
        private System.Windows.Forms.StatusBarPanel spContextButton;
        private System.Windows.Forms.StatusBarPanel spSortByButton;
        private System.Windows.Forms.StatusBarPanel spViewSizeButton;
        private System.Windows.Forms.StatusBarPanel spMessage;
        private System.Windows.Forms.StatusBarPanel spRotateButton;
        private System.Windows.Forms.StatusBarPanel spTotalSize;
        private System.Windows.Forms.StatusBarPanel spDeleteButton;
        private BrileTor.ExtendedInterface.XPButton xpButtonContextMenu;
        private BrileTor.ExtendedInterface.XPButton xpButtonDelete;
        private BrileTor.ExtendedInterface.XPButton xpButtonRotate;
        private System.Windows.Forms.Panel panelRightTop;
        private System.Windows.Forms.Splitter splitterRight;
        private System.Windows.Forms.Panel panelRightBottom;
        private BrileTor.PhotoDocument.PhotoAlbumBrowser photoPreview;
        private System.Windows.Forms.Label labelDirectory;
        private System.Windows.Forms.ContextMenu contextMenuBrowser;
        private System.Windows.Forms.MenuItem menuItemBrowserExpandedView;
        private System.Windows.Forms.MenuItem menuItemBrowserSep1;
        private System.Windows.Forms.MenuItem menuItemBrowserSelectAll;
        private System.Windows.Forms.MenuItem menuItemBrowserDeselectAll;
        private System.Windows.Forms.MenuItem menuItemBrowserSep2;
        private System.Windows.Forms.MenuItem menuItemBrowserRename;
        private System.Windows.Forms.MenuItem menuItemBrowserRenameAll;
        private System.Windows.Forms.MenuItem menuItemBrowserDelete;
        private System.Windows.Forms.MenuItem menuItemBrowserSep3;
        private System.Windows.Forms.MenuItem menuItemBrowserRotate;
        private System.Windows.Forms.MenuItem menuItemBrowserSep4;
        private System.Windows.Forms.MenuItem menuItemBrowserSmallThumbnail;
        private System.Windows.Forms.MenuItem menuItemBrowserMediumThumbnail;
        private System.Windows.Forms.MenuItem menuItemBrowserLargeThumbnail;
        private System.Windows.Forms.MenuItem menuItemBrowserPhoto;
        private System.Windows.Forms.MenuItem menuItemBrowserSep5;
        private System.Windows.Forms.MenuItem menuItemBrowserRefresh;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.CheckBox checkBoxSubDirectory;
        private BrileTor.ExtendedInterface.XPButton xpButtonCancel;
        private BrileTor.ExtendedInterface.XPButton xpButtonGetPhotos;
        private System.Windows.Forms.Label labelSearch;
        private System.Windows.Forms.StatusBarPanel spLeftButton;
        private System.Windows.Forms.StatusBarPanel spRightButton;
        private BrileTor.ExtendedInterface.XPButton xpButtonLeft;
        private BrileTor.ExtendedInterface.XPButton xpButtonRight;
        private System.Windows.Forms.MenuItem menuItemBrowserSep6;
        private System.Windows.Forms.MenuItem menuItemBrowserExit;
        private System.Windows.Forms.MenuItem menuItemBrowserAddPhotos;
        private System.Windows.Forms.MenuItem menuItemBrowserSep7;
        private System.Windows.Forms.ToolTip toolTips;
        private HelpProvider helpProvider;
        private System.Windows.Forms.MenuItem menuItemBrowserHelp;
        private System.Windows.Forms.MenuItem menuItemSetaswallpaper;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItemShowFullScreen;
        private BrileTor.ExtendedInterface.XPButton xpButtonViewSize;

        /// <summary>
        /// Action code and flag passed to SystemParametersInfo by SetWallPaper; the flag asks
        /// Windows to broadcast the setting change to other windows.
        /// </summary>
        public const int SPI_SETDESKWALLPAPER = 20;
        public const int SPIF_SENDCHANGE = 0x2;

		/// <summary>
		/// Win32 import called by SetWallPaper, which passes the path of the saved bitmap as
		/// lpvParam and returns the int result unchanged to its caller.
		/// </summary>
		[DllImport("user32.dll", EntryPoint="SystemParametersInfo", CharSet=CharSet.Auto)]
		public static extern int SystemParametersInfo (int uAction , int uParam , string lpvParam , int fuWinIni);
		/// <summary>
		/// Paths reported by the directory search, in match order. StartSearching empties it,
		/// Search_Result appends to it, and GenerateThumbnails hands this same list to the base
		/// form as ObjectList.
		/// </summary>
		ArrayList fileNames = new ArrayList(); 
        
		/// <summary>
		/// Preview sizes for small, medium, large and single-photo modes. ViewLargest also marks
		/// photo mode: GetSelectedPhotoEntry and GetSelectedItem compare PreviewSize with it to
		/// choose CurrentIndex over the selection.
		/// </summary>
		const int ViewSmall		= 60; 
		const int ViewMedium	= 75;
		const int ViewLarge		= 150;
		const int ViewLargest	= 180;
        private enum ContextOwner
		{
			None,
			PropertyButton
		}
		
		/// <summary>
		/// Filter for ViewReport: All shows file rows and property rows, File only the file rows,
		/// EXIF only the rows from GetProperty. The field starts at All, which matches the menu
		/// item checked in the constructor.
		/// </summary>
		private enum PropertyMode
		{
			All,
			EXIF,
			File
		}
		private PropertyMode	_propertyMode;	
		/// <summary>
		/// Album shared by the view, the sort handlers and the thumbnail run; the constructor makes
		/// photoPreview.Album point to this same object.
		/// </summary>
		private PhotoAlbumDocument photoDoc;
		/// <summary>
		/// Pipe-separated list of file extensions, built in the constructor and passed to each new
		/// DirectoryBrowser as its match pattern.
		/// </summary>
		private string m_RegExp;
		/// <summary>
		/// The scan in progress, or null when none; ResetCtls clears it when a search ends, and
		/// buttonCancel_Click checks it before cancelling.
		/// </summary>
		private DirectoryBrowser m_DirBrowser;
		/// <summary>
		/// Sort key reapplied by DoEnd after every thumbnail run, so freshly loaded photos follow
		/// the last menu choice.
		/// </summary>
		private SortedBy _sortedBy;
		private PhotoEntry[] _photoEntries;


		/// <summary>
		/// File logger for this form; opened in the constructor and closed in
		/// PhotoBrowserForm_Closed.
		/// </summary>
		private Logger	fileLogger;
		#endregion

		/// <summary>
		/// Created on the first thumbnail run with this form as its owner, reused for later runs,
		/// and disposed when the form closes.
		/// </summary>
		DocumentManager _docManager;

		/// <summary>
		/// Order matters: InitializeComponent must run first because every later step uses the
		/// designer-created controls, and ResizeControls needs the status-bar buttons already
		/// reparented so its (x, 0) positions are relative to the status bars.
		/// </summary>
		public PhotoBrowserForm()
		{
			InitializeComponent();
            //
            // Setting up debug trace
            //
            fileLogger = Logger.CreateFileLogger (Utils.GetLogFileFullName(),"{ts}{z}  [{ln:1w}]  {msg} \r");
            fileLogger.IsBufferingEnabled = true;
            fileLogger.BufferSize = 1000;
            fileLogger.Level = Level.Exception;
            fileLogger.Open();
			//
			// Help Setting
			//
            helpProvider.HelpNamespace = Utils.GetHelpNamespace();

			// The album is created once and kept for the form's lifetime; later searches empty and
			// refill it through ClearOldPhotos instead of replacing it.
			if(photoPreview != null)
			{
				photoDoc = new PhotoAlbumDocument();
				photoPreview.Album = photoDoc;
				photoPreview.UsePreview = false;
			}
			
			folderTreeView.DataSource = new TreeViewFolderBrowserDataProvider();
			folderTreeView.RootFolder = System.Environment.SpecialFolder.DesktopDirectory;
			folderTreeView.Populate(System.Environment.SpecialFolder.ApplicationData);

			// The designer places these buttons on panelRight and panelLeft; moving them onto the
			// status bars lets ResizeControls lay each one over its matching empty panel at y = 0.
			xpButtonContextMenu.Parent	= statusBarRight;
			xpButtonSortBy.Parent		= statusBarRight;
			xpButtonViewSize.Parent		= statusBarRight;
			xpButtonDelete.Parent		= statusBarRight;
			xpButtonRotate.Parent		= statusBarRight;

            xpButtonLeft.Parent			= statusBarRight;
            xpButtonRight.Parent		= statusBarRight;
			
			xpButtonProperty.Parent		= statusBarLeft;

			// Initial menu checks, button captions and fields must agree: all properties, sort by
			// filename and small thumbnails.
			menuItemPropertyAll.Checked	= true;

			menuItemSortByFilename.Checked	= true;
			_sortedBy = SortedBy.Filename;

			menuItemBrowserSmallThumbnail.Checked	= true;
			menuItemViewSmall.Checked		= true;
			// Set directly to 60, bypassing ContextMenuViewHandler and replacing the designer
			// value of 75.
			photoPreview.PreviewSize		= ViewSmall;

            // The previous and next buttons are shown only in photo mode, which
            // ContextMenuViewHandler turns on.
            xpButtonLeft.Visible  = false;
            xpButtonRight.Visible = false;

            ResizeControls();
			StringBuilder s = new StringBuilder();
			s.Append("BMP|JPG|JPEG|PNG|GIF|TIFF|TIF|EXIF|EMF|WMF|ICO");
			//breaking the string into two to make this string shorter than 256.
			s.Append("|PCD|PSD|CUT|IFF|LBM|KOA|MNG|PBM|PCX|PGM|RAS|TGA|WBMP|XBM|XPM|ALBUM");
            s.Append("|AVI|QT|MOV|MPG|MPEG|M1V");
            s.Append("|WAV|MPA|MP2|MP3|AU|AIF|AIFF|SND");
            s.Append("|MID|MIDI|RMI");
			m_RegExp = s.ToString();

			// One button serves as both Help and Cancel: image 7 with text Help when idle, image 3
			// with text Cancel while searching. buttonCancel_Click picks its action from
			// ImageIndex, so text and index must change together.
			xpButtonCancel.Text = "Help";            
			xpButtonCancel.ImageIndex = 7;
			progressBar.Visible  = false;
			labelSearch.Visible = false;

			columnHeader1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PhotoBrowserForm));
            this.panelLeft = new System.Windows.Forms.Panel();
            this.panelLeftBottom = new System.Windows.Forms.Panel();
            this.listViewProperty = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.splitterLeftTop = new System.Windows.Forms.Splitter();
            this.panelLeftTop = new System.Windows.Forms.Panel();
            this.folderTreeView = new Raccoom.Windows.Forms.TreeViewFolderBrowser();
            this.statusBarLeft = new System.Windows.Forms.StatusBar();
            this.statusBarPanelButton = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanelSpring = new System.Windows.Forms.StatusBarPanel();
            this.xpButtonProperty = new BrileTor.ExtendedInterface.XPButton();
            this.contextMenuProp = new System.Windows.Forms.ContextMenu();
            this.menuItemPropertyAll = new System.Windows.Forms.MenuItem();
            this.menuItemPropertyEXIF = new System.Windows.Forms.MenuItem();
            this.menuItemPropertyFile = new System.Windows.Forms.MenuItem();
            this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
            this.collapsibleSplitterVertical = new BrileTor.ExtendedSplitter.CollapsibleSplitter();
            this.panelRight = new System.Windows.Forms.Panel();
            this.panelRightBottom = new System.Windows.Forms.Panel();
            this.photoPreview = new BrileTor.PhotoDocument.PhotoAlbumBrowser();
            this.contextMenuBrowser = new System.Windows.Forms.ContextMenu();
            this.menuItemBrowserExpandedView = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep1 = new System.Windows.Forms.MenuItem();
            this.menuItemSetaswallpaper = new System.Windows.Forms.MenuItem();
            this.menuItemShowFullScreen = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSelectAll = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserDeselectAll = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep2 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserRename = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserRenameAll = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserDelete = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep3 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserRotate = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep4 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSmallThumbnail = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserMediumThumbnail = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserLargeThumbnail = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserPhoto = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep5 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserRefresh = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep6 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserHelp = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserAddPhotos = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserSep7 = new System.Windows.Forms.MenuItem();
            this.menuItemBrowserExit = new System.Windows.Forms.MenuItem();
            this.xpButtonLeft = new BrileTor.ExtendedInterface.XPButton();
            this.xpButtonRight = new BrileTor.ExtendedInterface.XPButton();
            this.splitterRight = new System.Windows.Forms.Splitter();
            this.panelRightTop = new System.Windows.Forms.Panel();
            this.labelSearch = new System.Windows.Forms.Label();
            this.xpButtonGetPhotos = new BrileTor.ExtendedInterface.XPButton();
            this.xpButtonCancel = new BrileTor.ExtendedInterface.XPButton();
            this.checkBoxSubDirectory = new System.Windows.Forms.CheckBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.labelDirectory = new System.Windows.Forms.Label();
            this.xpButtonRotate = new BrileTor.ExtendedInterface.XPButton();
            this.xpButtonDelete = new BrileTor.ExtendedInterface.XPButton();
            this.xpButtonContextMenu = new BrileTor.ExtendedInterface.XPButton();
            this.xpButtonSortBy = new BrileTor.ExtendedInterface.XPButton();
            this.contextMenuSortBy = new System.Windows.Forms.ContextMenu();
            this.menuItemSortByFilename = new System.Windows.Forms.MenuItem();
            this.menuItemSortByFileSize = new System.Windows.Forms.MenuItem();
            this.menuItemSortByFileDate = new System.Windows.Forms.MenuItem();
            this.xpButtonViewSize = new BrileTor.ExtendedInterface.XPButton();
            this.contextMenuViewSize = new System.Windows.Forms.ContextMenu();
            this.menuItemViewSmall = new System.Windows.Forms.MenuItem();
            this.menuItemViewMedium = new System.Windows.Forms.MenuItem();
            this.menuItemViewLarge = new System.Windows.Forms.MenuItem();
            this.menuItemViewMaximum = new System.Windows.Forms.MenuItem();
            this.statusBarRight = new System.Windows.Forms.StatusBar();
            this.spContextButton = new System.Windows.Forms.StatusBarPanel();
            this.spSortByButton = new System.Windows.Forms.StatusBarPanel();
            this.spViewSizeButton = new System.Windows.Forms.StatusBarPanel();
            this.spMessage = new System.Windows.Forms.StatusBarPanel();
            this.spTotalSize = new System.Windows.Forms.StatusBarPanel();
            this.spLeftButton = new System.Windows.Forms.StatusBarPanel();
            this.spRightButton = new System.Windows.Forms.StatusBarPanel();
            this.spRotateButton = new System.Windows.Forms.StatusBarPanel();
            this.spDeleteButton = new System.Windows.Forms.StatusBarPanel();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.panelLeft.SuspendLayout();
            this.panelLeftBottom.SuspendLayout();
            this.panelLeftTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSpring)).BeginInit();
            this.panelRight.SuspendLayout();
            this.panelRightBottom.SuspendLayout();
            this.photoPreview.SuspendLayout();
            this.panelRightTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spContextButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spSortByButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spViewSizeButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spMessage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spTotalSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spLeftButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spRightButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spRotateButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spDeleteButton)).BeginInit();
            this.SuspendLayout();
            // 
            // panelLeft
            // 
            this.panelLeft.Controls.Add(this.panelLeftBottom);
            this.panelLeft.Controls.Add(this.splitterLeftTop);
            this.panelLeft.Controls.Add(this.panelLeftTop);
            this.panelLeft.Controls.Add(this.statusBarLeft);
            this.panelLeft.Controls.Add(this.xpButtonProperty);
            this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelLeft.Location = new System.Drawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(260, 494);
            this.panelLeft.TabIndex = 0;
            // 
            // panelLeftBottom
            // 
            this.panelLeftBottom.Controls.Add(this.listViewProperty);
            this.panelLeftBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelLeftBottom.Location = new System.Drawing.Point(0, 185);
            this.panelLeftBottom.Name = "panelLeftBottom";
            this.panelLeftBottom.Size = new System.Drawing.Size(260, 287);
            this.panelLeftBottom.TabIndex = 3;
            // 
            // listViewProperty
            // 
            this.listViewProperty.AutoArrange = false;
            this.listViewProperty.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewProperty.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewProperty.GridLines = true;
            this.listViewProperty.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewProperty.Location = new System.Drawing.Point(0, 0);
            this.listViewProperty.Name = "listViewProperty";
            this.listViewProperty.Size = new System.Drawing.Size(260, 287);
            this.listViewProperty.TabIndex = 0;
            this.listViewProperty.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Colum";
            this.columnHeader1.Width = 80;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Width = 180;
            // 
            // splitterLeftTop
            // 
            this.splitterLeftTop.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitterLeftTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterLeftTop.Location = new System.Drawing.Point(0, 180);
            this.splitterLeftTop.Name = "splitterLeftTop";
            this.splitterLeftTop.Size = new System.Drawing.Size(260, 5);
            this.splitterLeftTop.TabIndex = 2;
            this.splitterLeftTop.TabStop = false;
            // 
            // panelLeftTop
            // 
            this.panelLeftTop.Controls.Add(this.folderTreeView);
            this.panelLeftTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelLeftTop.Location = new System.Drawing.Point(0, 0);
            this.panelLeftTop.Name = "panelLeftTop";
            this.panelLeftTop.Size = new System.Drawing.Size(260, 180);
            this.panelLeftTop.TabIndex = 1;
            // 
            // folderTreeView
            // 
            this.folderTreeView.CheckboxBehaviorMode = Raccoom.Windows.Forms.CheckboxBehaviorMode.None;
            this.folderTreeView.DataSource = null;
            this.folderTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.folderTreeView.HideSelection = false;
            this.folderTreeView.Location = new System.Drawing.Point(0, 0);
            this.folderTreeView.Name = "folderTreeView";
            this.folderTreeView.Size = new System.Drawing.Size(260, 180);
            this.folderTreeView.TabIndex = 0;
            this.folderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTreeView_AfterSelect);
            // 
            // statusBarLeft
            // 
            this.statusBarLeft.Location = new System.Drawing.Point(0, 472);
            this.statusBarLeft.Name = "statusBarLeft";
            this.statusBarLeft.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelButton,
            this.statusBarPanelSpring});
            this.statusBarLeft.ShowPanels = true;
            this.statusBarLeft.Size = new System.Drawing.Size(260, 22);
            this.statusBarLeft.TabIndex = 0;
            // 
            // statusBarPanelButton
            // 
            this.statusBarPanelButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.statusBarPanelButton.MinWidth = 100;
            // 
            // statusBarPanelSpring
            // 
            this.statusBarPanelSpring.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanelSpring.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.statusBarPanelSpring.Width = 144;
            // 
            // xpButtonProperty
            // 
            this.xpButtonProperty.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonProperty.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonProperty.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonProperty.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonProperty.ContextMenu = this.contextMenuProp;
            this.xpButtonProperty.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.xpButtonProperty.ImageIndex = 0;
            this.xpButtonProperty.ImageList = this.imageListIcons;
            this.xpButtonProperty.Location = new System.Drawing.Point(72, 472);
            this.xpButtonProperty.Name = "xpButtonProperty";
            this.xpButtonProperty.Pressed = false;
            this.xpButtonProperty.Size = new System.Drawing.Size(80, 23);
            this.xpButtonProperty.TabIndex = 0;
            this.xpButtonProperty.Text = "  All";
            this.xpButtonProperty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTips.SetToolTip(this.xpButtonProperty, "Show which photo property");
            this.xpButtonProperty.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonProperty.Click += new System.EventHandler(this.xpButtonProperty_Click);
            // 
            // contextMenuProp
            // 
            this.contextMenuProp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemPropertyAll,
            this.menuItemPropertyEXIF,
            this.menuItemPropertyFile});
            // 
            // menuItemPropertyAll
            // 
            this.menuItemPropertyAll.Index = 0;
            this.menuItemPropertyAll.Text = "All";
            this.menuItemPropertyAll.Click += new System.EventHandler(this.ContextMenuPropHandler);
            // 
            // menuItemPropertyEXIF
            // 
            this.menuItemPropertyEXIF.Index = 1;
            this.menuItemPropertyEXIF.Text = "EXIF";
            this.menuItemPropertyEXIF.Click += new System.EventHandler(this.ContextMenuPropHandler);
            // 
            // menuItemPropertyFile
            // 
            this.menuItemPropertyFile.Index = 2;
            this.menuItemPropertyFile.Text = "File";
            this.menuItemPropertyFile.Click += new System.EventHandler(this.ContextMenuPropHandler);
            // 
            // imageListIcons
            // 
            this.imageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListIcons.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
            this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // collapsibleSplitterVertical
            // 
            this.collapsibleSplitterVertical.AnimationDelay = 20;
            this.collapsibleSplitterVertical.AnimationStep = 20;
            this.collapsibleSplitterVertical.BorderStyle3D = System.Windows.Forms.Border3DStyle.RaisedOuter;
            this.collapsibleSplitterVertical.ControlToHide = this.panelLeft;
            this.collapsibleSplitterVertical.ExpandParentForm = false;
            this.collapsibleSplitterVertical.Location = new System.Drawing.Point(260, 0);
            this.collapsibleSplitterVertical.Name = "collapsibleSplitterVertical";
            this.collapsibleSplitterVertical.TabIndex = 1;
            this.collapsibleSplitterVertical.TabStop = false;
            this.collapsibleSplitterVertical.UseAnimations = false;
            this.collapsibleSplitterVertical.VisualStyle = BrileTor.ExtendedSplitter.VisualStyles.VS2000;
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.panelRightBottom);
            this.panelRight.Controls.Add(this.splitterRight);
            this.panelRight.Controls.Add(this.panelRightTop);
            this.panelRight.Controls.Add(this.xpButtonRotate);
            this.panelRight.Controls.Add(this.xpButtonDelete);
            this.panelRight.Controls.Add(this.xpButtonContextMenu);
            this.panelRight.Controls.Add(this.xpButtonSortBy);
            this.panelRight.Controls.Add(this.xpButtonViewSize);
            this.panelRight.Controls.Add(this.statusBarRight);
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRight.Location = new System.Drawing.Point(268, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(492, 494);
            this.panelRight.TabIndex = 2;
            // 
            // panelRightBottom
            // 
            this.panelRightBottom.Controls.Add(this.photoPreview);
            this.panelRightBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRightBottom.Location = new System.Drawing.Point(0, 67);
            this.panelRightBottom.Name = "panelRightBottom";
            this.panelRightBottom.Size = new System.Drawing.Size(492, 405);
            this.panelRightBottom.TabIndex = 8;
            // 
            // photoPreview
            // 
            this.photoPreview.Album = null;
            this.photoPreview.BackColor = System.Drawing.Color.Silver;
            this.photoPreview.ContextMenu = this.contextMenuBrowser;
            this.photoPreview.ControlPressed = false;
            this.photoPreview.Controls.Add(this.xpButtonLeft);
            this.photoPreview.Controls.Add(this.xpButtonRight);
            this.photoPreview.CurrentIndex = 0;
            this.photoPreview.Cursor = System.Windows.Forms.Cursors.Hand;
            this.photoPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.photoPreview.Document = null;
            this.photoPreview.FitToPage = false;
            this.photoPreview.ForeColor = System.Drawing.SystemColors.ControlText;
            this.photoPreview.Location = new System.Drawing.Point(0, 0);
            this.photoPreview.Name = "photoPreview";
            this.photoPreview.PreviewSize = 75;
            this.photoPreview.ShiftPressed = false;
            this.photoPreview.Size = new System.Drawing.Size(492, 405);
            this.photoPreview.TabIndex = 1;
            this.photoPreview.UsePreview = false;
            this.photoPreview.SelectedImageChanged += new BrileTor.PhotoDocument.ImageChangedHandler(this.photoPreview_SelectedImageChanged);
            // 
            // contextMenuBrowser
            // 
            this.contextMenuBrowser.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemBrowserExpandedView,
            this.menuItemBrowserSep1,
            this.menuItemSetaswallpaper,
            this.menuItemShowFullScreen,
            this.menuItem1,
            this.menuItemBrowserSelectAll,
            this.menuItemBrowserDeselectAll,
            this.menuItemBrowserSep2,
            this.menuItemBrowserRename,
            this.menuItemBrowserRenameAll,
            this.menuItemBrowserDelete,
            this.menuItemBrowserSep3,
            this.menuItemBrowserRotate,
            this.menuItemBrowserSep4,
            this.menuItemBrowserSmallThumbnail,
            this.menuItemBrowserMediumThumbnail,
            this.menuItemBrowserLargeThumbnail,
            this.menuItemBrowserPhoto,
            this.menuItemBrowserSep5,
            this.menuItemBrowserRefresh,
            this.menuItemBrowserSep6,
            this.menuItemBrowserHelp,
            this.menuItemBrowserAddPhotos,
            this.menuItemBrowserSep7,
            this.menuItemBrowserExit});
            this.contextMenuBrowser.Popup += new System.EventHandler(this.contextMenuBrowser_Popup);
            // 
            // menuItemBrowserExpandedView
            // 
            this.menuItemBrowserExpandedView.Index = 0;
            this.menuItemBrowserExpandedView.Text = "Expanded View";
            this.menuItemBrowserExpandedView.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep1
            // 
            this.menuItemBrowserSep1.Index = 1;
            this.menuItemBrowserSep1.Text = "-";
            // 
            // menuItemSetaswallpaper
            // 
            this.menuItemSetaswallpaper.Index = 2;
            this.menuItemSetaswallpaper.Text = "Set as Wallpaper";
            this.menuItemSetaswallpaper.Click += new System.EventHandler(this.menuItemSetaswallpaper_Click);
            // 
            // menuItemShowFullScreen
            // 
            this.menuItemShowFullScreen.Index = 3;
            this.menuItemShowFullScreen.Text = "Full Screen";
            this.menuItemShowFullScreen.Click += new System.EventHandler(this.menuItemShowFullScreen_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 4;
            this.menuItem1.Text = "-";
            // 
            // menuItemBrowserSelectAll
            // 
            this.menuItemBrowserSelectAll.Index = 5;
            this.menuItemBrowserSelectAll.Text = "Select All";
            this.menuItemBrowserSelectAll.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserDeselectAll
            // 
            this.menuItemBrowserDeselectAll.Index = 6;
            this.menuItemBrowserDeselectAll.Text = "Deselect All";
            this.menuItemBrowserDeselectAll.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep2
            // 
            this.menuItemBrowserSep2.Index = 7;
            this.menuItemBrowserSep2.Text = "-";
            // 
            // menuItemBrowserRename
            // 
            this.menuItemBrowserRename.Index = 8;
            this.menuItemBrowserRename.Text = "Rename";
            this.menuItemBrowserRename.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserRenameAll
            // 
            this.menuItemBrowserRenameAll.Index = 9;
            this.menuItemBrowserRenameAll.Text = "Rename All...";
            this.menuItemBrowserRenameAll.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserDelete
            // 
            this.menuItemBrowserDelete.Index = 10;
            this.menuItemBrowserDelete.Text = "Delete";
            this.menuItemBrowserDelete.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep3
            // 
            this.menuItemBrowserSep3.Index = 11;
            this.menuItemBrowserSep3.Text = "-";
            // 
            // menuItemBrowserRotate
            // 
            this.menuItemBrowserRotate.Index = 12;
            this.menuItemBrowserRotate.Text = "Rotate 90 Left";
            this.menuItemBrowserRotate.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep4
            // 
            this.menuItemBrowserSep4.Index = 13;
            this.menuItemBrowserSep4.Text = "-";
            // 
            // menuItemBrowserSmallThumbnail
            // 
            this.menuItemBrowserSmallThumbnail.Index = 14;
            this.menuItemBrowserSmallThumbnail.Text = "Small Thumbnail";
            this.menuItemBrowserSmallThumbnail.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserMediumThumbnail
            // 
            this.menuItemBrowserMediumThumbnail.Index = 15;
            this.menuItemBrowserMediumThumbnail.Text = "Medium Thumbnail";
            this.menuItemBrowserMediumThumbnail.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserLargeThumbnail
            // 
            this.menuItemBrowserLargeThumbnail.Index = 16;
            this.menuItemBrowserLargeThumbnail.Text = "Large Thumbnail";
            this.menuItemBrowserLargeThumbnail.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserPhoto
            // 
            this.menuItemBrowserPhoto.Index = 17;
            this.menuItemBrowserPhoto.Text = "Photo";
            this.menuItemBrowserPhoto.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep5
            // 
            this.menuItemBrowserSep5.Index = 18;
            this.menuItemBrowserSep5.Text = "-";
            // 
            // menuItemBrowserRefresh
            // 
            this.menuItemBrowserRefresh.Index = 19;
            this.menuItemBrowserRefresh.Text = "Refresh";
            this.menuItemBrowserRefresh.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep6
            // 
            this.menuItemBrowserSep6.Index = 20;
            this.menuItemBrowserSep6.Text = "-";
            // 
            // menuItemBrowserHelp
            // 
            this.menuItemBrowserHelp.Index = 21;
            this.menuItemBrowserHelp.Text = "&Help";
            this.menuItemBrowserHelp.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserAddPhotos
            // 
            this.menuItemBrowserAddPhotos.Index = 22;
            this.menuItemBrowserAddPhotos.Text = "&Product Website";
            this.menuItemBrowserAddPhotos.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // menuItemBrowserSep7
            // 
            this.menuItemBrowserSep7.Index = 23;
            this.menuItemBrowserSep7.Text = "-";
            // 
            // menuItemBrowserExit
            // 
            this.menuItemBrowserExit.Index = 24;
            this.menuItemBrowserExit.Text = "E&xit";
            this.menuItemBrowserExit.Click += new System.EventHandler(this.ContextMenuBrowserHandler);
            // 
            // xpButtonLeft
            // 
            this.xpButtonLeft.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonLeft.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonLeft.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonLeft.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonLeft.ImageIndex = 5;
            this.xpButtonLeft.ImageList = this.imageListIcons;
            this.xpButtonLeft.Location = new System.Drawing.Point(264, 336);
            this.xpButtonLeft.Name = "xpButtonLeft";
            this.xpButtonLeft.Pressed = false;
            this.xpButtonLeft.Size = new System.Drawing.Size(24, 23);
            this.xpButtonLeft.TabIndex = 6;
            this.toolTips.SetToolTip(this.xpButtonLeft, "Show previous photo");
            this.xpButtonLeft.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonLeft.Click += new System.EventHandler(this.imageButtonBack_Click);
            // 
            // xpButtonRight
            // 
            this.xpButtonRight.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonRight.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonRight.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonRight.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonRight.ImageIndex = 6;
            this.xpButtonRight.ImageList = this.imageListIcons;
            this.xpButtonRight.Location = new System.Drawing.Point(304, 352);
            this.xpButtonRight.Name = "xpButtonRight";
            this.xpButtonRight.Pressed = false;
            this.xpButtonRight.Size = new System.Drawing.Size(24, 23);
            this.xpButtonRight.TabIndex = 7;
            this.toolTips.SetToolTip(this.xpButtonRight, "Show next photo");
            this.xpButtonRight.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonRight.Click += new System.EventHandler(this.imageButtonForward_Click);
            // 
            // splitterRight
            // 
            this.splitterRight.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterRight.Location = new System.Drawing.Point(0, 64);
            this.splitterRight.Name = "splitterRight";
            this.splitterRight.Size = new System.Drawing.Size(492, 3);
            this.splitterRight.TabIndex = 7;
            this.splitterRight.TabStop = false;
            // 
            // panelRightTop
            // 
            this.panelRightTop.Controls.Add(this.labelSearch);
            this.panelRightTop.Controls.Add(this.xpButtonGetPhotos);
            this.panelRightTop.Controls.Add(this.xpButtonCancel);
            this.panelRightTop.Controls.Add(this.checkBoxSubDirectory);
            this.panelRightTop.Controls.Add(this.progressBar);
            this.panelRightTop.Controls.Add(this.label1);
            this.panelRightTop.Controls.Add(this.labelDirectory);
            this.panelRightTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelRightTop.Location = new System.Drawing.Point(0, 0);
            this.panelRightTop.Name = "panelRightTop";
            this.panelRightTop.Size = new System.Drawing.Size(492, 64);
            this.panelRightTop.TabIndex = 6;
            // 
            // labelSearch
            // 
            this.labelSearch.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelSearch.Location = new System.Drawing.Point(120, 40);
            this.labelSearch.Name = "labelSearch";
            this.labelSearch.Size = new System.Drawing.Size(240, 16);
            this.labelSearch.TabIndex = 6;
            this.labelSearch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // xpButtonGetPhotos
            // 
            this.xpButtonGetPhotos.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonGetPhotos.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonGetPhotos.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonGetPhotos.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonGetPhotos.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.xpButtonGetPhotos.ImageIndex = 4;
            this.xpButtonGetPhotos.ImageList = this.imageListIcons;
            this.xpButtonGetPhotos.Location = new System.Drawing.Point(400, 8);
            this.xpButtonGetPhotos.Name = "xpButtonGetPhotos";
            this.xpButtonGetPhotos.Pressed = false;
            this.xpButtonGetPhotos.Size = new System.Drawing.Size(80, 23);
            this.xpButtonGetPhotos.TabIndex = 5;
            this.xpButtonGetPhotos.Text = "&Load";
            this.toolTips.SetToolTip(this.xpButtonGetPhotos, "Start searching photos");
            this.xpButtonGetPhotos.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonGetPhotos.Click += new System.EventHandler(this.xpButtonGetPhotos_Click);
            // 
            // xpButtonCancel
            // 
            this.xpButtonCancel.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonCancel.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonCancel.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonCancel.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.xpButtonCancel.ImageIndex = 3;
            this.xpButtonCancel.ImageList = this.imageListIcons;
            this.xpButtonCancel.Location = new System.Drawing.Point(400, 32);
            this.xpButtonCancel.Name = "xpButtonCancel";
            this.xpButtonCancel.Pressed = false;
            this.xpButtonCancel.Size = new System.Drawing.Size(80, 23);
            this.xpButtonCancel.TabIndex = 4;
            this.xpButtonCancel.Text = "Cancel";
            this.toolTips.SetToolTip(this.xpButtonCancel, "Cancel searching");
            this.xpButtonCancel.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxSubDirectory
            // 
            this.checkBoxSubDirectory.Checked = true;
            this.checkBoxSubDirectory.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSubDirectory.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxSubDirectory.Location = new System.Drawing.Point(16, 32);
            this.checkBoxSubDirectory.Name = "checkBoxSubDirectory";
            this.checkBoxSubDirectory.Size = new System.Drawing.Size(88, 24);
            this.checkBoxSubDirectory.TabIndex = 3;
            this.checkBoxSubDirectory.Text = "Subdirectory";
            this.toolTips.SetToolTip(this.checkBoxSubDirectory, "Search subdirectory");
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(120, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(312, 12);
            this.progressBar.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Directory:";
            // 
            // labelDirectory
            // 
            this.labelDirectory.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDirectory.Location = new System.Drawing.Point(120, 8);
            this.labelDirectory.Name = "labelDirectory";
            this.labelDirectory.Size = new System.Drawing.Size(304, 23);
            this.labelDirectory.TabIndex = 0;
            // 
            // xpButtonRotate
            // 
            this.xpButtonRotate.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonRotate.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonRotate.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonRotate.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonRotate.ImageIndex = 2;
            this.xpButtonRotate.ImageList = this.imageListIcons;
            this.xpButtonRotate.Location = new System.Drawing.Point(352, 472);
            this.xpButtonRotate.Name = "xpButtonRotate";
            this.xpButtonRotate.Pressed = false;
            this.xpButtonRotate.Size = new System.Drawing.Size(24, 23);
            this.xpButtonRotate.TabIndex = 5;
            this.toolTips.SetToolTip(this.xpButtonRotate, "Rotate");
            this.xpButtonRotate.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonRotate.Click += new System.EventHandler(this.xpButtonRotate_Click);
            // 
            // xpButtonDelete
            // 
            this.xpButtonDelete.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonDelete.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonDelete.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonDelete.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonDelete.ImageIndex = 3;
            this.xpButtonDelete.ImageList = this.imageListIcons;
            this.xpButtonDelete.Location = new System.Drawing.Point(392, 472);
            this.xpButtonDelete.Name = "xpButtonDelete";
            this.xpButtonDelete.Pressed = false;
            this.xpButtonDelete.Size = new System.Drawing.Size(24, 23);
            this.xpButtonDelete.TabIndex = 4;
            this.toolTips.SetToolTip(this.xpButtonDelete, "Remove images from browser");
            this.xpButtonDelete.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonDelete.Click += new System.EventHandler(this.xpButtonDelete_Click);
            // 
            // xpButtonContextMenu
            // 
            this.xpButtonContextMenu.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonContextMenu.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonContextMenu.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonContextMenu.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonContextMenu.ImageIndex = 1;
            this.xpButtonContextMenu.ImageList = this.imageListIcons;
            this.xpButtonContextMenu.Location = new System.Drawing.Point(16, 472);
            this.xpButtonContextMenu.Name = "xpButtonContextMenu";
            this.xpButtonContextMenu.Pressed = false;
            this.xpButtonContextMenu.Size = new System.Drawing.Size(24, 23);
            this.xpButtonContextMenu.TabIndex = 3;
            this.toolTips.SetToolTip(this.xpButtonContextMenu, "Show context menu");
            this.xpButtonContextMenu.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonContextMenu.Click += new System.EventHandler(this.xpButtonContextMenu_Click);
            // 
            // xpButtonSortBy
            // 
            this.xpButtonSortBy.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonSortBy.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonSortBy.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonSortBy.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonSortBy.ContextMenu = this.contextMenuSortBy;
            this.xpButtonSortBy.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.xpButtonSortBy.ImageIndex = 0;
            this.xpButtonSortBy.ImageList = this.imageListIcons;
            this.xpButtonSortBy.Location = new System.Drawing.Point(56, 472);
            this.xpButtonSortBy.Name = "xpButtonSortBy";
            this.xpButtonSortBy.Pressed = false;
            this.xpButtonSortBy.Size = new System.Drawing.Size(88, 23);
            this.xpButtonSortBy.TabIndex = 2;
            this.xpButtonSortBy.Text = "  Filename";
            this.xpButtonSortBy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTips.SetToolTip(this.xpButtonSortBy, "Choose sort criteria");
            this.xpButtonSortBy.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonSortBy.Click += new System.EventHandler(this.xpButtonSortBy_Click);
            // 
            // contextMenuSortBy
            // 
            this.contextMenuSortBy.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSortByFilename,
            this.menuItemSortByFileSize,
            this.menuItemSortByFileDate});
            // 
            // menuItemSortByFilename
            // 
            this.menuItemSortByFilename.Index = 0;
            this.menuItemSortByFilename.Text = "Filename";
            this.menuItemSortByFilename.Click += new System.EventHandler(this.ContextMenuSortedByHandler);
            // 
            // menuItemSortByFileSize
            // 
            this.menuItemSortByFileSize.Index = 1;
            this.menuItemSortByFileSize.Text = "File size";
            this.menuItemSortByFileSize.Click += new System.EventHandler(this.ContextMenuSortedByHandler);
            // 
            // menuItemSortByFileDate
            // 
            this.menuItemSortByFileDate.Index = 2;
            this.menuItemSortByFileDate.Text = "Date";
            this.menuItemSortByFileDate.Click += new System.EventHandler(this.ContextMenuSortedByHandler);
            // 
            // xpButtonViewSize
            // 
            this.xpButtonViewSize.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.xpButtonViewSize.BtnShape = BrileTor.ExtendedInterface.BtnShape.Rectangle;
            this.xpButtonViewSize.BtnState = BrileTor.ExtendedInterface.ControlState.Normal;
            this.xpButtonViewSize.BtnStyle = BrileTor.ExtendedInterface.XPStyle.Flat;
            this.xpButtonViewSize.ContextMenu = this.contextMenuViewSize;
            this.xpButtonViewSize.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.xpButtonViewSize.ImageIndex = 0;
            this.xpButtonViewSize.ImageList = this.imageListIcons;
            this.xpButtonViewSize.Location = new System.Drawing.Point(152, 472);
            this.xpButtonViewSize.Name = "xpButtonViewSize";
            this.xpButtonViewSize.Pressed = false;
            this.xpButtonViewSize.Size = new System.Drawing.Size(88, 23);
            this.xpButtonViewSize.TabIndex = 1;
            this.xpButtonViewSize.Text = "  Small";
            this.xpButtonViewSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTips.SetToolTip(this.xpButtonViewSize, "Choose photo view size");
            this.xpButtonViewSize.Type = BrileTor.ExtendedInterface.ButtonType.Pushbutton;
            this.xpButtonViewSize.Click += new System.EventHandler(this.xpButtonViewSize_Click);
            // 
            // contextMenuViewSize
            // 
            this.contextMenuViewSize.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemViewSmall,
            this.menuItemViewMedium,
            this.menuItemViewLarge,
            this.menuItemViewMaximum});
            // 
            // menuItemViewSmall
            // 
            this.menuItemViewSmall.Index = 0;
            this.menuItemViewSmall.Text = "Small";
            this.menuItemViewSmall.Click += new System.EventHandler(this.ContextMenuViewHandler);
            // 
            // menuItemViewMedium
            // 
            this.menuItemViewMedium.Index = 1;
            this.menuItemViewMedium.Text = "Medium";
            this.menuItemViewMedium.Click += new System.EventHandler(this.ContextMenuViewHandler);
            // 
            // menuItemViewLarge
            // 
            this.menuItemViewLarge.Index = 2;
            this.menuItemViewLarge.Text = "Large";
            this.menuItemViewLarge.Click += new System.EventHandler(this.ContextMenuViewHandler);
            // 
            // menuItemViewMaximum
            // 
            this.menuItemViewMaximum.Index = 3;
            this.menuItemViewMaximum.Text = "Maximum";
            this.menuItemViewMaximum.Click += new System.EventHandler(this.ContextMenuViewHandler);
            // 
            // statusBarRight
            // 
            this.statusBarRight.Location = new System.Drawing.Point(0, 472);
            this.statusBarRight.Name = "statusBarRight";
            this.statusBarRight.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.spContextButton,
            this.spSortByButton,
            this.spViewSizeButton,
            this.spMessage,
            this.spTotalSize,
            this.spLeftButton,
            this.spRightButton,
            this.spRotateButton,
            this.spDeleteButton});
            this.statusBarRight.ShowPanels = true;
            this.statusBarRight.Size = new System.Drawing.Size(492, 22);
            this.statusBarRight.TabIndex = 0;
            // 
            // spContextButton
            // 
            this.spContextButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spContextButton.MinWidth = 50;
            this.spContextButton.Width = 50;
            // 
            // spSortByButton
            // 
            this.spSortByButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spSortByButton.MinWidth = 100;
            // 
            // spViewSizeButton
            // 
            this.spViewSizeButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spViewSizeButton.MinWidth = 100;
            // 
            // spMessage
            // 
            this.spMessage.MinWidth = 20;
            this.spMessage.Text = "0 Item(s)";
            // 
            // spTotalSize
            // 
            this.spTotalSize.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.spTotalSize.MinWidth = 50;
            this.spTotalSize.Text = "0 MB";
            this.spTotalSize.Width = 50;
            // 
            // spLeftButton
            // 
            this.spLeftButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spLeftButton.MinWidth = 50;
            this.spLeftButton.Width = 50;
            // 
            // spRightButton
            // 
            this.spRightButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spRightButton.MinWidth = 50;
            this.spRightButton.Width = 50;
            // 
            // spRotateButton
            // 
            this.spRotateButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spRotateButton.MinWidth = 50;
            this.spRotateButton.Width = 50;
            // 
            // spDeleteButton
            // 
            this.spDeleteButton.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            this.spDeleteButton.MinWidth = 50;
            this.spDeleteButton.Width = 50;
            // 
            // PhotoBrowserForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(760, 494);
            this.ContextMenu = this.contextMenuProp;
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.collapsibleSplitterVertical);
            this.Controls.Add(this.panelLeft);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "PhotoBrowserForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Photo-Essence Photo Browser";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Resize += new System.EventHandler(this.PhotoBrowserForm_Resize);
            this.Load += new System.EventHandler(this.PhotoBrowserForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PhotoBrowserForm_KeyUp);
            this.Closed += new System.EventHandler(this.PhotoBrowserForm_Closed);
            this.panelLeft.ResumeLayout(false);
            this.panelLeftBottom.ResumeLayout(false);
            this.panelLeftTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSpring)).EndInit();
            this.panelRight.ResumeLayout(false);
            this.panelRightBottom.ResumeLayout(false);
            this.photoPreview.ResumeLayout(false);
            this.panelRightTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spContextButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spSortByButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spViewSizeButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spMessage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spTotalSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spLeftButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spRightButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spRotateButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spDeleteButton)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Opens the vendor web page in a browser process; reached from the menu item captioned
        /// Product Website.
        /// </summary>
        private void BuyNow()
        {
            System.Diagnostics.Process.Start("IExplore.exe", "www.vendor-site.example");
        }

        /// <summary>
        /// Opens the online help page in a browser process; reached from the Help button when idle,
        /// the Help menu item and F1.
        /// </summary>
        private void ShowHelp()
        {
            System.Diagnostics.Process.Start("IExplore.exe", "www.vendor-site.example/BrowserHelp.aspx");
        }

        /// <summary>
        /// Rebuilds listViewProperty for one photo. index tracks the row just added, so each
        /// SubItems.Add lands on that row. The first row's Tag holds the entry and each property
        /// row's Tag holds that property's description. The Filename row is written in every mode;
        /// the other groups depend on _propertyMode.
        /// </summary>
        private void ViewReport(PhotoEntry entry)
		{
			listViewProperty.Items.Clear();

			int index = 0;
			// FileInfo supplies the bare file name and the byte length; dates and dimensions come
			// from the entry itself.
			FileInfo fileInfo = new FileInfo(entry.FileName);

			ListViewItem item = listViewProperty.Items.Add("Filename");	
			item.Tag = entry;
			listViewProperty.Items[index++].SubItems.Add(fileInfo.Name);

			if(_propertyMode == PropertyMode.All || _propertyMode == PropertyMode.File)
			{
				item = listViewProperty.Items.Add("Date Created");				
				listViewProperty.Items[index++].SubItems.Add(Utils.ShortDateTime(entry.FileDate));

				item = listViewProperty.Items.Add("Date Modified");
				listViewProperty.Items[index++].SubItems.Add(Utils.ShortDateTime(entry.ModifiedDate));

				item = listViewProperty.Items.Add("Image Format");
				listViewProperty.Items[index++].SubItems.Add(Utils.GetMediaFormat(entry.FileName));

				item = listViewProperty.Items.Add("Width");
				listViewProperty.Items[index++].SubItems.Add(entry.PhotoSize.Width.ToString());

				item = listViewProperty.Items.Add("Height");
				listViewProperty.Items[index++].SubItems.Add(entry.PhotoSize.Height.ToString());

				// Length is converted to kilobytes before formatting: 2048 bytes gives 2.0.
				float size = (float) fileInfo.Length / 1024;
				item = listViewProperty.Items.Add("File Size");
				listViewProperty.Items[index++].SubItems.Add(Utils.FormatFileSize(size));
			}

			if(_propertyMode == PropertyMode.All || _propertyMode == PropertyMode.EXIF)
			{
				// One row per property the entry reports, with the name in the first column and
				// the value in the second.
				foreach(BrileTor.ApplicationFramework.Documents.PhotoProperty property in entry.GetProperty())
				{
					item = listViewProperty.Items.Add(property.Name);
					item.Tag = property.Description;
					listViewProperty.Items[index++].SubItems.Add(property.Value);
				}
			}	
		}

		/// <summary>
		/// Disposes each entry before clearing the album so its images are released, then empties
		/// both selection collections so no removed entry stays selected.
		/// </summary>
		private void ClearOldPhotos()
		{
			//
            // Remove old image entries including photos
            //
            foreach(ImageEntry ie in photoDoc.Images) ie.Dispose();
            photoDoc.Images.Clear();
            photoPreview.SelectedItems.Clear();
			photoPreview.SelectedIndices.Clear();		
		}

		/// <summary>
		/// Any exception is logged and swallowed, so a failed run can leave the album emptied by
		/// ClearOldPhotos while the form stays open.
		/// </summary>
		private void GenerateThumbnails()
		{
			try
			{
                ClearOldPhotos();
				// The base progress form reads ObjectList and Document while generating, so both
				// must be set before GenerateThumbnails is called. The DocumentManager is created
				// once and reused on later searches.
				base.ObjectList = fileNames;
                base.Document = photoDoc;
                if(_docManager == null) _docManager = new DocumentManager(this);
                _docManager.GenerateThumbnails();
			}
			catch(Exception ex)
			{
				// The full exception text is logged at Debug and a short marker at Exception;
				// every handler below logs the same pair.
				fileLogger.Log(Level.Debug, "PhotoAlbumWindow:GenerateThumbnails - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoAlbumWindow:GenerateThumbnails - Error");
			}
		}
		
		/// <summary>
		/// Starts a directory scan that reports back through events. An empty path does nothing.
		/// Otherwise all five handlers are attached before Start, so no event can arrive unhandled.
		/// fileNames is emptied here, so a new search replaces the previous results instead of
		/// adding to them.
		/// </summary>
		private void StartSearching(string path)
		{
			try 
			{
				if(path.Length > 0)
				{
					m_DirBrowser = new DirectoryBrowser(this, path,m_RegExp);
					fileNames.Clear();
					// Switches the dual-purpose button to its Cancel state (image 3) for as long
					// as the search runs.
					xpButtonCancel.Text = "Cancel";            
					xpButtonCancel.ImageIndex = 3;
					labelSearch.Visible = true;
					m_DirBrowser.Completed	+= new EventHandler(this.Search_Finished);
					m_DirBrowser.Cancelled	+= new EventHandler(this.Search_Cancelled);
					m_DirBrowser.Match		+= new DirectoryBrowser.MatchEvent(this.Search_Result);
					m_DirBrowser.Dir		+= new DirectoryBrowser.MatchEvent(this.Search_Dir);
					m_DirBrowser.Failed		+= new System.Threading.ThreadExceptionEventHandler(this.Search_Failed);
					// Copied once at start; toggling the checkbox later does not change a scan
					// that is already running.
					m_DirBrowser.SearchSubdirectory = checkBoxSubDirectory.Checked;
					m_DirBrowser.Start();
				}
			} 
			catch(Exception ex)
			{
				fileLogger.Log(Level.Debug, "PhotoAlbumWindow:StartSearching - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoAlbumWindow:StartSearching - Error");
				// A search that cannot start ends as a failed one does.
				Search_Failed(this, new System.Threading.ThreadExceptionEventArgs(ex));
			}	
		}

		/// <summary>
		/// Completion, cancellation and failure all end the same way: reset the search controls,
		/// then build thumbnails from whatever paths were collected, so a cancelled scan still
		/// shows its partial results.
		/// </summary>
		private void Search_Finished(Object sender, EventArgs e)
		{
			try
			{
				ResetCtls();
				GenerateThumbnails();	
			}
			catch(System.Exception ex )
			{
				fileLogger.Log(Level.Debug, "PhotoAlbumWindow:Search_Finished - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoAlbumWindow:Search_Finished - Error");
			}
		}

		private void Search_Cancelled(Object sender, EventArgs e)
		{
			try
			{
				ResetCtls();
				GenerateThumbnails();
			}
			catch(System.Exception ex )
			{
				fileLogger.Log(Level.Debug, "PhotoAlbumWindow:Search_Cancelled - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoAlbumWindow:Search_Cancelled - Error");
			}
		}

		private void Search_Failed(Object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			try
			{
				ResetCtls();
				GenerateThumbnails();
			}
			catch(System.Exception ex )
			{
				fileLogger.Log(Level.Debug, "PhotoAlbumWindow:Search_Failed - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoAlbumWindow:Search_Failed - Error");
			}
		}
		
		/// <summary>
		/// Returns the search UI to idle and drops the DirectoryBrowser reference. The Cancel
		/// button's caption and image are restored later by DoEnd, not here.
		/// </summary>
		private void ResetCtls()
		{
			try
			{
				spTotalSize.Text		= "";
				labelSearch.Text		= "";
				labelSearch.Visible		= false;
				m_DirBrowser			= null;
				this.Cursor				= Cursors.Default;
			}
			catch(System.Exception ex)
			{
				fileLogger.Log(Level.Debug, "PhotoAlbumWindow:ResetCtls - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoAlbumWindow:ResetCtls - Error");
			}
		}

		/// <summary>
		/// Match handler: records the path for thumbnail generation and shows it in both the status
		/// bar and the search label.
		/// </summary>
		private void Search_Result(string name)
		{
			fileNames.Add(name);
			spTotalSize.Text = name;
		
			labelSearch.Text = name;
		}

		/// <summary>
		/// Directory handler: shows the folder being scanned without recording it.
		/// </summary>
		private void Search_Dir(string name)
		{
			spTotalSize.Text = name;
		}

		/// <summary>
		/// Searches whatever labelDirectory holds, which the tree selection or a batch rename may
		/// have set.
		/// </summary>
		private void xpButtonGetPhotos_Click(object sender, System.EventArgs e)
		{
			StartSearching(labelDirectory.Text);
		}

		/// <summary>
		/// ImageIndex 3 means work is active, so the click cancels; any other image makes the
		/// button act as Help. The scan is cancelled and waited on under a wait cursor, then any
		/// running thumbnail worker is aborted.
		/// </summary>
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			if(xpButtonCancel.ImageIndex == 3)
			{
                //
                // Cancel searching
                //
				if(m_DirBrowser != null)
				{
					this.Cursor = Cursors.WaitCursor;
					m_DirBrowser.CancelAndWait();
					this.Cursor = Cursors.Default;
				}

				//
                // Cancel generating thumbnails
                //
                if(IsThreadRunning) AbortWork();
			}
			else
			{
				ShowHelp();
			}
		}

		/// <summary>
		/// Lays out the search row and the status-bar buttons. With panelRightTop 492 wide, width
		/// is 393, labelDirectory and progressBar become 303 wide, and Load sits at x = 120 + 303 +
		/// 10 = 433. Status buttons are placed at running sums of panel widths, so each one covers
		/// its own panel.
		/// </summary>
		private void ResizeControls()
		{	
            //
            // Left
            //
			panelLeftTop.Height			= panelLeft.Height/2;
            //
            // Right
            //
			int width = (int) (panelRightTop.Width * 0.8);
			labelDirectory.Width	= width - 90;
			progressBar.Width		= width - 90;
			
			labelSearch.Width		= progressBar.Width;
			
			xpButtonGetPhotos.Location = new Point(labelDirectory.Location.X + labelDirectory.Width + 10, labelDirectory.Location.Y);
			
			xpButtonCancel.Location = new Point(progressBar.Location.X	+ progressBar.Width + 10,  progressBar.Location.Y);

            //
            // Status Bar
            //
            xpButtonProperty.Location	= new Point(0,0);

			xpButtonContextMenu.Location= new Point(0,0);

            xpButtonSortBy.Location		= new Point(spContextButton.Width,0);

            xpButtonViewSize.Location	= new Point(spContextButton.Width + spSortByButton.Width,0);

            // The arrows come after the message and total-size panels. spTotalSize springs, so its
            // width, and therefore this x, changes as the form is resized; that is why the Resize
            // handler reruns this layout.
            int x = spContextButton.Width + spSortByButton.Width + spViewSizeButton.Width + spMessage.Width + spTotalSize.Width;
            xpButtonLeft.Location		= new Point(x,0);

            x += spLeftButton.Width;
            xpButtonRight.Location		= new Point(x,0);

            x += spRightButton.Width;
            xpButtonRotate.Location		= new Point(x,0);

            x += spRotateButton.Width;
            xpButtonDelete.Location		= new Point(x,0);
			
		}

		/// <summary>
		/// Keeps exactly one property-mode item checked and updates the caption and mode. If a
		/// single photo is selected, its report is redrawn so the new filter shows at once.
		/// </summary>
		private void ContextMenuPropHandler(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;

			menuItemPropertyAll.Checked  = menuItemPropertyEXIF.Checked = menuItemPropertyFile.Checked = false;
			
			if(mi == menuItemPropertyAll)
			{
				menuItemPropertyAll.Checked = true;
                xpButtonProperty.Text         = "  All";
				_propertyMode = PropertyMode.All;
			}
			else if (mi == menuItemPropertyEXIF)
			{
				menuItemPropertyEXIF.Checked = true;
                xpButtonProperty.Text        = "  EXIF";
				_propertyMode = PropertyMode.EXIF;
			}
			else if (mi == menuItemPropertyFile)
			{
				menuItemPropertyFile.Checked = true;
                xpButtonProperty.Text        = "  File";
				_propertyMode = PropertyMode.File;
			}	

			if(photoPreview.SelectedItems.Count == 1)
			{
				ImageEntry imageEntry  = photoPreview.SelectedItems[0];
				ViewReport(imageEntry.Tag);
			    
			}
		}

		/// <summary>
		/// Same pattern for sort order; the album is re-sorted immediately and the view repainted.
		/// </summary>
		private void ContextMenuSortedByHandler(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			menuItemSortByFileDate.Checked = menuItemSortByFilename.Checked = menuItemSortByFileSize.Checked = false;

			if(mi == menuItemSortByFileDate)
			{
				menuItemSortByFileDate.Checked = true;
                xpButtonSortBy.Text         = "  Date";
                _sortedBy                  = SortedBy.Filedate;
			}
			else if (mi == menuItemSortByFilename)
			{
				menuItemSortByFilename.Checked = true;
                xpButtonSortBy.Text        = "  Filename";
				_sortedBy = SortedBy.Filename;
			}
			else if (mi == menuItemSortByFileSize)
			{
				menuItemSortByFileSize.Checked = true;
                xpButtonSortBy.Text        = "  File size";
				_sortedBy = SortedBy.Filesize;
			}	
			
			photoDoc.Sort(_sortedBy, true);
            photoPreview.Invalidate();
		}

		/// <summary>
		/// Handles both the view-size menu and the matching thumbnail items of the browser menu,
		/// keeping the checks in the two menus in step. Maximum or Photo turns on FitToPage, shows
		/// the arrows and reselects the photo at CurrentIndex; the other sizes hide the arrows and
		/// only change the thumbnail size.
		/// </summary>
		private void ContextMenuViewHandler(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			menuItemViewLarge.Checked = menuItemViewMedium.Checked = menuItemViewSmall.Checked = menuItemViewMaximum.Checked = false;

			menuItemBrowserLargeThumbnail.Checked = menuItemBrowserMediumThumbnail.Checked = menuItemBrowserSmallThumbnail.Checked = menuItemBrowserPhoto.Checked = false;

            xpButtonLeft.Visible  = false;
            xpButtonRight.Visible = false;

			if(mi == menuItemViewSmall || mi == menuItemBrowserSmallThumbnail)
			{
				menuItemViewSmall.Checked		= true;
                xpButtonViewSize.Text        = "  Small";
				menuItemBrowserSmallThumbnail.Checked = true;
                photoPreview.FitToPage            = false;
                photoDoc.PreviewSize              = ViewSmall;
			}
			else if (mi == menuItemViewMedium || mi == menuItemBrowserMediumThumbnail)
			{
				menuItemViewMedium.Checked		= true;
                xpButtonViewSize.Text        = "  Medium";
				menuItemBrowserMediumThumbnail.Checked = true;
                photoPreview.FitToPage            = false;
                photoDoc.PreviewSize              = ViewMedium;
			}
			else if (mi == menuItemViewLarge || mi == menuItemBrowserLargeThumbnail)
			{
				menuItemViewLarge.Checked		= true;
                xpButtonViewSize.Text        = "  Large";
				menuItemBrowserLargeThumbnail.Checked = true;
				photoPreview.FitToPage			= false;
                photoDoc.PreviewSize              = ViewLarge;
			}
			else if (mi == menuItemViewMaximum || mi == menuItemBrowserPhoto)
			{
				menuItemViewMaximum.Checked		= true;
                xpButtonViewSize.Text        = "  Photo";
				menuItemBrowserPhoto.Checked = true;
                photoPreview.FitToPage            = true;
                photoDoc.PreviewSize              = ViewLargest;

                xpButtonLeft.Visible  = true;
                xpButtonRight.Visible = true;

				// Clears any multi-selection so only the displayed photo remains selected.
				photoPreview.DeselectAll();
                photoPreview.SelectImage(photoPreview.CurrentIndex);
			}
            
            photoPreview.Invalidate();
		}
        /// <summary>
        /// Sets the enabled state of the content- and selection-dependent items. Expanded View,
        /// Help, the website item and Exit are not touched here, so they stay enabled.
        /// </summary>
        private void EnableBrowserContextMenu(Boolean b)
        {
            menuItemBrowserSelectAll.Enabled     = b;
			menuItemBrowserRefresh.Enabled		= b;
			menuItemBrowserDeselectAll.Enabled	= b;
			menuItemBrowserRenameAll.Enabled		= b;
			menuItemBrowserRename.Enabled		= b;
			menuItemBrowserRotate.Enabled		= b;
			menuItemBrowserDelete.Enabled        = b;
            menuItemSetaswallpaper.Enabled       = b;
            menuItemShowFullScreen.Enabled       = b;
        }
		/// <summary>
		/// Dispatcher for the browser context menu. Thumbnail items go to ContextMenuViewHandler
		/// and Expanded View toggles the left pane; both return early. The remaining items run
		/// through the if chain, and only Delete asks for confirmation.
		/// </summary>
		private void ContextMenuBrowserHandler(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem) sender;
			if(mi == menuItemBrowserSmallThumbnail || 
			   mi == menuItemBrowserMediumThumbnail || 
			   mi == menuItemBrowserLargeThumbnail ||
               mi == menuItemBrowserPhoto)
			{
                //
                // Thumbnails
                //
				ContextMenuViewHandler(sender,e);
				return;
			}

			if(mi == menuItemBrowserExpandedView)
			{
				// The check mark matches the splitter state only because both are toggled together
				// here.
				menuItemBrowserExpandedView.Checked = !menuItemBrowserExpandedView.Checked;
			    collapsibleSplitterVertical.ToggleState();
			   return;
			}
		
			if( mi == menuItemBrowserSelectAll)
			{
				photoPreview.SelectAll();			   
			}
			else if(mi == menuItemBrowserDeselectAll)
			{				
				photoPreview.DeselectAll();
			}
			else if(mi == menuItemBrowserDelete)
			{
				DialogResult r = MessageBox.Show("Are you sure you want to delete selected photos?","Photo Browser Delete Warning", MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
				if(r == DialogResult.Yes  )
				{
					// Removes the selected entries from the album shown by the view, then repaints
					// it together with its child controls.
					photoPreview.Album.RemoveSelected();
					//Repaint the screen
					photoPreview.Invalidate(true);
				}
			}
			else if(mi == menuItemBrowserRenameAll)
			{
				// The batch rename dialog works on every album image. On OK the directory label
				// takes the dialog's DirectoryName, so the next Load searches there.
				BatchRenameForm brf = new BatchRenameForm(photoDoc.Images);
				DialogResult r = brf.ShowDialog();
				if(r == DialogResult.OK)
				{
					this.labelDirectory.Text = brf.DirectoryName;
				}
			}
			else if(mi == menuItemBrowserRename)
			{
				// Rename needs exactly one selected photo; the Popup handler enables the item only
				// in that case as well.
				if(photoPreview.SelectedItems.Count != 1) return;

				ChangeFileNameForm  file = new ChangeFileNameForm(photoPreview.SelectedItems[0]);
				file.ShowDialog();
			}
			else if(mi == menuItemBrowserRotate)
			{
				// Reuses the status-bar rotate handler, passing the menu item as sender.
				xpButtonRotate_Click(sender, e);
			}
			else if(mi == menuItemBrowserRefresh)
			{
				photoPreview.Invalidate(true);
			}
			else if(mi == menuItemBrowserHelp)
			{
				ShowHelp();
			}
			else if(mi == menuItemBrowserAddPhotos)
			{
				BuyNow();
			}
			else if(mi ==  menuItemBrowserExit)
			{
				this.Close();
			}					
		}

		/// <summary>
		/// Layout depends on panel sizes, so it is recomputed on every resize.
		/// </summary>
		private void PhotoBrowserForm_Resize(object sender, System.EventArgs e)
		{
			ResizeControls();
		}
		
		/// <summary>
		/// Releases owned resources on close: the document manager if a thumbnail run created one,
		/// the photo view, the tree and the logger.
		/// </summary>
		private void PhotoBrowserForm_Closed(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.No;						
			if(_docManager != null) _docManager.Dispose();
            photoPreview.Dispose();
            folderTreeView.Dispose();
            fileLogger.Close();
		}

		/// <summary>
		/// The three status-bar drop-downs open their menus at the button's top-left corner.
		/// </summary>
		private void xpButtonProperty_Click(object sender, System.EventArgs e)
		{
			contextMenuProp.Show(xpButtonProperty, new Point(0,0));			
		}

		private void xpButtonSortBy_Click(object sender, System.EventArgs e)
		{
			contextMenuSortBy.Show(xpButtonSortBy, new Point(0,0));			
		}

		private void xpButtonViewSize_Click(object sender, System.EventArgs e)
		{
			contextMenuViewSize.Show(xpButtonViewSize, new Point(0,0));						
		}
		private void xpButtonContextMenu_Click(object sender, System.EventArgs e)
		{
			contextMenuBrowser.Show(xpButtonContextMenu, new Point(0,0));
		}
		/// <summary>
		/// Enables items from the current state. Any images allow Select All, Deselect All, Refresh
		/// and Rename All. Exactly one selection adds Rename, Rotate, wallpaper and full screen.
		/// Any selection allows Delete. With no album, every item EnableBrowserContextMenu handles
		/// stays disabled.
		/// </summary>
		private void contextMenuBrowser_Popup(object sender, System.EventArgs e)
		{
			EnableBrowserContextMenu(false);

			if(photoPreview.Album != null)
			{
				if(photoPreview.Album.Images.Count > 0)
				{
					menuItemBrowserSelectAll.Enabled     = true;
					menuItemBrowserRefresh.Enabled		= true;
					menuItemBrowserDeselectAll.Enabled	= true;
					menuItemBrowserRenameAll.Enabled		= true;
				}
						
				if(photoPreview.SelectedItems.Count == 1)
				{
					menuItemBrowserRename.Enabled		= true;
					menuItemBrowserRotate.Enabled		= true;
                    menuItemSetaswallpaper.Enabled       = true;
                    menuItemShowFullScreen.Enabled       = true;
				}
				
				if(photoPreview.SelectedItems.Count > 0)
				{
					menuItemBrowserDelete.Enabled		= true;
				}
			}
		}
		/// <summary>
		/// Only nodes that carry a path update the directory label; selecting a folder does not
		/// start a search.
		/// </summary>
		private void folderTreeView_AfterSelect(Object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNodePath node;
			node = e.Node as TreeNodePath;

			if(node != null)
			{
				labelDirectory.Text = node.Path;
			}
		}
		/// <summary>
		/// On a single selection, shows its properties and moves CurrentIndex to it, so photo mode
		/// and the arrow buttons start from that photo. The view is repainted in every case.
		/// </summary>
		private void photoPreview_SelectedImageChanged(object sender, BrileTor.PhotoDocument.ImageChangedArgs e)
		{
			if(photoPreview.SelectedItems.Count == 1)
			{
				ImageEntry imageEntry  = photoPreview.SelectedItems[0];
				ViewReport(imageEntry.Tag);
			    photoPreview.CurrentIndex = photoDoc.GetImageIndex(imageEntry);
			}
			photoPreview.Invalidate();
		}

		/// <summary>
		/// Steps to the previous photo with wrap-around: with 5 images, index 0 goes to 4. In photo
		/// mode only the report is refreshed; in thumbnail mode the new index is also selected.
		/// </summary>
		private void imageButtonBack_Click(object sender, System.EventArgs e)
		{
			try
			{
				photoPreview.DeselectAll();
				if(photoPreview.CurrentIndex > 0)
				{
					photoPreview.CurrentIndex-=1;
				}
				else
				{
					photoPreview.CurrentIndex = photoDoc.Images.Count - 1;
				}
				
				if(photoPreview.FitToPage)
				{
					ImageEntry imageEntry = photoDoc.Images[photoPreview.CurrentIndex];
					ViewReport(imageEntry.Tag);
				}
				else
				{
					photoPreview.SelectImage(photoPreview.CurrentIndex);
				}
				
				photoPreview.Invalidate();
			}
			catch(System.Exception  ex)
			{
				fileLogger.Log(Level.Debug, "PhotoBrowserForm:imageButtonBack_Click - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoBrowserForm:imageButtonBack_Click - Error");
			}
		}
		/// <summary>
		/// Mirror of the back handler: with 5 images, index 4 wraps to 0.
		/// </summary>
		private void imageButtonForward_Click(object sender, System.EventArgs e)
		{
			try
			{
				photoPreview.DeselectAll();
				if(photoPreview.CurrentIndex < photoDoc.Images.Count -1)
				{
					photoPreview.CurrentIndex+=1;
				}
				else
				{
					photoPreview.CurrentIndex = 0;
				}
				
				if(photoPreview.FitToPage)
				{
					ImageEntry imageEntry = photoDoc.Images[photoPreview.CurrentIndex];
					ViewReport(imageEntry.Tag);
				}
				else
				{
					photoPreview.SelectImage(photoPreview.CurrentIndex);
				}
				
				photoPreview.Invalidate();
			}
			catch(System.Exception  ex)
			{
				fileLogger.Log(Level.Debug, "PhotoBrowserForm:imageButtonForward_Click - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoBrowserForm:imageButtonForward_Click - Error");
			}
		}
		/// <summary>
		/// Acts on the displayed photo in photo mode and on the first selected thumbnail otherwise.
		/// Rotation steps by -90 and wraps: 0, -90, -180, -270, and then -360 resets to 0. That
		/// keeps it within the four values SetWallPaper handles.
		/// </summary>
		private void xpButtonRotate_Click(object sender, System.EventArgs e)
		{
			try
			{
				//
                // If 1 imageEntry is selected or if the FitToPage is on.
                //
				ImageEntry imageEntry = null;
				if(photoPreview.FitToPage)
				{
					imageEntry = photoDoc.Images[photoPreview.CurrentIndex];
				}
				else
				{					
					imageEntry = photoPreview.SelectedItems[0];
				}

				//
                // Rotate 90 to the left 
                //
				imageEntry.Rotation-=90; 
				if(imageEntry.Rotation == -360) imageEntry.Rotation =0;
				
				photoPreview.Invalidate();
			}
			catch(System.Exception  ex)
			{
				fileLogger.Log(Level.Debug, "PhotoBrowserForm:xpButtonRotate_Click - " + ex.ToString());
				fileLogger.Log(Level.Exception, "PhotoBrowserForm:xpButtonRotate_Click - Error");
			}
		}

		/// <summary>
		/// Unlike the Delete menu item, this asks for no confirmation. Photo mode removes the entry
		/// at CurrentIndex after a bounds check; thumbnail mode removes the selected entries if
		/// there are any.
		/// </summary>
		private void xpButtonDelete_Click(object sender, System.EventArgs e)
		{
			if(photoPreview.FitToPage)
			{
                //
                // Remove: only CurrentIndex, when a photo is shown there
                //
                if(photoPreview.CurrentIndex >= photoDoc.Images.Count) return;
                ImageEntry ie = photoDoc.Images[photoPreview.CurrentIndex];
                photoDoc.Images.Remove(ie);
				photoPreview.Invalidate();
			}
			else
            {
                //
                // Remove: Thumbnails selected
                //
				if(photoPreview.SelectedItems.Count > 0)
                {
                    photoDoc.RemoveSelected();
				    photoPreview.Invalidate();
                }
            }
		}

        #region ProgressBaseForm
		/// <summary>
		/// Stores the caption that UpdateStatusText uses for the title and the status panel.
		/// </summary>
		protected override void DoSetText(string text)
        {
            base.TitleRoot = text;
        }
        protected override void DoShowForm(Object doc)
        {
        }
        protected override void DoShowPreview(Object doc)
        {
        }
        /// <summary>
        /// Both progress steps set the bar directly and then refresh the percentage text.
        /// </summary>
        protected override void DoIncrement(Int32 val)
		{
			progressBar.Value = val;
			UpdateStatusText(val);
		}
		protected override void DoStepTo(Int32 val)
		{
			progressBar.Value = val;
			UpdateStatusText(val);
		}
		/// <summary>
		/// Shows the bar, then sets its range and resets its value to the minimum.
		/// </summary>
		protected override void DoBegin(Int32 minimum, Int32 maximum)
		{
			DoBegin();
			DoSetRange(minimum, maximum);
		}
		protected override void DoBegin()
		{
			progressBar.Visible = true;
		}
		protected override void DoSetRange(Int32 minimum, Int32 maximum)
		{
			progressBar.Minimum = minimum;
			progressBar.Maximum = maximum;
			progressBar.Value = minimum;
		}
		/// <summary>
		/// Runs when a thumbnail run ends. Clears the running flag, hides the bar and restores the
		/// title, then applies the current sort and reports the item count and total size from the
		/// base form. Finally returns the dual button to Help, so buttonCancel_Click treats the
		/// next click as Help.
		/// </summary>
		protected override void DoEnd()
		{
			base.IsThreadRunning = false;
			progressBar.Visible  = false;
			this.Text			 = "Photo-Essence Photo Browser";
			photoDoc.Sort(_sortedBy, true);

			spMessage.Text		 = base.Count.ToString() + " Item(s)";
            spTotalSize.Text     = Utils.FormatFileSize(base.FileSize);

            xpButtonCancel.Text				 =  "Help";
			xpButtonCancel.ImageIndex		 =  7;
			
			photoPreview.Invalidate();
		}
		protected override void DoPreviewEnd()
		{
		}
		/// <summary>
		/// Percentage from the bar's position: with minimum 0, maximum 50 and value 25, the title
		/// reads TitleRoot followed by " - 50% complete".
		/// </summary>
		protected override void UpdateStatusText(Int32 count)
		{
			this.Text = base.TitleRoot + string.Format(" - {0}% complete", progressBar.Value * 100 / (progressBar.Maximum - progressBar.Minimum));	
			spTotalSize.Text = base.TitleRoot;
		}        
        #endregion

		/// <summary>
		/// KeyPreview is set in the designer, so F1 reaches the form even when a child control has
		/// focus.
		/// </summary>
		private void PhotoBrowserForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F1)
			{
				ShowHelp();
			}
		}

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //
            // Run the installer if "/u" is passed
            //
            String[] lines = System.Environment.GetCommandLineArgs();
            // An argument of the form /u=value, with the prefix compared case-insensitively,
            // starts msiexec with /i and the value (quotes removed), then exits without opening
            // the browser. For example, /U=abc runs msiexec.exe /i "abc". A bare /u without '=' is
            // ignored.
            foreach(String key in lines)
            {
                if(key.Split('=')[0].ToLower() == "/u" && key.IndexOf('=') > 0)
                {
                    String productCode;

                    productCode = key.Split('=')[1];
                    //
                    // Start msiexec
                    //
                    String pfDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                    // msiexec is taken from the system folder rather than found through PATH, and
                    // it is started directly without the shell.
                    String cmd   = pfDir + "\\msiexec.exe";
                    System.Diagnostics.ProcessStartInfo psi;
                    psi = new System.Diagnostics.ProcessStartInfo(cmd);
                    psi.Arguments = "/i \"" + productCode.Replace("\"", "") + "\"";
                    psi.UseShellExecute = false;
                    System.Diagnostics.Process.Start(psi);
                    return;
                }
            }
            //
            // Start the application
            //
            Application.Run(new PhotoBrowserForm());
        }

        /// <summary>
        /// Shows the about dialog modally each time the form loads, before the browser can be used.
        /// </summary>
        private void PhotoBrowserForm_Load(object sender, System.EventArgs e)
        {
            BrileTor.ApplicationFramework.DialogBoxes.AboutForm          dlg;
            dlg = new BrileTor.ApplicationFramework.DialogBoxes.AboutForm();
		    dlg.ShowDialog();
		    dlg.Dispose();
        }

		private void menuItemSetaswallpaper_Click(object sender, System.EventArgs e)
		{
			SetWallPaper();
		}

		private void menuItemShowFullScreen_Click(object sender, System.EventArgs e)
		{
			ShowImageFullScreen();
		}

		/// <summary>
		/// Sets the selected or displayed photo as the desktop wallpaper. The file is loaded,
		/// turned to match the entry's rotation, saved as a bitmap under Data\Wall Papers next to
		/// the executable, and that path is handed to SystemParametersInfo. Returns that call's
		/// result, or 0 if any step throws, including when there is no photo and entry is null.
		/// </summary>
		private int SetWallPaper()
		{
            int res = 0;
            Bitmap bitmap = null;
            try
            {
                PhotoEntry  entry    = GetSelectedPhotoEntry(0);
                String      fileName = entry.FileName;
                //
                // Temporary directory for wallpaper
                //
                String dir = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, System.IO.Path.Combine("Data", "Wall Papers"));
                if(!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);

                //
                // Proper rotation to wallpaper
                //
                bitmap = new Bitmap(fileName);
                // Rotation stores left turns as negative degrees while RotateFlip turns clockwise,
                // so -90 (one left turn) maps to Rotate270 and -270 maps to Rotate90.
                if(entry.Rotation != 0)
                {
                    if(entry.Rotation == -270) bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    else if(entry.Rotation == -180) bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    else if(entry.Rotation == -90)  bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }

                //
                // Set bmp file
                //
                FileInfo        fi;
                fi = new FileInfo(fileName);
                String[]        names;
                String          name;
                name = fi.Name;
                // The bitmap name is the text before the first dot, so holiday.2.jpg is saved as
                // holiday.bmp.
                names = name.Split('.');
                fileName = System.IO.Path.Combine(dir,names[0] ) + ".bmp";
                bitmap.Save(fileName,System.Drawing.Imaging.ImageFormat.Bmp);
                bitmap.Dispose();

                //
                // SPI_SETDESKWALLPAPER
                //
                res = SystemParametersInfo(SPI_SETDESKWALLPAPER,1,fileName,SPIF_SENDCHANGE);
            }
            catch(System.Exception  ex)
            {
                fileLogger.Log(Level.Debug, "PhotoAlbumWindow:SetWallPaper - " + ex.ToString());
                fileLogger.Log(Level.Exception, "PhotoAlbumWindow:SetWallPaper - Error");
            }
            finally
            {
                // The photo is released on the error path too, so its file is not held.
                if(bitmap != null) bitmap.Dispose();
            }
            return res;
		}

		/// <summary>
		/// Creates the full-size photo only if needed and shows it modally with the entry's
		/// rotation. Afterwards it disposes the photo and clears PhotoCreated, so the memory is
		/// released and the next call recreates it.
		/// </summary>
		private void ShowImageFullScreen()
		{
			try
            {
                ImageEntry  entry    = GetSelectedItem(0);
                if(entry == null)
                {
                    return;
                }
                //
                // Full screen
                //
                if(!entry.PhotoCreated) entry.CreatePhoto();
				PhotoFullScreenForm dlg;
                dlg = new PhotoFullScreenForm(entry.Photo, entry.Rotation);
				dlg.ShowDialog();
				dlg.Dispose();
                entry.Photo.Dispose();
                entry.PhotoCreated = false;
            }
            catch(System.Exception  ex)
            {
                fileLogger.Log(Level.Debug, "PhotoAlbumWindow:ShowImageFullScreen - " + ex.ToString());
                fileLogger.Log(Level.Exception, "PhotoAlbumWindow:ShowImageFullScreen - Error");
            }
		}

        /// <summary>
        /// Picks the photo's entry: the one at CurrentIndex in photo mode (PreviewSize equals
        /// ViewLargest), otherwise the selected item at index. Returns null for an empty album or
        /// on any exception, such as an index past the end of the selection.
        /// </summary>
        private PhotoEntry GetSelectedPhotoEntry(int index)
        {
            try
            {
                if (photoPreview.Album.Images.Count == 0) return null;
                if(photoDoc.PreviewSize == ViewLargest) 
                {
                    return photoPreview.Album.Images[photoPreview.CurrentIndex].Tag;
                }
                return photoPreview.SelectedItems[index].Tag;
            }
            catch(Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Makes the same choice as GetSelectedPhotoEntry but returns the ImageEntry itself, which
        /// ShowImageFullScreen needs to create and dispose its photo.
        /// </summary>
        private ImageEntry GetSelectedItem(int index)
        {
            try
            {
                if (photoPreview.Album.Images.Count == 0) return null;
                if(photoDoc.PreviewSize == ViewLargest) 
                {
                    return photoPreview.Album.Images[photoPreview.CurrentIndex];
                }
                return photoPreview.SelectedItems[index];
            }
            catch(Exception)
            {
            }
            return null;
        }
	}
}
