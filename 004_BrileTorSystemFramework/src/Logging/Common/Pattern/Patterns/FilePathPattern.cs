using System;
using System.Text;

namespace BrileTor.SystemFramework.Logging.Common.Pattern.Patterns
{
	/// <summary>
	/// The pattern is used for supporting formatting file path patterns.
	/// </summary>
	sealed class FilePathPattern : Pattern
	{
        /// <summary>
        /// Replaced with '_' in literal pattern text. The slashes are left out so directory
        /// separators typed in the pattern survive. EscapeToken also replaces both slashes in
        /// property values, so a value cannot add a directory level.
        /// </summary>
        private const string INVALID_FILE_PATH_CHARS = ":*?\"<>|";

        private const char UNDERSCORE_CHAR  = '_';
        private const char COLON_CHAR       = ':';        
        private const char ASTERISK_CHAR    = '*';
        private const char QUESTION_MARK_CHAR = '?';
        private const char QUOTE_CHAR		= '\"';
        private const char LESS_THAN_CHAR   = '<';
        private const char GREATER_THAN_CHAR= '>';
        private const char PIPE_CHAR        = '|';
		private const char BACKSLASH_CHAR	= '\\';
		private const char FORWARD_SLASH_CHAR= '/';

		private const string BLANK_STRING = "";
		
        // Properties to determine dynamic formatting portion of the pattern.
        private bool isDirectoryPathStatic  = true;
        /// <summary>
        /// Static means no property token falls in that part, so it is identical for every event.
        /// Volatile means an ID, millisecond, time or timestamp value falls there, so it can differ
        /// from one event to the next. A Date property clears Static but does not set Volatile.
        /// </summary>
        private bool isDirectoryPathVolatile= false;
        private bool isFilePathStatic       = true;
        private bool isFilePathVolatile     = false;

		/// <summary>
		/// Only context and event properties are parsed. Event, message and data tokens are
		/// disabled.
		/// </summary>
		public FilePathPattern(string source) : base(source, true, true, false, false, false)
		{
            bool isDirectoryPath = false;
			// Walks backwards. Once a slash in text or a separator is seen, every earlier token
			// lies in the directory part. Any property token anywhere clears isFilePathStatic, so
			// the file path includes the directory.
			for(int i = tokens.Length - 1; i >=0; --i)
			{
				Token t = tokens[i];

				switch (t.Type)
				{					
					case TokenType.Text:
						if(t.Text.IndexOf(BACKSLASH_CHAR) >= 0 ||
							t.Text.IndexOf(FORWARD_SLASH_CHAR) >= 0)
						{
							isDirectoryPath = true;
						}
						// if this is the last token, we don't escape it.
                        if(i > 0)
						t.Text = Escape(t.Text);
						break;

					case TokenType.Separator:
                        //Escape the separator token if it's not the last token.
                        if(i > 0)
						t.Text = Escape(t.Text);
						// Everything before a separator belongs to the directory part.
						isDirectoryPath = true;						
						break;
				
					case TokenType.ContextProperty:
						if(isDirectoryPath)
						{
							isDirectoryPathStatic = false;
						}
						isFilePathStatic = false;
						break;

					case TokenType.EventProperty:
						if(isDirectoryPath)
						{
							isDirectoryPathStatic = false;
						}
						isFilePathStatic = false;

						switch(((EventPropertyToken)t).PropertyType)
						{
							case EventPropertyType.Date:							
								// Date is not volatile
								break;

							case EventPropertyType.ID:
							case EventPropertyType.Millisecond:
							case EventPropertyType.Time:
							case EventPropertyType.Timestamp:
								if(isDirectoryPath)
								{
									isDirectoryPathVolatile = true;
								}
								isFilePathVolatile = true;
								break;    
						}
						break;

					// Other token kinds mark the directory part as non-static but leave the file
					// path flags unchanged.
					default:
						if(isDirectoryPath)
						{
							isDirectoryPathStatic = false;
						}
						break;
				}
			}
		}
		
		public bool IsDirectoryPathStatic
		{
			get { return isDirectoryPathStatic; }
		}

		public bool IsDirectoryPathVolatile
		{
			get { return isDirectoryPathVolatile; }
		}

		public bool IsFilePathStatic
		{
			get { return isFilePathStatic; }
		}

		public bool IsFilePathVolatile
		{
			get { return isFilePathVolatile; }
		}

		/// <summary>
		/// Format the event based on this pattern.
		/// </summary>
		/// <param name="e">The event log which need to be formatted.</param>
		/// <returns>String of formatted pattern.</returns>
		public override string Format(Event e)
		{
			StringBuilder sb = new StringBuilder(80);

            Token t;
            // Consecutive separator tokens collapse. A repeat of the separator just appended is
            // dropped, so "\", "\" gives "\". Any text or property token in between resets this,
            // even one that formats to an empty string: "logs", "\", empty property, "\" gives
            // "logs\\".
            bool previousIsSeparator = false;
            string lastAppendedSeparator = null; // last separator appended
			for (int i = 0; i < tokens.Length; ++i)
			{
				// format each token
				t = tokens[i];

				switch(t.Type)
				{
					case TokenType.Text:
						sb.Append(t.Text);
                        previousIsSeparator = false;
						break;

					case TokenType.Separator:
                        // Compares only with the last separator appended, so "\", "/", "\" in a
                        // row are all kept.
                        if (!previousIsSeparator)
                        {
                            sb.Append(t.Text);
                            lastAppendedSeparator = t.Text;
                            previousIsSeparator = true;
                        }
                        else
                        {
                            //Current token is a separator and last token is also a separator.
                            if (!t.Text.Equals(lastAppendedSeparator))
                            {
                                //Current token is a separator and last token is also a separator.
                                //However, the two separators are different
                                sb.Append(t.Text);
                                lastAppendedSeparator = t.Text;
                            }
                            else
                            {                                
                                //Ignore this token. (token is not appended)
                            }
                        }
						break;

					case TokenType.ContextProperty:				
					case TokenType.EventProperty:
                        // Property values are escaped with slashes included. Token kinds not
                        // listed here add nothing to the path.
                        sb.Append(EscapeToken(t.Format(e)));
                        previousIsSeparator = false;
						break;
				}
			}
			return sb.ToString();
		}

        /// <summary>
        /// Append the formatted message to the specified StringBuilder
        /// </summary>
        /// <param name="e">Event</param>
        /// <param name="sb">StringBuilder</param>
        public override void Format(Event e, StringBuilder sb)
        {            
            // Same rules as Format(Event); keep both in step. Collapsing starts fresh on each call
            // and ignores whatever sb already ends with.
            Token t;
            bool previousIsSeparator = false;
            string lastAppendedSeparator = null; // last separator appended
            for (int i = 0; i < tokens.Length; ++i)
            {
                // format each token
                t = tokens[i];

                switch (t.Type)
                {
                    case TokenType.Text:
                        sb.Append(t.Text);
                        previousIsSeparator = false;
                        break;

                    case TokenType.Separator:
                        if (!previousIsSeparator)
                        {
                            sb.Append(t.Text);
                            lastAppendedSeparator = t.Text;
                            previousIsSeparator = true;
                        }
                        else
                        {
                            //Current token is a separator and last token is also a separator.
                            if (!t.Text.Equals(lastAppendedSeparator))
                            {
                                //Current token is a separator and last token is also a separator.
                                //However, the two separators are different
                                sb.Append(t.Text);
                                lastAppendedSeparator = t.Text;
                            }
                            else
                            {
                                //Ignore this token. (token is not appended)
                            }
                        }
                        break;

                    case TokenType.ContextProperty:
                    case TokenType.EventProperty:
                    sb.Append(EscapeToken(t.Format(e)));
                        previousIsSeparator = false;
                        break;
                }
            }            
        }
        

		/// <summary>
		/// Check for invalid characters in the pattern.
		/// </summary>
		/// <param name="s">String to fix.</param>
		/// <returns>Fixed string.</returns>
		private static string Escape(string s)
		{
			// Every listed character becomes '_', so "a:b|c" becomes "a_b_c". The IndexOf check
			// skips Replace when the character is absent.
			for (int i = 0; i < INVALID_FILE_PATH_CHARS.Length; ++i)
			{				
				if(s.IndexOf(INVALID_FILE_PATH_CHARS[i]) >= 0)
				{
					s = s.Replace(INVALID_FILE_PATH_CHARS[i], UNDERSCORE_CHAR);
				}
			}
			return s;
		}

        /// <summary>
        /// The same set plus '\' and '/', so "12:30/x" becomes "12_30_x". A null value throws
        /// NullReferenceException at the first IndexOf.
        /// </summary>
        private static string EscapeToken(string s)
        {
            if (s.IndexOf(COLON_CHAR) >= 0)
            {
                s = s.Replace(COLON_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(ASTERISK_CHAR) >= 0)
            {
                s = s.Replace(ASTERISK_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(QUESTION_MARK_CHAR) >= 0)
            {
                s = s.Replace(QUESTION_MARK_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(QUOTE_CHAR) >= 0)
            {
                s = s.Replace(QUOTE_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(LESS_THAN_CHAR) >= 0)
            {
                s = s.Replace(LESS_THAN_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(GREATER_THAN_CHAR) >= 0)
            {
                s = s.Replace(GREATER_THAN_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(PIPE_CHAR) >= 0)
            {
                s = s.Replace(PIPE_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(BACKSLASH_CHAR) >= 0)
            {
                s = s.Replace(BACKSLASH_CHAR, UNDERSCORE_CHAR);
            }
            if (s.IndexOf(FORWARD_SLASH_CHAR) >= 0)
            {
                s = s.Replace(FORWARD_SLASH_CHAR, UNDERSCORE_CHAR);
            }

            return s;
        }
    
    }
}
