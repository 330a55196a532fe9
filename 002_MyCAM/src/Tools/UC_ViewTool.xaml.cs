/*
 * Shows one tool in a 3D preview. Initialize creates a spindle under the scene root, mounts the
 * given tool and attaches the scene to the viewport. Refresh rebuilds the tool after its type
 * changes and uses the spindle made by Initialize, so Initialize must run first.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.Draw.Spindle;
using System.Windows;
using System.Windows.Controls;


namespace MyCAM.Tools
{
    public partial class UC_ViewTool : System.Windows.Controls.UserControl
    {
        private ModelPrs_SceneNode myRoot = new ModelPrs_SceneNode();
        private ModelPrs_Scene myScene = new ModelPrs_Scene();
        private C_Tool myTool { get; set; }
        private C_Spindle mySpindle { get; set; }

        public UC_ViewTool()
        {
            InitializeComponent();
        }

        public void Initialize(C_Tool Tool)
        {
            myTool = Tool;

            // The scene is cleared before the spindle is created, and InitScene then adds myRoot
            // to it again.
            myScene.Clear();
            mySpindle = C_Program.CreateSpindle(myRoot);
            mySpindle.IsToolShowing = true;
            mySpindle.ChangeTool(myTool);
            mySpindle.Visibility = true;
            // Places the spindle at its own current X, Y, Z and angle, so the newly mounted tool
            // is drawn there.
            mySpindle.Position(mySpindle.X, mySpindle.Y, mySpindle.Z, mySpindle.Angle);

            InitScene();
            InitViewport();
            // The view cube is laid out only when the control is resized, through this handler.
            SizeChanged += UC_ViewTool_SizeChanged;
            myScene.Update();
            myScene.Wait();
        }
        private void InitScene()
        {
            myRoot.SetDisplayMode(ModelPrs_DisplayMode.DisplayMode_Shading);
            myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.VisibilityMode_WholeItem);
            myScene.AddRoot(myRoot);
        }
        private void InitViewport()
        {
            Viewport.ViewCubeEnabled = true;
            Viewport.TrihedronEnabled = false;
            Viewport.GridPlaneEnabled = false;

            Viewport.BackgroundStyle = new ModelPrs_BackgroundStyle(new ModelData_Color(0x8C8C8C));
            ModelData_Color darkTextColor = new ModelData_Color(0x303030);

            ModelPrs_ViewCubeStyle viewCubeStyle = new ModelPrs_ViewCubeStyle();
            viewCubeStyle.SetTextColor(darkTextColor);
            viewCubeStyle.SetTrihedronTextColor(darkTextColor);
            viewCubeStyle.SetNormalColor(new ModelData_Color(0xF0F0F0));
            viewCubeStyle.SetHoveredColor(new ModelData_Color(0xDCDCDC));
            viewCubeStyle.SetPressedColor(new ModelData_Color(0xC8C8C8));
            Viewport.ViewCubeStyle = viewCubeStyle;

            Viewport.AttachToScene(myScene);

            Viewport.HighlightEnabled = true;

            Viewport.CameraPositionType = ModelPrs_CameraPositionType.CameraPositionType_Isometric;
            Viewport.CameraProjectionType = ModelPrs_CameraProjectionType.CameraProjectionType_Orthographic;
        }
        public void Refresh(C_Tool.TypeOfTool type)
        {
            // Only the tool geometry is rebuilt for the new type. The spindle is then positioned
            // and the scene updated, as in Initialize.
            mySpindle.SpindleTool.Refresh(type);
            mySpindle.Position(mySpindle.X, mySpindle.Y, mySpindle.Z, mySpindle.Angle);
            myScene.Update();
            myScene.Wait();
        }

        private void UC_ViewTool_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var move = 2;
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            // The cube is a square one fifth of the shorter side, but never smaller than 150. It
            // sits 2 from the right edge and 2 from y 0. For 1000 by 600, 600 / 5 = 120 is raised
            // to 150, giving the box (848, 2) to (998, 152).
            double size = Math.Max(Math.Min(width, height) / 5, 150);
            ModelData_Point2dd point1 = new ModelData_Point2dd(width - move - size, move);
            ModelData_Point2dd point2 = new ModelData_Point2dd(point1.X() + size, move + size);
            Viewport.ViewCubeGeometry = new ModelData_Box2d(point1, point2);
        }
    }
}
