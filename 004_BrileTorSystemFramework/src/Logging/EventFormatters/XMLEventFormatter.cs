using System;
using System.IO;
using System.Xml;

using BrileTor.SystemFramework.Logging.DataFormatters;

namespace BrileTor.SystemFramework.Logging.EventFormatters
{
	/// <summary>
	/// Formats an event as an XML element:
	/// <pre>
	/// &lt;event timestamp="..." level="..." priority="..." [id, category, code]&gt;
	///   &lt;message&gt;...&lt;/message&gt;
	///   &lt;context systemName="..." applicationName="..." userName="..." threadName="..."&gt;
	///     &lt;property name="..."&gt;...&lt;/property&gt;
	///   &lt;/context&gt;
	///   &lt;data&gt;...&lt;/data&gt;
	/// &lt;/event&gt;
	/// </pre>
	/// The context and data elements appear only when the event has them; the data is written
	/// as a TreeDataFormatter formats it.
	/// </summary>
	public class XMLEventFormatter : EventFormatter
	{
		private const string TIMESTAMP_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff";

		private DataFormatter dataFormatter = new TreeDataFormatter();

		public XMLEventFormatter()
		{
		}

		public override string Format(Event _event)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);

			writer.WriteStartElement("event");
			writer.WriteAttributeString("timestamp", _event.Timestamp.ToString(TIMESTAMP_FORMAT));
			if (_event.Level != null)
			{
				writer.WriteAttributeString("level", _event.Level.Name);
				writer.WriteAttributeString("priority", _event.Level.PriorityString);
			}
			WriteOptionalAttribute(writer, "id", _event.ID);
			WriteOptionalAttribute(writer, "category", _event.Category);
			WriteOptionalAttribute(writer, "code", _event.Code);

			writer.WriteElementString("message", _event.Message == null ? "" : _event.Message);

			Context context = _event.Context;
			if (context != null)
			{
				writer.WriteStartElement("context");
				WriteOptionalAttribute(writer, "systemName", context.SystemName);
				WriteOptionalAttribute(writer, "applicationName", context.ApplicationName);
				WriteOptionalAttribute(writer, "userName", context.UserName);
				WriteOptionalAttribute(writer, "threadName", context.ThreadName);
				for (int i = 0; i < context.PropertyCount; i++)
				{
					writer.WriteStartElement("property");
					writer.WriteAttributeString("name", context.GetPropertyName(i));
					writer.WriteString(context.GetProperty(i));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if (_event.Data != null)
				writer.WriteElementString("data", dataFormatter.Format(_event.Data));

			writer.WriteEndElement();
			writer.Flush();
			return text.ToString();
		}

		private static void WriteOptionalAttribute(XmlWriter writer, string name, string value)
		{
			if (value != null)
				writer.WriteAttributeString(name, value);
		}
	}
}
