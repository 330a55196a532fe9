/*
 * A Windows Forms control that shows a drawing file in an Lcad window filling its whole client
 * area. Load creates the window, sizes it, sets an initial zoom and creates the C_Drawing. If
 * FileName then names an existing file, Load shows it through UpdateWnd, so a name set before Load
 * is shown once the control loads. UpdateWnd loads a file into the drawing, mirrors it, zooms to
 * its extents and sets window display flags. Clear instead shows a fresh empty drawing kept in
 * hClearDrawing, and Close deletes the drawing before shutting the library down.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace MyCAM.MyCAD
{
    public class UC_Visualization : UserControl
    {
        //-----------------------------------------------------------------
        // Public methods
        //-----------------------------------------------------------------
        public UC_Visualization()
        {
            InitializeComponent();
            Load += UC_Visualization_Load;
            Resize += UC_Visualization_Resize;
        }

        /// <summary>
        /// Public, so code outside the control can send its own commands to the window.
        /// </summary>
        public IntPtr hLcWnd;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FileName { get; set; } = "";

        //-----------------------------------------------------------------
        // Private methods
        //-----------------------------------------------------------------
        private C_Drawing myDrawing { get; set; }

        private void UC_Visualization_Load(object? sender, EventArgs e)
        {
            hLcWnd = Lcad.CreateWindow(Handle, 16);
            UC_Visualization_Resize(sender, e);

            Lcad.WndZoomRect(hLcWnd, 0.0, 0.0, 100.0, 100.0);
            Lcad.WndSetFocus(hLcWnd);
            // The drawing is created last because it needs the window handle; until then UpdateWnd
            // only records the name.
            myDrawing = new C_Drawing(hLcWnd);

            if (File.Exists(FileName))
                UpdateWnd(FileName);
        }
        private void UC_Visualization_Resize(object? sender, EventArgs e)
        {
            int top = 0;
            int left = 0;
            int width = ClientSize.Width;
            int height = ClientSize.Height;
            Lcad.WndResize(hLcWnd, top, left, width, height);
        }

        public void Close()
        {
            // The drawing is deleted while the library still runs; before Load there is none.
            myDrawing?.Delete();
            Lcad.Uninitialize(true);
        }

        /// <summary>
        /// The empty drawing the last Clear shows.
        /// </summary>
        private IntPtr hClearDrawing;

        public void Clear()
        {
            // Clear works on a new drawing handle rather than on myDrawing; the previous call's
            // one is deleted.
            if (hClearDrawing != IntPtr.Zero) Lcad.DeleteDrawing(hClearDrawing);
            hClearDrawing = Lcad.CreateDrawing();
            Lcad.DrwNew(hClearDrawing, "", hLcWnd);
        }
        public void UpdateWnd(string filename)
        {
            FileName = filename;
            // Before Load there is no drawing: the name is stored and the load happens later in
            // Load if the file exists.
            if (myDrawing != null)
            {
                Lcad.DrwLoad(myDrawing.Handle, filename, hLcWnd);
                // Mirror runs before the extents are read, so the zoom on the next line fits the
                // drawing in its mirrored form.
                myDrawing.Mirror(false);
                Lcad.WndZoomRect(hLcWnd, myDrawing.XMin, myDrawing.YMin, myDrawing.XMax, myDrawing.YMax);
                Lcad.PropPutBool(hLcWnd, 356, true);
                Lcad.PropPutBool(hLcWnd, 352, false);
                Lcad.PropPutBool(hLcWnd, 371, false);
                Lcad.PropPutBool(hLcWnd, 383, false);
                Lcad.WndExeCommand(hLcWnd, 474, 0);
            }
        }
        /// <summary>
        /// Both sizes come from myDrawing and throw a NullReferenceException before Load.
        /// </summary>
        public double dWidth { get { return myDrawing.Width; } }
        public double dHeight { get { return myDrawing.Height; } }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
        private System.ComponentModel.IContainer components = null;
    }

}
