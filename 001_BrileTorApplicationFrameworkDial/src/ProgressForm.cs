using System;
using System.Collections;
using System.Windows.Forms;

using BrileTor.SystemFramework;

namespace BrileTor.ApplicationFramework
{
	/// <summary>
	/// A form that a worker thread reports its progress to. The worker calls the
	/// IProgressCallback members; each is carried to the form's thread and handed to the
	/// matching Do* method, which a derived form overrides to show the progress. The worker's
	/// input and results travel in ObjectList, Document, Count and FileSize.
	/// </summary>
	public class ProgressForm : Form, IProgressCallback
	{
		#region Fields
		private delegate void RangeHandler(int minimum, int maximum);
		private delegate void ValueHandler(int val);
		private delegate void TextHandler(string text);
		private delegate void ObjectHandler(object doc);

		private ArrayList m_objectList;
		private object m_document;
		private int m_count;
		private float m_fileSize;
		private string m_titleRoot = "";
		private volatile bool m_isThreadRunning = false;
		private volatile bool m_isAborting = false;
		#endregion

		public ProgressForm()
		{
		}

		#region Properties
		/// <summary>
		/// The worker's input list, and its results when it ends.
		/// </summary>
		public ArrayList ObjectList
		{
			get { return m_objectList; }
			set { m_objectList = value; }
		}

		/// <summary>
		/// The document the worker fills or reads.
		/// </summary>
		public object Document
		{
			get { return m_document; }
			set { m_document = value; }
		}

		/// <summary>
		/// Number of items the worker handled.
		/// </summary>
		public int Count
		{
			get { return m_count; }
			set { m_count = value; }
		}

		/// <summary>
		/// Total size in kilobytes of the files the worker handled.
		/// </summary>
		public float FileSize
		{
			get { return m_fileSize; }
			set { m_fileSize = value; }
		}

		/// <summary>
		/// The progress text, to which the status is added.
		/// </summary>
		public string TitleRoot
		{
			get { return m_titleRoot; }
			set { m_titleRoot = value; }
		}

		/// <summary>
		/// Set when a worker begins; the derived form clears it when the work ends.
		/// </summary>
		public bool IsThreadRunning
		{
			get { return m_isThreadRunning; }
			set { m_isThreadRunning = value; }
		}
		#endregion

		/// <summary>
		/// Asks the running worker to stop: IsAborting turns true until the next Begin.
		/// </summary>
		public void AbortWork()
		{
			m_isAborting = true;
		}

		#region IProgressCallback
		public void Begin(int minimum, int maximum)
		{
			m_isAborting = false;
			m_isThreadRunning = true;
			Invoke(new RangeHandler(DoBegin), new object[] { minimum, maximum });
		}

		public void Begin()
		{
			m_isAborting = false;
			m_isThreadRunning = true;
			Invoke(new MethodInvoker(DoBegin));
		}

		public void SetRange(int minimum, int maximum)
		{
			Invoke(new RangeHandler(DoSetRange), new object[] { minimum, maximum });
		}

		public void SetText(string text)
		{
			Invoke(new TextHandler(DoSetText), new object[] { text });
		}

		public void ShowForm(object doc)
		{
			Invoke(new ObjectHandler(DoShowForm), new object[] { doc });
		}

		public void ShowPreview(object doc)
		{
			Invoke(new ObjectHandler(DoShowPreview), new object[] { doc });
		}

		public void StepTo(int val)
		{
			Invoke(new ValueHandler(DoStepTo), new object[] { val });
		}

		public void Increment(int val)
		{
			Invoke(new ValueHandler(DoIncrement), new object[] { val });
		}

		public bool IsAborting
		{
			get { return m_isAborting; }
		}

		public void End()
		{
			Invoke(new MethodInvoker(DoEnd));
		}

		public void PreviewEnd()
		{
			Invoke(new MethodInvoker(DoPreviewEnd));
		}
		#endregion

		#region Progress shown on the form's thread
		protected virtual void DoBegin(int minimum, int maximum)
		{
		}

		protected virtual void DoBegin()
		{
		}

		protected virtual void DoSetRange(int minimum, int maximum)
		{
		}

		protected virtual void DoSetText(string text)
		{
		}

		protected virtual void DoShowForm(object doc)
		{
		}

		protected virtual void DoShowPreview(object doc)
		{
		}

		protected virtual void DoStepTo(int val)
		{
		}

		protected virtual void DoIncrement(int val)
		{
		}

		protected virtual void DoEnd()
		{
		}

		protected virtual void DoPreviewEnd()
		{
		}

		protected virtual void UpdateStatusText(int count)
		{
		}
		#endregion
	}
}
