/*
 * Keeps a static library of macro files and moves macros between those files and a view.
 * Initialize walks the macro folder and all its subfolders, adds one XmlProfile per .xml file,
 * then reads each file in turn to fill in the profile settings, the macro, its tool and its
 * layers. Save writes a preform and its profile back as one such file; a group preform is written
 * as SubMacro children instead of its own tool and layers. GetProject and GetMacro rebuild a
 * stored profile and its preforms in a C_View, and OpenedMacro keeps the Id last loaded so
 * GetSaveName can offer it until Clear resets it. Each file operation runs on a task and reports
 * its outcome through C_States instead of throwing to the caller.
 */
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Preforms;
using MyCAM.Tools;
using MyCAM.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace MyCAM.Optimizers.PreformMacros
{
    public class C_Macros
    {
        /// <summary>
        /// The shared library that Initialize rebuilds and Open fills in, and that HelpFile,
        /// GetSaveName and C_MillingData read. Being static, it is the same list for every caller.
        /// </summary>
        public static List<XmlProfile> ListOfXmlProfiles { get; set; } = [];

        /// <summary>
        /// Id of the macro last loaded by GetProject. An empty string means none is loaded, and
        /// GetSaveName then builds a new name. Only GetProject and Clear change it.
        /// </summary>
        public static string OpenedMacro { get; private set; } = string.Empty;

        /// <summary>
        /// Clears and refills the library, then opens the files one at a time in list order,
        /// awaiting each before the next. Because the method is async void, the caller gets control
        /// back at the first await and cannot wait for loading to finish. A file that fails is
        /// reported by Open through C_States, and the loop goes on to the next file.
        /// </summary>
        public static async void Initialize()
        {
            DirectoryInfo Dir = new(C_Program.PathMacros);
            // Clearing first keeps a repeated call from listing each file twice.
            ListOfXmlProfiles.Clear();
            // The whole list is built before any file is read, so entries hold only their file
            // name until the loop below opens them.
            AddDirectory(Dir);
            foreach (XmlProfile xp in ListOfXmlProfiles)
            {
                // The bool returned by Open is discarded here.
                await Open(xp);
            }
        }
        /// <summary>
        /// Depth-first walk: the files of a folder are added before its subfolders are visited, so
        /// a parent folder's macros come ahead of its children's. This order matters because
        /// C_MillingData takes the first entry whose macro Id matches.
        /// </summary>
        private static void AddDirectory(DirectoryInfo directory)
        {
            foreach (FileInfo f in directory.GetFiles())
            {
                // The comparison is exact and case-sensitive, so a file ending in ".XML" is not
                // added.
                if (f.Extension == ".xml")
                {
                    ListOfXmlProfiles.Add(new XmlProfile(f.FullName));
                }
            }
            foreach (DirectoryInfo d in directory.GetDirectories())
            {
                AddDirectory(d);
            }
        }

        #region Save
        /// <summary>
        /// Writes one macro file, named filename plus ".xml", in the macro folder, and overwrites
        /// any file of that name. The root element holds Id, Type, FileName and one attribute per
        /// preform parameter. A Profile child holds the profile settings. After it come either Tool
        /// and Layer children or, for a group, one SubMacro per member. The library list is not
        /// updated, so the new file is seen only after Initialize runs again.
        /// </summary>
        public static async void Save(C_Preform Preform, C_Profile Profile, string filename)
        {
            // The task is created unstarted and started explicitly below, so the work runs on the
            // thread pool and not on the caller's thread.
            Task<bool> task = new(() =>
            {
                try
                {
                    C_Program.Refresh();
                    string path = Path.Combine(C_Program.PathMacros, filename + ".xml");
                    XmlDocument doc = new();
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    XmlElement root = doc.CreateElement("Macro");
                    doc.AppendChild(root);
                    // The root is appended first and the declaration is then placed ahead of it,
                    // so the saved file begins with the XML declaration.
                    doc.InsertBefore(xmldecl, root);
                    // The name given by the caller becomes the Id that Open reads back and that
                    // GetSaveName and C_MillingData look up.
                    root.SetAttribute("Id", filename);
                    root.SetAttribute("Type", Preform.Type.ToString());
                    root.SetAttribute("FileName", Preform.FileName);
                    foreach (Classes.Parameter Parameter in Preform.ListOfParameters)
                    {
                        root.SetAttribute(Parameter.Name, Parameter.Value.ToString());
                    }
                    XmlElement subroot = doc.CreateElement("Profile");
                    subroot.SetAttribute("FileName", Profile.FileName);
                    subroot.SetAttribute("IsImported", Profile.IsImported.ToString());
                    subroot.SetAttribute("Height", Profile.Height.ToString());
                    subroot.SetAttribute("Width", Profile.Width.ToString());
                    subroot.SetAttribute("Length", Profile.Length.ToString());
                    subroot.SetAttribute("Thickness", Profile.Thickness.ToString());
                    subroot.SetAttribute("IsMirror", Profile.IsMirror.ToString());
                    subroot.SetAttribute("Angle", Profile.Angle.ToString());
                    root.AppendChild(subroot);

                    // Only a non-group preform stores its own tool and layers at root level. A
                    // group stores them per member inside its SubMacro elements.
                    if (Preform.Type != C_Preform.TypeOfPreform.Group)
                    {
                        // Without a tool no Tool element is written, and Open then leaves the
                        // macro's tool as the XmlMacro constructor set it.
                        if (Preform.myTool != null)
                        {
                            XmlElement node = doc.CreateElement("Tool");
                            node.SetAttribute("Id", Preform.myTool.Id.ToString());
                            node.SetAttribute("RPM", Preform.myTool.RPM.ToString());
                            node.SetAttribute("CutSpeed", Preform.myTool.CutSpeed.ToString());
                            node.SetAttribute("InsertSpeed", Preform.myTool.InsertSpeed.ToString());
                            node.SetAttribute("AirSwitch", Preform.myTool.AirSwitch.ToString());
                            node.SetAttribute("AirPercentage", Preform.myTool.AirPercentage.ToString());
                            node.SetAttribute("OilSwitch", Preform.myTool.OilSwitch.ToString());
                            node.SetAttribute("OilPercentage", Preform.myTool.OilPercentage.ToString());
                            node.SetAttribute("IsClockWise", Preform.myTool.IsClockWise.ToString());
                            root.AppendChild(node);
                        }
                        // Layers are written in list order, and Open appends them in the same
                        // order.
                        foreach (C_Layer Layer in Preform.ListOfLayers)
                        {
                            XmlElement subnode = doc.CreateElement("Layer");
                            subnode.SetAttribute("Depth", Layer.Depth.ToString());
                            subnode.SetAttribute("Distance", Layer.Distance.ToString());
                            subnode.SetAttribute("Steps", Layer.Steps.ToString());
                            root.AppendChild(subnode);
                        }
                    }
                    else
                    {
                        // A SubMacro gets no Id attribute. Open rebuilds each member from its
                        // Name, Type, FileName and parameters alone.
                        foreach (C_Preform p in Preform.ListOfPreforms)
                        {
                            XmlElement node = doc.CreateElement("SubMacro");
                            node.SetAttribute("Type", p.Type.ToString());
                            node.SetAttribute("FileName", p.FileName);
                            foreach (Classes.Parameter Parameter in p.ListOfParameters)
                            {
                                node.SetAttribute(Parameter.Name, Parameter.Value.ToString());
                            }
                            // Tool and Layer are nested inside the SubMacro. Open attaches them to
                            // the member it read last, so each member gets back its own tool and
                            // layers.
                            if (p.myTool != null)
                            {
                                XmlElement subnode = doc.CreateElement("Tool");
                                subnode.SetAttribute("Id", p.myTool.Id.ToString());
                                subnode.SetAttribute("RPM", p.myTool.RPM.ToString());
                                subnode.SetAttribute("CutSpeed", p.myTool.CutSpeed.ToString());
                                subnode.SetAttribute("InsertSpeed", p.myTool.InsertSpeed.ToString());
                                subnode.SetAttribute("AirSwitch", p.myTool.AirSwitch.ToString());
                                subnode.SetAttribute("AirPercentage", p.myTool.AirPercentage.ToString());
                                subnode.SetAttribute("OilSwitch", p.myTool.OilSwitch.ToString());
                                subnode.SetAttribute("OilPercentage", p.myTool.OilPercentage.ToString());
                                subnode.SetAttribute("IsClockWise", p.myTool.IsClockWise.ToString());
                                node.AppendChild(subnode);
                            }
                            foreach (C_Layer Layer in p.ListOfLayers)
                            {
                                XmlElement subnode = doc.CreateElement("Layer");
                                subnode.SetAttribute("Depth", Layer.Depth.ToString());
                                subnode.SetAttribute("Distance", Layer.Distance.ToString());
                                subnode.SetAttribute("Steps", Layer.Steps.ToString());
                                node.AppendChild(subnode);
                            }
                            root.AppendChild(node);
                        }
                    }
                    // The macro folder is created on the first save if it does not exist yet.
                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }
                    doc.Save(path);
                    // Success and failure are reported only through C_States. The bool is awaited
                    // and discarded, so the caller gets no direct result.
                    C_States.Add(C_States.TypeState.SuccessfulSave);
                    return true;
                }
                catch (Exception e)
                {
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(e.Message));
                    return false;
                }
            });
            task.Start();
            _ = await task;
        }
        #endregion Save

        #region Open
        /// <summary>
        /// Streams one macro file with XmlTextReader and fills the given XmlProfile in place.
        /// Profile attributes set its dimensions, Macro sets xmlProfile.Macro, SubMacro adds a
        /// member to the current group, and Tool and Layer attach to whichever macro was built
        /// last. The result therefore depends on element order: a Tool or Layer must come after the
        /// Macro or SubMacro it belongs to. On any exception it posts ErrorOpening and returns
        /// false, and the profile keeps whatever was read up to then.
        /// </summary>
        private static async Task<bool> Open(XmlProfile xmlProfile)
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    C_Program.Refresh();
                    using XmlTextReader reader = new(xmlProfile.XmlFileName);
                    // With no resolver, external resources such as a DTD are not fetched while
                    // reading.
                    reader.XmlResolver = null;

                    // These locals persist across elements, so a Macro or SubMacro without a Name,
                    // Type or FileName attribute keeps the value read from the previous element.
                    string Id = "";
                    string Name = "";
                    C_Preform.TypeOfPreform Type = C_Preform.TypeOfPreform.Null;
                    string FileName = "";
                    List<Classes.Parameter> ListOfParameters = [];
                    XmlMacro? Macro = null;
                    XmlMacro? GroupMacro = null;

                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "Profile":
                                        // Attributes are read in file order and unknown names are
                                        // ignored. Convert.ToBoolean accepts the "True" and
                                        // "False" text that Save writes with ToString.
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "FileName": xmlProfile.ProfileFileName = reader.Value; break;
                                                case "IsImported": xmlProfile.IsImported = Convert.ToBoolean(reader.Value); break;
                                                case "Height": xmlProfile.Height = Convert.ToDouble(reader.Value); break;
                                                case "Width": xmlProfile.Width = Convert.ToDouble(reader.Value); break;
                                                case "Length": xmlProfile.Length = Convert.ToDouble(reader.Value); break;
                                                case "Thickness": xmlProfile.Thickness = Convert.ToDouble(reader.Value); break;
                                                case "IsMirror": xmlProfile.IsMirror = Convert.ToBoolean(reader.Value); break;
                                                case "Angle": xmlProfile.Angle = Convert.ToDouble(reader.Value); break;
                                            }
                                        }
                                        break;
                                    case "Macro":
                                        // Cleared before reading so that the previous element's
                                        // parameters are not carried into this macro.
                                        ListOfParameters.Clear();
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Id": Id = reader.Value; break;
                                                case "Name": Name = reader.Value; break;
                                                // Id is read only on the root Macro; SubMacro has no
                                                // Id case, so its Id attribute would fall to the
                                                // default branch.
                                                case "Type": Type = C_Preform.GetType(reader.Value); break;
                                                case "FileName": FileName = reader.Value; break;
                                                default: ListOfParameters.Add(new Classes.Parameter(reader.Name, Convert.ToDouble(reader.Value), "-")); break;
                                            }
                                        }
                                        // A non-group macro becomes both the target for the
                                        // following Tool and Layer elements and the profile's
                                        // macro. A group is kept in GroupMacro so that the
                                        // SubMacro elements after it can join it.
                                        if (Type != C_Preform.TypeOfPreform.Group)
                                        {
                                            Macro = new(Id, Name, Type, FileName, ListOfParameters);
                                            xmlProfile.Macro = Macro;
                                            GroupMacro = null;
                                        }
                                        else
                                        {
                                            GroupMacro = new(Id, Name, Type, FileName, ListOfParameters);
                                            xmlProfile.Macro = GroupMacro;
                                        }
                                        break;
                                    case "SubMacro":
                                        ListOfParameters.Clear();
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Name": Name = reader.Value; break;
                                                case "Type": Type = C_Preform.GetType(reader.Value); break;
                                                case "FileName": FileName = reader.Value; break;
                                                default: ListOfParameters.Add(new Classes.Parameter(reader.Name, Convert.ToDouble(reader.Value), "-")); break;
                                            }
                                        }
                                        // Each member becomes the current Macro, so the Tool and
                                        // Layer elements nested in it attach to this member and
                                        // not to the group.
                                        Macro = new(Name, Type, FileName, ListOfParameters);
                                        GroupMacro.ListOfXmlMacros.Add(Macro);
                                        break;
                                    case "Tool":
                                        C_CustomTool Tool = new();
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Id": Tool.Id = Convert.ToInt32(reader.Value); break;
                                                case "RPM": Tool.RPM = Convert.ToDouble(reader.Value); break;
                                                case "CutSpeed": Tool.CutSpeed = Convert.ToDouble(reader.Value); break;
                                                case "InsertSpeed": Tool.InsertSpeed = Convert.ToDouble(reader.Value); break;
                                                case "AirSwitch": Tool.AirSwitch = Convert.ToBoolean(reader.Value); break;
                                                case "AirPercentage": Tool.AirPercentage = Convert.ToDouble(reader.Value); break;
                                                case "OilSwitch": Tool.OilSwitch = Convert.ToBoolean(reader.Value); break;
                                                case "OilPercentage": Tool.OilPercentage = Convert.ToDouble(reader.Value); break;
                                                case "IsClockWise": Tool.IsClockWise = Convert.ToBoolean(reader.Value); break;
                                            }
                                        }
                                        // Replaces any tool set earlier on the same macro, so the
                                        // last Tool element read for a macro wins.
                                        Macro.Tool = Tool;
                                        break;
                                    case "Layer":
                                        // Attributes that are left out give 0.
                                        double Depth = 0, Distance = 0, Steps = 0;
                                        while (reader.MoveToNextAttribute())
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Depth": Depth = Convert.ToDouble(reader.Value); break;
                                                case "Distance": Distance = Convert.ToDouble(reader.Value); break;
                                                case "Steps": Steps = Convert.ToDouble(reader.Value); break;
                                            }
                                        }
                                        // Layers are appended in file order, which matches the
                                        // order Save wrote them in.
                                        Macro.ListOfLayers.Add(new(Depth, Distance, Steps));
                                        break;
                                }
                                break;
                        }
                    }
                    // On an exception the using declaration closes the reader.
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
            // By this point the await has completed, so reading Result does not block.
            return task.Result;
        }
        #endregion Open

        /// <summary>
        /// Writes a summary of the loaded library to Help.xml on the current user's desktop, with
        /// one Macro element per entry. Each element holds the Id; the profile as either its
        /// imported file name or a width-by-height text; and the length, mirror flag and angle. The
        /// file is overwritten on each call and shows the list as it stood after the last
        /// Initialize.
        /// </summary>
        public static async void HelpFile()
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    C_Program.Refresh();

                    XmlDocument doc = new();
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    XmlElement root = doc.CreateElement("Macros");
                    doc.AppendChild(root);
                    doc.InsertBefore(xmldecl, root);
                    foreach (XmlProfile x in ListOfXmlProfiles)
                    {
                        XmlElement node = doc.CreateElement("Macro");
                        node.SetAttribute("Id", x.Macro.Id);
                        if (x.IsImported)
                        {
                            node.SetAttribute("Profile", x.ProfileFileName);
                        }
                        else
                        {
                            // For a profile with Width 40 and Height 20 the attribute reads "W:40
                            // x H:20".
                            node.SetAttribute("Profile", "W:" + x.Width.ToString() + " x H:" + x.Height.ToString());
                        }
                        node.SetAttribute("ProfileLength", x.Length.ToString());
                        node.SetAttribute("ProfileIsMirror", x.IsMirror.ToString());
                        node.SetAttribute("ProfileAngle", x.Angle.ToString());
                        root.AppendChild(node);
                    }
                    // The path is joined with a backslash, as Windows paths are.
                    doc.Save(Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\Help.xml");
                    C_States.Add(C_States.TypeState.SuccessfulSave);
                    return true;
                }
                catch (Exception e)
                {
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(e.Message));
                    return false;
                }
            });
            task.Start();
            _ = await task;
        }

        #region Project
        /// <summary>
        /// Rebuilds a stored macro in the view. It first builds the profile, either by opening it
        /// from the profiles folder and then extruding and rotating it, or by creating it from
        /// width, height, length, thickness and angle. It then builds the macro's preforms through
        /// GetMacro. It also records the macro Id in OpenedMacro, so a later save suggests that
        /// name. A null xmlProfile does nothing, and the task still returns true.
        /// </summary>
        public static async void GetProject(C_View View, XmlProfile xmlProfile)
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    if (xmlProfile != null)
                    {
                        // Set before the profile is built, so OpenedMacro already holds this Id if
                        // building the profile or the macro then fails.
                        OpenedMacro = xmlProfile.Macro.Id;
                        if (xmlProfile.IsImported)
                        {
                            View.OpenProfile(Path.Combine(C_Program.PathProfiles, xmlProfile.ProfileFileName));
                            if (View.myMillingData.Profile != null)
                            {
                                if (xmlProfile != null)
                                {
                                    // Extrude is applied before Rotate, using the stored length,
                                    // mirror flag and angle.
                                    View.myMillingData.Profile.Extrude(xmlProfile.Length, xmlProfile.IsMirror);
                                    View.myMillingData.Profile.Rotate(xmlProfile.Angle);
                                    View.Update();
                                }
                            }
                        }
                        else
                        {
                            View.Insert(new C_Profile(View.myRoot, xmlProfile.Width, xmlProfile.Height, xmlProfile.Length, xmlProfile.Thickness, xmlProfile.Angle), false);
                        }
                        if (xmlProfile.Macro != null)
                        {
                            // The returned preform is not needed here because GetMacro has already
                            // put it into the view.
                            _ = GetMacro(View, xmlProfile.Macro);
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

        #region Macro
        /// <summary>
        /// Turns a stored macro into a preform in the view and returns it. A group first builds
        /// each member by recursion, and each of those calls inserts its member. It then wraps the
        /// members in one group preform, moves it by the group's X, Y and Z parameters, inserts it
        /// and removes the members from the view so they remain only inside the group. An imported
        /// macro opens its preform file and draws it with the stored parameters. Any other type is
        /// built from its type and parameters. Both receive a Clone of the stored tool and the
        /// stored layers.
        /// </summary>
        public static C_Preform GetMacro(C_View View, XmlMacro Macro)
        {
            switch (Macro.Type)
            {
                case C_Preform.TypeOfPreform.Group:
                    List<C_Preform> ListOfPreforms = [];
                    foreach (XmlMacro m in Macro.ListOfXmlMacros)
                    {
                        ListOfPreforms.Add(GetMacro(View, m));
                    }
                    C_Preform GroupPreform = new(View.myRoot, ListOfPreforms);
                    GroupPreform.Move(Macro.GetParameter("X"), Macro.GetParameter("Y"), Macro.GetParameter("Z"));
                    View.Insert(GroupPreform);
                    // Members are removed only after the group holding them has been inserted.
                    foreach (C_Preform p in ListOfPreforms)
                    {
                        View.Remove(p);
                    }

                    return GroupPreform;
                case C_Preform.TypeOfPreform.Imported:
                    // The stored file name is resolved against the preforms folder.
                    C_Preform preform1 = View.OpenPreform(System.IO.Path.Combine(C_Program.PathPreforms, Macro.FileName));
                    preform1.myTool = Macro.Tool.Clone();
                    preform1.ListOfLayers = Macro.GetLayers();
                    // The imported preform is drawn with Draw and shown through View.Update, while
                    // the default branch calls Refresh and inserts the preform itself.
                    preform1.Draw(Macro.ListOfParameters);
                    View.Update();
                    return preform1;
                default:
                    C_Preform preform = new(View.myRoot, Macro.Type, Macro.ListOfParameters);
                    preform.myTool = Macro.Tool.Clone();
                    preform.ListOfLayers = Macro.GetLayers();
                    preform.Refresh();
                    View.Insert(preform);
                    return preform;
            }
        }
        #endregion Macro

        #region General
        /// <summary>
        /// Returns the Id of the macro opened last. Otherwise it returns the translated "New macro"
        /// text, with " 1", " 2" and so on appended until no loaded macro has that Id. Example: if
        /// "New macro" and "New macro 1" are both taken, the loop tries "New macro 1", then "New
        /// macro 2", and returns "New macro 2".
        /// </summary>
        public static string GetSaveName()
        {
            if (OpenedMacro != string.Empty)
            {
                return OpenedMacro;
            }
            else
            {
                string name = ElvoVan.Translations.Languages.GetTranslation("New macro");
                int count = 1;
                // Only macros loaded into the list are checked, so a file saved since the last
                // Initialize is not seen.
                // An entry whose file gave no Macro (yet) holds no name.
                while (C_Macros.ListOfXmlProfiles.Exists(x => x.Macro?.Id == name))
                {
                    // The suffix is added to the base text each time rather than to the previous
                    // name, so names go "New macro 1", "New macro 2" and do not pile up suffixes.
                    name = ElvoVan.Translations.Languages.GetTranslation("New macro") + " " + count.ToString();
                    count++;
                }
                return name;
            }
        }
        /// <summary>
        /// Forgets the opened macro, so the next GetSaveName proposes a new name.
        /// </summary>
        public static void Clear() => OpenedMacro = string.Empty;
        #endregion General
    }
}
