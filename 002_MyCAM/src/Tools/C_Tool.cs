/*
 * Describes a machine tool: its identity, its loader slot (-1 when absent), its cutting settings
 * and a list of named numeric parameters whose set depends on the tool type. Create reshapes a
 * parameter list for a type through Add and Remove, and keeps the values of names that survive.
 * GetParameter and ChangeParameter read and write entries by exact name. Properties marked
 * JsonIgnore are derived and left out of JSON.
 */
using MyCAM.Classes;
using ElvoVan.Translations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace MyCAM.Tools
{
    public class C_Tool
    {
        /// <summary>
        /// GetType converts the member names back from strings, and None is also its fallback.
        /// </summary>
        public enum TypeOfTool
        {
            None = 0,
            Milling = 1,
            Drilling = 2,
            MillingDisk = 3,
        }

        /// <summary>
        /// Id d'identification de l'outil
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Id du loader dans la machine pour avoir l'outil en direct
        /// </summary>
        public int LoaderId { get; set; } = -1;


        public string Name { get; set; }
        public TypeOfTool Type { get; set; } = TypeOfTool.None;
        public double RPM { get; set; }
        public double CutSpeed { get; set; }
        public double InsertSpeed { get; set; }
        public bool IsClockWise { get; set; }

        public bool AirSwitch { get; set; } = false;
        public double AirPercentage { get; set; } = 0;
        public bool OilSwitch { get; set; } = false;
        public double OilPercentage { get; set; } = 0;

        /// <summary>
        /// Liste de tout les paramètres d'outil
        /// </summary>
        public List<Parameter> ListOfParameters { get; set; } = new();

        /// <summary>
        /// Retourne si l'outil est dans le magasin d'outil
        /// </summary>
        [JsonIgnore] public bool IsInLoader => LoaderId != -1;

        /// <summary>
        /// Translated label for Type; a value outside the four named members, such as one cast from
        /// an unlisted int, falls through to the None label.
        /// </summary>
        [JsonIgnore] public string sType
        {
            get
            {
                switch (Type)
                {
                    case TypeOfTool.None: return Languages.GetTranslation("None");
                    case TypeOfTool.Milling: return Languages.GetTranslation("Milling");
                    case TypeOfTool.Drilling: return Languages.GetTranslation("Drilling");
                    case TypeOfTool.MillingDisk: return Languages.GetTranslation("Milling disk");
                }
                return Languages.GetTranslation("None");
            }
        }

        //Constructeurs
        public C_Tool() { }

        /// <summary>
        /// Constructeur d'outil vide avec le loader id
        /// </summary>
        /// <param name="loaderid"></param>
        public C_Tool(int loaderid)
        {
            // Placeholder for an empty loader slot: Id stays 0, Type stays None and the parameter
            // list stays empty.
            Name = "-";
            LoaderId = loaderid;
        }

        /// <summary>
        /// Constructeur d'un outil
        /// </summary>
        /// <param name="defparameters">Si true, ajoute les paramètres par défaut (Fraisage et rotation)</param>
        public C_Tool(bool defparameters = false)
        {
            // new C_Tool() picks the parameterless constructor, not this one, so the defaults are
            // only built when true is passed explicitly.
            if (defparameters)
            {
                Type = TypeOfTool.Milling;
                // Create fills the empty list with the four milling entries at value 0. The
                // ChangeParameter calls below only work because those names now exist, since
                // unknown names are ignored.
                ListOfParameters = Create(Type, new List<Parameter>());
                ChangeParameter("ToolHolder", 69);
                ChangeParameter("Diameter", 8);
                ChangeParameter("Length", 70);
                ChangeParameter("CutLength", 25);
            }
        }

        public C_Tool(string name, TypeOfTool type,
                    double rpm, double cutspeed, double insertspeed,
                    bool isclockwise, bool airswitch, double airpercentage,
                    bool oilswitch, double oilpercentage, List<Parameter> listofparameters)
        {
            Id = C_Tools.GetIndex() + 1;
            Name = name;
            Type = type;
            RPM = rpm;
            CutSpeed = cutspeed;
            InsertSpeed = insertspeed;
            IsClockWise = isclockwise;

            AirSwitch = airswitch;
            AirPercentage = airpercentage;

            OilSwitch = oilswitch;
            OilPercentage = oilpercentage;

            // The caller's list is kept by reference, not copied, so later edits to it also change
            // this tool.
            ListOfParameters = listofparameters;
        }


        /// <summary>
        /// Retourne la valeur d'un paramètre
        /// </summary>
        /// <param name="name"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public double GetParameter(string name, double def = 0)
        {
            // Lookup is by exact, case-sensitive name, and the first match wins. Example: on a
            // drilling tool, GetParameter("CutLength", 5) returns 5, since Create removed that
            // entry.
            if (ListOfParameters.Exists(x => x.Name == name)) return ListOfParameters.First(x => x.Name == name).Value;
            else return def;
        }
        /// <summary>
        /// Modifie la valeur d'un paramètre
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void ChangeParameter(string name, double value)
        {
            // A name that is not in the list is ignored; no entry is added.
            if (ListOfParameters.Exists(x => x.Name == name)) ListOfParameters.First(x => x.Name == name).Value = value;
        }
        /// <summary>
        /// Supprime de la liste de l'outil son ID
        /// </summary>
        public void RemoveFromLoader()
        {
            // IsInLoader turns false; Id and settings stay as they are.
            LoaderId = -1;
        }

        //Statics
        /// <summary>
        /// Converti une chaine de caractère en type d'outil
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static C_Tool.TypeOfTool GetType(string type)
        {
            // Matches the enum member names exactly, so the key "Milling disk" that sType
            // translates, or any other spelling, maps to None.
            switch (type)
            {
                case "Milling": return C_Tool.TypeOfTool.Milling;
                case "Drilling": return C_Tool.TypeOfTool.Drilling;
                case "MillingDisk": return C_Tool.TypeOfTool.MillingDisk;
                default: return C_Tool.TypeOfTool.None;
            }

        }
        /// <summary>
        /// Permet d'ajouter des paramètres dans la liste, en fonction du type d'outil sélectionné
        /// </summary>
        /// <param name="type"></param>
        /// <param name="list"></param>
        public static List<Parameter> Create(TypeOfTool type, List<Parameter> list)
        {
            // Changes the given list in place and returns that same list. Switching a Milling list
            // to Drilling keeps ToolHolder, Diameter and Length with their values and drops
            // CutLength; None leaves the list as it is.
            switch (type)
            {
                case C_Tool.TypeOfTool.None: break;
                case C_Tool.TypeOfTool.Milling:
                    Add(list, "ToolHolder", Languages.GetTranslation("Tool holder"));
                    Add(list, "Diameter", Languages.GetTranslation("Diameter"));
                    Add(list, "Length", Languages.GetTranslation("Length"));
                    Add(list, "CutLength", Languages.GetTranslation("Cut length"));
                    Remove(list, "CutDiameter");
                    break;
                case C_Tool.TypeOfTool.Drilling:
                    Add(list, "ToolHolder", Languages.GetTranslation("Tool holder"));
                    Add(list, "Diameter", Languages.GetTranslation("Diameter"));
                    Add(list, "Length", Languages.GetTranslation("Length"));
                    Remove(list, "CutLength");
                    Remove(list, "CutDiameter");
                    break;
                case C_Tool.TypeOfTool.MillingDisk:
                    Add(list, "ToolHolder", Languages.GetTranslation("Tool holder"));
                    Add(list, "Diameter", Languages.GetTranslation("Diameter"));
                    Add(list, "Length", Languages.GetTranslation("Length"));
                    Add(list, "CutDiameter", Languages.GetTranslation("Cut diameter"));
                    Add(list, "CutLength", Languages.GetTranslation("Cut length"));
                    break;
            }
            return list;
        }
        /// <summary>
        /// Only the first entry with that name is removed.
        /// </summary>
        private static void Remove(List<Parameter> List, string name)
        {
            if (List.Exists(x => x.Name == name))
            {
                var param = List.First(x => x.Name == name);
                List.Remove(param);
            }
        }
        /// <summary>
        /// A name already present is replaced by a new Parameter that keeps its value, takes the
        /// new display name and moves to the end. Since each Add appends, the final order follows
        /// the Add calls: [Diameter, ToolHolder] becomes ToolHolder, Diameter, Length, CutLength
        /// for Milling.
        /// </summary>
        private static void Add(List<Parameter> List, string name, string displayname)
        {
            if (!List.Exists(x => x.Name == name))
            {
                List.Add(new Parameter(name, 0, displayname));
            }
            else
            {
                var param = List.First(x => x.Name == name);
                List.Remove(param);
                List.Add(new Parameter(param.Name, param.Value, displayname));
            }
        }

    }
}
