/*
 * Wraps a drawing handle from the Lcad library and turns the geometry of its block into lists of
 * line and arc entities. A drawing is made from a file or for a window. Process walks the block's
 * entities, fills ListOfEntities and, when a tool radius is given, ListOfGCodeEntities from a
 * temporarily offset copy of the same polylines. It then records Angle and calls GoZero to move
 * the block to the chosen origin. The block handle and its extents are queried from the library on
 * every read, so they reflect each earlier Move, Rotate or Mirror; C_Entity holds each segment
 * with a parameter range UMin to UMax built by its GetEntity factories.
 */
using MyCAM.Classes;
using System;
using System.Collections.Generic;

namespace MyCAM.MyCAD
{
    public class C_Drawing
    {
        public enum OriginPoint
        {
            Center,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            /// <summary>
            /// Uses the coordinates Process captured into PointX and PointY, not a block extent.
            /// </summary>
            PointDrawed
        }
        /// <summary>
        /// Starts true and is only ever set to false by Entities or GCodeEntities; nothing resets
        /// it, so one open polyline marks the drawing open from then on.
        /// </summary>
        public bool IsClosed { get; set; } = true;
        public bool IsMirror { get; set; } = false;
        public OriginPoint Point { get; set; } = OriginPoint.Center;
        public double Angle { get; set; } = 0.0;
        /// <summary>
        /// Filled by Process from the last entity of type code 107; with no such entity both stay
        /// 0, and PointDrawed then moves by zero.
        /// </summary>
        private double PointX { get; set; } = 0.0;
        private double PointY { get; set; } = 0.0;
        public C_Drawing(string FileName)
        {
            // The drawing is loaded and at once moved with the default Point of Center, so its
            // center lands at (0, 0) before any Process call.
            Handle = Lcad.CreateDrawing();
            Lcad.DrwLoad(Handle, FileName, 0);
            this.GoZero();
        }

        public C_Drawing(IntPtr hWnd)
        {
            hLcWnd = hWnd;
            Handle = Lcad.CreateDrawing();
            Lcad.DrwNew(Handle, "", hLcWnd);
        }

        public List<C_Entity> ListOfEntities { get; set; }
        public List<C_Entity> ListOfGCodeEntities { get; set; }
        public IntPtr Handle { get; set; }
        private IntPtr hLcWnd { get; set; }
        /// <summary>
        /// Re-queried on every access rather than cached, so all extent properties and block
        /// operations act on whatever object the library returns at that moment.
        /// </summary>
        public IntPtr hBlck
        {
            get
            {
                return Lcad.DrwGetFirstObject(Handle, 10);
            }
        }
        public double Width
        {
            get
            {   
                // Like the other extent properties, this is read live from the block, so a value
                // read before Move differs from one read after.
                return Lcad.PropGetFloat(this.hBlck, 4837);
            }
        }
        public double Height
        {
            get
            {   
                return Lcad.PropGetFloat(this.hBlck, 4838);
            }
        }
        public double CenterX
        {
            get
            {
                return Lcad.PropGetFloat(this.hBlck, 4835);
            }
        }
        public double CenterY
        {
            get
            {
                return Lcad.PropGetFloat(this.hBlck, 4836);
            }
        }
        public double XMin
        {
            get
            {
                return Lcad.PropGetFloat(this.hBlck, 4831);
            }
        }
        public double YMin
        {
            get
            {
                return Lcad.PropGetFloat(this.hBlck, 4832);
            }
        }
        public double XMax
        {
            get
            {
                return Lcad.PropGetFloat(this.hBlck, 4833);
            }
        }
        public double YMax
        {
            get
            {
                return Lcad.PropGetFloat(this.hBlck, 4834);
            }
        }
        /// <summary>
        /// Shifts the block so the chosen reference lands at the origin; each Move argument is read
        /// from the current extents before the move happens.
        /// </summary>
        public void GoZero()
        {
            switch (this.Point)
            {
                case OriginPoint.Center:
                    this.Move(-this.CenterX, -this.CenterY);
                    break;
                case OriginPoint.TopLeft:
                    // When Angle is positive the corner cases use the opposite extents: with Angle
                    // 0, TopLeft moves by (-XMin, -YMax), but with Angle 30 it moves by (-XMax,
                    // -YMin). Only the sign of Angle matters here; the block itself is not
                    // rotated.
                    if (this.Angle > 0)
                    {
                        this.Move(-this.XMax, -this.YMin);
                    }
                    else
                    {
                        this.Move(-this.XMin, -this.YMax);
                    }
                    break;
                case OriginPoint.TopRight:
                    if (this.Angle > 0)
                    {
                        this.Move(-this.XMin, -this.YMin);
                    }
                    else
                    {
                        this.Move(-this.XMax, -this.YMax);
                    }
                    break;
                case OriginPoint.BottomLeft:
                    if (this.Angle > 0)
                    {
                        this.Move(-this.XMax, -this.YMax);
                    }
                    else
                    {
                        this.Move(-this.XMin, -this.YMin);
                    }
                    break;
                case OriginPoint.BottomRight:
                    if (this.Angle > 0)
                    {
                        this.Move(-this.XMin, -this.YMax);
                    }
                    else
                    {
                        this.Move(-this.XMax, -this.YMin);
                    }
                    break;
                case OriginPoint.PointDrawed:
                    this.Move(-this.PointX, -this.PointY);
                    break;

            }
        }

        public void Move(double X, double Y)
        {
            Lcad.BlockMove(this.hBlck, X, Y, true);
        }
        public void Rotate(double Angle)
        {
            Lcad.BlockRotate(this.hBlck, 0, 0, Angle, true);
        }
        /// <summary>
        /// The geometry is mirrored and updated on every call; forceValue only decides the flag,
        /// setting it outright instead of toggling it, so the flag can disagree with how many times
        /// the geometry was flipped.
        /// </summary>
        public void Mirror(bool? forceValue = null)
        {
            Lcad.BlockMirror(this.hBlck, 0, 1000, 0, -1000, false);
            Lcad.BlockUpdate(this.hBlck, true, 0);
            if (forceValue != null)
            {
                this.IsMirror = (bool)forceValue;
            }
            else
            {
                this.IsMirror = !this.IsMirror;
            }
        }
        public void Delete()
        {
            Lcad.DeleteDrawing(this.Handle);
        }
        /// <summary>
        /// Both lists are replaced on each call, so earlier results are discarded. The point entity
        /// must be read in the loop before GoZero runs, because PointDrawed depends on PointX and
        /// PointY. Angle is only stored here and used by GoZero to pick corners; no rotation is
        /// applied.
        /// </summary>
        public void Process(double ToolRadius = 0, bool IsClockwise = false, double angle = 0)
        {
            this.ListOfEntities = new List<C_Entity>();
            this.ListOfGCodeEntities = new List<C_Entity>();
            IntPtr hEnt = Lcad.BlockGetFirstEnt(this.hBlck);
            do
            {
                int intEntType = Lcad.PropGetInt(hEnt, 5030);
                if (intEntType == 102)
                {
                    // Entities of type code 102 are read as polylines: once as drawn, and once
                    // more offset by GCodeEntities when a positive tool radius is given.
                    this.Entities(this.hBlck, hEnt);
                    if (ToolRadius > 0)
                    {
                        this.GCodeEntities(this.hBlck, hEnt, ToolRadius, IsClockwise);
                    }
                }
                if (intEntType == 107)
                {
                    this.PointX = Lcad.PropGetFloat(hEnt, 5102);
                    this.PointY = Lcad.PropGetFloat(hEnt, 5103);
                }
                hEnt = Lcad.BlockGetNextEnt(this.hBlck, hEnt);
            } while (hEnt != IntPtr.Zero);
            this.Angle = angle;
            this.GoZero();
        }
        /// <summary>
        /// Adds one entity per vertex, from that vertex to the next point given by the vertex's
        /// stored deltas. The local IsMirror read from the entity shadows the property and is
        /// passed as the first GetEntity argument, the one named IsClockWise. Arc vertices go
        /// through CalculateArc for center and radius, with IsReverse set when the arc value is
        /// negative.
        /// </summary>
        private void Entities(IntPtr hBlock, IntPtr hEnt)
        {
            IntPtr hVertex = Lcad.PlineGetFirstVer(hEnt);
            bool IsMirror = Lcad.PropGetBool(hEnt, 5308);
            if (!Lcad.PropGetBool(hEnt, 5302))
            {
                this.IsClosed = false;
            }
            int intVertexCount = Lcad.PropGetInt(hEnt, 5303);
            for (int i = 0; i < intVertexCount; i++)
            {
                double X1 = Lcad.PropGetFloat(hVertex, 10001);
                double Y1 = Lcad.PropGetFloat(hVertex, 10002);
                double X2 = X1 + Lcad.PropGetFloat(hVertex, 10014);
                double Y2 = Y1 + Lcad.PropGetFloat(hVertex, 10015);
                double Arc = Lcad.PropGetFloat(hVertex, 10021);
                if (Arc != 0)
                {
                    double Radius = 0;
                    double CX = 0;
                    double CY = 0;
                    this.CalculateArc(hBlock, hVertex, ref Radius, ref CX, ref CY);
                    this.ListOfEntities.Add(C_Entity.GetEntity(IsMirror, (Arc < 0), CX, CY, Radius, X1, Y1, X2, Y2, Arc));
                }
                else
                {
                    this.ListOfEntities.Add(C_Entity.GetEntity(IsMirror, X1, Y1, X2, Y2));
                }
                hVertex = Lcad.PlineGetNextVer(hEnt, hVertex);
            }
        }
        /// <summary>
        /// Order matters: reverse for a counter-clockwise pass, offset a closed polyline by
        /// ToolRadius with a sign chosen by direction, read the offset vertices, then undo the
        /// offset and the reversal in the opposite order. The entities built this way carry
        /// IsClockwise instead of the mirror flag.
        /// </summary>
        public void GCodeEntities(IntPtr hBlock, IntPtr hEnt, double ToolRadius, bool IsClockwise)
        {
            if (!IsClockwise)
            {
                Lcad.PlineReverse(hEnt);
            }
            if (Lcad.PropGetBool(hEnt, 5302))
            {
                if (IsClockwise)
                {
                    Lcad.EntOffset(hEnt, ToolRadius);
                }
                else
                {
                    Lcad.EntOffset(hEnt, -ToolRadius);
                }
            }
            IntPtr hVertex = Lcad.PlineGetFirstVer(hEnt);
            if (!Lcad.PropGetBool(hEnt, 5302))
            {
                this.IsClosed = false;
            }
            int intVertexCount = Lcad.PropGetInt(hEnt, 5303);
            for (int i = 0; i < intVertexCount; i++)
            {
                double X1 = Lcad.PropGetFloat(hVertex, 10001);
                double Y1 = Lcad.PropGetFloat(hVertex, 10002);
                double X2 = X1 + Lcad.PropGetFloat(hVertex, 10014);
                double Y2 = Y1 + Lcad.PropGetFloat(hVertex, 10015);
                double Arc = Lcad.PropGetFloat(hVertex, 10021);
                if (Arc != 0)
                {
                    double Radius = 0;
                    double CX = 0;
                    double CY = 0;
                    this.CalculateArc(hBlock, hVertex, ref Radius, ref CX, ref CY);
                    this.ListOfGCodeEntities.Add(C_Entity.GetEntity(IsClockwise, Arc < 0, CX, CY, Radius, X1, Y1, X2, Y2, Arc));
                }
                else
                {
                    this.ListOfGCodeEntities.Add(C_Entity.GetEntity(IsClockwise, X1, Y1, X2, Y2));
                }
                hVertex = Lcad.PlineGetNextVer(hEnt, hVertex);
            }
            // Offsetting by the opposite amount returns the closed polyline to its drawn size
            // before the reversal is undone below.
            if (Lcad.PropGetBool(hEnt, 5302))
            {
                if (IsClockwise)
                {
                    Lcad.EntOffset(hEnt, -ToolRadius);
                }
                else
                {
                    Lcad.EntOffset(hEnt, ToolRadius);
                }
            }
            // This undoes the reversal of a counter-clockwise pass, so the polyline keeps its own
            // direction for later passes and output.
            if (!IsClockwise)
            {
                Lcad.PlineReverse(hEnt);
            }
        }
        /// <summary>
        /// Finds radius and center of the arc on one vertex. Ha is the chord length and Ca is half
        /// of Ha times the absolute arc value. Radius = ((Ha/2)^2 / Ca + Ca) / 2 is the radius of a
        /// circle through the chord with height Ca above it. Example: chord 2, arc value 1 gives Ca
        /// 1 and Radius 1.
        /// </summary>
        private void CalculateArc(IntPtr hBlck, IntPtr hVertex, ref double Radius, ref double CX, ref double CY)
        {
            double X1 = Lcad.PropGetFloat(hVertex, 10001);
            double Y1 = Lcad.PropGetFloat(hVertex, 10002);
            double X2 = X1 + Lcad.PropGetFloat(hVertex, 10014);
            double Y2 = Y1 + Lcad.PropGetFloat(hVertex, 10015);
            double Ca;
            double Ha;
            double Arc = Lcad.PropGetFloat(hVertex, 10021);
            Ha = Math.Sqrt(Math.Pow(X2 - X1, 2) + Math.Pow(Y2 - Y1, 2));
            Ca = (Math.Abs(Ha * Arc)) / 2.0;
            Radius = (Math.Pow(Ha / 2, 2) / Ca + Ca) / 2;
            // The center is found by building two helper lines in the block, changing their float
            // properties and reading back the start point of the second; both helpers are erased
            // at the end.
            IntPtr hTempLine = Lcad.BlockAddLine(hBlck, X1, Y1, X2, Y2);
            Lcad.PropPutFloat(hTempLine, 5141, Lcad.PropGetFloat(hTempLine, 5141) / 2);
            var hBLine = Lcad.BlockAddLine(hBlck,
                                Lcad.PropGetFloat(hTempLine, 5134),
                                Lcad.PropGetFloat(hTempLine, 5135),
                                X2, Y2);
            // In both branches the written value is the non-negative distance between Radius and
            // Ca: for chord 2 and arc 2, Ca is 2 and Radius 1.25, giving 0.75. The 90-degree turn,
            // in radians, flips direction between the branches and with the sign of the arc.
            if (Math.Abs(Arc) <= 1)
            {
                if (Arc > 0)
                {
                    Lcad.PropPutFloat(hBLine, 5140, Lcad.PropGetFloat(hBLine, 5140) + 90.0 * (Math.PI / 180));
                }
                else
                {
                    Lcad.PropPutFloat(hBLine, 5140, Lcad.PropGetFloat(hBLine, 5140) - 90.0 * (Math.PI / 180));
                }
                double Ar4 = Radius - Ca;
                // A half circle gives Ca equal to Radius (chord 2, arc 1 gives 1 and 1), so the
                // zero is replaced by 0.01.
                if (Ar4 == 0)
                {
                    Ar4 = 0.01;
                }
                Lcad.PropPutFloat(hBLine, 5141, Ar4);
            }
            else
            {
                if (Arc > 0)
                {
                    Lcad.PropPutFloat(hBLine, 5140, Lcad.PropGetFloat(hBLine, 5140) - 90.0 * (Math.PI / 180));
                }
                else
                {
                    Lcad.PropPutFloat(hBLine, 5140, Lcad.PropGetFloat(hBLine, 5140) + 90.0 * (Math.PI / 180));
                }
                Lcad.PropPutFloat(hBLine, 5141, Ca - Radius);
            }
            CX = Lcad.PropGetFloat(hBLine, 5134);
            CY = Lcad.PropGetFloat(hBLine, 5135);
            Lcad.EntErase(hTempLine, true);
            Lcad.EntErase(hBLine, true);
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other text, including null, falls back to
        /// Center.
        /// </summary>
        public static OriginPoint GetPoint(string Text)
        {
            switch (Text)
            {
                case "Center":
                    return OriginPoint.Center;
                case "TopLeft":
                    return OriginPoint.TopLeft;
                case "TopRight":
                    return OriginPoint.TopRight;
                case "BottomRight":
                    return OriginPoint.BottomRight;
                case "BottomLeft":
                    return OriginPoint.BottomLeft;
                case "PointDrawed":
                    return OriginPoint.PointDrawed;
                default:
                    return OriginPoint.Center;
            }
        }
    }

    public class C_Entity
    {
        public enum TypeOfEntity
        {
            Line,
            Arc
        }
        /// <summary>
        /// Line form: X and Y hold the start point, DX and DY come from GetEntity, and the
        /// parameter range runs from 0 to UMax.
        /// </summary>
        public C_Entity(bool isclockwise, double x, double y, double dx, double dy,
            double umax, double x1, double y1, double x2, double y2)
        {
            this.Type = TypeOfEntity.Line;
            this.IsClockWise = isclockwise;
            this.X = x;
            this.Y = y;
            this.DX = dx;
            this.DY = dy;
            this.UMin = 0;
            this.UMax = umax;
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
        }
        public C_Entity(bool isclockwise,
            bool isreverse, double x, double y,
            double radius, double umin, double umax,
            double x1, double y1, double x2, double y2, double arc)
        {
            this.Type = TypeOfEntity.Arc;
            this.IsClockWise = isclockwise;
            this.IsReverse = isreverse;
            this.X = x;
            this.Y = y;
            this.Radius = radius;
            this.UMin = umin;
            this.UMax = umax;
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
            this.Arc = arc;
        }

        public TypeOfEntity Type { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public double DX { get; set; }
        public double DY { get; set; }
        public double Radius { get; set; }
        public double UMin { get; set; }
        public double UMax { get; set; }
        public bool IsClockWise { get; set; }
        public bool IsReverse { get; set; }
        public double Arc { get; set; }
        /// <summary>
        /// H comes from GetHypotenuse of the two deltas and becomes UMax. DX and DY are the sines
        /// of the per-axis angles that GetAngle returns, converted to radians.
        /// </summary>
        public static C_Entity GetEntity(bool IsClockWise, double X1, double Y1, double X2, double Y2)
        {
            double H = C_Calculate.GetHypotenuse(X2 - X1, Y2 - Y1);
            double A1 = C_Calculate.GetAngle(H, X2 - X1);
            double A2 = C_Calculate.GetAngle(H, Y2 - Y1);
            double dx = Math.Sin(C_Calculate.DegreesToRadians(A1));
            double dy = Math.Sin(C_Calculate.DegreesToRadians(A2));
            return new C_Entity(IsClockWise, X1, Y1, dx, dy, H, X1, Y1, X2, Y2);
        }
        public static C_Entity GetEntity(bool IsClockWise, bool IsReverse
            , double CX, double CY, double Radius, double X1, double Y1
            , double X2, double Y2, double Arc)
        {

            // Both endpoint angles come from the vertical offset to the center over the radius;
            // CalculateU then uses the horizontal side of the center to place each one on the full
            // circle.
            double A1 = C_Calculate.GetAngle(Radius, (CY - Y1));
            double A2 = C_Calculate.GetAngle(Radius,  (CY - Y2));
            double I, U;
            if (Arc > 0)
            {
                I = C_Entity.CalculateU(CX, X1, A1);
                U = C_Entity.CalculateU(CX, X2, A2);
            }
            else
            {
                I = C_Entity.CalculateU(CX, X2, A2);
                U = C_Entity.CalculateU(CX, X1, A1);
            }
            // Keeps UMax above UMin when the range crosses the wrap point: I 5.5 and U 1.0 become
            // I 5.5 and U about 7.283.
            if (I>U)
            {
                U = U + (2 * Math.PI);
            }
            return new C_Entity(IsClockWise,IsReverse, CX, CY, Radius, I, U, X1, Y1, X2, Y2, Arc);

        }
        /// <summary>
        /// A point left of the center keeps the angle, and a point to the right mirrors it to pi
        /// minus the angle; both are then shifted by pi. With A 30: left gives pi/6 + pi, about
        /// 3.665, and right gives 11pi/6, about 5.760.
        /// </summary>
        private static double CalculateU(double CX, double X, double A)
        {
            double U = 0;
            if ((CX - X) > 0)
            {
                U = C_Calculate.DegreesToRadians(A);
            }
            else
            {
                U = Math.PI - C_Calculate.DegreesToRadians(A);
            }
            U = U + Math.PI;
            return U;
        }
    }

}
