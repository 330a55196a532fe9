/*
 * Shows a reference edge as a thin line in the scene and stores its geometry as named parameters,
 * so it can be built again later. One constructor takes an edge picked on a profile and places it
 * with the profile's angle and centre. It derives X, Y, Z, Length, Direction and Offset. The other
 * constructor rebuilds the edge from such a list. Both go through Initialize and end hidden, and
 * Position adds the user offset to the coordinate taken along the chosen axis.
 */
using cadex;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.Draw
{
    public class C_Reference : C_Draw
    {
        /// <summary>
        /// Holds the named values that the list-based constructor reads; the Offset setter keeps
        /// the "Offset" entry in step with the field.
        /// </summary>
        public List<Classes.Parameter> ListOfSaveParameters { get; set; } = new List<Classes.Parameter>();

        /// <summary>
        /// Position along Axi before the offset is added; this stays 0 when Axi is neither Y nor Z.
        /// </summary>
        private double _coordinate;
        /// <summary>
        /// Starts true so that the first Visibility = false in Initialize actually hides the node.
        /// </summary>
        private bool _visibility = true;
        private double _offset = 0;

        public C_Reference(ModelPrs_SceneNode aRoot, C_Profile Profile, ModelData_Edge edge, Axis axi)
        {
            Initialize(aRoot, edge, axi);

            // Position: 
            BaseRotate(Axis.X, Profile.Angle);
            // This follows the same rotate-then-centre steps as C_Profile.Rotate, but at X 0
            // instead of the profile's Location.
            BaseMove(0, Profile.YCenter, Profile.ZCenter);

            // Save parameters:
            double xs = edge.StartVertex().Point().X();
            double ys = edge.StartVertex().Point().Y();
            double zs = edge.StartVertex().Point().Z();
            double xe = edge.EndVertex().Point().X();
            double ye = edge.EndVertex().Point().Y();
            double ze = edge.EndVertex().Point().Z();
            double yP = myBox.Center().Y();
            double zP = myBox.Center().Z();
            // An edge with equal start and end X runs across the section, so the stored point
            // moves from the box centre to a box corner. With centre Y 10, YRange 20 and angle 0,
            // yP becomes 20. For 180 or 270 the shift goes the other way, and any other angle gets
            // no shift.
            if (xs == xe)
            {
                if (Profile.Angle == 0 | Profile.Angle == 90)
                {
                    yP = yP + (myBox.YRange() / 2);
                    zP = zP - (myBox.ZRange() / 2);
                }
                if (Profile.Angle == 180 | Profile.Angle == 270)
                {
                    yP = yP - (myBox.YRange() / 2);
                    zP = zP + (myBox.ZRange() / 2);
                }
            }
            switch (axi)
            {
                case Axis.Y:
                    _coordinate = yP;
                    break;
                case Axis.Z:
                    _coordinate = zP;
                    break;
            }

            ListOfSaveParameters.Add(new Classes.Parameter("X", xs, "-"));
            ListOfSaveParameters.Add(new Classes.Parameter("Y", yP, "-"));
            ListOfSaveParameters.Add(new Classes.Parameter("Z", zP, "-"));
            // Direction codes are 1 for X, 2 for Y and 3 for Z. At 90 and 270 the Y and Z codes
            // swap, because the profile is turned on its side. Length is end minus start, so it
            // can be negative. If the edge does not change along any axis, neither entry is added.
            if (xs != xe)
            {
                ListOfSaveParameters.Add(new Classes.Parameter("Length", xe - xs, "-"));
                ListOfSaveParameters.Add(new Classes.Parameter("Direction", 1, "-"));
            }
            else if (ys != ye)
            {
                ListOfSaveParameters.Add(new Classes.Parameter("Length", ye - ys, "-"));
                if (Profile.Angle == 90 | Profile.Angle == 270)
                    ListOfSaveParameters.Add(new Classes.Parameter("Direction", 3, "-"));
                else
                    ListOfSaveParameters.Add(new Classes.Parameter("Direction", 2, "-"));
            }
            else if (zs != ze)
            {
                ListOfSaveParameters.Add(new Classes.Parameter("Length", ze - zs, "-"));
                if (Profile.Angle == 90 | Profile.Angle == 270)
                    ListOfSaveParameters.Add(new Classes.Parameter("Direction", 2, "-"));
                else
                    ListOfSaveParameters.Add(new Classes.Parameter("Direction", 3, "-"));
            }
            ListOfSaveParameters.Add(new Classes.Parameter("Offset", 0, "-"));

            Visibility = false;
        }

        /// <summary>
        /// Expects the entries made by the other constructor. No rotation or move is applied,
        /// because the saved X, Y and Z are already the placed coordinates.
        /// </summary>
        public C_Reference(ModelPrs_SceneNode aRoot, List<Classes.Parameter> List, Axis axi)
        {
            double xp = List.FirstOrDefault(x => x.Name == "X").Value;
            double yp = List.FirstOrDefault(x => x.Name == "Y").Value;
            double zp = List.FirstOrDefault(x => x.Name == "Z").Value;
            double le = List.FirstOrDefault(x => x.Name == "Length").Value;
            double di = List.FirstOrDefault(x => x.Name == "Direction").Value;
            _offset = List.FirstOrDefault(x => x.Name == "Offset").Value;

            ModelData_Line Line = new ModelData_Line(new ModelData_Point(xp, yp, zp), ModelData_Direction.XDir());
            // Codes other than 1, 2 or 3 keep the default X direction.
            switch (di)
            {
                case 1:
                    Line = new ModelData_Line(new ModelData_Point(xp, yp, zp), ModelData_Direction.XDir());
                    break;
                case 2:
                    Line = new ModelData_Line(new ModelData_Point(xp, yp, zp), ModelData_Direction.YDir());
                    break;
                case 3:
                    Line = new ModelData_Line(new ModelData_Point(xp, yp, zp), ModelData_Direction.ZDir());
                    break;
            }
            // The edge runs from parameter 0 to the saved length along the chosen direction,
            // starting at the saved point.
            ModelData_Edge edge = new ModelData_Edge(Line,0,le);

            Initialize(aRoot, edge, axi);

            switch (axi)
            {
                case Axis.Y:
                    _coordinate = edge.StartVertex().Point().Y();
                    break;
                case Axis.Z:
                    _coordinate = edge.StartVertex().Point().Z();
                    break;
            }

            // The caller's list itself is kept, so later Offset changes also show up in that list.
            ListOfSaveParameters = List;

            Visibility = false;
        }

        public Axis Axi { get; set; }
        /// <summary>
        /// For example, coordinate 25 with offset -5 gives a position of 20.
        /// </summary>
        public double Position
        {
            get
            {
                return _coordinate + _offset;
            }
        }
        public double Coordiante
        {
            get
            {
                return _coordinate;
            }
        }
        public double Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                ListOfSaveParameters.FirstOrDefault(x => x.Name == "Offset").Value = value;
            }
        }
        public bool Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                // The visibility mode is only set when the value actually changes.
                if (value != _visibility)
                {
                    if (value)
                        myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_NORMAL);
                    else
                        myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_INVISIBLE);
                    _visibility = value;
                }
            }
        }

        /// <summary>
        /// Builds the edge body, model, bounding box and scene node, replacing any existing node
        /// under the master root, and leaves the reference hidden.
        /// </summary>
        private void Initialize(ModelPrs_SceneNode aRoot,ModelData_Edge edge, Axis axi)
        {
            myMasterRoot = aRoot;

            ModelData_Body aBody = ModelData_Body.Create(edge);
            ModelData_BRepRepresentation aBRepRepresentation = SetAppearance(aBody, EnumAppearance.Edge);

            myPart = new ModelData_Part(aBRepRepresentation);
            myModel = new ModelData_Model();
            myModel.AddRoot(myPart);

            ModelAlgo_BoundingBox.Compute(myModel, myBox);

            if (myRoot != null)
                myMasterRoot.RemoveChildNode(myRoot);

            ModelPrs_SceneNodeFactory aFactory = new ModelPrs_SceneNodeFactory();
            myRoot = aFactory.CreateNode(myPart);

            ModelData_BRepRepresentation aBody1 = myPart.BRepRepresentation();
            ModelPrs_SceneNode node1 = aFactory.CreateNode(aBody1);
            myRoot.AddChildNode(node1);

            myMasterRoot.AddChildNode(myRoot);

            Axi = axi;

            Visibility = false;
        }

        /// <summary>
        /// Only detaches the scene node; the saved parameters are kept.
        /// </summary>
        public void Delete()
        {
            if (myRoot != null)
                myMasterRoot.RemoveChildNode(myRoot);
        }
    }
}
