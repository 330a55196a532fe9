/*
 * Describes a preform macro: its parameters, its milling layers and tool, and for the Group type
 * its child macros. Change sends edits of Y and Z to parameters chosen by the Angle parameter.
 * GetParameter and GetLayers hand out values and fresh layer copies. Clone builds a deep copy,
 * recursing through the children of a group.
 */
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.Tools;
using System.Collections.Generic;
using System.Linq;
using static MyCAM.Draw.Preforms.C_Preform;

namespace MyCAM.Optimizers.PreformMacros;

public class XmlMacro
{
    public List<Parameter> ListOfParameters { get; set; } = [];
    public List<C_Layer> ListOfLayers { get; set; } = [];
    public List<XmlMacro> ListOfXmlMacros { get; set; } = [];

    /// <summary>
    /// Parameters are copied into new objects, so the caller's list is not shared.
    /// </summary>
    public XmlMacro(string id, string name, TypeOfPreform type, string filename, List<Parameter> listofparameter)
    {
        Id = id;
        Name = name;
        Type = type;
        FileName = filename;

        foreach (Parameter parameter in listofparameter)
            ListOfParameters.Add(new(parameter.Name, parameter.Value, "-"));
    }

    /// <summary>
    /// Id is not set here and stays null.
    /// </summary>
    public XmlMacro(string name, TypeOfPreform type, string filename, List<Parameter> listofparameter)
    {
        Name = name;
        Type = type;
        FileName = filename;

        foreach (Parameter parameter in listofparameter)
            ListOfParameters.Add(new(parameter.Name, parameter.Value, "-"));
    }

    public string Id { get; set; }
    public string Name { get; set; }
    public TypeOfPreform Type { get; set; }
    public string FileName { get; set; }
    public C_CustomTool Tool { get; set; }

    /// <summary>
    /// With Angle 0, Change("Y", 5) sets Y to -5, while with Angle 90 or -90 it sets Z to 5. Any
    /// other angle, such as 45, changes neither parameter. First throws when there is no Angle
    /// parameter.
    /// </summary>
    public void Change(string Name, double Value)
    {
        if (Name == "Y")
        {
            double angle = ListOfParameters.First(x => x.Name == "Angle").Value;
            if (angle == 0)
                ChangeParameter("Y", -Value);
            if ((angle == 90) | (angle == -90))
                ChangeParameter("Z", Value);
        }
        else if (Name == "Z")
        {
            double angle = ListOfParameters.First(x => x.Name == "Angle").Value;
            if (angle == 0)
                ChangeParameter("Z", Value);
            if ((angle == 90) | (angle == -90))
                ChangeParameter("Y", -Value);
        }
        else
            ChangeParameter(Name, Value);
    }

    /// <summary>
    /// An unknown name is ignored without error.
    /// </summary>
    private void ChangeParameter(string Name, double Value)
    {
        if (ListOfParameters.Exists(x => x.Name == Name))
            ListOfParameters.First(x => x.Name == Name).Value = Value;
    }

    /// <summary>
    /// A missing parameter returns 0, which looks the same as a stored 0.
    /// </summary>
    public double GetParameter(string name)
    {
        if (ListOfParameters.Exists(x => x.Name == name))
            return ListOfParameters.First(x => x.Name == name).Value;
        return 0;
    }

    public List<C_Layer> GetLayers()
    {
        List<C_Layer> list = [];
        foreach (C_Layer layer in ListOfLayers)
            list.Add(new(layer.Depth, layer.Distance, layer.Steps));
        return list;
    }

    /// <summary>
    /// A group copies its children recursively and skips layers and tool. Every other type copies
    /// its layers and calls Tool.Clone, so Tool must be set for those.
    /// </summary>
    public XmlMacro Clone()
    {
        XmlMacro clone = new(Id, Name, Type, FileName, ListOfParameters);

        if (Type == TypeOfPreform.Group)
        {
            foreach (XmlMacro O in ListOfXmlMacros)
            {
                clone.ListOfXmlMacros.Add(O.Clone());
            }
        }
        else
        {
            foreach (C_Layer layer in ListOfLayers)
                clone.ListOfLayers.Add(new(layer.Depth, layer.Distance, layer.Steps));
            clone.Tool = Tool.Clone();
        }

        return clone;
    }
}
