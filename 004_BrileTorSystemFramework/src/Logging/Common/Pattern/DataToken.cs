namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	/// <summary>
	/// Data token contained in a pattern.
	/// </summary>
	internal sealed class DataToken : Token {
		/// <summary>
		/// Creates a Data token.
		/// This is a private constructor to prevent direct instantiation.
		/// </summary>
		private DataToken() : base() {
		}

		/// <summary>
		/// Creates a Data token.
		/// </summary>
		/// <param name="_text">Text.</param>
		public DataToken(string _text): this() {
			// A data token holds only its type and text. It has no width, alignment or case, and
			// does not override Format here.
			type = TokenType.Data;
			text = _text;
		}
	}
}
