/*
 * Converts machining data between the stored form (NG_MillingData, NG_Preform, NG_Layer) and the
 * drawn form in a C_View (C_MillingData, C_Preform, C_Layer). The public NoGraphicToGraphic
 * overloads clear the view. Then, inside a task, they build the profile, either opened from a file
 * under C_Program.PathProfiles or made from its dimensions, and add each stored preform through
 * the private recursive overload. The GraphicToNoGraphic overloads go the other way: they copy the
 * profile and each preform, groups included, into new stored objects and then refresh
 * C_ListOfCuts. The bar and cut overloads also carry angle, mirror flag and length between C_Bar,
 * C_Cut and the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Optimizers.Anchors;
using MyCAM.Project;
using MyCAM.View;
using ElvoVan.Common.UI;

namespace MyCAM.CuttingAndMilling.NoGraphics
{
    public class NG_Manager
    {
        /// <summary>
        /// The view is cleared first, on the caller's thread, so the profile and preforms built
        /// below do not join those already shown. The work runs in a Task that is created unstarted
        /// and queued by Start on the current scheduler. Exceptions from the conversion are caught
        /// inside it, reported through C_States and turned into a false result, so they appear as a
        /// C_States message rather than from the await.
        /// </summary>
        public static async void NoGraphicToGraphic(NG_MillingData NoGraphic, C_MillingData Graphic)
        {
            Graphic.myView.Clear(false, true);

            Task<bool> task = new Task<bool>(() =>
            {
                try
                {
                    C_View View = Graphic.myView;
                    Graphic.AutomaticSort = NoGraphic.AutomaticSort;

                    // An imported profile is opened from its file. Only if that leaves
                    // myMillingData.Profile set is it extruded with the stored length and mirror
                    // flag, rotated by the stored angle, and the view updated.
                    if (NoGraphic.Profile.IsImported)
                    {
                        View.OpenProfile(System.IO.Path.Combine(C_Program.PathProfiles, NoGraphic.Profile.FileName));

                        if (View.myMillingData.Profile != null)
                        {
                            View.myMillingData.Profile.Extrude(NoGraphic.Profile.Length, NoGraphic.Profile.IsMirror);
                            View.myMillingData.Profile.Rotate(NoGraphic.Profile.Angle);
                            View.Update(true);
                        }
                    }
                    else
                    {
                        // Without a file, the profile is made from the stored width, height,
                        // length, thickness and angle and inserted directly.
                        View.Insert(new C_Profile(View.myRoot, NoGraphic.Profile.Width, NoGraphic.Profile.Height, NoGraphic.Profile.Length, NoGraphic.Profile.Thickness, NoGraphic.Profile.Angle, false), true);
                    }

                    // Preforms are added in stored list order; each recursive call inserts its own
                    // result into the view, so the returned preform is not kept here.
                    foreach (NG_Preform preform in NoGraphic.ListOfPreforms)
                    {
                        NoGraphicToGraphic(View, preform);
                    }

                    return true;
                }
                catch (Exception error)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(error.Message));
                    return false;
                }
            });

            task.Start();

            await task;
        }

        /// <summary>
        /// Works like the overload above, except that the cut's own NG_MillingData profile is first
        /// rewritten from the bar and the cut, so what is drawn matches the current bar.
        /// </summary>
        public static async void NoGraphicToGraphic(C_Bar Bar, C_Cut Cut, C_MillingData Graphic)
        {
            Graphic.myView.Clear(false, true);

            Task<bool> task = new Task<bool>(() =>
            {
                try
                {
                    NG_MillingData NoGraphic = Cut.myMillingData;

                    // An empty bar profile name marks a profile made from dimensions. For example,
                    // Bar.Profile = "" gives IsImported false, and the else branch below builds
                    // the profile from Bar.Width, Bar.Height and Cut.Length.
                    NoGraphic.Profile.FileName = Bar.Profile;
                    NoGraphic.Profile.IsImported = Bar.Profile != string.Empty;
                    NoGraphic.Profile.Width = Bar.Width;
                    NoGraphic.Profile.Height = Bar.Height;
                    // Length comes from the cut, not the bar, so each cut of a bar is drawn at its
                    // own length.
                    NoGraphic.Profile.Length = Cut.Length;
                    // Thickness is fixed at 2 for every bar.
                    NoGraphic.Profile.Thickness = 2;
                    NoGraphic.Profile.Angle = Bar.Angle;
                    NoGraphic.Profile.IsMirror = Bar.IsMirror;

                    C_View View = Graphic.myView;
                    Graphic.AutomaticSort = NoGraphic.AutomaticSort;

                    if (NoGraphic.Profile.IsImported)
                    {
                        View.OpenProfile(System.IO.Path.Combine(C_Program.PathProfiles, NoGraphic.Profile.FileName));

                        if (View.myMillingData.Profile != null)
                        {
                            View.myMillingData.Profile.Extrude(NoGraphic.Profile.Length, NoGraphic.Profile.IsMirror);
                            View.myMillingData.Profile.Rotate(NoGraphic.Profile.Angle);
                            View.Update(true);
                        }
                    }
                    else
                    {
                        View.Insert(new C_Profile(View.myRoot, NoGraphic.Profile.Width, NoGraphic.Profile.Height, NoGraphic.Profile.Length, NoGraphic.Profile.Thickness, NoGraphic.Profile.Angle, false), true);
                    }

                    foreach (NG_Preform preform in NoGraphic.ListOfPreforms)
                    {
                        NoGraphicToGraphic(View, preform);
                    }

                    return true;
                }
                catch (Exception error)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(error.Message));
                    return false;
                }
            });

            task.Start();

            await task;
        }

        /// <summary>
        /// Builds one drawn preform from a stored one, inserts it and returns it, or returns null
        /// when an imported file cannot be opened. Parameters are first copied into new Parameter
        /// objects, so the drawn preform does not hold the stored instances. After the
        /// type-specific build, references, a tool clone and layers are attached to whatever was
        /// built.
        /// </summary>
        private static C_Preform NoGraphicToGraphic(C_View myView, NG_Preform ng_preform)
        {
            List<Parameter> ListOfParameters = new List<Parameter>();
            C_Preform Output = null;
            C_Anchor Anchor = new C_Anchor();
            double X = 0, Y = 0, Z = 0;

            foreach (Parameter p in ng_preform.ListOfParameters)
            {
                ListOfParameters.Add(new Parameter(p.Name, p.Value));
            }



            switch (ng_preform.Type)
            {
                case C_Preform.TypeOfPreform.Group:
                    List<C_Preform> Preforms = new List<C_Preform>();

                    // A group's placement comes from its X, Y and Z parameters, which Move applies
                    // to the whole group below.
                    X = ListOfParameters.FirstOrDefault(x => x.Name == "X").Value;
                    Y = ListOfParameters.FirstOrDefault(x => x.Name == "Y").Value;
                    Z = ListOfParameters.FirstOrDefault(x => x.Name == "Z").Value;
                    Anchor = new C_Anchor();
                    Anchor.Set(ng_preform.AnchorType, ng_preform.AnchorPosition, ng_preform.AnchorLength);

                    // Each member is built by recursion, which also inserts it into the view by
                    // itself.
                    foreach (NG_Preform item in ng_preform.ListOfPreforms)
                    {
                        // A member whose file could not be opened is left out.
                        C_Preform member = NoGraphicToGraphic(myView, item);
                        if (member != null) Preforms.Add(member);
                    }

                    Output = new C_Preform(myView.myRoot, Preforms)
                    {
                        myAnchor = Anchor
                    };

                    Output.Index = ng_preform.Index;
                    Output.IsClockWise = ng_preform.IsClockWise;
                    Output.StopBefore = ng_preform.StopBefore;
                    Output.StopAfter = ng_preform.StopAfter;

                    Output.Move(X, Y, Z);

                    myView.Insert(Output);

                    // Removes the separate entries that the recursion inserted for each member,
                    // leaving the inserted group's entry.
                    foreach (C_Preform item in Preforms)
                    {
                        myView.Remove(item);
                    }
                    break;

                case C_Preform.TypeOfPreform.Imported:
                    
                    // The anchor and origin point are set before Draw is called with the copied
                    // parameters. The view is updated before index, direction and stops are
                    // applied and Refresh is called.
                    C_Preform imported = myView.OpenPreform(System.IO.Path.Combine(C_Program.PathPreforms, ng_preform.FileName));
                    
                    if (imported != null)
                    {
                        imported.myAnchor.Set(ng_preform.AnchorType, ng_preform.AnchorPosition, ng_preform.AnchorLength);
                        imported.myDrawing.Point = ng_preform.OriginPoint;

                        // IsRightSide is cleared before drawing here and in the default branch;
                        // the group branch does not set it.
                        imported.IsRightSide = false;
                        imported.Draw(ListOfParameters);

                        myView.Update(true);

                        imported.Index = ng_preform.Index;
                        imported.IsClockWise = ng_preform.IsClockWise;
                        imported.StopBefore = ng_preform.StopBefore;
                        imported.StopAfter = ng_preform.StopAfter;

                        imported.Refresh();

                        Output = imported;
                    }
                    break;

                default:
                    Output = new C_Preform(myView.myRoot, ng_preform.Type, ListOfParameters);
                    Output.IsRightSide = false;
                    Output.myAnchor.Set(ng_preform.AnchorType, ng_preform.AnchorPosition, ng_preform.AnchorLength);

                    Output.Index = ng_preform.Index;
                    Output.IsClockWise = ng_preform.IsClockWise;
                    Output.StopBefore = ng_preform.StopBefore;
                    Output.StopAfter = ng_preform.StopAfter;

                    Output.Refresh();

                    myView.Insert(Output);
                    break;
            }

            // An imported preform whose file could not be opened has been reported by OpenPreform.
            if (Output == null) return null;

            // References are rebuilt from copies of their saved parameters, on the Y axis here and
            // the Z axis below.
            if (ng_preform.YRef != null)
            {
                List<Parameter> Temp = new List<Parameter>();

                foreach (Parameter parameter in ng_preform.YRef.ListOfSaveParameters)
                {
                    Temp.Add(new Parameter(parameter.Name, parameter.Value));
                }

                Output.YRef = new C_Reference(myView.myRoot, Temp, C_Draw.Axis.Y);
            }

            if (ng_preform.ZRef != null)
            {
                List<Parameter> Temp = new List<Parameter>();

                foreach (Parameter parameter in ng_preform.ZRef.ListOfSaveParameters)
                {
                    Temp.Add(new Parameter(parameter.Name, parameter.Value));
                }

                Output.ZRef = new C_Reference(myView.myRoot, Temp, C_Draw.Axis.Z);
            }

            // The tool is cloned rather than shared, then refresh and a view update follow so the
            // new tool is taken into account.
            if (ng_preform.myTool != null)
            {
                Output.myTool = ng_preform.myTool.Clone();
                Output.Refresh();

                myView.Update(true);
            }

            // Each layer is converted with its depth, distance and steps; refresh and view update
            // run once per layer, so n layers cause n updates.
            foreach (NG_Layer layer in ng_preform.ListOfLayers)
            {
                Output.ListOfLayers.Add(new C_Layer(layer.Depth, layer.Distance, layer.Steps));
                Output.Refresh();
                myView.Update(true);
            }

            return Output;
        }

        /// <summary>
        /// Copies the drawn milling data into NoGraphic. Preforms are appended to whatever the list
        /// already holds, unlike the cut overload below, which clears it first. C_ListOfCuts is
        /// refreshed last so the cut list shows the new data.
        /// </summary>
        public static void GraphicToNoGraphic(C_MillingData Graphic, NG_MillingData NoGraphic)
        {
            NoGraphic.AutomaticSort = Graphic.AutomaticSort;

            NoGraphic.Profile = new NG_Profile
            {
                FileName = Graphic.Profile.FileName,
                IsImported = Graphic.Profile.IsImported,
                Width = Graphic.Profile.Width,
                Height = Graphic.Profile.Height,
                Length = Graphic.Profile.Length,
                Thickness = Graphic.Profile.Thickness,
                Angle = Graphic.Profile.Angle,
                IsMirror = Graphic.Profile.IsMirror
            };

            foreach (C_Preform preform in Graphic.ListOfPreforms)
            {
                NoGraphic.ListOfPreforms.Add(GraphicToNoGraphic(Graphic, preform));
            }

            C_ListOfCuts.Refresh();
        }

        /// <summary>
        /// Saves the drawn data into the cut's own NG_MillingData. It also writes the profile's
        /// angle and mirror flag to the bar and its length to the cut, which are the fields the
        /// bar-and-cut loading overload reads when drawing.
        /// </summary>
        public static void GraphicToNoGraphic(C_MillingData Graphic, C_Bar Bar, C_Cut Cut)
        {
            NG_MillingData NoGraphic = Cut.myMillingData;

            NoGraphic.AutomaticSort = Graphic.AutomaticSort;

            Bar.Angle = Graphic.Profile.Angle;
            Bar.IsMirror = Graphic.Profile.IsMirror;

            Cut.Length = Graphic.Profile.Length;

            NoGraphic.Profile = new NG_Profile
            {
                FileName = Graphic.Profile.FileName,
                IsImported = Graphic.Profile.IsImported,
                Width = Graphic.Profile.Width,
                Height = Graphic.Profile.Height,
                Length = Graphic.Profile.Length,
                Thickness = Graphic.Profile.Thickness,
                Angle = Graphic.Profile.Angle,
                IsMirror = Graphic.Profile.IsMirror
            };

            // Clearing first makes repeated saves replace the preforms instead of adding to them.
            NoGraphic.ListOfPreforms.Clear();
            foreach (C_Preform preform in Graphic.ListOfPreforms)
            {
                NoGraphic.ListOfPreforms.Add(GraphicToNoGraphic(Graphic, preform));
            }

            C_ListOfCuts.Refresh();
        }

        /// <summary>
        /// Index is taken from the drawing's current sort order (Graphic.Sorting.GetIndex), not
        /// from the drawn preform's Index. A preform with no drawing gets the center origin point.
        /// Group members are converted recursively into the group's own list, with the same Graphic
        /// used for their indexes.
        /// </summary>
        private static NG_Preform GraphicToNoGraphic(C_MillingData Graphic, C_Preform preform)
        {
            NG_Preform Output = new NG_Preform
            {
                FileName = preform.FileName,

                Type = preform.Type,

                AnchorType = preform.myAnchor.Type,
                AnchorLength = preform.myAnchor.Length,
                AnchorPosition = preform.myAnchor.Position,

                Index = Graphic.Sorting.GetIndex(preform),
                IsClockWise = preform.IsClockWise,
                StopBefore = preform.StopBefore,
                StopAfter = preform.StopAfter,

                OriginPoint = (preform.myDrawing != null) ? preform.myDrawing.Point : C_Drawing.OriginPoint.Center
            };

            foreach (Parameter parameter in preform.ListOfParameters)
            {
                Output.ListOfParameters.Add(new Parameter(parameter.Name, parameter.Value));
            }

            if (preform.YRef != null)
            {
                Output.YRef = new NG_Reference();

                foreach (Parameter parameter in preform.YRef.ListOfSaveParameters)
                {
                    Output.YRef.ListOfSaveParameters.Add(new Parameter(parameter.Name, parameter.Value));
                }
            }

            if (preform.ZRef != null)
            {
                Output.ZRef = new NG_Reference();

                foreach (Parameter parameter in preform.ZRef.ListOfSaveParameters)
                {
                    Output.ZRef.ListOfSaveParameters.Add(new Parameter(parameter.Name, parameter.Value));
                }
            }

            if (preform.myTool != null)
            {
                Output.myTool = preform.myTool.Clone();
            }

            foreach (C_Layer layer in preform.ListOfLayers)
            {
                Output.ListOfLayers.Add(new NG_Layer(layer.Depth, layer.Distance, layer.Steps));
            }

            // Only groups add child preforms here; other types add none.
            if (preform.Type == C_Preform.TypeOfPreform.Group)
            {
                foreach (C_Preform item in preform.ListOfPreforms)
                {
                    Output.ListOfPreforms.Add(GraphicToNoGraphic(Graphic, item));
                }
            }

            return Output;
        }
    }
}
