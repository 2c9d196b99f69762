/*
 * Token holding a literal separator string, tagged with TokenType.Separator.
 */
namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	internal sealed class SeparatorToken : Token {
		private SeparatorToken() {
		}

		public SeparatorToken(string _text) {
			type = TokenType.Separator;
			text = _text;
		}
	}
}
