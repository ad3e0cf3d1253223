using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace Obrefen.UAT.ServerCore
{
	public class ClipboardHelper
	{
		/// <summary>
		/// The picture on the clipboard, as PNG bytes under the format "PNG", drawn on a bitmap of
		/// width x height; null when the clipboard holds none.
		/// </summary>
		public static Bitmap GetBitmapFromClipboard(IntPtr handle, int height, int width)
		{
			byte[] png = Clipboard.GetData("PNG") as byte[];
			if(png == null)
				return null;

			using(Image image = Image.FromStream(new MemoryStream(png)))
			{
				Bitmap bitmap = new Bitmap(width, height);
				using(Graphics g = Graphics.FromImage(bitmap))
				{
					g.DrawImage(image, 0, 0, width, height);
				}
				return bitmap;
			}
		}
	}
}
