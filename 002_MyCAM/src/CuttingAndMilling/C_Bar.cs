/*
 * Holds the cutting plan in memory. C_Bar is one stock bar with an ordered list of C_Cut pieces
 * and a separate remnant cut for the leftover length. C_ListOfCuts keeps, in static members shared
 * by the whole program, the list of bars, the selected cut and its bar, and the open file name.
 * Adding or removing bars and cuts, changing the selection and the explicit Refresh calls raise
 * the static OnProjectChange event so that listeners can redraw. The Select methods move the
 * selection either in reading order through all cuts or column by column between neighbouring
 * bars.
 */
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw.Preforms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.CuttingAndMilling
{
    public class C_Bar
    {
        public string Profile { get; set; } = "";
        /// <summary>
        /// Stock length of the bar before cutting, in the same units as C_Cut.Length; a new bar
        /// starts at 7000.
        /// </summary>
        public double Length { get; set; } = 7000;
        public double Height { get; set; } = 0;
        public double Width { get; set; } = 0;
        public double Angle { get; set; } = 0;
        public bool IsMirror { get; set; } = false;
        public List<C_Cut> ListOfCuts { get; set; } = [];
        /// <summary>
        /// The remnant is kept outside ListOfCuts, so it never counts in the sums of cut lengths.
        /// It is built with isremnant true, which blanks its Typography and Customer, and only
        /// Refresh sets its Length.
        /// </summary>
        public C_Cut Remnant { get; set; } = new(true);
        /// <summary>
        /// Only Refresh changes this value; it is false while the cuts together are longer than the
        /// bar.
        /// </summary>
        public bool IsOk { get; set; } = true;

        public C_Bar() {}

        //Methods
        public void Add()
        {
            // The new cut takes the C_Cut defaults, for example a length of 400. The bar's own
            // Refresh is not called here, so Remnant and IsOk are only recomputed when
            // C_Bar.Refresh runs, as it does inside UC_Bar.Refresh.
            ListOfCuts.Add(new(false));
            C_ListOfCuts.Refresh();
        }
        public void Remove()
        {
            // An empty bar is left as it is and no change event is raised.
            if (ListOfCuts.Count > 0)
            {
                ListOfCuts.RemoveAt(ListOfCuts.Count - 1);
                C_ListOfCuts.Refresh();
            }
        }
        public void Refresh()
        {
            IsOk = true;

            // Example: a 7000 bar with three cuts of 400 sums to 1200, so the remnant becomes
            // 5800. Eighteen cuts of 400 sum to 7200, which is more than 7000, so IsOk turns
            // false.
            if (ListOfCuts.Sum(x => x.Length) > Length)
            {
                IsOk = false;
            }
            else
            {
                // This is reached only when the cuts fit, so the remnant is never negative. While
                // the bar is over length, Remnant keeps the length from the last call that fitted.
                Remnant.Length = Length - ListOfCuts.Sum(x => x.Length);
            }
        }
        public C_Bar Clone()
        {
            var obj = new C_Bar();
            // CopyTo copies only Profile and Length, so the clone keeps the defaults for Angle,
            // IsMirror, Height and Width, and has an empty cut list and a new remnant.
            CopyTo(obj);
            return obj;
        }
        public void CopyTo(C_Bar Bar)
        {
            Bar.Profile = Profile;
            Bar.Length = Length;
        }
        public int GetAngleIndex()
        {
            // Returns the position of the angle in the CB_Angle list that UC_Bar fills with 0, 90,
            // 180 and 270. The comparison is exact, so any other value, such as 45, gives 0, the
            // same index as 0 degrees.
            switch (Angle)
            {
                case 0:
                    return 0;
                case 90:
                    return 1;
                case 180:
                    return 2;
                case 270:
                    return 3;
            }
            return 0;
        }
    }
    public class C_Cut
    {
        public string Code { get; set; } = "Code";
        public double Length { get; set; } = 400;
        public double LeftAng { get; set; } = 90;
        public double RightAng { get; set; } = 90;
        public string Typography { get; set; } = "VC001";
        public string Customer { get; set; } = "Customer";
        public bool IsDone { get; set; } = false;
        public bool IsRemnant { get; set; } = false;
        /// <summary>
        /// Each cut gets its own milling data object when it is created.
        /// </summary>
        public NG_MillingData myMillingData { get; set; } = new();
        
        public C_Cut(bool isremnant = false)
        {
            IsRemnant = isremnant;
            // A remnant is only leftover material, so it carries no typography or customer text.
            if (isremnant)
            {
                Typography = "";
                Customer = "";
            }
        }

        //Methods
        public C_Cut Clone()
        {
            // The clone is built as a normal cut, so IsRemnant is false and myMillingData is a new
            // object; CopyTo does not copy these two.
            var obj = new C_Cut();
            CopyTo(obj);
            return obj;
        }
        public void CopyTo(C_Cut Cut)
        {
            Cut.Code = Code;
            Cut.Length = Length;
            Cut.LeftAng = LeftAng;
            Cut.RightAng = RightAng;
            Cut.Typography = Typography;
            Cut.Customer = Customer;
            Cut.IsDone = IsDone;
        }
    }
    public class C_ListOfCuts
    {
        // Variables
        public static string FileName { get; set; } = string.Empty;
        /// <summary>
        /// Bars in display order; the Select methods walk this order.
        /// </summary>
        public static List<C_Bar> ListOfBars { get; set; } = [];
        public static C_Bar? SelectedBar { get; set; } = null;
        /// <summary>
        /// Together with SelectedBar, this forms the selection; IsSomethingSelected needs both to
        /// be set.
        /// </summary>
        public static C_Cut? SelectedCut { get; set; } = null;

        #region Events
        public delegate void OnProjectChangeEventHandler();
        /// <summary>
        /// Raised with no arguments, so listeners must read the static state again. The null check
        /// lets every call run even when there are no subscribers.
        /// </summary>
        public static event OnProjectChangeEventHandler? OnProjectChange;
        #endregion Events

        #region Bar
        public static void Add()
        {
            // The new bar has the C_Bar defaults: a length of 7000, no cuts and no profile.
            ListOfBars.Add(new());
            OnProjectChange?.Invoke();
        }
        public static void Remove()
        {
            if (ListOfBars.Count > 0)
            {
                ListOfBars.RemoveAt(ListOfBars.Count - 1);
                OnProjectChange?.Invoke();
            }
        }
        #endregion Bar

        #region Cut
        public static void Remove(C_Cut Cut)
        {
            // Every bar that holds the cut loses it, and the event is raised once for each such
            // bar. If no bar holds the cut, nothing is raised.
            foreach (var bar in ListOfBars)
            {
                if (bar.ListOfCuts.Contains(Cut))
                {
                    bar.ListOfCuts.Remove(Cut);
                    OnProjectChange?.Invoke();
                }
            }
        }
        #endregion Cut

        #region Common
        public static void Remove(C_Bar rBar)
        {
            // A bar that is not in the list is ignored and no event is raised.
            if (ListOfBars.Contains(rBar))
            {
                ListOfBars.Remove(rBar);
                OnProjectChange?.Invoke();
            }
        }
        public static async void Clear()
        {
            // Resets the window title, forgets the file name and drops all bars, so
            // IsSomethingOpen then returns false.
            System.Windows.Application.Current.MainWindow.Title = "MyCAM";
            FileName = string.Empty;
            ListOfBars.Clear();
            OnProjectChange?.Invoke();
        }
        public static bool IsSomethingOpen()
        {
            // A project counts as open only while a file name is stored, which is after Open or
            // after a Save to a chosen file.
            return FileName != string.Empty;
        }
        public static void SelectionNull()
        {
            SelectedBar = null;
            SelectedCut = null;
            OnProjectChange?.Invoke();
        }
        public static bool IsSomethingSelected()
        {
            return SelectedCut != null && SelectedBar != null;
        }
        public static bool IsSelected(C_Cut obj)
        {
            return SelectedCut == obj;
        }
        public static bool IsSelected(C_Bar obj)
        {
            return SelectedBar == obj;
        }
        /// <summary>
        /// The caller may pass the bar to skip the search. If it does not, the first bar whose list
        /// holds the cut is used. SelectedBar stays null when no bar holds the cut, and
        /// IsSomethingSelected then returns false.
        /// </summary>
        public static void ChangeSelection(C_Cut Select, C_Bar? Bar = null)
        {
            SelectedCut = Select;
            SelectedBar = Bar;

            if (SelectedBar == null)
                SelectedBar = ListOfBars.FirstOrDefault(x => x.ListOfCuts.Contains(Select));

            OnProjectChange?.Invoke();
        }
        public static void SelectNext(bool onlyisntdone = false)
        {
            if (IsSomethingSelected())
            {
                // next becomes true once the selected cut has been passed; the first cut seen
                // after that is selected, and next is cleared so no later cut is taken.
                bool next = false;
                foreach (var group in ListOfBars)
                {
                    if (IsSelected(group) || next)
                    {
                        var list = group.ListOfCuts;
                        // The IsDone filter applies only to bars that are entered with next
                        // already set. The cut after the selection in its own bar is therefore
                        // taken whether it is done or not. Example: cuts A(selected), B(done) in
                        // bar 1 select B, but if A is last in bar 1 and bar 2 holds C(done), D,
                        // then D is selected.
                        if (onlyisntdone && next) list = list.Where(x => x.IsDone == false).ToList();
                        foreach (var item in list)
                        {
                            if (IsSelected(item))
                            {
                                next = true;
                            }
                            else if (next)
                            {
                                // After this call the new cut counts as selected, so the rest of
                                // the loop finds no match and makes no further change.
                                ChangeSelection(item, group);
                                next = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no selection, the first cut of the first bar is selected. If that bar has
                // no cuts, nothing happens.
                if (ListOfBars.Count > 0 && ListOfBars[0].ListOfCuts.Count > 0)
                    ChangeSelection(ListOfBars[0].ListOfCuts[0], ListOfBars[0]);
            }
        }
        public static void SelectPrevious()
        {
            if (IsSomethingSelected())
            {
                // These track the last cut visited in reading order through all bars, so a cut at
                // the start of a bar steps back to the last cut of the bar before it.
                C_Bar? previous_group = null;
                C_Cut? previous_item = null;
                foreach (var group in ListOfBars)
                {
                    foreach (var item in group.ListOfCuts)
                    {
                        if (item == SelectedCut)
                        {
                            // The first cut overall has no previous cut, so the selection stays
                            // where it is.
                            if (previous_item != null && previous_group != null)
                                ChangeSelection(previous_item, previous_group);
                        }
                        previous_item = item;
                        previous_group = group;
                    }
                }
            }
            else
            {
                // With no selection, the last cut of the last bar is selected, if that bar has
                // cuts.
                if (ListOfBars.Count > 0 && ListOfBars[^1].ListOfCuts.Count > 0)
                {
                    var last = ListOfBars[^1];
                    ChangeSelection(last.ListOfCuts[^1], last);
                }
            }
        }
        /// <summary>
        /// Moves to the cut in the same position in the nearest earlier bar that has cuts. From the
        /// first such bar, nothing changes.
        /// </summary>
        public static void SelectUp()
        {
            if (IsSomethingSelected())
            {
                C_Bar? previous_group = null;
                foreach (var group in ListOfBars)
                {
                    if (IsSelected(group) && previous_group != null)
                    {
                        int index = group.ListOfCuts.IndexOf(SelectedCut!);
                        C_Cut item;
                        // This test also sends the last valid index to [^1], which is the same
                        // cut. Bars with no cuts are skipped, so the bar above has one.
                        if (index < previous_group.ListOfCuts.Count - 1)
                        {
                            item = previous_group.ListOfCuts[index];
                        }
                        else
                        {
                            item = previous_group.ListOfCuts[^1];
                        }
                        ChangeSelection(item, previous_group);
                        break;
                    }
                    // Only bars with cuts are remembered here, so empty bars between are passed
                    // over.
                    if (group.ListOfCuts.Count > 0) previous_group = group;
                }
            }
            else
            {
                // With nothing selected, moving up falls back to selecting the last cut.
                SelectPrevious();
            }
        }
        /// <summary>
        /// Mirror of SelectUp: finds the selected bar, remembers the cut's index in it, then takes
        /// the same index in the next bar that has cuts, or that bar's last cut if it is shorter.
        /// Example: index 3 and a next bar with 2 cuts selects its cut at index 1.
        /// </summary>
        public static void SelectDown()
        {
            if (IsSomethingSelected())
            {
                bool isSelectedPreviously = false;
                int index = -1;
                foreach (var group in ListOfBars)
                {
                    if (IsSelected(group))
                    {
                        index = group.ListOfCuts.IndexOf(SelectedCut!);
                        isSelectedPreviously = true;
                    }
                    else if (isSelectedPreviously && group.ListOfCuts.Count > 0)
                    {
                        C_Cut item;
                        // Same column logic going down; bars with no cuts are skipped.
                        if (index < group.ListOfCuts.Count - 1)
                        {
                            item = group.ListOfCuts[index];
                        }
                        else
                        {
                            item = group.ListOfCuts[^1];
                        }
                        ChangeSelection(item, group);
                        break;
                    }
                }
            }
            else
            {
                // With nothing selected, moving down falls back to selecting the first cut.
                SelectNext();
            }
        }
        public static void Refresh()
        {
            OnProjectChange?.Invoke();
        }
        public static void Save()
        {
            // A project without a file name is sent to SaveAs, so the first save always asks for a
            // file.
            if (FileName != string.Empty)
            {
                Classes.C_File.Save(FileName, true, true);
            }
            else
            {
                SaveAs();
            }
        }
        public static void SaveAs()
        {
            // Without an activated licence no dialog opens; only a state message is added.
            if (Classes.C_Program.LicenseActivated)
            {
                string? filename = Classes.C_File.SaveFileDialog();
                // An empty name from the dialog leaves FileName as it was.
                if (filename != string.Empty)
                {
                    FileName = filename!;
                    Classes.C_File.Save(FileName, true, true);
                }
            }
            else
            {
                Classes.C_States.Add(Classes.C_States.TypeState.NeedToActivateLicense, "");
            }
        }
        public static void Open()
        {
            if (Classes.C_Program.LicenseActivated)
            {
                // FileName takes the dialog result before the check, so an empty result also
                // clears the stored file name and IsSomethingOpen then returns false.
                FileName = Classes.C_File.OpenFileDialog()!;
                if (FileName != string.Empty)
                {
                    Classes.C_File.Open(FileName, true, false);
                }
            }
            else
            {
                Classes.C_States.Add(Classes.C_States.TypeState.NeedToActivateLicense, "");
            }
        }
        #endregion Common
    }
}
