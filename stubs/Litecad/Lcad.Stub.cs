// Stand-in for the LiteCAD engine (the rest of class Lcad, beside src/Lcad.cs): drawings, their block, entities and
// polyline vertices are kept in memory with their properties, so what the program puts or adds it reads back. Nothing
// is drawn: windows, property panes and status bars are plain handles. Drawings load from and save to ASCII DXF
// (LINE, ARC, CIRCLE, POINT, LWPOLYLINE); a file it cannot parse leaves the drawing empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

public static partial class Lcad
{
    // Kinds of kept objects. The entity kinds are what entity property 5030 reads (102 polyline, 107 point).
    private const int KDrawing = 1, KWindow = 2, KPane = 3, KBlock = 10, KVertex = 11;
    private const int KLine = 101, KPline = 102, KCircle = 103, KArc = 104, KPoint = 107;

    private sealed class Obj
    {
        public IntPtr Handle;
        public int Kind;
        public Obj? Owner;
        public readonly Dictionary<int, object> Props = new();
        public readonly List<Obj> Items = new(); // drawing: its block; block: entities; entity: vertices
        public double X, Y, B;                   // vertex: position and bulge of the segment it starts; circle: B = radius
        public bool Erased, Selected;
        public Obj? Drawing;                     // window: the drawing last made or loaded in it
        public string FileName = "";             // drawing: file it was loaded from or saved to
    }

    private record struct V(double X, double Y, double B);

    // Handle 0 holds the engine's own properties (registration string, status bar height).
    private static readonly Dictionary<IntPtr, Obj> Objs = new() { [IntPtr.Zero] = new Obj() };
    private static long lastHandle;

    //-----------------------------------------------------------------
    // Engine and properties
    //-----------------------------------------------------------------
    public static bool Initialize() => true;
    /// <summary>
    /// In this stub bSaveConfig is ignored and nothing is written, unlike LiteCAD, which saves its
    /// configuration on unloading when the argument is true.
    /// </summary>
    public static bool Uninitialize(bool bSaveConfig) => true;

    public static bool PropPutStr(IntPtr hObject, int idProp, string value) => Put(hObject, idProp, value);
    public static bool PropPutFloat(IntPtr hObject, int idProp, double value) => Put(hObject, idProp, value);
    public static bool PropPutInt(IntPtr hObject, int idProp, int value) => Put(hObject, idProp, value);
    public static bool PropPutBool(IntPtr hObject, int idProp, bool value) => Put(hObject, idProp, value);
    public static double PropGetFloat(IntPtr hObject, int idProp) => Get(hObject, idProp);
    public static int PropGetInt(IntPtr hObject, int idProp) => (int)Get(hObject, idProp);
    public static bool PropGetBool(IntPtr hObject, int idProp) => Get(hObject, idProp) != 0;
    public static IntPtr PropGetHandle(IntPtr hObject, int idProp) => (IntPtr)(long)Get(hObject, idProp);

    private static bool Put(IntPtr h, int id, object value)
    {
        if (!Objs.TryGetValue(h, out var o))
            return false;
        if (value is string || !SetGeometry(o, id, Convert.ToDouble(value)))
            o.Props[id] = value;
        return true;
    }

    private static double Get(IntPtr h, int id)
    {
        if (!Objs.TryGetValue(h, out var o))
            return 0;
        double? g = Geometry(o, id);
        if (g != null)
            return g.Value;
        return o.Props.TryGetValue(id, out var v) && v is not string ? Convert.ToDouble(v) : 0;
    }

    // Properties computed from the kept geometry: block extents, entity type, point, line end (5134/5135), angle
    // (5140, radians) and length (5141), polyline vertex count and clockwise flag (5308), vertex position, offset
    // to the next vertex (10014/10015) and bulge (10021).
    private static double? Geometry(Obj o, int id)
    {
        switch (o.Kind, id)
        {
            case (KBlock, >= 4831 and <= 4838):
                var (x0, y0, x1, y1) = Extents(o);
                return (id - 4831) switch
                {
                    0 => x0, 1 => y0, 2 => x1, 3 => y1, 4 => (x0 + x1) / 2, 5 => (y0 + y1) / 2, 6 => x1 - x0, _ => y1 - y0
                };
            case (> 100, 5030): return o.Kind;
            case (KPoint, 5102): return o.Items[0].X;
            case (KPoint, 5103): return o.Items[0].Y;
            case (KLine, 5134): return o.Items[1].X;
            case (KLine, 5135): return o.Items[1].Y;
            case (KLine, 5140): return Math.Atan2(o.Items[1].Y - o.Items[0].Y, o.Items[1].X - o.Items[0].X);
            case (KLine, 5141): return double.Hypot(o.Items[1].X - o.Items[0].X, o.Items[1].Y - o.Items[0].Y);
            case (KPline, 5303): return o.Items.Count;
            case (KPline, 5308): return Area(o) < 0 ? 1 : 0;
            case (KVertex, 10001): return o.X;
            case (KVertex, 10002): return o.Y;
            case (KVertex, 10014): return Next(o).X - o.X;
            case (KVertex, 10015): return Next(o).Y - o.Y;
            case (KVertex, 10021): return o.B;
        }
        return null;
    }

    // A line keeps its start when its angle or length is put.
    private static bool SetGeometry(Obj o, int id, double v)
    {
        if (o.Kind != KLine || id is not (5140 or 5141))
            return false;
        double a = id == 5140 ? v : Geometry(o, 5140)!.Value, l = id == 5141 ? v : Geometry(o, 5141)!.Value;
        o.Items[1].X = o.Items[0].X + l * Math.Cos(a);
        o.Items[1].Y = o.Items[0].Y + l * Math.Sin(a);
        return true;
    }

    //-----------------------------------------------------------------
    // Drawings
    //-----------------------------------------------------------------
    public static IntPtr CreateDrawing()
    {
        var drw = New(KDrawing, null);
        New(KBlock, drw);
        return drw.Handle;
    }

    public static bool DeleteDrawing(IntPtr hDrw)
    {
        if (Find(hDrw, KDrawing) is not Obj drw)
            return false;
        foreach (var wnd in Objs.Values.Where(o => o.Drawing == drw))
            wnd.Drawing = null;
        Drop(drw);
        return true;
    }

    public static bool DrwNew(IntPtr hDrw, string fileName, IntPtr hLcWnd) => Reset(hDrw, fileName, hLcWnd) != null;

    public static bool DrwLoad(IntPtr hDrw, string fileName, IntPtr hParentWnd)
    {
        if (Reset(hDrw, "", hParentWnd) is not Obj drw)
            return false;
        try
        {
            if (ReadDxf(drw.Items[0], File.ReadAllLines(fileName)))
            {
                drw.FileName = fileName;
                return true;
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
        }
        Reset(hDrw, "", hParentWnd);
        return false;
    }

    public static bool DrwSave(IntPtr hDrw, string fileName, bool b, IntPtr hParentWnd)
    {
        if (Find(hDrw, KDrawing) is not Obj drw)
            return false;
        try
        {
            File.WriteAllText(fileName, WriteDxf(drw.Items[0]));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return false;
        }
        drw.FileName = fileName;
        return true;
    }

    // Object type 10 is the block that holds the drawing's entities.
    public static IntPtr DrwGetFirstObject(IntPtr hDrw, int objType) =>
        objType == KBlock && Find(hDrw, KDrawing) is Obj drw ? drw.Items[0].Handle : IntPtr.Zero;

    //-----------------------------------------------------------------
    // Windows, property panes and status bars (nothing is shown)
    //-----------------------------------------------------------------
    public static IntPtr CreateWindow(IntPtr hParentWnd, int style) => New(KWindow, null).Handle;
    public static IntPtr CreateProps(IntPtr hParentWnd, int style) => New(KPane, null).Handle;
    public static IntPtr CreateStatbar(IntPtr hParentWnd) => New(KPane, null).Handle;
    public static bool WndSetProps(IntPtr hLcWnd, IntPtr hProps) => Find(hLcWnd, KWindow) != null && Find(hProps, KPane) != null;
    public static bool StatbarCell(IntPtr hStatbar, int iCell, int x) => Find(hStatbar, KPane) != null;
    public static bool StatbarText(IntPtr hStatbar, int iCell, string text) => Find(hStatbar, KPane) != null;
    public static bool StatbarRedraw(IntPtr hStatbar) => Find(hStatbar, KPane) != null;
    public static bool StatbarResize(IntPtr hStatbar, int x, int y, int w, int h) => Find(hStatbar, KPane) != null;
    public static bool PropsResize(IntPtr hProps, int x, int y, int w, int h) => Find(hProps, KPane) != null;
    public static bool WndResize(IntPtr hLcWnd, int x, int y, int w, int h) => Find(hLcWnd, KWindow) != null;
    public static bool WndZoomRect(IntPtr hLcWnd, double left, double bottom, double right, double top) => Find(hLcWnd, KWindow) != null;
    public static bool WndSetFocus(IntPtr hLcWnd) => Find(hLcWnd, KWindow) != null;
    public static bool WndRedraw(IntPtr hLcWnd) => Find(hLcWnd, KWindow) != null;

    // Command 1 saves the window's drawing under the name it was loaded or saved with; the other commands are
    // interactive and have no screen here.
    public static bool WndExeCommand(IntPtr hLcWnd, int command, int cmdParam)
    {
        if (Find(hLcWnd, KWindow) is not Obj wnd)
            return false;
        if (command == 1)
            return wnd.Drawing is Obj drw && drw.FileName != "" && DrwSave(drw.Handle, drw.FileName, true, hLcWnd);
        return true;
    }

    // Picking needs the engine's mouse events, which are never raised here: nothing is found.
    public static IntPtr WndGetEntByPoint2(IntPtr hLcWnd, double x, double y, double delta) => IntPtr.Zero;

    // No event is raised here.
    public static bool EventSetProc(int eventId, F_LCEVENT proc, int prmInt, IntPtr prmHandle) => true;

    /// <summary>
    /// In this stub the code is dropped, unlike LiteCAD, where it sets the value that the running
    /// event procedure hands back to the engine.
    /// </summary>
    public static void EventReturnCode(int code)
    {
    }

    //-----------------------------------------------------------------
    // Blocks and entities
    //-----------------------------------------------------------------
    public static IntPtr BlockGetFirstEnt(IntPtr hBlock) => Find(hBlock, KBlock) is Obj blk ? After(blk, null, false) : IntPtr.Zero;

    public static IntPtr BlockGetNextEnt(IntPtr hBlock, IntPtr hEnt) =>
        Find(hBlock, KBlock) is Obj blk && Find(hEnt) is Obj ent && ent.Owner == blk ? After(blk, ent, false) : IntPtr.Zero;

    public static IntPtr BlockGetFirstSel(IntPtr hBlock) => Find(hBlock, KBlock) is Obj blk ? After(blk, null, true) : IntPtr.Zero;

    public static bool BlockSelectEnt(IntPtr hBlock, IntPtr hEnt, bool bSelect)
    {
        if (Find(hEnt) is not Obj ent || ent.Owner == null || ent.Owner.Handle != hBlock)
            return false;
        ent.Selected = bSelect;
        return true;
    }

    public static IntPtr BlockAddLine(IntPtr hBlock, double x0, double y0, double x1, double y1) =>
        Find(hBlock, KBlock) is Obj blk ? Add(blk, KLine, new[] { new V(x0, y0, 0), new V(x1, y1, 0) }).Handle : IntPtr.Zero;

    /// <summary>
    /// In this stub bFilled is ignored: no fill is kept, and a saved drawing writes the circle as a
    /// plain CIRCLE, unlike LiteCAD, which makes a filled circle when the argument is true.
    /// </summary>
    public static IntPtr BlockAddCircle(IntPtr hBlock, double x, double y, double r, bool bFilled) =>
        Find(hBlock, KBlock) is Obj blk ? Add(blk, KCircle, new[] { new V(x, y, 0) }, false, r).Handle : IntPtr.Zero;

    public static bool BlockMove(IntPtr hBlock, double dx, double dy, bool b) => Transform(hBlock, (x, y) => (x + dx, y + dy), false);

    // Counter-clockwise by angle radians about (x0, y0).
    public static bool BlockRotate(IntPtr hBlock, double x0, double y0, double angle, bool b)
    {
        double c = Math.Cos(angle), s = Math.Sin(angle);
        return Transform(hBlock, (x, y) => (x0 + (x - x0) * c - (y - y0) * s, y0 + (x - x0) * s + (y - y0) * c), false);
    }

    // Reflection in the line through (x1, y1) and (x2, y2); arcs then turn the other way.
    public static bool BlockMirror(IntPtr hBlock, double x1, double y1, double x2, double y2, bool b)
    {
        double dx = x2 - x1, dy = y2 - y1, l2 = dx * dx + dy * dy;
        if (l2 == 0)
            return false;
        return Transform(hBlock, (x, y) =>
        {
            double t = ((x - x1) * dx + (y - y1) * dy) / l2;
            return (2 * (x1 + t * dx) - x, 2 * (y1 + t * dy) - y);
        }, true);
    }

    // Extents are computed when read, so there is nothing to bring up to date.
    public static bool BlockUpdate(IntPtr hBlock, bool bEnts, IntPtr hEnt) => Find(hBlock, KBlock) != null;

    // Selected polylines become one line or arc per segment.
    public static bool BlockSelExplode(IntPtr hBlock)
    {
        if (Find(hBlock, KBlock) is not Obj blk)
            return false;
        foreach (var e in blk.Items.Where(e => e.Selected && !e.Erased && e.Kind == KPline).ToList())
        {
            foreach (var (p, q) in Segs(Verts(e), Closed(e)))
                Add(blk, p.B == 0 ? KLine : KArc, new[] { p, q with { B = 0 } });
            e.Erased = true;
        }
        return true;
    }

    // Selected lines, arcs and open polylines whose ends meet within delta become one polyline, closed when its
    // ends meet; the joined entities are erased.
    public static bool BlockSelJoin(IntPtr hBlock, double delta)
    {
        if (Find(hBlock, KBlock) is not Obj blk)
            return false;
        bool Near(V a, V b) => double.Hypot(a.X - b.X, a.Y - b.Y) <= delta;
        var left = blk.Items.Where(e => e.Selected && !e.Erased && (e.Kind is KLine or KArc or KPline) && !Closed(e)).ToList();
        bool joined = false;
        while (left.Count > 0)
        {
            var used = new List<Obj> { left[0] };
            var chain = Verts(left[0]);
            left.RemoveAt(0);
            for (int i = 0; i < left.Count; i++)
            {
                var vs = Verts(left[i]);
                if (Near(chain[^1], vs[^1]) || Near(chain[0], vs[0]))
                    vs = Reverse(vs);
                if (Near(chain[^1], vs[0]))
                {
                    chain[^1] = chain[^1] with { B = vs[0].B };
                    chain.AddRange(vs.Skip(1));
                }
                else if (Near(chain[0], vs[^1]))
                    chain.InsertRange(0, vs.Take(vs.Count - 1));
                else
                    continue;
                used.Add(left[i]);
                left.RemoveAt(i);
                i = -1;
            }
            bool closed = chain.Count > 2 && Near(chain[0], chain[^1]);
            if (used.Count < 2 && !closed)
                continue;
            if (closed)
                chain.RemoveAt(chain.Count - 1);
            else
                chain[^1] = chain[^1] with { B = 0 };
            Add(blk, KPline, chain, closed);
            foreach (var e in used)
                e.Erased = true;
            joined = true;
        }
        return joined;
    }

    public static bool EntErase(IntPtr hEnt, bool bErase)
    {
        if (Find(hEnt) is not Obj ent || ent.Kind < KLine)
            return false;
        ent.Erased = bErase;
        return true;
    }

    // Offsets a line, arc or polyline by dist to the right of its direction (to the left when dist < 0).
    public static bool EntOffset(IntPtr hEnt, double dist)
    {
        if (Find(hEnt) is not Obj ent || !(ent.Kind is KLine or KArc or KPline))
            return false;
        SetVerts(ent, Offset(Verts(ent), Closed(ent), dist));
        return true;
    }

    public static IntPtr PlineGetFirstVer(IntPtr hPline) =>
        Find(hPline) is Obj e && e.Kind > 100 && e.Items.Count > 0 ? e.Items[0].Handle : IntPtr.Zero;

    public static IntPtr PlineGetNextVer(IntPtr hPline, IntPtr hVer)
    {
        if (Find(hPline) is not Obj e || Find(hVer, KVertex) is not Obj v || v.Owner != e)
            return IntPtr.Zero;
        int i = e.Items.IndexOf(v) + 1;
        return i < e.Items.Count ? e.Items[i].Handle : IntPtr.Zero;
    }

    public static bool PlineReverse(IntPtr hPline)
    {
        if (Find(hPline) is not Obj ent || !(ent.Kind is KLine or KArc or KPline))
            return false;
        SetVerts(ent, Reverse(Verts(ent)));
        return true;
    }

    //-----------------------------------------------------------------
    // Keeping objects
    //-----------------------------------------------------------------
    private static Obj New(int kind, Obj? owner)
    {
        var o = new Obj { Handle = (IntPtr)(++lastHandle), Kind = kind, Owner = owner };
        Objs[o.Handle] = o;
        owner?.Items.Add(o);
        return o;
    }

    private static void Drop(Obj o)
    {
        foreach (var i in o.Items)
            Drop(i);
        Objs.Remove(o.Handle);
    }

    private static Obj? Find(IntPtr h, int kind = 0) =>
        h != IntPtr.Zero && Objs.TryGetValue(h, out var o) && (kind == 0 || o.Kind == kind) ? o : null;

    // Empties the drawing's block and shows the drawing in the window, when one is given.
    private static Obj? Reset(IntPtr hDrw, string fileName, IntPtr hLcWnd)
    {
        if (Find(hDrw, KDrawing) is not Obj drw)
            return null;
        var blk = drw.Items[0];
        foreach (var e in blk.Items)
            Drop(e);
        blk.Items.Clear();
        blk.Props.Clear();
        drw.FileName = fileName;
        if (Find(hLcWnd, KWindow) is Obj wnd)
            wnd.Drawing = drw;
        return drw;
    }

    private static Obj Add(Obj blk, int kind, IEnumerable<V> vs, bool closed = false, double radius = 0)
    {
        var e = New(kind, blk);
        e.B = radius;
        if (kind == KPline)
            e.Props[5302] = closed;
        SetVerts(e, vs);
        return e;
    }

    private static void AddVer(Obj e, V v)
    {
        var o = New(KVertex, e);
        (o.X, o.Y, o.B) = (v.X, v.Y, v.B);
    }

    private static List<V> Verts(Obj e) => e.Items.Select(v => new V(v.X, v.Y, v.B)).ToList();

    private static void SetVerts(Obj e, IEnumerable<V> vs)
    {
        var list = vs.ToList();
        foreach (var v in e.Items)
            Drop(v);
        e.Items.Clear();
        foreach (var v in list)
            AddVer(e, v);
    }

    private static IEnumerable<Obj> Live(Obj blk) => blk.Items.Where(e => !e.Erased);

    private static IntPtr After(Obj blk, Obj? ent, bool selected)
    {
        for (int i = ent == null ? 0 : blk.Items.IndexOf(ent) + 1; i < blk.Items.Count; i++)
            if (!blk.Items[i].Erased && (!selected || blk.Items[i].Selected))
                return blk.Items[i].Handle;
        return IntPtr.Zero;
    }

    private static bool Closed(Obj e) => e.Kind == KPline && Get(e.Handle, 5302) != 0;

    private static Obj Next(Obj v)
    {
        var vs = v.Owner!.Items;
        int i = vs.IndexOf(v) + 1;
        return i < vs.Count ? vs[i] : Closed(v.Owner) ? vs[0] : v;
    }

    private static bool Transform(IntPtr hBlock, Func<double, double, (double, double)> f, bool flip)
    {
        if (Find(hBlock, KBlock) is not Obj blk)
            return false;
        foreach (var v in blk.Items.SelectMany(e => e.Items))
        {
            (v.X, v.Y) = f(v.X, v.Y);
            if (flip)
                v.B = -v.B;
        }
        return true;
    }

    //-----------------------------------------------------------------
    // Geometry of vertex lists: vertex i starts the segment to vertex i + 1 with bulge B = tan(included angle / 4),
    // positive counter-clockwise.
    //-----------------------------------------------------------------
    private static IEnumerable<(V P, V Q)> Segs(List<V> vs, bool closed)
    {
        for (int i = 0; i < (closed ? vs.Count : vs.Count - 1); i++)
            yield return (vs[i], vs[(i + 1) % vs.Count]);
    }

    // Centre, radius, start angle and signed sweep of the arc from p to q.
    private static (double X, double Y, double R, double A0, double Sweep) Arc(V p, V q)
    {
        double dx = q.X - p.X, dy = q.Y - p.Y, k = (1 - p.B * p.B) / (4 * p.B);
        double cx = (p.X + q.X) / 2 - dy * k, cy = (p.Y + q.Y) / 2 + dx * k;
        return (cx, cy, double.Hypot(p.X - cx, p.Y - cy), Math.Atan2(p.Y - cy, p.X - cx), 4 * Math.Atan(p.B));
    }

    private static bool InSweep(double a0, double sweep, double angle)
    {
        double t = (sweep > 0 ? angle - a0 : a0 - angle) % (2 * Math.PI);
        return (t < 0 ? t + 2 * Math.PI : t) <= Math.Abs(sweep);
    }

    private static (double, double, double, double) Extents(Obj blk)
    {
        var pts = new List<(double X, double Y)>();
        foreach (var e in Live(blk))
        {
            var vs = Verts(e);
            if (e.Kind == KCircle)
            {
                pts.Add((vs[0].X - e.B, vs[0].Y - e.B));
                pts.Add((vs[0].X + e.B, vs[0].Y + e.B));
                continue;
            }
            pts.AddRange(vs.Select(v => (v.X, v.Y)));
            foreach (var (p, q) in Segs(vs, Closed(e)).Where(s => s.P.B != 0))
            {
                var a = Arc(p, q);
                for (int i = 0; i < 4; i++)
                    if (InSweep(a.A0, a.Sweep, i * Math.PI / 2))
                        pts.Add((a.X + a.R * Math.Round(Math.Cos(i * Math.PI / 2)), a.Y + a.R * Math.Round(Math.Sin(i * Math.PI / 2))));
            }
        }
        if (pts.Count == 0)
            return (0, 0, 0, 0);
        return (pts.Min(p => p.X), pts.Min(p => p.Y), pts.Max(p => p.X), pts.Max(p => p.Y));
    }

    // Signed area, negative when the polyline runs clockwise.
    private static double Area(Obj e)
    {
        var vs = Verts(e);
        double area = 0;
        for (int i = 0; i < vs.Count; i++)
        {
            V p = vs[i], q = vs[(i + 1) % vs.Count];
            area += (p.X * q.Y - q.X * p.Y) / 2;
            if (p.B != 0 && (i < vs.Count - 1 || Closed(e)))
            {
                var a = Arc(p, q);
                area += a.R * a.R * (a.Sweep - Math.Sin(a.Sweep)) / 2;
            }
        }
        return area;
    }

    // Same path the other way: vertex order reversed, each segment's bulge negated.
    private static List<V> Reverse(List<V> vs)
    {
        int n = vs.Count;
        return Enumerable.Range(0, n).Select(k => new V(vs[n - 1 - k].X, vs[n - 1 - k].Y, -vs[(2 * n - 2 - k) % n].B)).ToList();
    }

    // Each segment moves by d along its right-hand normals (arcs stay concentric with the same bulge); neighbouring
    // segments then meet where their end tangents cross, or halfway between their ends when these are parallel.
    private static List<V> Offset(List<V> vs, bool closed, double d)
    {
        int n = vs.Count, ns = closed ? n : n - 1;
        if (ns < 1)
            return vs;
        var starts = new (double X, double Y, double TX, double TY)[ns];
        var ends = new (double X, double Y, double TX, double TY)[ns];
        for (int i = 0; i < ns; i++)
        {
            V p = vs[i], q = vs[(i + 1) % n];
            double len = double.Hypot(q.X - p.X, q.Y - p.Y), h = 2 * Math.Atan(p.B);
            double cx = len == 0 ? 0 : (q.X - p.X) / len, cy = len == 0 ? 0 : (q.Y - p.Y) / len;
            double sx = cx * Math.Cos(h) + cy * Math.Sin(h), sy = cy * Math.Cos(h) - cx * Math.Sin(h);
            double ex = cx * Math.Cos(h) - cy * Math.Sin(h), ey = cy * Math.Cos(h) + cx * Math.Sin(h);
            starts[i] = (p.X + d * sy, p.Y - d * sx, sx, sy);
            ends[i] = (q.X + d * ey, q.Y - d * ex, ex, ey);
        }
        var result = new List<V>();
        for (int i = 0; i < n; i++)
        {
            if (!closed && i == 0)
                result.Add(new V(starts[0].X, starts[0].Y, vs[0].B));
            else if (!closed && i == n - 1)
                result.Add(new V(ends[ns - 1].X, ends[ns - 1].Y, vs[i].B));
            else
            {
                var (e, s) = (ends[(i + ns - 1) % ns], starts[i % ns]);
                double den = e.TX * s.TY - e.TY * s.TX;
                if (Math.Abs(den) < 1e-9)
                    result.Add(new V((e.X + s.X) / 2, (e.Y + s.Y) / 2, vs[i].B));
                else
                {
                    double t = ((s.X - e.X) * s.TY - (s.Y - e.Y) * s.TX) / den;
                    result.Add(new V(e.X + t * e.TX, e.Y + t * e.TY, vs[i].B));
                }
            }
        }
        return result;
    }

    //-----------------------------------------------------------------
    // ASCII DXF
    //-----------------------------------------------------------------
    private static double Num(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

    // False when the text is not DXF group pairs or has no ENTITIES section.
    private static bool ReadDxf(Obj blk, string[] lines)
    {
        bool inEntities = false, found = false;
        string type = "";
        var groups = new List<(int Code, string Value)>();
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            if (!int.TryParse(lines[i].Trim(), out int code))
                return false;
            string value = lines[i + 1].Trim();
            if (code != 0)
            {
                groups.Add((code, value));
                continue;
            }
            if (type == "SECTION" && groups.Contains((2, "ENTITIES")))
                found = inEntities = true;
            else if (inEntities)
                AddDxf(blk, type, groups);
            if (value == "ENDSEC")
                inEntities = false;
            type = value;
            groups.Clear();
        }
        return found;
    }

    // Adds one DXF entity.
    private static void AddDxf(Obj blk, string type, List<(int Code, string Value)> groups)
    {
        double F(int code) => groups.Where(g => g.Code == code).Select(g => Num(g.Value)).FirstOrDefault();
        var vs = new List<V>();
        foreach (var (code, value) in groups)
        {
            if (code == 10)
                vs.Add(new V(Num(value), 0, 0));
            else if (code == 20 && vs.Count > 0)
                vs[^1] = vs[^1] with { Y = Num(value) };
            else if (code == 42 && vs.Count > 0)
                vs[^1] = vs[^1] with { B = Num(value) };
        }
        if (vs.Count == 0)
            return;
        if (type == "LINE")
            vs.Add(new V(F(11), F(21), 0));
        if (type == "ARC")
        {
            double r = F(40), sweep = ((F(51) - F(50)) % 360 + 360) % 360;
            double a0 = F(50) * Math.PI / 180, a1 = a0 + (sweep == 0 ? 360 : sweep) * Math.PI / 180;
            var c = vs[0];
            vs = new List<V>
            {
                new V(c.X + r * Math.Cos(a0), c.Y + r * Math.Sin(a0), Math.Tan((a1 - a0) / 4)),
                new V(c.X + r * Math.Cos(a1), c.Y + r * Math.Sin(a1), 0)
            };
        }
        bool closed = ((int)F(70) & 1) == 1;
        switch (type)
        {
            case "LINE": Add(blk, KLine, vs); break;
            case "ARC": Add(blk, KArc, vs); break;
            case "CIRCLE": Add(blk, KCircle, vs, false, F(40)); break;
            case "POINT": Add(blk, KPoint, vs); break;
            case "LWPOLYLINE": Add(blk, KPline, vs, closed); break;
        }
    }

    private static string WriteDxf(Obj blk)
    {
        var s = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
        void W(int code, object value) => s.Append(code).Append('\n').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
        foreach (var e in Live(blk))
        {
            var vs = Verts(e);
            switch (e.Kind)
            {
                case KPoint:
                    W(0, "POINT"); W(8, "0"); W(10, vs[0].X); W(20, vs[0].Y);
                    break;
                case KLine:
                    W(0, "LINE"); W(8, "0"); W(10, vs[0].X); W(20, vs[0].Y); W(11, vs[1].X); W(21, vs[1].Y);
                    break;
                case KCircle:
                    W(0, "CIRCLE"); W(8, "0"); W(10, vs[0].X); W(20, vs[0].Y); W(40, e.B);
                    break;
                case KArc:
                    // DXF arcs run counter-clockwise, so a clockwise one is written from its end.
                    var a = vs[0].B > 0 ? Arc(vs[0], vs[1]) : Arc(vs[1] with { B = -vs[0].B }, vs[0]);
                    W(0, "ARC"); W(8, "0"); W(10, a.X); W(20, a.Y); W(40, a.R);
                    W(50, a.A0 * 180 / Math.PI); W(51, (a.A0 + a.Sweep) * 180 / Math.PI);
                    break;
                default:
                    W(0, "LWPOLYLINE"); W(8, "0"); W(90, vs.Count); W(70, Closed(e) ? 1 : 0);
                    foreach (var v in vs)
                    {
                        W(10, v.X); W(20, v.Y);
                        if (v.B != 0)
                            W(42, v.B);
                    }
                    break;
            }
        }
        return s.Append("0\nENDSEC\n0\nEOF\n").ToString();
    }
}
