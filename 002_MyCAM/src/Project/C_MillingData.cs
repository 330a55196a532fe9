/*
 * Holds the milling state of one project: the profile or profiles on the table, their clamps, the
 * spindle, the preforms (cuts) and the free spaces where clamps can sit between angled cuts.
 * Preforms enter through Insert and are read back through GetPreforms, which expands groups and
 * orders the cuts; that list feeds the tool check, the collision checks and the free-space search.
 * Clamp placement runs in a fixed order: GetFreeSpaces rebuilds ListOfFreeSpaces, GetPositions
 * picks a layout for the table mode and Side, and ChangePosition or ChangePosition_2T moves clamps
 * into free spaces and marks the start, middle and finish slots they take. The step-by-step check
 * of one selected preform shares CurrentSelection, ListOfGObjects, CurrentIndex and LastG, so
 * StartCheckSelection must run before NextCheckSelection or PreviousCheckSelection. Each checking
 * method turns a cut point into a spindle pose by projecting its Y and the cut depth through the
 * preform's angle.
 */
using cadex;
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.Draw.Spindle;
using MyCAM.Optimizers.Clipboard;
using MyCAM.Output;
using MyCAM.Settings;
using MyCAM.View;
using ElvoVan.Translations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace MyCAM.Project
{
    /// <summary>
    /// Most clamp and free-space methods read ListOfClamps[0].Width, so they need at least one
    /// clamp, which InitClamps creates only when the machine is not also a cutting machine.
    /// </summary>
    public class C_MillingData
    {

        #region Public Properties

        /// <summary>
        /// Filled by InitClamps and emptied by RemoveClamps; PositionClamps moves clamp i to the
        /// i-th computed position.
        /// </summary>
        public List<C_Clamp> ListOfClamps { get; set; } = new();
        /// <summary>
        /// Top-level preforms, group entries included; GetPreforms expands groups into their
        /// children, but GetAngles and Filter work on this list as it stands.
        /// </summary>
        public List<C_Preform> ListOfPreforms { get; set; } = new();
        /// <summary>
        /// Set by the constructor; its myRoot is the scene node that clamps, spindle and free
        /// spaces are created under.
        /// </summary>
        public C_View? myView;
        /// <summary>
        /// Kept in step with ListOfPreforms: Insert, Remove and Clear change both.
        /// </summary>
        public C_Sort Sorting { get; set; } = new();
        /// <summary>
        /// Rebuilt by GetFreeSpaces, with the main profile's spaces first and Profile2's spaces
        /// after them. GetPositionsLeft and GetPositionsRight read the first and last entries, so
        /// they need at least one space.
        /// </summary>
        public List<C_FreeSpace> ListOfFreeSpaces { get; set; } = new();
        /// <summary>
        /// Chooses the order GetPreforms returns: by tool, angle and X when true, by Index when
        /// false. Clear sets it back to true.
        /// </summary>
        public bool AutomaticSort { get; set; } = true;
        public bool IsOpenedFromListOfCuts { get; set; } = false;
        /// <summary>
        /// Chooses the clamp layout in GetPositions together with the two-tables setting.
        /// </summary>
        public TypeOfSide Side { get; set; } = TypeOfSide.Left;

        #endregion Public Properties

        #region Public Field Objects

        /// <summary>
        /// The preform being stepped through; set by StartCheckSelection and cleared by
        /// StopCheckSelection.
        /// </summary>
        C_Preform? CurrentSelection = null;
        /// <summary>
        /// Interpolated points of the selected preform's path, built by StartCheckSelection;
        /// consecutive segments share an end point, so the list holds repeated points.
        /// </summary>
        private List<C_GObject> ListOfGObjects = new();
        /// <summary>
        /// The point shown last; NextCheckSelection and PreviousCheckSelection skip points within
        /// 0.01 of it.
        /// </summary>
        private C_GObject LastG = null;
        /// <summary>
        /// Index into ListOfGObjects; it wraps around at both ends.
        /// </summary>
        private int CurrentIndex = 0;

        //clipboard for cut
        public C_Clipboard? Clipboard { get; set; }

        /// <summary>
        /// The clipboard is created with the same view as this project.
        /// </summary>
        public C_MillingData(C_View view)
        {
            // Every method that builds scene objects or refreshes the screen goes through this
            // view.
            myView = view;
            Clipboard = new C_Clipboard(view);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The main profile; Insert(C_Profile) sets it, and clamp creation, pressing, free spaces
        /// and every clamp layout read its Location, Length and Width.
        /// </summary>
        public C_Profile Profile { get;  set; }
        /// <summary>
        /// Created by InitSpindle; every collision and check-selection method calls into it without
        /// a null check.
        /// </summary>
        public C_Spindle Spindle { get;  set; }
        /// <summary>
        /// The second profile, read by the Double layouts and GetProfile2FreeSpaces; the layout
        /// methods do not check it for null.
        /// </summary>
        public C_Profile Profile2 { get;  set; }
        /// <summary>
        /// The last path segment of FileName, as given by Path.GetFileName.
        /// </summary>
        public string Name => Path.GetFileName(FileName);
        /// <summary>
        /// Cleared to an empty string by Clear.
        /// </summary>
        public string FileName { get; set; }

        #endregion Public Properties

        #region Public Enum

        /// <summary>
        /// GetPositions branches on this value; Double places clamps on both profiles.
        /// </summary>
        public enum TypeOfSide
        {
            Left,
            Right,
            Double
        }

        #endregion Public Enum

        #region Public Methods

        /// <summary>
        /// Initialize clamps on the table
        /// </summary>
        public void InitClamps()
        {
            // Clamps are laid side by side from position 0, each one Math.Round(width + 2) after
            // the last; for a clamp width of 80 they land at 0, 82 and 164. Clamps are appended to
            // whatever ListOfClamps already holds, and RemoveClamps is what empties it.
            if (!C_AppSettings.Current.IsAlsoCuttingMachine)
            {
                double Position = 0;
                for (int i = 0; i < C_ClampSettings.Current.ClampsQuantity; i++)
                {
                    // Clamp numbers start at 1; Profile.Width is read here, so Profile must be set
                    // first, as Insert(C_Profile) does.
                    var Clamp = C_Program.CreateClamp(myView.myRoot, Position,
                        i + 1, Profile.Width);
                    ListOfClamps.Add(Clamp);
                    Position += Math.Round(Clamp.Width + 2);
                }
            }
        }

        /// <summary>
        /// Removing clamps on the table
        /// </summary>
        public void RemoveClamps()
        {
            // Each clamp's Delete runs before the list is cleared, so no clamp stays in the scene
            // after it leaves the list.
            if (!C_AppSettings.Current.IsAlsoCuttingMachine)
            {
                foreach (var Clamp in ListOfClamps)
                {
                    Clamp.Delete();
                }
                ListOfClamps.Clear();
            }
        }

        /// <summary>
        /// Update the clamps
        /// </summary>
        public void UpdateClamps()
        {
            if (!C_AppSettings.Current.IsAlsoCuttingMachine)
            {
                foreach (var Clamp in ListOfClamps)
                {
                    // Visibility follows the ViewClamps setting each time this runs; nothing else
                    // about the clamps changes.
                    Clamp.Visibility = C_AppSettings.Current.ViewClamps; 
                }
            }
        }

        public void PressClamps()
        {
            if (!C_AppSettings.Current.IsAlsoCuttingMachine)
            {
                // The jaw moves by the profile width, positive when the clamp is inverted and
                // negative otherwise; for a width of 40 that is 40 or -40.
                var offset = C_AppSettings.Current.IsClampInverted ? Profile.Width : -Profile.Width;

                foreach (var Clamp in ListOfClamps)
                {
                    // ClampPart_3 goes to the clamp's position plus the OffsetClamps setting, with
                    // the signed width as the second move value.
                    Clamp.ClampPart_3.Move(Clamp.Position + C_ClampSettings.Current.OffsetClamps, offset);
                }
            }
        }

        /// <summary>
        /// Initialize spindle on the table
        /// </summary>
        public void InitSpindle()
        {
            // A new spindle is created under the view's root each time; any earlier Spindle is
            // replaced without being deleted here, which RemoveSpindle handles.
            Spindle = C_Program.CreateSpindle(myView.myRoot);
        }

        /// <summary>
        /// Removing spindle on the table
        /// </summary>
        public void RemoveSpindle()
        {
            // The null check makes a second call harmless; Spindle is null afterwards, so
            // collision and check methods must not run until InitSpindle runs again.
            if (Spindle != null)
            {
                Spindle.Delete();
                Spindle = null;
            }
        }

        /// <summary>
        /// Insert the profile on the table
        /// </summary>
        /// <param name="Draw"></param>
        public void Insert(C_Profile Draw)
        {
            // Profile is set before InitClamps because clamp creation reads Profile.Width.
            Profile = Draw;
            InitClamps();
            InitSpindle();
        }

        /// <summary>
        /// Insert the preform on the table
        /// </summary>
        /// <param name="Draw"></param>
        public void Insert(C_Preform Draw)
        {
            // When a profile is present, the preform's anchor takes the profile's length; without
            // one the anchor is left as it is.
            if (Profile != null)
            {
                //The preform will be attach to the profile (It will stay with coordinates related to the profile)
                Draw.myAnchor.Length = Profile.Length;
            }
            // The preform goes into both lists so that the project list and Sorting stay matched.
            ListOfPreforms.Add(Draw);
            Sorting.Add(Draw);
        }

        /// <summary>
        /// Remove the preform on the table
        /// </summary>
        /// <param name="Draw"></param>
        public void Remove(C_Preform Draw)
        {
            // List.Remove does nothing when the preform is not in the list, so removing twice has
            // no effect.
            ListOfPreforms.Remove(Draw);
            Sorting.Remove(Draw);
        }

        /// <summary>
        /// Clear all preforms on the table
        /// </summary>
        public void Clear()
        {
            // Only the preform lists, the file name and the sort mode are reset; clamps, spindle,
            // profiles and free spaces are left in place.
            AutomaticSort = true;
            FileName = string.Empty;
            ListOfPreforms.Clear();
            Sorting.Clear();
        }

        /// <summary>
        /// Get all preforms ordered by: tool -> angle -> X axe
        /// </summary>
        /// <returns></returns>
        public List<C_Preform> GetPreforms()
        {
            //Add all preforms on the project
            List<C_Preform> Preforms = new();
            // Ordinary preforms are taken as they are; group entries are left out here and
            // replaced by their children below.
            Preforms.AddRange(ListOfPreforms.Where(x => x.Type != C_Preform.TypeOfPreform.Group));

            // Each group child is turned into the object returned by Clone with a new scene node,
            // keeps the child's Index so manual order still works, and is moved by the group
            // offset plus its own; with a group at X 100 and a child at X 20 the move gets 120 for
            // X.
            foreach (var g in ListOfPreforms.Where(x => x.Type == C_Preform.TypeOfPreform.Group))
            {
                foreach (var p in g.ListOfPreforms)
                {
                    var pre = p.Clone(new ModelPrs_SceneNode(), -9999, -9999, -9999, -9999);
                    pre.Index = p.Index;
                    pre.Move(g.GetParameter("X", 0) + pre.GetParameter("X", 0),
                        g.GetParameter("Y", 0) + pre.GetParameter("Y", 0),
                        g.GetParameter("Z", 0) + pre.GetParameter("Z", 0));
                    Preforms.Add(pre);
                }
            }

            List<C_Preform> Cuts;
            // OrderBy and ThenBy are stable, so equal keys keep list order. Preforms with no tool
            // give a null key and come first. For two cuts with the same tool and angles 0 and
            // -90, the -90 cut comes first, then ties fall to X.
            if (AutomaticSort)
            {
                //Order by tool -> angle -> X axe
                Cuts = Preforms.OrderBy(x => x.myTool?.Id)
                .ThenBy(x => x.GetParameter("Angle", 0))
                .ThenBy(x => x.GetParameter("X", 0)).ToList();
            }
            else
            {
                // Manual order follows each preform's Index, which group children copy from their
                // source.
                Cuts = Preforms.OrderBy(x => x.Index).ToList();
            }

            return Cuts;
        }

        /// <summary>
        /// Get all angles of the project
        /// </summary>
        /// <returns></returns>
        public List<double> GetAngles()
        {
            // Distinct angles in the order first met, compared with exact equality; only top-level
            // preforms are read, so a group adds its own Angle parameter and not its children's.
            List<double> Angles = new();
            foreach (var Preform in ListOfPreforms)
            {
                double Ang = Preform.GetParameter("Angle", 0);
                if (!Angles.Exists(x => x == Ang))
                {
                    Angles.Add(Ang);
                }
            }
            return Angles;
        }

        /// <summary>
        /// Filter preforms by visibility
        /// </summary>
        /// <param name="value"></param>
        /// <param name="Preform"></param>
        public void Filter(bool value, C_Preform Preform = null)
        {
            // With value true all preforms are hidden and only the given one is shown again; with
            // false all are shown and the given one stays visible too.
            foreach (var Pre in ListOfPreforms)
            {
                Pre.Visibility = !value;
            }

            if (Preform != null)
            {
                Preform.Visibility = true;
            }
            // One forced refresh after all visibility changes rather than one per preform.
            myView.Update(true);
        }

        /// <summary>
        ///  Change the ghost effect on Preforms
        /// </summary>
        /// <param name="value"></param>
        public void Ghost(bool value)
        {
            // Nothing changes when there is no main profile; otherwise the clamps, the main
            // profile and, when present, the second profile get the same ghost value.
            if (Profile != null)
            {
                foreach (var Clamp in ListOfClamps)
                {
                    Clamp.Ghost = value;
                }
                Profile.Ghost = value;
                if (Profile2 != null)
                {
                    Profile2.Ghost = value;
                }
            }
        }

        /// <summary>
        /// Check collisions before start the cutting
        /// </summary>
        /// <returns></returns>
        public bool CheckCollition()
        {
            // Tests the spindle only in its current pose against every clamp; each clamp it
            // touches adds one translated line, and any line at all turns the result false and
            // records a CollisionsDetected state.
            string Message = string.Empty;

            foreach (var Clamp in ListOfClamps)
            {
                if (Spindle.Intersects(Clamp))
                {
                    Message += $"{Languages.GetTranslation("Move")} [Clamp: {Clamp.Number}] \n";
                }
            }

            if (Message != string.Empty)
            {
                C_States.Add(C_States.TypeState.CollisionsDetected, Message);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Check collisions for each preform before start the cutting (In a separated task)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckCollitions(C_View View, int TimeOut = 0, double Step = 5, double StepAng = 30)
        {
            // Walks every cut of GetPreforms inside a task, poses the spindle along each path and
            // at each layer, and flags any clamp it touches. Step is the spacing of points on
            // straight moves, StepAng the angle between points on arcs, and TimeOut the pause
            // after each pose so the view can show it. Message is filled inside the task and read
            // only after the await.
            string Message = string.Empty;

            var task = new Task<bool>(() =>
            {
                try
                {
                    foreach (var Preform in GetPreforms())
                    {
                        // The spindle takes each cut's tool before it is posed; a preform without
                        // a tool throws here and the catch turns that into a false result.
                        Spindle.ChangeTool(Preform.myTool.Tool);
                        if (Preform.Type != C_Preform.TypeOfPreform.Hole)
                        {
                            // The first GObject has no segment leading to it, so it is only stored
                            // as Last.
                            bool Start = true;
                            C_GObject Last = null;
                            // Starting far from any point makes the first interpolated point count
                            // as a move.
                            double LX = -9999;
                            double LY = -9999;
                            foreach (var g in Preform.GetGObjects())
                            {
                                // A segment is walked only when its end lies 0.01 or more from the
                                // previous end; circles are always walked because their start and
                                // end can coincide.
                                if (!Start && (HasToMove(Last.X, Last.Y, g) || Preform.Type == C_Preform.TypeOfPreform.Circle))
                                {
                                    foreach (var p in GetPositions(Last, g, Step, StepAng))
                                    {
                                        // Repeated points, such as the shared end of two segments,
                                        // are skipped so the spindle is not posed twice in one
                                        // place.
                                        if (HasToMove(LX, LY, p))
                                        {
                                            var Angle = Preform.GetParameter("Angle", 0);

                                            // The point's Y is rotated by -Angle into a height and
                                            // a depth, and the cut depth is projected by Angle and
                                            // subtracted. At Angle 0 the height is p.Y, the depth
                                            // 0, and Z drops by the full Depth parameter; at Angle
                                            // 90 the height is 0, the depth -p.Y, and Y drops by
                                            // the Depth parameter.
                                            var Height = p.Y * Math.Cos(C_Calculate.DegreesToRadians(-Angle));
                                            var Depth = p.Y * Math.Sin(C_Calculate.DegreesToRadians(-Angle));
                                            var PositionY = Preform.GetParameter("Depth", 0) * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                                            var PositionZ = Preform.GetParameter("Depth", 0) * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                                            // Right-side cuts measure X from the far end of the
                                            // table: with a table of 6000, X 1000 and p.X 20 the
                                            // spindle goes to 5020.
                                            if (Preform.IsRightSide)
                                            {
                                                Spindle.Position(C_MachineSettings.Current.LengthTable - Preform.GetParameter("X", 0) + p.X,
                                                    Preform.GetParameter("Y", 0) + Height - PositionY,
                                                    Preform.GetParameter("Z", 0) + Depth - PositionZ,
                                                    Angle);
                                            }
                                            else
                                            {
                                                Spindle.Position(Preform.GetParameter("X", 0) + p.X,
                                                    Preform.GetParameter("Y", 0) + Height - PositionY,
                                                    Preform.GetParameter("Z", 0) + Depth - PositionZ,
                                                    Angle);
                                            }
                                            //Update the view and wait
                                            View.Update(true);

                                            // Clamps are only flagged here; the message is built
                                            // once after every cut has been walked, so a clamp hit
                                            // many times is listed once.
                                            foreach (var Clamp in ListOfClamps)
                                            {
                                                if (Spindle.Intersects(Clamp))
                                                {
                                                    Clamp.WillCollisioned = true;
                                                }
                                            }
                                            // A TimeOut of 0 passes 0 to Thread.Sleep, so the walk
                                            // does not wait between poses.
                                            Thread.Sleep(TimeOut);
                                        }
                                        // LX and LY track the last point seen, posed or not, so
                                        // the next point is compared with its direct neighbour.
                                        LX = p.X;
                                        LY = p.Y;
                                    }
                                }
                                // Last becomes the current GObject whether or not its segment was
                                // walked.
                                Last = g;
                                Start = false;
                            }

                            // Each layer repeats the whole path at the layer's depth; Start is
                            // already false and Last holds the final point, so the first segment
                            // of every layer pass runs from the end of the previous pass.
                            foreach (var Layer in Preform.ListOfLayers)
                            {
                                foreach (var g in Preform.GetGObjects())
                                {
                                    if (!Start && (HasToMove(Last.X, Last.Y, g) || Preform.Type == C_Preform.TypeOfPreform.Circle))
                                    {
                                        foreach (var p in GetPositions(Last, g, Step, StepAng))
                                        {
                                            if (HasToMove(LX, LY, p))
                                            {
                                                var Angle = Preform.GetParameter("Angle", 0);

                                                var Height = p.Y * Math.Cos(C_Calculate.DegreesToRadians(-Angle));
                                                var Depth = p.Y * Math.Sin(C_Calculate.DegreesToRadians(-Angle));
                                                // The layer's depth replaces the Depth parameter; a
                                                // layer with Distance 2 and Depth 3 puts the spindle
                                                // 5 deep along the cut angle.
                                                var D = Layer.Distance + Layer.Depth;
                                                var PositionY = D * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                                                var PositionZ = D * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                                                if (Preform.IsRightSide)
                                                {
                                                    Spindle.Position(C_MachineSettings.Current.LengthTable - Preform.GetParameter("X", 0) + p.X,
                                                        Preform.GetParameter("Y", 0) + Height - PositionY,
                                                        Preform.GetParameter("Z", 0) + Depth - PositionZ,
                                                        Angle);
                                                }
                                                else
                                                {
                                                    Spindle.Position(Preform.GetParameter("X", 0) + p.X,
                                                        Preform.GetParameter("Y", 0) + Height - PositionY,
                                                        Preform.GetParameter("Z", 0) + Depth - PositionZ,
                                                        Angle);
                                                }
                                                //Update the view and wait
                                                View.Update(true);

                                                foreach (var Clamp in ListOfClamps)
                                                {
                                                    if (Spindle.Intersects(Clamp))
                                                    {
                                                        Clamp.WillCollisioned = true;
                                                    }
                                                }
                                                Thread.Sleep(TimeOut);
                                            }
                                            LX = p.X;
                                            LY = p.Y;
                                        }
                                    }
                                    Last = g;
                                    Start = false;
                                }
                            }
                        }
                        else
                        {
                            //Position the spindle
                            var Angle = Preform.GetParameter("Angle", 0);
                            // A hole has no path, so the spindle is posed once at the hole's
                            // position offset by the depth projection, then once more for each
                            // layer.
                            var PositionY = Preform.GetParameter("Depth", 0) * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                            var PositionZ = Preform.GetParameter("Depth", 0) * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                            if (Preform.IsRightSide)
                            {
                                Spindle.Position(C_MachineSettings.Current.LengthTable - Preform.GetParameter("X", 0),
                                Preform.GetParameter("Y", 0) - PositionY,
                                Preform.GetParameter("Z", 0) - PositionZ,
                                Angle);
                            }
                            else
                            {
                                Spindle.Position(Preform.GetParameter("X", 0),
                                Preform.GetParameter("Y", 0) - PositionY,
                                Preform.GetParameter("Z", 0) - PositionZ,
                                Angle);
                            }
                            //Update the view and wait
                            View.Update(true);

                            foreach (var Clamp in ListOfClamps)
                            {
                                if (Spindle.Intersects(Clamp))
                                {
                                    Clamp.WillCollisioned = true;
                                }
                            }
                            foreach (var Layer in Preform.ListOfLayers)
                            {
                                // Same projection as above with the layer depth in place of the
                                // Depth parameter.
                                var D = Layer.Distance + Layer.Depth;
                                PositionY = D * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                                PositionZ = D * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                                if (Preform.IsRightSide)
                                {
                                    Spindle.Position(C_MachineSettings.Current.LengthTable - Preform.GetParameter("X", 0),
                                    Preform.GetParameter("Y", 0) - PositionY,
                                    Preform.GetParameter("Z", 0) - PositionZ,
                                    Angle);
                                }
                                else
                                {
                                    Spindle.Position(Preform.GetParameter("X", 0),
                                    Preform.GetParameter("Y", 0) - PositionY,
                                    Preform.GetParameter("Z", 0) - PositionZ,
                                    Angle);
                                }
                                //Update the view and wait
                                View.Update(true);

                                foreach (var Clamp in ListOfClamps)
                                {
                                    if (Spindle.Intersects(Clamp))
                                    {
                                        Clamp.WillCollisioned = true;
                                    }
                                }
                            }
                            // Holes pause once after all their layers, not after each pose.
                            Thread.Sleep(TimeOut);
                        }
                    }
                    // After all cuts the spindle goes back to the origin and the view is refreshed
                    // before the flags are read.
                    Spindle.Position(0, 0, 0, 0);
                    View.Update(true);
                    foreach (var Clamp in ListOfClamps)
                    {
                        // Each flagged clamp adds one line and has its flag cleared, so the next
                        // check starts with no marks.
                        if (Clamp.WillCollisioned)
                        {
                            Message += $"{Languages.GetTranslation("Move")} [Clamp: {Clamp.Number}] \n";
                            Clamp.WillCollisioned = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error is logged and the check fails; the clamps marked before it are
                    // reset, so a later run starts clean.
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(e.Message));
                    foreach (var Clamp in ListOfClamps) Clamp.WillCollisioned = false;
                    return false;
                }
                return true;
            });

            // The task is created cold and started here; the await gives its result, and false
            // means the catch has already recorded the error.
            task.Start();
            if (!await task) return false;

            // A completed walk with any flagged clamp records CollisionsDetected and reports
            // failure.
            if (Message != string.Empty)
            {
                C_States.Add(C_States.TypeState.CollisionsDetected, Message);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Start process of checking selection
        /// </summary>
        public void StartCheckSelection()
        {
            // Takes the first selected preform, builds its interpolated path with a coarser step
            // of 20 and 90 degrees, and poses the spindle at the first point. First throws on an
            // empty selection, the catch records it, and CurrentSelection keeps its earlier value.
            try
            {
                //Get the current selected preform
                CurrentSelection = myView.GetSelection(false).First();

                //Change the spindle tool
                Spindle.ChangeTool(CurrentSelection.myTool.Tool);

                //Get all GObjects of the selected preform
                C_GObject FirstG = null;
                // For holes these stay 0, so the spindle is posed at the hole position itself with
                // no path offset.
                double LX = 0;
                double LY = 0;

                if (CurrentSelection.Type != C_Preform.TypeOfPreform.Hole)
                {
                    // Index and point list are reset only for path cuts; a hole leaves the
                    // previous list in place.
                    CurrentIndex = 0;
                    ListOfGObjects.Clear();

                    //Filter and adding coordinates
                    C_GObject Last = null;
                    bool Start = true;
                    foreach (var g in CurrentSelection.GetGObjects())
                    {
                        // Same segment filter as in CheckCollitions: a segment is walked when its
                        // end moved 0.01 or more, or always for circles.
                        if (!Start && (HasToMove(Last.X, Last.Y, g) || CurrentSelection.Type == C_Preform.TypeOfPreform.Circle))
                        {
                            foreach (var p in GetPositions(Last, g, 20, 90))
                            {
                                ListOfGObjects.Add(p);
                            }
                        }
                        Last = g;
                        Start = false;
                    }

                    // A cut with fewer than two GObjects gives no segments, so this index throws
                    // and the catch records it.
                    FirstG = ListOfGObjects[CurrentIndex];
                    LX = FirstG.X;
                    LY = FirstG.Y;
                }

                // The same projection as CheckCollitions, using the Depth parameter and the first
                // path point.
                var Angle = CurrentSelection.GetParameter("Angle", 0);
                var Height = LY * Math.Cos(C_Calculate.DegreesToRadians(-Angle));
                var Depth = LY * Math.Sin(C_Calculate.DegreesToRadians(-Angle));
                var PositionY = CurrentSelection.GetParameter("Depth", 0) * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                var PositionZ = CurrentSelection.GetParameter("Depth", 0) * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                // Right-side cuts are mirrored from the table length in the same way as in the
                // collision walk.
                if (CurrentSelection.IsRightSide)
                {
                    Spindle.Position(C_MachineSettings.Current.LengthTable - CurrentSelection.GetParameter("X", 0) + LX,
                        CurrentSelection.GetParameter("Y", 0) + Height - PositionY,
                        CurrentSelection.GetParameter("Z", 0) + Depth - PositionZ,
                        Angle);
                }
                else
                {
                    Spindle.Position(CurrentSelection.GetParameter("X", 0) + LX,
                        CurrentSelection.GetParameter("Y", 0) + Height - PositionY,
                        CurrentSelection.GetParameter("Z", 0) + Depth - PositionZ,
                        Angle);
                }

                //Update the view
                myView.Update(true);
                // For holes FirstG is null, so LastG is null after starting on a hole.
                LastG = FirstG;
            }
            catch (Exception e)
            {
                // Any failure is recorded as SomethingWentWrong and the step state is left as it
                // was when the error happened.
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(e.Message));
            }
        }

        /// <summary>
        /// Stop process of checking selection
        /// </summary>
        public void StopCheckSelection()
        {
            // Resets all shared step state, so Next and Previous have nothing to step through
            // until StartCheckSelection runs again.
            CurrentSelection = null;
            ListOfGObjects.Clear();
            LastG = null;
            CurrentIndex = 0;
        }

        /// <summary>
        /// Show next positions of the current preform that is checked
        /// </summary>
        public void NextCheckSelection()
        {
            // Advances to the next distinct point of the path and poses the spindle there; holes
            // are skipped because their position does not change.
            try
            {
                if (CurrentSelection == null || CurrentSelection.Type != C_Preform.TypeOfPreform.Hole)
                {
                    // Moving past the last point wraps to 0: with 5 points, index 4 goes to 0.
                    if (ListOfGObjects.Count > CurrentIndex + 1)
                    {
                        CurrentIndex++;
                    }
                    else
                    {
                        CurrentIndex = 0;
                    }

                    var GObject = ListOfGObjects[CurrentIndex];
                    // With more than two points, points within 0.01 of the last shown one are
                    // passed over, so the repeated joins between segments never give a step with
                    // no visible move.
                    if (ListOfGObjects.Count > 2)
                    {
                        while (!HasToMove(LastG.X, LastG.Y, GObject))
                        {
                            if (ListOfGObjects.Count > CurrentIndex + 1)
                            {
                                CurrentIndex++;
                            }
                            else
                            {
                                CurrentIndex = 0;
                            }
                            GObject = ListOfGObjects[CurrentIndex];
                        }
                    }

                    //Position the spindle
                    var Angle = CurrentSelection.GetParameter("Angle", 0);
                    // Pose calculation matches StartCheckSelection so stepping and starting agree
                    // on where a point is.
                    var Height = GObject.Y * Math.Cos(C_Calculate.DegreesToRadians(-Angle));
                    var Depth = GObject.Y * Math.Sin(C_Calculate.DegreesToRadians(-Angle));
                    var PositionY = CurrentSelection.GetParameter("Depth", 0) * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                    var PositionZ = CurrentSelection.GetParameter("Depth", 0) * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                    if (CurrentSelection.IsRightSide)
                    {
                        Spindle.Position(C_MachineSettings.Current.LengthTable - CurrentSelection.GetParameter("X", 0) + GObject.X,
                            CurrentSelection.GetParameter("Y", 0) + Height - PositionY,
                            CurrentSelection.GetParameter("Z", 0) + Depth - PositionZ,
                            Angle);
                    }
                    else
                    {
                        Spindle.Position(CurrentSelection.GetParameter("X", 0) + GObject.X,
                            CurrentSelection.GetParameter("Y", 0) + Height - PositionY,
                            CurrentSelection.GetParameter("Z", 0) + Depth - PositionZ,
                            Angle);
                    }

                    //Update the view
                    myView.Update(true);
                    // LastG is what the next call compares with when skipping repeats.
                    LastG = GObject;
                }
            }
            catch (Exception e)
            {
                // Errors, such as stepping with an empty point list, are recorded rather than
                // thrown to the caller.
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(e.Message));
            }
        }

        /// <summary>
        /// Show previous positions of the current preform that is checked
        /// </summary>
        public void PreviousCheckSelection()
        {
            // Mirror of NextCheckSelection, stepping backwards through the path.
            try
            {
                if (CurrentSelection == null || CurrentSelection.Type != C_Preform.TypeOfPreform.Hole)
                {
                    // Moving before the first point wraps to the last: with 5 points, index 0 goes
                    // to 4.
                    if (0 < CurrentIndex)
                    {
                        CurrentIndex--;
                    }
                    else
                    {
                        CurrentIndex = ListOfGObjects.Count - 1;
                    }

                    var GObject = ListOfGObjects[CurrentIndex];
                    // The same repeat skipping as in NextCheckSelection, walking towards lower
                    // indexes.
                    if (ListOfGObjects.Count > 2)
                    {
                        while (!HasToMove(LastG.X, LastG.Y, GObject))
                        {
                            if (0 < CurrentIndex)
                            {
                                CurrentIndex--;
                            }
                            else
                            {
                                CurrentIndex = ListOfGObjects.Count - 1;
                            }
                            GObject = ListOfGObjects[CurrentIndex];
                        }
                    }

                    //Position the spindle
                    var Angle = CurrentSelection.GetParameter("Angle", 0);
                    // Same projection as the forward step.
                    var Height = GObject.Y * Math.Cos(C_Calculate.DegreesToRadians(-Angle));
                    var Depth = GObject.Y * Math.Sin(C_Calculate.DegreesToRadians(-Angle));
                    var PositionY = CurrentSelection.GetParameter("Depth", 0) * Math.Sin(C_Calculate.DegreesToRadians(Angle));
                    var PositionZ = CurrentSelection.GetParameter("Depth", 0) * Math.Cos(C_Calculate.DegreesToRadians(Angle));

                    if (CurrentSelection.IsRightSide)
                    {
                        Spindle.Position(C_MachineSettings.Current.LengthTable - CurrentSelection.GetParameter("X", 0) + GObject.X,
                            CurrentSelection.GetParameter("Y", 0) + Height - PositionY,
                            CurrentSelection.GetParameter("Z", 0) + Depth - PositionZ,
                            Angle);
                    }
                    else
                    {
                        Spindle.Position(CurrentSelection.GetParameter("X", 0) + GObject.X,
                            CurrentSelection.GetParameter("Y", 0) + Height - PositionY,
                            CurrentSelection.GetParameter("Z", 0) + Depth - PositionZ,
                            Angle);
                    }

                    //Update the view
                    myView.Update(true);
                    // Keeps LastG in step so Next and Previous can be mixed freely.
                    LastG = GObject;
                }
            }
            catch (Exception e)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(e.Message));
            }
        }

        /// <summary>
        /// Get calculated positions between two GObjects
        /// </summary>
        /// <param name="start"></param>
        /// <param name="finish"></param>
        /// <param name="Step"></param>
        /// <param name="StepAng"></param>
        /// <returns></returns>
        private List<C_GObject> GetPositions(C_GObject start, C_GObject finish, double Step, double StepAng)
        {
            // Returns the start point, the points between it and the end, and the end point
            // itself, so consecutive segments share their join point. Straight moves are sampled
            // every Step along the line, arcs every StepAng around the centre given by finish.I
            // and finish.J.
            List<C_GObject> Positions = new();

            // Anything that is not an arc, circle segments included if their type is not Arc, is
            // treated as a straight line.
            if (finish.myType != C_GObject.TypeGObject.Arc)
            {
                var X = finish.X - start.X;
                var Y = finish.Y - start.Y;
                // Hyp is the segment length; Ang comes from C_Calculate.GetAngle for that length
                // and the Y change.
                var Hyp = C_Calculate.GetHypotenuse(X, Y);
                var Ang = C_Calculate.GetAngle(Hyp, Y);
                Positions.Add(new C_GObject(start.X, start.Y));
                // Sampling starts one Step in and stops before the end: with length 12 and Step 5
                // the list holds the start, points at 5 and 10, and the end, four points in all. A
                // segment shorter than Step gives only its start and end.
                double Count = Step;
                while (Count < Hyp)
                {
                    //Get X coordinate
                    var XCalc = Count * Math.Cos(C_Calculate.DegreesToRadians(Ang));

                    //Get Y coordinate
                    var YCalc = Count * Math.Sin(C_Calculate.DegreesToRadians(Ang));

                    // Only X is mirrored by sign here; the sign of Y comes from the angle.
                    if (X < 0)
                    {
                        XCalc = -XCalc;
                    }
                    // The offsets are relative to the start, so the start is added back to give
                    // absolute points.
                    XCalc += start.X;
                    YCalc += start.Y;

                    Positions.Add(new C_GObject(XCalc, YCalc));
                    Count += Step;
                }
                Positions.Add(new C_GObject(finish.X, finish.Y));
            }
            else
            {
                //Get angle for center finish (Only for arcs)
                var I1 = finish.I - finish.X;
                // I1 and J1 run from the end point to the arc centre; H1 is used as the radius for
                // every point on the arc.
                var J1 = finish.J - finish.Y;
                var H1 = C_Calculate.GetHypotenuse(I1, J1);
                var A1 = C_Calculate.GetAngle(H1, J1);
                //Get angle for center start (Only for arcs)
                var I2 = finish.I - start.X;
                // I2 and J2 run from the start point to the same centre, giving the angle A2 to
                // compare with A1.
                var J2 = finish.J - start.Y;
                var H2 = C_Calculate.GetHypotenuse(I2, J2);
                var A2 = C_Calculate.GetAngle(H2, J2);

                // AngArc is the swept angle between the two centre angles, taken as a positive
                // value first.
                var AngArc = Math.Abs(A1 - A2);

                Positions.Add(new C_GObject(start.X, start.Y));

                if (finish.IsClockWise)
                {
                    // For clockwise arcs, A1 is turned by 90 when the end lies left of the centre.
                    if (I1 > 0)
                    {
                        A1 = A1 + 90;
                    }

                    // When the magnitude of finish.Arc is above 0.99, AngArc becomes -360 plus the
                    // sweep, so the arc goes the long way round.
                    if (finish.Arc > 0.99 || finish.Arc < -0.99)
                    {
                        AngArc = -360 + AngArc;
                    }

                    // Clockwise arcs step from A1 by -StepAng down to -AngArc, whether or not the
                    // long way made it negative; points come from the centre at radius H1.
                    double Count = -StepAng;
                    // Clockwise stepping runs from -StepAng down to just above -AngArc: with a
                    // sweep of 90 and StepAng 30, points are made at -30 and -60 from A1, and the
                    // end point closes the arc.
                    while (Count > -Math.Abs(AngArc))
                    {
                        //Get X coordinate
                        var XCalc = H1 * Math.Cos(C_Calculate.DegreesToRadians(A1 + Count));

                        //Get Y coordinate
                        var YCalc = H1 * Math.Sin(C_Calculate.DegreesToRadians(A1 + Count));

                        // Points are placed around the centre (finish.I, finish.J), not the
                        // origin.
                        XCalc = XCalc + finish.I;
                        YCalc = YCalc + finish.J;

                        Positions.Add(new C_GObject(XCalc, YCalc));
                        Count -= StepAng;
                    }
                }
                else
                {
                    // Counter-clockwise arcs turn A1 by -90 when the end lies left of the centre.
                    if (I1 > 0)
                    {
                        A1 = A1 - 90;
                    }

                    // Here the long way is taken when the magnitude of finish.Arc is above 0.9,
                    // and the sweep becomes 360 minus AngArc.
                    if (finish.Arc > 0.9 || finish.Arc < -0.9)
                    {
                        AngArc = 360 - AngArc;
                    }

                    // Counter-clockwise stepping goes up from StepAng while below AngArc: a sweep
                    // of 100 becomes 260 when taken the long way, and with StepAng 30 gives eight
                    // points at 30 through 240.
                    double Count = StepAng;
                    while (Count < AngArc)
                    {
                        //Get X coordinate
                        var XCalc = H1 * Math.Cos(C_Calculate.DegreesToRadians(A1 + Count));

                        //Get Y coordinate
                        var YCalc = H1 * Math.Sin(C_Calculate.DegreesToRadians(A1 + Count));

                        XCalc = XCalc + finish.I;
                        YCalc = YCalc + finish.J;

                        Positions.Add(new C_GObject(XCalc, YCalc));
                        Count += StepAng;
                    }
                }
                // The exact end point is added last, whatever the step left over.
                Positions.Add(new C_GObject(finish.X, finish.Y));
            }

            return Positions;
        }

        /// <summary>
        /// Checking if has to move on showcheck
        /// </summary>
        /// <param name="LX"></param>
        /// <param name="LY"></param>
        /// <param name="GObject"></param>
        /// <returns></returns>
        private static bool HasToMove(double LX, double LY, C_GObject GObject)
        {
            // Returns true when X or Y differs from the last point by 0.01 or more; a difference
            // below 0.01 on both axes counts as no move. With LX 10, an X of 10.005 is not a move
            // and 10.02 is.
            bool MoveX = false;
            bool MoveY = false;
            double Lower = 0;
            double Higher = 0;

            Lower = LX - 0.01;
            Higher = LX + 0.01;
            // The bounds are open, so a difference of exactly 0.01 falls outside and counts as a
            // move.
            if (GObject.X > Lower & GObject.X < Higher)
            {
                MoveX = false;
            }
            else
            {
                MoveX = true;
            }

            Lower = LY - 0.01;
            Higher = LY + 0.01;
            if (GObject.Y > Lower & GObject.Y < Higher)
            {
                MoveY = false;
            }
            else
            {
                MoveY = true;
            }

            // Either axis moving is enough.
            return MoveX || MoveY;
        }

        /// <summary>
        /// Position clamps on their positions
        /// </summary>
        public void PositionClamps()
        {
            // Free spaces are rebuilt first because every layout reads them and ChangePosition
            // marks their slots.
            GetFreeSpaces();

            //Positions of the clamps
            List<double> APositions = GetPositions();

            //Move the clamps to their positions
            int i = 0;
            // Clamp i takes position i, so the chosen layout must return at least as many
            // positions as there are clamps; GetPositionsDouble returns four and the two-table
            // layouts six.
            foreach (var Clamp in ListOfClamps)
            {
                Clamp.MoveAbs(APositions[i]);
                i++;
            }
        }

        /// <summary>
        /// Get free spaces of all of the preforms
        /// </summary>
        public void GetFreeSpaces()
        {
            // Old spaces are deleted from the scene and the list before both profiles are scanned
            // again.
            RemoveFreeSpaces();

            // Profile spaces are added before Profile2 spaces, which sets the order ChangePosition
            // walks them in.
            GetProfileFreeSpaces();
            GetProfile2FreeSpaces();

            // With two tables each free space is cut to the gap between FinishTable1 and
            // StartTable2; pieces shorter than a clamp are removed, and the removals are collected
            // in ToRemove because the list cannot change while it is being enumerated.
            if (C_AppSettings.Current.WithTwoTables)
            {
                // Example of a trim with FinishTable1 3000, StartTable2 3200 and clamp width 100:
                // a space from 2500 to 3100 gets Finish 2900, is 400 long, and is drawn again.
                List<C_FreeSpace> ToRemove = new();
                List<C_FreeSpace> ToAdd = new();
                foreach (var FreeSpace in ListOfFreeSpaces)
                {
                    // Only spaces that reach into the gap between the tables are touched; spaces
                    // well inside one table keep their shape.
                    if (FreeSpace.Start < C_ClampSettings.Current.StartTable2 & FreeSpace.Finish > C_ClampSettings.Current.FinishTable1 - ListOfClamps[0].Width)
                    {
                        // A space starting on table 1 and ending in the gap is cut back so a clamp
                        // still fits before the end of table 1.
                        if (FreeSpace.Start < C_ClampSettings.Current.FinishTable1 & FreeSpace.Finish < C_ClampSettings.Current.StartTable2)
                        {
                            FreeSpace.Finish = C_ClampSettings.Current.FinishTable1 - ListOfClamps[0].Width;

                            if (FreeSpace.Length < ListOfClamps[0].Width)
                            {
                                FreeSpace.Delete();
                                ToRemove.Add(FreeSpace);
                            }
                            else
                            {
                                FreeSpace.Draw();
                            }
                        }
                        // A space starting in the gap and ending on table 2 is moved to start at
                        // table 2.
                        if (FreeSpace.Start > C_ClampSettings.Current.FinishTable1 & FreeSpace.Finish > C_ClampSettings.Current.StartTable2)
                        {
                            FreeSpace.Start = C_ClampSettings.Current.StartTable2;

                            if (FreeSpace.Length < ListOfClamps[0].Width)
                            {
                                FreeSpace.Delete();
                                ToRemove.Add(FreeSpace);
                            }
                            else
                            {
                                FreeSpace.Draw();
                            }
                        }
                        // A space lying wholly inside the gap cannot hold a clamp, so it is
                        // deleted.
                        if (FreeSpace.Start > C_ClampSettings.Current.FinishTable1 & FreeSpace.Finish < C_ClampSettings.Current.StartTable2)
                        {
                            FreeSpace.Delete();
                            ToRemove.Add(FreeSpace);
                        }
                        // A space that spans both tables is split: a clone covers table 2 and the
                        // original is trimmed to table 1; the clone is added after the loop
                        // through ToAdd.
                        if (FreeSpace.Start < C_ClampSettings.Current.FinishTable1 & FreeSpace.Finish > C_ClampSettings.Current.StartTable2)
                        {
                            var FreeSpace2 = FreeSpace.Clone(C_ClampSettings.Current.StartTable2, FreeSpace.Finish);
                            if (FreeSpace2.Length < ListOfClamps[0].Width)
                            {
                                FreeSpace2.Delete();
                                ToRemove.Add(FreeSpace2);
                            }
                            else
                            {
                                ToAdd.Add(FreeSpace2);
                            }

                            FreeSpace.Finish = C_ClampSettings.Current.FinishTable1 - ListOfClamps[0].Width;

                            if (FreeSpace.Length < ListOfClamps[0].Width)
                            {
                                FreeSpace.Delete();
                                ToRemove.Add(FreeSpace);
                            }
                            else
                            {
                                FreeSpace.Draw();
                            }
                        }
                    }
                }
                // Removals and the split-off halves are applied after the loop, so table 2 pieces
                // end up after all the other spaces in the list.
                foreach (var FreeSpace in ToRemove)
                {
                    ListOfFreeSpaces.Remove(FreeSpace);
                }
                ListOfFreeSpaces.AddRange(ToAdd);
            }
        }

        /// <summary>
        /// Remove all free spaces
        /// </summary>
        public void RemoveFreeSpaces()
        {
            // Each space is deleted from the scene before the list is cleared.
            foreach (var Free in ListOfFreeSpaces)
            {
                Free.Delete();
            }
            ListOfFreeSpaces.Clear();
        }

        /// <summary>
        /// Get free spaces only for profile
        /// </summary>
        private void GetProfileFreeSpaces()
        {
            // Builds free spaces along the main profile between cuts that are not at angle 0,
            // keeping room for a clamp and a clearance on each side of each cut.
            if (Profile == null) return;

            double Start = Profile.Location;
            double End = Profile.Location + Profile.Length;
            // ListOfClamps[0] is read here, so this needs at least one clamp whenever a profile is
            // present.
            double ClampW = ListOfClamps[0].Width;

            // The usable span is clipped to OffsetClamps from each table end: on a table of 6000
            // with offset 50, a profile from 0 to 6500 gives 50 to 5950.
            if (Start < C_ClampSettings.Current.OffsetClamps)
            {
                Start = C_ClampSettings.Current.OffsetClamps;
            }
            if (End > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps)
            {
                End = C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps;
            }
            // FreeStart is where the next free space may begin; each cut pushes it past its right
            // clearance.
            double FreeStart = Start;

            // The first cut is compared with these far-left values, so its Min lies past LastMax
            // and it starts a new gap.
            double LastMin = -9999;
            double LastMax = -9999;

            //Order it by min

            var Preforms = from p in GetPreforms() where p.GetParameter("Angle", 0) != 0 orderby (p.myBox.Center().X() - p.myBox.XRange() / 2 - GetLeftOffset(p.GetParameter("Angle", 0))) select p;
            foreach (var Preform in Preforms)
            {
                // Min and Max are the cut's extent along X, taken from its bounding box.
                double Min = Preform.myBox.Center().X() - Preform.myBox.XRange() / 2;
                double Max = Preform.myBox.Center().X() + Preform.myBox.XRange() / 2;
                var Angle = Preform.GetParameter("Angle", 0);

                // Each cut is compared only with the one before it: with a previous cut at 100 to
                // 300, a cut at 400 to 500 gives 1 (after a gap), 150 to 250 gives -1 (inside),
                // and 200 to 400 gives 2 (overlapping and reaching past).
                int Compare = -1;
                if (Min > LastMax)
                {
                    Compare = 1;
                }
                if (Min > LastMin && Max < LastMax)
                {
                    Compare = -1;
                }
                if (Min > LastMin + 0.001 && Min + 0.001 < LastMax && Max > LastMax + 0.001)
                {
                    Compare = 2;
                }

                // LastMin and LastMax always take the current cut, even one inside the previous
                // cut.
                LastMin = Min;
                LastMax = Max;

                // Cuts wholly outside the clipped profile span are ignored, though they still
                // became the previous cut above.
                if ((Min < End) && (Start < Max))
                {
                    switch (Compare)
                    {
                        // A cut inside the previous one adds no space and leaves FreeStart as it
                        // was.
                        case -1:
                            break;
                        case 1:
                            // Left and right clearances are 160 and 180 for angles below -45,
                            // otherwise 50 each. With FreeStart 50, a cut at angle -30 starting at
                            // 400 and a clamp width of 100, 150 is less than 350, so a space from
                            // 50 to 250 is added.
                            if (ClampW + GetLeftOffset(Angle) < (Min - FreeStart))
                            {
                                ListOfFreeSpaces.Add(new C_FreeSpace(myView.myRoot, FreeStart, Min - ClampW - GetLeftOffset(Angle), ClampW, Profile.Width, Profile.Height, Profile.YCenter, Profile.ZCenter));
                            }
                            // The next space can begin only after this cut and its right
                            // clearance.
                            FreeStart = Max + GetRightOffset(Angle);
                            break;
                        case 2:
                            // An overlapping cut that reaches into the last free space pushes its
                            // start past the cut's right clearance; the space is dropped once a
                            // clamp no longer fits. A space that ends before the cut stays.
                            var Free = ListOfFreeSpaces.LastOrDefault();
                            if (Free != null && Min < Free.Finish + ClampW)
                            {
                                Free.Start = Max + GetRightOffset(Angle);
                                if (ClampW < Free.Finish - Free.Start)
                                {
                                    Free.Draw();
                                }
                                else
                                {
                                    Free.Delete();
                                    ListOfFreeSpaces.Remove(Free);
                                }
                            }
                            // After an overlap FreeStart moves past this cut whether or not the
                            // last space was changed.
                            FreeStart = Max + GetRightOffset(Angle);
                            break;
                    }
                }
            }
            // The tail after the last cut becomes a space if more than a clamp width is left
            // before the clipped end, and it ends one clamp width before that end.
            if (ClampW < End - FreeStart)
            {
                ListOfFreeSpaces.Add(new C_FreeSpace(myView.myRoot, FreeStart, End - ClampW, ClampW, Profile.Width, Profile.Height, Profile.YCenter, Profile.ZCenter));
            }
        }

        /// <summary>
        /// Get free spaces only for profile 2
        /// </summary>
        private void GetProfile2FreeSpaces()
        {
            // Same scan as GetProfileFreeSpaces for the second profile, with Profile2's span and
            // sizes; it reads all preforms from GetPreforms, and its spaces go after the main
            // profile's.
            if (Profile2 == null) return;

            double Start = Profile2.Location;
            double End = Profile2.Location + Profile2.Length;
            // A clamp is needed here as in the main-profile scan.
            double ClampW = ListOfClamps[0].Width;

            if (Start < C_ClampSettings.Current.OffsetClamps)
            {
                Start = C_ClampSettings.Current.OffsetClamps;
            }
            if (End > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps)
            {
                End = C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps;
            }
            // FreeStart and the previous-cut values restart for the second profile, so its first
            // cut starts a new gap.
            double FreeStart = Start;

            double LastMin = -9999;
            double LastMax = -9999;

            //Order it by min

            var Preforms = from p in GetPreforms() where p.GetParameter("Angle", 0) != 0 orderby (p.myBox.Center().X() - p.myBox.XRange() / 2 - GetLeftOffset(p.GetParameter("Angle", 0))) select p;
            foreach (var Preform in Preforms)
            {
                double Min = Preform.myBox.Center().X() - Preform.myBox.XRange() / 2;
                double Max = Preform.myBox.Center().X() + Preform.myBox.XRange() / 2;
                var Angle = Preform.GetParameter("Angle", 0);

                // Same comparison with the previous cut as for the main profile.
                int Compare = -1;
                if (Min > LastMax)
                {
                    Compare = 1;
                }
                if (Min > LastMin && Max < LastMax)
                {
                    Compare = -1;
                }
                if (Min > LastMin + 0.001 && Min + 0.001 < LastMax && Max > LastMax + 0.001)
                {
                    Compare = 2;
                }

                LastMin = Min;
                LastMax = Max;

                // Only cuts over Profile2's clipped span change its spaces.
                if ((Min < End) && (Start < Max))
                {
                    switch (Compare)
                    {
                        case -1:
                            break;
                        case 1:
                            if (ClampW + GetLeftOffset(Angle) < (Min - FreeStart))
                            {
                                ListOfFreeSpaces.Add(new C_FreeSpace(myView.myRoot, FreeStart, Min - ClampW - GetLeftOffset(Angle), ClampW, Profile2.Width, Profile2.Height, Profile2.YCenter, Profile2.ZCenter));
                            }
                            FreeStart = Max + GetRightOffset(Angle);
                            break;
                        case 2:
                            // The last space in the list may belong to the main profile if
                            // Profile2 has none yet.
                            var Free = ListOfFreeSpaces.LastOrDefault();
                            if (Free != null && Min < Free.Finish + ClampW)
                            {
                                Free.Start = Max + GetRightOffset(Angle);
                                if (ClampW < Free.Finish - Free.Start)
                                {
                                    Free.Draw();
                                }
                                else
                                {
                                    Free.Delete();
                                    ListOfFreeSpaces.Remove(Free);
                                }
                            }
                            FreeStart = Max + GetRightOffset(Angle);
                            break;
                    }
                }
            }
            // Tail space after the last cut on Profile2, as for the main profile.
            if (ClampW < End - FreeStart)
            {
                ListOfFreeSpaces.Add(new C_FreeSpace(myView.myRoot, FreeStart, End - ClampW, ClampW, Profile2.Width, Profile2.Height, Profile2.YCenter, Profile2.ZCenter));
            }
        }

        /// <summary>
        /// Get left offset for free space
        /// </summary>
        /// <param name="ang"></param>
        /// <returns></returns>
        private double GetLeftOffset(double ang) => (ang < -45) ? 160 : 50;

        /// <summary>
        /// Get right offset for free space
        /// </summary>
        /// <param name="ang"></param>
        /// <returns></returns>
        private double GetRightOffset(double ang) => (ang < -45) ? 180 : 50;

        /// <summary>
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        public List<double> GetPositions()
        {
            // Two-table machines use the _2T layouts; otherwise the single-table ones. All three
            // Side values are covered, so the empty list is only returned for a value outside the
            // enum.
            if (C_AppSettings.Current.WithTwoTables)
            {
                if (Side == TypeOfSide.Left)
                {
                    return GetPositionsLeft_2T();
                }
                if (Side == TypeOfSide.Right)
                {
                    return GetPositionsRight_2T();
                }
                if (Side == TypeOfSide.Double)
                {
                    return GetPositionsDouble_2T();
                }
            }
            else
            {
                if (Side == TypeOfSide.Left)
                {
                    return GetPositionsLeft();
                }
                if (Side == TypeOfSide.Right)
                {
                    return GetPositionsRight();
                }
                if (Side == TypeOfSide.Double)
                {
                    return GetPositionsDouble();
                }
            }
            return new();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Get how many clamps you will need depending of the profile length
        /// </summary>
        /// <param name="profilelength"></param>
        /// <returns></returns>
        private double ClampsQuantity(double profilelength)
        {
            // One clamp for each full 600 of length plus two, capped at the configured clamp
            // count: a length of 1500 gives 2 + 2 = 4.
            double QtyClamps = Math.Floor(profilelength / 600) + 2;

            if (QtyClamps > C_ClampSettings.Current.ClampsQuantity)
            {
                QtyClamps = C_ClampSettings.Current.ClampsQuantity;
            }
            return QtyClamps;
        }

        /// <summary>
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        private List<double> GetPositionsLeft()
        {
            // Spreads the needed clamps evenly over the clipped profile span, moves the inner ones
            // into free spaces, and parks any spare clamps past the right end. min is the 10 of
            // clearance used at each end.
            double min = 10;
            double ClampWidth = ListOfClamps[0].Width;
            List<double> Position = new();
            double Start = Profile.Location;
            double End = Profile.Location + Profile.Length;
            double ClampsQty = ClampsQuantity(Profile.Length);

            if (Start < C_ClampSettings.Current.OffsetClamps)
            {
                Start = C_ClampSettings.Current.OffsetClamps;
            }
            if (End > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps)
            {
                End = C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps;
            }

            // First clamp 10 in from the start, last one clamp width plus 10 before the end; the
            // inner ones split the span evenly and are centred by half a width. With Start 50, End
            // 2450, 4 clamps and width 100, the positions are 60, 800, 1600 and 2340.
            Position.Add(Start + min);
            for (int i = 0; i < ClampsQty - 2; i++)
            {
                Position.Add((End - Start) / (ClampsQty - 1) * (i + 1) + Start - ClampWidth / 2);
            }
            Position.Add(End - (ClampWidth + min));

            // The first space's start and the last space's finish are marked as taken because the
            // end clamps sit there, so ChangePosition will not put inner clamps on them.
            ListOfFreeSpaces[0].StartEmpty = false;
            ListOfFreeSpaces[ListOfFreeSpaces.Count - 1].FinishEmpty = false;

            // Spare clamps go beyond the right end, one width apart: with End 2450 and width 100,
            // at 2560, 2660 and so on.
            if (ClampsQty < C_ClampSettings.Current.ClampsQuantity)
            {
                for (int i = 0; i < C_ClampSettings.Current.ClampsQuantity - ClampsQty; i++)
                {
                    Position.Add(End + ClampWidth * (i + 1) + min);
                }
            }

            // Only inner clamps of the needed set are moved into free spaces; the first clamp, the
            // last clamp and the spare ones keep their positions.
            for (int i = 0; i < Position.Count; i++)
            {
                if (i != 0 && i != Position.Count - 1)
                {
                    if (i + 1 < ClampsQty)
                    {
                        Position[i] = ChangePosition(Position[i]);
                    }
                }
            }

            // Sorting puts the list in table order, which the clamps are moved in.
            Position.Sort();
            // A clamp sitting on a space's middle is moved to the space's free end when the other
            // end is taken; exact equality works because ChangePosition returns Free.Middle
            // itself.
            foreach (var Free in ListOfFreeSpaces)
            {
                if (!Free.MiddleEmpty)
                {
                    if (!Free.StartEmpty && Free.FinishEmpty)
                    {
                        for (int i = 0; i < Position.Count; i++)
                        {
                            if (Position[i] == Free.Middle)
                            {
                                Position[i] = Free.Finish;
                                Free.FinishEmpty = false;
                                Free.MiddleEmpty = true;
                            }
                        }
                    }
                    if (!Free.FinishEmpty && Free.StartEmpty)
                    {
                        for (int i = 0; i < Position.Count; i++)
                        {
                            if (Position[i] == Free.Middle)
                            {
                                Position[i] = Free.Start + min;
                                Free.StartEmpty = false;
                                Free.MiddleEmpty = true;
                            }
                        }
                    }
                }
            }

            // The list holds the needed clamps followed by the spares, sorted, one per clamp in
            // ListOfClamps when the counts match.
            return Position;
        }

        /// <summary>
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        private List<double> GetPositionsRight()
        {
            // Same layout as GetPositionsLeft, except that spare clamps are parked before the left
            // end of the profile.
            double min = 10;
            double ClampWidth = ListOfClamps[0].Width;
            List<double> Position = new();
            double Start = Profile.Location;
            double End = Profile.Location + Profile.Length;
            double ClampsQty = ClampsQuantity(Profile.Length);

            if (Start < C_ClampSettings.Current.OffsetClamps)
            {
                Start = C_ClampSettings.Current.OffsetClamps;
            }
            if (End > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps)
            {
                End = C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps;
            }

            // The needed clamps are spread exactly as in the left layout.
            Position.Add(Start + min);
            for (int i = 0; i < ClampsQty - 2; i++)
            {
                Position.Add((End - Start) / (ClampsQty - 1) * (i + 1) + Start - ClampWidth / 2);
            }
            Position.Add(End - (ClampWidth + min));

            // The ends of the first and last space are marked as taken by the end clamps.
            ListOfFreeSpaces[0].StartEmpty = false;
            ListOfFreeSpaces[ListOfFreeSpaces.Count - 1].FinishEmpty = false;

            // Spare clamps go before the start, from two widths back: with Start 50 and width 100,
            // at -140, -240 and so on.
            if (ClampsQty < C_ClampSettings.Current.ClampsQuantity)
            {
                for (int i = 0; i < C_ClampSettings.Current.ClampsQuantity - ClampsQty; i++)
                {
                    Position.Add(Start - ClampWidth * (i + 2) + min);
                }
            }

            // Inner clamps of the needed set are moved into free spaces as in the left layout.
            for (int i = 0; i < Position.Count; i++)
            {
                if (i != 0 && i != Position.Count - 1)
                {
                    if (i + 1 < ClampsQty)
                    {
                        Position[i] = ChangePosition(Position[i]);
                    }
                }
            }

            Position.Sort();
            // Middle clamps are moved to the free end of their space, as in the left layout.
            foreach (var Free in ListOfFreeSpaces)
            {
                if (!Free.MiddleEmpty)
                {
                    if (!Free.StartEmpty && Free.FinishEmpty)
                    {
                        for (int i = 0; i < Position.Count; i++)
                        {
                            if (Position[i] == Free.Middle)
                            {
                                Position[i] = Free.Finish;
                                Free.FinishEmpty = false;
                                Free.MiddleEmpty = true;
                            }
                        }
                    }
                    if (!Free.FinishEmpty && Free.StartEmpty)
                    {
                        for (int i = 0; i < Position.Count; i++)
                        {
                            if (Position[i] == Free.Middle)
                            {
                                Position[i] = Free.Start + min;
                                Free.StartEmpty = false;
                                Free.MiddleEmpty = true;
                            }
                        }
                    }
                }
            }

            return Position;
        }

        /// <summary>
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        private List<double> GetPositionsDouble()
        {
            // One clamp 10 in from each end of each profile, sorted along the table; free spaces
            // are not used.
            double min = 10;
            double ClampWidth = ListOfClamps[0].Width;
            List<double> Position = new();

            Position.Add(Profile.Location + min);
            Position.Add(Profile.Location + Profile.Length - (ClampWidth + min));
            Position.Add(Profile2.Location + min);
            Position.Add(Profile2.Location + Profile2.Length - (ClampWidth + min));

            Position.Sort();
            return Position;
        }

        /// <summary>
        /// Change position of the clamps
        /// </summary>
        /// <param name="Position"></param>
        /// <returns></returns>
        private double ChangePosition(double Position)
        {
            // Looks for the empty free-space end nearest to Position and returns a clamp position
            // there, marking the slot it takes. Final holds -9999 until a candidate is found.
            double Final = -9999;
            bool IsMin = true;
            C_FreeSpace FinalFreeSpace = null;
            double ClampWidth = ListOfClamps[0].Width;

            foreach (var FreeSpace in ListOfFreeSpaces)
            {
                // Once a candidate exists, a later space replaces it only with an empty end closer
                // than the current one; when both ends are empty the closer of the two is taken.
                if (Final != -9999)
                {
                    double dL = Math.Abs(Final - Position);
                    double dMin = Math.Abs(FreeSpace.Start - Position);
                    double dMax = Math.Abs(FreeSpace.Finish - Position);

                    if (dMin < dL && FreeSpace.StartEmpty)
                    {
                        if (FreeSpace.FinishEmpty)
                        {
                            if (dMin < dMax)
                            {
                                IsMin = true;
                                Final = FreeSpace.Start;
                                FinalFreeSpace = FreeSpace;
                            }
                        }
                        else
                        {
                            IsMin = true;
                            Final = FreeSpace.Start;
                            FinalFreeSpace = FreeSpace;
                        }
                    }
                    if (dMax < dL && FreeSpace.FinishEmpty)
                    {
                        if (FreeSpace.StartEmpty)
                        {
                            if (dMax < dMin)
                            {
                                IsMin = false;
                                Final = FreeSpace.Finish;
                                FinalFreeSpace = FreeSpace;
                            }
                        }
                        else
                        {
                            IsMin = false;
                            Final = FreeSpace.Finish;
                            FinalFreeSpace = FreeSpace;
                        }
                    }
                }
                else
                {
                    // While nothing is found yet, the nearer end of this space is taken if it is
                    // empty; equal distances pick neither end.
                    double dMin = Math.Abs(FreeSpace.Start - Position);
                    double dMax = Math.Abs(FreeSpace.Finish - Position);
                    if (dMin < dMax)
                    {
                        if (FreeSpace.StartEmpty)
                        {
                            IsMin = true;
                            Final = FreeSpace.Start;
                            FinalFreeSpace = FreeSpace;
                        }
                    }
                    if (dMax < dMin)
                    {
                        if (FreeSpace.FinishEmpty)
                        {
                            IsMin = false;
                            Final = FreeSpace.Finish;
                            FinalFreeSpace = FreeSpace;
                        }
                    }
                }
            }

            if (Final != -9999)
            {
                // A space shorter than a clamp width plus 10 gets its clamp centred and no slot
                // marked, so another clamp can be given the same centre.
                if (FinalFreeSpace.Length < ClampWidth + 10)
                {
                    return FinalFreeSpace.Start + FinalFreeSpace.Length / 2;
                }
                // A roomy space with all three slots empty takes the clamp at its middle, which
                // leaves both ends free.
                if (FinalFreeSpace.ClampsQuantity >= 2 && FinalFreeSpace.StartEmpty && FinalFreeSpace.FinishEmpty && FinalFreeSpace.MiddleEmpty)
                {
                    FinalFreeSpace.MiddleEmpty = false;
                    return FinalFreeSpace.Middle;
                }
                else if (IsMin)
                {
                    FinalFreeSpace.StartEmpty = false;
                    // Otherwise the clamp sits 10 inside the start or finish and that end is
                    // marked as taken.
                    return Final + 10;
                }
                else
                {
                    FinalFreeSpace.FinishEmpty = false;
                    return Final - 10;
                }
            }
            else
            {
                // With no empty end anywhere, the clamp keeps its evenly spread position.
                return Position;
            }
        }

        /// <summary>
        /// For 2 tables
        /// Get how many clamps you will need depending of the profile length
        /// </summary>
        /// <param name="profilelength"></param>
        /// <returns></returns>
        private double ClampsQuantityLeft_2T(double profilelength)
        {
            //1 Clamp every 600 mm aprox. + the minimum of clamps
            double QtyClamps = Math.Floor(profilelength / 600) + 2;
            // Half is the configured count divided with integer division: 7 clamps give 3.
            int Half = C_ClampSettings.Current.ClampsQuantity / 2;

            // These checks compare the profile length with table boundaries and run in order, so
            // the later ones override the earlier. A length short of table 2 uses at most Half;
            // one past the end of table 1 uses at least Half.
            if (profilelength < C_ClampSettings.Current.StartTable2)
            {
                if (QtyClamps > Half)
                {
                    QtyClamps = Half;
                }
            }
            if (profilelength > C_ClampSettings.Current.FinishTable1)
            {
                if (QtyClamps < Half)
                {
                    QtyClamps = Half;
                }
            }
            // Past the start of table 2, the overhang beyond a clamp width adds one clamp per full
            // 500 on top of Half + 1. With 6 clamps, StartTable2 3200, width 100 and length 4300,
            // the overhang of 1100 gives 4 + 2 = 6.
            if (profilelength > C_ClampSettings.Current.StartTable2)
            {
                if (profilelength - C_ClampSettings.Current.StartTable2 > ListOfClamps[0].Width)
                {
                    QtyClamps = Half + 1;
                    QtyClamps += Math.Floor((profilelength - C_ClampSettings.Current.StartTable2 - ListOfClamps[0].Width) / 500);
                }
                else
                {
                    QtyClamps = Half;
                }
            }

            // The result is capped at the configured clamp count.
            if (QtyClamps > C_ClampSettings.Current.ClampsQuantity)
            {
                QtyClamps = C_ClampSettings.Current.ClampsQuantity;
            }
            return QtyClamps;
        }

        /// <summary>
        /// For 2 tables
        /// Get how many clamps you will need depending of the profile length
        /// </summary>
        /// <param name="profilelength"></param>
        /// <returns></returns>
        private double ClampsQuantityRight_2T(double profilelength)
        {
            //1 Clamp every 600 mm aprox. + the minimum of clamps
            double QtyClamps = Math.Floor(profilelength / 600) + 2;
            // Mirror of ClampsQuantityLeft_2T, with the table boundaries measured from the far end
            // of the table.
            int Half = C_ClampSettings.Current.ClampsQuantity / 2;

            // A profile shorter than the stretch from the end of table 1 to the table end needs at
            // most Half.
            if (profilelength < C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.FinishTable1)
            {
                if (QtyClamps > Half)
                {
                    QtyClamps = Half;
                }
            }
            if (profilelength > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.StartTable2)
            {
                if (QtyClamps < Half)
                {
                    QtyClamps = Half;
                }
            }
            // Beyond that stretch, the extra length past a clamp width adds one clamp per full 500
            // on top of Half + 1.
            if (profilelength > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.FinishTable1)
            {
                if (profilelength - (C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.FinishTable1) > ListOfClamps[0].Width)
                {
                    QtyClamps = Half + 1;
                    QtyClamps += Math.Floor((profilelength - (C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.FinishTable1) - ListOfClamps[0].Width) / 500);
                }
                else
                {
                    QtyClamps = Half;
                }
            }

            if (QtyClamps > C_ClampSettings.Current.ClampsQuantity)
            {
                QtyClamps = C_ClampSettings.Current.ClampsQuantity;
            }
            return QtyClamps;
        }

        /// <summary>
        /// For 2 tables
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        private List<double> GetPositionsLeft_2T()
        {
            // Starts from six fixed slots, three per table, packs the surplus to the right, fits
            // table 1 to its last free space, and moves the needed clamps into free spaces. The
            // rest of the method indexes slots 0 to 5, so the list always holds six entries.
            double min = 10;
            double ClampWidth = ListOfClamps[0].Width;
            List<double> Position = new();

            double Start = Profile.Location;
            double End = Profile.Location + Profile.Length;
            double ClampsQty = ClampsQuantityLeft_2T(Profile.Length);

            if (Start < C_ClampSettings.Current.OffsetClamps)
            {
                Start = C_ClampSettings.Current.OffsetClamps;
            }
            if (End > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps)
            {
                End = C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps;
            }

            // The slots are: start, middle of table 1, end of table 1, start of table 2, middle of
            // table 2, and table end.
            Position.Add(Start + min);
            Position.Add((C_ClampSettings.Current.FinishTable1 - ClampWidth) / 2);
            Position.Add(C_ClampSettings.Current.FinishTable1 - (ClampWidth + min));
            Position.Add(C_ClampSettings.Current.StartTable2 + min);
            Position.Add((C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.StartTable2 - (ClampWidth + min)) / 2 + C_ClampSettings.Current.StartTable2);
            Position.Add(C_MachineSettings.Current.LengthTable - (ClampWidth + min));

            Position.Sort();

            double aux1 = 0;

            // Slots beyond the needed count are packed one clamp width plus 10 after the previous
            // slot, or moved to the start of table 2 while the previous slot is still on table 1.
            // With the previous slot at 3210 and width 100, the next one goes to 3320.
            for (int i = 0; i < Position.Count; i++)
            {
                if (i + 1 > ClampsQty)
                {
                    if (i > 2 && aux1 < C_ClampSettings.Current.StartTable2)
                    {
                        Position[i] = C_ClampSettings.Current.StartTable2 + min;
                    }
                    else
                    {
                        Position[i] = aux1 + ClampWidth + min;
                    }
                }

                // Slots 3 to 5 never sit before table 2.
                if (i > 2)
                {
                    if (Position[i] < C_ClampSettings.Current.StartTable2)
                    {
                        Position[i] = C_ClampSettings.Current.StartTable2 + min;
                    }
                }

                aux1 = Position[i];
            }

            // The last space in list order ending before the end of table 1 sets where the table 1
            // end clamp goes; the table 1 middle clamp is then centred between it and the first
            // clamp.
            double aux2 = 0;
            foreach (var Free in ListOfFreeSpaces)
            {
                if (Free.Finish < C_ClampSettings.Current.FinishTable1)
                {
                    aux2 = Free.Finish;
                }
            }
            Position[2] = (aux2 - (ClampWidth + min));
            Position[1] = (Position[2] - Position[0]) / 2 + Position[0];

            // Slots 1 up to the needed count are moved into free spaces; slot 0 keeps the profile
            // start.
            for (int i = 0; i < Position.Count; i++)
            {
                if (i != 0)
                {
                    if (i < ClampsQty)
                    {
                        Position[i] = ChangePosition_2T(Position[i]);
                    }
                }
            }
            return Position;
        }

        /// <summary>
        /// For 2 tables
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        private List<double> GetPositionsRight_2T()
        {
            // Same six slots as GetPositionsLeft_2T, but the surplus is packed leftwards from
            // table 1 and table 2 is fitted to its first free space.
            double min = 10;
            double ClampWidth = ListOfClamps[0].Width;
            List<double> Position = new();

            double Start = Profile.Location;
            double End = Profile.Location + Profile.Length;
            double ClampsQty = ClampsQuantityRight_2T(Profile.Length);

            if (Start < C_ClampSettings.Current.OffsetClamps)
            {
                Start = C_ClampSettings.Current.OffsetClamps;
            }
            if (End > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps)
            {
                End = C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps;
            }

            Position.Add(Start + min);
            Position.Add((C_ClampSettings.Current.FinishTable1 - ClampWidth) / 2);
            Position.Add(C_ClampSettings.Current.FinishTable1 - (ClampWidth + min));
            Position.Add(C_ClampSettings.Current.StartTable2 + min);
            Position.Add((C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.StartTable2 - (ClampWidth + min)) / 2 + C_ClampSettings.Current.StartTable2);
            Position.Add(C_MachineSettings.Current.LengthTable - (ClampWidth + min));

            Position.Sort();

            double aux1 = 0;

            // Slots are visited from the last backwards; from the fourth visited on, slots beyond
            // the needed count are placed one clamp width plus 10 before the slot to their right,
            // or at the end of table 1 when that slot is on table 2. With 4 needed, FinishTable1
            // 3000 and width 100, slot 1 goes to 2780 and slot 0 to 2670.
            for (int i = 0; i < Position.Count; i++)
            {
                if (i > 2 && i > ClampsQty - 1)
                {
                    if (aux1 > C_ClampSettings.Current.FinishTable1)
                    {
                        Position[Position.Count - (i + 1)] = C_ClampSettings.Current.FinishTable1 - (ClampWidth + min);
                    }
                    else
                    {
                        Position[Position.Count - (i + 1)] = aux1 - (ClampWidth + min);
                    }
                }
                aux1 = Position[Position.Count - (i + 1)];
            }

            // The smallest free-space start on table 2 sets the clamp at the start of table 2, and
            // the table 2 middle clamp is centred between it and the last slot.
            double aux2 = 99999;
            foreach (var Free in ListOfFreeSpaces)
            {
                if (Free.Start > C_ClampSettings.Current.StartTable2 && Free.Start < aux2)
                {
                    aux2 = Free.Start;
                }
            }
            Position[3] = (aux2 + min);
            Position[4] = (Position[5] - Position[3]) / 2 + Position[3];

            // Inner slots from index ClampsQuantity minus the needed count onward are moved into
            // free spaces: with 6 clamps and 4 needed, slots 2, 3 and 4.
            for (int i = 0; i < Position.Count; i++)
            {
                if (i != 0 && i != Position.Count - 1)
                {
                    if (i + 1 > C_ClampSettings.Current.ClampsQuantity - ClampsQty)
                    {
                        Position[i] = ChangePosition_2T(Position[i]);
                    }
                }
            }
            return Position;
        }

        /// <summary>
        /// For 2 tables
        /// Get positions of the clamps
        /// </summary>
        /// <returns></returns>
        private List<double> GetPositionsDouble_2T()
        {
            // Three clamps per profile: 10 in from each end, and a middle clamp when the profile
            // is longer than 800. With Location 100, Length 1000 and width 100 they sit at 110,
            // 560 and 990.
            double min = 10;
            double ClampWidth = ListOfClamps[0].Width;
            List<double> Position = new();

            Position.Add(Profile.Location + min);
            if (Profile.Length > 800)
            {
                Position.Add(Profile.Location + (Profile.Length - ClampWidth) / 2 + min);
            }
            else
            {
                // A profile of 800 or less places its middle clamp just past its end, and the
                // second profile places it 110 before its start.
                Position.Add(Profile.Location + Profile.Length + min);
            }
            Position.Add(Profile.Location + Profile.Length - (ClampWidth + min));
            Position.Add(Profile2.Location + min);
            if (Profile2.Length > 800)
            {
                Position.Add(Profile2.Location + (Profile2.Length - ClampWidth) / 2 + min);
            }
            else
            {
                Position.Add(Profile2.Location - (100 + min));
            }
            Position.Add(Profile2.Location + Profile2.Length - (ClampWidth + min));

            Position.Sort();
            return Position;
        }

        /// <summary>
        /// Change position of the clamps
        /// </summary>
        /// <param name="Position"></param>
        /// <returns></returns>
        private double ChangePosition_2T(double Position)
        {
            // Like ChangePosition but also considers each space's middle, and Type records which
            // slot was taken: 1 start, 2 middle, 3 finish.
            double Final = -9999;
            int Type = 0;
            C_FreeSpace FinalFreeSpace = null;

            foreach (var FreeSpace in ListOfFreeSpaces)
            {
                if (Final != -9999)
                {
                    double dL = Math.Abs(Final - Position);
                    double dMin = Math.Abs(FreeSpace.Start - Position);
                    double dMid = Math.Abs(FreeSpace.Middle - Position);
                    double dMax = Math.Abs(FreeSpace.Finish - Position);

                    // A slot wins when it is at least as close as the current candidate and still
                    // empty; later checks in the same space override earlier ones, so on ties
                    // finish beats middle and middle beats start.
                    double[] a = { dL, dMin, dMid, dMax };
                    if (a.Min() == dMin && FreeSpace.StartEmpty)
                    {
                        Type = 1;
                        Final = FreeSpace.Start;
                        FinalFreeSpace = FreeSpace;
                    }
                    if (a.Min() == dMid && FreeSpace.MiddleEmpty)
                    {
                        Type = 2;
                        Final = FreeSpace.Middle;
                        FinalFreeSpace = FreeSpace;
                    }
                    if (a.Min() == dMax && FreeSpace.FinishEmpty)
                    {
                        Type = 3;
                        Final = FreeSpace.Finish;
                        FinalFreeSpace = FreeSpace;
                    }
                }
                else
                {
                    // Until a candidate exists, only the three slots of this space are compared.
                    double dMin = Math.Abs(FreeSpace.Start - Position);
                    double dMid = Math.Abs(FreeSpace.Middle - Position);
                    double dMax = Math.Abs(FreeSpace.Finish - Position);

                    double[] a = { dMin, dMid, dMax };
                    if (a.Min() == dMin && FreeSpace.StartEmpty)
                    {
                        Type = 1;
                        Final = FreeSpace.Start;
                        FinalFreeSpace = FreeSpace;
                    }
                    if (a.Min() == dMid && FreeSpace.MiddleEmpty)
                    {
                        Type = 2;
                        Final = FreeSpace.Middle;
                        FinalFreeSpace = FreeSpace;
                    }
                    if (a.Min() == dMax && FreeSpace.FinishEmpty)
                    {
                        Type = 3;
                        Final = FreeSpace.Finish;
                        FinalFreeSpace = FreeSpace;
                    }
                }
            }

            if (Final != -9999)
            {
                switch (Type)
                {
                    // A start slot gets the clamp 10 inside the space, while middle and finish
                    // slots return the exact slot value; each marks its slot as taken.
                    case 1:
                        FinalFreeSpace.StartEmpty = false;
                        return Final + 10;
                    case 2:
                        FinalFreeSpace.MiddleEmpty = false;
                        return Final;
                    case 3:
                        FinalFreeSpace.FinishEmpty = false;
                        return Final;
                    default:
                        return Final;
                }
            }
            else
            {
                // With no empty slot anywhere, the clamp keeps its layout position.
                return Position;
            }
        }

        /// <summary>
        /// Check for each preform if has tool and if is in the tool loader
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            // Stops at the first problem in GetPreforms order, so group children are checked too
            // and only one problem is reported per call.
            foreach (var Preform in GetPreforms())
            {
                // A cut without a tool is selected and the view is refreshed so it shows which cut
                // is missing one.
                if (Preform.myTool == null || Preform.myTool.Tool == null)
                {
                    Preform.Select(true);
                    myView.Update(false);
                    C_States.Add(C_States.TypeState.PreformHasNoTool, "");
                    return false;
                }
                // The tool name goes with the state so the message can say which tool must be
                // loaded.
                if (!Preform.myTool.Tool.IsInLoader)
                {
                    C_States.Add(C_States.TypeState.ToolIsNotInLoader, $"{Preform.myTool.Tool.Name}");
                    return false;
                }
            }
            return true;
        }

        #endregion Private Methods
    }
}
