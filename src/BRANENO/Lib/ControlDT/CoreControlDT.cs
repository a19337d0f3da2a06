/*
 * Small WinForms helpers: switching the current thread's culture, showing a bitmap layer in a
 * PictureBox, and toggling the wait cursor for one control or the whole application.
 */
using System.Windows.Forms;
using BRANENO.Lib.File;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using System.Drawing;

namespace BRANENO.Lib.ControlDT
{
	public class CoreLocale
	{

  		/// <summary>
  		/// Sets both format culture and UI culture, but only for the calling thread.
  		/// </summary>
  		public static void	SetLocaleUs()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture =
				new System.Globalization.CultureInfo("en-US");
			System.Threading.Thread.CurrentThread.CurrentUICulture =
				new System.Globalization.CultureInfo("en-US");
		}

  		public static void	SetLocaleJp()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture =
				new System.Globalization.CultureInfo("ja-JP");
			System.Threading.Thread.CurrentThread.CurrentUICulture =
				new System.Globalization.CultureInfo("ja-JP");
		}
	}
	public class CoreBitmapControl
	{
		/// <summary>
		/// Skips null or empty layers and renders the layer into a new Bitmap of the same size
		/// before showing it.
		/// </summary>
		public static void	SetBitmap(PictureBox picture, CoreBitmapLayer layer)
		{
			if(picture != null && layer != null && layer.SizeX > 0 && layer.SizeY > 0){
				System.Drawing.Bitmap		bitmap	= new System.Drawing.Bitmap(layer.SizeX, layer.SizeY);
				CoreBitmapLayerDT.Output(layer, bitmap, null, 0, 0, null, true);
				SetBitmap(picture, bitmap);
			}
		}
		/// <summary>
		/// The PictureBox gets its own copy, so the caller still owns the passed bitmap. The
		/// previous image is disposed before it is replaced.
		/// </summary>
		public static void	SetBitmap(PictureBox picture, System.Drawing.Bitmap bitmap)
		{
			if(picture != null && bitmap != null){
				if(picture.Image != null){
					picture.Image.Dispose();
					picture.Image	= null;
				}
				picture.Image	= new System.Drawing.Bitmap(bitmap);
			}
		}
	}
	public class CoreWaitCursor
	{
		/// <summary>
		/// With a control, it sets both the current cursor and that control's cursor. With null, it
		/// sets the wait cursor application-wide.
		/// </summary>
		public static void	Wait(Control form, bool isStart)
		{
			if(form != null){
			    if(isStart){
			        Cursor.Current = Cursors.WaitCursor;
			        form.Cursor = Cursors.WaitCursor;
			    }
			    else{
			        Cursor.Current = Cursors.Default;
			        form.Cursor = Cursors.Default;
			    }
			}
			else{
				Application.UseWaitCursor = isStart;
			}
		}
	}
}
