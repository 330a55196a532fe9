/*
 * A WPF panel lists the clamps of the current milling data, lets the user nudge a selected clamp
 * by a typed step, and re-lays every clamp along the table. Open binds the grid to ListOfClamps
 * and snapshots each clamp's Position into Positions. Move later compares the clamps against that
 * snapshot, adds it to the milling data's Clipboard when anything changed, fits the clamps onto
 * the table and snapshots them again. Initialize must run before Open or any handler, since they
 * all go through myView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MyCAM.Classes;
using MyCAM.Settings;

namespace MyCAM.View
{
    public partial class UC_Clamps : UserControl
    {
        private C_View myView;
        /// <summary>
        /// Snapshot of clamp positions in grid order, taken at the last Open or Move. Move reads it
        /// by the same index as the grid, so it must hold one entry per listed clamp.
        /// </summary>
        private List<double> Positions = new List<double>();

        public UC_Clamps()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // From the moment the control loads, style and language changes reach OnChangeStyle
            // and OnChangeLanguage.
            C_Style.ChangeStyle += OnChangeStyle;
            ElvoVan.Translations.Languages.OnChangeLanguage += OnChangeLanguage;    
        }

        public void Initialize(C_View View)
        {
            myView = View;
            Visibility = Visibility.Hidden;
        }

        public void Open()
        {
            // Clearing the source first makes the grid rebind even when the same list instance is
            // assigned again.
            Clamps.ItemsSource = null;
            Clamps.ItemsSource = myView.myMillingData.ListOfClamps;
            Visibility = Visibility.Visible;

            // The step starts at 5, and the step controls stay disabled until a row is selected.
            T_Number.Text = "5";
            T_Number.IsEnabled = false;
            B_Left.IsEnabled = false;
            B_Right.IsEnabled = false;
            Positions.Clear();

            foreach (Draw.Clamp.C_Clamp item in Clamps.ItemsSource)
            {
                Positions.Add(item.Position);
            }
        }

        private void B_Close_Click(object sender, RoutedEventArgs e)
        {
            myView.myMillingData.RemoveFreeSpaces();
            // Close re-lays the clamps without WithClipboard, so no Clipboard entry is made here.
            Move();
            Visibility = Visibility.Hidden;
            Clamps.ItemsSource = null;
        }

        private void B_PositionClamps_Click(object sender, RoutedEventArgs e)
        {
            myView.myMillingData.PositionClamps();
            // PositionClamps changes positions, and Move(true) then stores the earlier snapshot if
            // any position differs from it.
            Move(true);
        }

        private void B_FreeSpace_Click(object sender, RoutedEventArgs e)
        {
            myView.myMillingData.GetFreeSpaces();
            myView.Update(true);
        }

        private void B_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Move(true);
        }

        private void Move(bool WithClipboard = false)
        {
            //Atualizar as posições, caso tenham alterado algo
            double Start;

            if (WithClipboard)
            {
                bool HaveChanged = false;

                int i = 0;

                // Each clamp is compared with the snapshot entry at the same index, and a single
                // difference is enough to record the snapshot.
                foreach (Draw.Clamp.C_Clamp item in Clamps.ItemsSource)
                {
                    if (item.Position != Positions[i])
                    {
                        HaveChanged = true;
                    }

                    i += 1;
                }

                if (HaveChanged)
                {
                    myView.myMillingData.Clipboard.Add(Positions);
                }
            }

            Positions.Clear();

            Start = 0;

            // Worked example with two clamps of width 50 at positions 0 and 30: the first stays at
            // 0 and Start becomes 52, then the second is raised to 52 and Start becomes 104.
            foreach (Draw.Clamp.C_Clamp item in Clamps.ItemsSource)
            {
                //Verificar se ultrapassa a tábua
                if (item.Position < Start)
                {
                    item.Position = Start;
                }

                // A clamp whose right edge would pass LengthTable minus OffsetClamps is moved back
                // to Start, the next free spot, rather than to the far limit.
                if (item.Position > C_MachineSettings.Current.LengthTable - C_ClampSettings.Current.OffsetClamps - item.Width)
                {
                    item.Position = Start;
                }

                Start = item.Position + item.Width + 2;

                item.Move(item.Position);

                Positions.Add(item.Position);
            }

            myView.Update(true);

            //Forçar o refresco da tabela, caso tenham acontecido mudanças
            Clamps.ItemsSource = null;
            Clamps.ItemsSource = myView.myMillingData.ListOfClamps;
        }

        private void UC_Clamps_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Events where visibility did not change are ignored.
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            // Only hiding the panel triggers cleanup; becoming visible does nothing here.
            if (Visibility == Visibility.Hidden)
            {
                myView.myMillingData.RemoveFreeSpaces();
                Move();
            }
        }

        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only digits from either key row, period and Tab reach the box. Every other key is
            // swallowed, including Backspace and minus.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)) // Numbers
            {
                e.Handled = false;
            }
            else if (e.Key == Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void B_Left_Click(object sender, RoutedEventArgs e)
        {
            // A step that is no number, such as a lone period, moves nothing.
            if (Clamps.SelectedItem != null && T_Number.Text != string.Empty && double.TryParse(T_Number.Text, out double Step))
            {
                Draw.Clamp.C_Clamp T = (Draw.Clamp.C_Clamp)Clamps.SelectedItem;

                // No table limit is applied here; the next Move pulls the clamp back inside the
                // table.
                T.Move(T.Position - Step);
                myView.Update(true);
            }
        }

        private void B_Right_Click(object sender, RoutedEventArgs e)
        {
            if (Clamps.SelectedItem != null && T_Number.Text != string.Empty && double.TryParse(T_Number.Text, out double Step))
            {
                Draw.Clamp.C_Clamp T = (Draw.Clamp.C_Clamp)Clamps.SelectedItem;

                T.Move(T.Position + Step);
                myView.Update(true);
            }
        }

        private void Clamps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The step box and the arrow buttons are usable only while a clamp is selected.
            if (Clamps.SelectedItem != null)
            {
                T_Number.IsEnabled = true;
                B_Left.IsEnabled = true;
                B_Right.IsEnabled = true;
            }
            else
            {
                T_Number.IsEnabled = false;
                B_Left.IsEnabled = false;
                B_Right.IsEnabled = false;
            }
        }

        private void OnChangeLanguage()
        {
            // The Position column header is the only text relabelled on a language change.
            ColPosition.Header = ElvoVan.Translations.Languages.GetTranslation("Position");
        }

        private void OnChangeStyle(C_Style.Styles theStyle)
        {
            // Only Dark and Light change the backgrounds; any other style leaves them as they are.
            switch (theStyle)
            {
                case C_Style.Styles.Dark:
                    {
                        G.Background = System.Windows.Media.Brushes.LightGray;
                        Clamps.Background = System.Windows.Media.Brushes.LightGray;
                        break;
                    }

                case C_Style.Styles.Light:
                    {
                        G.Background = System.Windows.Media.Brushes.GhostWhite;
                        Clamps.Background = System.Windows.Media.Brushes.GhostWhite;
                        break;
                    }
            }
        }
    }
}
