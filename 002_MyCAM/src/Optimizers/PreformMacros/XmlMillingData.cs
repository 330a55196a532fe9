/*
 * Holds a list of macros plus general profile data. The general values are nullable, so each one
 * can be absent instead of defaulting to zero or false.
 */
using MyCAM.Classes;
using System.Collections.Generic;

namespace MyCAM.Optimizers.PreformMacros;

public class XmlMillingData
{
    #region Public Properties
    public List<XmlMacro> ListOfMacros { get; set; } = [];
    #endregion

    #region Constructor
    public XmlMillingData()
    {
    }
    #endregion

    #region General Properties
    public string Code { get; set; }
    public string ProfileName { get; set; }
    public string ProfileFileName { get; set; } = null;
    public bool? IsImported { get; set; }
    public double? Height { get; set; }
    public double? Width { get; set; }
    public double? Length { get; set; }
    public double? Thickness { get; set; }
    public bool? IsMirror { get; set; }
    public double? Angle { get; set; }
    #endregion
}
