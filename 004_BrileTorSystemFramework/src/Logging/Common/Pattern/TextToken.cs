/*
 * Token holding literal pattern text; Parse emits these between placeholders.
 */
namespace BrileTor.SystemFramework.Logging.Common.Pattern {
	internal sealed class TextToken : Token {
		private TextToken() {
		}

		public TextToken(string _text) {
			type = TokenType.Text;
			text = _text;
		}
	}
}
