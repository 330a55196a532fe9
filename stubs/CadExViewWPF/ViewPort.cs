// Stand-in for the CAD engine (namespace cadex): the WPF viewport, its manipulator and its styles.
// It keeps what it is given and draws nothing.
using System.Windows.Controls;

namespace cadex
{
    // Several spellings of one value share a number.
    public enum ModelPrs_CameraPositionType
    {
        Left = 0,
        CameraPositionType_Isometric = 1,
        MODELPRS_CPT_Axonometric = 1,
        ModelPrs_CameraPositionType_Axonometry = 1
    }

    public enum ModelPrs_CameraProjectionType
    {
        Parallel = 0,
        CameraProjectionType_Orthographic = 0,
        ModelPrs_CameraProjectionType_Orthographic = 0,
        MODELPRS_CPJT_Central = 1
    }

    public enum ModelPrs_MouseMode
    {
        Undefined,
        Selection
    }

    public enum ModelPrs_ManipulatorMode
    {
        Translate
    }

    public class ModelPrs_BackgroundStyle
    {
        public ModelPrs_BackgroundStyle(ModelData_Color theColor)
        {
        }
    }

    public class ModelPrs_ViewCubeStyle
    {
        public void SetNormalColor(ModelData_Color theColor) { }

        public void SetHoveredColor(ModelData_Color theColor) { }

        public void SetPressedColor(ModelData_Color theColor) { }

        public void SetTextColor(ModelData_Color theColor) { }

        public void SetTrihedronTextColor(ModelData_Color theColor) { }
    }

    /// <summary>
    /// Moves the node it is attached to with the mouse; there is no mouse here, so it does nothing.
    /// </summary>
    public class ModelPrs_Manipulator
    {
        public void SetMode(ModelPrs_ManipulatorMode theMode) { }

        public void AttachTo(ModelPrs_SceneNode theNode) { }

        public void Detach() { }
    }

    public class ModelPrsWPF_ViewPort : Control
    {
        public ModelPrs_BackgroundStyle BackgroundStyle { get; set; }

        public ModelPrs_CameraPositionType CameraPositionType { get; set; }

        public ModelPrs_CameraProjectionType CameraProjectionType { get; set; }

        public bool GridPlaneEnabled { get; set; }

        public bool HighlightEnabled { get; set; }

        public ModelPrs_Manipulator Manipulator { get; } = new ModelPrs_Manipulator();

        public ModelPrs_MouseMode MouseMode { get; set; }

        public bool TrihedronEnabled { get; set; }

        public bool ViewCubeEnabled { get; set; }

        public ModelData_Box2d ViewCubeGeometry { get; set; }

        public ModelPrs_ViewCubeStyle ViewCubeStyle { get; set; }

        public void AttachToScene(ModelPrs_Scene theScene)
        {
        }

        /// <summary>
        /// There is no camera to fit: nothing is drawn.
        /// </summary>
        public void FitAll()
        {
        }
    }
}
