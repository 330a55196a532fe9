/*
 * Saves and loads projects as XML in one of two layouts: a list of bars whose cuts each carry
 * milling data, or three sections for the left, right and double views. The layout depends on the
 * cutting-machine setting and the caller's flag. Save and Open run on the calling thread, set file
 * names, the window title and the last-project settings, then pass the path to a BackgroundWorker
 * whose DoWork handler builds or streams the document. The workers share static state with the
 * public methods: ShowMsg and InsertProject are set before each worker starts, and the three-view
 * reader keeps the view it is filling in a static field. Both readers attach each element to the
 * most recently read parent object, so they rely on the element order the writers produce. Two
 * dialog helpers return a chosen path, or an empty string on cancel or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.Classes
{
    /// <summary>
    /// Every member is static, so the path, the message flag, the insert flag and the current view
    /// are shared by all callers and all workers. Two overlapping calls therefore see each other's
    /// values.
    /// </summary>
    public class C_File
    {
        /// <summary>
        /// Set by each LeftSide, RightSide or DoubleSide start tag while a three-view project is
        /// read. Every later Profile, Profile2, Clamps, Preform, reference, Tool or Layer element
        /// goes into this view, so those elements must come after a side element. A file with none
        /// of them before the first side element finds this field null, or still set by an earlier
        /// open.
        /// </summary>
        private static View.C_View myView;
        /// <summary>
        /// Path of the most recent Save or Open call. Save builds the window title from it right
        /// after the worker starts. Each worker uses its own copy from the worker argument.
        /// </summary>
        private static string myPath;
        /// <summary>
        /// When false, a successful save posts no state. Failures are posted either way.
        /// </summary>
        private static bool ShowMsg;
        /// <summary>
        /// Set by Open and read only by the bar-list reader, which keeps the bars already loaded
        /// when it is true. The three-view reader never reads it, because Open itself skips
        /// clearing the views on an insert.
        /// </summary>
        private static bool InsertProject;

        /// <summary>
        /// Stores the project at path, or only posts NeedToActivateLicense when the license is not
        /// active. The XML is written on a worker, so the method returns before the file exists;
        /// success or failure arrives later as a C_States entry. Because the method is async void,
        /// the caller cannot await the settings save at its end either.
        /// </summary>
        public static async void Save(string path, bool showmsg = true, bool alsoCutting = false)
        {
            if (C_Program.LicenseActivated)
            {
                // The worker gets the path as its argument; ShowMsg is read from the static, so it
                // holds the value of the most recent call.
                myPath = path;
                ShowMsg = showmsg;

                // All three views' milling data take the new path before the worker starts,
                // whichever layout is written, so they report it even if the write later fails.
                W_MainWindow.LeftView.myMillingData.FileName = path;
                W_MainWindow.RightView.myMillingData.FileName = path;
                W_MainWindow.DoubleView.myMillingData.FileName = path;

                // A new worker for each call, with no completion handler: the DoWork handler
                // reports its own outcome through C_States, and nothing runs on this thread once
                // it finishes.
                System.ComponentModel.BackgroundWorker myWorker = new System.ComponentModel.BackgroundWorker();

                // Both conditions must hold for the bar-list layout. For example, alsoCutting true
                // on a machine whose settings say it does not cut still writes the three-view
                // layout. The non-short-circuit & evaluates both sides, which here gives the same
                // result as &&.
                if(Settings.C_AppSettings.Current.IsAlsoCuttingMachine & alsoCutting)
                    myWorker.DoWork += MySaveWorker_CuttingAndMilling_DoWork;
                else myWorker.DoWork += MySaveWorker_OnlyMilling_DoWork;

                // Starts the write and returns at once. The path travels as the worker argument,
                // so a later Save or Open that changes myPath before the worker reads it cannot
                // redirect this write.
                myWorker.RunWorkerAsync(path);

                // Only the file-name part of the path goes into the title; a path ending in
                // Frame.xml gives "MyCAM - Frame.xml". This runs while the worker may still be
                // writing, so the title changes even for a save that later fails.
                System.Windows.Application.Current.MainWindow.Title = "MyCAM - " + System.IO.Path.GetFileName(myPath);
                // The path and the chosen layout are stored together, so the two settings always
                // describe the same save.
                Settings.C_AppSettings.Current.LastProject = path;
                Settings.C_AppSettings.Current.IsProjectAlsoCutting = alsoCutting;
                // Awaited after the worker has started, so the settings write and the project
                // write overlap and neither waits for the other.
                await Settings.C_AppSettings.Save(false, false);
            }
            else C_States.Add(C_States.TypeState.NeedToActivateLicense);
        }
        /// <summary>
        /// Writes the bar list as a Project root of Bar elements in list order, each holding Cut
        /// children, each Cut holding one MillingData with an optional Profile and one Preform per
        /// preform. Numbers and booleans are written with ToString under the current culture, and
        /// the reader parses them with Convert under the current culture. A file therefore reads
        /// back only under a culture with the same decimal separator: 2.5 is written as "2,5" under
        /// a comma culture. Any exception is caught and posted as ErrorSaving with the path and
        /// message.
        /// </summary>
        private static void MySaveWorker_CuttingAndMilling_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // A local copy of the path from the worker argument; it shadows the static field of
            // the same name for the rest of the handler.
            string myPath = (string)e.Argument!;
            try
            {
                C_Program.Refresh();

                // The whole document is built in memory and written by the single MyDoc.Save at
                // the end, so an exception while building never touches the file on disk.
                System.Xml.XmlDocument MyDoc = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration MyDec = MyDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                System.Xml.XmlElement MyRoot = MyDoc.CreateElement("Project");
                MyDoc.AppendChild(MyRoot);
                // The declaration is inserted before the root that is already in place, so the
                // file starts with the version 1.0, UTF-8 declaration followed by the Project
                // element.
                MyDoc.InsertBefore(MyDec, MyRoot);

                foreach (CuttingAndMilling.C_Bar Bar in CuttingAndMilling.C_ListOfCuts.ListOfBars)
                {
                    // Bar attributes are the fields the reader's Bar case knows: Profile, Length,
                    // Angle and IsMirror. An attribute added here without a matching case there is
                    // read back and ignored.
                    System.Xml.XmlElement BarE = MyDoc.CreateElement("Bar");
                    BarE.SetAttribute("Profile", Bar.Profile);
                    BarE.SetAttribute("Length", Bar.Length.ToString());
                    BarE.SetAttribute("Angle", Bar.Angle.ToString());
                    BarE.SetAttribute("IsMirror", Bar.IsMirror.ToString());

                    foreach (CuttingAndMilling.C_Cut Cut in Bar.ListOfCuts)
                    {
                        // Cut attributes mirror the reader's Cut case. Text fields such as Code,
                        // Typography and Customer are written as they are; XmlElement.SetAttribute
                        // escapes characters such as quotes and ampersands.
                        System.Xml.XmlElement CutE = MyDoc.CreateElement("Cut");
                        CutE.SetAttribute("Code", Cut.Code);
                        CutE.SetAttribute("Length", Cut.Length.ToString());
                        CutE.SetAttribute("LeftAng", Cut.LeftAng.ToString());
                        CutE.SetAttribute("RightAng", Cut.RightAng.ToString());
                        CutE.SetAttribute("Typography", Cut.Typography);
                        CutE.SetAttribute("Customer", Cut.Customer);
                        CutE.SetAttribute("IsDone", Cut.IsDone.ToString());

                        // The profile may be null, in which case the cut gets no Profile element.
                        // The preform list is iterated directly, so a null list throws and the
                        // save ends as ErrorSaving.
                        CuttingAndMilling.NoGraphics.NG_Profile Prof = Cut.myMillingData.Profile;
                        System.Collections.Generic.List<CuttingAndMilling.NoGraphics.NG_Preform> Prefs = Cut.myMillingData.ListOfPreforms;

                        System.Xml.XmlElement MillDataE = MyDoc.CreateElement("MillingData");

                        // AutomaticSort is written as True or False, which Convert.ToBoolean reads
                        // back regardless of case.
                        MillDataE.SetAttribute("AutomaticSort", Cut.myMillingData.AutomaticSort.ToString());

                        // MillingData is first appended under the root. The later AppendChild on
                        // the Cut moves it, because XmlNode.AppendChild removes a node from its
                        // current parent before adding it elsewhere. In the file MillingData
                        // therefore ends up nested inside its Cut, not directly under Project.
                        MyRoot.AppendChild(MillDataE);

                        // A Profile element is created for every cut but joins the tree only when
                        // the cut has a profile. The reader then creates no profile object for
                        // that cut.
                        System.Xml.XmlElement ProfE = MyDoc.CreateElement("Profile");
                        if (Prof != null)
                        {
                            ProfE.SetAttribute("FileName", Prof.FileName);
                            ProfE.SetAttribute("IsImported", Prof.IsImported.ToString());
                            ProfE.SetAttribute("Width", Prof.Width.ToString());
                            ProfE.SetAttribute("Height", Prof.Height.ToString());
                            ProfE.SetAttribute("Length", Prof.Length.ToString());
                            ProfE.SetAttribute("Thickness", Prof.Thickness.ToString());
                            ProfE.SetAttribute("Angle", Prof.Angle.ToString());
                            ProfE.SetAttribute("IsMirror", Prof.IsMirror.ToString());

                            MillDataE.AppendChild(ProfE);
                        }

                        // Each preform's attributes are its fixed fields followed by one attribute
                        // per parameter, named by that parameter. The reader treats any attribute
                        // it does not know as a parameter, so a parameter name must not clash with
                        // a fixed name such as Type or Index. It must also be a valid XML name, or
                        // SetAttribute throws and the save ends as ErrorSaving.
                        foreach (CuttingAndMilling.NoGraphics.NG_Preform Pref in Prefs)
                        {
                            System.Xml.XmlElement PrefE = MyDoc.CreateElement("Preform");
                            PrefE.SetAttribute("Type", Pref.Type.ToString());
                            PrefE.SetAttribute("FileName", Pref.FileName);
                            PrefE.SetAttribute("AnchorType", Pref.AnchorType.ToString());
                            PrefE.SetAttribute("AnchorLength", Pref.AnchorLength.ToString());
                            PrefE.SetAttribute("AnchorPosition", Pref.AnchorPosition.ToString());
                            // This layout stores the preform's own Index, while the three-view
                            // writer asks the view's sort object for it.
                            PrefE.SetAttribute("Index", Pref.Index.ToString());
                            PrefE.SetAttribute("IsClockWise", Pref.IsClockWise.ToString());
                            PrefE.SetAttribute("StopBefore", Pref.StopBefore.ToString());
                            PrefE.SetAttribute("StopAfter", Pref.StopAfter.ToString());

                            // OriginPoint is written only for imported preforms, so the reader
                            // leaves the default origin in place for every other type.
                            if (Pref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                                PrefE.SetAttribute("OriginPoint", Pref.OriginPoint.ToString());

                            foreach (MyCAM.Classes.Parameter Para in Pref.ListOfParameters)
                                PrefE.SetAttribute(Para.Name, Para.Value.ToString());

                            // Non-group preforms carry their references, tool and layers. A group
                            // carries only SubPreform children, each with its own tool and layers
                            // but never references or anchor values.
                            if (Pref.Type != Draw.Preforms.C_Preform.TypeOfPreform.Group)
                            {
                                // References are optional. Each is one element whose attributes
                                // are the reference's save parameters, and the reader turns every
                                // attribute back into a numeric parameter.
                                if (Pref.YRef != null)
                                {
                                    System.Xml.XmlElement YRef = MyDoc.CreateElement("YRef");
                                    foreach (MyCAM.Classes.Parameter Para in Pref.YRef.ListOfSaveParameters)
                                        YRef.SetAttribute(Para.Name, Para.Value.ToString());

                                    PrefE.AppendChild(YRef);
                                }
                                if (Pref.ZRef != null)
                                {
                                    System.Xml.XmlElement ZRef = MyDoc.CreateElement("ZRef");
                                    foreach (MyCAM.Classes.Parameter Para in Pref.ZRef.ListOfSaveParameters)
                                        ZRef.SetAttribute(Para.Name, Para.Value.ToString());

                                    PrefE.AppendChild(ZRef);
                                }
                                // The tool is written only when set. Its attributes match the
                                // reader's Tool case one to one, so an added tool field needs a
                                // line in both places.
                                if (Pref.myTool != null)
                                {
                                    System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                    ToolE.SetAttribute("Id", Pref.myTool.Id.ToString());
                                    ToolE.SetAttribute("RPM", Pref.myTool.RPM.ToString());
                                    ToolE.SetAttribute("CutSpeed", Pref.myTool.CutSpeed.ToString());
                                    ToolE.SetAttribute("InsertSpeed", Pref.myTool.InsertSpeed.ToString());
                                    ToolE.SetAttribute("AirSwitch", Pref.myTool.AirSwitch.ToString());
                                    ToolE.SetAttribute("AirPercentage", Pref.myTool.AirPercentage.ToString());
                                    ToolE.SetAttribute("OilSwitch", Pref.myTool.OilSwitch.ToString());
                                    ToolE.SetAttribute("OilPercentage", Pref.myTool.OilPercentage.ToString());
                                    ToolE.SetAttribute("IsClockWise", Pref.myTool.IsClockWise.ToString());

                                    PrefE.AppendChild(ToolE);
                                }

                                // Layers are written in list order, and the reader appends each
                                // one as it meets it, so the order of passes survives a round
                                // trip.
                                foreach (CuttingAndMilling.NoGraphics.NG_Layer Lay in Pref.ListOfLayers)
                                {
                                    System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                    LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                    LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                    LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                    PrefE.AppendChild(LayE);
                                }
                            }
                            else
                            {
                                // Sub-preforms are written inside their group's Preform element.
                                // The reader adds each one to the list of the last Preform it
                                // read, which is this group.
                                foreach (CuttingAndMilling.NoGraphics.NG_Preform SubPref in Pref.ListOfPreforms)
                                {
                                    System.Xml.XmlElement SubPrefE = MyDoc.CreateElement("SubPreform");
                                    SubPrefE.SetAttribute("Type", SubPref.Type.ToString());
                                    SubPrefE.SetAttribute("FileName", SubPref.FileName);
                                    // As for a top-level preform, the index comes from the
                                    // sub-preform itself in this layout.
                                    SubPrefE.SetAttribute("Index", SubPref.Index.ToString());
                                    SubPrefE.SetAttribute("IsClockWise", SubPref.IsClockWise.ToString());
                                    SubPrefE.SetAttribute("StopBefore", SubPref.StopBefore.ToString());
                                    SubPrefE.SetAttribute("StopAfter", SubPref.StopAfter.ToString());

                                    if (SubPref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                                        SubPrefE.SetAttribute("OriginPoint", SubPref.OriginPoint.ToString());

                                    foreach (MyCAM.Classes.Parameter Para in SubPref.ListOfParameters)
                                        SubPrefE.SetAttribute(Para.Name, Para.Value.ToString());

                                    if (SubPref.myTool != null)
                                    {
                                        System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                        ToolE.SetAttribute("Id", SubPref.myTool.Id.ToString());
                                        ToolE.SetAttribute("RPM", SubPref.myTool.RPM.ToString());
                                        ToolE.SetAttribute("CutSpeed", SubPref.myTool.CutSpeed.ToString());
                                        ToolE.SetAttribute("InsertSpeed", SubPref.myTool.InsertSpeed.ToString());
                                        ToolE.SetAttribute("AirSwitch", SubPref.myTool.AirSwitch.ToString());
                                        ToolE.SetAttribute("AirPercentage", SubPref.myTool.AirPercentage.ToString());
                                        ToolE.SetAttribute("OilSwitch", SubPref.myTool.OilSwitch.ToString());
                                        ToolE.SetAttribute("OilPercentage", SubPref.myTool.OilPercentage.ToString());
                                        ToolE.SetAttribute("IsClockWise", SubPref.myTool.IsClockWise.ToString());

                                        SubPrefE.AppendChild(ToolE);
                                    }
                                    foreach (CuttingAndMilling.NoGraphics.NG_Layer Lay in SubPref.ListOfLayers)
                                    {
                                        System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                        LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                        LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                        LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                        SubPrefE.AppendChild(LayE);
                                    }

                                    PrefE.AppendChild(SubPrefE);
                                }
                            }

                            // All of a preform's children sit inside its element. The reader
                            // relies on this, since it attaches each Tool, Layer or reference to
                            // the most recently read preform.
                            MillDataE.AppendChild(PrefE);
                        }

                        // This append moves MillingData from the root into the Cut, and the Cut
                        // then goes into its Bar, giving Bar, Cut, MillingData.
                        CutE.AppendChild(MillDataE);
                        BarE.AppendChild(CutE);
                    }

                    MyRoot.AppendChild(BarE);
                }

                // Writes the finished document to the worker's path, replacing any file of that
                // name.
                MyDoc.Save(myPath);

                // The success state depends on the static flag, so it reflects the most recent
                // Save call, not necessarily the one that started this worker.
                if (ShowMsg) C_States.Add(C_States.TypeState.SuccessfulSave);
            }
            catch (Exception ex)
            {
                // Any exception, from a null member to a file-system error, ends the save with a
                // single ErrorSaving state that carries the path and message. Nothing reaches disk
                // when the failure comes before MyDoc.Save.
                C_States.Add(C_States.TypeState.ErrorSaving, C_States.FileError(myPath, ex.Message));
            }
        }
        /// <summary>
        /// Writes the three views as LeftSide, RightSide and DoubleSide sections under the Project
        /// root, in that order. Each section holds its AutomaticSort flag, profile, clamps and
        /// preforms. The three blocks follow the same pattern with small differences: the left
        /// section always writes a Clamps element, even an empty one, while the right and double
        /// sections write it only when clamps exist. The double section adds a Profile2 element.
        /// Preform Index values come from the view's sort object, not from the preform.
        /// </summary>
        private static void MySaveWorker_OnlyMilling_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Local copy of the path from the worker argument; it shadows the static field.
            string myPath = (string)e.Argument!;
            try
            {
                C_Program.Refresh();

                System.Xml.XmlDocument MyDoc = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration MyDec = MyDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                System.Xml.XmlElement MyRoot = MyDoc.CreateElement("Project");
                MyDoc.AppendChild(MyRoot);
                MyDoc.InsertBefore(MyDec, MyRoot);

                {
                    // Each side sits in its own block so that the next block can reuse the same
                    // local names.
                    System.Xml.XmlElement LeftE = MyDoc.CreateElement("LeftSide");

                    Draw.C_Profile Prof = W_MainWindow.LeftView.myMillingData.Profile;
                    List<Draw.Preforms.C_Preform> Prefs = W_MainWindow.LeftView.myMillingData.ListOfPreforms;
                    List<Draw.Clamp.C_Clamp> Clamps = W_MainWindow.LeftView.myMillingData.ListOfClamps;
                    // The sort object supplies each preform's saved Index through GetIndex.
                    Project.C_Sort Sort = W_MainWindow.LeftView.myMillingData.Sorting;

                    LeftE.SetAttribute("AutomaticSort", W_MainWindow.LeftView.myMillingData.AutomaticSort.ToString());

                    // The side element is attached before it is filled; children added afterwards
                    // still appear inside it, so the output is the same.
                    MyRoot.AppendChild(LeftE);

                    // Created for every left side but attached only when a profile exists, as in
                    // the bar-list writer.
                    System.Xml.XmlElement ProfE = MyDoc.CreateElement("Profile");
                    if (Prof != null)
                    {
                        ProfE.SetAttribute("FileName", Prof.FileName);
                        ProfE.SetAttribute("IsImported", Prof.IsImported.ToString());
                        ProfE.SetAttribute("Width", Prof.Width.ToString());
                        ProfE.SetAttribute("Height", Prof.Height.ToString());
                        ProfE.SetAttribute("Length", Prof.Length.ToString());
                        ProfE.SetAttribute("Thickness", Prof.Thickness.ToString());
                        ProfE.SetAttribute("Angle", Prof.Angle.ToString());
                        ProfE.SetAttribute("IsMirror", Prof.IsMirror.ToString());

                        LeftE.AppendChild(ProfE);
                    }

                    // Each clamp becomes one attribute made of P and its number: clamps 1 and 2 at
                    // 150 and 900 give P1="150" P2="900". Two clamps with the same number produce
                    // one attribute, the later value replacing the earlier. The reader ignores
                    // these names and uses only the order of the values.
                    System.Xml.XmlElement ClampE = MyDoc.CreateElement("Clamps");
                    foreach (Draw.Clamp.C_Clamp Clamp in Clamps)
                        ClampE.SetAttribute("P" + Clamp.Number.ToString(), Clamp.Position.ToString());
                    // Unlike the other two sides, the left side always writes a Clamps element, so
                    // an empty list appears as an element with no attributes.
                    LeftE.AppendChild(ClampE);

                    foreach (Draw.Preforms.C_Preform Pref in Prefs)
                    {
                        System.Xml.XmlElement PrefE = MyDoc.CreateElement("Preform");
                        PrefE.SetAttribute("Type", Pref.Type.ToString());
                        PrefE.SetAttribute("FileName", Pref.FileName);
                        // The anchor's type, length and position are written as separate
                        // attributes. The reader rebuilds the anchor from these three and the
                        // section's direction.
                        PrefE.SetAttribute("AnchorType", Pref.myAnchor.Type.ToString());
                        PrefE.SetAttribute("AnchorLength", Pref.myAnchor.Length.ToString());
                        PrefE.SetAttribute("AnchorPosition", Pref.myAnchor.Position.ToString());
                        // The saved index is whatever Sort.GetIndex returns for this preform. The
                        // reader assigns it straight to the rebuilt preform's Index property.
                        PrefE.SetAttribute("Index", Sort.GetIndex(Pref).ToString());
                        PrefE.SetAttribute("IsClockWise", Pref.IsClockWise.ToString());
                        PrefE.SetAttribute("StopBefore", Pref.StopBefore.ToString());
                        PrefE.SetAttribute("StopAfter", Pref.StopAfter.ToString());

                        // In this layout the origin point is read from the preform's drawing, and
                        // only imported preforms have one written.
                        if (Pref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                            PrefE.SetAttribute("OriginPoint", Pref.myDrawing.Point.ToString());

                        // Parameters become attributes named after them, with the same naming and
                        // numeric rules as in the bar-list writer.
                        foreach (MyCAM.Classes.Parameter Para in Pref.ListOfParameters)
                            PrefE.SetAttribute(Para.Name, Para.Value.ToString());

                        // A group writes no references, tool or layers of its own. The reader also
                        // never attaches those to a group.
                        if (Pref.Type != Draw.Preforms.C_Preform.TypeOfPreform.Group)
                        {
                            if (Pref.YRef != null)
                            {
                                System.Xml.XmlElement YRef = MyDoc.CreateElement("YRef");
                                foreach (MyCAM.Classes.Parameter Para in Pref.YRef.ListOfSaveParameters)
                                    YRef.SetAttribute(Para.Name, Para.Value.ToString());

                                PrefE.AppendChild(YRef);
                            }
                            if (Pref.ZRef != null)
                            {
                                System.Xml.XmlElement ZRef = MyDoc.CreateElement("ZRef");
                                foreach (MyCAM.Classes.Parameter Para in Pref.ZRef.ListOfSaveParameters)
                                    ZRef.SetAttribute(Para.Name, Para.Value.ToString());

                                PrefE.AppendChild(ZRef);
                            }
                            if (Pref.myTool != null)
                            {
                                System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                ToolE.SetAttribute("Id", Pref.myTool.Id.ToString());
                                ToolE.SetAttribute("RPM", Pref.myTool.RPM.ToString());
                                ToolE.SetAttribute("CutSpeed", Pref.myTool.CutSpeed.ToString());
                                ToolE.SetAttribute("InsertSpeed", Pref.myTool.InsertSpeed.ToString());
                                ToolE.SetAttribute("AirSwitch", Pref.myTool.AirSwitch.ToString());
                                ToolE.SetAttribute("AirPercentage", Pref.myTool.AirPercentage.ToString());
                                ToolE.SetAttribute("OilSwitch", Pref.myTool.OilSwitch.ToString());
                                ToolE.SetAttribute("OilPercentage", Pref.myTool.OilPercentage.ToString());
                                ToolE.SetAttribute("IsClockWise", Pref.myTool.IsClockWise.ToString());

                                PrefE.AppendChild(ToolE);
                            }

                            foreach (Draw.Preforms.C_Layer Lay in Pref.ListOfLayers)
                            {
                                System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                PrefE.AppendChild(LayE);
                            }
                        }
                        else
                        {
                            // Group members also get their index from Sort.GetIndex, so each
                            // sub-preform keeps its own place in the machining order.
                            foreach (Draw.Preforms.C_Preform SubPref in Pref.ListOfPreforms)
                            {
                                System.Xml.XmlElement SubPrefE = MyDoc.CreateElement("SubPreform");
                                SubPrefE.SetAttribute("Type", SubPref.Type.ToString());
                                SubPrefE.SetAttribute("FileName", SubPref.FileName);
                                // GetIndex is called for each member as well as for the group;
                                // both values are stored.
                                SubPrefE.SetAttribute("Index", Sort.GetIndex(SubPref).ToString());
                                SubPrefE.SetAttribute("IsClockWise", SubPref.IsClockWise.ToString());
                                SubPrefE.SetAttribute("StopBefore", SubPref.StopBefore.ToString());
                                SubPrefE.SetAttribute("StopAfter", SubPref.StopAfter.ToString());

                                if (SubPref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                                    SubPrefE.SetAttribute("OriginPoint", SubPref.myDrawing.Point.ToString());

                                foreach (MyCAM.Classes.Parameter Para in SubPref.ListOfParameters)
                                    SubPrefE.SetAttribute(Para.Name, Para.Value.ToString());

                                if (SubPref.myTool != null)
                                {
                                    System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                    ToolE.SetAttribute("Id", SubPref.myTool.Id.ToString());
                                    ToolE.SetAttribute("RPM", SubPref.myTool.RPM.ToString());
                                    ToolE.SetAttribute("CutSpeed", SubPref.myTool.CutSpeed.ToString());
                                    ToolE.SetAttribute("InsertSpeed", SubPref.myTool.InsertSpeed.ToString());
                                    ToolE.SetAttribute("AirSwitch", SubPref.myTool.AirSwitch.ToString());
                                    ToolE.SetAttribute("AirPercentage", SubPref.myTool.AirPercentage.ToString());
                                    ToolE.SetAttribute("OilSwitch", SubPref.myTool.OilSwitch.ToString());
                                    ToolE.SetAttribute("OilPercentage", SubPref.myTool.OilPercentage.ToString());
                                    ToolE.SetAttribute("IsClockWise", SubPref.myTool.IsClockWise.ToString());

                                    SubPrefE.AppendChild(ToolE);
                                }
                                foreach (Draw.Preforms.C_Layer Lay in SubPref.ListOfLayers)
                                {
                                    System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                    LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                    LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                    LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                    SubPrefE.AppendChild(LayE);
                                }

                                PrefE.AppendChild(SubPrefE);
                            }
                        }

                        // The finished preform joins the left section in view order.
                        LeftE.AppendChild(PrefE);
                    }
                }
                {
                    // Same layout as the left side, except that the Profile element is created
                    // only when a profile exists.
                    System.Xml.XmlElement RightE = MyDoc.CreateElement("RightSide");

                    Draw.C_Profile Prof = W_MainWindow.RightView.myMillingData.Profile;
                    List<Draw.Preforms.C_Preform> Prefs = W_MainWindow.RightView.myMillingData.ListOfPreforms;
                    List<Draw.Clamp.C_Clamp> Clamps = W_MainWindow.RightView.myMillingData.ListOfClamps;
                    Project.C_Sort Sort = W_MainWindow.RightView.myMillingData.Sorting;

                    RightE.SetAttribute("AutomaticSort", W_MainWindow.RightView.myMillingData.AutomaticSort.ToString());

                    MyRoot.AppendChild(RightE);

                    // With no profile, the right section has no Profile element, and the reader
                    // leaves the right view without one.
                    if (Prof != null)
                    {
                        System.Xml.XmlElement ProfE = MyDoc.CreateElement("Profile");
                        ProfE.SetAttribute("FileName", Prof.FileName);
                        ProfE.SetAttribute("IsImported", Prof.IsImported.ToString());
                        ProfE.SetAttribute("Width", Prof.Width.ToString());
                        ProfE.SetAttribute("Height", Prof.Height.ToString());
                        ProfE.SetAttribute("Length", Prof.Length.ToString());
                        ProfE.SetAttribute("Thickness", Prof.Thickness.ToString());
                        ProfE.SetAttribute("Angle", Prof.Angle.ToString());
                        ProfE.SetAttribute("IsMirror", Prof.IsMirror.ToString());

                        RightE.AppendChild(ProfE);
                    }

                    // No Clamps element when the list is empty. The reader then leaves this view's
                    // clamps where they already are.
                    if (Clamps.Count > 0)
                    {
                        System.Xml.XmlElement ClampE = MyDoc.CreateElement("Clamps");
                        foreach (Draw.Clamp.C_Clamp Clamp in Clamps)
                            ClampE.SetAttribute("P" + Clamp.Number.ToString(), Clamp.Position.ToString());
                        RightE.AppendChild(ClampE);
                    }

                    foreach (Draw.Preforms.C_Preform Pref in Prefs)
                    {
                        System.Xml.XmlElement PrefE = MyDoc.CreateElement("Preform");
                        PrefE.SetAttribute("Type", Pref.Type.ToString());
                        PrefE.SetAttribute("FileName", Pref.FileName);
                        PrefE.SetAttribute("AnchorType", Pref.myAnchor.Type.ToString());
                        PrefE.SetAttribute("AnchorLength", Pref.myAnchor.Length.ToString());
                        PrefE.SetAttribute("AnchorPosition", Pref.myAnchor.Position.ToString());
                        // Right-side indices come from the right view's own sort object.
                        PrefE.SetAttribute("Index", Sort.GetIndex(Pref).ToString());
                        PrefE.SetAttribute("IsClockWise", Pref.IsClockWise.ToString());
                        PrefE.SetAttribute("StopBefore", Pref.StopBefore.ToString());
                        PrefE.SetAttribute("StopAfter", Pref.StopAfter.ToString());

                        if (Pref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                            PrefE.SetAttribute("OriginPoint", Pref.myDrawing.Point.ToString());

                        foreach (MyCAM.Classes.Parameter Para in Pref.ListOfParameters)
                            PrefE.SetAttribute(Para.Name, Para.Value.ToString());

                        if (Pref.Type != Draw.Preforms.C_Preform.TypeOfPreform.Group)
                        {
                            if (Pref.YRef != null)
                            {
                                System.Xml.XmlElement YRef = MyDoc.CreateElement("YRef");
                                foreach (MyCAM.Classes.Parameter Para in Pref.YRef.ListOfSaveParameters)
                                    YRef.SetAttribute(Para.Name, Para.Value.ToString());

                                PrefE.AppendChild(YRef);
                            }
                            if (Pref.ZRef != null)
                            {
                                System.Xml.XmlElement ZRef = MyDoc.CreateElement("ZRef");
                                foreach (MyCAM.Classes.Parameter Para in Pref.ZRef.ListOfSaveParameters)
                                    ZRef.SetAttribute(Para.Name, Para.Value.ToString());

                                PrefE.AppendChild(ZRef);
                            }
                            if (Pref.myTool != null)
                            {
                                System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                ToolE.SetAttribute("Id", Pref.myTool.Id.ToString());
                                ToolE.SetAttribute("RPM", Pref.myTool.RPM.ToString());
                                ToolE.SetAttribute("CutSpeed", Pref.myTool.CutSpeed.ToString());
                                ToolE.SetAttribute("InsertSpeed", Pref.myTool.InsertSpeed.ToString());
                                ToolE.SetAttribute("AirSwitch", Pref.myTool.AirSwitch.ToString());
                                ToolE.SetAttribute("AirPercentage", Pref.myTool.AirPercentage.ToString());
                                ToolE.SetAttribute("OilSwitch", Pref.myTool.OilSwitch.ToString());
                                ToolE.SetAttribute("OilPercentage", Pref.myTool.OilPercentage.ToString());
                                ToolE.SetAttribute("IsClockWise", Pref.myTool.IsClockWise.ToString());

                                PrefE.AppendChild(ToolE);
                            }

                            foreach (Draw.Preforms.C_Layer Lay in Pref.ListOfLayers)
                            {
                                System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                PrefE.AppendChild(LayE);
                            }
                        }
                        else
                        {
                            foreach (Draw.Preforms.C_Preform SubPref in Pref.ListOfPreforms)
                            {
                                System.Xml.XmlElement SubPrefE = MyDoc.CreateElement("SubPreform");
                                SubPrefE.SetAttribute("Type", SubPref.Type.ToString());
                                SubPrefE.SetAttribute("FileName", SubPref.FileName);
                                SubPrefE.SetAttribute("Index", Sort.GetIndex(SubPref).ToString());
                                SubPrefE.SetAttribute("IsClockWise", SubPref.IsClockWise.ToString());
                                SubPrefE.SetAttribute("StopBefore", SubPref.StopBefore.ToString());
                                SubPrefE.SetAttribute("StopAfter", SubPref.StopAfter.ToString());

                                if (SubPref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                                    SubPrefE.SetAttribute("OriginPoint", SubPref.myDrawing.Point.ToString());

                                foreach (MyCAM.Classes.Parameter Para in SubPref.ListOfParameters)
                                    SubPrefE.SetAttribute(Para.Name, Para.Value.ToString());

                                if (SubPref.myTool != null)
                                {
                                    System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                    ToolE.SetAttribute("Id", SubPref.myTool.Id.ToString());
                                    ToolE.SetAttribute("RPM", SubPref.myTool.RPM.ToString());
                                    ToolE.SetAttribute("CutSpeed", SubPref.myTool.CutSpeed.ToString());
                                    ToolE.SetAttribute("InsertSpeed", SubPref.myTool.InsertSpeed.ToString());
                                    ToolE.SetAttribute("AirSwitch", SubPref.myTool.AirSwitch.ToString());
                                    ToolE.SetAttribute("AirPercentage", SubPref.myTool.AirPercentage.ToString());
                                    ToolE.SetAttribute("OilSwitch", SubPref.myTool.OilSwitch.ToString());
                                    ToolE.SetAttribute("OilPercentage", SubPref.myTool.OilPercentage.ToString());
                                    ToolE.SetAttribute("IsClockWise", SubPref.myTool.IsClockWise.ToString());

                                    SubPrefE.AppendChild(ToolE);
                                }
                                foreach (Draw.Preforms.C_Layer Lay in SubPref.ListOfLayers)
                                {
                                    System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                    LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                    LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                    LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                    SubPrefE.AppendChild(LayE);
                                }

                                PrefE.AppendChild(SubPrefE);
                            }
                        }

                        RightE.AppendChild(PrefE);
                    }
                }
                {
                    // The double view writes its first profile as Profile and its second as
                    // Profile2. The reader always rebuilds the second profile as a right-side
                    // profile.
                    System.Xml.XmlElement DoubleE = MyDoc.CreateElement("DoubleSide");

                    Draw.C_Profile Prof1 = W_MainWindow.DoubleView.myMillingData.Profile;
                    Draw.C_Profile Prof2 = W_MainWindow.DoubleView.myMillingData.Profile2;
                    List<Draw.Preforms.C_Preform> Prefs = W_MainWindow.DoubleView.myMillingData.ListOfPreforms;
                    List<Draw.Clamp.C_Clamp> Clamps = W_MainWindow.DoubleView.myMillingData.ListOfClamps;
                    Project.C_Sort Sort = W_MainWindow.DoubleView.myMillingData.Sorting;

                    DoubleE.SetAttribute("AutomaticSort", W_MainWindow.DoubleView.myMillingData.AutomaticSort.ToString());

                    MyRoot.AppendChild(DoubleE);

                    // Each profile element is created and attached only when that profile exists,
                    // so either or both may be absent.
                    if (Prof1 != null)
                    {
                        System.Xml.XmlElement ProfE = MyDoc.CreateElement("Profile");
                        if (Prof1 != null)
                        {
                            ProfE.SetAttribute("FileName", Prof1.FileName);
                            ProfE.SetAttribute("IsImported", Prof1.IsImported.ToString());
                            ProfE.SetAttribute("Width", Prof1.Width.ToString());
                            ProfE.SetAttribute("Height", Prof1.Height.ToString());
                            ProfE.SetAttribute("Length", Prof1.Length.ToString());
                            ProfE.SetAttribute("Thickness", Prof1.Thickness.ToString());
                            ProfE.SetAttribute("Angle", Prof1.Angle.ToString());
                            ProfE.SetAttribute("IsMirror", Prof1.IsMirror.ToString());
                        }

                        DoubleE.AppendChild(ProfE);
                    }

                    // Profile2 uses the same attributes as Profile, so both readers' profile cases
                    // parse the same fields.
                    if (Prof2 != null)
                    {
                        System.Xml.XmlElement ProfE = MyDoc.CreateElement("Profile2");
                        if (Prof2 != null)
                        {
                            ProfE.SetAttribute("FileName", Prof2.FileName);
                            ProfE.SetAttribute("IsImported", Prof2.IsImported.ToString());
                            ProfE.SetAttribute("Width", Prof2.Width.ToString());
                            ProfE.SetAttribute("Height", Prof2.Height.ToString());
                            ProfE.SetAttribute("Length", Prof2.Length.ToString());
                            ProfE.SetAttribute("Thickness", Prof2.Thickness.ToString());
                            ProfE.SetAttribute("Angle", Prof2.Angle.ToString());
                            ProfE.SetAttribute("IsMirror", Prof2.IsMirror.ToString());
                        }

                        DoubleE.AppendChild(ProfE);
                    }

                    // As on the right side, the Clamps element appears only when the double view
                    // has clamps.
                    if (Clamps.Count > 0)
                    {
                        System.Xml.XmlElement ClampE = MyDoc.CreateElement("Clamps");
                        foreach (Draw.Clamp.C_Clamp Clamp in Clamps)
                            ClampE.SetAttribute("P" + Clamp.Number.ToString(), Clamp.Position.ToString());
                        DoubleE.AppendChild(ClampE);
                    }

                    foreach (Draw.Preforms.C_Preform Pref in Prefs)
                    {
                        System.Xml.XmlElement PrefE = MyDoc.CreateElement("Preform");
                        PrefE.SetAttribute("Type", Pref.Type.ToString());
                        PrefE.SetAttribute("FileName", Pref.FileName);
                        PrefE.SetAttribute("AnchorType", Pref.myAnchor.Type.ToString());
                        PrefE.SetAttribute("AnchorLength", Pref.myAnchor.Length.ToString());
                        PrefE.SetAttribute("AnchorPosition", Pref.myAnchor.Position.ToString());
                        PrefE.SetAttribute("Index", Sort.GetIndex(Pref).ToString());
                        PrefE.SetAttribute("IsClockWise", Pref.IsClockWise.ToString());
                        PrefE.SetAttribute("StopBefore", Pref.StopBefore.ToString());
                        PrefE.SetAttribute("StopAfter", Pref.StopAfter.ToString());

                        if (Pref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                            PrefE.SetAttribute("OriginPoint", Pref.myDrawing.Point.ToString());

                        foreach (MyCAM.Classes.Parameter Para in Pref.ListOfParameters)
                            PrefE.SetAttribute(Para.Name, Para.Value.ToString());

                        if (Pref.Type != Draw.Preforms.C_Preform.TypeOfPreform.Group)
                        {
                            if (Pref.YRef != null)
                            {
                                System.Xml.XmlElement YRef = MyDoc.CreateElement("YRef");
                                foreach (MyCAM.Classes.Parameter Para in Pref.YRef.ListOfSaveParameters)
                                    YRef.SetAttribute(Para.Name, Para.Value.ToString());

                                PrefE.AppendChild(YRef);
                            }
                            if (Pref.ZRef != null)
                            {
                                System.Xml.XmlElement ZRef = MyDoc.CreateElement("ZRef");
                                foreach (MyCAM.Classes.Parameter Para in Pref.ZRef.ListOfSaveParameters)
                                    ZRef.SetAttribute(Para.Name, Para.Value.ToString());

                                PrefE.AppendChild(ZRef);
                            }
                            if (Pref.myTool != null)
                            {
                                System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                ToolE.SetAttribute("Id", Pref.myTool.Id.ToString());
                                ToolE.SetAttribute("RPM", Pref.myTool.RPM.ToString());
                                ToolE.SetAttribute("CutSpeed", Pref.myTool.CutSpeed.ToString());
                                ToolE.SetAttribute("InsertSpeed", Pref.myTool.InsertSpeed.ToString());
                                ToolE.SetAttribute("AirSwitch", Pref.myTool.AirSwitch.ToString());
                                ToolE.SetAttribute("AirPercentage", Pref.myTool.AirPercentage.ToString());
                                ToolE.SetAttribute("OilSwitch", Pref.myTool.OilSwitch.ToString());
                                ToolE.SetAttribute("OilPercentage", Pref.myTool.OilPercentage.ToString());
                                ToolE.SetAttribute("IsClockWise", Pref.myTool.IsClockWise.ToString());

                                PrefE.AppendChild(ToolE);
                            }

                            foreach (Draw.Preforms.C_Layer Lay in Pref.ListOfLayers)
                            {
                                System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                PrefE.AppendChild(LayE);
                            }
                        }
                        else
                        {
                            foreach (Draw.Preforms.C_Preform SubPref in Pref.ListOfPreforms)
                            {
                                System.Xml.XmlElement SubPrefE = MyDoc.CreateElement("SubPreform");
                                SubPrefE.SetAttribute("Type", SubPref.Type.ToString());
                                SubPrefE.SetAttribute("FileName", SubPref.FileName);
                                SubPrefE.SetAttribute("Index", Sort.GetIndex(SubPref).ToString());
                                SubPrefE.SetAttribute("IsClockWise", SubPref.IsClockWise.ToString());
                                SubPrefE.SetAttribute("StopBefore", SubPref.StopBefore.ToString());
                                SubPrefE.SetAttribute("StopAfter", SubPref.StopAfter.ToString());

                                if (SubPref.Type == Draw.Preforms.C_Preform.TypeOfPreform.Imported)
                                    SubPrefE.SetAttribute("OriginPoint", SubPref.myDrawing.Point.ToString());

                                foreach (MyCAM.Classes.Parameter Para in SubPref.ListOfParameters)
                                    SubPrefE.SetAttribute(Para.Name, Para.Value.ToString());

                                if (SubPref.myTool != null)
                                {
                                    System.Xml.XmlElement ToolE = MyDoc.CreateElement("Tool");
                                    ToolE.SetAttribute("Id", SubPref.myTool.Id.ToString());
                                    ToolE.SetAttribute("RPM", SubPref.myTool.RPM.ToString());
                                    ToolE.SetAttribute("CutSpeed", SubPref.myTool.CutSpeed.ToString());
                                    ToolE.SetAttribute("InsertSpeed", SubPref.myTool.InsertSpeed.ToString());
                                    ToolE.SetAttribute("AirSwitch", SubPref.myTool.AirSwitch.ToString());
                                    ToolE.SetAttribute("AirPercentage", SubPref.myTool.AirPercentage.ToString());
                                    ToolE.SetAttribute("OilSwitch", SubPref.myTool.OilSwitch.ToString());
                                    ToolE.SetAttribute("OilPercentage", SubPref.myTool.OilPercentage.ToString());
                                    ToolE.SetAttribute("IsClockWise", SubPref.myTool.IsClockWise.ToString());

                                    SubPrefE.AppendChild(ToolE);
                                }
                                foreach (Draw.Preforms.C_Layer Lay in SubPref.ListOfLayers)
                                {
                                    System.Xml.XmlElement LayE = MyDoc.CreateElement("Layer");
                                    LayE.SetAttribute("Depth", Lay.Depth.ToString());
                                    LayE.SetAttribute("Distance", Lay.Distance.ToString());
                                    LayE.SetAttribute("Steps", Lay.Steps.ToString());

                                    SubPrefE.AppendChild(LayE);
                                }

                                PrefE.AppendChild(SubPrefE);
                            }
                        }

                        DoubleE.AppendChild(PrefE);
                    }
                }


                // One write for all three sections, after every view has been serialized. A
                // failure in any section means no file is written.
                MyDoc.Save(myPath);

                // Same static message flag as in the bar-list writer.
                if (ShowMsg) C_States.Add(C_States.TypeState.SuccessfulSave);
            }
            catch (Exception ex)
            {
                // Save failures in any of the three sections end here with one ErrorSaving state.
                C_States.Add(C_States.TypeState.ErrorSaving, C_States.FileError(myPath, ex.Message));
            }
        }

        /// <summary>
        /// Loads a project from path, or only posts NeedToActivateLicense when the license is not
        /// active. Unless insertProject is true, the three views and the list of cuts are cleared,
        /// and the title and last-project settings updated, all before the worker starts. With
        /// insertProject the file's content is added to what is already loaded. Reading happens on
        /// a worker, so the method returns before the project appears.
        /// </summary>
        public static async void Open(string path, bool alsoCutting = false, bool insertProject = false)
        {
            if (C_Program.LicenseActivated)
            {
                // The worker gets the path as its argument, as a later Open or Save replaces this
                // static field.
                myPath = path;
                // Stored for the bar-list reader, which decides from it whether to clear the
                // existing bars.
                InsertProject = insertProject;

                    // An insert keeps what the views already hold.
                    if (!insertProject) W_MainWindow.LeftView.Clear();
                    if (!insertProject) W_MainWindow.RightView.Clear();
                    if (!insertProject) W_MainWindow.DoubleView.Clear();
                // The list of cuts is cleared together with the views, so a normal open replaces
                // both.
                if (!insertProject) CuttingAndMilling.C_ListOfCuts.Clear();

                // The three views take the new path even on an insert, so afterwards they report
                // the inserted file's path.
                W_MainWindow.LeftView.myMillingData.FileName = path;
                W_MainWindow.RightView.myMillingData.FileName = path;
                W_MainWindow.DoubleView.myMillingData.FileName = path;

                // Title, list file name and last-project settings change only on a normal open. An
                // insert leaves them pointing at the current project.
                if (!insertProject) 
                {
                    System.Windows.Application.Current.MainWindow.Title = "MyCAM - " + System.IO.Path.GetFileName(path);
                    CuttingAndMilling.C_ListOfCuts.FileName = path;
                    Settings.C_AppSettings.Current.LastProject = path;
                    Settings.C_AppSettings.Current.IsProjectAlsoCutting = alsoCutting;
                    // Awaited before the worker is created, so on a normal open the settings are
                    // stored before reading begins. On an insert nothing is awaited and the worker
                    // starts at once.
                    await Settings.C_AppSettings.Save(false, true);
                }

                System.ComponentModel.BackgroundWorker myWorker = new System.ComponentModel.BackgroundWorker();

                // Same choice as in Save: the bar-list reader is used only when the machine also
                // cuts and the caller passed alsoCutting.
                if (Settings.C_AppSettings.Current.IsAlsoCuttingMachine & alsoCutting)
                {
                    myWorker.DoWork += MyOpenWorker_CuttingAndMilling_DoWork;
                    // The left view is marked as opened from the list of cuts, even on an insert.
                    // The completion handler refreshes that list once reading ends.
                    W_MainWindow.LeftView.myMillingData.IsOpenedFromListOfCuts = true;
                    myWorker.RunWorkerCompleted += MyOpenWorker_CuttingAndMilling_RunWorkerCompleted;
                }
                else 
                {
                    myWorker.DoWork += MyOpenWorker_OnlyMilling_DoWork;
                    // A milling-only open clears the mark, but an insert keeps the current value.
                    if(!insertProject) W_MainWindow.LeftView.myMillingData.IsOpenedFromListOfCuts = false;
                }

                // The path goes to the worker as its argument, so a later call that changes the
                // static field cannot redirect this read.
                myWorker.RunWorkerAsync(path);
            }
            else C_States.Add(C_States.TypeState.NeedToActivateLicense);
        }
        /// <summary>
        /// Reads the bar-list layout into C_ListOfCuts.ListOfBars by streaming elements in document
        /// order. Each element is attached to the latest object of the level above: a Cut to the
        /// last Bar, MillingData and Profile to the last Cut, a Preform to that milling data, and a
        /// SubPreform to the last Preform. Attribute values are converted with Convert under the
        /// current culture. A child before its parent finds a null reference and the read stops
        /// with ErrorOpening, but everything added until then stays in the list.
        /// </summary>
        private static void MyOpenWorker_CuttingAndMilling_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Local copy of the path from the worker argument; it shadows the static field.
            string myPath = (string)e.Argument!;
            try
            {
                C_Program.Refresh();

                using System.Xml.XmlTextReader MyTxtReader = new System.Xml.XmlTextReader(myPath);
                // The DTD is ignored, and with a null resolver no external resource is fetched
                // while reading.
                MyTxtReader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                MyTxtReader.XmlResolver = null;

                CuttingAndMilling.NoGraphics.NG_Preform Pref = null;
                // The last Preform or SubPreform read: Tool and Layer elements attach to it.
                CuttingAndMilling.NoGraphics.NG_Preform Target = null;

                // The old bars are dropped before reading, so the list holds only this file's
                // bars, unless the project is inserted.
                if (!InsertProject) CuttingAndMilling.C_ListOfCuts.ListOfBars.Clear();
                C_Program.Refresh();

                // Current bar and cut. They stay set until the next Bar or Cut start tag, since
                // end tags are never looked at.
                CuttingAndMilling.C_Bar Bar = null;
                CuttingAndMilling.C_Cut Cut = null;

                // Only Element nodes are handled; end tags, text and whitespace are skipped.
                // Nesting is therefore inferred from order alone, not from where an element
                // closes.
                while (MyTxtReader.Read())
                {
                    if (MyTxtReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (MyTxtReader.Name)
                        {
                            case "Bar":
                                Bar = new CuttingAndMilling.C_Bar();

                                // MoveToNextAttribute walks the element's attributes in file order
                                // and returns false after the last one. Names without a case are
                                // skipped.
                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "Profile":
                                            Bar.Profile = MyTxtReader.Value;
                                            break;

                                        case "Length":
                                            Bar.Length = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Angle":
                                            Bar.Angle = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "IsMirror":
                                            Bar.IsMirror = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                // The bar is added as soon as its start tag is read; its cuts are
                                // appended to it afterwards.
                                CuttingAndMilling.C_ListOfCuts.ListOfBars.Add(Bar);
                                break;

                            case "Cut":
                                Cut = new CuttingAndMilling.C_Cut(false);

                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "Code":
                                            Cut.Code = MyTxtReader.Value;
                                            break;

                                        case "Length":
                                            Cut.Length = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "LeftAng":
                                            Cut.LeftAng = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "RightAng":
                                            Cut.RightAng = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Typography":
                                            Cut.Typography = MyTxtReader.Value;
                                            break;

                                        case "Customer":
                                            Cut.Customer = MyTxtReader.Value;
                                            break;

                                        case "IsDone":
                                            Cut.IsDone = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                // The cut goes into the bar most recently read. A Cut with no Bar
                                // before it throws here.
                                Bar.ListOfCuts.Add(Cut);
                                break;

                            case "MillingData":
                                // A new milling data object replaces whatever the cut held, so the
                                // profile and preforms read next go into this one.
                                Cut.myMillingData = new CuttingAndMilling.NoGraphics.NG_MillingData();
                                // MoveToAttribute returns false and leaves the reader on the
                                // element when the attribute is missing. The current name is then
                                // MillingData, so the check skips the assignment and AutomaticSort
                                // keeps the default of the new object.
                                MyTxtReader.MoveToAttribute("AutomaticSort");
                                if (MyTxtReader.Name == "AutomaticSort")
                                    Cut.myMillingData.AutomaticSort = Convert.ToBoolean(MyTxtReader.Value);
                                break;

                            case "Profile":
                                // The profile always belongs to the last cut, and a second Profile
                                // element for the same cut replaces the first.
                                Cut.myMillingData.Profile = new CuttingAndMilling.NoGraphics.NG_Profile();

                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "FileName":
                                            Cut.myMillingData.Profile.FileName = MyTxtReader.Value;
                                            break;

                                        case "IsImported":
                                            Cut.myMillingData.Profile.IsImported = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "Width":
                                            Cut.myMillingData.Profile.Width = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Height":
                                            Cut.myMillingData.Profile.Height = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Length":
                                            Cut.myMillingData.Profile.Length = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Thickness":
                                            Cut.myMillingData.Profile.Thickness = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Angle":
                                            Cut.myMillingData.Profile.Angle = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "IsMirror":
                                            Cut.myMillingData.Profile.IsMirror = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                break;

                            case "Preform":
                                // A new preform for each Preform start tag. It becomes the target
                                // of the YRef, ZRef and SubPreform elements that follow.
                                Pref = new CuttingAndMilling.NoGraphics.NG_Preform();

                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "FileName":
                                            Pref.FileName = MyTxtReader.Value;
                                            break;

                                        case "Type":
                                            // The type name is resolved through C_Preform.GetType,
                                            // which this reader calls with the attribute value as
                                            // written.
                                            Pref.Type = Draw.Preforms.C_Preform.GetType(MyTxtReader.Value);
                                            break;

                                        case "AnchorType":
                                            Pref.AnchorType = Optimizers.Anchors.C_Anchor.GetType(MyTxtReader.Value);
                                            break;

                                        case "AnchorLength":
                                            Pref.AnchorLength = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "AnchorPosition":
                                            Pref.AnchorPosition = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Index":
                                            Pref.Index = Convert.ToInt32(MyTxtReader.Value);
                                            break;

                                        case "IsClockWise":
                                            Pref.IsClockWise = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "StopBefore":
                                            Pref.StopBefore = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "StopAfter":
                                            Pref.StopAfter = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "OriginPoint":
                                            Pref.OriginPoint = MyCAD.C_Drawing.GetPoint(MyTxtReader.Value);
                                            break;

                                        default:
                                            // Any attribute without a case becomes a parameter
                                            // with that name and a numeric value. A non-numeric
                                            // value throws and aborts the read.
                                            Pref.ListOfParameters.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));
                                            break;
                                    }
                                }

                                // Preforms are appended in file order to the last cut's milling
                                // data.
                                Cut.myMillingData.ListOfPreforms.Add(Pref);
                                Target = Pref;
                                break;

                            case "SubPreform":
                            {
                                CuttingAndMilling.NoGraphics.NG_Preform SubPref = new CuttingAndMilling.NoGraphics.NG_Preform();

                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "FileName":
                                            SubPref.FileName = MyTxtReader.Value;
                                            break;

                                        case "Type":
                                            SubPref.Type = Draw.Preforms.C_Preform.GetType(MyTxtReader.Value);
                                            break;

                                        case "Index":
                                            SubPref.Index = Convert.ToInt32(MyTxtReader.Value);
                                            break;

                                        case "IsClockWise":
                                            SubPref.IsClockWise = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "StopBefore":
                                            SubPref.StopBefore = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "StopAfter":
                                            SubPref.StopAfter = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "OriginPoint":
                                            SubPref.OriginPoint = MyCAD.C_Drawing.GetPoint(MyTxtReader.Value);
                                            break;

                                        default:
                                            SubPref.ListOfParameters.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));
                                            break;
                                    }
                                }

                                // A SubPreform goes into the last Preform's list; the writer
                                // produces these only inside groups.
                                Pref.ListOfPreforms.Add(SubPref);
                                Target = SubPref;
                                break;
                            }

                            // YRef and ZRef attach to the last Preform element, Tool and Layer to
                            // the last Preform or SubPreform, so a sub-preform keeps its own.
                            case "YRef":
                            {
                                // Every attribute of a reference becomes a numeric save parameter,
                                // mirroring how the writer emits ListOfSaveParameters.
                                CuttingAndMilling.NoGraphics.NG_Reference YRef = new CuttingAndMilling.NoGraphics.NG_Reference();

                                while (MyTxtReader.MoveToNextAttribute())
                                    YRef.ListOfSaveParameters.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));

                                // Attached to the last Preform, not to Target, so a reference
                                // inside a sub-preform would land on the group.
                                Pref.YRef = YRef;
                                break;
                            }

                            case "ZRef":
                            {
                                CuttingAndMilling.NoGraphics.NG_Reference ZRef = new CuttingAndMilling.NoGraphics.NG_Reference();

                                while (MyTxtReader.MoveToNextAttribute())
                                    ZRef.ListOfSaveParameters.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));

                                Pref.ZRef = ZRef;
                                break;
                            }

                            case "Tool":
                            {
                                // A new tool for each Tool element, with unlisted attributes
                                // ignored. Fields absent from the file keep the tool's defaults.
                                Tools.C_CustomTool myTool = new Tools.C_CustomTool();

                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "Id":
                                            myTool.Id = Convert.ToInt32(MyTxtReader.Value);
                                            break;

                                        case "RPM":
                                            myTool.RPM = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "CutSpeed":
                                            myTool.CutSpeed = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "InsertSpeed":
                                            myTool.InsertSpeed = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "AirSwitch":
                                            myTool.AirSwitch = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "AirPercentage":
                                            myTool.AirPercentage = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "OilSwitch":
                                            myTool.OilSwitch = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        case "OilPercentage":
                                            myTool.OilPercentage = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "IsClockWise":
                                            myTool.IsClockWise = Convert.ToBoolean(MyTxtReader.Value);
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                Target.myTool = myTool;
                                break;
                            }

                            case "Layer":
                            {
                                // A missing layer attribute stays 0: a Layer with only Depth="3"
                                // yields depth 3, distance 0 and steps 0.
                                double Depth = 0;
                                double Distance = 0;
                                double Steps = 0;

                                while (MyTxtReader.MoveToNextAttribute())
                                {
                                    switch (MyTxtReader.Name)
                                    {
                                        case "Depth":
                                            Depth = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Distance":
                                            Distance = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        case "Steps":
                                            Steps = Convert.ToDouble(MyTxtReader.Value);
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                // Layers are appended in file order to Target, the last Preform or
                                // SubPreform read.
                                Target.ListOfLayers.Add(new CuttingAndMilling.NoGraphics.NG_Layer(Depth, Distance, Steps));
                                break;
                            }

                            default:
                                break;
                        }
                    }
                }

                // Close is called explicitly. The using declaration also disposes the reader when
                // the try block ends, including after an exception.
                MyTxtReader.Close();
            }
            catch (Exception ex)
            {
                // The error carries the path and message. Bars and cuts already read are not
                // removed.
                C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(myPath, ex.Message));
            }
        }
        /// <summary>
        /// Runs after DoWork returns, including after a caught error, and refreshes the list of
        /// cuts. A BackgroundWorker raises this event through the synchronization context of the
        /// thread that started it, so when started from the UI thread it runs there.
        /// </summary>
        private static void MyOpenWorker_CuttingAndMilling_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            MyCAM.CuttingAndMilling.C_ListOfCuts.Refresh();
        }
        /// <summary>
        /// Reads the three-view layout straight into the views. A side element selects the view and
        /// direction, and each element up to the next side element goes into that view. Preforms
        /// and sub-preforms are built from their collected attributes, and Tool, Layer, YRef and
        /// ZRef attach to the last one built. A group is assembled when its closing Preform tag
        /// arrives, from the sub-preforms gathered since its start tag. After the loop all three
        /// views are updated again.
        /// </summary>
        private static void MyOpenWorker_OnlyMilling_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Local copy of the path from the worker argument; it shadows the static field.
            string myPath = (string)e.Argument!;
            try
            {
                C_Program.Refresh();

                using System.Xml.XmlTextReader MyTxtReader = new System.Xml.XmlTextReader(myPath);
                MyTxtReader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                MyTxtReader.XmlResolver = null;

                // Type from the last Preform start tag. It is kept across elements so that the
                // closing tag can tell whether a group must be built. Its starting value, Group,
                // applies only until the first Preform with a Type attribute.
                Draw.Preforms.C_Preform.TypeOfPreform _myTypePref = Draw.Preforms.C_Preform.TypeOfPreform.Group;
                // Sub-preforms collected for the group being read; cleared at each group start
                // tag.
                List<Draw.Preforms.C_Preform> _listOfSubPrefs = new List<Draw.Preforms.C_Preform>();
                // Last preform or sub-preform built, and the target of the reference, Tool and
                // Layer elements that follow.
                Draw.Preforms.C_Preform _myPref = null;
                // Anchor for the group being read. A new anchor is created at each group start tag
                // and handed to the group when its closing tag is reached.
                Optimizers.Anchors.C_Anchor _myAnchor = new Optimizers.Anchors.C_Anchor();

                // False in the left and double sections and true in the right one. It is passed to
                // profiles, preforms and anchors as their right-side flag.
                bool _flowDirection = false;

                // Group offset, taken from the group's X, Y and Z parameters and applied with Move
                // when the group is built.
                double _x = 0;
                double _y = 0;
                double _z = 0;

                while (MyTxtReader.Read())
                {
                    // Start tags build objects, and end tags are used only to close groups.
                    switch (MyTxtReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:

                            switch (MyTxtReader.Name)
                            {
                                case "LeftSide":
                                    // From here on, elements go into the left view until another
                                    // side element appears.
                                    myView = W_MainWindow.LeftView;
                                    _flowDirection = false;

                                    // MoveToAttribute leaves the reader on the element when
                                    // AutomaticSort is missing, so the name check skips the
                                    // assignment and the view keeps its current value.
                                    MyTxtReader.MoveToAttribute("AutomaticSort");
                                    if (MyTxtReader.Name == "AutomaticSort")
                                        myView.myMillingData.AutomaticSort = Convert.ToBoolean(MyTxtReader.Value);

                                    break;

                                case "RightSide":
                                    myView = W_MainWindow.RightView;
                                    // Only the right section sets the direction flag to true.
                                    _flowDirection = true;

                                    MyTxtReader.MoveToAttribute("AutomaticSort");
                                    if (MyTxtReader.Name == "AutomaticSort")
                                        myView.myMillingData.AutomaticSort = Convert.ToBoolean(MyTxtReader.Value);

                                    break;

                                case "DoubleSide":
                                    myView = W_MainWindow.DoubleView;
                                    // The double view is read with the left-side direction; only
                                    // its second profile is forced to the right side.
                                    _flowDirection = false;

                                    MyTxtReader.MoveToAttribute("AutomaticSort");
                                    if (MyTxtReader.Name == "AutomaticSort")
                                        myView.myMillingData.AutomaticSort = Convert.ToBoolean(MyTxtReader.Value);

                                    break;

                                case "Profile":
                                {
                                    // Defaults used when an attribute is missing: a 50 by 50
                                    // section, 1000 long, 2 thick, angle 0, not imported and not
                                    // mirrored, with an empty file name.
                                    double width = 50;
                                    double height = 50;
                                    double length = 1000;
                                    double thickness = 2;
                                    double angle = 0;
                                    bool isImported = false;
                                    bool isMirror = false;
                                    string fileName = "";

                                    while (MyTxtReader.MoveToNextAttribute())
                                    {
                                        switch (MyTxtReader.Name)
                                        {
                                            case "FileName":
                                                fileName = MyTxtReader.Value;
                                                break;

                                            case "IsImported":
                                                isImported = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "Width":
                                                width = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Height":
                                                height = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Length":
                                                length = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Thickness":
                                                thickness = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Angle":
                                                angle = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "IsMirror":
                                                isMirror = Convert.ToBoolean(MyTxtReader.Value);
                                                break;
                                        }
                                    }

                                    // An imported profile is opened from the profiles folder by
                                    // file name, then extruded to the saved length with the mirror
                                    // flag and rotated by the saved angle. If OpenProfile leaves
                                    // the view without a profile, these steps are skipped.
                                    // Otherwise the profile is rebuilt from width, height, length,
                                    // thickness, angle and the section's direction, and inserted.
                                    if(isImported)
                                    {
                                        myView.OpenProfile(System.IO.Path.Combine(C_Program.PathProfiles, fileName));
                                        if(myView.myMillingData.Profile != null)
                                        {
                                            // The side flag comes from the enclosing section and
                                            // is set before the geometry is extruded and rotated.
                                            myView.myMillingData.Profile.IsRightSide = _flowDirection;
                                            myView.myMillingData.Profile.Extrude(length, isMirror);
                                            myView.myMillingData.Profile.Rotate(angle);
                                            myView.Update(true);
                                        }
                                    }
                                    else myView.Insert(new Draw.C_Profile(myView.myRoot, width, height, length, thickness, angle, _flowDirection), true);

                                    break;
                                }

                                // Profile2 reads the same attributes and defaults as Profile, but
                                // always builds a right-side profile, whatever section it is in.
                                // The writer emits it only in the double section.
                                case "Profile2":
                                {
                                    double width = 50;
                                    double height = 50;
                                    double length = 1000;
                                    double thickness = 2;
                                    double angle = 0;
                                    bool isImported = false;
                                    bool isMirror = false;
                                    string fileName = "";

                                    while (MyTxtReader.MoveToNextAttribute())
                                    {
                                        switch (MyTxtReader.Name)
                                        {
                                            case "FileName":
                                                fileName = MyTxtReader.Value;
                                                break;

                                            case "IsImported":
                                                isImported = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "Width":
                                                width = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Height":
                                                height = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Length":
                                                length = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Thickness":
                                                thickness = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Angle":
                                                angle = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "IsMirror":
                                                isMirror = Convert.ToBoolean(MyTxtReader.Value);
                                                break;
                                        }
                                    }

                                    if(isImported)
                                    {
                                        // The imported second profile is built from a drawing
                                        // loaded from the profiles folder and assigned directly,
                                        // instead of going through OpenProfile.
                                        myView.myMillingData.Profile2 = new Draw.C_Profile(myView.myRoot, new MyCAD.C_Drawing(System.IO.Path.Combine(C_Program.PathProfiles, fileName)), fileName, false);
                                        if (myView.myMillingData.Profile2 != null)
                                        {
                                            myView.myMillingData.Profile2.IsRightSide = true;
                                            myView.myMillingData.Profile2.Extrude(length, isMirror);
                                            myView.myMillingData.Profile2.Rotate(angle);
                                            myView.Update(true);
                                        }
                                    }
                                    else
                                    {
                                        myView.myMillingData.Profile2 = new Draw.C_Profile(myView.myRoot, width, height, length, thickness, angle, true);
                                        myView.Update(true);
                                    }

                                    break;
                                }

                                case "Clamps":
                                {
                                    // Positions in attribute order. The P-numbers in the names are
                                    // not read, so values are matched to clamps by their place in
                                    // the view's list.
                                    List<double> listOfPosis = new List<double>();

                                    while (MyTxtReader.MoveToNextAttribute())
                                        listOfPosis.Add(Convert.ToDouble(MyTxtReader.Value));

                                    // The view's existing clamps are moved; none are added or
                                    // removed. The first ones take the saved positions in order,
                                    // and each extra clamp goes 100 past the previous one. Saved
                                    // 200 and 800 with four clamps give 200, 800, 900 and 1000,
                                    // provided each Move keeps the requested value, since last is
                                    // read back from the clamp. Saved positions beyond the number
                                    // of clamps are ignored.
                                    int cId = 0;
                                    double last = 0;
                                    foreach (Draw.Clamp.C_Clamp Clamp in myView.myMillingData.ListOfClamps)
                                    {
                                        if (cId < listOfPosis.Count)
                                        {
                                            Clamp.Move(listOfPosis[cId]);
                                            last = Clamp.Position;
                                            cId++;
                                        }
                                        else
                                        {
                                            // If no saved position has been applied, last starts
                                            // at 0, so a view with clamps and an empty Clamps
                                            // element gets them at 100, 200, 300 and so on.
                                            last += 100;
                                            Clamp.Move(last);
                                        }
                                    }

                                    break;
                                }

                                case "Preform":
                                {
                                    // Defaults for a Preform with missing attributes: no anchor,
                                    // index -1, the clockwise and stop flags false, and a centre
                                    // origin.
                                    string fileName = "";
                                    List<Parameter> myList = new List<Parameter>();
                                    Optimizers.Anchors.C_Anchor.TypeOfAnchor myAnchorType = Optimizers.Anchors.C_Anchor.TypeOfAnchor.None;
                                    double anchorLength = 0;
                                    double anchorPosition = 0;
                                    int myIdx = -1;
                                    bool myIsClockWise = false;
                                    bool myStopBefore = false;
                                    bool myStopAfter = false;
                                    MyCAM.MyCAD.C_Drawing.OriginPoint myOriginPoint = MyCAM.MyCAD.C_Drawing.OriginPoint.Center;

                                    while (MyTxtReader.MoveToNextAttribute())
                                    {
                                        switch (MyTxtReader.Name)
                                        {
                                            case "FileName":
                                                fileName = MyTxtReader.Value;
                                                break;

                                            case "Type":
                                                // The type goes straight into the shared field,
                                                // which the matching closing tag checks later.
                                                _myTypePref = Draw.Preforms.C_Preform.GetType(MyTxtReader.Value);
                                                break;

                                            case "AnchorType":
                                                myAnchorType = Optimizers.Anchors.C_Anchor.GetType(MyTxtReader.Value);
                                                break;

                                            case "AnchorLength":
                                                anchorLength = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "AnchorPosition":
                                                anchorPosition = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Index":
                                                myIdx = Convert.ToInt32(MyTxtReader.Value);
                                                break;

                                            case "IsClockWise":
                                                myIsClockWise = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "StopBefore":
                                                myStopBefore = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "StopAfter":
                                                myStopAfter = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "OriginPoint":
                                                myOriginPoint = MyCAD.C_Drawing.GetPoint(MyTxtReader.Value);
                                                break;

                                            default:
                                                // Unknown attributes become numeric parameters; a
                                                // non-numeric value throws and ends the read with
                                                // ErrorOpening.
                                                myList.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));
                                                break;
                                        }
                                    }

                                    // Three paths. A group only records its offset and anchor and
                                    // waits for its closing tag. An imported preform is opened
                                    // from the preforms folder and configured. Every other type is
                                    // built from its parameters and inserted.
                                    switch (_myTypePref)
                                    {
                                        case Draw.Preforms.C_Preform.TypeOfPreform.Group:
                                            // Clearing here starts a fresh member list for each
                                            // group.
                                            _listOfSubPrefs.Clear();

                                            // Only X, Y and Z of a group's parameters are used;
                                            // any others on the group element are ignored.
                                            _x = myList.FirstOrDefault(x => x.Name == "X").Value;
                                            _y = myList.FirstOrDefault(x => x.Name == "Y").Value;
                                            _z = myList.FirstOrDefault(x => x.Name == "Z").Value;
                                            _myAnchor = new Optimizers.Anchors.C_Anchor();
                                            _myAnchor.Set(myAnchorType, anchorPosition, anchorLength, _flowDirection);
                                            break;

                                        case Draw.Preforms.C_Preform.TypeOfPreform.Imported:

                                            // If OpenPreform returns null, nothing is configured
                                            // for this preform and _myPref keeps its previous
                                            // value.
                                            Draw.Preforms.C_Preform importedPref = myView.OpenPreform(System.IO.Path.Combine(C_Program.PathPreforms, fileName));
                                            if (importedPref != null)
                                            {
                                                // Anchor, origin and side are set before Draw
                                                // applies the saved parameters. The index, direction
                                                // and stop flags are assigned after the view update,
                                                // and Refresh comes last.
                                                importedPref.myAnchor.Set(myAnchorType, anchorPosition, anchorLength, _flowDirection);
                                                importedPref.myDrawing.Point = myOriginPoint;
                                                importedPref.IsRightSide = _flowDirection;
                                                importedPref.Draw(myList);
                                                myView.Update(true);
                                                importedPref.Index = myIdx;
                                                importedPref.IsClockWise = myIsClockWise;
                                                importedPref.StopBefore = myStopBefore;
                                                importedPref.StopAfter = myStopAfter;
                                                importedPref.Refresh();
                                                _myPref = importedPref;
                                            }

                                            break;

                                        default:
                                            // Built from its type and parameters, configured,
                                            // refreshed and inserted into the view. Tool and Layer
                                            // elements that follow update it through _myPref.
                                            _myPref = new Draw.Preforms.C_Preform(myView.myRoot, _myTypePref, myList);
                                            _myPref.IsRightSide = _flowDirection;
                                            _myPref.myAnchor.Set(myAnchorType, anchorPosition, anchorLength, _flowDirection);
                                            _myPref.Index = myIdx;
                                            _myPref.IsClockWise = myIsClockWise;
                                            _myPref.StopBefore = myStopBefore;
                                            _myPref.StopAfter = myStopAfter;
                                            _myPref.Refresh();
                                            myView.Insert(_myPref);
                                            break;
                                    }

                                    break;
                                }

                                case "SubPreform":
                                {
                                    string myFileName = "";
                                    // Sub-preform defaults: index -1, the clockwise and stop flags
                                    // false, and a centre origin. The type defaults to Circle.
                                    int myIndex = -1;
                                    bool sIsClockWise = false;
                                    bool sStopBefore = false;
                                    bool sStopAfter = false;
                                    MyCAM.MyCAD.C_Drawing.OriginPoint myOP = MyCAM.MyCAD.C_Drawing.OriginPoint.Center;
                                    List<Parameter> listOfSingles = new List<Parameter>();
                                    Draw.Preforms.C_Preform.TypeOfPreform myType = Draw.Preforms.C_Preform.TypeOfPreform.Circle;

                                    while (MyTxtReader.MoveToNextAttribute())
                                    {
                                        switch (MyTxtReader.Name)
                                        {
                                            case "FileName":
                                                myFileName = MyTxtReader.Value;
                                                break;

                                            case "Type":
                                                myType = Draw.Preforms.C_Preform.GetType(MyTxtReader.Value);
                                                break;

                                            case "Index":
                                                myIndex = Convert.ToInt32(MyTxtReader.Value);
                                                break;

                                            case "IsClockWise":
                                                sIsClockWise = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "StopBefore":
                                                sStopBefore = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "StopAfter":
                                                sStopAfter = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "OriginPoint":
                                                myOP = MyCAD.C_Drawing.GetPoint(MyTxtReader.Value);
                                                break;

                                            default:
                                                listOfSingles.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));
                                                break;
                                        }
                                    }

                                    // Sub-preforms are collected for the group. A non-imported one
                                    // is only constructed here and is not inserted into the view.
                                    // An imported one comes from OpenPreform on the view.
                                    switch (myType)
                                    {
                                        case Draw.Preforms.C_Preform.TypeOfPreform.Imported:

                                            Draw.Preforms.C_Preform importedSubPref = myView.OpenPreform(System.IO.Path.Combine(C_Program.PathPreforms, myFileName));
                                            if (importedSubPref != null)
                                            {
                                                importedSubPref.myDrawing.Point = myOP;
                                                importedSubPref.IsRightSide = _flowDirection;
                                                importedSubPref.Draw(listOfSingles);
                                                importedSubPref.Index = myIndex;
                                                importedSubPref.IsClockWise = sIsClockWise;
                                                importedSubPref.StopBefore = sStopBefore;
                                                importedSubPref.StopAfter = sStopAfter;
                                                // Only a successfully opened imported sub-preform
                                                // joins the group list.
                                                _listOfSubPrefs.Add(importedSubPref);
                                                _myPref = importedSubPref;
                                            }

                                            break;

                                        default:
                                            _myPref = new Draw.Preforms.C_Preform(myView.myRoot, myType, listOfSingles);
                                            _myPref.IsRightSide = _flowDirection;
                                            _myPref.Index = myIndex;
                                            _myPref.IsClockWise = sIsClockWise;
                                            _myPref.StopBefore = sStopBefore;
                                            _myPref.StopAfter = sStopAfter;
                                            // The new sub-preform also becomes _myPref, so its
                                            // Tool and Layer elements attach to it.
                                            _listOfSubPrefs.Add(_myPref);
                                            break;
                                    }

                                    break;
                                }

                                case "YRef":
                                {
                                    List<Parameter> listOfYRef = new List<Parameter>();

                                    while (MyTxtReader.MoveToNextAttribute())
                                        listOfYRef.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));

                                    // The reference goes to the last preform built and is created
                                    // in the current view's root on the Y axis. A YRef before any
                                    // preform finds _myPref null and ends the read with
                                    // ErrorOpening.
                                    _myPref.YRef = new Draw.C_Reference(myView.myRoot, listOfYRef, Draw.C_Draw.Axis.Y);
                                    break;
                                }

                                case "ZRef":
                                {
                                    List<Parameter> listOfZRef = new List<Parameter>();

                                    while (MyTxtReader.MoveToNextAttribute())
                                        listOfZRef.Add(new Parameter(MyTxtReader.Name, Convert.ToDouble(MyTxtReader.Value), "-"));

                                    // Same as YRef, on the Z axis.
                                    _myPref.ZRef = new Draw.C_Reference(myView.myRoot, listOfZRef, Draw.C_Draw.Axis.Z);
                                    break;
                                }

                                case "Tool":
                                {
                                    // Tool attributes are read exactly as in the bar-list reader;
                                    // unlisted names are ignored.
                                    Tools.C_CustomTool myTool = new Tools.C_CustomTool();

                                    while (MyTxtReader.MoveToNextAttribute())
                                    {
                                        switch (MyTxtReader.Name)
                                        {
                                            case "Id":
                                                myTool.Id = Convert.ToInt32(MyTxtReader.Value);
                                                break;

                                            case "RPM":
                                                myTool.RPM = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "CutSpeed":
                                                myTool.CutSpeed = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "InsertSpeed":
                                                myTool.InsertSpeed = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "AirSwitch":
                                                myTool.AirSwitch = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "AirPercentage":
                                                myTool.AirPercentage = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "OilSwitch":
                                                myTool.OilSwitch = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            case "OilPercentage":
                                                myTool.OilPercentage = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "IsClockWise":
                                                myTool.IsClockWise = Convert.ToBoolean(MyTxtReader.Value);
                                                break;

                                            default:
                                                break;
                                        }
                                    }

                                    // The tool replaces any earlier one, then the preform and the
                                    // view are refreshed so the change shows.
                                    _myPref.myTool = myTool;
                                    _myPref.Refresh();
                                    myView.Update(true);

                                    break;
                                }

                                case "Layer":
                                {
                                    // A missing layer attribute stays 0.
                                    double Depth = 0;
                                    double Distance = 0;
                                    double Steps = 0;

                                    while (MyTxtReader.MoveToNextAttribute())
                                    {
                                        switch (MyTxtReader.Name)
                                        {
                                            case "Depth":
                                                Depth = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Distance":
                                                Distance = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            case "Steps":
                                                Steps = Convert.ToDouble(MyTxtReader.Value);
                                                break;

                                            default:
                                                break;
                                        }
                                    }

                                    // Layers are appended in file order. The preform and view are
                                    // refreshed after every layer, so a preform with three layers
                                    // triggers three refreshes.
                                    _myPref.ListOfLayers.Add(new Draw.Preforms.C_Layer(Depth, Distance, Steps));

                                    _myPref.Refresh();
                                    myView.Update(true);
                                    break;
                                }

                                default:

                                    break;
                            }
                            break;

                        // Only the closing tag of a Preform matters here; all other end tags are
                        // ignored.
                        case System.Xml.XmlNodeType.EndElement:

                            // XmlTextReader produces no EndElement node for an element written in
                            // empty form, so a Preform with no children never reaches this branch.
                            if (MyTxtReader.Name == "Preform")
                            {
                                // _myTypePref still holds the type from the matching start tag,
                                // because sub-preform types are kept in their own local.
                                if (_myTypePref == Draw.Preforms.C_Preform.TypeOfPreform.Group)
                                {
                                    // The group is built from the collected members, given the
                                    // saved anchor, moved by X, Y and Z and inserted. Each member
                                    // is then removed from the view on its own.
                                    Draw.Preforms.C_Preform groupPref = new Draw.Preforms.C_Preform(myView.myRoot, _listOfSubPrefs);
                                    groupPref.myAnchor = _myAnchor;
                                    groupPref.Move(_x, _y, _z);
                                    myView.Insert(groupPref);

                                    foreach (Draw.Preforms.C_Preform Pref in _listOfSubPrefs)
                                        myView.Remove(Pref);
                                }
                            }
                            break;
                    }
                }

                // Final update of all three views, including any the file did not touch.
                W_MainWindow.LeftView.Update(true);
                W_MainWindow.RightView.Update(true);
                W_MainWindow.DoubleView.Update(true);

                // Explicit close; the using declaration disposes the reader as well.
                MyTxtReader.Close();
            }
            catch (Exception ex)
            {
                // The error carries the path and message. Objects already placed in the views stay
                // there.
                C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(myPath, ex.Message));
            }
        }

        /// <summary>
        /// Shows an open dialog in the projects folder with XML files preselected. It returns the
        /// chosen path, or an empty string when the user cancels or the file cannot be opened.
        /// </summary>
        public static string OpenFileDialog()
        {
            Microsoft.Win32.OpenFileDialog OpenFile = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = C_Program.PathProjects,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "XML Files (*.xml)|*.xml|All files (*.*)|*.*",
                Title = "MyCAM",
                FilterIndex = 1,
                RestoreDirectory = true,
                ShowReadOnly = true
            };
            try
            {
                // ShowDialog returns a nullable bool, so comparing with true treats a cancel and a
                // null result alike.
                if (OpenFile.ShowDialog() == true)
                {
                    // Opening the file shows it can be read. The stream is disposed at once and
                    // only the name is returned.
                    if (OpenFile.OpenFile() is System.IO.Stream stream)
                    {
                        stream.Dispose();
                        return OpenFile.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error is posted only when a file name was chosen, and the method then falls
                // through to the empty result.
                if (OpenFile.FileName != string.Empty) C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(ex.Message));
            }
            // Callers receive an empty string for a cancelled dialog and for a failure alike.
            return string.Empty;
        }
        /// <summary>
        /// Shows a save dialog in the projects folder with Project.xml as the suggested name. It
        /// returns the chosen path, or an empty string on cancel or error, and writes nothing
        /// itself.
        /// </summary>
        public static string SaveFileDialog()
        {
            Microsoft.Win32.SaveFileDialog SaveFile = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = C_Program.PathProjects,
                CheckPathExists = true,
                Title = "MyCAM",
                Filter = "XML Files (*.xml)|*.xml|All files (*.*)|*.*",
                FileName = "Project.xml",
                FilterIndex = 1,
            };
            try
            {
                // As with the open dialog, only an explicit true result returns a path.
                if (SaveFile.ShowDialog() == true)
                {
                    return SaveFile.FileName;
                }
            }
            catch (Exception ex)
            {
                // An error is posted only when a name is set; the suggested Project.xml keeps
                // FileName non-empty unless the dialog cleared it.
                if (SaveFile.FileName != string.Empty) C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(ex.Message));
            }
            return string.Empty;
        }
    }
}
