/*
 * The tonal range a color balance acts on; ColorBalanceParam defaults to MIDTONES.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BrileTor.SystemFramework
{
	public enum TransferMode {SHADOWS,MIDTONES,HIGHLIGHTS};
}
