/*
 * Collects what a cadex selection holds: the parent of each visited node, the last edge found
 * among picked shapes, and, for shape picks, the grandparent node as the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using cadex;

namespace MyCAM.Draw.Managers
{
    public class SelectionVisitor : ModelPrs_SelectionVisitor
    {
        private readonly Dictionary<ModelPrs_SceneNode, ModelData_SceneGraphElement> myUserData;
        private ModelPrs_SceneNode _group;
        private ModelData_Edge _edge;
        private List<ModelPrs_SceneNode> _nodes = new List<ModelPrs_SceneNode>();

        public SelectionVisitor(Dictionary<ModelPrs_SceneNode, ModelData_SceneGraphElement> theUserData)
        {
            myUserData = theUserData;
        }

        public ModelPrs_SceneNode GetGroup()
        {
            return _group;
        }

        public List<ModelPrs_SceneNode> GetNodes()
        {
            return _nodes;
        }

        public ModelData_Edge GetEdge()
        {
            return _edge;
        }

        public override void Visit(ModelPrs_SceneNode theNode)
        {
            // The parent is stored, not the visited node, so two picks under one parent add it
            // twice; C_SelectionManager skips such duplicates.
            _nodes.Add(theNode.Parent());
        }

        public override void Visit(ModelPrs_SceneNode theNode, ModelData_ShapeList theShapes)
        {
            for (uint i = 0; i < theShapes.Size(); i++)
            {
                // Later edges overwrite earlier ones, so only the last edge in the list is kept.
                if (theShapes.Element(i).Type() == ModelData_ShapeType.ModelData_ST_Edge)
                {
                    _edge = ModelData_Edge.Cast(theShapes.Element(i));
                }
            }

            _nodes.Add(theNode.Parent());
            _group = theNode.Parent().Parent();
        }
    }
}
