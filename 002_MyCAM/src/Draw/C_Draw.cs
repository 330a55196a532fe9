using MyCAM.Classes;
using MyCAM.MyCAD;
using cadex;

namespace MyCAM.Draw
{
    /// <summary>
    /// Handles all the base drawing operations.
    /// </summary>
    public class C_Draw
    {
        /// <summary>
        /// The master root scene node.
        /// </summary>
        protected ModelPrs_SceneNode myMasterRoot { get; set; }

        /// <summary>
        /// The scene node in this presentation.
        /// </summary>
        public ModelPrs_SceneNode myRoot { get; set; }

        /// <summary>
        /// The Drawing object.
        /// </summary>
        public C_Drawing myDrawing { get; set; }

        /// <summary>
        /// The face of the model.
        /// </summary>
        public ModelData_Face myFace { get; set; }

        /// <summary>
        /// The model part.
        /// </summary>
        public ModelData_Part myPart { get; set; }

        /// <summary>
        /// The model data node.
        /// </summary>
        public ModelData_Model myModel { get; set; }

        /// <summary>
        /// The bounding box of the model
        /// </summary>
        public ModelData_Box myBox { get; set; } = new ModelData_Box();

        /// <summary>
        /// Choosing options for appearance
        /// </summary>
        public enum EnumAppearance
        {
            /// <summary>
            /// Color Profile
            /// </summary>
            Profile,
            /// <summary>
            /// Color Preform
            /// </summary>
            Preform,
            /// <summary>
            /// Color Direction
            /// </summary>
            Direction,
            /// <summary>
            /// Color Selected
            /// </summary>
            Selected,
            /// <summary>
            /// Color Edge
            /// </summary>
            Edge,
            /// <summary>
            /// Color Tool
            /// </summary>
            Tool,
            /// <summary>
            /// Color Tool Cut
            /// </summary>
            ToolCut,
            /// <summary>
            /// Color FreeSpace
            /// </summary>
            FreeSpace,
            /// <summary>
            /// Color Other
            /// </summary>
            Other
        }

        /// <summary>
        /// Sets a different appearance to a shape.
        /// </summary>
        /// <param name="Shape"></param>
        /// <param name="Appearance"></param>
        /// <returns></returns>
        public ModelData_BRepRepresentation SetAppearance(ModelData_Shape Shape, EnumAppearance Appearance)
        {
            // A new representation is built on each call, so the caller must attach the returned
            // one to replace the old appearance.
            var bRepRepresentation = new ModelData_BRepRepresentation(Shape);

            //Color creation.
            ModelData_Color color = new ModelData_Color(140, 140, 140);
            // Mid grey with 128 is the starting material; Other and unknown values keep it.
            ModelData_Material material = new ModelData_Material(color, color, color, color, 128);

            //Select color
            switch (Appearance)
            {
                case EnumAppearance.Profile:
                    color = new ModelData_Color(140, 140, 140);
                    material = new ModelData_Material(color, color, color, color, 1.2f); //Sin transparencia
                    break;
                case EnumAppearance.Preform:
                    color = new ModelData_Color(255, 255, 100);
                    material = new ModelData_Material(color, color, color, color, 1.2f); //Sin transparencia
                    break;
                case EnumAppearance.Direction:
                    color = new ModelData_Color(255, 140, 32);
                    material = new ModelData_Material(color, color, color, color, 0f); //Sin transparencia
                    break;
                case EnumAppearance.Selected:
                    color = new ModelData_Color(255, 140, 32);
                    material = new ModelData_Material(color, color, color, color, 1.2f); //Sin transparencia
                    break;
                case EnumAppearance.Edge:
                    color = new ModelData_Color(255, 0, 0);
                    material = new ModelData_Material(color, color, color, color, 1.2f); //Sin transparencia
                    break;
                case EnumAppearance.Tool:
                    color = new ModelData_Color(128, 128, 128);
                    material = new ModelData_Material(color, color, color, color, 2f); //Sin transparencia
                    break;
                case EnumAppearance.ToolCut:
                    color = new ModelData_Color(180, 80, 80);
                    material = new ModelData_Material(color, color, color, color, 0f); //Sin transparencia
                    break;
                case EnumAppearance.FreeSpace:
                    // FreeSpace is the only colour given a fourth component, 240, so it is the
                    // only one that can differ in alpha.
                    color = new ModelData_Color(0, 150, 0, 240);
                    material = new ModelData_Material(color, color, color, color, 1.2f);
                    break;
                case EnumAppearance.Other:
                default:
                    break;
            }

            //Aplying colors.
            ModelData_Appearance appearance = new ModelData_Appearance(material);
            bRepRepresentation.SetAppearance(Shape, appearance);
            return bRepRepresentation;
        }

        public enum Axis
        {
            X,
            Y,
            Z
        }

        /// <summary>
            /// Change it's position in the X Y and Z directions.
            /// </summary>
            /// <param name="X"></param>
            /// <param name="Y"></param>
            /// <param name="Z"></param>
        public void BaseMove(double X = 0, double Y = 0, double Z = 0)
        {
            //Set the coordinate position.
            ModelData_Transformation WorkingPosition = myRoot.Transformation();
            // SetTranslationPart replaces the translation, so X, Y and Z are absolute positions,
            // not offsets, and omitted ones go back to 0.
            WorkingPosition.SetTranslationPart(X, Y, Z);
            myRoot.SetTransformation(WorkingPosition);

            //Recalculate the bounding box.
            myBox = new ModelData_Box();
            // The box is recomputed from the untransformed model and then moved with the root
            // transformation, so it always follows the latest placement.
            ModelAlgo_BoundingBox.Compute(myModel, myBox);
            myBox.Transform(myRoot.Transformation());
        }

        /// <summary>
        /// Change the position around an axis.
        /// </summary>
        /// <param name="Axi"></param>
        /// <param name="Angle"></param>
        public void BaseRotate(Axis Axi, double Angle)
        {
            double Rad = C_Calculate.DegreesToRadians(Angle);

            //Set the coordinate orientation.
            ModelData_Transformation WorkingPosition = myRoot.Transformation();
            // SetRotation replaces the whole transformation with a rotation around one global
            // axis, so rotations do not add up; each call sets an absolute angle.
            switch (Axi)
            {
                case Axis.X:
                    WorkingPosition.SetRotation(ModelData_Axis1Placement.OX(), Rad);
                    break;
                case Axis.Y:
                    WorkingPosition.SetRotation(ModelData_Axis1Placement.OY(), Rad);
                    break;
                case Axis.Z:
                    WorkingPosition.SetRotation(ModelData_Axis1Placement.OZ(), Rad);
                    break;
            }

            //Only the rotation matrix is copied, so the current translation is kept.
            double m11 = 0, m12 = 0, m13 = 0, m21 = 0, m22 = 0, m23 = 0, m31 = 0, m32 = 0, m33 = 0;
            WorkingPosition.RotationPart(ref m11, ref m12, ref m13, ref m21, ref m22, ref m23, ref m31, ref m32, ref m33);
            
            ModelData_Transformation TransFormation = myRoot.Transformation();
            // Only the rotation part is written into a fresh copy of the current transformation,
            // so the translation set by BaseMove stays the same.
            TransFormation.SetRotationPart(m11, m12, m13, m21, m22, m23, m31, m32, m33);
            
            myRoot.SetTransformation(TransFormation);

            //Recalculate the bounding box.
            myBox = new ModelData_Box();
            ModelAlgo_BoundingBox.Compute(myModel, myBox);
            myBox.Transform(myRoot.Transformation());
        }

        protected double GetRad(double Factor)
        {
            // Factor is a fraction of a full turn, so 0.25 gives PI/2 and 1 gives 2*PI.
            return (System.Math.PI * 2) * Factor;
        }
    }
}
