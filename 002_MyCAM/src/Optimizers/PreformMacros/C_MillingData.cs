/*
 * Reads a milling-data file that lists profiles and, under them, macros referred to by Id, and
 * turns it into XmlMillingData entries built from the C_Macros library. Each referenced macro is
 * cloned from the library and given any X, Y, Z, Diameter, Height or Width override found on its
 * element. The first macro that matches also fills in any profile setting the file leaves out.
 * GetProject then picks an entry by Code and builds its profile and macros in a view through
 * C_Macros.GetMacro. C_Macros must have loaded its library before Open runs, because every lookup
 * goes through that list.
 */
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace MyCAM.Optimizers.PreformMacros
{
    public class C_MillingData
    {
        /// <summary>
        /// Holds the entries of the last file opened. Open clears it first, so only one file's data
        /// is kept.
        /// </summary>
        public static List<XmlMillingData> ListOfXmlMillingDatas { get; set; } = [];

        /// <summary>
        /// Runs on a task as async void, so the caller cannot wait for it. A failure is posted as
        /// ErrorOpening, and the list keeps the entries completed before the failure.
        /// </summary>
        public static async void Open(string filename)
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    ListOfXmlMillingDatas.Clear();
                    // The using declaration also closes the reader when reading throws.
                    using XmlTextReader reader = new(filename);
                    reader.XmlResolver = null;
                    // Macros read before the first Profile start go into this placeholder, which
                    // the next Profile start replaces without ever adding it to the list.
                    XmlMillingData xmlMillingData = new();
                    // Only the first macro matched under a profile may fill that profile's unset
                    // settings. The flag is reset at each Profile start.
                    bool acceptData = true;
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    // A new entry starts at each Profile start tag and is added to
                                    // the list at the Profile end tag. An empty-element tag such
                                    // as <Profile .../> produces no EndElement node, so an entry
                                    // written that way is not added.
                                    case "Profile":
                                        xmlMillingData = new();
                                        acceptData = true;
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "FileName": xmlMillingData.ProfileFileName = reader.Value; break;
                                                case "Code": xmlMillingData.Code = reader.Value; break;
                                                case "IsImported": xmlMillingData.IsImported = Convert.ToBoolean(reader.Value); break;
                                                case "Height": xmlMillingData.Height = Convert.ToDouble(reader.Value); break;
                                                case "Width": xmlMillingData.Width = Convert.ToDouble(reader.Value); break;
                                                case "Length": xmlMillingData.Length = Convert.ToDouble(reader.Value); break;
                                                case "Thickness": xmlMillingData.Thickness = Convert.ToDouble(reader.Value); break;
                                                case "IsMirror": xmlMillingData.IsMirror = Convert.ToBoolean(reader.Value); break;
                                                case "Angle": xmlMillingData.Angle = Convert.ToDouble(reader.Value); break;
                                            }
                                        }
                                        break;
                                    case "Macro":
                                        string id = "";
                                        // -9999 marks an attribute that was not given, and only
                                        // values different from it are applied to the cloned
                                        // macro. Example: <Macro Id="A" X="10"/> changes only X to
                                        // 10 and keeps the library's Y, Z, Diameter, Height and
                                        // Width.
                                        double X = -9999, Y = -9999, Z = -9999, Diameter = -9999, Height = -9999, Width = -9999;
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Id": id = reader.Value; break;
                                                case "X": X = Convert.ToDouble(reader.Value); break;
                                                case "Y": Y = Convert.ToDouble(reader.Value); break;
                                                case "Z": Z = Convert.ToDouble(reader.Value); break;
                                                case "Diameter": Diameter = Convert.ToDouble(reader.Value); break;
                                                case "Height": Height = Convert.ToDouble(reader.Value); break;
                                                case "Width": Width = Convert.ToDouble(reader.Value); break;
                                            }
                                        }
                                        // A Macro element without an Id is skipped and nothing is
                                        // reported.
                                        if (xmlMillingData != null && id != "")
                                        {
                                            // Lookup is by Id, and the first match in library
                                            // order wins. A profile whose Macro is null is passed.
                                            XmlProfile? xmlProfile = C_Macros.ListOfXmlProfiles.FirstOrDefault(x => x.Macro?.Id == id);
                                            if (xmlProfile != null)
                                            {
                                                // The overrides below are applied to the result of
                                                // Clone and not to the library entry itself.
                                                XmlMacro xmlMacro = xmlProfile.Macro.Clone();
                                                if (X != -9999)
                                                {
                                                    xmlMacro.Change("X", X);
                                                }
                                                if (Y != -9999)
                                                {
                                                    xmlMacro.Change("Y", Y);
                                                }
                                                if (Z != -9999)
                                                {
                                                    xmlMacro.Change("Z", Z);
                                                }
                                                if (Diameter != -9999)
                                                {
                                                    xmlMacro.Change("Diameter", Diameter);
                                                }
                                                if (Height != -9999)
                                                {
                                                    xmlMacro.Change("Height", Height);
                                                }
                                                if (Width != -9999)
                                                {
                                                    xmlMacro.Change("Width", Width);
                                                }
                                                xmlMillingData.ListOfMacros.Add(xmlMacro);
                                                // Only the first matched macro fills gaps. A profile
                                                // attribute given in the file always takes
                                                // precedence over the library value.
                                                if (acceptData)
                                                {
                                                    if (xmlMillingData.ProfileFileName == null)
                                                    {
                                                        xmlMillingData.ProfileFileName = xmlProfile.ProfileFileName;
                                                    }
                                                    if (!xmlMillingData.IsImported.HasValue)
                                                    {
                                                        xmlMillingData.IsImported = xmlProfile.IsImported;
                                                    }
                                                    if (!xmlMillingData.Height.HasValue)
                                                    {
                                                        xmlMillingData.Height = xmlProfile.Height;
                                                    }
                                                    if (!xmlMillingData.Width.HasValue)
                                                    {
                                                        xmlMillingData.Width = xmlProfile.Width;
                                                    }
                                                    if (!xmlMillingData.Length.HasValue)
                                                    {
                                                        xmlMillingData.Length = xmlProfile.Length;
                                                    }
                                                    if (!xmlMillingData.Thickness.HasValue)
                                                    {
                                                        xmlMillingData.Thickness = xmlProfile.Thickness;
                                                    }
                                                    if (!xmlMillingData.IsMirror.HasValue)
                                                    {
                                                        xmlMillingData.IsMirror = xmlProfile.IsMirror;
                                                    }
                                                    if (!xmlMillingData.Angle.HasValue)
                                                    {
                                                        xmlMillingData.Angle = xmlProfile.Angle;
                                                    }
                                                    acceptData = false;
                                                }
                                            }
                                            else
                                            {
                                                // An unknown Id is posted with the Id itself and the
                                                // macro is left out of the entry; reading then
                                                // continues.
                                                C_States.Add(C_States.TypeState.MacroNotFound, id);
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // The entry is added when its Profile end tag is reached, with all the
                            // macros matched since its start tag.
                            case XmlNodeType.EndElement:
                                if (reader.Name == "Profile")
                                {
                                    ListOfXmlMillingDatas.Add(xmlMillingData);
                                }
                                break;
                        }
                    }
                    reader.Close();
                    return true;
                }
                catch (Exception e)
                {
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(e.Message));
                    return false;
                }
            });
            task.Start();
            _ = await task;
        }

        #region Project
        /// <summary>
        /// Builds the project with the given Code in the view. It takes the first entry with that
        /// Code, builds its profile, then builds each macro in file order through
        /// C_Macros.GetMacro. If the list is empty, nothing happens and no state is posted. If no
        /// entry matches, or the match has no macros, ProjectNotFound is posted. Unlike
        /// C_Macros.GetProject, this method leaves OpenedMacro unchanged.
        /// </summary>
        public static async void GetProject(C_View View, string code)
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    if (ListOfXmlMillingDatas.Count > 0)
                    {
                        XmlMillingData? Data = ListOfXmlMillingDatas.FirstOrDefault(x => x.Code == code);
                        if (Data != null && Data.ListOfMacros.Count() > 0)
                        {
                            // An entry with at least one macro had every unset profile field
                            // filled from its first matched macro, so these Value reads find a
                            // value.
                            if (Data.IsImported.Value)
                            {
                                View.OpenProfile(Path.Combine(C_Program.PathProfiles, Data.ProfileFileName));
                                if (View.myMillingData.Profile != null)
                                {
                                    if (Data != null)
                                    {
                                        View.myMillingData.Profile.Extrude(Data.Length.Value, Data.IsMirror.Value);
                                        View.myMillingData.Profile.Rotate(Data.Angle.Value);
                                        View.Update();
                                    }
                                }
                            }
                            else
                            {
                                View.Insert(new C_Profile(View.myRoot, Data.Width.Value, Data.Height.Value, Data.Length.Value, Data.Thickness.Value, Data.Angle.Value), false);
                            }
                            // Macros are built in the order they were read, and GetMacro inserts
                            // each one into the view.
                            foreach (XmlMacro Macro in Data.ListOfMacros)
                            {
                                _ = C_Macros.GetMacro(View, Macro);
                            }
                        }
                        else
                        {
                            C_States.Add(C_States.TypeState.ProjectNotFound);
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(e.Message));
                    return false;
                }
            });
            task.Start();
            _ = await task;
        }
        #endregion Project
    }
}
