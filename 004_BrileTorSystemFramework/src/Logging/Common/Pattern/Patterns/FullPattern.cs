using System;
using System.Text;

namespace BrileTor.SystemFramework.Logging.Common.Pattern.Patterns
{

	/// <summary>
	/// The pattern is used for supporting detailed formatting.
	/// </summary>
	class FullPattern : Pattern
	{

        /// <summary>
        /// bufferSize is the starting capacity for the next Format(Event) result. It grows to the
        /// longest sampled result and drops back to 64 every 1500 calls.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 64;
        private const int SAMPLE_FREQUENCY = 5;
        private const int BUFFER_SIZE_RESET_FREQUENCY = 1500;
        private int bufferSize = DEFAULT_BUFFER_SIZE;
        private int sampleCount = 0;

        private DataFormatter dataFormatter;
		
		/// <summary>
		/// Constructor of FullPattern.
		/// </summary>
		/// <param name="_source">The string of pattern.</param>
		/// <exception>If the source is null, ArgumentNullException will be thrown.</exception>
		public FullPattern(string _source,
							DataFormatter _dataFormatter) :
										base(_source, true, true, false, true, true)
		{
			// Required because every Data token calls it during formatting.
			if (_dataFormatter == null)
			{
				throw new ArgumentNullException();
			}
			dataFormatter = _dataFormatter;
		}

		/// <summary>
		/// Write-only. It swaps the formatter used by later Format calls and rejects null.
		/// </summary>
		public DataFormatter DataFormatter
		{
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				dataFormatter = value;
			}
		}
		
		/// <summary>
		/// Format the event based on this pattern.
		/// </summary>
		/// <param name="e">The event log which need to be formatted.</param>
		/// <returns>String of formatted pattern.</returns>
		public override string Format(Event e)
		{
            StringBuilder sb = new StringBuilder(bufferSize);
			
			Token t;
			for (int i = 0; i < tokens.Length; ++i)
			{
				// format each token
				t = tokens[i];

				switch(t.Type)
				{
					case TokenType.Text:
					case TokenType.Separator:
                        sb.Append(t.Text);
						break;

					case TokenType.ContextProperty:
					case TokenType.EventProperty:
                        sb.Append(t.Format(e));
						break;

					case TokenType.Data:
                        sb.Append(dataFormatter.Format(e.Data));
						break;
		
					// Any other token kind, such as a message, formats itself.
					default:
						sb.Append(t.Format(e));
						break;
				}
			}

            // It was intended that the buffer did not grow above 256. However, some strings exceed this value.
            // If this is the case, the buffer size will increase permanently for this pattern thereafter.
            // It is important to get a good estimation of the buffer size, since double-the-size isn't a very space saving 
            // relationship.
            //
            // It was thought that buffer allocating may be more expensive than defaulting to a large buffer size constantly.
            // It is definitely worth-while to use a reasonably sized buffer.
            //
			if(++sampleCount % SAMPLE_FREQUENCY == 0)
            {
                int length = sb.Length;
                if(length > bufferSize)
                {
                    bufferSize = length;
                }
                // This reset prevents it from (for some reason) starting to allocate obscure large chunks of memory (which whould
                // never be freed as well).
                if(sampleCount >= BUFFER_SIZE_RESET_FREQUENCY)
                {
                    bufferSize = DEFAULT_BUFFER_SIZE;
                    sampleCount = 0;
                }
            }
			
			return sb.ToString();
		}

        /// <summary>
        /// Append the formatted event to the specified StringBuilder.
        /// </summary>
        /// <param name="e">Event</param>
        /// <param name="sb">StringBuilder</param>
		public override void Format(Event e, StringBuilder sb)
		{
			Token t;
			for (int i = 0; i < tokens.Length; ++i)
			{
				// format each token
				t = tokens[i];

				switch(t.Type)
				{
					case TokenType.Text:
					case TokenType.Separator:
                        sb.Append(t.Text);
						break;

					case TokenType.ContextProperty:
					case TokenType.EventProperty:
                        sb.Append(t.Format(e));
						break;

					case TokenType.Data:
                        sb.Append(dataFormatter.Format(e.Data));
						break;

					default:
						sb.Append(t.Format(e));
						break;
				}
			}
		}
	}
}
