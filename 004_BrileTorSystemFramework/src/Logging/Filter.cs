namespace BrileTor.SystemFramework.Logging
{
	/// <summary>
	/// Base of the event filters. An inclusive filter accepts the events that match it; an
	/// exclusive one accepts those that don't.
	/// </summary>
	public abstract class Filter
	{
		protected bool m_isInclusive = true;

		protected Filter()
		{
		}

		/// <summary>
		/// Inclusive or exclusive; a composite filter is an AND of its children when inclusive
		/// and an OR when exclusive.
		/// </summary>
		public bool IsInclusive
		{
			get { return m_isInclusive; }
			set { m_isInclusive = value; }
		}

		public virtual bool Accepts(Event _event)
		{
			return Matches(_event) == m_isInclusive;
		}

		/// <summary>
		/// Whether the event meets the filter's criteria; the base matches every event.
		/// </summary>
		protected virtual bool Matches(Event _event)
		{
			return true;
		}
	}
}
