// Stand-in for the CAD engine (namespace cadex): points, directions, placements, transformations,
// boxes, and the line, circle and plane geometry the program builds its shapes from.
using System;

namespace cadex
{
    public class ModelData_Point
    {
        private readonly double myX;
        private readonly double myY;
        private readonly double myZ;

        public ModelData_Point(double theX, double theY, double theZ)
        {
            myX = theX;
            myY = theY;
            myZ = theZ;
        }

        public double X() { return myX; }

        public double Y() { return myY; }

        public double Z() { return myZ; }
    }

    public class ModelData_Point2dd
    {
        private readonly double myX;

        /// <summary>
        /// theY is dropped in this stub and the point offers no Y(), unlike the library's 2D point,
        /// which keeps and returns both of its coordinates.
        /// </summary>
        public ModelData_Point2dd(double theX, double theY)
        {
            myX = theX;
        }

        public double X() { return myX; }
    }

    public class ModelData_Box2d
    {
        /// <summary>
        /// Both corners are ignored in this stub, so the box holds no extent at all, whereas the
        /// library's 2D box keeps the corners it is built from.
        /// </summary>
        public ModelData_Box2d(ModelData_Point2dd theMin, ModelData_Point2dd theMax)
        {
        }
    }

    public class ModelData_Vector
    {
        internal readonly double myX;
        internal readonly double myY;
        internal readonly double myZ;

        public ModelData_Vector(double theX, double theY, double theZ)
        {
            myX = theX;
            myY = theY;
            myZ = theZ;
        }
    }

    /// <summary>
    /// A unit vector. A zero vector is refused, as no direction can be made of it.
    /// </summary>
    public class ModelData_Direction
    {
        internal double myX;
        internal double myY;
        internal double myZ;

        public ModelData_Direction(double theX, double theY, double theZ)
        {
            double aLength = Math.Sqrt(theX * theX + theY * theY + theZ * theZ);
            if (aLength < 1e-12)
            {
                throw new ArgumentException("A direction cannot be made of a zero vector.");
            }
            myX = theX / aLength;
            myY = theY / aLength;
            myZ = theZ / aLength;
        }

        public static ModelData_Direction XDir() { return new ModelData_Direction(1, 0, 0); }

        public static ModelData_Direction YDir() { return new ModelData_Direction(0, 1, 0); }

        public static ModelData_Direction ZDir() { return new ModelData_Direction(0, 0, 1); }

        /// <summary>
        /// Turns this direction by theAngle radians around the axis' direction.
        /// </summary>
        public void Rotate(ModelData_Axis1Placement theAxis, double theAngle)
        {
            ModelData_Direction aResult = ModelData_Transformation.Rotation(theAxis, theAngle).ApplyToDirection(this);
            myX = aResult.myX;
            myY = aResult.myY;
            myZ = aResult.myZ;
        }

        internal ModelData_Direction Reversed()
        {
            return new ModelData_Direction(-myX, -myY, -myZ);
        }

        internal ModelData_Direction Crossed(ModelData_Direction theOther)
        {
            return new ModelData_Direction(
                myY * theOther.myZ - myZ * theOther.myY,
                myZ * theOther.myX - myX * theOther.myZ,
                myX * theOther.myY - myY * theOther.myX);
        }
    }

    /// <summary>
    /// An axis: a location and a direction.
    /// </summary>
    public class ModelData_Axis1Placement
    {
        internal readonly ModelData_Point myLocation;
        internal readonly ModelData_Direction myDirection;

        internal ModelData_Axis1Placement(ModelData_Point theLocation, ModelData_Direction theDirection)
        {
            myLocation = theLocation;
            myDirection = theDirection;
        }

        public static ModelData_Axis1Placement OX()
        {
            return new ModelData_Axis1Placement(new ModelData_Point(0, 0, 0), ModelData_Direction.XDir());
        }

        public static ModelData_Axis1Placement OY()
        {
            return new ModelData_Axis1Placement(new ModelData_Point(0, 0, 0), ModelData_Direction.YDir());
        }

        public static ModelData_Axis1Placement OZ()
        {
            return new ModelData_Axis1Placement(new ModelData_Point(0, 0, 0), ModelData_Direction.ZDir());
        }
    }

    /// <summary>
    /// A right-handed frame: a location, a main direction (the normal of the frame's plane) and an
    /// X direction. The X direction given is made perpendicular to the main one; Y is main x X.
    /// The default frame is the global one.
    /// </summary>
    public class ModelData_Axis2Placement
    {
        private readonly ModelData_Point myLocation;
        internal readonly ModelData_Direction myDirection;
        internal readonly ModelData_Direction myXDirection;
        internal readonly ModelData_Direction myYDirection;

        public ModelData_Axis2Placement()
            : this(new ModelData_Point(0, 0, 0), ModelData_Direction.ZDir(), ModelData_Direction.XDir())
        {
        }

        public ModelData_Axis2Placement(ModelData_Point theLocation, ModelData_Direction theDirection, ModelData_Direction theXDirection)
        {
            myLocation = theLocation;
            myDirection = new ModelData_Direction(theDirection.myX, theDirection.myY, theDirection.myZ);
            myYDirection = myDirection.Crossed(theXDirection);
            myXDirection = myYDirection.Crossed(myDirection);
        }

        public ModelData_Point Location() { return myLocation; }
    }

    /// <summary>
    /// A frame like ModelData_Axis2Placement, used to place planes. A face's box is that of its
    /// wires, so the frame is not kept.
    /// </summary>
    public class ModelData_Axis3Placement
    {
        public ModelData_Axis3Placement()
        {
        }

        public ModelData_Axis3Placement(ModelData_Axis2Placement theFrame)
        {
        }

        public ModelData_Axis3Placement(ModelData_Point theLocation, ModelData_Direction theDirection, ModelData_Direction theXDirection)
        {
        }
    }

    /// <summary>
    /// p' = Scale * Rotation * p + Translation. A new transformation is the identity.
    /// </summary>
    public class ModelData_Transformation
    {
        private double myScale = 1;
        private readonly double[,] myRotation = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        private double myTX;
        private double myTY;
        private double myTZ;

        /// <summary>
        /// Replaces the whole transformation with a rotation of theAngle radians around the axis.
        /// </summary>
        public void SetRotation(ModelData_Axis1Placement theAxis, double theAngle)
        {
            ModelData_Direction d = theAxis.myDirection;
            double c = Math.Cos(theAngle);
            double s = Math.Sin(theAngle);
            double t = 1 - c;
            SetRotationPart(
                t * d.myX * d.myX + c, t * d.myX * d.myY - s * d.myZ, t * d.myX * d.myZ + s * d.myY,
                t * d.myX * d.myY + s * d.myZ, t * d.myY * d.myY + c, t * d.myY * d.myZ - s * d.myX,
                t * d.myX * d.myZ - s * d.myY, t * d.myY * d.myZ + s * d.myX, t * d.myZ * d.myZ + c);
            myScale = 1;
            // The axis' location stays where it is.
            ModelData_Point aLocation = theAxis.myLocation;
            myTX = 0;
            myTY = 0;
            myTZ = 0;
            ModelData_Point aMoved = Apply(aLocation);
            myTX = aLocation.X() - aMoved.X();
            myTY = aLocation.Y() - aMoved.Y();
            myTZ = aLocation.Z() - aMoved.Z();
        }

        public void RotationPart(ref double theM11, ref double theM12, ref double theM13,
                                 ref double theM21, ref double theM22, ref double theM23,
                                 ref double theM31, ref double theM32, ref double theM33)
        {
            theM11 = myRotation[0, 0]; theM12 = myRotation[0, 1]; theM13 = myRotation[0, 2];
            theM21 = myRotation[1, 0]; theM22 = myRotation[1, 1]; theM23 = myRotation[1, 2];
            theM31 = myRotation[2, 0]; theM32 = myRotation[2, 1]; theM33 = myRotation[2, 2];
        }

        /// <summary>
        /// The scale factor, then the rotation matrix row by row.
        /// </summary>
        public void RotationPart(ref double theScale,
                                 ref double theM11, ref double theM12, ref double theM13,
                                 ref double theM21, ref double theM22, ref double theM23,
                                 ref double theM31, ref double theM32, ref double theM33)
        {
            theScale = myScale;
            RotationPart(ref theM11, ref theM12, ref theM13, ref theM21, ref theM22, ref theM23, ref theM31, ref theM32, ref theM33);
        }

        public void SetRotationPart(double theM11, double theM12, double theM13,
                                    double theM21, double theM22, double theM23,
                                    double theM31, double theM32, double theM33)
        {
            myRotation[0, 0] = theM11; myRotation[0, 1] = theM12; myRotation[0, 2] = theM13;
            myRotation[1, 0] = theM21; myRotation[1, 1] = theM22; myRotation[1, 2] = theM23;
            myRotation[2, 0] = theM31; myRotation[2, 1] = theM32; myRotation[2, 2] = theM33;
        }

        public void SetRotationPart(double theScale,
                                    double theM11, double theM12, double theM13,
                                    double theM21, double theM22, double theM23,
                                    double theM31, double theM32, double theM33)
        {
            myScale = theScale;
            SetRotationPart(theM11, theM12, theM13, theM21, theM22, theM23, theM31, theM32, theM33);
        }

        public void SetTranslationPart(double theX, double theY, double theZ)
        {
            myTX = theX;
            myTY = theY;
            myTZ = theZ;
        }

        internal static ModelData_Transformation Rotation(ModelData_Axis1Placement theAxis, double theAngle)
        {
            ModelData_Transformation aRotation = new ModelData_Transformation();
            aRotation.SetRotation(theAxis, theAngle);
            return aRotation;
        }

        internal ModelData_Transformation Copy()
        {
            ModelData_Transformation aCopy = new ModelData_Transformation();
            aCopy.myScale = myScale;
            Array.Copy(myRotation, aCopy.myRotation, myRotation.Length);
            aCopy.SetTranslationPart(myTX, myTY, myTZ);
            return aCopy;
        }

        internal ModelData_Point Apply(ModelData_Point theP)
        {
            double[,] r = myRotation;
            return new ModelData_Point(
                myScale * (r[0, 0] * theP.X() + r[0, 1] * theP.Y() + r[0, 2] * theP.Z()) + myTX,
                myScale * (r[1, 0] * theP.X() + r[1, 1] * theP.Y() + r[1, 2] * theP.Z()) + myTY,
                myScale * (r[2, 0] * theP.X() + r[2, 1] * theP.Y() + r[2, 2] * theP.Z()) + myTZ);
        }

        internal ModelData_Direction ApplyToDirection(ModelData_Direction theD)
        {
            double[,] r = myRotation;
            return new ModelData_Direction(
                r[0, 0] * theD.myX + r[0, 1] * theD.myY + r[0, 2] * theD.myZ,
                r[1, 0] * theD.myX + r[1, 1] * theD.myY + r[1, 2] * theD.myZ,
                r[2, 0] * theD.myX + r[2, 1] * theD.myY + r[2, 2] * theD.myZ);
        }

        internal ModelData_Axis2Placement Apply(ModelData_Axis2Placement theFrame)
        {
            return new ModelData_Axis2Placement(Apply(theFrame.Location()), ApplyToDirection(theFrame.myDirection), ApplyToDirection(theFrame.myXDirection));
        }
    }

    /// <summary>
    /// An axis-aligned box. A new box is void (holds nothing): its ranges are 0 and it intersects
    /// nothing.
    /// </summary>
    public class ModelData_Box
    {
        private bool myIsVoid = true;
        private double myXMin;
        private double myYMin;
        private double myZMin;
        private double myXMax;
        private double myYMax;
        private double myZMax;

        public double XRange() { return myXMax - myXMin; }

        public double YRange() { return myYMax - myYMin; }

        public double ZRange() { return myZMax - myZMin; }

        public ModelData_Point Center()
        {
            return new ModelData_Point((myXMin + myXMax) / 2, (myYMin + myYMax) / 2, (myZMin + myZMax) / 2);
        }

        public bool Intersects(ModelData_Box theOther)
        {
            if (myIsVoid || theOther.myIsVoid)
            {
                return false;
            }
            return myXMin <= theOther.myXMax && theOther.myXMin <= myXMax
                && myYMin <= theOther.myYMax && theOther.myYMin <= myYMax
                && myZMin <= theOther.myZMax && theOther.myZMin <= myZMax;
        }

        /// <summary>
        /// Becomes the box of this box's eight corners moved by the transformation.
        /// </summary>
        public void Transform(ModelData_Transformation theTransformation)
        {
            if (myIsVoid)
            {
                return;
            }
            double[] xs = { myXMin, myXMax };
            double[] ys = { myYMin, myYMax };
            double[] zs = { myZMin, myZMax };
            Clear();
            foreach (double x in xs)
            {
                foreach (double y in ys)
                {
                    foreach (double z in zs)
                    {
                        Add(theTransformation.Apply(new ModelData_Point(x, y, z)));
                    }
                }
            }
        }

        internal void Clear()
        {
            myIsVoid = true;
            myXMin = myYMin = myZMin = myXMax = myYMax = myZMax = 0;
        }

        internal void Add(ModelData_Point theP)
        {
            if (myIsVoid)
            {
                myIsVoid = false;
                myXMin = myXMax = theP.X();
                myYMin = myYMax = theP.Y();
                myZMin = myZMax = theP.Z();
                return;
            }
            myXMin = Math.Min(myXMin, theP.X());
            myYMin = Math.Min(myYMin, theP.Y());
            myZMin = Math.Min(myZMin, theP.Z());
            myXMax = Math.Max(myXMax, theP.X());
            myYMax = Math.Max(myYMax, theP.Y());
            myZMax = Math.Max(myZMax, theP.Z());
        }

        /// <summary>
        /// Adds this box moved by the vector to theTarget.
        /// </summary>
        internal void AddTranslated(ModelData_Box theTarget, ModelData_Vector theV)
        {
            if (myIsVoid)
            {
                return;
            }
            theTarget.Add(new ModelData_Point(myXMin + theV.myX, myYMin + theV.myY, myZMin + theV.myZ));
            theTarget.Add(new ModelData_Point(myXMax + theV.myX, myYMax + theV.myY, myZMax + theV.myZ));
        }
    }

    /// <summary>
    /// A parametric curve. Reversed() gives a new curve run the other way; Rotate turns this one.
    /// </summary>
    public abstract class ModelData_Curve : Base_PublicObject
    {
        public abstract ModelData_Curve Reversed();

        public abstract void Rotate(ModelData_Axis1Placement theAxis, double theAngle);

        internal abstract double FirstParameter();

        internal abstract double LastParameter();

        internal abstract ModelData_Point Value(double theT);

        /// <summary>
        /// Adds the part of the curve between the two parameters to the box.
        /// </summary>
        internal abstract void AddToBox(ModelData_Box theBox, double theT1, double theT2);
    }

    /// <summary>
    /// P(t) = Location + t * Direction; unbounded.
    /// </summary>
    public class ModelData_Line : ModelData_Curve
    {
        private ModelData_Point myLocation;
        private ModelData_Direction myDirection;

        public ModelData_Line(ModelData_Point theLocation, ModelData_Direction theDirection)
        {
            myLocation = theLocation;
            myDirection = new ModelData_Direction(theDirection.myX, theDirection.myY, theDirection.myZ);
        }

        public override ModelData_Curve Reversed()
        {
            return new ModelData_Line(myLocation, myDirection.Reversed());
        }

        public override void Rotate(ModelData_Axis1Placement theAxis, double theAngle)
        {
            ModelData_Transformation aRotation = ModelData_Transformation.Rotation(theAxis, theAngle);
            myLocation = aRotation.Apply(myLocation);
            myDirection = aRotation.ApplyToDirection(myDirection);
        }

        internal override double FirstParameter() { return double.NegativeInfinity; }

        internal override double LastParameter() { return double.PositiveInfinity; }

        internal override ModelData_Point Value(double theT)
        {
            return new ModelData_Point(
                myLocation.X() + theT * myDirection.myX,
                myLocation.Y() + theT * myDirection.myY,
                myLocation.Z() + theT * myDirection.myZ);
        }

        internal override void AddToBox(ModelData_Box theBox, double theT1, double theT2)
        {
            theBox.Add(Value(theT1));
            theBox.Add(Value(theT2));
        }
    }

    /// <summary>
    /// P(t) = Centre + Radius * (cos t * X + sin t * Y) in the frame of Position(); a full turn is
    /// 0 to 2*PI. The reversed circle has the opposite normal, so it runs the other way.
    /// </summary>
    public class ModelData_Circle : ModelData_Curve
    {
        private ModelData_Axis2Placement myPosition;
        private readonly double myRadius;

        public ModelData_Circle(ModelData_Axis2Placement thePosition, double theRadius)
        {
            myPosition = thePosition;
            myRadius = theRadius;
        }

        public static ModelData_Circle Cast(ModelData_Curve theCurve)
        {
            return theCurve as ModelData_Circle;
        }

        public ModelData_Axis2Placement Position() { return myPosition; }

        public override ModelData_Curve Reversed()
        {
            ModelData_Axis2Placement aFrame = new ModelData_Axis2Placement(myPosition.Location(), myPosition.myDirection.Reversed(), myPosition.myXDirection);
            return new ModelData_Circle(aFrame, myRadius);
        }

        public override void Rotate(ModelData_Axis1Placement theAxis, double theAngle)
        {
            myPosition = ModelData_Transformation.Rotation(theAxis, theAngle).Apply(myPosition);
        }

        internal override double FirstParameter() { return 0; }

        internal override double LastParameter() { return 2 * Math.PI; }

        internal override ModelData_Point Value(double theT)
        {
            ModelData_Point c = myPosition.Location();
            ModelData_Direction x = myPosition.myXDirection;
            ModelData_Direction y = myPosition.myYDirection;
            double aCos = myRadius * Math.Cos(theT);
            double aSin = myRadius * Math.Sin(theT);
            return new ModelData_Point(
                c.X() + aCos * x.myX + aSin * y.myX,
                c.Y() + aCos * x.myY + aSin * y.myY,
                c.Z() + aCos * x.myZ + aSin * y.myZ);
        }

        /// <summary>
        /// The arc's ends, and the points where one coordinate is extreme when they lie on the arc.
        /// </summary>
        internal override void AddToBox(ModelData_Box theBox, double theT1, double theT2)
        {
            double aFirst = Math.Min(theT1, theT2);
            double aLast = Math.Max(theT1, theT2);
            theBox.Add(Value(aFirst));
            theBox.Add(Value(aLast));
            ModelData_Direction x = myPosition.myXDirection;
            ModelData_Direction y = myPosition.myYDirection;
            double[] anExtremes = { Math.Atan2(y.myX, x.myX), Math.Atan2(y.myY, x.myY), Math.Atan2(y.myZ, x.myZ) };
            foreach (double anAngle in anExtremes)
            {
                for (int i = 0; i < 2; i++)
                {
                    double t = anAngle + i * Math.PI;
                    t += 2 * Math.PI * Math.Ceiling((aFirst - t) / (2 * Math.PI));
                    if (t <= aLast)
                    {
                        theBox.Add(Value(t));
                    }
                }
            }
        }
    }

    public abstract class ModelData_Surface : Base_PublicObject
    {
    }

    public class ModelData_Plane : ModelData_Surface
    {
        /// <summary>
        /// The placement is ignored in this stub, so the plane keeps no position, whereas the
        /// library's plane lies in the frame it is given.
        /// </summary>
        public ModelData_Plane(ModelData_Axis3Placement thePosition)
        {
        }
    }
}
