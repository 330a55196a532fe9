/*
 * Hosts the bar list. Buttons and keyboard shortcuts forward save, open, add, remove, delete and
 * output commands to the static C_ListOfCuts. The view is rebuilt whenever C_ListOfCuts raises
 * OnProjectChange. That rebuild keeps one UC_Bar per bar in myGrid: it drops controls whose bar
 * has gone, creates controls for new bars, and stacks them by summed height. The control tracks
 * both Ctrl keys itself, so Enter and Delete act on the selected cut without Ctrl and on the whole
 * bar with it. The delete buttons and Delete shortcuts ask for confirmation through C_States and
 * clear the selection after removing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElvoVan.Translations;
using MyCAM.Classes;
using MyCAM.Output;
using MyCAM.CuttingAndMilling.NoGraphics;

namespace MyCAM.CuttingAndMilling
{
    public partial class UC_ListOfCuts : UserControl
    {
        /// <summary>
        /// Both handlers come from static events, so project and language changes reach this
        /// control without anyone holding a reference to it.
        /// </summary>
        public UC_ListOfCuts()
        {
            InitializeComponent();

            C_ListOfCuts.OnProjectChange += OnProjectChange;
            Languages.OnChangeLanguage += OnChangeLanguage;
        }

        /// <summary>
        /// The owner must set this before B_Edit is clicked, because B_Edit_Click calls ChangeView
        /// on it.
        /// </summary>
        public W_MainWindow MainWindow{ get; set; }

        private void B_Send_Click(object sender, RoutedEventArgs e)
        {
            // Output errors are reported as a state message instead of escaping the click handler.
            try
            {
                C_OutputListOfCuts.Generate();
            }
            catch (Exception EX)
            {
                MyCAM.Classes.C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(EX.Message));
            }
        }

        private void B_Add_Click(object sender, RoutedEventArgs e)
        {
            C_ListOfCuts.Add();
        }

        private void B_Remove_Click(object sender, RoutedEventArgs e)
        {
            C_ListOfCuts.Remove();
        }

        private void B_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (!C_ListOfCuts.IsSomethingSelected())
            {
                MyCAM.Classes.C_States.Add(C_States.TypeState.NothingSelected);
                return;
            }

            // Switches to the graphical view first, then copies the selected bar and cut into the
            // left view's milling data.
            MainWindow.ChangeView(0);
            NG_Manager.NoGraphicToGraphic(C_ListOfCuts.SelectedBar, C_ListOfCuts.SelectedCut, W_MainWindow.LeftView.myMillingData);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            C_ListOfCuts.Save();
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            C_ListOfCuts.SaveAs();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            C_ListOfCuts.Open();
        }

        private void DeleteCut_Click(object sender, RoutedEventArgs e)
        {
            if (!C_ListOfCuts.IsSomethingSelected())
            {
                MyCAM.Classes.C_States.Add(C_States.TypeState.NothingSelected);
                return;
            }

            // C_States.Add also serves as the confirmation dialog here; its result decides whether
            // anything is removed.
            MessageBoxResult Result = MyCAM.Classes.C_States.Add(C_States.TypeState.Delete, Languages.GetTranslation("Delete cut").ToUpper());

            if (Result == MessageBoxResult.Yes)
            {
                C_ListOfCuts.Remove(C_ListOfCuts.SelectedCut);
                C_ListOfCuts.SelectionNull();
            }
        }

        private void DeleteBar_Click(object sender, RoutedEventArgs e)
        {
            if (!C_ListOfCuts.IsSomethingSelected())
            {
                MyCAM.Classes.C_States.Add(C_States.TypeState.NothingSelected);
                return;
            }

            MessageBoxResult Result = MyCAM.Classes.C_States.Add(C_States.TypeState.Delete, Languages.GetTranslation("Delete bar").ToUpper());

            if (Result == MessageBoxResult.Yes)
            {
                C_ListOfCuts.Remove(C_ListOfCuts.SelectedBar);
                C_ListOfCuts.SelectionNull();
            }
        }

        /// <summary>
        /// Left and right Ctrl are tracked separately, so releasing one while the other is still
        /// held keeps IsCtrlPressed true.
        /// </summary>
        private bool IsLeftCtrlPressed{ get; set; } = false;
        private bool IsRightCtrlPressed { get; set; } = false;

        private bool IsCtrlPressed
        {
            get
            {
                return IsLeftCtrlPressed | IsRightCtrlPressed;
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The arrow keys move the selection only while the selected bar's popup is closed, so
            // typing in an open popup keeps its caret movement.
            bool BarPopupIsClosed = true;

            if (C_ListOfCuts.IsSomethingSelected())
            {
                // Finds the UC_Bar that shows the selected bar by comparing its myBar reference.
                for (int i = 0; i < myGrid.Children.Count; i++)
                {
                    if (myGrid.Children[i] is UC_Bar Bar)
                    {
                        if (Bar.myBar == C_ListOfCuts.SelectedBar)
                        {
                            if (Bar.Popup.IsPopupOpen)
                            {
                                BarPopupIsClosed = false;
                            }
                        }
                    }
                }
            }

            // Arrow keys are marked handled so they move the selection rather than reaching a
            // focused child control.
            switch(e.Key)
            {
                case Key.Right:
                    {
                        if (BarPopupIsClosed)
                        {
                            C_ListOfCuts.SelectNext();
                            e.Handled = true;
                        }
                    }
                    break;

                case Key.Left:
                    {
                        if (BarPopupIsClosed)
                        {
                            C_ListOfCuts.SelectPrevious();
                            e.Handled = true;
                        }
                    }
                    break;

                case Key.Up:
                    {
                        if (BarPopupIsClosed)
                        {
                            C_ListOfCuts.SelectUp();
                            e.Handled = true;
                        }
                    }
                    break;

                case Key.Down:
                    {
                        if (BarPopupIsClosed)
                        {
                            C_ListOfCuts.SelectDown();
                            e.Handled = true;
                        }
                    }
                    break;

                // Ctrl presses are recorded in the preview pass because KeyDown reads
                // IsCtrlPressed when the next key arrives.
                case Key.LeftCtrl:
                    {
                        IsLeftCtrlPressed = true;
                        e.Handled = true;
                    }
                    break;

                case Key.RightCtrl:
                    {
                        IsRightCtrlPressed = true;
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the Ctrl flags are cleared here; any other key passes through untouched.
        /// </summary>
        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftCtrl:
                    {
                        IsLeftCtrlPressed = false;
                    }
                    break;

                case Key.RightCtrl:
                    {
                        IsRightCtrlPressed = false;
                    }
                    break;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // This first switch handles Enter and Delete only without Ctrl, and Escape in every
            // case. The second switch handles the Ctrl combinations. Example: with Ctrl held,
            // Delete skips this switch and removes the whole bar in the second one.
            switch (e.Key)
            {
                case Key.Enter:
                    {
                        if (!IsCtrlPressed)
                        {
                            if (C_ListOfCuts.IsSomethingSelected())
                            {
                                W_EditCut WI = new W_EditCut(C_ListOfCuts.SelectedCut);
                                WI.ShowDialog();
                            }
                        }
                    }
                    break;

                case Key.Escape:
                    {
                        // Closes the selected bar's popup before clearing the selection, because
                        // afterwards the bar could no longer be matched.
                        if (C_ListOfCuts.IsSomethingSelected())
                        {
                            for (int i = 0; i < myGrid.Children.Count; i++)
                            {
                                if (myGrid.Children[i] is UC_Bar Bar)
                                {
                                    if (Bar.myBar == C_ListOfCuts.SelectedBar)
                                    {
                                        Bar.Popup.IsPopupOpen = false;
                                    }
                                }
                            }
                        }

                        C_ListOfCuts.SelectionNull();
                    }
                    break;

                case Key.Delete:
                    {
                        if (!IsCtrlPressed)
                        {
                            if (C_ListOfCuts.IsSomethingSelected())
                            {
                                MessageBoxResult Result = MyCAM.Classes.C_States.Add(C_States.TypeState.Delete, Languages.GetTranslation("Delete cut").ToUpper());

                                if (Result == MessageBoxResult.Yes)
                                {
                                    C_ListOfCuts.Remove(C_ListOfCuts.SelectedCut);
                                    C_ListOfCuts.SelectionNull();
                                }
                            }
                        }
                    }
                    break;
            }

            if (IsCtrlPressed)
            {
                switch (e.Key)
                {
                    case Key.S:
                        {
                            C_ListOfCuts.Save();
                            // Save may open a dialog that takes the Ctrl key-up, as Open does.
                            IsRightCtrlPressed = false;
                            IsLeftCtrlPressed = false;
                        }
                        break;

                    case Key.O:
                        {
                            C_ListOfCuts.Open();
                            IsRightCtrlPressed = false;
                            IsLeftCtrlPressed = false;
                        }
                        break;

                    case Key.Enter:
                        {
                            if (C_ListOfCuts.IsSomethingSelected())
                            {
                                for (int i = 0; i < myGrid.Children.Count; i++)
                                {
                                    if (myGrid.Children[i] is UC_Bar Bar)
                                    {
                                        if (Bar.myBar == C_ListOfCuts.SelectedBar)
                                        {
                                            Bar.Popup.IsPopupOpen = true;
                                            // Focus moves to the profile length field so typing
                                            // starts there. While the popup stays open,
                                            // PreviewKeyDown leaves the arrow keys to that field.
                                            Bar.T_ProfileLength.Focus();
                                        }
                                    }
                                }

                                // The flags are reset only when something was selected; with
                                // nothing selected, Ctrl+Enter leaves them as they were.
                                IsRightCtrlPressed = false;
                                IsLeftCtrlPressed = false;
                            }
                        }
                        break;

                    case Key.Delete:
                        {
                            if (C_ListOfCuts.IsSomethingSelected())
                            {
                                MessageBoxResult Result = MyCAM.Classes.C_States.Add(C_States.TypeState.Delete, Languages.GetTranslation("Delete bar").ToUpper());

                                if (Result == MessageBoxResult.Yes)
                                {
                                    C_ListOfCuts.Remove(C_ListOfCuts.SelectedBar);
                                    C_ListOfCuts.SelectionNull();
                                }
                                // The flags are cleared whether or not the deletion was confirmed,
                                // since the confirmation dialog can take the Ctrl key-up.
                                IsRightCtrlPressed = false;
                                IsLeftCtrlPressed = false;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Retranslates every tooltip and the profile label. The label shows the selected bar's
        /// profile, or nothing after the colon when nothing is selected.
        /// </summary>
        private void OnChangeLanguage()
        {
            B_Save.ToolTip = Languages.GetTranslation("Save");
            B_SaveAs.ToolTip = Languages.GetTranslation("Save as");
            B_Open.ToolTip = Languages.GetTranslation("Open");
            B_Copy.ToolTip = Languages.GetTranslation("Copy");
            B_Paste.ToolTip = Languages.GetTranslation("Paste");
            B_PastePropierties.ToolTip = Languages.GetTranslation("Paste tool");
            B_DeleteCut.ToolTip = Languages.GetTranslation("Delete cut");
            B_DeleteBar.ToolTip = Languages.GetTranslation("Delete bar");

            if (C_ListOfCuts.IsSomethingSelected())
            {
                L_Profile.Content = Languages.GetTranslation("Profile") + ": " + C_ListOfCuts.SelectedBar.Profile;
            }
            else
            {
                L_Profile.Content = Languages.GetTranslation("Profile") + ": ";
            }
        }

        /// <summary>
        /// Runs on every project change, in three steps. It syncs the profile label and B_Edit with
        /// the selection, removes stale bar controls, then refreshes or creates one control per
        /// bar.
        /// </summary>
        private void OnProjectChange()
        {
            if (C_ListOfCuts.IsSomethingSelected())
            {
                L_Profile.Content = Languages.GetTranslation("Profile") + ": " + C_ListOfCuts.SelectedBar.Profile;
                B_Edit.IsEnabled = true;
            }
            else
            {
                L_Profile.Content = Languages.GetTranslation("Profile") + ": ";
                B_Edit.IsEnabled = false;
            }

            // Removes each control whose bar is no longer in ListOfBars. i is decremented because
            // RemoveAt shifts the next child into the current index, which would otherwise be
            // skipped.
            for (int i = 0; i < myGrid.Children.Count; i++)
            {
                bool IsUsedBar = C_ListOfCuts.ListOfBars.Contains((myGrid.Children[i] as UC_Bar).myBar);

                if (!IsUsedBar)
                {
                    myGrid.Children.RemoveAt(i);
                    i--;
                }
            }

            // Running vertical offset. Each bar, taken in ListOfBars order, gets the summed Height
            // of the bars before it: heights 80 and 60 give offsets 0, 80 and 140 for a third bar.
            double Margin = 0;

            foreach (C_Bar Bar in C_ListOfCuts.ListOfBars)
            {
                bool IsUsedBar = false;

                for (int i = 0; i < myGrid.Children.Count; i++)
                {
                    if (myGrid.Children[i] is UC_Bar UcBar)
                    {
                        if (UcBar.myBar == Bar)
                        {
                            IsUsedBar = true;
                            // Height is read after Refresh, so any size change Refresh makes is
                            // carried into the next offset.
                            UcBar.Refresh(Margin);
                            Margin += UcBar.Height;
                        }
                    }
                }
            
                if (!IsUsedBar)
                {
                    // A bar with no control yet gets a new UC_Bar, which is refreshed at its
                    // offset before it is added to the grid.
                    UC_Bar NewUcBar = new UC_Bar(Bar);

                    NewUcBar.Refresh(Margin);
                    Margin += NewUcBar.Height;

                    myGrid.Children.Add(NewUcBar);
                }
            }
        }
    }
}
