using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;

namespace BrileTor.PhotoDocument
{
	/// <summary>
	/// A fraction as EXIF stores it.
	/// </summary>
	public struct EXIFRational
	{
		public long Numerator;
		public long Denominator;

		public EXIFRational(long numerator, long denominator)
		{
			Numerator = numerator;
			Denominator = denominator;
		}
	}

	/// <summary>
	/// One EXIF property of a photo, read from its GDI+ property item, with its value parsed as
	/// a rational, a date or a string.
	/// </summary>
	public class EXIFPropertyItem
	{
		/// <summary>
		/// EXIF type of a signed rational; other rationals are unsigned.
		/// </summary>
		private const short SIGNED_RATIONAL = 10;
		private const string DATE_FORMAT = "yyyy:MM:dd HH:mm:ss";

		private KnownEXIFIDCodes m_code;
		private short m_type;
		private byte[] m_value;

		public EXIFPropertyItem(PropertyItem item)
		{
			m_code = (KnownEXIFIDCodes) item.Id;
			m_type = item.Type;
			m_value = item.Value == null ? new byte[0] : item.Value;
		}

		public KnownEXIFIDCodes EXIFCode
		{
			get { return m_code; }
		}

		/// <summary>
		/// The raw bytes, in the file's little-endian order as GDI+ hands them on.
		/// </summary>
		public byte[] Value
		{
			get { return m_value; }
		}

		/// <summary>
		/// The first rational of the value.
		/// </summary>
		public EXIFRational ParsedRational
		{
			get
			{
				if (m_type == SIGNED_RATIONAL)
					return new EXIFRational(BitConverter.ToInt32(m_value, 0), BitConverter.ToInt32(m_value, 4));
				return new EXIFRational(BitConverter.ToUInt32(m_value, 0), BitConverter.ToUInt32(m_value, 4));
			}
		}

		/// <summary>
		/// The value as an EXIF date, "yyyy:MM:dd HH:mm:ss".
		/// </summary>
		/// <exception cref="FormatException">If the value holds no such date.</exception>
		public DateTime ParsedDate
		{
			get { return DateTime.ParseExact(ParsedString, DATE_FORMAT, CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// The value as ASCII text, without its closing null.
		/// </summary>
		public string ParsedString
		{
			get { return Encoding.ASCII.GetString(m_value).TrimEnd('\0', ' '); }
		}
	}
}
