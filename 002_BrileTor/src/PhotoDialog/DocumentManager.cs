#region Using directives

using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;

using BrileTor.ApplicationFramework;
using BrileTor.ApplicationFramework.Documents;
using BrileTor.PhotoDocument;
using BrileTor.SystemFramework;
using BrileTor.SystemFramework.Logging;

using JSG.PhotoPropertiesLibrary;

#endregion // Using directives

namespace BrileTor.PhotoDialog
{
	/// <summary>
	///	Define a document manager class
	/// </summary>
	public class DocumentManager : IDisposable
	{
		#region Constructor and Destructor

		/// <summary>
		/// Opens the log file, starts the property library loading in the background, and reads the
		/// XML output options from app settings.
		/// </summary>
		public DocumentManager(ProgressForm owner)
		{
			_owner = owner;
			// First, create the log file
			fileLogger = Logger.CreateFileLogger( Utils.GetLogFileFullName(), "{ts}{z}  [{ln:1w}]  {msg} \r" );
			fileLogger.IsBufferingEnabled = true;
			fileLogger.BufferSize = 1000;
			fileLogger.Level = Level.Exception;
			fileLogger.Open();

			// Returns before the library has finished loading. The analysis of a photo waits for
			// it to complete.
			InitializePhotoProperties();

			_resultOptions = new ResultOptions();
			_resultOptions.XMLNamespace = ConfigurationSettings.AppSettings["OutputXmlNamespace"];

			_resultOptions.XSLTransform = ConfigurationSettings.AppSettings["OutputXSLTransform"];
		}
        
		public void Dispose()
		{
			_owner = null;
			if (fileLogger != null)
				fileLogger.Close();
		}

		#endregion // Constructor and Destructor

		#region Public Methods

		/// <summary>
		/// Queues the match on the thread pool and returns at once. Only a failure to queue is
		/// logged here. The owner must also implement IProgressCallback.
		/// </summary>
		public void AutoConnectMissingFiles()
		{
			try 
			{
				// startup a worker thread to do the job
				ThreadPool.QueueUserWorkItem( new WaitCallback(AutoConnectWorker), _owner);
			}
			catch ( Exception exp)
			{
				// Record error
				fileLogger.Log( Level.Debug, "DocumentManager:AutoConnectMissingFiles - " + exp.ToString() );
				fileLogger.Log( Level.Exception, "DocumentManager:AutoConnectMissingFiles - Error" );
			}
		}


		/// <summary>
		/// Pairs each entry in owner.ObjectList with the first album image that has equal width,
		/// height, file size and name. Matched entries go to list and clones of the matched images
		/// go to a new document.
		/// </summary>
		private void AutoConnectWorker(Object status)
		{
			IProgressCallback callback = status as IProgressCallback;

			ProgressForm owner = ((ProgressForm) status);

			int count	= 0;
			float fileSize = 0;
			PhotoAlbumDocument photoAlbumNew = new PhotoAlbumDocument();

			// Create an array to save all photo entries from album document
			ArrayList list = new ArrayList();


			try
			{
				ArrayList outer = owner.ObjectList;
				PhotoAlbumDocument photoAlbumSrc = (PhotoAlbumDocument) (owner.Document);
				// The range is entries × images. For example, 3 entries and 10 images give 0..30,
				// and after entry i the bar is at (i+1)*10.
				callback.Begin( 0, outer.Count*photoAlbumSrc.Images.Count );
				count = photoAlbumSrc.Images.Count;

				for ( int i=0; i<outer.Count; i++)
				{
					PhotoEntry outerEntry = (PhotoEntry) outer[i];
					// A failure on one entry is swallowed so the remaining entries are still
					// matched.
					try
					{
                                             
						// Do the search
						for (int j=0; j<photoAlbumSrc.Images.Count; j++)
						{
							callback.SetText( string.Format("Matching photo file: {0} of {1}", i*count+j+1, outer.Count*count ));
							callback.StepTo(i*count+j+1);
							if (callback.IsAborting)
								return;
							ImageEntry innerEntry = photoAlbumSrc.Images[j];
							if (innerEntry!=null)
							{
								// Compare the key attributes
								if ( innerEntry.Width == outerEntry.PhotoSize.Width)
								{
									if ( innerEntry.Height == outerEntry.PhotoSize.Height &&
										innerEntry.FileSize == outerEntry.FileSize &&
										innerEntry.Name == outerEntry.Name )
									{
										// Search the file
										photoAlbumNew.Images.Add(innerEntry.Clone() as ImageEntry);
										list.Add(outerEntry);
										// Each entry takes only its first match. One image can
										// still be matched by several entries.
										break;
									}
								}
							}
						}
					}
					catch ( Exception )
					{
					}

					// Search this file
					callback.SetText( string.Format("Matching photo file: {0} of {1}", (i+1)*count, outer.Count*count));
					callback.StepTo((i+1)*count);
					if ( callback.IsAborting )
						break;
				}
			}
			catch ( ThreadAbortException )
			{
			}
			catch ( ThreadInterruptedException )
			{
			}
			finally
			{
				// The finally block also runs after an abort return, so the owner always receives
				// the (possibly partial) results. Count here is the album's image count, not the
				// number of matches.
				owner.Count = count;
				owner.FileSize = fileSize;
				owner.ObjectList = list;
				owner.Document = photoAlbumNew;
				if ( callback != null )
					callback.End();
			}
		}


		public void GenerateThumbnails()
		{
			try 
			{
				// startup a worker thread to do the job
				ThreadPool.QueueUserWorkItem( new WaitCallback(GenerateThumbnailWorker), _owner);
			}
			catch ( Exception exp)
			{
				// Record error
				fileLogger.Log( Level.Debug, "DocumentManager:GenerateThumbnails - " + exp.ToString() );
				fileLogger.Log( Level.Exception, "DocumentManager:GenerateThumbnails - Error" );
			}
		}


		/// <summary>
		/// Builds an ImageEntry for each name in ObjectList and appends it to the owner's album.
		/// Files that fail are skipped, and only added files count toward Count and FileSize.
		/// </summary>
		private void GenerateThumbnailWorker(Object status)
		{
			IProgressCallback callback = status as IProgressCallback;

			ProgressForm owner = ((ProgressForm) status);

			int count	= 0;
			float fileSize = 0;
			try
			{			
				ArrayList list = owner.ObjectList;
				PhotoAlbumDocument photoAlbum = (PhotoAlbumDocument)(owner.Document);
				callback.Begin( 0, list.Count );

				for ( int i=0; i<list.Count; i++)
				{
					try
					{
						ImageEntry entry = null;
						callback.SetText( string.Format("Generating thumbnail: {0} of {1}", i+1, list.Count));
						callback.StepTo(i);
						if (callback.IsAborting)
							return;

						string fileName = list[i].ToString();
						entry = GetPhotoTakenDate(fileName);
						if (entry!=null)
						{		
							photoAlbum.Images.Add(entry);
							count++;
							fileSize	+= entry.Tag.FileSize;
						}
					}
					catch ( Exception )
					{
					}
					if ( callback.IsAborting )
						break;
				}
			}
			catch ( ThreadAbortException )
			{
			}
			catch ( ThreadInterruptedException )
			{
			}
			finally
			{
				owner.Count = count;
				owner.FileSize = fileSize;
				if ( callback != null )
					callback.End();
			}
		}


		/// <summary>
		/// Create an image entry for the specified file name and set the file creation time
		/// to the picture taken date, or to the entry's creation date if the file is not from a camera.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private ImageEntry GetPhotoTakenDate(string fileName)
		{
			try
			{
				ImageEntry entry = new ImageEntry( fileName );

				if (entry.Tag.MediaType == MediaType.Photo)
				{
					GenerateProperty(entry);
				}

				// Replaced in both branches below.
				DateTime newTime = DateTime.Now;

				if (entry.FromCamera)
				{
					// Use the picture taken date as the create date for image files because
					// the creation time from the file system is not accurate for some operations
					newTime = entry.PictureTakenDate;
				}
				else
				{
					newTime = entry.DateCreated;
				}
					
				FileInfo fi = new FileInfo( fileName );
				// This changes the file on disk. Writing only on a difference leaves files that
				// are already correct untouched.
				if( fi.CreationTime != newTime )
					fi.CreationTime = newTime;

				return entry;
			}
			catch ( Exception exp)
			{
				// Record error
				fileLogger.Log( Level.Debug, "DocumentManager:GetPhotoTakenDate - " + exp.ToString() );
				// Any failure, whether reading metadata or setting the time, yields null, so the
				// caller skips the file.
				fileLogger.Log( Level.Exception, "DocumentManager:GetPhotoTakenDate - Error" );
			}
			return null;			
		}

		private delegate bool InitializePhotoPropertiesDelegate(string xmlFileName);

		private void InitializePhotoProperties()
		{
			string xmlFileName = ConfigurationSettings.AppSettings["InitializationXmlFile"];

			xmlFileName = Application.StartupPath + @"\Data\" + xmlFileName;

			_photoProps = new PhotoProperties();
			InitializePhotoPropertiesDelegate init = new InitializePhotoPropertiesDelegate(_photoProps.Initialize);
			AsyncCallback callback = new AsyncCallback(InitializePhotoPropertiesCompleted);
			// The delegate is passed as state so the completion callback can call EndInvoke on it.
			_initializeCall = init.BeginInvoke(xmlFileName, callback, init);
		}

		/// <summary>
		/// Define the method that's executed on completion of InitializeAsync.
		/// </summary>
		/// <param name="call">Result of InitializeAsync.</param>
		public void InitializePhotoPropertiesCompleted(IAsyncResult call)
		{
			// Get a handle to the call, then get its return value.
			InitializePhotoPropertiesDelegate init = (InitializePhotoPropertiesDelegate)call.AsyncState;
			// EndInvoke rethrows any exception thrown by Initialize. This callback runs on a pool
			// thread, not the UI thread.
			bool bResult = init.EndInvoke(call);

			// If there was an error, notify the user and return.
			if (!bResult)
			{
				// Alert the user with the library's error message.
				string msg = _photoProps.GetInitializeErrorMessage();
				if (msg == string.Empty)
					msg = "An unknown error occurred.";
				MessageBox.Show(msg,
					"BrileTor",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void ContinueLoadingEvent()
		{
		}

		private void SetProperty( ImageEntry entry )
		{
			// Set before every write because _resultOptions is a shared field.
			_resultOptions.IncludeXSLT = false;

			// We need to get the properties from the JSG property library
			MemoryStream docBuffer = new MemoryStream();
			// Write the XML file to our memory stream
			_photoProps.WriteXml(docBuffer, _resultOptions);
			
			// Get the buffer for later use
			byte[] buffer;
			// A closed stream is rewrapped from its buffer so XmlTextReader has a readable stream.
			if (docBuffer.CanRead == false)
			{
				// If the memory stream is closed, we need to get its buffer
				// and create a new one that we can pass to the XmlTextReader
				buffer = docBuffer.GetBuffer();
				docBuffer = new MemoryStream( buffer );
			}
			// A stream left open is read again from its start.
			docBuffer.Position = 0;

			// At this point, we have the JSG property library
			// Using an XML DOM, create a new document from the memory stream
			XmlDocument xDoc = new XmlDocument();
			xDoc.PreserveWhitespace = true;
			XmlTextReader xmlStream = new XmlTextReader(docBuffer);
			// Stops external DTDs and entities from being fetched while the XML loads.
			xmlStream.XmlResolver = null;
			xDoc.Load(xmlStream);
				
			// Get a list of nodes that are tag data
			XmlNodeList nodeList = xDoc.GetElementsByTagName("tagDatum");
			for (int i=0; i<nodeList.Count; ++i)
			{
				// Create a new photo property
				PhotoProperty tdProp = new PhotoProperty();

				// Get the current node in the list and get its attributes
				XmlNode nodeCurrent = nodeList[i];
				XmlAttributeCollection attribList = nodeCurrent.Attributes;

				// Get the requested id, category, and default properties
				string id = attribList["id"].Value;
				// Only tagDatum nodes with a non-empty id become properties.
				if (id != null && id.Length > 0)
				{
					string cat = attribList["category"].Value;
					string name = null;
					string val = null;
					string desc = null;
					string prettyPrintVal = null;

					for (int j=0; j<nodeCurrent.ChildNodes.Count; ++j)
					{
						switch (nodeCurrent.ChildNodes[j].Name)
						{
							case "name":
								// InnerText gives the text as shown, for example &amp; becomes &.
								name = nodeCurrent.ChildNodes[j].InnerText;
								break;

							case "description":
								desc = nodeCurrent.ChildNodes[j].InnerText;
								break;

							case "value":
								val = nodeCurrent.ChildNodes[j].InnerText;
								break;

							case "prettyPrintValue":
								prettyPrintVal = nodeCurrent.ChildNodes[j].InnerText;
								break;
																
							default:
								break;
						}
					}

					// Set the category
					if (cat != null && cat != string.Empty)
					{
						tdProp.Category = cat;
					}
					else
					{
						tdProp.Category = @"-";
					}

					// Set the description
					tdProp.Description = desc;

					// Set the name if it's not null
					if (name != null)
					{
						tdProp.Name = name;
					}

					// Set the value.  We want to use the PrintValue over the regular value
					if (prettyPrintVal != null)
					{
						tdProp.Value = prettyPrintVal; 
					} 
					else if (val != null)
					{
						tdProp.Value = val; 
					}
					else
					{
						tdProp.Value = @"-";
					}

					entry.Tag.AddProperty( tdProp);
				}
			}
		}


		private bool AnalyzeImageFile(string fileName)
		{
			bool bSuccess = false;
			try
			{
				// Only InvalidOperationException is handled here. Other exceptions reach the catch
				// in GenerateProperty. The library is used only once its loading has completed.
				_initializeCall.AsyncWaitHandle.WaitOne();
				_photoProps.Analyze(fileName);
				bSuccess = true;
			}
			catch ( InvalidOperationException excep)
			{
				fileLogger.Log( Level.Debug, "DocumentManager:AnalyzeImageFile - " + excep.ToString() );
				fileLogger.Log( Level.Exception, "DocumentManager:AnalyzeImageFile - Error" );
			}
			return bSuccess;
		}

		private void GenerateProperty( ImageEntry entry )
		{
			try
			{
				try
				{
					bool bSuccess = AnalyzeImageFile(entry.FileName);
					// If the file was analyzed successfully, we can move forward
					if (bSuccess == true)
					{
						SetProperty( entry); 
					}
				}
				catch ( Exception exp)
				{
					// Record error
					fileLogger.Log( Level.Debug, "DocumentManager:AnalyzeImageFile - " + exp.ToString() );
					fileLogger.Log( Level.Exception, "DocumentManager:AnalyzeImageFile - Error" );
				}
			}
			finally
			{
				// We should always update the cursor
				Cursor.Current = Cursors.Default;
			}
		}

		#endregion // Private Methods

		#region Variables

		ProgressForm _owner;

		// Define a logger
		private Logger fileLogger;

		// Define the PhotoProperties object
		PhotoProperties				_photoProps;

		// The library's loading, started in the constructor
		IAsyncResult				_initializeCall;

		// The photoProps lib can give us an array list based on the template
		// we've supplied, but we'd like to get a list of all nodes and we
		// can choose which to get using our template.  Thus, we will need
		// an instance of the ResultOptions object to use along with our
		// photoProps object.
		ResultOptions				_resultOptions;

		#endregion // Variables
        
	}
}
