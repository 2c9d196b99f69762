namespace BrileTor.SystemFramework
{
	/// <summary>
	/// This interface needs to be implemented to sending progress information to
	/// a calling method
	/// </summary>
	public interface IProgressCallback 
	{
		void Begin	(int minimum, int maximum);
		void Begin	();
		void SetRange(int minimum, int maximum);
		void SetText(string text);
		void ShowForm(object doc);
		void ShowPreview(object doc);
		void StepTo(int val);
		void Increment(int val);
		/// <summary>
		/// Long tasks should poll this and stop early when it is true.
		/// </summary>
		bool IsAborting { get; }
		/// <summary>
		/// End pairs with Begin, and PreviewEnd pairs with ShowPreview.
		/// </summary>
		void End();
		void PreviewEnd();
	} 
}
