using System;
using System.Text;
using System.IO;

using BrileTor.SystemFramework.Logging;
using BrileTor.SystemFramework.Logging.EventFormatters;
using BrileTor.SystemFramework.Logging.DataFormatters;
using BrileTor.SystemFramework.Logging.Exceptions;
using BrileTor.SystemFramework.Logging.Common.Pattern.Patterns;

namespace BrileTor.SystemFramework.Logging.Loggers
{
	/// <summary>
    /// <p>
	/// This logger class writes log events to a file or a set of files. The file
	/// can be set either by specifying the path of the file (explicitly, or via
	/// patterns). It is configurable to perform an archive cycle when the size 
	/// of the file exceeds a pre specified limit. In this cycle the file is 
	/// closed and moved to a directory for archived log files.
    /// </p>
	/// <p>
	/// By default the events are formatted with a <b>PatternEventFormatter</b>
	/// using a <b>FlatDataFormatter</b> for event data.
	/// </p>
	/// <p>
	/// Configuration options for this logger include:
	/// <ul>
	/// <li><b>File path</b> - The full file path of the log file.  This can be
	/// set explicitly, or with the ability to designate the file using patterns.
	/// This file will be opened and closed in every write operation if the pattern
	/// designates a different file to be used in different situations.
    /// <li><b>Close between writes</b> - Option that appends and closes the file 
    /// every time an event is written, when enabled. Otherwise, the target is 
    /// left open for future logging.
	/// <li><b>Archiving mode</b> - when enabled, the file size is checked after
	/// each write operation, so that when a maximum size is exceeded the file
	/// can be moved with a time-based naming pattern.  This is useful
	/// for perpetual operation, systematically storing the past log files and
	/// archiving them in some designated directory.  
	/// <li><b>Archive directory path</b> - Directory where the archived log files
	/// are stored.
	/// <li><b>Maximum file size</b> - The maximum size of the log files in bytes.
	/// </ul>
	/// </p>
	/// </summary>
	public sealed class FileLogger : Logger
	{
		#region Fields
		/// <summary>
		/// Date and time related constants used in log file archiving.
		/// </summary>
		private static readonly string[] dateStrings;
		private static readonly string[] millisecondStrings;
		private static readonly string[] yearStrings;

		/// <summary>
		/// Configuration members
		/// </summary>
		private bool isArchivingEnabled = false;
		private int maximumFileSize = 10485760;
		private string archiveDirectoryPath = null;
		private string archiveFileExtension = ".txt";
        private System.Random random = new Random();
        private int maximumOpenFileCount = 10;
        private bool isFileClosingEnabled = false;
		private string filePath;
        private FilePathPattern pattern;
        private bool isFilePathStatic;
        private bool isDirectoryPathNonStatic;
        private bool isFilePathVolatile;

        /// <summary>
        /// Working members
        /// </summary>
        private const char PERIOD_CHAR = '.';

        private static System.Collections.Hashtable validDirectories;

        private StreamWriter[] openStreams;
        private string[] openFilePaths;
		private StreamWriter streamWriter;
        private FileInfo file;
        private string lastFilePath = null;
		#endregion

		#region Construction

        /// <summary>
        /// Constructs a default FileLogger. Set the log file path before opening it.
        /// </summary>
        public FileLogger() {
            m_eventFormatter = new PatternEventFormatter("{ts}{z}  [{ln:1w}]  {msg}{data}");
            ((PatternEventFormatter)m_eventFormatter).Suffix = "\n";
            FlatDataFormatter dataFormatter = new FlatDataFormatter();
            dataFormatter.Prefix = "  ";
            ((PatternEventFormatter)m_eventFormatter).DataFormatter = dataFormatter;

            IsBufferingEnabled = true;
            BufferSize = 1000;
            AutoFlushInterval = 10000;
        }

        /// <summary>
        /// Convenience constructor.
        /// </summary>
        public FileLogger(string _filePath) {
            FilePath = _filePath;
            m_eventFormatter = new PatternEventFormatter("{ts}{z}  [{ln:1w}]  {msg}{data}");
            ((PatternEventFormatter)m_eventFormatter).Suffix = "\n";
            FlatDataFormatter dataFormatter = new FlatDataFormatter();
            dataFormatter.Prefix = "  ";
            ((PatternEventFormatter)m_eventFormatter).DataFormatter = dataFormatter;

            IsBufferingEnabled = true;
            BufferSize = 1000;
            AutoFlushInterval = 10000;
        }

        /// <summary>
        /// Constructs a default FileLogger with the given file path and event formatting pattern.
        /// </summary>
        /// <exception cref="ArgumentNullException">If the pattern string is null.</exception>
        public FileLogger(string _filePath, string _outputPattern) {
            if (_outputPattern == null)
                throw new System.ArgumentNullException();

            FilePath = _filePath;
            m_eventFormatter = new PatternEventFormatter(_outputPattern);
            ((PatternEventFormatter)m_eventFormatter).Suffix = "\n";
            ((PatternEventFormatter)m_eventFormatter).DataFormatter = new FlatDataFormatter();

            IsBufferingEnabled = true;
            BufferSize = 1000;
            AutoFlushInterval = 10000;
        }
		#endregion

        #region Properties

        public bool IsFileClosingEnabled {
            get {
                return isFileClosingEnabled;
            }
            set {
                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("This property cannot be set while the logger is open");

                    isFileClosingEnabled = value;
                }
            }
        }

        /// <summary>
        /// Whether or not archiving of log files is enabled.
        /// </summary>
        public bool IsArchivingEnabled {
            get {
                return isArchivingEnabled;
            }
            set {
                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("Cannot set this property while the logger is open");

                    isArchivingEnabled = value;
                }
            }
        }

        /// <summary>
        /// Maximum file size though the logger will produce new archive files.
        /// </summary>
        public int MaximumFileSize {
            get {
                return maximumFileSize;
            }
            set {
                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("Cannot set this property while the logger is open");

                    // Values below 5120 bytes are raised to 5120, so archiving never triggers on a
                    // tiny file.
                    maximumFileSize = System.Math.Max(5120, value); //bytes
                }
            }
        }

        /// <summary>
        /// Archive directory path to write archived log files.
        /// </summary>
        public string ArchiveDirectoryPath {
            get {
                return archiveDirectoryPath;
            }
            set {
                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("Cannot set this property while the logger is open");

                    // A null value throws NullReferenceException here. A blank value clears the
                    // path, and AcquireResources then refuses to start while archiving is on.
                    value = value.Trim();
                    if (value.Length == 0)
                        archiveDirectoryPath = null;
                    else
                        archiveDirectoryPath = value;
                }
            }
        }

        /// <summary>
        /// Archived file extension for archived log files.
        /// </summary>
        public string ArchiveFileExtension {
            get {
                return archiveFileExtension;
            }
            set {
                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("Cannot set this property while the logger is open");

                    if (value == null) {
                        archiveFileExtension = null;
                        return;
                    }

                    // Only letters and digits are kept, and the result is lowercased. For example,
                    // " .Log! " becomes ".log". If nothing is left, the archive file has no
                    // extension.
                    StringBuilder s = new StringBuilder();
                    for (int i = 0; i < value.Length; ++i)
                        if (System.Char.IsLetterOrDigit(value, i))
                            s.Append(value[i]);
                    value = s.ToString().ToLower();

                    if (value.Length == 0)
                        archiveFileExtension = null;
                    else //add a period
                        archiveFileExtension = '.' + value;
                }
            }
        }

        /// <summary>
        /// Maximum number of file output streams that will remain open in
        /// dynamically path-ed mode.
        /// </summary>
        public int MaximumOpenFileCount {
            get {
                return maximumOpenFileCount;
            }
            set {
                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("Cannot set this property while the logger is open");

                    // The value sizes the open-stream arrays in AcquireResources, so at least one
                    // slot always exists.
                    maximumOpenFileCount = System.Math.Max(1, value);
                }
            }
        }

        /// <summary>
        /// File path of the log file either expressed as a constant or a path pattern.
        /// Cannot be set when the logger in is open.
        /// </summary>
        public string FilePath {
            get {
                return filePath;
            }
            set {
                // This check runs before the lock, so an invalid path is rejected even while the
                // logger is open.
                if (value == null || value.Trim().Equals(""))
                    throw new System.ArgumentException("Invalid file path");

                lock (monitor) {
                    if (IsOpen)
                        throw new System.ApplicationException("Cannot set this property while the logger is open");

                      filePath = value;
                      // The static, volatile and directory flags are derived once here. Every
                      // Write path branches on them, so they must stay in step with filePath.
                      pattern = new FilePathPattern(filePath);
                      isFilePathStatic = pattern.IsFilePathStatic;
                      if (isFilePathStatic)
                          file = new System.IO.FileInfo(filePath);
                      else
                          file = null;
                      isDirectoryPathNonStatic = !pattern.IsDirectoryPathStatic;
                      isFilePathVolatile = pattern.IsFilePathVolatile;
                }
            }
        }
        #endregion

		#region Private Support Methods

        protected override void AcquireResources() {
            //Make sure archive directory is set
            if (isArchivingEnabled) {
                if (archiveDirectoryPath == null)
                    throw new ApplicationException("Archiving is enabled, but no archive directory path is set-- cannot start");

                DirectoryInfo dir = new DirectoryInfo(archiveDirectoryPath);
                if (!dir.Exists)
                    dir.Create();

                // The trailing separator lets CreateArchiveFilePath append the file name directly.
                archiveDirectoryPath = dir.FullName + Path.DirectorySeparatorChar;
            }

            //Create arrays of resources
            openStreams = new StreamWriter[maximumOpenFileCount];
            openFilePaths = new string[maximumOpenFileCount];

            //Create the directory up front if its path does not depend on the events.
            if(pattern.IsDirectoryPathStatic) {
                // The directory part of the pattern does not depend on the event, so formatting
                // any placeholder event yields the real directory.
                FileInfo file = new FileInfo(pattern.Format(new Event(Level.Info, "dummy", null, null, null)));
                file.Directory.Create();
            }

            //Open output stream if filePath is static, not buffering and not closed between writes
            if(isFilePathStatic && !IsBufferingEnabled && !isFileClosingEnabled)
                streamWriter = new StreamWriter(filePath, true, m_encoding, 4096);
        }

        protected override void ReleaseResources() {
            if (streamWriter != null) {
                try {
                    streamWriter.Close();
                } catch {}
                // A closed writer is dropped, so the next Open or write opens a new one.
                streamWriter = null;
            }

            // This clears the static cache shared by all instances; the table is synchronized.
            validDirectories.Clear();
        }

		private string CreateArchiveFilePath(string fileName) {
			DateTime currentDateTime = DateTime.Now;

            StringBuilder s;
            string dir = archiveDirectoryPath;
            string ext = archiveFileExtension;
            if (ext == null) {
                // The capacity is a size hint only. StringBuilder grows if the cached date strings
                // are longer than 21 characters in total.
                s = new StringBuilder(dir.Length + fileName.Length + 21);
                s.Append(dir);
                s.Append(fileName);
                s.Append('.');
                // The date parts come from cached string tables indexed directly by the value, so
                // the year table must cover the current year and the other tables must cover 0 to
                // 59 and 0 to 999. A missing entry throws IndexOutOfRangeException here.
                s.Append(yearStrings[currentDateTime.Year]);
                s.Append(dateStrings[currentDateTime.Month]);
                s.Append(dateStrings[currentDateTime.Day]);
                s.Append(dateStrings[currentDateTime.Hour]);
                s.Append(dateStrings[currentDateTime.Minute]);
                s.Append(dateStrings[currentDateTime.Second]);
                s.Append(millisecondStrings[currentDateTime.Millisecond]);
                // A random 0 to 999 suffix follows the millisecond. Two archives of the same file
                // within one millisecond then differ unless both draws match.
                s.Append(millisecondStrings[random.Next(1000)]);
            }
            else {
                s = new StringBuilder(dir.Length + fileName.Length + 21 + ext.Length);
                s.Append(dir);
                s.Append(fileName);
                s.Append('.');
                s.Append(yearStrings[currentDateTime.Year]);
                s.Append(dateStrings[currentDateTime.Month]);
                s.Append(dateStrings[currentDateTime.Day]);
                s.Append(dateStrings[currentDateTime.Hour]);
                s.Append(dateStrings[currentDateTime.Minute]);
                s.Append(dateStrings[currentDateTime.Second]);
                s.Append(millisecondStrings[currentDateTime.Millisecond]);
                s.Append(millisecondStrings[random.Next(1000)]);
                s.Append(ext);
            }
            
            return s.ToString();
		}

		private void ArchiveFile(string filePath) {
            FileInfo file = new FileInfo(filePath);
            // A file is archived only once it is strictly larger than the limit. With the default
            // 10485760 bytes, a file of exactly 10 MiB stays in place.
            if (file.Length > maximumFileSize) {
                string archiveFile = CreateArchiveFilePath(file.Name);
                try {
                    // A failed move is swallowed. The file then keeps growing and is tried again
                    // on the next archive check.
                    file.MoveTo(archiveFile);
                } catch { }
            }
		}

		private void ValidateDirectory(string filePath) {
			DirectoryInfo dir = new FileInfo(filePath).Directory;
			// A directory that changes per event is created on every call. A directory that
			// changes only occasionally is created once and then remembered in the shared cache.
			if (pattern.IsDirectoryPathVolatile) {
				dir.Create();
			} else {
				string dirString = dir.FullName;
				if (!validDirectories.ContainsKey(dirString)) {
					dir.Create();
					// validDirectories is static and shared by every FileLogger instance, so it is
					// synchronized, and a directory another thread just added is set again, not
					// added twice. It is also cleared when any instance releases its resources, so
					// the cache holds only until the next release.
					validDirectories[dirString] = dirString;
				}
			}
		}

		#endregion

		#region Writer Implementation

        protected override void Write(Event _event) {
            if (isFilePathStatic) {
                if (isFileClosingEnabled) {
                    StreamWriter fileStream =  new StreamWriter(filePath, true, m_encoding, 256);
                    try {
                        fileStream.Write(m_eventFormatter.Format(_event));
                    } finally {
                        fileStream.Close();
                    }
                    if (isArchivingEnabled)
                        ArchiveFile(filePath);
                }
                else {
                    // streamWriter is opened only in AcquireResources when buffering is off. With
                    // buffering on and closing off, this single-event path has no stream to write
                    // to.
                    streamWriter.Write(m_eventFormatter.Format(_event));

                    if (isArchivingEnabled) {
                        // The flush happens first so that file.Length reflects what was just
                        // written; FileInfo caches its properties, so it is refreshed.
                        streamWriter.Flush();
                        file.Refresh();
                        if (file.Length > maximumFileSize) {
                            //close old stream
                            try {
                                streamWriter.Close();
                            } catch { }

                            //set streamWriter = null (to catch Error behavior below)
                            streamWriter = null;

                            //move old file
                            string archiveFile = CreateArchiveFilePath(file.Name);
                            try {
                                file.MoveTo(archiveFile);
                            } catch { }
                            // MoveTo points file at the archive; it goes on describing the log.
                            file = new FileInfo(filePath);

                            //open new stream
                            streamWriter = new StreamWriter(filePath, true, m_encoding, 4096);
                        }
                    }
                }
            } else {
                //if path not static, options are marginal
                if (isFilePathVolatile) {
                    // A volatile path is re-formatted on every event and written with a
                    // short-lived stream, so no handle is kept between events.
                    string fullPath = pattern.Format(_event);
                    if (isDirectoryPathNonStatic)
                        ValidateDirectory(fullPath);
                    StreamWriter fileStream = new StreamWriter(fullPath, true, m_encoding, 256);
                    try {
                        fileStream.Write(m_eventFormatter.Format(_event));
                    } finally {
                        fileStream.Close();
                    }
                    return;
                }

                string fileString = pattern.Format(_event);
                if (isDirectoryPathNonStatic)
                    ValidateDirectory(fileString);

                if (isFileClosingEnabled) {
                    StreamWriter fileStream = new StreamWriter(fileString, true, m_encoding, 256);
                    try {
                        fileStream.Write(m_eventFormatter.Format(_event));
                    } finally {
                        fileStream.Close();
                    }
                    if (isArchivingEnabled)
                        ArchiveFile(fileString);
                } else {
                    //open file if closed
                    if (streamWriter == null) {
                        streamWriter = new StreamWriter(fileString, true, m_encoding, 4096);
                        lastFilePath = fileString;
                    }
                    //check for path change
                    else if (!fileString.Equals(lastFilePath)) {
                        //close and archive old file, if applicable
                        streamWriter.Close();
                        if (isArchivingEnabled)
                            ArchiveFile(lastFilePath);
                        //open new file
                        streamWriter = new StreamWriter(fileString, true, m_encoding, 4096);
                        lastFilePath = fileString;
                    }
                    streamWriter.Write(m_eventFormatter.Format(_event));
                }
            }
        }

        private void WriteVolatile(Event _event) {
            string fullPath = pattern.Format(_event);
            if (isDirectoryPathNonStatic)
                ValidateDirectory(fullPath);
            StreamWriter fileStream = new StreamWriter(fullPath, true, m_encoding, 256);
            try {
                fileStream.Write(m_eventFormatter.Format(_event));
            } finally {
                fileStream.Close();
            }
        }

        protected override void Write(Event[] events, int length) {
            if (length == 0)
                return;

            if (isFilePathStatic) {
                // In static mode, a batch opens the file once, writes every event, closes it,
                // and then runs the archive check.
                StreamWriter staticStream = new StreamWriter(filePath, true, m_encoding, 8192);

                try {
                    for (int i = 0; i < length; ++i)
                        staticStream.Write(m_eventFormatter.Format(events[i]));
                } finally {
                    staticStream.Close();
                }
                if (isArchivingEnabled)
                    ArchiveFile(filePath);
                return;
            }

            if (isFilePathVolatile) {
                for (int i = 0; i < length; ++i) {
                    try {
                        // Each event is written on its own, so one failure is reported and the
                        // rest of the batch still gets written.
                        this.Write(events[i]);
                    } catch (Exception e){
                        ExceptionHandler.Handle(new LoggerException(this, events[i], e));
                    }
                }
                return;
            }

            string currentPath;
            Event currentEvent;
            StreamWriter fileStream; 

            int usedNow = 0;
            bool used;
            // openStreams is kept most-recently-used first and holds at most maximumOpenFileCount
            // entries. When a new path arrives with the list full, the last and least recently
            // used stream is closed and, when archiving is on, archived.
            for (int i = 0; i < length; ++i) {
                fileStream = null;
                currentEvent = events[i];
                currentPath = pattern.Format(currentEvent);

                //See if its already open
                used = false;
                for (int j = 0; j < usedNow; ++j) {
                    if (openFilePaths[j].Equals(currentPath)) {
                        try {
                            fileStream = openStreams[j];
                            fileStream.Write(m_eventFormatter.Format(currentEvent));
                            //reorganize this list (move up)
                            if (j > 0) {
                                openStreams[j] = openStreams[j - 1];
                                openFilePaths[j] = openFilePaths[j - 1];
                                openStreams[j - 1] = fileStream;
                                openFilePaths[j - 1] = currentPath;
                            }
                            used = true;
                        } catch {
                            try {
                                fileStream.Close();
                            } catch { }

                            //clean-up file array (move files over)
                            for (int k = j; k < usedNow - 1; ++k) {
                                openStreams[k] = openStreams[k + 1];
                                openFilePaths[k] = openFilePaths[k + 1];
                            }
                            openStreams[usedNow - 1] = null;
                            openFilePaths[usedNow - 1] = null;
                            usedNow--;
                        }
                        break;
                    }
                }

                //make a new file if the one we want doesn't exist
                if (!used) {
                    if (!pattern.IsDirectoryPathStatic)
                        ValidateDirectory(currentPath);

                    //try to write a new stream
                    try {
                        fileStream = new StreamWriter(currentPath, true, m_encoding, 8192);
                        fileStream.Write(m_eventFormatter.Format(currentEvent));
                    } catch (Exception exception) {
                        try {
                            // If the constructor itself threw, fileStream is null. The resulting
                            // exception is swallowed by the empty catch.
                            fileStream.Close();
                        } catch { }
                        ExceptionHandler.Handle(new LoggerException(this, currentEvent, exception));
                        continue;
                    }

                    //append the new stream, move it to the top of the list
                    if (usedNow == maximumOpenFileCount) { //array is full
                        //close the last stream
                        try {
                            openStreams[usedNow - 1].Close();
                        } catch { }
                        if (isArchivingEnabled)
                            ArchiveFile(openFilePaths[usedNow - 1]);

                        //put new stream at the beginning of the list
                        for (int j = usedNow - 1; j > 0; --j) {
                            openStreams[j] = openStreams[j - 1];
                            openFilePaths[j] = openFilePaths[j - 1];
                        }
                        openStreams[0] = fileStream;
                        openFilePaths[0] = currentPath;
                    } else {
                        //put new stream at the beginning of the list
                        for (int j = usedNow; j > 0; --j) {
                            openStreams[j] = openStreams[j - 1];
                            openFilePaths[j] = openFilePaths[j - 1];
                        }
                        openStreams[0] = fileStream;
                        openFilePaths[0] = currentPath;
                        usedNow++;
                    }
                }
            }

            //close files
            if (isArchivingEnabled) {
                for (int i = 0; i < usedNow; ++i) {
                    try {
                        openStreams[i].Close();
                    } catch { }
                    ArchiveFile(openFilePaths[i]);
                }
            } else {
                for (int i = 0; i < usedNow; ++i) {
                    try {
                        openStreams[i].Close();
                    } catch { }
                }
            }

            // Clearing only the used slots leaves the arrays empty for the next batch.
            Array.Clear(openStreams, 0, usedNow);
            Array.Clear(openFilePaths, 0, usedNow);
        }

        #endregion

		#region Constants
		private const string BLANK_STRING = "";
		private const string NEW_LINE = "\r\n";
		#endregion

		#region Static methods, Fields and Constructor

		// Initialize StringCaches as static to keep garbage minimal. 
		static FileLogger() {
			dateStrings = BrileTor.SystemFramework.Logging.Common.Constants.DateStrings;
			millisecondStrings = BrileTor.SystemFramework.Logging.Common.Constants.MillisecondStrings;
			yearStrings = BrileTor.SystemFramework.Logging.Common.Constants.YearStrings;
			// This is the shared directory cache. A capacity of 100 is only the initial size.
			FileLogger.validDirectories = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable(100));
		}

		#endregion
	}
}
