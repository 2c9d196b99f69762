namespace BrileTor.ApplicationFramework.Documents
{
	/// <summary>
	/// One property of a photo, as the property list shows it.
	/// </summary>
	public class PhotoProperty
	{
		public PhotoProperty()
		{
		}

		public string Category { get; set; }

		public string Description { get; set; }

		public string Name { get; set; }

		public string Value { get; set; }
	}
}
