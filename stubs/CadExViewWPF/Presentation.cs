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
    /// a visibility mode.
    /// </summary>
    public class ModelPrs_SceneNode : Base_PublicObject
    {
        internal readonly List<ModelPrs_SceneNode> myChildren = new List<ModelPrs_SceneNode>();
        private ModelPrs_SceneNode myParent;
        private ModelData_Transformation myTransformation = new ModelData_Transformation();
        private ModelPrs_VisibilityMode myVisibilityMode;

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

        public void SetDisplayMode(ModelPrs_DisplayMode theMode) { }

        public ModelPrs_VisibilityMode VisibilityMode() { return myVisibilityMode; }

        public void SetVisibilityMode(ModelPrs_VisibilityMode theMode) { myVisibilityMode = theMode; }

        public void SetSelectionMode(ModelPrs_SelectionMode theMode) { }
    }

    /// <summary>
    /// Nothing is drawn, so a node made here presents nothing.
    /// </summary>
    public class ModelPrs_SceneNodeFactory
    {
        public ModelPrs_SceneNode CreateNode(ModelData_SceneGraphElement theElement)
        {
            return new ModelPrs_SceneNode();
        }

        public ModelPrs_SceneNode CreateNode(ModelData_Representation theRepresentation)
        {
            return new ModelPrs_SceneNode();
        }

        public ModelPrs_SceneNode CreateGraph(ModelData_Model theModel, ModelData_RepresentationMask theMask)
        {
            return new ModelPrs_SceneNode();
        }
    }

    /// <summary>
    /// Picked nodes. Nothing is ever picked, so there is nothing to visit.
    /// </summary>
    public class ModelPrs_Selection
    {
        public void Accept(ModelPrs_SelectionVisitor theVisitor)
        {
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

    /// <summary>
    /// Nothing is ever picked, so no observer is notified.
    /// </summary>
    public class ModelPrs_SelectionManager
    {
        public void Register(ModelPrs_SelectionChangesObserver theObserver)
        {
        }
    }

    /// <summary>
    /// The scene shown in viewports. Nothing is drawn, so its roots are not kept, and Update and
    /// Wait have nothing to draw.
    /// </summary>
    public class ModelPrs_Scene : Base_PublicObject
    {
        private readonly ModelPrs_SelectionManager mySelectionManager = new ModelPrs_SelectionManager();

        public void AddRoot(ModelPrs_SceneNode theNode)
        {
        }

        public void Clear()
        {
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
