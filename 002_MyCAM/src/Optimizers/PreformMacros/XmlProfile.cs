/*
 * Pairs an XML file name, given at construction, with profile dimensions, import and mirror flags,
 * and one macro. The other properties keep their defaults until they are set.
 */
using MyCAM.Classes;

namespace MyCAM.Optimizers.PreformMacros;

public class XmlProfile
{
    #region Constructor
    public XmlProfile(string filename)
    {
        XmlFileName = filename;
    }
    #endregion

    public string XmlFileName { get; set; }
    public string ProfileFileName { get; set; }
    public bool IsImported { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public double Length { get; set; }
    public double Thickness { get; set; }
    public bool IsMirror { get; set; }
    public double Angle { get; set; }
    public XmlMacro Macro { get; set; }
}
