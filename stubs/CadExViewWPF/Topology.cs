// Stand-in for the CAD engine (namespace cadex): the shapes (vertices, edges, wires, faces, solids,
// bodies) and the algorithms that build them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace cadex
{
    /// <summary>
    /// The base of the engine's objects. Two objects are equal only when they are the same object.
    /// </summary>
    public class Base_PublicObject
    {
        public bool IsEqual(Base_PublicObject theOther)
        {
            return ReferenceEquals(this, theOther);
        }
    }

    public class Base_PublicObjectHash
    {
        /// <summary>
        /// Equal objects (the same object) give the same hash.
        /// </summary>
        public ulong Apply(Base_PublicObject theObject)
        {
            return (uint)RuntimeHelpers.GetHashCode(theObject);
        }
    }

    public enum ModelData_ShapeType
    {
        ModelData_ST_Edge,
        ModelData_ST_Wire,
        ModelData_ST_Face,
        ModelData_ST_Solid,
        ModelData_ST_Body
    }

    /// <summary>
    /// A shape. Reversed() gives a new shape of the same geometry; nothing here reads its
    /// orientation, so none is kept.
    /// </summary>
    public abstract class ModelData_Shape : Base_PublicObject
    {
        public ModelData_Shape Reversed()
        {
            return (ModelData_Shape)MemberwiseClone();
        }

        public abstract ModelData_ShapeType Type();

        internal abstract void AddToBox(ModelData_Box theBox);
    }

    public class ModelData_Vertex
    {
        private readonly ModelData_Point myPoint;

        internal ModelData_Vertex(ModelData_Point thePoint)
        {
            myPoint = thePoint;
        }

        public ModelData_Point Point() { return myPoint; }
    }

    /// <summary>
    /// A curve bounded by two parameters. Without parameters it spans the curve's whole range (a full
    /// turn for a circle). The start vertex is at the first parameter and the end vertex at the
    /// second, whatever the edge's orientation.
    /// </summary>
    public class ModelData_Edge : ModelData_Shape
    {
        private readonly ModelData_Curve myCurve;
        private readonly double myFirst;
        private readonly double myLast;

        public ModelData_Edge(ModelData_Curve theCurve)
            : this(theCurve, theCurve.FirstParameter(), theCurve.LastParameter())
        {
        }

        public ModelData_Edge(ModelData_Curve theCurve, double theFirst, double theLast)
        {
            myCurve = theCurve;
            myFirst = theFirst;
            myLast = theLast;
        }

        public static ModelData_Edge Cast(ModelData_Shape theShape)
        {
            return theShape as ModelData_Edge;
        }

        public ModelData_Vertex StartVertex() { return new ModelData_Vertex(myCurve.Value(myFirst)); }

        public ModelData_Vertex EndVertex() { return new ModelData_Vertex(myCurve.Value(myLast)); }

        public override ModelData_ShapeType Type() { return ModelData_ShapeType.ModelData_ST_Edge; }

        internal override void AddToBox(ModelData_Box theBox)
        {
            myCurve.AddToBox(theBox, myFirst, myLast);
        }
    }

    public class ModelData_Wire : ModelData_Shape
    {
        private readonly List<ModelData_Edge> myEdges = new List<ModelData_Edge>();

        public ModelData_Wire(ModelData_Edge theEdge)
        {
            Append(theEdge);
        }

        /// <summary>
        /// Adds the edge at the end of the wire; false for no edge.
        /// </summary>
        public bool Append(ModelData_Edge theEdge)
        {
            if (theEdge == null)
            {
                return false;
            }
            myEdges.Add(theEdge);
            return true;
        }

        public override ModelData_ShapeType Type() { return ModelData_ShapeType.ModelData_ST_Wire; }

        internal override void AddToBox(ModelData_Box theBox)
        {
            foreach (ModelData_Edge anEdge in myEdges)
            {
                anEdge.AddToBox(theBox);
            }
        }
    }

    /// <summary>
    /// A surface bounded by wires. Its box is that of its wires.
    /// </summary>
    public class ModelData_Face : ModelData_Shape
    {
        private readonly List<ModelData_Wire> myWires = new List<ModelData_Wire>();

        public ModelData_Face(ModelData_Surface theSurface)
        {
        }

        /// <summary>
        /// Adds a boundary; false for no wire.
        /// </summary>
        public bool Append(ModelData_Wire theWire)
        {
            if (theWire == null)
            {
                return false;
            }
            myWires.Add(theWire);
            return true;
        }

        public override ModelData_ShapeType Type() { return ModelData_ShapeType.ModelData_ST_Face; }

        internal override void AddToBox(ModelData_Box theBox)
        {
            foreach (ModelData_Wire aWire in myWires)
            {
                aWire.AddToBox(theBox);
            }
        }
    }

    /// <summary>
    /// A solid: a face swept along a vector, or a cone.
    /// </summary>
    public class ModelData_Solid : ModelData_Shape
    {
        private readonly ModelData_Face myFace;
        private readonly ModelData_Vector myVector;
        private readonly ModelData_Axis2Placement myPosition;
        private readonly double myRadius1;
        private readonly double myRadius2;
        private readonly double myHeight;
        private readonly double myAngle;

        internal ModelData_Solid(ModelData_Face theFace, ModelData_Vector theVector)
        {
            myFace = theFace;
            myVector = theVector;
        }

        internal ModelData_Solid(ModelData_Axis2Placement thePosition, double theRadius1, double theRadius2, double theHeight, double theAngle)
        {
            myPosition = thePosition;
            myRadius1 = theRadius1;
            myRadius2 = theRadius2;
            myHeight = theHeight;
            myAngle = theAngle;
        }

        public override ModelData_ShapeType Type() { return ModelData_ShapeType.ModelData_ST_Solid; }

        internal override void AddToBox(ModelData_Box theBox)
        {
            if (myFace != null)
            {
                // The face's box, and the same box moved by the sweep vector.
                ModelData_Box aFaceBox = new ModelData_Box();
                myFace.AddToBox(aFaceBox);
                aFaceBox.AddTranslated(theBox, new ModelData_Vector(0, 0, 0));
                aFaceBox.AddTranslated(theBox, myVector);
                return;
            }
            // The cone: its base arc of Radius1, and its top arc of Radius2 at Height along the axis.
            ModelData_Direction n = myPosition.myDirection;
            ModelData_Point aBase = myPosition.Location();
            ModelData_Point aTop = new ModelData_Point(aBase.X() + myHeight * n.myX, aBase.Y() + myHeight * n.myY, aBase.Z() + myHeight * n.myZ);
            new ModelData_Circle(myPosition, myRadius1).AddToBox(theBox, 0, myAngle);
            ModelData_Axis2Placement aTopFrame = new ModelData_Axis2Placement(aTop, n, myPosition.myXDirection);
            new ModelData_Circle(aTopFrame, myRadius2).AddToBox(theBox, 0, myAngle);
            if (Math.Abs(myAngle) < 2 * Math.PI)
            {
                theBox.Add(aBase);
                theBox.Add(aTop);
            }
        }
    }

    /// <summary>
    /// A body holding one shape.
    /// </summary>
    public class ModelData_Body : ModelData_Shape
    {
        private readonly ModelData_Shape myShape;

        private ModelData_Body(ModelData_Shape theShape)
        {
            myShape = theShape;
        }

        public static ModelData_Body Create(ModelData_Shape theShape)
        {
            return new ModelData_Body(theShape);
        }

        public override ModelData_ShapeType Type() { return ModelData_ShapeType.ModelData_ST_Body; }

        internal override void AddToBox(ModelData_Box theBox)
        {
            myShape.AddToBox(theBox);
        }
    }

    public class ModelData_ShapeList
    {
        private readonly List<ModelData_Shape> myShapes = new List<ModelData_Shape>();

        public uint Size() { return (uint)myShapes.Count; }

        public ModelData_Shape Element(uint theIndex) { return myShapes[(int)theIndex]; }
    }

    public static class ModelAlgo_BRepFeatures
    {
        /// <summary>
        /// The solid swept by the face along the vector.
        /// </summary>
        public static ModelData_Shape CreateExtrusion(ModelData_Face theFace, ModelData_Vector theVector)
        {
            return new ModelData_Solid(theFace, theVector);
        }
    }

    public static class ModelAlgo_TopoPrimitives
    {
        /// <summary>
        /// A cone on the frame's plane around its main direction: Radius1 at the base, Radius2 at
        /// Height, swept over Angle radians.
        /// </summary>
        public static ModelData_Solid CreateCone(ModelData_Axis2Placement thePosition, double theRadius1, double theRadius2, double theHeight, double theAngle)
        {
            return new ModelData_Solid(thePosition, theRadius1, theRadius2, theHeight, theAngle);
        }

        public static ModelData_Solid CreateCone(double theRadius1, double theRadius2, double theHeight, double theAngle)
        {
            return CreateCone(new ModelData_Axis2Placement(), theRadius1, theRadius2, theHeight, theAngle);
        }
    }
}
