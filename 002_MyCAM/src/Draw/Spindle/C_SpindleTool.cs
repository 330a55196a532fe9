using System;
using System.Linq;

namespace MyCAM.Draw.Spindle
{
    /// <summary>
    /// Represent a tool screen 3D representation.
    /// </summary>
    public class C_SpindleTool: C_Draw
    {
        /// <summary>
        /// Tool whose parameters size the model; Refresh reads it again each time it is called.
        /// </summary>
        public MyCAM.Tools.C_Tool myTool { get; set; }
        

        /// <summary>
        /// Construct a tool screen 3D representation.
        /// </summary>
        /// <param name="root">Root screen 3D representation node.</param>
        /// <param name="Tool">Tool information.</param>
        public C_SpindleTool(cadex.ModelPrs_SceneNode root, MyCAM.Tools.C_Tool Tool)
        {
            myMasterRoot = root;
            myRoot = new cadex.ModelPrs_SceneNode();
            myMasterRoot.AddChildNode(myRoot);
            myTool = Tool;
            // Builds the first model from the tool's own type; later calls to Refresh may pass
            // another type.
            Refresh(myTool.Type);
        }

        /// <summary>
        /// Refresh 3D representation of the tool.
        /// </summary>
        /// <param name="type">Tool type.</param>
        public void Refresh(MyCAM.Tools.C_Tool.TypeOfTool type)
        {
            switch (type)
            {
                case MyCAM.Tools.C_Tool.TypeOfTool.Drilling:
                    {
                        // A drill is one cylinder over its whole length; a missing parameter reads
                        // as 0.
                        Extrude(myTool.GetParameter("Diameter", 0d), myTool.GetParameter("Length", 0d));
                        break;
                    }
                case MyCAM.Tools.C_Tool.TypeOfTool.Milling:
                    {
                        // The shank is Length minus CutLength and is raised by CutLength above the
                        // cutting part. Example: Length 50, CutLength 20 gives a cutting part from
                        // 0 to 20 and a shank from 20 to 50.
                        Extrude(myTool.GetParameter("Diameter", 0d), myTool.GetParameter("Length", 0d) - myTool.GetParameter("CutLength", 0d), myTool.GetParameter("CutLength", 0d));
                        break;
                    }
                case MyCAM.Tools.C_Tool.TypeOfTool.MillingDisk:
                    {
                        // As for a mill, except that the cutting part uses CutDiameter, so a disk
                        // can be wider than the shank.
                        Extrude(myTool.GetParameter("Diameter", 0d), myTool.GetParameter("Length", 0d) - myTool.GetParameter("CutLength", 0d), myTool.GetParameter("CutLength", 0d), myTool.GetParameter("CutDiameter", 0d));
                        break;
                    }
                default:
                    { 
                        // Other tool types leave the current model and scene nodes as they are.
                        break; 
                    }
            }
        }

        /// <summary>
        /// Change position of 3D tool representation.
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        /// <param name="z">Z position.</param>
        public void Move(double x, double y, double z)
        {
            // Remove Zero approximations because rotations.
            if (x == 0)
            {
                // Only x is nudged; y and z may still be exactly zero.
                x = 1e-6;
            }
            BaseMove(x, y, z);
        }

        /// <summary>
        /// Change rotation angle of 3D tool representation (By X axis).
        /// </summary>
        /// <param name="Angle">Angle.</param>
        public void Rotate(double Angle)
        {
            // The angle is negated before it is applied about the X axis.
            BaseRotate(Axis.X, -Angle);
        }

        /// <summary>
        /// Build 3D tool representation based in o basic extrude.
        /// </summary>
        /// <param name="Diameter">Tool diameter.</param>
        /// <param name="Length">Tool length.</param>
        /// <param name="CutLength">Cut length (for only cutting tools like Milling and Disk Mills).</param>
        /// <param name="CutDiameter">Cut diameter of tool (for only cuttings tools like Milling and Disk Mills).</param>
        private void Extrude(double Diameter, double Length, double CutLength = -1, double CutDiameter = -1)
        {
            // Detach first and clear the old children, so that repeated refreshes do not stack old
            // cylinders under the root.
            if (myRoot != null)
            {
                myMasterRoot.RemoveChildNode(myRoot);
                myRoot.RemoveChildrenNodes();
            }

            // The first body extrudes from Z 0 up by Length, and a negative Length extrudes
            // downward.
            cadex.ModelData_Shape shape = cadex.ModelAlgo_BRepFeatures.CreateExtrusion(DoCircle(Diameter), new cadex.ModelData_Vector(0, 0, Length));
            cadex.ModelData_Body body = cadex.ModelData_Body.Create(shape);
            cadex.ModelData_BRepRepresentation brepPrs = SetAppearance(body, EnumAppearance.Tool);
            cadex.ModelData_Part part = new cadex.ModelData_Part(brepPrs);

            // A new model replaces the old one, so the bounding box covers only the current tool.
            myModel = new cadex.ModelData_Model();
            myModel.AddRoot(part);

            // Build 3D model tool representation.
            cadex.ModelPrs_SceneNodeFactory node_factory = new cadex.ModelPrs_SceneNodeFactory();
            cadex.ModelPrs_SceneNode node = node_factory.CreateNode(part); // Assembly part node
            cadex.ModelData_BRepRepresentation brep = part.BRepRepresentation();
            cadex.ModelPrs_SceneNode body_node = node_factory.CreateNode(brep); // Part node
            node.AddChildNode(body_node);
            myRoot.AddChildNode(node);

            // Check if apply cut.
            if (CutLength != -1)
            {
                // Apply transformation for cut extrude.
                cadex.ModelData_Transformation transform = node.Transformation();
                // Lifts the shank node by CutLength so that it sits on top of the cutting part
                // built next.
                transform.SetTranslationPart(0, 0, CutLength);
                node.SetTransformation(transform);
                // The model holds the shank with the same lift, so the bounding box covers it too.
                cadex.ModelData_Assembly shank = new cadex.ModelData_Assembly();
                shank.AddInstance(part, transform);
                myModel = new cadex.ModelData_Model();
                myModel.AddRoot(shank);

                if (CutDiameter == -1)
                {
                    // Without a separate cut diameter, the cutting part has the shank's width.
                    CutDiameter = Diameter;
                }

                shape = cadex.ModelAlgo_BRepFeatures.CreateExtrusion(DoCircle(CutDiameter), new cadex.ModelData_Vector(0, 0, CutLength));
                body = cadex.ModelData_Body.Create(shape);
                brepPrs = SetAppearance(body, EnumAppearance.ToolCut);
                part = new cadex.ModelData_Part(brepPrs);

                // Both parts join the same model, so the bounding box covers the whole tool.
                myModel.AddRoot(part);

                // Build 3D model tool representation.
                node = node_factory.CreateNode(part); // Assembly part node
                brep = part.BRepRepresentation();
                body_node = node_factory.CreateNode(brep); // Part node
                node.AddChildNode(body_node);
                myRoot.AddChildNode(node);
            }

            // Calculate tool bounding box.
            cadex.ModelAlgo_BoundingBox.Compute(myModel, myBox);
            // Re-attached only after both parts are built, so the scene never shows a half-built
            // tool.
            myMasterRoot.AddChildNode(myRoot);
        }

        /// <summary>
        /// Build a circle face representation.
        /// </summary>
        /// <param name="Diameter">Diameter of circle.</param>
        private cadex.ModelData_Face DoCircle(double Diameter)
        {
            // The circle is centred on the default placement at the origin in the XY plane, so
            // extrusions run along Z.
            double Radius = Diameter / 2;

            cadex.ModelData_Axis2Placement placement = new cadex.ModelData_Axis2Placement();
            cadex.ModelData_Circle circle = new cadex.ModelData_Circle(placement, Radius);

            cadex.ModelData_Edge edge = new cadex.ModelData_Edge(circle);
            cadex.ModelData_Wire wire = new cadex.ModelData_Wire(edge);

            cadex.ModelData_Plane plane = new cadex.ModelData_Plane(new cadex.ModelData_Axis3Placement(placement));

            cadex.ModelData_Face face = new cadex.ModelData_Face(plane);
            face.Append(wire);

            return face;
        }
    }
}
