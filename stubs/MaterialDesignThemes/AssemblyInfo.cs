// Stand-in for MaterialDesignThemes: maps its XAML namespace to MaterialDesignThemes.Wpf, as used by
// 002_MyCAM/src/CuttingAndMilling/UC_Bar.xaml and Tools/W_Loader.xaml (xmlns:materialDesign).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
