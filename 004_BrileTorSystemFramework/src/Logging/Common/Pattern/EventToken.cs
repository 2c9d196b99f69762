namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	/// <summary>
	/// Event token contained in a pattern.
	/// </summary>
	internal sealed class EventToken : Token {
		/// <summary>
		/// Creates an Event token.
		/// This is a private constructor to prevent direct instantiation.
		/// </summary>
		private EventToken() : base() {
		}

		/// <summary>
		/// Creates an Event token.
		/// </summary>
		/// <param name="_text">Text.</param>
		public EventToken(string _text): this() {
			// An event token holds only its type and text. It has no width, alignment or case, and
			// does not override Format here.
			type = TokenType.Event;
			text = _text;
		}
	}
}
