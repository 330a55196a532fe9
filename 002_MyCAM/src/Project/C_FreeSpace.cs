/*
 * Represents a free stretch along X from Start to Finish, shown as a box under a shared master
 * scene node, and tracks which of three clamp positions are free. The constructor stores the sizes
 * and calls Draw. Draw builds a rectangular cross-section, extrudes it along X and attaches the
 * nodes. Each redraw removes the node added before, and Delete removes the current one. The Empty
 * getters weigh the raw flags against ClampsQuantity.
 */
using System;
using MyCAM.Draw;
using cadex;

namespace MyCAM.Project
{
    public class C_FreeSpace : C_Draw
    {
        double _profilewidth;
        double _profileheight;
        double _profiley;
        double _profilez;

        /// <summary>
        /// True means that position is unoccupied; the setters below write these raw flags.
        /// </summary>
        bool _startempty = true;
        bool _middleempty = true;
        bool _finishempty = true;
        public bool StartEmpty
        {
            get
            {
                if (ClampsQuantity > ClampsHere && _startempty)
                {
                    return true;
                }
                return false;
            }
            set
            {
                _startempty = value;
            }
        }
        public bool MiddleEmpty
        {
            get
            {
                // For example, Length 100 and ClampWidth 60 give ClampsQuantity 2. With start and
                // finish occupied, ClampsHere is also 2, so this returns false even though
                // _middleempty is true.
                if (ClampsQuantity > ClampsHere && _middleempty)
                {
                    return true;
                }
                return false;
            }
            set
            {
                _middleempty = value;
            }
        }
        public bool FinishEmpty
        {
            get
            {
                if (ClampsQuantity > ClampsHere && _finishempty)
                {
                    return true;
                }
                return false;
            }
            set
            {
                _finishempty = value;
            }
        }

        /// <summary>
        /// Draw runs at once, so the new instance is already in the scene under aRoot.
        /// </summary>
        public C_FreeSpace(ModelPrs_SceneNode aRoot, double start, double finish, double clampwidth, double profilewidth, double profileheight, double profiley, double profilez)
        {
            
            myMasterRoot = aRoot;
            Start = start;
            Finish = finish;
            ClampWidth = clampwidth;
            _profilewidth = profilewidth;
            _profileheight = profileheight;
            _profiley = profiley;
            _profilez = profilez;

            Draw();
        }

        public double Length
        {
            get
            {
                return Finish - Start;
            }
        }
        public double Start { get; set; }
        public double Middle
        {
            get
            {
                return (Length / 2) + Start;
            }
        }
        public double Finish { get; set; }
        public double ClampWidth { get; set; }
        double Width
        {
            get
            {
                // The section is centered, so the 20 is split between both sides: a profile width
                // of 50 puts the edges at ±35.
                return _profilewidth + (20);
            }
        }
        double Height
        {
            get
            {
                return _profileheight + (20);
            }
        }
        public int ClampsQuantity
        {
            get
            {
                // One clamp per full ClampWidth, plus one: Length 300 and ClampWidth 60 give 5 + 1
                // = 6. A zero ClampWidth gives infinity or NaN, which Convert.ToInt32 rejects with
                // an OverflowException.
                return Convert.ToInt32(Math.Floor(Length / ClampWidth)) + 1;
            }
        }
        
        int ClampsHere
        {
            get
            {
                int aCount = 0;
                if (!_startempty)
                {
                    aCount++;
                }
                if (!_middleempty)
                {
                    aCount++;
                }
                if (!_finishempty)
                {
                    aCount++;
                }
                return aCount;
            }
        }

        public void Draw()
        {
            // Extrude needs myFace, so the face is built first.
            myFace = DoCube();
            Extrude();
            BaseMove(Start, _profiley, _profilez);
        }

        public void Extrude()
        {
            // The box runs one ClampWidth past Finish: Start 100, Finish 400 and ClampWidth 60
            // give a length of 360.
            ModelData_Shape aShape = ModelAlgo_BRepFeatures.CreateExtrusion(myFace, new ModelData_Vector(Finish - Start + ClampWidth, 0.0, 0.0));
            ModelData_Body aBody = ModelData_Body.Create(aShape);
            ModelData_BRepRepresentation aBRepRep = this.SetAppearance(aBody, EnumAppearance.FreeSpace);

            myPart = new ModelData_Part(aBRepRep);
            myModel = new ModelData_Model();
            myModel.AddRoot(myPart);

            // Detaching the earlier node first keeps a single copy in the scene across redraws.
            if (myRoot != null)
            {
                myMasterRoot.RemoveChildNode(myRoot);
            }

            ModelPrs_SceneNodeFactory aFactory = new ModelPrs_SceneNodeFactory();
            myRoot = aFactory.CreateNode(myPart);
            ModelData_BRepRepresentation item = myPart.BRepRepresentation();
            ModelPrs_SceneNode aNode = aFactory.CreateNode(item);
            myRoot.AddChildNode(aNode);
            myMasterRoot.AddChildNode(myRoot);
        }

        public C_FreeSpace Clone(double start, double finish)
        {
            // The copy keeps the root, clamp width and profile sizes, but its clamp flags start
            // empty rather than copied.
            return new C_FreeSpace(myMasterRoot, start, finish, ClampWidth, _profilewidth, _profileheight, _profiley, _profilez);
        }

        public void Delete()
        {
            myMasterRoot.RemoveChildNode(myRoot);
        }

        ModelData_Face DoCube()
        {
            // X holds the half width and is used as a Y position; Y holds the half height and is
            // used as a Z position.
            double X = Width / 2;
            double Y = Height / 2;

            // The top and bottom edges run along Y at z = ±Height/2, and the sides along Z at y =
            // ±Width/2, giving a rectangle in the plane x = 0.
            ModelData_Wire aWire = new ModelData_Wire(ModelData_Edge.Cast(EdgeY(Y, Width).Reversed()));
            aWire.Append(ModelData_Edge.Cast(EdgeZ(X, Height).Reversed()));
            aWire.Append(ModelData_Edge.Cast(EdgeY(-Y, Width).Reversed()));
            aWire.Append(ModelData_Edge.Cast(EdgeZ(-X, Height).Reversed()));

            ModelData_Plane aPlane = new ModelData_Plane(new ModelData_Axis3Placement(new ModelData_Point(0.0, 0.0, 0.0), ModelData_Direction.XDir(), ModelData_Direction.YDir()));

            ModelData_Face originalFace = new ModelData_Face(aPlane);
            originalFace.Append(aWire);
            return originalFace;
        }

        /// <summary>
        /// The edge lies on a line through (0, 0, Z) along Y, trimmed to ±Length/2; for negative Z
        /// the line is reversed.
        /// </summary>
        ModelData_Edge EdgeY(double Z, double Length)
        {
            if (Z >= 0)
            {
                return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, 0, Z), ModelData_Direction.YDir()), -Length / 2, Length / 2);
            }
            return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, 0, Z), ModelData_Direction.YDir()).Reversed(), -Length / 2, Length / 2);
        }
        /// <summary>
        /// Here the line is reversed for Y at or above zero, the opposite of EdgeY.
        /// </summary>
        ModelData_Edge EdgeZ(double Y, double Length)
        {
            if (Y >= 0)
            {
                return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, Y, 0), ModelData_Direction.ZDir()).Reversed(), -Length / 2, Length / 2);
            }
            return new ModelData_Edge(new ModelData_Line(new ModelData_Point(0, Y, 0), ModelData_Direction.ZDir()), -Length / 2, Length / 2);
        }
    }
}
