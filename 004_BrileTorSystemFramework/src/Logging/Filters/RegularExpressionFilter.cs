using System;
using System.Text.RegularExpressions;

namespace BrileTor.SystemFramework.Logging.Filters {
	/// <summary>
	/// A filter that filters on an event message using regular expressions.
	/// </summary>
	/// <remarks>
	/// Expression language syntax is described in <see cref='System.Text.RegularExpressions.Regex'/>.
	/// </remarks>
	/// <example>
	/// The following example shows how to use the RE filter.
	/// <code>Filter filter = new RegularExpressionFilter("{'message':'Sample text'}");</code>
	/// </example>
	public sealed class RegularExpressionFilter : Filter {
		/// <summary>Hides the Regex class instance.</summary>
		private Regex regex;

		/// <summary>Holds the regular expression that is matched against an event message.</summary>
		private string regularExpression;

		/// <summary>Utility constructor.</summary>
		private RegularExpressionFilter() {}

		/// <summary>Creates a filter with the given regular expression.</summary>
		/// <remarks>The compiled option is specified as default option to the
		/// <c>System.Text.RegularExpressions.Regex</c> class's constructor.</remarks>
		/// <param name="expression">Regular expression to be matched against an event's message.</param>
		/// <returns>A <see cref='RegularExpressionFilter'/> object.</returns>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="expression"/> parameter is null.</para>
		/// </exception>
		public RegularExpressionFilter(string expression) {
			// Null is rejected; an invalid pattern throws ArgumentException from the Regex
			// constructor.
			if (expression == null)
				throw new ArgumentNullException();

			regularExpression = expression;
			// This overload always uses RegexOptions.Compiled, which costs more to create and runs
			// faster afterwards.
			regex = new Regex(expression, RegexOptions.Compiled);
        }
        
		/// <summary>
		/// Creates a filter with the given regular expression, with explicit behaviour on
		/// the regular expression <paramref name="options"/>.
		/// </summary>
		/// <param name="expression">Regular expression to be matched against an event's message.</param>
		/// <param name="options">A regular expression evaluation option to be applied.</param>
		/// <returns>A <see cref='RegularExpressionFilter'/> object.</returns>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="expression"/> parameter is null.</para>
		/// </exception>
		public RegularExpressionFilter(string expression, RegexOptions options) {
			if (expression == null)
				throw new ArgumentNullException();

			regularExpression = expression;
			// The caller's options replace the default fully, so Compiled applies only when
			// included in options.
			regex = new Regex(expression, options);
        }

		/// <summary>
		/// Gets and sets the regular expression used to evaluate the match criteria
		/// with an event's message.
		/// </summary>
		/// <returns>A regular expression on some <c>Message</c>.</returns>
		/// <exception cref='ArgumentNullException'>
		/// <para>Thrown when <paramref name="value"/> parameter is null.</para>
		/// </exception>
		public string RegularExpression {
			get { return regularExpression; }
			set {
				if (value == null)
					throw new ArgumentNullException();

				// This locks on the instance, not on a private monitor, and Matches reads regex
				// without any lock.
				lock(this) {
					// The new Regex keeps the options of the current one. An invalid pattern
					// throws before either field changes.
					regex = new Regex(value, regex.Options);
					regularExpression = value;
				}
			}
		}

		/// <summary>
		/// Tests if the <paramref name="_event"/>'s <c>Message</c> value matches the regular
		/// expression of the filter.
		/// </summary>
		/// <returns>
		/// <c>true</c>, if the regular expression of the filter successfully evaluates against
		/// the given <paramref name="_event"/>'s message expression; <c>false</c>, otherwise.
		/// </returns>
		/// <remarks>
		/// <para>
		/// The <paramref name="_event"/>'s message expression matches the regular expression of the filter
		/// partially. since ^ and $ are not used in the regular expression pattern.
		/// If the regular expression has to be anchored to the entire message, then ^ and $
		/// constraints have to be specified accordingly.
		/// </para></remarks>
		protected override bool Matches(Event _event) {
			// A null message never matches, in either mode. IsMatch finds the pattern anywhere in
			// the message unless the pattern is anchored.
			if (_event.Message == null) return false;
			else return regex.IsMatch(_event.Message);
		} 
	}
}
