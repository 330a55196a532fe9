/*
 * Edits one cut in a window: its length, its done flag and its end angles, or deletes it. The cut
 * passed in is edited in place and shown through myUC_Cut, while a Clone kept as InitialState lets
 * Escape copy the old values back. Enter saves the typed length and refreshes C_ListOfCuts. Ctrl
 * with Left or Right toggles an end angle, and the preview key handlers track which Ctrl keys are
 * down.
 */
using ElvoVan.Common.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MyCAM.Classes;

namespace MyCAM.CuttingAndMilling
{
    /// <summary>
    /// Logique d'interaction pour W_EditCut.xaml
    /// </summary>
    public partial class W_EditCut : Window
    {
        private bool IsLeftCtrlPressed { get; set; } = false;
        private bool IsRightCtrlPressed { get; set; } = false;

        /// <summary>
        /// The snapshot is taken before any edit, so CloseWithoutSave restores what the cut held
        /// when the window opened. The length box gets focus so that Enter and Escape reach
        /// T_Length_KeyDown.
        /// </summary>
        public W_EditCut(C_Cut Cut)
        {
            InitializeComponent();

            this.InitialState = Cut.Clone();

            this.myCut = Cut;
            myUC_Cut.myCut = Cut;
            myUC_Cut.Refresh();

            TB_IsDone.IsChecked = myCut.IsDone;
            T_Length.Text = myCut.Length.ToString();

            T_Length.Focus();
        }

        private C_Cut myCut { get; set; }
        private C_Cut InitialState { get; set; }

        /// <summary>
        /// Writes the flag to the cut at once; focus goes back to the length box so Enter and
        /// Escape keep working.
        /// </summary>
        private void TB_IsDone_Click(object sender, RoutedEventArgs e)
        {
            myCut.IsDone = (bool)TB_IsDone.IsChecked;
            T_Length.Focus();
        }

        /// <summary>
        /// After confirmation the cut is removed from the list and the window closes without
        /// restoring the snapshot.
        /// </summary>
        private void Trash_Click(object sender, RoutedEventArgs e)
        {
            if (C_States.Add(C_States.TypeState.Delete, string.Empty) == MessageBoxResult.Yes)
            {
                C_ListOfCuts.Remove(myCut);
                Close();
            }
        }

        private void SaveAndClose()
        {
            try
            {
                myCut.Length = Convert.ToDouble(T_Length.Text);
                C_ListOfCuts.Refresh();
                Close();
            }
            catch (Exception error)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(error.Message));
            }
        }

        /// <summary>
        /// Copies the snapshot over the live cut, undoing the done flag, the angles and any other
        /// change made since opening.
        /// </summary>
        private void CloseWithoutSave()
        {
            InitialState.CopyTo(myCut);
            Close();
        }

        /// <summary>
        /// Lets digit keys, NumLock, the period key and Tab through and blocks every other key, so
        /// only digits and a point can be typed. Enter and Escape save or cancel instead of typing.
        /// </summary>
        private void T_Length_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else if (e.Key == Key.NumLock || e.Key == Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Enter)
            {
                SaveAndClose();
            }
            else if (e.Key == Key.Escape)
            {
                CloseWithoutSave();
            }
            else
            {
                e.Handled = true;
            }
        }

        private bool IsCtrlPressed { get { return IsLeftCtrlPressed | IsRightCtrlPressed; } }

        /// <summary>
        /// Runs before the length box sees the key. With Ctrl held, Right or Left switches that
        /// end's angle: 90 becomes 45, and any other value becomes 90. Marking the key handled
        /// stops it from also moving the caret in the length box.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                    if (IsCtrlPressed)
                    {
                        if (myCut.RightAng == 90)
                            myCut.RightAng = 45;
                        else
                            myCut.RightAng = 90;

                        e.Handled = true;
                        myUC_Cut.Refresh();
                    }
                    break;

                case Key.Left:
                    if (IsCtrlPressed)
                    {
                        if (myCut.LeftAng == 90)
                            myCut.LeftAng = 45;
                        else
                            myCut.LeftAng = 90;

                        e.Handled = true;
                        myUC_Cut.Refresh();
                    }
                    break;

                case Key.LeftCtrl:
                    IsLeftCtrlPressed = true;
                    e.Handled = true;
                    break;

                case Key.RightCtrl:
                    IsRightCtrlPressed = true;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Clearing each flag on release keeps IsCtrlPressed true only while a Ctrl key is down, as
        /// far as this window sees key events.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftCtrl:
                    IsLeftCtrlPressed = false;
                    break;

                case Key.RightCtrl:
                    IsRightCtrlPressed = false;
                    break;
            }
        }
    }
}
