/*
 * A Windows Forms control that hosts an Lcad drawing window beside a properties panel and above a
 * four-cell status bar, and offers file, drawing, editing and zoom commands. Most commands send
 * numeric command codes to the window. On Load it registers a static event procedure, then creates
 * the window, panel and status bar, lays them out, creates the C_Drawing bound to the window and
 * applies window settings. The commands rely on the handles and the drawing created there. Static
 * handlers write cursor and view data to the shared status bar handle and react to clicks and grip
 * moves, and Close deletes the drawing before shutting the library down.
 */
using System;
using System.Windows.Forms;

namespace MyCAM.MyCAD
{
    public class UC_Edition : UserControl
    {
        //-----------------------------------------------------------------
        // Public methods
        //-----------------------------------------------------------------
        public UC_Edition()
        {
            InitializeComponent();
            Load += UC_Edition_Load;
            Resize += UC_Edition_Resize;
        }

        /// <summary>
        /// Width given to the properties panel on the left and the offset at which the drawing
        /// window starts; Resize reads it on every layout.
        /// </summary>
        int m_PropsWidth = 250;

        //-----------------------------------------------------------------
        // Private methods
        //-----------------------------------------------------------------
        private C_Drawing myDrawing { get; set; }
        /// <summary>
        /// The delegate is kept in a field so it stays referenced for as long as the control lives,
        /// since the library is handed it for later callbacks.
        /// </summary>
        private F_LCEVENT LcEvent;
        private IntPtr hLcWnd;
        private IntPtr hProps;
        /// <summary>
        /// Static because the static event handlers write to the status bar and cannot reach
        /// instance fields.
        /// </summary>
        static IntPtr hStatBar;

        private void UC_Edition_Load(object? sender, EventArgs e)
        {
            double Width;
            IntPtr HND0 = IntPtr.Zero;
            // The event procedure is registered for codes 105 and 103 before the window exists, so
            // events from the new window are routed to LcEventProc.
            LcEvent = LcEventProc;
            Lcad.EventSetProc(105, LcEvent, 0, HND0);
            Lcad.EventSetProc(103, LcEvent, 0, HND0);
            hLcWnd = Lcad.CreateWindow(Handle, 3);
            Width = Lcad.PropGetFloat(hLcWnd, 306);
            // The panel is created after the window so WndSetProps can link the two on the next
            // line.
            hProps = Lcad.CreateProps(Handle, 0);
            Lcad.WndSetProps(hLcWnd, hProps);
            // The status bar must exist before the explicit Resize call below, which positions it;
            // its cells are set up at offsets 0, 100, 200 and 350.
            hStatBar = Lcad.CreateStatbar(Handle);
            Lcad.StatbarCell(hStatBar, 1, 0);
            Lcad.StatbarCell(hStatBar, 2, 100);
            Lcad.StatbarCell(hStatBar, 3, 200);
            Lcad.StatbarCell(hStatBar, 4, 350);
            UC_Edition_Resize(sender, e);
            // C_Drawing takes the window handle, so it can only be built after CreateWindow; every
            // file and edit command below uses myDrawing and would throw a NullReferenceException
            // if called before Load.
            myDrawing = new C_Drawing(hLcWnd);
            Lcad.WndZoomRect(hLcWnd, 0.0, 0.0, 100.0, 100.0);
            Lcad.WndSetFocus(hLcWnd);
            Initialize();
        }

        private void UC_Edition_Resize(object? sender, EventArgs e)
        {
            int height, top, left, width, height2;
            IntPtr HND0 = IntPtr.Zero;

            // The integer property 32 read on a zero handle is used as the status bar height, and
            // both other areas are shortened by it.
            height = Lcad.PropGetInt(HND0, 32);
            top = 0;
            left = 0;
            width = m_PropsWidth;
            // Worked example with a 1000×600 client area and height 20: the panel gets width 250
            // and height 581; the drawing window gets offset 250, width 751 and height 581; the
            // status bar gets offset 580, width 1000 and height 20.
            height2 = ClientSize.Height - height + 1;
            Lcad.PropsResize(hProps, top, left, width, height2);
            top = m_PropsWidth;
            left = 0;
            width = ClientSize.Width - m_PropsWidth + 1;
            height2 = ClientSize.Height - height + 1;
            Lcad.WndResize(hLcWnd, top, left, width, height2);
            top = 0;
            left = ClientSize.Height - height;
            width = ClientSize.Width;
            height2 = height;
            Lcad.StatbarResize(hStatBar, top, left, width, height2);
        }

        public void Close()
        {
            // The drawing is deleted while the library still runs; before Load there is none.
            myDrawing?.Delete();
            Lcad.Uninitialize(true);
        }
        private void Initialize()
        {
            // Window settings are written once, after the drawing exists; property 360 is written
            // as an integer and then as a boolean, in that order.
            Lcad.PropPutInt(hLcWnd, 360, 1023);
            Lcad.PropPutBool(hLcWnd, 361, false);

            Lcad.PropPutBool(hLcWnd, 360, true);
            Lcad.PropPutBool(hLcWnd, 366, true);
            Lcad.PropPutFloat(hLcWnd, 366, 0.1);
            Lcad.PropPutBool(hLcWnd, 363, true);
        }
        private void SelectAll(IntPtr Block)
        {
            IntPtr Entity;
            // Walks the block's entity list and selects each entity until BlockGetNextEnt returns
            // zero; an empty block selects nothing.
            Entity = Lcad.BlockGetFirstEnt(Block);
            while (Entity != IntPtr.Zero)
            {
                Lcad.BlockSelectEnt(Block, Entity, true);
                Entity = Lcad.BlockGetNextEnt(Block, Entity);
            }
        }
        /// <summary>
        /// Runs window command 474; GetData and the edit commands call it after changing the
        /// drawing so the window reflects the change.
        /// </summary>
        private void UpdateWnd()
        {
            Lcad.WndExeCommand(hLcWnd, 474, 0);
        }

        //-----------------------------------------------------------------
        // Comandos de edición
        //-----------------------------------------------------------------
        public void New()
        {
            // An empty name is passed along with the window handle.
            Lcad.DrwNew(myDrawing.Handle, "", hLcWnd);
        }

        public void Open(string FileName = "")
        {
            if (FileName != "")
            {
                Lcad.DrwLoad(myDrawing.Handle, FileName, hLcWnd);
                return;
            }
            // With no file name, the literal "<Dialog>" is passed in place of a path.
            Lcad.DrwLoad(myDrawing.Handle, "<Dialog>", hLcWnd);
        }

        public bool Save(string FileName = "")
        {
            // A given name goes straight to DrwSave with true as the third argument; otherwise
            // window command 1 runs and its result is returned.
            if (FileName != "")
                return Lcad.DrwSave(myDrawing.Handle, FileName, true, hLcWnd);

            return Lcad.WndExeCommand(hLcWnd, 1, 0);
        }

        public void SaveAs()
        {
            Lcad.WndExeCommand(hLcWnd, 2, 0);
        }

        public void Print()
        {
            Lcad.WndExeCommand(hLcWnd, 3, 0);
        }

        //-----------------------------------------------------------------
        // Dibujar entidades
        //-----------------------------------------------------------------
        public void Blocks()
        {
            Lcad.WndExeCommand(hLcWnd, 216, 0);
        }

        public void GetData()
        {
            // The window is refreshed before Process reads the drawing.
            UpdateWnd();
            myDrawing.Process(0.0, false, 0.0);
        }

        public void DrawConstLine()
        {
            // Each draw command first gives the window focus, so the interactive command it starts
            // receives the user's input there.
            Lcad.WndSetFocus(hLcWnd);
            // Command 203 is sent twice, first with argument 5 and then with 3.
            Lcad.WndExeCommand(hLcWnd, 203, 5);
            Lcad.WndExeCommand(hLcWnd, 203, 3);
        }

        public void DrawPoint()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 201, 0);
        }

        public void DrawLine()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 202, 0);
        }

        public void DrawPolyline()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 205, 0);
        }

        public void DrawArc()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 210, 0);
        }

        public void DrawCircle()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 209, 0);
        }

        public void DrawRectangle()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 208, 0);
        }

        //-----------------------------------------------------------------
        // Herramientas de edición
        //-----------------------------------------------------------------
        public void Measur()
        {
            Lcad.WndSetFocus(hLcWnd);
            Lcad.WndExeCommand(hLcWnd, 111, 0);
        }

        public void Reverse()
        {
            IntPtr entity;
            int code;
            // Only the first selected entity is examined; its property 5030 must equal 102 for it
            // to be reversed, otherwise a message asking for a polyline is shown and nothing
            // changes.
            entity = Lcad.BlockGetFirstSel(myDrawing.hBlck);
            code = Lcad.PropGetInt(entity, 5030);
            if (code == 102)
            {
                Lcad.PlineReverse(entity);
                UpdateWnd();
                return;
            }
            MessageBox.Show("Selecciona una polilinea");
        }

        public void Join()
        {
            // Joins the current selection with a tolerance of 0.001, then refreshes.
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            UpdateWnd();
        }

        public void Explode()
        {
            Lcad.BlockSelExplode(myDrawing.hBlck);
            UpdateWnd();
        }

        /// <summary>
        /// Runs seven rounds of selecting every entity in the block and joining the selection at
        /// tolerance 0.001. Each join acts on the selection, so the block is re-selected before
        /// every round.
        /// </summary>
        public void Tranform()
        {
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);
            SelectAll(myDrawing.hBlck);
            Lcad.BlockSelJoin(myDrawing.hBlck, 0.001);

        }
        //----------------------------------------------
        // Comandos de vista (Zoom)
        //----------------------------------------------
        public void ZoomExtend()
        {
            // Command 33 for the extents zoom and command 51 below for the rectangle zoom.
            Lcad.WndExeCommand(hLcWnd, 33, 0);
        }

        public void ZoomRect()
        {
            Lcad.WndExeCommand(hLcWnd, 51, 0);
        }


        //=========================================================================
        // EVENTOS
        //=========================================================================
        public static void LcEventProc(IntPtr hEvent)
        {
            int code;
            // Dispatches on the event code in property 12001. Codes 105 and 103 are the ones Load
            // registers; 104 and any unlisted code do nothing.
            code = Lcad.PropGetInt(hEvent, 12001);
            switch (code)
            {
                case 105:
                    OnMouseMove(hEvent);
                    return;
                case 103:
                    OnWndView(hEvent);
                    return;
                case 106:
                    OnLBDown(hEvent);
                    return;
                case 146:
                    OnPickEnt(hEvent);
                    return;
                case 155:
                    OnGripMove(hEvent);
                    return;
                case 104:
                    break;
                default:
                    return;
            }
        }

        public static void OnMouseMove(IntPtr hEvent)
        {
            string text;
            double X, Y;
            IntPtr handle = Lcad.PropGetHandle(hEvent, 12004);
            // The event's coordinates go to cells 1 and 2 with three decimals, for example 12.3456
            // becomes "12.346", using the current culture's decimal separator.
            X = Lcad.PropGetFloat(hEvent, 12031);
            Y = Lcad.PropGetFloat(hEvent, 12032);
            text = X.ToString("F3");
            Lcad.StatbarText(hStatBar, 1, text);
            text = Y.ToString("F3");
            Lcad.StatbarText(hStatBar, 2, text);
            Lcad.StatbarRedraw(hStatBar);
        }

        public static void OnWndView(IntPtr hEvent)
        {
            double PixelSize, Width, Height, X1, Y1, X2, Y2, W, H;
            string text;
            IntPtr hWnd = Lcad.PropGetHandle(hEvent, 12004);
            // Reads the window's view data: PixelSize from property 304, Width and Height from 306
            // and 307, and the visible corners from 312 to 315.
            PixelSize = Lcad.PropGetFloat(hWnd, 304);
            Width = Lcad.PropGetFloat(hWnd, 306);
            Height = Lcad.PropGetFloat(hWnd, 307);
            X1 = Lcad.PropGetFloat(hWnd, 312);
            Y1 = Lcad.PropGetFloat(hWnd, 313);
            X2 = Lcad.PropGetFloat(hWnd, 314);
            Y2 = Lcad.PropGetFloat(hWnd, 315);
            // The visible size is taken from the corners, for example X1=10, X2=110 gives
            // W=100.00. Cells 1 and 2 receive Width and Height, replacing the mouse coordinates
            // OnMouseMove wrote there.
            W = X2 - X1;
            H = Y2 - Y1;
            text = Width.ToString("F3");
            Lcad.StatbarText(hStatBar, 1, text);
            text = Height.ToString("F3");
            Lcad.StatbarText(hStatBar, 2, text);
            text = "Pixel size: " + PixelSize.ToString("F4");
            Lcad.StatbarText(hStatBar, 3, text);
            text = "Visible area:  X1=" + X1.ToString("F2") + "  Y1=" + Y1.ToString("F2") + "  X2=" + X2.ToString("F2") + "  Y2=" + Y2.ToString("F2") + "   W=" + W.ToString("F2") + "  H=" + H.ToString("F2");
            Lcad.StatbarText(hStatBar, 4, text);
            Lcad.StatbarRedraw(hStatBar);
        }

        public static void OnPickEnt(IntPtr hEvent)
        {
            // Returns code 1 to the library for the pick event.
            Lcad.EventReturnCode(1);
        }

        public static void OnLBDown(IntPtr hEvent)
        {
            IntPtr entity;
            IntPtr HND0 = IntPtr.Zero;
            double x, y;
            int flags = Lcad.PropGetInt(hEvent, 12021);
            int keys = Lcad.PropGetInt(hEvent, 12022);
            IntPtr hWnd = Lcad.PropGetHandle(hEvent, 12004);
            x = Lcad.PropGetFloat(hEvent, 12031);
            y = Lcad.PropGetFloat(hEvent, 12032);
            // Acts only while the window's boolean property 358 is false; the entity is then
            // looked up at the click point, using property 305 as the pick tolerance.
            if (!Lcad.PropGetBool(hWnd, 358))
            {
                double pixelSize = Lcad.PropGetFloat(hWnd, 305);
                entity = Lcad.WndGetEntByPoint2(hWnd, x, y, pixelSize);
                if (!(entity == HND0))
                {
                    int color = Lcad.PropGetInt(entity, 5005);
                    // Toggles property 5005: a value of 255 becomes 65280, and any other value,
                    // 65280 included, becomes 255. The window is then redrawn.
                    if (color == 255)
                    {
                        Lcad.PropPutInt(entity, 5005, 65280);
                    }
                    else
                    {
                        Lcad.PropPutInt(entity, 5005, 255);
                    }
                    Lcad.WndRedraw(hWnd);
                }
            }
        }

        public static void OnGripMove(IntPtr hEvent)
        {
            IntPtr Block = Lcad.PropGetHandle(hEvent, 12006);
            double x = Lcad.PropGetFloat(hEvent, 12031);
            double y = Lcad.PropGetFloat(hEvent, 12032);
            // Each grip-move event adds a circle of radius 1.0 at the event point to the block
            // named by the event's property 12006.
            Lcad.BlockAddCircle(Block, x, y, 1.0, false);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container created in InitializeComponent is disposed only on an
            // explicit Dispose, not from a finalizer.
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
