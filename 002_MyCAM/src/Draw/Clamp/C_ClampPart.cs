/*
 * Wraps one clamp model as a solid scene node and tracks its placement as X and Y. Clone makes
 * another part over the same model under a given node. GetNode builds an extra, unattached node
 * translated to a chosen X.
 */
using cadex;

namespace MyCAM.Draw.Clamp
{
    public class C_ClampPart : C_Draw
    {
        // Properties
        public double X { get; set; } = 0.0;
        public double Y { get; set; } = 0.0;

        // Constructor
        public C_ClampPart(ModelData_Model aModel)
        {
            myModel = aModel;
        }

        public C_ClampPart(ModelData_Model aModel, ModelPrs_SceneNode aRoot)
        {
            myModel = aModel;

            myMasterRoot = aRoot;

            // myBox is filled only here, so Width relies on the two-argument constructor. The
            // one-argument constructor also creates no scene node.
            ModelAlgo_BoundingBox.Compute(myModel, myBox);

            // Create scene node for a C_Draw
            ModelPrs_SceneNodeFactory theFactory = new ModelPrs_SceneNodeFactory();
            this.myRoot = theFactory.CreateGraph(myModel, ModelData_RepresentationMask.ModelData_RM_Solid);
            myRoot.SetSelectionMode(ModelPrs_SelectionMode.ModelPrs_SM_Leaf);
            myMasterRoot.AddChildNode(myRoot);
        }

        // Public Properties
        public double Width
        {
            get { return myBox.XRange(); }
        }

        // Public Functions
        public void Move(double x, double y = 0.0)
        {
            // X is rounded to two decimals, so 12.3456 becomes 12.35, while Y is stored unrounded.
            X = System.Math.Round(x, 2);
            Y = y;
            if (X == 0)
            {
                X = 0.000001;  // Bounding box don't work as expected with values equal to 0
            }
            BaseMove(X, Y, 0);
        }

        public C_ClampPart Clone(ModelPrs_SceneNode Node, double x)
        {
            C_ClampPart theClampPart = new C_ClampPart(this.myModel, Node);
            theClampPart.Move(x);
            return theClampPart;
        }

        public ModelPrs_SceneNode GetNode(double x)
        {
            ModelPrs_SceneNodeFactory theFactory = new ModelPrs_SceneNodeFactory();
            ModelPrs_SceneNode theNode = theFactory.CreateGraph(myModel, ModelData_RepresentationMask.ModelData_RM_Solid);
            ModelData_Transformation theTransformation = theNode.Transformation();
            // Uses the given x with the part's current Y, not its stored X.
            theTransformation.SetTranslationPart(x, Y, 0.0);
            theNode.SetTransformation(theTransformation);

            return theNode;
        }
    }
}
