/*
 * Tracks the cumulative scene selection by passing each change to a SelectionVisitor. Deselected
 * nodes are removed first, then newly selected ones are added along with the latest group and
 * edge. Because removal runs first, a node both deselected and selected in one change stays
 * selected.
 */
using System;
using System.Collections.Generic;

using cadex;

namespace MyCAM.Draw.Managers
{
    public class C_SelectionManager : ModelPrs_SelectionChangesObserver
    {
        private readonly Dictionary<ModelPrs_SceneNode, ModelData_SceneGraphElement> myUserData;
        private List<ModelPrs_SceneNode> _nodes = new List<ModelPrs_SceneNode>();
        private ModelPrs_SceneNode _group;
        private ModelData_Edge _edge;

        public C_SelectionManager(Dictionary<ModelPrs_SceneNode, ModelData_SceneGraphElement> theUserData)
        {
            myUserData = theUserData;
        }

        public bool IsSomethingSelected
        {
            get { return _nodes.Count > 0; }
        }

        public bool IsEdgeSelected
        {
            get { return _edge != null; }
        }

        public ModelPrs_SceneNode GetGroup()
        {
            return _group;
        }

        public List<ModelPrs_SceneNode> GetSelection()
        {
            // Returns the live list, so callers see later changes, and their edits alter the
            // manager's state.
            return _nodes;
        }

        public ModelData_Edge GetEdge()
        {
            return _edge;
        }

        public override void SelectionChangedByScene(ModelPrs_Selection theCurrent, ModelPrs_Selection theSelected, ModelPrs_Selection theDeselected)
        {
            if (theDeselected != null)
            {
                SelectionVisitor theVisitor = new SelectionVisitor(myUserData);
                theDeselected.Accept(theVisitor);

                foreach (ModelPrs_SceneNode item in theVisitor.GetNodes())
                {
                    _nodes.Remove(item);
                }
                // Any deselection clears the edge and the group, even when other nodes remain
                // selected.
                _edge = null;
                _group = null;
            }

            if (theSelected != null)
            {
                SelectionVisitor theVisitor = new SelectionVisitor(myUserData);
                theSelected.Accept(theVisitor);
                // Overwritten on every selection, so it becomes null when the visitor saw only
                // whole nodes.
                _group = theVisitor.GetGroup();
                foreach (ModelPrs_SceneNode item in theVisitor.GetNodes())
                {
                    if (!(_nodes.Contains(item)))
                    {
                        _nodes.Add(item);
                    }
                }
                // An edge is kept until a later selection brings another edge or a deselection
                // clears it.
                if (theVisitor.GetEdge() != null)
                {
                    _edge = theVisitor.GetEdge();
                }
            }
        }

        public override void SelectionChangedByManager(ModelPrs_Selection theCurrent, ModelPrs_Selection theSelected, ModelPrs_Selection theDeselected)
        {
            // Nothing to do
        }
    }
}
