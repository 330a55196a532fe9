/*
 * Connects the WPF viewport and its scene graph to the milling project data held in myMillingData.
 * The constructor attaches the viewport, creates a single wireframe root and registers a selection
 * manager before it builds the project data. Profiles and preforms are loaded from files, built
 * under myRoot and passed to Insert, which stores them in myMillingData and then calls Update.
 * Update rebuilds the node-to-model map that the selection manager shares, refreshes and waits on
 * the scene, and raises ChangeDraw. Menu commands read the selection by matching the hash codes of
 * selected nodes against preform roots. They edit by moving preforms, or by cloning them through
 * Insert and removing the originals through Remove.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.CuttingAndMilling;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw;
using MyCAM.Draw.Managers;
using MyCAM.Draw.Preforms;
using MyCAM.DrawW;
using MyCAM.MyCAD;
using MyCAM.Optimizers;
using MyCAM.Optimizers.PreformMacros;
using MyCAM.Optimizers.ProjectMacros;
using MyCAM.Optimizers.Templates;
using MyCAM.Output;
using MyCAM.Project;
using MyCAM.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace MyCAM.View
{
    /// <summary>
    /// Holds the scene, its root node, the node-to-model map read by selection, and the side panels
    /// taken from the host control, so that every scene change can go through Insert, Remove and
    /// Update.
    /// </summary>
    public class C_View
    {
        #region Variables

        /// <summary>
        /// Project data. The constructor creates it and passes in this view, after the scene and
        /// selection setup, and every Insert and Remove below changes it as well as the scene.
        /// </summary>
        public Project.C_MillingData myMillingData { get; set; }
        public delegate void ChangeDrawDelegate();
        /// <summary>
        /// Raised only by Update when WithInvoque is true, after the scene has been updated and
        /// Wait has returned.
        /// </summary>
        public event ChangeDrawDelegate ChangeDraw;
        /// <summary>
        /// Every profile, preform and clone is built under this node. InitRoot replaces it with a
        /// new node in the constructor and again in Clear, so a reference taken before a Clear
        /// still points to the earlier node.
        /// </summary>
        public ModelPrs_SceneNode myRoot = new ModelPrs_SceneNode();
        private ModelPrs_Scene myScene = new ModelPrs_Scene();
        private ModelPrsWPF_ViewPort myViewport;
        private DWG_ReaderParameters myReaderParameters = new DWG_ReaderParameters();
        private C_SelectionManager mySelectionManager;
        private UC_Preform UC_Preforms;
        private UC_Clamps UC_Clamps;
        private UC_Templates UC_Templates;
        private UC_Spindle UC_Spindle;
        private UC_Move UC_Move;
        private UC_Joystick UC_Joystick;
        /// <summary>
        /// Filled by Copy with the current selection and read by Paste and PastePropierties. It
        /// stays null until the first Copy, and Copy only sets it when the selection is non-empty.
        /// </summary>
        private List<C_Preform> Buffer;
        /// <summary>
        /// This instance is passed to the selection manager in InitSelection, so the manager sees
        /// each entry that Update writes. Update clears it and rebuilds it in full each time.
        /// </summary>
        private Dictionary<ModelPrs_SceneNode, ModelData_SceneGraphElement> myUserData = new(new Base_PublicObjectComparer<ModelPrs_SceneNode>());
        /// <summary>
        /// X offset for Paste. Copy resets it to 0 and each Paste adds 20 first, so the first paste
        /// lands at X+20 and the second at X+40 from each copied preform.
        /// </summary>
        private int Increment;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the viewport is attached and the root and selection manager exist before
        /// myMillingData is created with this view.
        /// </summary>
        public C_View(ModelPrsWPF_ViewPort Viewport, UC_View Control)
        {
            InitViewport(Viewport);

            InitRoot();

            InitSelection();

            myMillingData = new(this);

            myReaderParameters.SetReadDrawing(true);
            myReaderParameters.SetLengthUnit(Base_LengthUnit.MODELDATA_LU_MILLIMETER);

            // These panels must be set before Clear, Open or the menu commands run, because those
            // methods hide or open them.
            UC_Preforms = Control.UC_Preform;
            UC_Clamps = Control.UC_Clamp;
            UC_Templates = Control.UC_Template;
            UC_Spindle = Control.UC_Spindle;
            UC_Move = Control.UC_Move;
            UC_Joystick = Control.UC_Joystick;
        }
        private void InitViewport(ModelPrsWPF_ViewPort Viewport)
        {
            myViewport = Viewport;
            // The viewport is attached to the scene before any root is added; highlighting and an
            // axonometric central-projection camera are set once here.
            myViewport.AttachToScene(myScene);
            myViewport.HighlightEnabled = true;
            myViewport.CameraPositionType = ModelPrs_CameraPositionType.MODELPRS_CPT_Axonometric;
            myViewport.CameraProjectionType = ModelPrs_CameraProjectionType.MODELPRS_CPJT_Central;
        }
        private void InitRoot()
        {
            // Each call makes a new root, sets it to wireframe and visible, and adds it to the
            // scene. Clear calls it after myScene.Clear so the scene has a root again.
            myRoot = new();
            myRoot.SetDisplayMode(ModelPrs_DisplayMode.MODELPRS_DM_Wireframe);
            myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.MODELPRS_VM_Visible);
            myScene.AddRoot(myRoot);
        }
        private void InitSelection()
        {
            // The manager gets the same dictionary object, not a copy of its entries, and is then
            // registered with the scene.
            mySelectionManager = new(myUserData);
            myScene.SelectionManager().Register(mySelectionManager);
        }

        #endregion

        #region Management Projects

        public void OpenProject()
        {
            // Opens the project window modally; control returns only when the window closes.
            W_Project UC_Save = new(this);
            UC_Save.ShowDialog();
        }

        #endregion

        #region Management Profile

        public void OpenProfile()
        {
            // With no profile loaded, the dialog is opened empty; otherwise it is opened on the
            // current profile.
            if(myMillingData.Profile == null)
            {
                W_Profile Check = new(this);
                Check.ShowDialog();
            }
            else
            {
                W_Profile Check = new(this, myMillingData.Profile);
                Check.ShowDialog();
            }
        }
        public void OpenProfile2()
        {
            // Profile2 can only be edited here when it already exists; nothing opens when it is
            // null.
            if(myMillingData.Profile2 != null)
            {
                W_Profile Check = new(this, myMillingData.Profile2);
                Check.ShowDialog();
            }
        }
        public void OpenTemplate()
        {
            UC_Templates.Open();
        }
        public void OpenClamps()
        {
            // Uses &, so both operands are evaluated; ListOfClamps.Count is read even when Profile
            // is null.
            if(myMillingData.Profile != null & myMillingData.ListOfClamps.Count > 0)
            {
                UC_Clamps.Open();
            }
        }
        public void OpenNewPreform(C_Preform.TypeOfPreform Type)
        {
            UC_Preforms.Create(Type);
        }
        public void OpenPreform(C_Preform Preform)
        {
            UC_Preforms.Edit(Preform);
        }
        public void OpenMove()
        {
            UC_Move.Open();
        }
        public void UpdateClamps()
        {
            // After the clamps are recomputed, ghost mode is switched off when clamps are set to
            // be shown, and the scene is refreshed without raising ChangeDraw.
            myMillingData.UpdateClamps();
            if (myMillingData.Profile != null)
            {
                if (C_AppSettings.Current.ViewClamps & myMillingData.Profile.Ghost)
                {
                    myMillingData.Ghost(false);
                }
            }
            myScene.Update();
            myScene.Wait();
        }
        public void OpenProfile(string filename)
        {
            if (File.Exists(filename))
            {
                // Remove cuts off the profiles folder path and one separator character, so a
                // folder path of 10 characters drops the first 11. The file must lie under that
                // folder. Passing true keeps the project file name and last-project setting.
                Insert(new C_Profile(myRoot, new C_Drawing(filename), filename.Remove(0, C_Program.PathProfiles.Length + 1), false), true);
            }
            else { C_States.Add(C_States.TypeState.NoProfileFile, filename); }
        }
        /// <summary>
        /// The task is started with RunSynchronously, so its body has finished before await. The
        /// title is then reset, and Insert is called with false, which clears the project file
        /// name.
        /// </summary>
        public async void OpenAsyncProfile(string filename)
        {
            Task<bool> task = new(() =>
               {
                   if (File.Exists(filename))
                   {
                       // This runs on the calling thread, which owns the scene. The profile is built
                       // mirrored for the right side, unlike OpenProfile, which always passes false.
                       Insert(new C_Profile(myRoot, new C_Drawing(filename), filename.Remove(0, C_Program.PathProfiles.Length + 1), myMillingData.Side == Project.C_MillingData.TypeOfSide.Right), false);
                       return true;
                   }
                   else { C_States.Add(C_States.TypeState.NoProfileFile, filename); return false; }
               });
            task.RunSynchronously();
            await task;
            Application.Current.MainWindow.Title = "MyCAM";
        }
        public void ImportProfile(string filename)
        {
            if (File.Exists(filename))
            {
                // The edit dialog works on the file modally. Only a saved edit is loaded, and it
                // is loaded from Edition.FileName, which is the file the dialog saved rather than
                // the original filename.
                W_Edition Edition = new(filename, true, false);
                Edition.ShowDialog();
                if (Edition.IsSaved)
                {
                    Insert(new C_Profile(myRoot, new C_Drawing(Edition.FileName), Edition.FileName.Remove(0, C_Program.PathProfiles.Length + 1), false), false);
                }
            }
            else { C_States.Add(C_States.TypeState.NoProfileFile, filename); }
        }

        #endregion

        #region Management Preforms

        /// <summary>
        /// Returns the inserted preform, or null after recording a state when the file is missing;
        /// the name is made relative to the preforms folder the same way as for profiles.
        /// </summary>
        public C_Preform OpenPreform(string filename)
        {
            if (File.Exists(filename))
            {
                C_Preform Preform = new(myRoot, new C_Drawing(filename), filename.Remove(0, C_Program.PathPreforms.Length + 1), false);
                Insert(Preform);
                return Preform;
            }
            else
            {
                C_States.Add(C_States.TypeState.NoPreformFile, filename);
                return null;
            }
        }
        /// <summary>
        /// Does the same as OpenPreform(string) but returns nothing; the bool result of the task is
        /// never read.
        /// </summary>
        public async void OpenAsyncPreform(string filename)
        {
            Task<bool> task = new(() =>
            {
                if (File.Exists(filename))
                {
                    Insert(new C_Preform(myRoot, new C_Drawing(filename), filename.Remove(0, C_Program.PathPreforms.Length + 1), false));
                    return true;
                }
                else { C_States.Add(C_States.TypeState.NoPreformFile, filename); return false; }
            });
            // Runs on the calling thread, which owns the scene.
            task.RunSynchronously();
            await task;
        }
        public C_Preform ImportPreform(string filename)
        {
            if (File.Exists(filename))
            {
                // Returns null both when the dialog is closed without saving and when the file is
                // missing; only the missing file records a state.
                W_Edition Edition = new(filename, false, false);
                Edition.ShowDialog();
                if (Edition.IsSaved)
                {
                    C_Preform Preform = new(myRoot, new C_Drawing(Edition.FileName), Edition.FileName.Remove(0, C_Program.PathPreforms.Length + 1), false);
                    Insert(Preform);
                    return Preform;
                }
                else { return null; }
            }
            else
            {
                C_States.Add(C_States.TypeState.NoPreformFile, filename);
                return null;
            }
        }

        #endregion

        #region Management Shape

        /// <summary>
        /// A project holds one profile, so Remove first drops the current one together with its
        /// clamps, spindle and Profile2. The ChangeLength handler is then attached to
        /// myMillingData.Profile, which relies on Insert having set it. Unless a project is being
        /// opened, the file name and last project are cleared, so the next Save goes to SaveAs.
        /// </summary>
        public void Insert(C_Profile Draw, bool OpeningProject = false)
        {
            Remove();
            myMillingData.Insert(Draw);
            myMillingData.Profile.ChangeLength += Profile_ChangeLength;
            if (!OpeningProject)
            {
                myMillingData.FileName = string.Empty;
                C_AppSettings.Current.LastProject = string.Empty;
                C_AppSettings.Save(false, true);
            }
            Update(true);
        }
        /// <summary>
        /// Preforms are added alongside existing ones; nothing is removed first.
        /// </summary>
        public void Insert(C_Preform Draw)
        {
            myMillingData.Insert(Draw);
            Update(true);
        }
        /// <summary>
        /// Does nothing when no profile is loaded. The handler is detached before Profile is
        /// nulled, and Profile2 is only removed together with Profile. When this is called from
        /// Insert, Update runs here and again after the insert.
        /// </summary>
        public void Remove()
        {
            if(myMillingData.Profile != null)
            {
                myMillingData.RemoveClamps();
                myMillingData.RemoveSpindle();
                myMillingData.Profile.ChangeLength -= Profile_ChangeLength;
                myRoot.RemoveChildNode(myMillingData.Profile.myRoot);
                myUserData.Remove(myMillingData.Profile.myRoot);
                myMillingData.Profile = null;
                if(myMillingData.Profile2 != null)
                {
                    myRoot.RemoveChildNode(myMillingData.Profile2.myRoot);
                    myUserData.Remove(myMillingData.Profile2.myRoot);
                    myMillingData.Profile2 = null;
                }
                Update(true);
            }
        }
        /// <summary>
        /// Reference nodes in YRef and ZRef are removed with the preform. Unlike the list overload,
        /// the preform is not added to the clipboard.
        /// </summary>
        public void Remove(C_Preform Draw)
        {
            myMillingData.Remove(Draw);
            myRoot.RemoveChildNode(Draw.myRoot);
            if(Draw.YRef != null) { myRoot.RemoveChildNode(Draw.YRef.myRoot); }
            if (Draw.ZRef != null) { myRoot.RemoveChildNode(Draw.ZRef.myRoot); }
            Update(true);
        }
        /// <summary>
        /// Removes every preform from the data and the scene, then adds the whole list to the
        /// clipboard in one call and updates the scene once. Save and SaveAs clear that clipboard.
        /// </summary>
        public void Remove(List<C_Preform> Preforms)
        {
            foreach (var _Draw in Preforms)
            {
                myMillingData.Remove(_Draw);
                myRoot.RemoveChildNode(_Draw.myRoot);
                if (_Draw.YRef != null) { myRoot.RemoveChildNode(_Draw.YRef.myRoot); }
                if (_Draw.ZRef != null) { myRoot.RemoveChildNode(_Draw.ZRef.myRoot); }
            }
            myMillingData.Clipboard.Add(Preforms);
            Update(true);
        }
        /// <summary>
        /// Only the preform root nodes are detached here. Both maps are then cleared, and Update
        /// rebuilds the node map from whatever myMillingData still holds.
        /// </summary>
        public void ClearPreforms()
        {
            foreach (var _Draw in myMillingData.ListOfPreforms)
            {
                myRoot.RemoveChildNode(_Draw.myRoot);
            }
            myMillingData.Clear();
            myUserData.Clear();
            Update(true);
        }
        /// <summary>
        /// Full reset: the profile, data, map and whole scene are cleared and a new root is
        /// created. Panels are hidden; ClearTitle resets the window title, and OnlyView keeps
        /// macros and project macros.
        /// </summary>
        public void Clear(bool ClearTitle = true, bool OnlyView = false)
        {
            Remove();
            myMillingData.Clear();
            myUserData.Clear();
            myScene.Clear();
            InitRoot();
            UC_Clamps.Visibility = Visibility.Hidden;
            UC_Preforms.Visibility = Visibility.Hidden;
            UC_Templates.Visibility = Visibility.Hidden;
            if (ClearTitle) { Application.Current.MainWindow.Title = "MyCAM"; }
            if(!OnlyView)
            {
                C_Macros.Clear();
                C_ProjectMacrosManager.Clean(false);
            }
            Update(true);
        }
        /// <summary>
        /// Rebuilds the node-to-model map from scratch. The profile root maps to its part, and
        /// clamps are pressed only when a profile exists. Group preforms map to their assembly and
        /// others to their part. ChangeDraw is raised only after the scene has been updated and
        /// waited on.
        /// </summary>
        public void Update(bool WithInvoque = true)
        {
            myUserData.Clear();
            if (myMillingData.Profile != null)
            {
                myUserData[myMillingData.Profile.myRoot] = myMillingData.Profile.myPart;
                myMillingData.PressClamps();
            }

            foreach (var _Preform in myMillingData.ListOfPreforms)
            {
                if(_Preform.Type == C_Preform.TypeOfPreform.Group)
                {
                    myUserData[_Preform.myRoot] = _Preform.myAssembly;
                }
                else { myUserData[_Preform.myRoot] = _Preform.myPart; }
            }

            myScene.Update();
            myScene.Wait();
            if (WithInvoque) { ChangeDraw?.Invoke(); }
        }

        #endregion

        #region Management Selection

        /// <summary>
        /// Passing true means a selected member of a group opens the whole group; only the first
        /// selected preform is opened.
        /// </summary>
        public void OpenSelection()
        {
            if(GetSelection(true).Count > 0)
            {
                OpenPreform(GetSelection(true)[0]);
            }
        }
        public bool SomethingSelected()
        {
            return GetSelection(false).Count > 0;
        }
        /// <summary>
        /// Returns an empty list when no profile is loaded or nothing is selected. The profile's
        /// own root is skipped, and nodes that match no preform are dropped. Nodes are matched by
        /// GetHashCode, so equal hash codes count as the same node.
        /// </summary>
        public List<C_Preform> GetSelection(bool withgroups = false)
        {
           if(myMillingData.Profile != null)
            {
                if(mySelectionManager.IsSomethingSelected)
                {
                   List<C_Preform> myReturnSelection = new();
                   var mySelection = mySelectionManager.GetSelection();
                   foreach (var _Node in mySelection)
                   {
                       if (_Node.GetHashCode() != myMillingData.Profile.myRoot.GetHashCode())
                       {
                           C_Preform Preform = GetPreform(_Node.GetHashCode(), withgroups);
                           if (Preform != null) { myReturnSelection.Add(Preform); }
                       }
                   }
                   return myReturnSelection;
                }
            }
            return new();
        }
        /// <summary>
        /// Searches top-level preforms in list order, and the first match wins. In a group, a
        /// member root returns the group when withgroups is true, else the member. For other
        /// preforms, the preform root or any layer root returns the preform itself.
        /// </summary>
        private C_Preform GetPreform(int HashCode, bool withgroups)
        {
            foreach(var _Preform in myMillingData.ListOfPreforms)
            {
                if(_Preform.Type == C_Preform.TypeOfPreform.Group)
                {
                    foreach(var item in _Preform.ListOfPreforms)
                    {
                        if(item.myRoot.GetHashCode() == HashCode)
                        {
                            if (withgroups) { return _Preform; }
                            return item;
                        }
                    }
                }
                else
                {
                    if (_Preform.myRoot.GetHashCode() == HashCode) { return _Preform; }
                    foreach (var item in _Preform.ListOfLayers)
                    {
                        if (item.myRoot.GetHashCode() == HashCode)
                        {
                            return _Preform;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Looks only among top-level preforms for one whose root hash matches the manager's group
        /// node; returns null when the manager reports no group.
        /// </summary>
        private C_Preform GetSelectedGroup()
        {
            if(mySelectionManager.GetGroup() != null)
            {
                return myMillingData.ListOfPreforms.FirstOrDefault(x => x.myRoot.GetHashCode() == mySelectionManager.GetGroup().GetHashCode());
            }
            else { return null; }
        }
        /// <summary>
        /// Returns null when no profile is loaded, even if the manager holds a selected edge.
        /// </summary>
        private ModelData_Edge GetSelectedEdge()
        {
            if (myMillingData.Profile != null)
            {
                if (mySelectionManager.IsEdgeSelected)
                {
                    return mySelectionManager.GetEdge();
                }
            }
            return null;
        }

        #endregion

        #region Management File
        /// <summary>
        /// An empty file name sends the call to SaveAs. A project opened from the list of cuts
        /// needs a selected bar and cut, writes the data back into that list and saves it.
        /// Otherwise the file is written and the clipboard emptied.
        /// </summary>
        public void Save()
        {
            if (myMillingData.FileName != string.Empty)
            {
                if (myMillingData.IsOpenedFromListOfCuts)
                {
                    if(!C_ListOfCuts.IsSomethingSelected())
                    {
                        C_States.Add(C_States.TypeState.NothingSelected, "");
                    }
                    else
                    {
                        NG_Manager.GraphicToNoGraphic(myMillingData, C_ListOfCuts.SelectedBar, C_ListOfCuts.SelectedCut);
                        C_ListOfCuts.Save();
                    }
                }
                else
                {
                    C_File.Save(myMillingData.FileName, true);
                    myMillingData.Clipboard.Clear();
                }
            }
            else { SaveAs(); }
        }
        /// <summary>
        /// Needs an activated license. For the list-of-cuts case it does the same as Save and shows
        /// no dialog. An empty dialog result leaves the file name unchanged and saves nothing.
        /// </summary>
        public void SaveAs()
        {
            if (C_Program.LicenseActivated)
            {
                if (myMillingData.IsOpenedFromListOfCuts)
                {
                    if (!C_ListOfCuts.IsSomethingSelected())
                    {
                        C_States.Add(C_States.TypeState.NothingSelected, "");
                    }
                    else
                    {
                        NG_Manager.GraphicToNoGraphic(myMillingData, C_ListOfCuts.SelectedBar, C_ListOfCuts.SelectedCut);
                        C_ListOfCuts.Save();
                    }
                }
                else
                {
                    string myFileName = C_File.SaveFileDialog();
                    if (myFileName != string.Empty)
                    {
                        myMillingData.FileName = myFileName;
                        C_File.Save(myMillingData.FileName, true);
                        myMillingData.Clipboard.Clear();
                    }
                }
            }
            else { C_States.Add(C_States.TypeState.NeedToActivateLicense, ""); }
        }
        /// <summary>
        /// FileName takes the dialog result even when it is empty, so after a cancelled dialog the
        /// next Save goes to SaveAs. The panels are hidden whether or not a file was opened.
        /// </summary>
        public void Open(bool insertProject = false)
        {
            if(C_Program.LicenseActivated)
            {
               myMillingData.FileName = C_File.OpenFileDialog();
               if(myMillingData.FileName != string.Empty)
               {
                   C_File.Open(myMillingData.FileName, false, insertProject);
               }
               UC_Clamps.Visibility = Visibility.Hidden;
               UC_Preforms.Visibility = Visibility.Hidden;
               UC_Templates.Visibility = Visibility.Hidden;
            }
            else { C_States.Add(C_States.TypeState.NeedToActivateLicense, ""); }
        }

        #endregion

        #region Management Autoclave

        /// <summary>
        /// Returns true only on the milling path, once C_OutputMillingData.Generate succeeds and
        /// the restart task ends, even when the executable is missing. The cutting-machine branch
        /// generates the list of cuts and then reaches the final return false. Any exception also
        /// yields false.
        /// </summary>
        public async Task<bool> Send()
        {
            try
            {
                if (C_Program.LicenseActivated)
                {
                    if (C_AppSettings.Current.IsAlsoCuttingMachine)
                    {
                        C_OutputListOfCuts.Generate();
                    }
                    else if (await C_OutputMillingData.Generate(this))
                    {
                        try
                        {
                            // Unlike the other tasks in this class, this one is started with
                            // Start, so the process search and restart run on a thread-pool thread
                            // while Send awaits it.
                            Task<bool> task = new(() =>
                            {
                                string myPath = C_AppSettings.Current.ExePath;
                                if (C_AppSettings.Current.Synchronize)
                                {
                                    if (File.Exists(myPath))
                                    {
                                        Process[] myProcesses = Process.GetProcesses();
                                        foreach (var _Process in myProcesses)
                                        {
                                            // Every process named as the executable, without
                                            // extension, is killed before the program starts
                                            // again; one that has exited or may not be ended is left.
                                            if (_Process.ProcessName == Path.GetFileNameWithoutExtension(myPath))
                                            {
                                                try { _Process.Kill(); } catch (Exception) { }
                                            }
                                        }
                                        // Started only after the loop has tried to end every
                                        // matching process, and only when Synchronize is on and
                                        // the file exists.
                                        System.Diagnostics.Process.Start(myPath);
                                    }
                                    else
                                    {
                                        C_States.Add(C_States.TypeState.FileNotFound, myPath);
                                    }
                                }
                                return true;
                            });
                            task.Start();
                            await task;
                            return true;
                        }
                        catch { return false; }
                    }
                    return false;
                }
                else
                {
                    C_States.Add(C_States.TypeState.NeedToActivateLicense, "");
                    return false;
                }
            }
            catch { return false; }
        }

        #endregion

        #region Management Menu

        /// <summary>
        /// Exactly one selected preform opens the editor; a group member counts as its group
        /// because groups are not expanded. Otherwise a state is recorded for many or none.
        /// </summary>
        public void Edit()
        {
            List<C_Preform> SelectedPreforms = GetSelection(true);
            if (SelectedPreforms.Count == 1)
            {
                if (SelectedPreforms[0] is not null)
                {
                    OpenPreform(SelectedPreforms[0]);
                }
            }
            else if (SelectedPreforms.Count > 1) { C_States.Add(C_States.TypeState.ManySelectedPreforms, ""); }
            else if (SelectedPreforms.Count == 0) { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// Uses the same selection rules as Edit, but opens the text window for the one selected
        /// preform.
        /// </summary>
        public void AddTemplate()
        {
            List<C_Preform> SelectedPreforms = GetSelection(true);
            if (SelectedPreforms.Count == 1)
            {
                if (SelectedPreforms[0] is not null)
                {
                   W_Text myText = new(SelectedPreforms[0]);
                    myText.ShowDialog();
                }
            }
            else if (SelectedPreforms.Count > 1) { C_States.Add(C_States.TypeState.ManySelectedPreforms, ""); }
            else if (SelectedPreforms.Count == 0) { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// Uses GetSelection() without groups, so a selected group member is buffered on its own.
        /// The selection is read twice, once to test it and once to store it.
        /// </summary>
        public void Copy()
        {
            if (GetSelection().Count > 0)
            {
                Increment = 0;
                Buffer = GetSelection();
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// Clones are made from the buffered originals, not from earlier pastes. X is read from
        /// each original at paste time, plus the growing Increment; the other clone arguments are
        /// passed as -9999. Each Insert runs a full Update.
        /// </summary>
        public void Paste()
        {
            if(Buffer != null)
            {
                Increment += 20;
                foreach(var _Draw in Buffer)
                {
                    if(_Draw != null)
                    {
                        double myNewX = _Draw.GetParameter("X", 0) + Increment;
                        Insert(_Draw.Clone(myRoot, myNewX, -9999, -9999, -9999));
                    }
                }
            }
            else { C_States.Add(C_States.TypeState.NothingCopied, ""); }
        }
        /// <summary>
        /// Copies only myTool from the first buffered preform to each selected one. Buffer is never
        /// empty here because Copy only fills it from a non-empty selection.
        /// </summary>
        public void PastePropierties()
        {
            if (Buffer != null)
            {
                C_Preform Draw = Buffer[0];
                if(GetSelection().Count > 0)
                {
                    foreach(var _Draw in GetSelection())
                    {
                        _Draw.myTool = Draw.myTool;
                    }
                    Update();
                }
                else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
            }
            else { C_States.Add(C_States.TypeState.NothingCopied, ""); }
        }
        /// <summary>
        /// Needs more than one selected preform. Each is removed, and the same list is then passed
        /// to a new group preform that is inserted. Exceptions inside the task make it return
        /// false, which nothing reads.
        /// </summary>
        public async void Group()
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    if (GetSelection().Count > 1)
                    {
                        List<C_Preform> myBuffer = GetSelection();
                        foreach(var _Draw in myBuffer)
                        {
                            Remove(_Draw);
                        }
                        Insert(new C_Preform(myRoot, myBuffer));
                    }
                    return true;
                }
                catch { return false; }
            });
            // Runs on the calling thread, which owns the scene and its event handlers.
            task.RunSynchronously();
            await task;
        }
        /// <summary>
        /// With a preform given, its members are cloned to top level and the group is removed.
        /// Otherwise the selected group is used, and a state is recorded when none is selected. All
        /// four clone arguments are -9999.
        /// </summary>
        public async void UnGroup(C_Preform Preform = null)
        {
            Task<bool> task = new(() =>
            {
                if (Preform is not null)
                {
                    foreach (var _Draw in Preform.ListOfPreforms)
                    {
                        if (_Draw is not null)
                        {
                            Insert(_Draw.Clone(myRoot, -9999, -9999, -9999, -9999));
                        }
                    }
                    Remove(Preform);
                    return true;
                }
                else
                {
                    if (GetSelectedGroup() != null)
                    {
                        foreach (var _Draw in GetSelectedGroup().ListOfPreforms)
                        {
                            Insert(_Draw.Clone(myRoot, -9999, -9999, -9999, -9999));
                        }
                        Remove(GetSelectedGroup());

                    }
                    else { C_States.Add(C_States.TypeState.NoGroupSelected, ""); }
                    return true;
                }
            });
            task.RunSynchronously();
            await task;
        }
        /// <summary>
        /// The first non-null selected preform sets X, and every selected preform moves to that X
        /// keeping its own Y and Z. For example, X 100 and 250 both end at 100. The scene is
        /// updated once at the end.
        /// </summary>
        public void AlignX()
        {
            bool First = true;
            if (GetSelection().Count > 0)
            {
                double myX = 0;
                foreach (var _Draw in GetSelection())
                {
                    if (_Draw is not null)
                    {
                        if(First)
                        {
                            myX = _Draw.GetParameter("X", 0);
                            First = false;
                        }
                        double myY = _Draw.GetParameter("Y", 0);
                        double myZ = _Draw.GetParameter("Z", 0);
                        _Draw.Move(myX, myY, myZ);
                    }
                }
                Update();
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// Same as AlignX for Y: the first non-null selected preform's Y is applied to all, and X
        /// and Z are kept.
        /// </summary>
        public void AlignY()
        {
            bool First = true;
            if (GetSelection().Count > 0)
            {
                double myY = 0;
                foreach (var _Draw in GetSelection())
                {
                    if (_Draw is not null)
                    {
                        if (First)
                        {
                            myY = _Draw.GetParameter("Y", 0);
                            First = false;
                        }
                        double myX = _Draw.GetParameter("X", 0);
                        double myZ = _Draw.GetParameter("Z", 0);
                        _Draw.Move(myX, myY, myZ);
                    }
                }
                Update();
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// Same as AlignX for Z: the first non-null selected preform's Z is applied to all, and X
        /// and Y are kept.
        /// </summary>
        public void AlignZ()
        {
            bool First = true;
            if (GetSelection().Count > 0)
            {
                double myZ = 0;
                foreach (var _Draw in GetSelection())
                {
                    if (_Draw is not null)
                    {
                        if (First)
                        {
                            myZ = _Draw.GetParameter("Z", 0);
                            First = false;
                        }
                        double myX = _Draw.GetParameter("X", 0);
                        double myY = _Draw.GetParameter("Y", 0);
                        _Draw.Move(myX, myY, myZ);
                    }
                }
                Update();
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// Adds mirrored clones and keeps the originals. X becomes Length − X and rotation becomes
        /// 180 − rotation; with Length 3000, X 500 and rotation 30, the clone sits at X 2500 with
        /// rotation 150. A profile is required.
        /// </summary>
        public void HorizontalMirror()
        {
            if (myMillingData.Profile != null)
            {
                if (GetSelection().Count > 0)
                {
                    foreach (var _Draw in GetSelection())
                    {
                        if (_Draw is not null)
                        {
                            double myX = _Draw.GetParameter("X", 0);
                            double myRot = _Draw.GetParameter("Rotation", 0);
                            Insert(_Draw.Clone(myRoot, myMillingData.Profile.Length - myX, -9999, -9999, 180 - myRot));
                        }
                    }
                }
                else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
            }
            else { C_States.Add(C_States.TypeState.NoProfile, ""); }
        }
        /// <summary>
        /// Adds clones with Y from the profile's GetYMirror and rotation negated, then rotates each
        /// clone by the negated Angle; the originals stay.
        /// </summary>
        public void VerticalMirror()
        {
            if (myMillingData.Profile != null)
            {
                if (GetSelection().Count > 0)
                {
                    foreach (var _Draw in GetSelection())
                    {
                        if (_Draw is not null)
                        {
                            double myAngle = _Draw.GetParameter("Angle", 0);
                            double myY = _Draw.GetParameter("Y", 0);
                            double myNewY = myMillingData.Profile.GetYMirror(myY);
                            double myRotation = _Draw.GetParameter("Rotation", 0);
                            C_Preform Clone = _Draw.Clone(myRoot, -9999, myNewY, -9999, -myRotation);
                            Clone.Rotate(-myAngle);
                            Insert(Clone);
                        }
                    }
                }
                else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
            }
            else { C_States.Add(C_States.TypeState.NoProfile, ""); }
        }
        /// <summary>
        /// The dialog values are compared with -9999, and copies are made only when neither equals
        /// it. Copy i sits at X + Distance × i, so i = 0 reuses the original X: Quantity 3,
        /// Distance 100 and X 50 give 50, 150 and 250. The original is then removed. X is read
        /// straight from ListOfParameters here, not through GetParameter.
        /// </summary>
        public void Array()
        {
            if (GetSelection().Count > 0)
            {
                W_Array Check = new();
                Check.ShowDialog();
                if (Check.Quantity != -9999 & Check.Distance != -9999)
                {
                    foreach (var _Draw in GetSelection())
                    {
                        if (_Draw != null)
                        {
                            for (int i = 0; i < Check.Quantity; i++)
                            {
                                double myX = _Draw.ListOfParameters.FirstOrDefault(e => e.Name == "X").Value;
                                Insert(_Draw.Clone(myRoot, myX + (Check.Distance * i), -9999, -9999, -9999));
                            }
                            Remove(_Draw);
                        }
                    }
                }
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// With exactly one selected preform, a position dialog opens for it; with none or several,
        /// the move panel opens instead.
        /// </summary>
        public void Locate()
        {
            if (GetSelection().Count == 1)
            {
                if (GetSelection()[0] != null)
                {
                    W_Position Check = new(this, GetSelection()[0]);
                    Check.ShowDialog();
                }
            }
            else { OpenMove(); }
        }
        /// <summary>
        /// Needs both a selected edge, which needs a loaded profile, and a selected preform.
        /// Because of &amp;, both sides are evaluated. The preform panel is closed before the modal
        /// reference dialog opens.
        /// </summary>
        public void Reference()
        {
            if (GetSelectedEdge() != null & GetSelection().Count > 0)
            {
                if (GetSelection()[0] != null)
                {
                    if (UC_Preforms.IsVisible) { UC_Preforms.Close(); }
                    W_Reference Check = new(this, GetSelection()[0], GetSelectedEdge());
                    Check.ShowDialog();
                }
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// The spindle panel opens only when the project has a spindle.
        /// </summary>
        public void Spindle()
        {
            if(myMillingData.Spindle != null)
            {
                UC_Spindle.Open();
            }
        }
        /// <summary>
        /// Uses GetSelection() without groups, so a group member is passed on its own; exactly one
        /// preform must be selected.
        /// </summary>
        public void Joystick()
        {
            List<C_Preform> SelectedPreforms = GetSelection();
            if (SelectedPreforms.Count == 1)
            {
                if (SelectedPreforms[0] is not null)
                {
                    UC_Joystick.Open(SelectedPreforms[0]);
                }
            }
            else if (SelectedPreforms.Count > 1) { C_States.Add(C_States.TypeState.ManySelectedPreforms, ""); }
            else if (SelectedPreforms.Count == 0) { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// C_States.Add returns the answer to the confirmation message. Removed preforms go to the
        /// clipboard through the list overload of Remove.
        /// </summary>
        public void Delete()
        {
            if (GetSelection(true).Count > 0)
            {
                if(C_States.Add(C_States.TypeState.Delete, "") == MessageBoxResult.Yes)
                {
                    UC_Preforms.Visibility = Visibility.Hidden;
                    Remove(GetSelection(true));
                }
            }
            else { C_States.Add(C_States.TypeState.NothingSelected, ""); }
        }
        /// <summary>
        /// After confirmation, clears every preform through ClearPreforms; unlike Delete, nothing
        /// is added to the clipboard.
        /// </summary>
        public void DeleteAll()
        {
            if (C_States.Add(C_States.TypeState.DeleteAll, "") == MessageBoxResult.Yes)
            {
                UC_Preforms.Visibility = Visibility.Hidden;
                ClearPreforms();
            }
        }

        #endregion

        #region Ghost

        /// <summary>
        /// Passes the flag to the data and refreshes the scene, raising ChangeDraw.
        /// </summary>
        public void Ghost(bool IsOn)
        {
            myMillingData.Ghost(IsOn);
            Update();
        }
        /// <summary>
        /// Attached in Insert and detached in Remove. For each preform, the anchor is set from its
        /// current X and side, and a new X is computed from the new profile length. Y and Z are
        /// kept, and the scene is updated once after all preforms have moved.
        /// </summary>
        void Profile_ChangeLength()
        {
            foreach(var _Preform in myMillingData.ListOfPreforms)
            {
                _Preform.myAnchor.SetPosition(_Preform.GetParameter("X", 0), _Preform.IsRightSide);
                double myNewX = _Preform.myAnchor.GetPosition(myMillingData.Profile.Length, _Preform.IsRightSide);
                double myY = _Preform.GetParameter("Y", 0);
                double myZ = _Preform.GetParameter("Z", 0);
                _Preform.Move(myNewX, myY, myZ);
            }
            Update();
        }
        #endregion
    }
}
