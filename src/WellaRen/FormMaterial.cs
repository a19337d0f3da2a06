/*
 * Lets the user pick one of 20 texture samples for the current rack slot. On first show it
 * restores the saved window bounds, builds a CoreGuiSelectImage over pictureMaterial with the
 * slot's current material selected, and fills each cell from a jpg asset. Resize and maximize
 * events rebuild that grid. Hovering puts the localized material name in the title. A click writes
 * the chosen index into SlotRequest for the active slot and closes the window, and the window
 * state kept in AppVp.SettingApp carries over to the next opening.
 */
using System;
using System.Windows.Forms;

using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.ControlDT;
using BRANENO.Lib.FileDT;
using System.Resources;

namespace WellaRen
{
    public partial class FormMaterial : Form
    {
        private const int Space = 4;

        private FormMain ParentWindow;
        private AppVp6Desktop AppVp;
        private ResourceManager LocRM;

        /// <summary>
        /// Stays null until the form is first shown, so the resize handlers skip the Resize raised
        /// by SetBounds in Shown, before the grid exists.
        /// </summary>
        private CoreGuiSelectImage ControlMaterial;
        private CoreBitmapLayer LayerImage;
        /// <summary>
        /// Designer title captured before SetTitle changes Text, so each hover builds the title
        /// from the same base instead of appending to the last one.
        /// </summary>
        private string TitleBase;

        public FormMaterial(FormMain parentWindow,AppVp6Desktop vp)
        {
            InitializeComponent();

            ParentWindow = parentWindow;
            AppVp = vp;
            LocRM = ParentWindow.LocRM;

            LayerImage = new CoreBitmapLayer(10);
            TitleBase = string.Copy(Text);
       }
        private void FormMaterial_Shown(object sender, EventArgs e)
        {
            if (AppVp.SettingApp.WindowMaterial.Width > 0 && AppVp.SettingApp.WindowMaterial.Height > 0)
            {
                SetBounds(AppVp.SettingApp.WindowMaterial.X, AppVp.SettingApp.WindowMaterial.Y, AppVp.SettingApp.WindowMaterial.Width, AppVp.SettingApp.WindowMaterial.Height);
            }
            if (AppVp.SettingApp.IsWindowMaterialMaximized == true)
            {
                WindowState = FormWindowState.Maximized;
            }

            // The active rack maps to a slot, and column 0 of SlotRequest for that slot holds its
            // material index; the click handler writes back to the same cell.
            int indexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
            int index = AppVp.SettingApp.SlotRequest[indexSlot, (int)VpRequest.Index.Material];
            ControlMaterial = new CoreGuiSelectImage();
            // The 20 cells set up here match the 20 indices UpdateListImage loads.
            ControlMaterial.Setup(pictureMaterial, Space, 100, 100, 0, Globals.NumberOfMaterial, index);
            UpdateListImage();
            SetTitle();
        }
        private void FormMaterial_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppVp.SettingApp.IsWindowMaterialMaximized = (WindowState == FormWindowState.Maximized);
            // While maximized, Resize has stored the maximized Bounds, so RestoreBounds replaces
            // them and the next opening sets the normal size before maximizing again.
            if (AppVp.SettingApp.IsWindowMaterialMaximized == true)
            {
                AppVp.SettingApp.WindowMaterial.X = RestoreBounds.Left;
                AppVp.SettingApp.WindowMaterial.Y = RestoreBounds.Top;
                AppVp.SettingApp.WindowMaterial.Width = RestoreBounds.Width;
                AppVp.SettingApp.WindowMaterial.Height = RestoreBounds.Height;
            }
            else
            {
                // A move raises no Resize, so the place is stored here too.
                AppVp.SettingApp.WindowMaterial.X = Bounds.Left;
                AppVp.SettingApp.WindowMaterial.Y = Bounds.Top;
                AppVp.SettingApp.WindowMaterial.Width = Bounds.Width;
                AppVp.SettingApp.WindowMaterial.Height = Bounds.Height;
            }

        }

        private void FormMaterial_Resize(object sender, EventArgs e)
        {
            if (ControlMaterial != null)
            {
                // Compares with the size last stored, so a move only saves the position; e.g.
                // stored 800x600 dragged to 900x600 rebuilds the grid, then stores 900x600.
                if (AppVp.SettingApp.WindowMaterial.Width != Bounds.Width || AppVp.SettingApp.WindowMaterial.Height != Bounds.Height)
                {
                    //Update
                    UpdateListImage();
                }
                AppVp.SettingApp.WindowMaterial.X = Bounds.Left;
                AppVp.SettingApp.WindowMaterial.Y = Bounds.Top;
                AppVp.SettingApp.WindowMaterial.Width = Bounds.Width;
                AppVp.SettingApp.WindowMaterial.Height = Bounds.Height;
            }
        }
        private void FormMaterial_SizeChanged(object sender, EventArgs e)
        {
            if (ControlMaterial != null)
            {
                // Maximize and restore are caught here by comparing with the saved flag, so each
                // toggle rebuilds the grid once.
                if (AppVp.SettingApp.IsWindowMaterialMaximized != (WindowState == FormWindowState.Maximized))
                {
                    AppVp.SettingApp.IsWindowMaterialMaximized = (WindowState == FormWindowState.Maximized);

                    //update
                    UpdateListImage();
                }
            }
        }
        private void UpdateListImage()
        {
            // Images load only when MakeLayout returns true; a sample whose path cannot be made or
            // whose load fails is skipped and its cell keeps what it had.
            if (ControlMaterial.MakeLayout() == true)
            {
                for (int index = 0; index < Globals.NumberOfMaterial; ++index)
                {
                    string name, path;
                    name = AppVp.GetMaterialName(index);
                    if ((CoreFileDT.MakePath(out path, name, "jpg", CoreFileDT.LocationType.Assets) == true)
                    && (CoreBitmapLayerDT.Load(path, LayerImage, null, 0, 0, null, true, false) == true))
                    {
                        ControlMaterial.SetImage(index, LayerImage);
                    }
                }
            }
        }
        private void SetTitle()
        {
            int index = ControlMaterial.Index;
            string nameMaterial = AppVp.GetMaterialName(index);
            // The material name is used as the resource key; a missing key gives null, which
            // string.Format prints as empty, leaving the title ending in " - ".
            string localizedMaterial = LocRM.GetString(nameMaterial);
            Text = string.Format("{0} - {1}", TitleBase,  localizedMaterial);
        }
        private void pictureMaterial_MouseMove(object sender, MouseEventArgs e)
        {
            // Screen coordinates from Cursor.Position are passed, not the control-relative
            // e.Location.
            ControlMaterial.EditMouseMove(Cursor.Position);
            SetTitle();
        }

        private void pictureMaterial_Click(object sender, EventArgs e)
        {
            int index = ControlMaterial.EditMouseClick(Cursor.Position);
            int indexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
            AppVp.SettingApp.SlotRequest[indexSlot, (int)VpRequest.Index.Material] = index;
            Close();
        }

        private void pictureMaterial_MouseLeave(object sender, EventArgs e)
        {
            ControlMaterial.Draw(true);
        }

    }
}
