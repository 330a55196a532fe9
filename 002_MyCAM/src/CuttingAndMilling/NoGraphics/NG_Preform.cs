/*
 * Plain data classes for preforms, profiles and references, free of drawing code and shaped for
 * JSON serialization; the JsonIgnore attribute leaves myAnchor out. An NG_Preform holds named
 * parameters, layers, anchor settings and a tool. When its type is Group, it also holds nested
 * preforms, which Clone copies recursively. Each class's static ScriptHelp returns
 * C_CompletionData entries that name its members with translated descriptions, in the form
 * UC_CodeEditor.ShowCompletionWindow takes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using MyCAM.Classes;
using MyCAM.CodeEditor;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Optimizers.Anchors;
using MyCAM.Tools;
using ElvoVan.Translations;

namespace MyCAM.CuttingAndMilling.NoGraphics
{
    public class NG_Preform
    {
        /// <summary>
        /// Parameterless constructor; the list properties start as empty lists, not null.
        /// </summary>
        public NG_Preform()
        {

        }
        public List<Parameter> ListOfParameters { get; set; } = new List<Parameter>();
        public List<NG_Layer> ListOfLayers { get; set; } = new List<NG_Layer>();
        public List<NG_Preform> ListOfPreforms { get; set; } = new List<NG_Preform>();
        public C_Preform.TypeOfPreform Type { get; set; } = new C_Preform.TypeOfPreform();
        public string? FileName { get; set; }
        public C_Anchor.TypeOfAnchor AnchorType { get; set; } = new C_Anchor.TypeOfAnchor();
        public double AnchorLength { get; set; } = 0;
        public double AnchorPosition { get; set; } = 0;
        public int Index { get; set; }
        public bool IsClockWise { get; set; } = false;
        public bool StopBefore { get; set; } = false;
        public bool StopAfter { get; set; } = false;
        public C_Drawing.OriginPoint OriginPoint { get; set; }
        public NG_Reference? YRef { get; set; }
        public NG_Reference? ZRef { get; set; }
        /// <summary>
        /// Left out of JSON, so a deserialized preform gets a fresh C_Anchor from the initializer.
        /// </summary>
        [JsonIgnore]
        public C_Anchor myAnchor { get; set; } = new C_Anchor();
        public C_CustomTool? myTool { get; set; }

        /// <summary>
        /// Returns the value of the first parameter with this name, or def when none matches:
        /// GetParameter("Depth", 5) returns 5 if no parameter is named Depth. With duplicate names,
        /// the later entries are never reached.
        /// </summary>
        public double GetParameter(string name, double def = 0)
        {
            if (ListOfParameters.Exists(x => x.Name == name))
                return ListOfParameters.First(x => x.Name == name).Value;

            return def;
        }

        /// <summary>
        /// Updates only a parameter that already exists; an unknown name is ignored, and no
        /// parameter is added.
        /// </summary>
        public void ChangeParameter(string name, double value)
        {
            if (ListOfParameters.Exists(x => x.Name == name))
                ListOfParameters.First(x => x.Name == name).Value = value;
        }


        public NG_Preform Clone()
        {
            // Index is set to -1 so the copy is not taken for the original's slot until the caller
            // assigns one. A preform without a tool, such as a group, gives a copy without one.
            // YRef and ZRef are not carried over and stay null on the copy.
            NG_Preform newPreform = new NG_Preform() { Type = Type, FileName = FileName, AnchorType = AnchorType, AnchorLength = AnchorLength, AnchorPosition = AnchorPosition, Index = -1, IsClockWise = IsClockWise, StopBefore = StopBefore, StopAfter = StopAfter, OriginPoint = OriginPoint, myTool = myTool?.Clone() };
            // Parameters and layers are rebuilt as new objects, so edits to the copy do not reach
            // the original; each copied parameter keeps only its name and value.
            foreach (var par in ListOfParameters)
                newPreform.ListOfParameters.Add(new Parameter(par.Name, par.Value, "-"));
            foreach (var l in ListOfLayers)
                newPreform.ListOfLayers.Add(new NG_Layer(l.Depth, l.Distance, l.Steps));
            // Nested preforms are copied only for groups, each through its own Clone. Deeper
            // groups are therefore copied all the way down, and every nested copy also gets Index
            // -1.
            if (Type == C_Preform.TypeOfPreform.Group)
                foreach (var p in ListOfPreforms)
                    newPreform.ListOfPreforms.Add(p.Clone());
            return newPreform;
        }

        /// <summary>
        /// Builds a fresh array on each call. Choosing an entry inserts its first text, so method
        /// entries insert their full signature text.
        /// </summary>
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> data = new List<C_CompletionData>
            {
               new C_CompletionData("Type", Languages.GetTranslation("Gets or sets the preform type")),
                new C_CompletionData("FileName", Languages.GetTranslation("Gets or sets the preform file name")),
                new C_CompletionData("AnchorType", Languages.GetTranslation("Gets or sets the anchor type")),
                new C_CompletionData("AnchorLength", Languages.GetTranslation("Gets or sets the anchor length")),
                new C_CompletionData("AnchorPosition", Languages.GetTranslation("Gets or sets the anchor position")),
                new C_CompletionData("Index", Languages.GetTranslation("Gets or sets the preform index")),
                new C_CompletionData("IsClockWise", Languages.GetTranslation("Gets or sets if the preform will be done clockwise or counterclockwise")),
                new C_CompletionData("StopBefore", Languages.GetTranslation("Gets or sets if the program will stop before doing the preform")),
                new C_CompletionData("StopAfter", Languages.GetTranslation("Gets or sets if the program will stop after doing the preform")),
                new C_CompletionData("OriginPoint", Languages.GetTranslation("Gets or sets the preform origin point")),
                new C_CompletionData("ListOfParameters", Languages.GetTranslation("Gets or sets the preform list of parameters")),
                new C_CompletionData("YRef", Languages.GetTranslation("Gets or sets the preform y reference")),
                new C_CompletionData("ZRef", Languages.GetTranslation("Gets or sets the preform z reference")),
                new C_CompletionData("myTool", Languages.GetTranslation("Gets or sets the preform tool")),
                new C_CompletionData("ListOfLayers", Languages.GetTranslation("Gets or sets the preform list of layers")),
                new C_CompletionData("ListOfPreforms", Languages.GetTranslation("Gets or sets the list of preform if the type is group")),
                new C_CompletionData("GetParameter(string name, double def = 0)", Languages.GetTranslation("Gets a preform parameter of the 'ListOfParameters' by his name")),
                new C_CompletionData("ChangeParameter(string name, double value)", Languages.GetTranslation("Gets a preform parameter value of the 'ListOfParameters' by his name")),
                new C_CompletionData("Clone()", Languages.GetTranslation("Gets a clone of the preform")),
            };

            return data.ToArray();

        }
    }

    /// <summary>
    /// Profile dimensions and flags with public setters; FileName has no initializer and stays null
    /// until set, while IsImported starts false.
    /// </summary>
    public class NG_Profile
    {
        public NG_Profile()
        {
        }

        public string FileName { get; set; }
        public bool IsImported { get; set; } = false;
        public double Width { get; set; }
        public double Height { get; set; }
        public double Length { get; set; }
        public double Thickness { get; set; }
        public double Angle { get; set; }
        public bool IsMirror { get; set; }

        /// <summary>
        /// Completion entries for profile members, built the same way as the preform list.
        /// </summary>
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> data = new List<C_CompletionData>
            {
                new C_CompletionData("FileName", Languages.GetTranslation("Gets the profile file name.")),
                 new C_CompletionData("IsImported", Languages.GetTranslation("-")),
                new C_CompletionData("Width", Languages.GetTranslation("Gets or sets the profile width")),
                new C_CompletionData("Height", Languages.GetTranslation("Gets or sets the profile height")),
                new C_CompletionData("Length", Languages.GetTranslation("Gets or sets the profile length")),
                new C_CompletionData("Thickness", Languages.GetTranslation("Gets or sets the profile thickness")),
                new C_CompletionData("Angle", Languages.GetTranslation("Gets or sets the profile angle")),
                new C_CompletionData("IsMirror", Languages.GetTranslation("Gets or sets if the profile is mirrored")),
                new C_CompletionData("SetLength(double length)", Languages.GetTranslation("Sets the profile length")),
            };

            return data.ToArray();

        }
    }

    /// <summary>
    /// Holds only a list of parameters, which starts empty.
    /// </summary>
    public class NG_Reference
    {
        public List<Parameter> ListOfSaveParameters { get; set; } = new List<Parameter> { };
    }
}
