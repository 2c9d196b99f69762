using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Web;
using System.Windows.Forms;

namespace BrileTor.SystemFramework
{
	/// <summary>
	/// Order fixes each unit's numeric value; insert new units only at the end.
	/// </summary>
	public enum Unit{UnitWorld, UnitDisplay, UnitPixel, UnitPoint, UnitInch, UnitDocument, 
						UnitMillimeter, UnitCentermeter, UnitMeter, UnitFeet, UnitTwips};
	public enum SelectMode{None, NetSelect, Move, Resize, Rotate};
	/// <summary>
	/// Represents a measurement and a unit of measure
	/// </summary>
	public struct Meas
	{
		public float Value;
		public Unit Unit;
	}
}
