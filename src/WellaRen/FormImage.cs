/*
 * Shows one painting in its own window. The constructor renders the layer into a bitmap that the
 * form owns, and Shown measures the frame margins and sizes the window. MakeLayout then fits the
 * panel, the picture and the window to that bitmap. A 50 ms timer retries MakeLayout until it runs
 * without the UI lock, and Resize re-runs it, restarting the timer whenever the window state
 * changes. In fit mode the picture is zoomed; in full-size mode the panel scrolls and a drag
 * moves the view, while a click without movement toggles between the modes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.ControlDT;
using BRANENO.Lib.Geometric;

namespace WellaRen
{
	/// <summary>
	/// Window to view the paintings in the wall
	/// </summary>
	public partial class FormImage : Form
	{
		#region Member variables

		/// <summary>
		/// Interface to the parent window
		/// </summary>
		private FormMain ParentWindow;

		/// <summary>
		/// Setting Information
		/// </summary>
		private Vp6DesktopSetting Setting;

		/// <summary>
		/// Timer for various controls
		/// </summary>
		private Timer Timer;

		/// <summary>
		/// Bitmap of the painting
		/// </summary>
		private Bitmap BitmapPainting;

		/// <summary>
		/// File name of the picture
		/// </summary>
		private string Filename;

		/// <summary>
		/// Name of the creator
		/// </summary>
		private string PainterName;

		/// <summary>
		/// Lock of UI
		/// </summary>
		private CoreLockUI UiLocker = new CoreLockUI();

		/// <summary>
		/// Width of the mergin of window
		/// </summary>
		private int SizePadX;

		/// <summary>
		/// Height of the margin of window
		/// </summary>
		private int SizePadY;

		/// <summary>
		/// Initial window position
		/// </summary>
		private CoreRect WindowPos;

		#endregion

		#region Member variables/Variables to control the movement when clicking

		/// <summary>
		/// During a click?
		/// </summary>
		private Boolean IsButtonDown = false;

		/// <summary>
		/// Original Window Status (when shown)
		/// </summary>
		private FormWindowState OrgWindowState = new FormWindowState();

		/// <summary>
		/// Window position left
		/// </summary>
		private int OrgLocX;

		/// <summary>
		/// Window position up
		/// </summary>
		private int OrgLocY;

		/// <summary>
		/// Click position X
		/// </summary>
		private int OrgPointX;

		/// <summary>
		/// Click position Y
		/// </summary>
		private int OrgPointY;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public FormImage(FormMain parent, CoreBitmapLayer layer, string filename, string painterName, Vp6DesktopSetting setting, CoreRect winPos)
		{
			InitializeComponent();

			// Any exception here is only written to the console. The fields after the failing line
			// stay unset, the timer among them, and Shown then closes the form.
			try
			{
				// Stores the parameters to the member variables
				ParentWindow = parent;      // 親画面
				Setting = setting;          // 設定情報

				// 絵のビットマップを作成
				BitmapPainting = new Bitmap(layer.SizeX, layer.SizeY);
				// Draws the layer's pixels into the new bitmap at offset 0,0, so the bitmap
				// matches the layer size exactly.
				CoreBitmapLayerDT.Output(layer, BitmapPainting, null, 0, 0, null, true);

				// Set to PictureBox
				pictureMain.Image = BitmapPainting;
				// The window opens in fit mode, with the panel's scrolling off; MenuItemZoom_Click
				// switches both settings together.
				pictureMain.SizeMode = PictureBoxSizeMode.Zoom;
				panelMain.AutoScroll = false;

				// Store filename and painter name; a null name is kept as an empty one.
				Filename = string.Copy(filename ?? "");
				PainterName = string.Copy(painterName ?? "");

				WindowPos = winPos;

				// The timer starts disabled and only runs after FormImage_Shown, when the margins
				// it depends on are known.
				Timer = new System.Windows.Forms.Timer
				{
					Enabled = false,
					Interval = 50
				};

				// Define the timer event
				Timer.Tick += new EventHandler(TimerTick);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Exception/FormImage: {0}", ex);
			}
		}

		/// <summary>
		/// 画面を表示した直後に発生するイベント
		/// </summary>
		private void FormImage_Shown(object sender, EventArgs e)
		{
			// A painting the constructor could not make has nothing to show.
			if (Timer == null)
			{
				Close();
				return;
			}

			// Holding the lock makes the Resize events raised by the size changes below skip
			// MakeLayout, so layout is deferred to the timer.
			UiLocker.Lock(false);

			// 窓枠のマージンを算出
			SizePadX = Width - panelMain.Width;
			// The frame margin is the window size minus the panel size. For example, a window 816
			// wide with a panel 800 wide gives SizePadX = 16; MakeLayout adds this back when it
			// sizes the window.
			SizePadY = Height - panelMain.Height;

			// タイトルバーにファイル名＋サイズを追加
			Text = Text + System.IO.Path.GetFileNameWithoutExtension(Filename) + String.Format(" ({0} x {1})", BitmapPainting.Width, BitmapPainting.Height);

			// Store the window state (for monitoring modification)
			OrgWindowState = WindowState;

			// Size of the window
			if (WindowPos.Width() > 0 && WindowPos.Height() > 0)
			{
				// Starts the window square using the larger saved side, e.g. 600x400 becomes
				// 600x600; MakeLayout then trims it to the picture's proportions.
				int side = Math.Max(WindowPos.Width(), WindowPos.Height());
				Width = side;
				Height = side;
			}

			// Start the timer
			Timer.Start();

			UiLocker.UnLock(false);
		}

		/// <summary>
		/// Close window
		/// </summary>
		private void FormImage_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (BitmapPainting != null)
			{
				BitmapPainting.Dispose();
			}
		}

		/// <summary>
		/// Timer
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			// Monitor the window size, when it is determined, stop the timer
			if (MakeLayout())
			{
				// The timer stops only once MakeLayout has actually run, so a locked tick simply
				// retries 50 ms later.
				Timer.Stop();
			}
		}

		/// <summary>
		/// Determine the screen design
		/// </summary>
		private Boolean MakeLayout()
		{
			// Setting Width and Height below raises Resize, which calls back into MakeLayout;
			// while the lock is held those nested calls return false without changing anything.
			if (!UiLocker.IsLock && BitmapPainting != null)
			{
				UiLocker.Lock(false);

				int frWinSizX = Width;     // 窓枠を含めたサイズ
				int frWinSizY = Height;

				// The available client area is the window size minus the margins. After
				// CorrectProportion adjusts it against the bitmap's dimensions, its width and
				// height become the size of both the panel and the picture.
				CoreRect winCore = new CoreRect(0, 0, (frWinSizX - SizePadX), (frWinSizY - SizePadY));
				winCore.CorrectProportion(BitmapPainting.Width, BitmapPainting.Height, CoreRect.ProportionType.Normal);

				int sizePanelX = winCore.Width();
				int sizePanelY = winCore.Height();

				// パネルを合わせる
				panelMain.Bounds = new Rectangle(0, 0, sizePanelX, sizePanelY);

				// Set to the pictureMain
				pictureMain.Bounds = new Rectangle(0, 0, sizePanelX, sizePanelY);
				if (BitmapPainting != null && pictureMain.SizeMode == PictureBoxSizeMode.AutoSize)
				{
					// In full-size mode scrolling is enabled only if the client area is smaller
					// than the bitmap: a 500x400 area with a 1200x800 bitmap scrolls, while a
					// 1400x900 area does not.
					panelMain.AutoScroll = (sizePanelX < BitmapPainting.Width || sizePanelY < BitmapPainting.Height);
				}

				// 左上に配置
				pictureMain.Location = new Point(0, 0);

				// Reset the scroll position
				OrgLocX = panelMain.HorizontalScroll.Value = 0;
				// Each layout returns the view to the top-left corner and resets the drag origin
				// to match.
				OrgLocY = panelMain.VerticalScroll.Value = 0;

				// Correct window size
				if (Width != (sizePanelX + SizePadX) || Height != (sizePanelY + SizePadY))
				{
					// Resizes the frame so that its client area equals the adjusted rectangle plus
					// the margins; the Resize this raises is turned away by the lock.
					Width = sizePanelX + SizePadX;
					Height = sizePanelY + SizePadY;
				}

				// Update the window size
				if (WindowPos != null)
				{
					// Writes the final bounds back into WindowPos.
					WindowPos.Set(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
				}

				// Keeps the menu check mark in step with the current mode, including after
				// mouse-driven toggles.
				menuItemZoom.Checked = (pictureMain.SizeMode == PictureBoxSizeMode.Zoom);

				UiLocker.UnLock(false);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Change the window size
		/// </summary>
		private void FormImage_Resize(object sender, EventArgs e)
		{
			// Adjust screen design
			MakeLayout();

			// Check window state
			if (WindowState != OrgWindowState)
			{
				// Update the window state
				OrgWindowState = WindowState;

				// Re-adjust the layout with the timer
				Timer.Start();
			}
		}

		/// <summary>
		/// Move mouse
		/// </summary>
		private void pictureMain_MouseMove(object sender, MouseEventArgs e)
		{
			// Check mouse is down
			if (IsButtonDown)
			{
				// Cursor.Position gives screen coordinates, which stay stable, unlike e.X and e.Y,
				// which are relative to pictureMain and move as the panel scrolls. Dragging the
				// mouse left by 30 px gives diffX = 30 and scrolls the view 30 px right.
				int diffX = OrgPointX - Cursor.Position.X;
				int diffY = OrgPointY - Cursor.Position.Y;

				int newX = Math.Max(0, OrgLocX + diffX);
				int newY = Math.Max(0, OrgLocY + diffY);

				// Clamps the new scroll value between 0 and the scrollbar maximum before assigning
				// it.
				newX = Math.Min(newX, panelMain.HorizontalScroll.Maximum);
				newY = Math.Min(newY, panelMain.VerticalScroll.Maximum);

				panelMain.HorizontalScroll.Value = newX;
				panelMain.VerticalScroll.Value = newY;
			}
		}

		/// <summary>
		/// Mouse down
		/// </summary>
		private void pictureMain_MouseDown(object sender, MouseEventArgs e)
		{
			// Check window can scroll and mouse is not down
			if (panelMain.AutoScroll && !IsButtonDown)
			{
				// Store state and original position of mouse clicking
				IsButtonDown = true;
				// Capturing the mouse keeps move and up events coming to the picture even when the
				// cursor leaves it during a drag.
				pictureMain.Capture = true;
				OrgPointX = Cursor.Position.X;
				OrgPointY = Cursor.Position.Y;

				// Store position of window
				OrgLocX = panelMain.HorizontalScroll.Value;
				// Records the scroll offsets at press time; MouseMove adds the cursor delta to
				// these values.
				OrgLocY = panelMain.VerticalScroll.Value;
			}
		}

		/// <summary>
		/// Mouse up
		/// </summary>
		private void pictureMain_MouseUp(object sender, MouseEventArgs e)
		{
			// Check mouse is down
			if (IsButtonDown)
			{
				// Store the state of the mouse button
				IsButtonDown = false;
				pictureMain.Capture = false;

				// Check intention of up
				int diffX = OrgPointX - Cursor.Position.X;
				int diffY = OrgPointY - Cursor.Position.Y;

				// Movement under 2 px on both axes counts as a click rather than a drag, and
				// toggles the zoom mode.
				if (Math.Abs(diffX) < 2 && Math.Abs(diffY) < 2)
				{
					MenuItemZoom_Click(sender, e);
				}
			}
			else
			{
				// With no drag in progress, for example in fit mode where the panel does not
				// scroll, every mouse release toggles the mode.
				MenuItemZoom_Click(sender, e);
			}
		}

		/// <summary>
		/// Click the save as button
		/// </summary>
		private void MenuItemSave_Click(object sender, EventArgs e)
		{
			saveFileDialogPaint.InitialDirectory = Setting.PathPaint;
			// Suggests a name built from the file name and the painter's name, e.g. a file
			// "picture.png" by painter "P" becomes "picture_P.jpg".
			saveFileDialogPaint.FileName = String.Format("{0}_{1}.jpg", System.IO.Path.GetFileNameWithoutExtension(Filename), PainterName);
			DialogResult result = saveFileDialogPaint.ShowDialog();
			if (result == DialogResult.OK)
			{
				CoreBitmapLayerDT.SaveBitmap(saveFileDialogPaint.FileName, BitmapPainting);
				// Saving the chosen directory into the settings makes the next save dialog open
				// there.
				Setting.PathPaint = System.IO.Path.GetDirectoryName(saveFileDialogPaint.FileName);
			}
		}

		/// <summary>
		/// Click the print button
		/// </summary>
		private void MenuItemPrint_Click(object sender, EventArgs e)
		{
			// Make print document
			System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();

			// Define eventhandler
			pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(pd_PrintPage);

			// 横長ならば横向きに印刷
			if (BitmapPainting.Width >= BitmapPainting.Height)
			{
				// A picture at least as wide as it is tall prints in landscape, so a square
				// picture prints landscape too.
				pd.DefaultPageSettings.Landscape = true;
			}
			else
			{
				pd.DefaultPageSettings.Landscape = false;
			}

			System.Windows.Forms.PrintDialog printDialog1 = new System.Windows.Forms.PrintDialog();
			printDialog1.Document = pd;
			printDialog1.UseEXDialog = true;

			//印刷ダイアログを表示する
			if (printDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Printing starts only if the dialog is confirmed; the page is then drawn by
				// pd_PrintPage.
				pd.Print();
			}
			printDialog1.Dispose();
			pd.Dispose();
		}

		/// <summary>
		/// Print eventhandler
		/// </summary>
		private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			//余白を除いた印刷可能な領域を取得する
			CoreRect corerect = new CoreRect(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Right, e.MarginBounds.Bottom);
			// Fits the page's margin area, adjusted against the bitmap's width and height, and
			// draws the picture into the result.
			corerect.CorrectProportion(BitmapPainting.Width, BitmapPainting.Height, CoreRect.ProportionType.Normal);

			Rectangle newrect = new Rectangle(corerect.x1, corerect.y1, corerect.Width(), corerect.Height());

			e.Graphics.DrawImage(BitmapPainting, newrect);
			// The whole picture goes on a single page.
			e.HasMorePages = false;
		}

		/// <summary>
		/// Zoom in/out the painting
		/// </summary>
		private void MenuItemZoom_Click(object sender, EventArgs e)
		{
			// Change the sizemode of pictureMain
			if (pictureMain.SizeMode == PictureBoxSizeMode.Zoom)
			{
				// Full-size mode shows the bitmap at its own size and turns scrolling on;
				// MakeLayout then turns scrolling back off if the window is large enough.
				pictureMain.SizeMode = PictureBoxSizeMode.AutoSize;
				panelMain.AutoScroll = true;
			}
			else
			{
				pictureMain.SizeMode = PictureBoxSizeMode.Zoom;
				panelMain.AutoScroll = false;
			}

			// Adjust the screen design
			MakeLayout();
		}

		/// <summary>
		/// Show the help
		/// </summary>
		private void menuItemHelp_Click(object sender, EventArgs e)
		{
			// Help opening is delegated to the parent window, with this form passed along.
			ParentWindow.OpenHelp("tableau", this);
		}

		/// <summary>
		/// Copy the photo
		/// </summary>
		private void menuItemCopy_Click(object sender, EventArgs e)
		{
			// Copies the bitmap that the window displays to the clipboard. The clipboard gets its
			// own copy: under Mono it keeps the object it is given, and the window disposes its
			// bitmap when it closes.
			Clipboard.SetImage(new Bitmap(BitmapPainting));
		}
	}
}
