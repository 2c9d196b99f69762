// Stand-in for the photo properties library (JSG.PhotoPropertiesLibrary) that the photo browser
// reads a photo's EXIF properties with; that library is not to be had here. This replacement
// reads the tags a definitions file names from the photo's GDI+ property items, and writes them
// out as tagDatum elements.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace JSG.PhotoPropertiesLibrary
{
	/// <summary>
	/// How the analysis is written out.
	/// </summary>
	public class ResultOptions
	{
		private string m_xmlNamespace;
		private string m_xslTransform;
		private bool m_includeXSLT = false;

		/// <summary>
		/// Namespace of the written elements; none when empty.
		/// </summary>
		public string XMLNamespace
		{
			get { return m_xmlNamespace; }
			set { m_xmlNamespace = value; }
		}

		/// <summary>
		/// Address of the style sheet named at the top of the output when IncludeXSLT is set.
		/// </summary>
		public string XSLTransform
		{
			get { return m_xslTransform; }
			set { m_xslTransform = value; }
		}

		public bool IncludeXSLT
		{
			get { return m_includeXSLT; }
			set { m_includeXSLT = value; }
		}
	}

	/// <summary>
	/// Reads a photo's properties. Initialize loads the definitions of the tags to read: an XML
	/// file of tagDefinition elements with the attributes id (the EXIF tag id, decimal), category,
	/// name, description and, optionally, unit. Analyze reads a photo, and WriteXml writes one
	/// tagDatum for each defined tag the photo holds.
	/// </summary>
	public class PhotoProperties
	{
		private Hashtable m_definitions;
		private string m_errorMessage = string.Empty;
		private PropertyItem[] m_items;

		public PhotoProperties()
		{
		}

		/// <summary>
		/// Loads the tag definitions; false, with GetInitializeErrorMessage telling why, when
		/// they cannot be read.
		/// </summary>
		public bool Initialize(string xmlFile)
		{
			lock (this)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(xmlFile);
					Hashtable definitions = new Hashtable();
					foreach (XmlElement definition in doc.GetElementsByTagName("tagDefinition"))
						definitions[int.Parse(definition.GetAttribute("id"), CultureInfo.InvariantCulture)] = definition;
					m_definitions = definitions;
					m_errorMessage = string.Empty;
					return true;
				}
				catch (Exception e)
				{
					m_errorMessage = "The photo property definitions could not be read from '" + xmlFile + "': " + e.Message;
					return false;
				}
			}
		}

		public string GetInitializeErrorMessage()
		{
			return m_errorMessage;
		}

		/// <summary>
		/// Reads the properties of the photo <em>file</em>.
		/// </summary>
		/// <exception cref="InvalidOperationException">If the library is not initialized or the
		/// file is no photo it can read.</exception>
		public void Analyze(string file)
		{
			lock (this)
			{
				if (m_definitions == null)
					throw new InvalidOperationException("The library is not initialized");
				try
				{
					using (Image image = Image.FromFile(file))
						m_items = image.PropertyItems;
				}
				catch (Exception e)
				{
					m_items = null;
					throw new InvalidOperationException("'" + file + "' could not be analyzed: " + e.Message, e);
				}
			}
		}

		/// <summary>
		/// Writes the last analysis to <em>stream</em>, and closes it.
		/// </summary>
		public void WriteXml(Stream stream, ResultOptions options)
		{
			lock (this)
			{
				string ns = options.XMLNamespace == null ? "" : options.XMLNamespace;
				XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
				writer.WriteStartDocument();
				if (options.IncludeXSLT && options.XSLTransform != null)
					writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + options.XSLTransform + "\"");
				writer.WriteStartElement("photoProperties", ns);
				if (m_items != null)
				{
					foreach (PropertyItem item in m_items)
					{
						XmlElement definition = (XmlElement) m_definitions[item.Id];
						if (definition == null)
							continue;
						string unit = definition.GetAttribute("unit");
						writer.WriteStartElement("tagDatum", ns);
						writer.WriteAttributeString("id", item.Id.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("category", definition.GetAttribute("category"));
						writer.WriteElementString("name", ns, definition.GetAttribute("name"));
						writer.WriteElementString("description", ns, definition.GetAttribute("description"));
						writer.WriteElementString("value", ns, RawValue(item));
						writer.WriteElementString("prettyPrintValue", ns, PrettyValue(item) + (unit.Length > 0 ? " " + unit : ""));
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
		}

		#region Values
		private const short BYTE = 1, ASCII = 2, SHORT = 3, LONG = 4, RATIONAL = 5, SLONG = 9, SRATIONAL = 10;

		/// <summary>
		/// The value as stored: text, numbers, or fractions such as "10/2500", separated by
		/// spaces; bytes of other types in hexadecimal.
		/// </summary>
		private static string RawValue(PropertyItem item)
		{
			byte[] v = item.Value == null ? new byte[0] : item.Value;
			StringBuilder s = new StringBuilder();
			switch (item.Type)
			{
				case ASCII:
					return Encoding.ASCII.GetString(v).TrimEnd('\0', ' ');
				case SHORT:
					for (int i = 0; i + 2 <= v.Length; i += 2)
						s.Append(i > 0 ? " " : "").Append(BitConverter.ToUInt16(v, i));
					return s.ToString();
				case LONG:
				case SLONG:
					for (int i = 0; i + 4 <= v.Length; i += 4)
						s.Append(i > 0 ? " " : "").Append(item.Type == LONG ? (long) BitConverter.ToUInt32(v, i) : BitConverter.ToInt32(v, i));
					return s.ToString();
				case RATIONAL:
				case SRATIONAL:
					for (int i = 0; i + 8 <= v.Length; i += 8)
					{
						s.Append(i > 0 ? " " : "");
						if (item.Type == RATIONAL)
							s.Append(BitConverter.ToUInt32(v, i)).Append('/').Append(BitConverter.ToUInt32(v, i + 4));
						else
							s.Append(BitConverter.ToInt32(v, i)).Append('/').Append(BitConverter.ToInt32(v, i + 4));
					}
					return s.ToString();
				default:
					return BitConverter.ToString(v).Replace("-", " ");
			}
		}

		/// <summary>
		/// The value as read: fractions worked out, "0.004" for "10/2500", and bytes of text as
		/// text.
		/// </summary>
		private static string PrettyValue(PropertyItem item)
		{
			string raw = RawValue(item);
			if (item.Type == RATIONAL || item.Type == SRATIONAL)
			{
				StringBuilder s = new StringBuilder();
				foreach (string fraction in raw.Split(' '))
				{
					string[] parts = fraction.Split('/');
					double denominator = double.Parse(parts[1], CultureInfo.InvariantCulture);
					s.Append(s.Length > 0 ? " " : "");
					s.Append(denominator == 0 ? "-" : Math.Round(double.Parse(parts[0], CultureInfo.InvariantCulture) / denominator, 4).ToString(CultureInfo.InvariantCulture));
				}
				return s.ToString();
			}
			if (item.Type != BYTE && item.Type != ASCII && item.Type != SHORT && item.Type != LONG && item.Type != SLONG)
			{
				string text = Encoding.ASCII.GetString(item.Value == null ? new byte[0] : item.Value).TrimEnd('\0', ' ');
				bool printable = text.Length > 0;
				foreach (char c in text)
					printable &= c >= ' ' && c < 127;
				if (printable)
					return text;
			}
			return raw;
		}
		#endregion
	}
}
