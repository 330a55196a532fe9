using System;

namespace MyCAM.Draw.Preforms
{
    /// <summary>
    /// Represent a preform layer screen 3D representation.
    /// </summary>
    public class C_Layer : C_Draw
    {
        /// <summary>
        /// Total depth.
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// Start distance.
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Add distance of each next layers.
        /// </summary>
        public double Steps { get; set; }

        /// <summary>
        /// Construct a preform layer screen 3D representation.
        /// </summary>
        /// <param name="depth">Total depth.</param>
        /// <param name="distance">Start distance.</param>
        /// <param name="steps">Add distance of each next layers.</param>
        public C_Layer(double depth, double distance, double steps)
        {
            // Only values are stored; no model or scene node exists until Refresh is called with a
            // preform.
            this.Depth = depth;
            this.Distance = distance;
            this.Steps = steps;
        }

        /// <summary>
        /// Construct a preform layer screen 3D representation.
        /// </summary>
        /// <param name="Preform">First layer in list preform screen 3D representation.</param>
        /// <param name="depth">Total depth.</param>
        /// <param name="distance">Start distance.</param>
        /// <param name="steps">Add distance of each next layers.</param>
        public C_Layer(C_Preform Preform, double depth, double distance, double steps)
        {
            myMasterRoot = Preform.myRoot;
            this.Depth = depth;
            this.Distance = distance;
            this.Steps = steps;

            // The constructor builds and shows the layer at once, attached under the preform's
            // root.
            Refresh(Preform);
        }

        /// <summary>
        /// Refresh 3D representation of preform layer.
        /// </summary>
        /// <param name="Preform">First layer in list preform screen 3D representation.</param>
        /// <param name="IsSelected">If preform layer will be selected by user.</param>
        public void Refresh(C_Preform Preform, Boolean IsSelected = false)
        {
            myMasterRoot = Preform.myRoot;

            // Build 3D preform representation.
            cadex.ModelData_Shape shape = cadex.ModelAlgo_BRepFeatures.CreateExtrusion(Preform.GetFace(), new cadex.ModelData_Vector(0, 0, -Depth));
            cadex.ModelData_Body body = cadex.ModelData_Body.Create(shape);
            cadex.ModelData_BRepRepresentation brepPrs;
            // The selection highlight is shown only through the appearance, so a layer must be
            // refreshed to change it.
            if (IsSelected)
            {
                brepPrs = SetAppearance(body, EnumAppearance.Selected);
            }
            else
            {
                brepPrs = SetAppearance(body, EnumAppearance.Preform);
            }
            myPart = new cadex.ModelData_Part(brepPrs);

            myModel = new cadex.ModelData_Model();
            myModel.AddRoot(myPart);

            cadex.ModelAlgo_BoundingBox.Compute(myModel, myBox);

            // Removes the previous node before a new one is created, so a refresh replaces the
            // layer rather than duplicating it.
            if (myRoot != null)
            {
                myMasterRoot.RemoveChildNode(myRoot);
            }

            // Attach part node to root for assembly model for display.
            cadex.ModelPrs_SceneNodeFactory node_factory = new cadex.ModelPrs_SceneNodeFactory();
            myRoot = node_factory.CreateNode(myPart); // Assembly part node
            cadex.ModelData_BRepRepresentation brep = myPart.BRepRepresentation();
            cadex.ModelPrs_SceneNode body_node = node_factory.CreateNode(brep); // Part node
            myRoot.AddChildNode(body_node);
            myMasterRoot.AddChildNode(myRoot);

            // Change position for Z representation.
            BaseMove(0, 0, -Distance);
        }
    }
}
