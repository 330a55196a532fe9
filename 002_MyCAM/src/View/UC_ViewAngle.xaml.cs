/*
 * Shows a set of scene nodes together with a preform as a wireframe 3D view, turned about the X
 * axis by an angle given in degrees. Initialize groups the nodes under a new root with the preform
 * last, rotates the root, adds it to the scene, and sets up the viewport and resize handling.
 * UpdateView swaps only the preform node and reapplies the angle, and ClearView empties the scene.
 * Each change ends with Update, then Wait, on the scene.
 */
using cadex;
using MyCAM.Draw.Preforms;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MyCAM.View
{
    /// <summary>
    /// Logique d'interaction pour UC_ViewAngle.xaml
    /// </summary>
    public partial class UC_ViewAngle : UserControl
    {
        /// <summary>
        /// The node that carries the rotation; Initialize replaces it with a new root.
        /// </summary>
        ModelPrs_SceneNode myRoot = new ModelPrs_SceneNode();
        /// <summary>
        /// Kept so UpdateView can detach the previous preform before attaching the new one.
        /// </summary>
        ModelPrs_SceneNode myPreformNode;
        ModelPrs_Scene myScene = new ModelPrs_Scene();

        public UC_ViewAngle()
        {
            InitializeComponent();
        }

        public void Initialize(List<ModelPrs_SceneNode> ListOfNodes, double Angle, C_Preform Preform)
        {
            myScene.Clear();
            ModelPrs_SceneNode newNode = new ModelPrs_SceneNode();
            foreach (var item in ListOfNodes) newNode.AddChildNode(item);
            myPreformNode = Preform.GetNode();
            newNode.AddChildNode(myPreformNode);
            myRoot = newNode;

            // The rotation is set on the root before InitScene attaches the root to the scene.
            BaseRotate(MyCAM.Draw.C_Draw.Axis.X, Angle);

            InitScene();
            InitViewport();

            // The view cube is placed again on each resize of the control.
            SizeChanged += UC_ViewAngle_SizeChanged;
            myScene.Update();
            myScene.Wait();
        }
        void InitScene()
        {
            myRoot.SetDisplayMode(ModelPrs_DisplayMode.ModelPrs_DisplayMode_Wireframe);
            myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_VisibilityMode_ViewPort);
            myScene.AddRoot(myRoot);
        }
        void InitViewport()
        {

            Viewport.ViewCubeEnabled = true;
            Viewport.TrihedronEnabled = false;
            Viewport.GridPlaneEnabled = false;
            Viewport.BackgroundStyle = new ModelPrs_BackgroundStyle(new ModelData_Color(0x8C8C8C));

            ModelData_Color Color_3D = new ModelData_Color(0x303030);

            ModelPrs_ViewCubeStyle viewCubeStyle = new ModelPrs_ViewCubeStyle();
            viewCubeStyle.SetTextColor(Color_3D);
            viewCubeStyle.SetTrihedronTextColor(Color_3D);
            viewCubeStyle.SetNormalColor(new ModelData_Color(0xF0F0F0));
            viewCubeStyle.SetHoveredColor(new ModelData_Color(0xDCDCDC));
            viewCubeStyle.SetPressedColor(new ModelData_Color(0xC8C8C8));

            Viewport.ViewCubeStyle = viewCubeStyle;
            Viewport.AttachToScene(myScene);
            Viewport.HighlightEnabled = true;
            Viewport.CameraPositionType = ModelPrs_CameraPositionType.ModelPrs_CameraPositionType_Axonometry;
            Viewport.CameraProjectionType = ModelPrs_CameraProjectionType.ModelPrs_CameraProjectionType_Orthographic;
        }
        void UC_ViewAngle_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            int offset = 2;
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            // The cube side is a fifth of the smaller dimension but at least 150, placed 2 units
            // in from the right edge and from y = 0. Example: 1000 by 900 gives 180, so the box
            // runs from (818, 2) to (998, 182); 600 by 400 gives 80, which is raised to 150.
            double cubeSide = Math.Max(Math.Min(width, height) / 5.0, 150);
            ModelData_Point2dd min = new ModelData_Point2dd(width - offset - cubeSide, offset);
            ModelData_Point2dd max = new ModelData_Point2dd(min.X() + cubeSide, offset + cubeSide);
            Viewport.ViewCubeGeometry = new ModelData_Box2d(min, max);
        }
        public void UpdateView(double Angle, C_Preform Preform)
        {
            try
            {
                // A null Preform leaves the view unchanged, and any exception is discarded so the
                // method returns normally.
                if (Preform != null)
                {
                    if (myPreformNode != null) myRoot.RemoveChildNode(myPreformNode);
                    myPreformNode = Preform.GetNode();
                    myRoot.AddChildNode(myPreformNode);

                    BaseRotate(MyCAM.Draw.C_Draw.Axis.X, Angle);

                    // The root goes back into the scene, which ClearView may have emptied.
                    myScene.Clear();
                    InitScene();
                    myScene.Update();
                    myScene.Wait();
                }
            }
            catch { }
        }
        public void ClearView()
        {
            myScene.Clear();
            myScene.Update();
            myScene.Wait();
        }
        public void BaseRotate(MyCAM.Draw.C_Draw.Axis Axi, double Angle)
        {
            double rot_angle = MyCAM.Classes.C_Calculate.DegreesToRadians(Angle);

            ModelData_Transformation roottransformation = myRoot.Transformation();

            switch (Axi)
            {
                case MyCAM.Draw.C_Draw.Axis.X: roottransformation.SetRotation(ModelData_Axis1Placement.OX(), rot_angle); break;
                case MyCAM.Draw.C_Draw.Axis.Y: roottransformation.SetRotation(ModelData_Axis1Placement.OY(), rot_angle); break;
                case MyCAM.Draw.C_Draw.Axis.Z: roottransformation.SetRotation(ModelData_Axis1Placement.OZ(), rot_angle); break;
            }
            // The nine values receive the 3x3 rotation part of the rotated transformation, named
            // by row and column.
            double c11 = 0, c12= 0, c13= 0,
            c21= 0, c22= 0, c23= 0,
            c31= 0, c32= 0, c33=0;
            roottransformation.RotationPart(ref c11, ref c12, ref c13, ref c21, ref c22, ref c23, ref c31, ref c32, ref c33);

            // The rotation part is written into a transformation read again from the root, and the
            // result is assigned back with SetTransformation.
            ModelData_Transformation newtransformation = myRoot.Transformation();
            newtransformation.SetRotationPart(c11,c12,c13,c21,c22,c23,c31,c32,c33);
            myRoot.SetTransformation(newtransformation);
        }
    }
}
