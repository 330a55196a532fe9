/*
 * Groups a tool and three spindle body parts under one scene node, so they can be moved, turned,
 * shown and checked for clashes together. The constructor adds a new root under the master root
 * and creates the tool from a new C_Tool. The three body parts are set from outside, and
 * Visibility, Intersects and Position all dereference them, so they must be set first. Position
 * puts the tool at the given point and stacks each body part further out along a direction set by
 * the angle, then turns every part. Clone builds a new spindle under another root with copies of
 * the body parts.
 */
using cadex;
using MyCAM.Draw.Clamp;
using MyCAM.Settings;
using MyCAM.Tools;

namespace MyCAM.Draw.Spindle
{
    /// <summary>
    /// Spindle with tool for CAD representation.
    /// (Groups SpindleTool + SpindlePart_1 + SpindlePart_2 + SpindlePart_3)
    /// </summary>
    public class C_Spindle : C_Draw
    {
        /// <summary>
        /// Starts false, matching the hidden state that Clone sets on its copy.
        /// </summary>
        private bool _visibility = false;

        //###############################################################################################################
        // Properties:
        public bool IsToolShowing { get; set; } = false;
        /// <summary>
        /// The last values given to Position; Clone places its body parts relative to these.
        /// </summary>
        public double X { get; set; } = 0;
        public double Y { get; set; } = 0;
        public double Z { get; set; } = 0;
        public double Angle { get; set; } = 0;

        //###############################################################################################################
        // CONSTRUCTOR
        public C_Spindle()
        {
        }
        /// <summary>
        /// Only the tool is created here; SpindlePart_1 to SpindlePart_3 stay null until they are
        /// assigned.
        /// </summary>
        public C_Spindle(ModelPrs_SceneNode aRoot) : base()
        {
            myMasterRoot = aRoot;

            myRoot = new ModelPrs_SceneNode();
            myMasterRoot.AddChildNode(myRoot);

            // Spindle tool:

            SpindleTool = new C_SpindleTool(myRoot, new C_Tool(true));
        }

        // Spindle top:
        public C_SpindleTool SpindleTool { get; set; }
        // Spindle body:
        public C_SpindlePart SpindlePart_1 { get; set; }
        public C_SpindlePart SpindlePart_2 { get; set; }
        public C_SpindlePart SpindlePart_3 { get; set; }

        //###############################################################################################################
        // Properties
        public bool Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;

                // When shown, the third part is visible only in testing mode while the tool is not
                // showing; in every other case it is hidden.
                if (_visibility)
                {
                    myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_NORMAL);
                    if (C_AppSettings.Current.IsTesting & !IsToolShowing)
                        SpindlePart_3.myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_NORMAL);
                    else
                        SpindlePart_3.myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_INVISIBLE);
                }
                else
                    myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VM_INVISIBLE);
            }
        }

        //###############################################################################################################
        // Function
        // Change tool:
        public void ChangeTool(C_Tool Tool)
        {
            // The old tool node is removed from this root first, so only the new tool is drawn.
            myRoot.RemoveChildNode(SpindleTool.myRoot);
            SpindleTool = new C_SpindleTool(myRoot, Tool);
        }

        // Verify if spindle intersects clamp:
        public bool Intersects(C_Clamp Clamp)
        {
            if (SpindleTool.myBox.Intersects(Clamp.ClampPart_1.myBox))
                return true;
            else if (SpindleTool.myBox.Intersects(Clamp.ClampPart_2.myBox))
                return true;
            else if (SpindleTool.myBox.Intersects(Clamp.ClampPart_3.myBox))
                return true;
            else if (SpindlePart_1.myBox.Intersects(Clamp.ClampPart_1.myBox))
                return true;
            else if (SpindlePart_1.myBox.Intersects(Clamp.ClampPart_2.myBox))
                return true;
            else if (SpindlePart_1.myBox.Intersects(Clamp.ClampPart_3.myBox))
                return true;
            else if (SpindlePart_2.myBox.Intersects(Clamp.ClampPart_1.myBox))
                return true;
            else if (SpindlePart_2.myBox.Intersects(Clamp.ClampPart_2.myBox))
                return true;
            else if (SpindlePart_2.myBox.Intersects(Clamp.ClampPart_3.myBox))
                return true;
            else if (SpindlePart_3.myBox.Intersects(Clamp.ClampPart_1.myBox))
                return true;
            else if (SpindlePart_3.myBox.Intersects(Clamp.ClampPart_2.myBox))
                return true;
            else if (SpindlePart_3.myBox.Intersects(Clamp.ClampPart_3.myBox))
                return true;
            else
                return false;
        }

        // Change spindle position by track:
        public void Position(double x, double y, double z, double ang)
        {
            X = x;
            Y = y;
            Z = z;
            Angle = ang;

            // The tool sits at the given point. Each body part is pushed out along (sin ang, cos
            // ang) in Y and Z by the cumulative distance. With tool length 50, holder 30 and angle
            // 0, the parts land at z+50, z+80 and z+180; at 90 degrees the same offsets go along
            // +Y.
            SpindleTool.Move(x, y, z);

            double length = SpindleTool.myTool.GetParameter("Length", 0);
            SpindlePart_1.Move(x,
                y + length * System.Math.Sin(Classes.C_Calculate.DegreesToRadians(ang)),
                z + length * System.Math.Cos(Classes.C_Calculate.DegreesToRadians(ang)));

            length = SpindleTool.myTool.GetParameter("Length", 0) +
                SpindleTool.myTool.GetParameter("ToolHolder", 0);
            SpindlePart_2.Move(x,
                y + length * System.Math.Sin(Classes.C_Calculate.DegreesToRadians(ang)),
                z + length * System.Math.Cos(Classes.C_Calculate.DegreesToRadians(ang)));

            length = SpindleTool.myTool.GetParameter("Length", 0) +
                SpindleTool.myTool.GetParameter("ToolHolder", 0) + 100;
            SpindlePart_3.Move(x,
                y + length * System.Math.Sin(Classes.C_Calculate.DegreesToRadians(ang)),
                z + length * System.Math.Cos(Classes.C_Calculate.DegreesToRadians(ang)));

            // Rotation runs after all the moves, with the same angle for every part.
            SpindleTool.Rotate(ang);
            SpindlePart_1.Rotate(ang);
            SpindlePart_2.Rotate(ang);
            SpindlePart_3.Rotate(ang);
        }

        public C_Spindle Clone(ModelPrs_SceneNode Root)
        {
            // The copy gets a new default tool from the constructor, not this spindle's tool.
            C_Spindle t = new C_Spindle(Root);
            // Holder length from this spindle's tool, or 0 if there is none. The copies are
            // stacked straight up in Z from 70 above the last position, whatever the angle.
            double th = 0;
            if (SpindleTool != null)
                th = SpindleTool.myTool.GetParameter("ToolHolder", 0);
            t.SpindlePart_1 = SpindlePart_1.Clone(t.myRoot, X, Y, Z + 70);
            t.SpindlePart_2 = SpindlePart_2.Clone(t.myRoot, X, Y, Z + 70 + th);
            t.SpindlePart_3 = SpindlePart_3.Clone(t.myRoot, X, Y, Z + 70 + th + 100);

            // _visibility is already false here, but the setter still runs and hides the copy's
            // root node; SpindlePart_3 must already be set.
            t.Visibility = false;

            return t;
        }

        // Delete:
        public void Delete()
        {
            myMasterRoot.RemoveChildNode(myRoot);
        }

    }

    /// <summary>
    /// Spindle part for CAD representation, with constructor by model.
    /// </summary>
    public class C_SpindlePart : C_Draw
    {
        /// <summary>
        /// Only keeps the model; no bounding box or scene node is made.
        /// </summary>
        public C_SpindlePart(ModelData_Model aModel)
        {
            myModel = aModel;
        }
        /// <summary>
        /// Computes the bounding box, builds a BRep scene graph that cannot be selected, and
        /// attaches it under the given root.
        /// </summary>
        public C_SpindlePart(ModelData_Model aModel, ModelPrs_SceneNode aRoot)
        {
            myModel = aModel;

            myMasterRoot = aRoot;
            ModelAlgo_BoundingBox.Compute(myModel, myBox);
            ModelPrs_SceneNodeFactory aFactory = new ModelPrs_SceneNodeFactory();
            myRoot = aFactory.CreateGraph(myModel, ModelData_RepresentationMask.ModelData_RM_BREP);
            myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_NONE);
            myMasterRoot.AddChildNode(myRoot);
        }

        // Move:
        public void Move(double x, double y, double z)
        {
            BaseMove(x, y, z);
        }

        // Rotate:
        public void Rotate(double angle)
        {
            // The angle is negated, so the body parts turn about X opposite to the angle passed to
            // C_Spindle.Position.
            BaseRotate(Axis.X, -angle);
        }

        /// <summary>
        /// The copy uses the same model object with a new scene node under Root, and is placed at
        /// the given point.
        /// </summary>
        public C_SpindlePart Clone(ModelPrs_SceneNode Root, double x, double y, double z)
        {
            C_SpindlePart SpindlePart = new C_SpindlePart(this.myModel, Root);
            SpindlePart.Move(x, y, z);
            return SpindlePart;
        }
    }
}
