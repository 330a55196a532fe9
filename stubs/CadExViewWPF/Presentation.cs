// Stand-in for the CAD engine (namespace cadex): the scene, its nodes, the factory that makes nodes
// of models, and selection. Nothing is drawn, so nothing is ever picked.
using System;
using System.Collections.Generic;

namespace cadex
{
    // Several spellings of one value share a number.
    public enum ModelPrs_VisibilityMode
    {
        ModelPrs_VM_NORMAL = 0,
        ModelPrs_ATT_Visible = 0,
        Visible = 0,
        MODELPRS_VM_Visible = 0,
        VisibilityMode_WholeItem = 0,
        ModelPrs_VisibilityMode_ViewPort = 0,
        ModelPrs_VM_Node = 0,
        ModelPrs_VM_INVISIBLE = 1,
        ModelPrs_ATT_Hide = 1,
        ModelPrs_VM_SubTree = 1,
        ModelPrs_VM_GHOST = 2,
        ModelPrs_ATT_TransparentlyVisible = 2
    }

    public enum ModelPrs_DisplayMode
    {
        DisplayMode_Shading = 0,
        ShadedWithBoundaries = 1,
        MODELPRS_DM_Wireframe = 2,
        ModelPrs_DisplayMode_Wireframe = 2
    }

    public enum ModelPrs_SelectionMode
    {
        ModelPrs_SM_NONE = 0,
        ModelPrs_SM_Global = 1,
        ModelPrs_SM_COMPLETE = 2,
        ModelPrs_SM_Leaf = 3
    }

    [Flags]
    public enum ModelData_RepresentationMask
    {
        ModelData_RM_BREP = 1,
        ModelData_RM_BRep = 1,
        ModelData_RM_Solid = 2
    }

    /// <summary>
    /// A node of a scene: children, a parent, a transformation (kept and given back as copies) and
    /// display, visibility and selection modes.
    /// </summary>
    public class ModelPrs_SceneNode : Base_PublicObject
    {
        internal readonly Base_PublicObject myObject;
        internal readonly List<ModelPrs_SceneNode> myChildren = new List<ModelPrs_SceneNode>();
        private ModelPrs_SceneNode myParent;
        private ModelData_Transformation myTransformation = new ModelData_Transformation();
        internal ModelPrs_DisplayMode myDisplayMode;
        private ModelPrs_VisibilityMode myVisibilityMode;
        internal ModelPrs_SelectionMode mySelectionMode;

        public ModelPrs_SceneNode()
        {
        }

        /// <summary>
        /// A node presenting a scene-graph element or a representation.
        /// </summary>
        internal ModelPrs_SceneNode(Base_PublicObject theObject)
        {
            myObject = theObject;
        }

        public void AddChildNode(ModelPrs_SceneNode theNode)
        {
            myChildren.Add(theNode);
            theNode.myParent = this;
        }

        public void RemoveChildNode(ModelPrs_SceneNode theNode)
        {
            if (myChildren.Remove(theNode))
            {
                theNode.myParent = null;
            }
        }

        public void RemoveChildrenNodes()
        {
            foreach (ModelPrs_SceneNode aChild in myChildren)
            {
                aChild.myParent = null;
            }
            myChildren.Clear();
        }

        public ModelPrs_SceneNode Parent() { return myParent; }

        public ModelData_Transformation Transformation() { return myTransformation.Copy(); }

        public void SetTransformation(ModelData_Transformation theTransformation)
        {
            myTransformation = theTransformation.Copy();
        }

        public void SetDisplayMode(ModelPrs_DisplayMode theMode) { myDisplayMode = theMode; }

        public ModelPrs_VisibilityMode VisibilityMode() { return myVisibilityMode; }

        public void SetVisibilityMode(ModelPrs_VisibilityMode theMode) { myVisibilityMode = theMode; }

        public void SetSelectionMode(ModelPrs_SelectionMode theMode) { mySelectionMode = theMode; }
    }

    public class ModelPrs_SceneNodeFactory
    {
        public ModelPrs_SceneNode CreateNode(ModelData_SceneGraphElement theElement)
        {
            return new ModelPrs_SceneNode(theElement);
        }

        public ModelPrs_SceneNode CreateNode(ModelData_Representation theRepresentation)
        {
            return new ModelPrs_SceneNode(theRepresentation);
        }

        /// <summary>
        /// A node for the model with a node per root under it: an assembly's node holds a node per
        /// instance, and a part's node holds a node for its B-rep when the mask asks for it.
        /// </summary>
        public ModelPrs_SceneNode CreateGraph(ModelData_Model theModel, ModelData_RepresentationMask theMask)
        {
            ModelPrs_SceneNode aNode = new ModelPrs_SceneNode(theModel);
            foreach (ModelData_SceneGraphElement aRoot in theModel.myRoots)
            {
                aNode.AddChildNode(CreateGraph(aRoot, theMask));
            }
            return aNode;
        }

        private ModelPrs_SceneNode CreateGraph(ModelData_SceneGraphElement theElement, ModelData_RepresentationMask theMask)
        {
            ModelPrs_SceneNode aNode = CreateNode(theElement);
            if (theElement is ModelData_Assembly anAssembly)
            {
                foreach (ModelData_SceneGraphElement anInstance in anAssembly.myInstances)
                {
                    aNode.AddChildNode(CreateGraph(anInstance, theMask));
                }
            }
            else if (theElement is ModelData_Part aPart && aPart.BRepRepresentation() != null
                     && (theMask & (ModelData_RepresentationMask.ModelData_RM_BRep | ModelData_RepresentationMask.ModelData_RM_Solid)) != 0)
            {
                aNode.AddChildNode(CreateNode(aPart.BRepRepresentation()));
            }
            return aNode;
        }
    }

    /// <summary>
    /// Picked nodes, each with the shapes picked in it (none when the whole node was picked).
    /// </summary>
    public class ModelPrs_Selection
    {
        private readonly List<KeyValuePair<ModelPrs_SceneNode, ModelData_ShapeList>> myItems = new List<KeyValuePair<ModelPrs_SceneNode, ModelData_ShapeList>>();

        public void Accept(ModelPrs_SelectionVisitor theVisitor)
        {
            foreach (KeyValuePair<ModelPrs_SceneNode, ModelData_ShapeList> anItem in myItems)
            {
                if (anItem.Value == null)
                {
                    theVisitor.Visit(anItem.Key);
                }
                else
                {
                    theVisitor.Visit(anItem.Key, anItem.Value);
                }
            }
        }
    }

    public class ModelPrs_SelectionVisitor
    {
        public virtual void Visit(ModelPrs_SceneNode theNode)
        {
        }

        public virtual void Visit(ModelPrs_SceneNode theNode, ModelData_ShapeList theShapes)
        {
        }
    }

    public class ModelPrs_SelectionChangesObserver
    {
        public virtual void SelectionChangedByScene(ModelPrs_Selection theCurrent, ModelPrs_Selection theSelected, ModelPrs_Selection theDeselected)
        {
        }

        public virtual void SelectionChangedByManager(ModelPrs_Selection theCurrent, ModelPrs_Selection theSelected, ModelPrs_Selection theDeselected)
        {
        }
    }

    public class ModelPrs_SelectionManager
    {
        internal readonly List<ModelPrs_SelectionChangesObserver> myObservers = new List<ModelPrs_SelectionChangesObserver>();

        public void Register(ModelPrs_SelectionChangesObserver theObserver)
        {
            myObservers.Add(theObserver);
        }
    }

    /// <summary>
    /// The roots shown in viewports. Update and Wait have nothing to draw.
    /// </summary>
    public class ModelPrs_Scene : Base_PublicObject
    {
        internal readonly List<ModelPrs_SceneNode> myRoots = new List<ModelPrs_SceneNode>();
        private readonly ModelPrs_SelectionManager mySelectionManager = new ModelPrs_SelectionManager();

        public void AddRoot(ModelPrs_SceneNode theNode)
        {
            myRoots.Add(theNode);
        }

        public void Clear()
        {
            myRoots.Clear();
        }

        public ModelPrs_SelectionManager SelectionManager() { return mySelectionManager; }

        public void Update()
        {
        }

        public void Wait()
        {
        }
    }
}
