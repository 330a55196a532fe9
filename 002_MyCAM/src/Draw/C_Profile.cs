/*
 * Builds and displays an extruded profile solid, either from an imported 2D drawing or as a
 * rectangular hollow section made from width, height and wall thickness. Both paths first make a
 * planar face whose points all have X = 0, so the section lies in the YZ plane. Extrude then
 * sweeps that face along +X by the length and rebuilds the model, bounding box and scene node
 * under the master root. Rotate stores the angle, turns the node about X and moves it to Location,
 * YCenter, ZCenter. Width, Height and the Y edge properties depend on the stored angle and on the
 * clamp-inverted setting.
 */
using cadex;
using MyCAM.Settings;
using MyCAM.MyCAD;
using MyCAM.Classes;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.Draw
{
    public class C_Profile : C_Draw
    {
        private string _name = "Profile";
        /// <summary>
        /// Wall thickness; only Draw assigns it, so imported profiles keep the initial 2.
        /// </summary>
        private double _thickness { get; set; } = 2;
        /// <summary>
        /// Current mirror state of myDrawing; Extrude compares it with the requested state to
        /// decide whether the drawing must be mirrored again.
        /// </summary>
        private bool _ismirror { get; set; } = false;
        public bool IsRightSide { get; set; } = false;

        /// <summary>
        /// Raised last in every Extrude, after Length, the model, myBox and the scene node have all
        /// been replaced, so handlers read the new values.
        /// </summary>
        public event ChangeLengthDelegate ChangeLength;

        /// <summary>
        /// Drawing-based constructor: the face comes from the drawing's entities, and the section
        /// size is measured from the resulting solid rather than passed in.
        /// </summary>
        public C_Profile(ModelPrs_SceneNode aRoot, C_Drawing Drawing, string filename = "Profile", bool isrightside = false)
        {
            myDrawing = Drawing;
            myMasterRoot = aRoot;
            IsRightSide = isrightside;

            myFace = GetFace();

            // Imported profiles start at a fixed length of 1000; _ismirror is already false, so no
            // mirroring happens here, and myRoot is still null, so no ghost state is carried over.
            Extrude(1000, false);

            // When the name is longer than PathPreforms, the first PathPreforms.Length + 1
            // characters are cut off; for a 10-character prefix, the first 11 characters go.
            if (filename.Length > C_Program.PathPreforms.Length)
            {
                filename = filename.Remove(0, C_Program.PathPreforms.Length + 1);
            }
            _name = filename;

            // Measured from the extruded bounding box; _angle is still 0 here, so Width and Height
            // return these values unchanged.
            _width = myBox.YRange();
            _height = myBox.ZRange();

            _isimported = true;
            myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_COMPLETE);

            BaseMove(Location, YCenter, ZCenter);
        }
        public C_Profile(ModelPrs_SceneNode aRoot, double Width, double Height, double Length, double Thickness = 2, double Angle = 0, bool isright = false)
        {
            myMasterRoot = aRoot;
            IsRightSide = isright;

            // This path leaves myDrawing null, so Extrude must be called with Mirror false.
            Draw(Width, Height, Length, Thickness, Angle);

            _isimported = false;
            myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_COMPLETE);
        }
        private double _width { get; set; }
        private double _height { get; set; }
        private double _length { get; set; }
        private double _angle { get; set; }
        private bool _isimported { get; set; }

        /// <summary>
        /// With the clamp inverted the section spans Y from 0 to Width, otherwise from -Width to 0;
        /// for Width 60 that gives left/centre/right of 60/30/0 or 0/-30/-60.
        /// </summary>
        public double YLeft
        {
            get
            {
                if (C_AppSettings.Current.IsClampInverted)
                    return Width;
                else
                    return 0;
            }
        }
        public double YCenter
        {
            get
            {
                if (C_AppSettings.Current.IsClampInverted)
                    return Width / 2;
                else
                    return -Width / 2;

            }
        }
        public double YRight
        {
            get
            {
                if (C_AppSettings.Current.IsClampInverted)
                    return 0;
                else
                    return -Width;
            }
        }
        public double ZTop
        {
            get
            {
                return Height;
            }
        }
        public double ZCenter
        {
            get
            {
                return Height / 2;
            }
        }
        public double ZBottom
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Reflects Y about the section's centre line: inverted, Width 60 and Y 10 give 50; not
        /// inverted, Y -10 gives -(-10+60) = -50.
        /// </summary>
        public double GetYMirror(double Y)
        {
            if (C_AppSettings.Current.IsClampInverted)
                return -Y + Width;
            else
                return -(Y + Width);
        }

        /// <summary>
        /// A right-side profile is placed so its far end lands at the table length; table 6000 and
        /// length 1000 give 5000.
        /// </summary>
        public double Location
        {
            get
            {
                if (IsRightSide)
                    return C_MachineSettings.Current.LengthTable - Length;
                else
                    return 0;
            }
        }
        public string Name { get { return System.IO.Path.GetFileNameWithoutExtension(_name); } }
        public string FileName { get { return _name; } }
        /// <summary>
        /// At exactly 90 or 270 degrees the section lies on its side, so the stored width and
        /// height swap roles; any other angle, including 180, keeps them.
        /// </summary>
        public double Width
        {
            get
            {
                if (_angle == 90 | _angle == 270)
                    return _height;
                else
                    return _width;
            }
        }
        public double Height
        {
            get
            {
                if (_angle == 90 | _angle == 270)
                    return _width;
                else
                    return _height;
            }
        }
        public double Length { get { return _length; } }
        public double Thickness { get { return _thickness; } }
        public double Angle { get { return _angle; } }
        public bool IsMirror { get { return _ismirror; } }
        public bool IsImported { get { return _isimported; } }
        public bool Ghost
        {
            get
            {
                return myRoot.VisibilityMode() == ModelPrs_VisibilityMode.ModelPrs_VM_GHOST;
            }
            set
            {
                if (value)
                    myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_GHOST);
                else
                    myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_NORMAL);
            }
        }

        /// <summary>
        /// Rebuilds a hollow rectangular profile. Rotate runs after Extrude because Extrude
        /// replaces myRoot with a new node.
        /// </summary>
        public void Draw(double Width, double Height, double Length, double Thickness = 2, double Angle = 0)
        {
            _width = Width;
            _height = Height;
            _length = Length;
            _thickness = Thickness;
            _angle = Angle;

            myFace = DoProfile(Width, Height, Thickness);
            Extrude(Length, false);
            Rotate(Angle);
        }

        public void Extrude(double Length, bool Mirror = false)
        {
            // Mirroring only happens on a state change, so repeated calls with the same flag do
            // not flip the drawing back and forth.
            if (_ismirror != Mirror)
            {
                myDrawing.Mirror();
                myFace = GetFace();
            }

            // The ghost mode of the old node is saved here and reapplied to the new node at the
            // end, because the old node is discarded below.
            bool g = false;
            if (myRoot != null)
            {
                g = Ghost;
                Ghost = false;
            }

            _ismirror = Mirror;

            // The face is swept along +X by Length, so the profile's length always runs along the
            // X axis.
            ModelData_Shape aShape = ModelAlgo_BRepFeatures.CreateExtrusion(myFace, new ModelData_Vector(Length, 0, 0));
            ModelData_Body aBody = ModelData_Body.Create(aShape);
            ModelData_BRepRepresentation aBRepRepresentation = SetAppearance(aBody, EnumAppearance.Profile);

            myPart = new ModelData_Part(aBRepRepresentation);
            myModel = new ModelData_Model();
            myModel.AddRoot(myPart);

            // myBox is refreshed for the new solid; the imported constructor reads its Y and Z
            // ranges.
            ModelAlgo_BoundingBox.Compute(myModel, myBox);

            // The previous node is detached so the master root never holds two copies of this
            // profile.
            if (myRoot != null)
                myMasterRoot.RemoveChildNode(myRoot);

            ModelPrs_SceneNodeFactory aFactory = new ModelPrs_SceneNodeFactory();
            myRoot = aFactory.CreateNode(myPart);

            ModelData_BRepRepresentation aBody1 = myPart.BRepRepresentation();
            ModelPrs_SceneNode node1 = aFactory.CreateNode(aBody1);
            myRoot.AddChildNode(node1);

            myMasterRoot.AddChildNode(myRoot);

            _length = Length;
            myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_COMPLETE);

            Ghost = g;

            ChangeLength?.Invoke();
        }
        public void Rotate(double Angle)
        {
            _angle = Angle;

            // _angle was set first because YCenter and ZCenter read Width and Height, which depend
            // on it: width 80, height 40 and angle 90 give YCenter -20 (clamp not inverted) and
            // ZCenter 40.
            BaseRotate(Axis.X, Angle);

            BaseMove(Location, YCenter, ZCenter);
        }

        /// <summary>
        /// Maps 0, 90, 180 and 270 degrees to 0 to 3; every other angle falls back to 0.
        /// </summary>
        public int GetAngleIndex()
        {
            switch (_angle)
            {
                case 0:
                    return 0;
                case 90:
                    return 1;
                case 180:
                    return 2;
                case 270:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Builds a separate BRep scene graph of the same model and copies the current
        /// transformation, so the copy appears where this profile is but is not attached to any
        /// root.
        /// </summary>
        public ModelPrs_SceneNode GetNode()
        {
            ModelPrs_SceneNodeFactory aFactory = new ModelPrs_SceneNodeFactory();
            ModelPrs_SceneNode aRoot = aFactory.CreateGraph(myModel, ModelData_RepresentationMask.ModelData_RM_BREP);
            aRoot.SetTransformation(myRoot.Transformation());

            return aRoot;
        }

        /// <summary>
        /// Builds a centred rectangle with a rectangular hole. For 60 x 40 with thickness 2, the
        /// outer loop spans Y ±30 and Z ±20, and the inner loop spans Y ±28 and Z ±18. The inner
        /// size is only positive while thickness is below half the smaller side.
        /// </summary>
        private ModelData_Face DoProfile(double Width, double Height, double Thickness)
        {
            // Create External profile:
            double aWZero = Width / 2;
            double aHZero = Height / 2;
            // Each outer edge is the reverse of the matching EdgeY or EdgeZ result, whereas the
            // inner edges below are used as built, so the two loops run in opposite directions.
            ModelData_Wire aExtWire = new ModelData_Wire(ModelData_Edge.Cast(EdgeY(aHZero, Width).Reversed()));
            aExtWire.Append(ModelData_Edge.Cast(EdgeZ(aWZero, Height).Reversed()));
            aExtWire.Append(ModelData_Edge.Cast(EdgeY(-aHZero, Width).Reversed()));
            aExtWire.Append(ModelData_Edge.Cast(EdgeZ(-aWZero, Height).Reversed()));

            // Create Internal profile:
            Width = Width - (Thickness * 2);
            Height = Height - (Thickness * 2);
            aWZero = aWZero - Thickness;
            aHZero = aHZero - Thickness;
            ModelData_Wire aIntWire = new ModelData_Wire(EdgeY(aHZero, Width));
            aIntWire.Append(EdgeZ(aWZero, Height));
            aIntWire.Append(EdgeY(-aHZero, Width));
            aIntWire.Append(EdgeZ(-aWZero, Height));

            // The plane passes through the origin with X as its normal, matching the X = 0 points
            // of both loops.
            ModelData_Plane aPlane = new ModelData_Plane(new ModelData_Axis3Placement(new ModelData_Point(0, 0, 0), ModelData_Direction.XDir(), ModelData_Direction.YDir()));
            ModelData_Face aFace = new ModelData_Face(aPlane);
            aFace.Append(aExtWire);
            aFace.Append(aIntWire);

            return aFace;
        }
        /// <summary>
        /// A line along Y at height Z, trimmed to ±Length/2. For negative Z the line is reversed,
        /// so the top edge runs +Y, the bottom edge runs -Y, and Z = 0 counts as top.
        /// </summary>
        private ModelData_Edge EdgeY(double Z, double Length)
        {
            if (Z >= 0)
                return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, 0, Z), ModelData_Direction.YDir()), -Length / 2, Length / 2);
            else
                return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, 0, Z), ModelData_Direction.YDir()).Reversed(), -Length / 2, Length / 2);
        }
        /// <summary>
        /// A line along Z at offset Y, trimmed to ±Length/2. Right edges (Y &gt;= 0) run -Z and
        /// left edges run +Z, so with EdgeY the four edges go round the rectangle in one direction.
        /// </summary>
        private ModelData_Edge EdgeZ(double Y, double Length)
        {
            if (Y >= 0)
                return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, Y, 0), ModelData_Direction.ZDir()).Reversed(), -Length / 2, Length / 2);
            else
                return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, Y, 0), ModelData_Direction.ZDir()), -Length / 2, Length / 2);
        }

        /// <summary>
        /// Processes the drawing, then chains its entities into one wire on the X = 0 plane; this
        /// returns null when there is no drawing.
        /// </summary>
        private ModelData_Face GetFace()
        {
            if (myDrawing != null)
            {
                myDrawing.Process(0, false, 0);

                ModelData_Wire Wire = null;
                foreach (C_Entity Ent in myDrawing.ListOfEntities)
                {
                    // Entities that are neither lines nor arcs, or that fail to convert, give null
                    // and are skipped.
                    ModelData_Edge Edge = EntityToEdge(Ent);
                    if (Edge != null)
                    {
                        if (Wire == null)
                            Wire = new ModelData_Wire(Edge);
                        else
                            Wire.Append(Edge);
                        // Each edge is followed by its own reverse, so the wire goes out and back
                        // along every entity.
                        Wire.Append(ModelData_Edge.Cast(Edge.Reversed()));
                    }
                }

                ModelData_Plane Plane = new ModelData_Plane(new ModelData_Axis3Placement(new ModelData_Point(0, 0, 0), ModelData_Direction.XDir(), ModelData_Direction.YDir()));
                ModelData_Face Face = new ModelData_Face(Plane);
                Face.Append(Wire);
                return Face;
            }
            else
                return null;
        }

        /// <summary>
        /// Conversion errors are caught and turned into null, so one bad entity does not stop the
        /// face from being built.
        /// </summary>
        private ModelData_Edge EntityToEdge(C_Entity Ent)
        {
            try
            {
                switch (Ent.Type)
                {
                    case C_Entity.TypeOfEntity.Line:
                        return new ModelData_Edge(EntityToLine(Ent), Ent.UMin, Ent.UMax);
                    case C_Entity.TypeOfEntity.Arc:
                        // Arcs flagged as reversed get the opposite orientation; line entities are
                        // never reversed.
                        if (Ent.IsReverse)
                            return ModelData_Edge.Cast(new ModelData_Edge(EntityToCircle(Ent), Ent.UMin, Ent.UMax).Reversed());
                        else
                            return new ModelData_Edge(EntityToCircle(Ent), Ent.UMin, Ent.UMax);
                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// The entity's 2D X and Y become scene Y and Z at X = 0, keeping the line in the section
        /// plane.
        /// </summary>
        private ModelData_Line EntityToLine(C_Entity Ent)
        {
            ModelData_Direction Dir = new ModelData_Direction(0, Ent.DX, Ent.DY);
            return new ModelData_Line(new ModelData_Point(0, Ent.X, Ent.Y), Dir);
        }
        /// <summary>
        /// The placement has X as its axis, so the circle lies in the YZ plane, centred at the
        /// entity's point.
        /// </summary>
        private ModelData_Circle EntityToCircle(C_Entity Ent)
        {
            ModelData_Point center = new ModelData_Point(0, Ent.X, Ent.Y);
            ModelData_Axis2Placement axis = new ModelData_Axis2Placement(center, ModelData_Direction.XDir(), ModelData_Direction.YDir());
            return new ModelData_Circle(axis, Ent.Radius);
        }

        public delegate void ChangeLengthDelegate();
    }
}
