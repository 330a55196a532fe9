// Stand-in for the CAD engine (namespace cadex): models, their parts and assemblies, B-rep
// representations with their appearance, and the bounding-box algorithm.
using System.Collections.Generic;

namespace cadex
{
    // Colours, materials and appearances are not kept: nothing is drawn.
    public class ModelData_Color
    {
        /// <summary>
        /// 0xRRGGBB, opaque.
        /// </summary>
        public ModelData_Color(int theRgb)
        {
        }

        public ModelData_Color(int theRed, int theGreen, int theBlue)
        {
        }

        public ModelData_Color(int theRed, int theGreen, int theBlue, int theAlpha)
        {
        }
    }

    public class ModelData_Material
    {
        public ModelData_Material(ModelData_Color theAmbient, ModelData_Color theDiffuse, ModelData_Color theSpecular, ModelData_Color theEmissive, float theShininess)
        {
        }
    }

    public class ModelData_Appearance
    {
        public ModelData_Appearance(ModelData_Material theMaterial)
        {
        }
    }

    public abstract class ModelData_Representation : Base_PublicObject
    {
        internal abstract void AddToBox(ModelData_Box theBox);
    }

    public class ModelData_BRepRepresentation : ModelData_Representation
    {
        private readonly ModelData_Shape myShape;

        public ModelData_BRepRepresentation(ModelData_Shape theShape)
        {
            myShape = theShape;
        }

        /// <summary>
        /// This stub does nothing here, so no shape of the representation ever takes an appearance,
        /// whereas the library binds the appearance to that shape.
        /// </summary>
        public void SetAppearance(ModelData_Shape theShape, ModelData_Appearance theAppearance)
        {
        }

        internal override void AddToBox(ModelData_Box theBox)
        {
            myShape.AddToBox(theBox);
        }
    }

    public abstract class ModelData_SceneGraphElement : Base_PublicObject
    {
        internal abstract void AddToBox(ModelData_Box theBox);
    }

    public class ModelData_Part : ModelData_SceneGraphElement
    {
        private readonly ModelData_BRepRepresentation myBRep;

        public ModelData_Part(ModelData_BRepRepresentation theBRep)
        {
            myBRep = theBRep;
        }

        public ModelData_BRepRepresentation BRepRepresentation() { return myBRep; }

        internal override void AddToBox(ModelData_Box theBox)
        {
            myBRep?.AddToBox(theBox);
        }
    }

    public class ModelData_Assembly : ModelData_SceneGraphElement
    {
        internal readonly List<ModelData_SceneGraphElement> myInstances = new List<ModelData_SceneGraphElement>();
        private readonly List<ModelData_Transformation> myTransformations = new List<ModelData_Transformation>();

        public void AddInstance(ModelData_SceneGraphElement theElement)
        {
            AddInstance(theElement, new ModelData_Transformation());
        }

        /// <summary>
        /// The instance is placed by the transformation, which is copied.
        /// </summary>
        public void AddInstance(ModelData_SceneGraphElement theElement, ModelData_Transformation theTransformation)
        {
            myInstances.Add(theElement);
            myTransformations.Add(theTransformation.Copy());
        }

        internal override void AddToBox(ModelData_Box theBox)
        {
            for (int i = 0; i < myInstances.Count; i++)
            {
                ModelData_Box anInstanceBox = new ModelData_Box();
                myInstances[i].AddToBox(anInstanceBox);
                anInstanceBox.Transform(myTransformations[i]);
                anInstanceBox.AddTranslated(theBox, new ModelData_Vector(0, 0, 0));
            }
        }
    }

    public class ModelData_Model : Base_PublicObject
    {
        internal readonly List<ModelData_SceneGraphElement> myRoots = new List<ModelData_SceneGraphElement>();

        public void AddRoot(ModelData_SceneGraphElement theElement)
        {
            myRoots.Add(theElement);
        }
    }

    public static class ModelAlgo_BoundingBox
    {
        /// <summary>
        /// Sets the box to the box of the model's geometry, in the model's own coordinates. An
        /// empty model gives a void box.
        /// </summary>
        public static void Compute(ModelData_Model theModel, ModelData_Box theBox)
        {
            theBox.Clear();
            foreach (ModelData_SceneGraphElement aRoot in theModel.myRoots)
            {
                aRoot.AddToBox(theBox);
            }
        }
    }
}
