using System;
using System.Text;


namespace BrileTor.SystemFramework.Logging.Common.Pattern
{
	/// <summary>
	/// Text is writable so a pattern can rewrite it after parsing; FilePathPattern escapes literal
	/// text in place.
	/// </summary>
	abstract class Token
	{
		protected string text;
		protected TokenType type;	

		/// <summary>
		/// Protected constructor.
		/// </summary>
		protected Token()
		{
		}
 
		/// <summary>
		/// Returns the token type.
		/// </summary>
		public TokenType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Read/write property that returns/sets the text.
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		/// <summary>
		/// Default for literal tokens: the event is ignored and text is appended as is. A null text
		/// appends nothing.
		/// </summary>
		public virtual void Format(Event e, StringBuilder sb)
		{
			sb.Append(text);
		}

		public virtual string Format(Event e)
		{
			return text;
		}
	}
}
