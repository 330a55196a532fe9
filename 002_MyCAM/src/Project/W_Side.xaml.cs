/*
 * Fills one side of the part from the other side, or builds the double view from both sides. The
 * window is opened with an Id of 0 (left), 1 (right) or 2 (double) and keeps the three views it
 * reads from W_MainWindow when it is built. For Id 0 or 1, Simetric and Mirror copy the profile,
 * clamps and preforms from the opposite view into the target view and then call Update on it,
 * while Empty copies nothing. For Id 2, Ok fills DoubleView from both views. Simetric, Empty,
 * Mirror and Ok set Go to true and Cancel does not, so the caller can tell whether a choice was
 * made.
 */
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Settings;
using MyCAM.View;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ElvoVan.Translations;

namespace MyCAM.Project
{
    /// <summary>
    /// Interação lógica para W_Side.xaml
    /// </summary>
    public partial class W_Side : Window
    {
        /// <summary>
        /// ID construtor da janela
        /// </summary>
        private int Ident;

        /// <summary>
        /// Declaração das views
        /// </summary>
        C_View LeftView;
        C_View RightView;
        C_View DoubleView;

        /// <summary>
        /// Variavel publica para dizer se o utilizador clicou numa das opções
        /// </summary>
        public bool Go = false;

        /// <summary>
        /// Construtor da Class
        /// </summary>
        public W_Side(int Id)
        {
            InitializeComponent();
            Ident = Id;
            // The views are read from W_MainWindow only once, here, and every handler works on
            // these references.
            LeftView = W_MainWindow.LeftView;
            RightView = W_MainWindow.RightView;
            DoubleView = W_MainWindow.DoubleView;
            // Identificação da janela
            switch (Id)
            {
                // Id = 0 -> Desenhar lado esquerdo
                case 0:
                    Title = Languages.GetTranslation("Left side");
                    L_Title.Content = Languages.GetTranslation("Create left side");
                    // The left and right windows only offer Simetric, Empty and Mirror, so Cancel
                    // and Ok are hidden.
                    B_Cancel.Visibility = Visibility.Hidden;
                    B_Ok.Visibility = Visibility.Hidden;
                    break;
                // Id = 1 -> Desenhar lado direito
                case 1:
                    Title = Languages.GetTranslation("Right side");
                    L_Title.Content = Languages.GetTranslation("Create right side");
                    B_Cancel.Visibility = Visibility.Hidden;
                    B_Ok.Visibility = Visibility.Hidden;
                    break;
                // Id = 2 -> Desenhar lado duplo
                case 2:
                    Title = Languages.GetTranslation("Double side");
                    L_Title.Content = Languages.GetTranslation("Create double side");
                    // The double window offers only Cancel and Ok, so the three choice buttons and
                    // their labels are hidden and the window is made smaller. Any other Id leaves
                    // every control visible and the title unset.
                    L_Simetric.Visibility = Visibility.Hidden;
                    L_Empty.Visibility = Visibility.Hidden;
                    L_Mirror.Visibility = Visibility.Hidden;
                    B_Simetric.Visibility = Visibility.Hidden;
                    B_Empty.Visibility = Visibility.Hidden;
                    B_Mirror.Visibility = Visibility.Hidden;
                    Height = 150;
                    Width = 350;
                    break;
            }
            L_Simetric.Content = Languages.GetTranslation("Simetric");
            L_Empty.Content = Languages.GetTranslation("Empty");
            L_Mirror.Content = Languages.GetTranslation("Mirror");
        }

        /// <summary>
        /// Evento do botão simétrico
        /// </summary>
        private void B_Simetric_Click(object sender, RoutedEventArgs e)
        {
            // The profile is copied first because the preform step reads the target profile's
            // Length, which ProfileLeft has just set. Passing false selects the plain offset
            // formulas instead of the mirrored ones.
            if (Ident == 0)
            {
                ProfileLeft();
                ClampsLeft(false);
                PreformsLeft(false);
                LeftView.Update(true);
            }

            if (Ident == 1)
            {
                // ClampsRight and PreformsRight both read RightView's profile Length, so
                // ProfileRight must run before them.
                ProfileRight();
                ClampsRight(false);
                PreformsRight(false);
                RightView.Update(true);
            }
            Go = true;
            Close();
        }

        /// <summary>
        /// Evento do botão vazio
        /// </summary>
        private void B_Empty_Click(object sender, RoutedEventArgs e)
        {
            // Empty leaves the target view unchanged but still sets Go, so the caller treats it as
            // a choice that was made.
            Go = true;
            Close();

        }

        /// <summary>
        /// Evento do botão espelhado
        /// </summary>
        private void B_Mirror_Click(object sender, RoutedEventArgs e)
        {
            // Same order of steps as Simetric, but passing true switches clamps and preforms to
            // the mirrored formulas.
            if (Ident == 0)
            {
                ProfileLeft();
                ClampsLeft(true);
                PreformsLeft(true);
                LeftView.Update(true);
            }

            if (Ident == 1)
            {
                ProfileRight();
                ClampsRight(true);
                PreformsRight(true);
                RightView.Update(true);
            }
            Go = true;
            Close();
        }

        /// <summary>
        /// Evento do botão cancelar
        /// </summary>
        private void B_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Go stays false, which the caller can read as no choice.
            Close();
        }

        /// <summary>
        /// Evento do botão OK
        /// </summary>
        private void B_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Ok is visible only when Ident is 2. It copies both profiles and all preforms into
            // DoubleView, and no clamps are copied here.
            ProfileDouble();
            PreformsDouble();
            DoubleView.Update(true);
            Go = true;
            Close();
        }

        /// <summary>
        /// Métodos para desenhar o lado direito
        /// </summary>
        private void ProfileRight()
        {
            // An imported profile is rebuilt by reopening the same file from PathProfiles and then
            // extruding and rotating it to the source's Length and Angle. A parametric profile is
            // built again from the source's Width, Height, Length, Thickness and Angle.
            if (LeftView.myMillingData.Profile.IsImported)
            {
                RightView.OpenProfile(Path.Combine(C_Program.PathProfiles, LeftView.myMillingData.Profile.FileName));
                RightView.myMillingData.Profile.IsRightSide = true;
                RightView.myMillingData.Profile.Extrude(LeftView.myMillingData.Profile.Length, false);
                RightView.myMillingData.Profile.Rotate(LeftView.myMillingData.Profile.Angle);
            }
            else
            {
                // The last constructor argument is true here and false in ProfileLeft, which
                // matches the IsRightSide value each imported branch sets.
                RightView.Insert(new C_Profile(RightView.myRoot, LeftView.myMillingData.Profile.Width, LeftView.myMillingData.Profile.Height, LeftView.myMillingData.Profile.Length, LeftView.myMillingData.Profile.Thickness, LeftView.myMillingData.Profile.Angle, true), true);
            }
        }

        /// <summary>
        /// Método para desenhar o lado esquerdo
        /// </summary>
        private void ProfileLeft()
        {
            // Same as ProfileRight with the roles swapped: the right view is the source and the
            // copy is marked as left side.
            if (RightView.myMillingData.Profile.IsImported)
            {
                LeftView.OpenProfile(Path.Combine(C_Program.PathProfiles, RightView.myMillingData.Profile.FileName));
                LeftView.myMillingData.Profile.IsRightSide = false;
                LeftView.myMillingData.Profile.Extrude(RightView.myMillingData.Profile.Length, false);
                LeftView.myMillingData.Profile.Rotate(RightView.myMillingData.Profile.Angle);
            }
            else
            {
                LeftView.Insert(new C_Profile(LeftView.myRoot, RightView.myMillingData.Profile.Width, RightView.myMillingData.Profile.Height, RightView.myMillingData.Profile.Length, RightView.myMillingData.Profile.Thickness, RightView.myMillingData.Profile.Angle, false), true);
            }
        }

        /// <summary>
        /// Método para desenhar o lado duplo
        /// </summary>
        private void ProfileDouble()
        {
            // The left profile becomes DoubleView's main Profile, through OpenProfile or Insert,
            // and is marked as left side in both branches.
            if (LeftView.myMillingData.Profile.IsImported)
            {
                DoubleView.OpenProfile(Path.Combine(C_Program.PathProfiles, LeftView.myMillingData.Profile.FileName));
                DoubleView.myMillingData.Profile.IsRightSide = false;
                DoubleView.myMillingData.Profile.Extrude(LeftView.myMillingData.Profile.Length, false);
                DoubleView.myMillingData.Profile.Rotate(LeftView.myMillingData.Profile.Angle);
            }
            else
            {
                DoubleView.Insert(new C_Profile(DoubleView.myRoot, LeftView.myMillingData.Profile.Width, LeftView.myMillingData.Profile.Height, LeftView.myMillingData.Profile.Length, LeftView.myMillingData.Profile.Thickness, LeftView.myMillingData.Profile.Angle, false), true);
            }
            // The right profile is assigned straight to Profile2 instead of going through
            // OpenProfile or Insert. In the imported case it is built from a C_Drawing of the same
            // file.
            if (RightView.myMillingData.Profile.IsImported)
            {
                DoubleView.myMillingData.Profile2 = new C_Profile(DoubleView.myRoot, new C_Drawing(Path.Combine(C_Program.PathProfiles, RightView.myMillingData.Profile.FileName)), RightView.myMillingData.Profile.FileName, false);
                DoubleView.myMillingData.Profile2.IsRightSide = true;
                DoubleView.myMillingData.Profile2.Extrude(RightView.myMillingData.Profile.Length, false);
                DoubleView.myMillingData.Profile2.Rotate(RightView.myMillingData.Profile.Angle);
            }
            else
            {
                // Profile2 keeps the right-side flag in both branches, unlike the main profile.
                DoubleView.myMillingData.Profile2 = new C_Profile(DoubleView.myRoot, RightView.myMillingData.Profile.Width, RightView.myMillingData.Profile.Height, RightView.myMillingData.Profile.Length, RightView.myMillingData.Profile.Thickness, RightView.myMillingData.Profile.Angle, true);
            }
        }

        /// <summary>
        /// Método para desenhar as presilhas do lado direito
        /// </summary>
        private void ClampsRight(bool ismirror)
        {
            if (ismirror)
            {
                // Mirrored: j starts at 1, so the first right clamp is placed from the last left
                // clamp (index ClampsQuantity - 1), the second from the one before it, and so on.
                // The left list must hold at least ClampsQuantity entries.
                int j = 1;
                foreach (C_Clamp C in RightView.myMillingData.ListOfClamps)
                {
                    // Position = LengthTable - left position - clamp width. For example, a table
                    // of 3000, a left clamp at 2500 and a width of 100 give 400.
                    C.Move(C_MachineSettings.Current.LengthTable - LeftView.myMillingData.ListOfClamps[C_ClampSettings.Current.ClampsQuantity - j].Position - C.Width);
                    j++;
                }
            }
            else
            {
                // Not mirrored: each right clamp takes the left clamp with the same index, shifted
                // by LengthTable minus the right profile's Length. For example, a table of 3000, a
                // length of 2000 and a left clamp at 300 give 1300.
                int i = 0;
                foreach (C_Clamp C in RightView.myMillingData.ListOfClamps)
                {
                    C.Move(C_MachineSettings.Current.LengthTable - RightView.myMillingData.Profile.Length + LeftView.myMillingData.ListOfClamps[i].Position);
                    i++;
                }
            }
        }

        /// <summary>
        /// Método para desenhar as presilhas do lado esquerdo
        /// </summary>
        private void ClampsLeft(bool ismirror)
        {
            if (ismirror)
            {
                int j = 1;
                foreach (C_Clamp C in LeftView.myMillingData.ListOfClamps)
                {
                    // Same reflection as in ClampsRight, written with the width inside the
                    // parentheses, so the result is the same.
                    C.Move(C_MachineSettings.Current.LengthTable - (RightView.myMillingData.ListOfClamps[C_ClampSettings.Current.ClampsQuantity - j].Position + C.Width));
                    j++;
                }
            }
            else
            {
                int i = 0;
                foreach (C_Clamp C in LeftView.myMillingData.ListOfClamps)
                {
                    // Reverses the non-mirrored shift in ClampsRight. With a table of 3000, a
                    // length of 2000 and a right clamp at 1300, the left clamp goes to 1300 - 1000
                    // = 300. The right profile's Length is used here, not the left one.
                    C.Move(RightView.myMillingData.ListOfClamps[i].Position - (C_MachineSettings.Current.LengthTable - RightView.myMillingData.Profile.Length));
                    i++;
                }
            }
        }

        /// <summary>
        /// Metodo para desenhar as preformas até lado direito
        /// </summary>
        private void PreformsRight(bool ismirror)
        {
            // Each left preform is cloned under the right view's root. Single preforms are
            // inserted directly, and groups are built again from cloned members.
            foreach (C_Preform Preform in LeftView.myMillingData.ListOfPreforms)
            {
                if (Preform.Type != C_Preform.TypeOfPreform.Group)
                {
                    C_Preform P_aux;
                    if (ismirror)
                    {
                        // A mirrored single preform gets a clone with Rotation + 180 and keeps the
                        // original X, Y and Z.
                        P_aux = Preform.Clone(RightView.myRoot, -9999, -9999, -9999, Preform.GetParameter("Rotation", 0.0) + 180.0);
                        P_aux.IsRightSide = true;
                        // IsRightSide is set before Move, so the move runs with the clone already
                        // marked as right side.
                        P_aux.Move(Preform.GetParameter("X", 0.0), Preform.GetParameter("Y", 0.0), Preform.GetParameter("Z", 0.0));
                    }
                    else
                    {
                        P_aux = Preform.Clone(RightView.myRoot, -9999, -9999, -9999, -9999);
                        P_aux.IsRightSide = true;
                        // Not mirrored: the rotation is left as it is and X is measured from the
                        // other end of the profile, as Length - X. For example, a Length of 2000
                        // and an X of 500 give 1500.
                        P_aux.Move(RightView.myMillingData.Profile.Length - Preform.GetParameter("X", 0.0), Preform.GetParameter("Y", 0.0), Preform.GetParameter("Z", 0.0));
                    }
                    RightView.Insert(P_aux);
                }
                else
                {

                    // Group members are cloned by the same rules into sub, which then becomes a
                    // new group.
                    List<C_Preform> sub = new List<C_Preform>();
                    foreach (C_Preform Preorma_aux in Preform.ListOfPreforms)
                    {
                        C_Preform P_aux;
                        if (ismirror)
                        {
                            P_aux = Preorma_aux.Clone(RightView.myRoot, -9999, -9999, -9999, Preorma_aux.GetParameter("Rotation", 0.0) + 180.0);
                            P_aux.IsRightSide = true;
                            P_aux.Move(Preorma_aux.GetParameter("X", 0.0), Preorma_aux.GetParameter("Y", 0.0), Preorma_aux.GetParameter("Z", 0.0));
                            // Unlike a single mirrored preform, a mirrored group member is also
                            // rotated to its Angle parameter plus 180.
                            P_aux.Rotate(Preorma_aux.GetParameter("Angle", 0.0) + 180.0);
                        }
                        else
                        {
                            P_aux = Preorma_aux.Clone(RightView.myRoot, -9999, -9999, -9999, -9999);
                            P_aux.IsRightSide = true;
                            P_aux.Move(RightView.myMillingData.Profile.Length - Preorma_aux.GetParameter("X", 0.0), Preorma_aux.GetParameter("Y", 0.0), Preorma_aux.GetParameter("Z", 0.0));
                        }
                        sub.Add(P_aux);
                    }
                    // The new group is inserted first, and only afterwards is each member clone
                    // passed to the view's Remove.
                    RightView.Insert(new C_Preform(RightView.myRoot, sub));
                    foreach (C_Preform Preorma_aux in sub)
                    {
                        RightView.Remove(Preorma_aux);
                    }
                }
            }
        }

        /// <summary>
        /// Método para desenhar as preformas até lado esquerdo
        /// </summary>
        private void PreformsLeft(bool ismirror)
        {
            // Same steps as PreformsRight with the views swapped: right preforms are cloned into
            // the left view and marked as left side, and the non-mirrored X uses the left
            // profile's Length, which ProfileLeft has set.
            foreach (C_Preform Preform in RightView.myMillingData.ListOfPreforms)
            {
                if (Preform.Type != C_Preform.TypeOfPreform.Group)
                {
                    C_Preform P_aux;
                    if (ismirror)
                    {
                        P_aux = Preform.Clone(LeftView.myRoot, -9999, -9999, -9999, Preform.GetParameter("Rotation", 0.0) + 180.0);
                        P_aux.IsRightSide = false;
                        P_aux.Move(Preform.GetParameter("X", 0.0), Preform.GetParameter("Y", 0.0), Preform.GetParameter("Z", 0.0));
                    }
                    else
                    {
                        P_aux = Preform.Clone(LeftView.myRoot, -9999, -9999, -9999, -9999);
                        P_aux.IsRightSide = false;
                        P_aux.Move(LeftView.myMillingData.Profile.Length - Preform.GetParameter("X", 0.0), Preform.GetParameter("Y", 0.0), Preform.GetParameter("Z", 0.0));
                    }
                    LeftView.Insert(P_aux);
                }
                else
                {
                    List<C_Preform> sub = new List<C_Preform>();
                    foreach (C_Preform Preorma_aux in Preform.ListOfPreforms)
                    {
                        C_Preform P_aux;
                        if (ismirror)
                        {
                            P_aux = Preorma_aux.Clone(LeftView.myRoot, -9999, -9999, -9999, Preorma_aux.GetParameter("Rotation", 0.0) + 180.0);
                            P_aux.IsRightSide = false;

                            P_aux.Move(Preorma_aux.GetParameter("X", 0.0), Preorma_aux.GetParameter("Y", 0.0), Preorma_aux.GetParameter("Z", 0.0));
                            // Mirrored group members get the extra Rotate here too, which single
                            // preforms do not.
                            P_aux.Rotate(Preorma_aux.GetParameter("Angle", 0.0) + 180.0);

                        }
                        else
                        {
                            P_aux = Preorma_aux.Clone(LeftView.myRoot, -9999, -9999, -9999, -9999);
                            P_aux.IsRightSide = false;
                            P_aux.Move(LeftView.myMillingData.Profile.Length - Preorma_aux.GetParameter("X", 0.0), Preorma_aux.GetParameter("Y", 0.0), Preorma_aux.GetParameter("Z", 0.0));
                        }
                        sub.Add(P_aux);
                    }
                    // As in PreformsRight, the group is inserted before its member clones are
                    // removed from the view.
                    LeftView.Insert(new C_Preform(LeftView.myRoot, sub));
                    foreach (C_Preform Preorma_aux in sub)
                    {
                        LeftView.Remove(Preorma_aux);
                    }
                }
            }
        }

        /// <summary>
        /// Método para desenhar as preformas até lado duplo
        /// </summary>
        private void PreformsDouble()
        {
            // Left preforms are cloned into DoubleView with no change to their position or side.
            foreach (C_Preform Preform in LeftView.myMillingData.ListOfPreforms)
            {
                if (Preform.Type != C_Preform.TypeOfPreform.Group)
                {
                    DoubleView.Insert(Preform.Clone(DoubleView.myRoot, -9999, -9999, -9999, -9999));
                }
                else
                {
                    List<C_Preform> sub = new List<C_Preform>();
                    foreach (C_Preform Preorma_aux in Preform.ListOfPreforms)
                    {
                        sub.Add(Preorma_aux.Clone(DoubleView.myRoot, -9999, -9999, -9999, -9999));
                    }
                    DoubleView.Insert(new C_Preform(DoubleView.myRoot, sub));
                    foreach (C_Preform Preorma_aux in sub)
                    {
                        DoubleView.Remove(Preorma_aux);
                    }
                }
            }
            foreach (C_Preform Preform in RightView.myMillingData.ListOfPreforms)
            {
                if (Preform.Type != C_Preform.TypeOfPreform.Group)
                {
                    // Right preforms are placed on the same table: X is replaced at clone time by
                    // LengthTable - X, so a table of 3000 and an X of 400 give 2600. Table length
                    // is used here, not profile length.
                    C_Preform P_aux = Preform.Clone(DoubleView.myRoot, C_MachineSettings.Current.LengthTable - Preform.GetParameter("X", 0.0), -9999, -9999, -9999);
                    P_aux.IsRightSide = false;
                    // Refresh follows the change of IsRightSide, so the clone is updated with its
                    // new side flag.
                    P_aux.Refresh();
                    DoubleView.Insert(P_aux);
                }
                else
                {
                    List<C_Preform> sub = new List<C_Preform>();
                    foreach (C_Preform Preorma_aux in Preform.ListOfPreforms)
                    {
                        C_Preform P_aux = Preorma_aux.Clone(DoubleView.myRoot, C_MachineSettings.Current.LengthTable - Preorma_aux.GetParameter("X", 0.0), -9999, -9999, -9999);
                        P_aux.IsRightSide = false;
                        P_aux.Refresh();
                        sub.Add(P_aux);
                    }
                    // Groups from the right view are built again the same way: the group is
                    // inserted, and then its member clones are removed from DoubleView.
                    DoubleView.Insert(new C_Preform(DoubleView.myRoot, sub));
                    foreach (C_Preform Preorma_aux in sub)
                    {
                        DoubleView.Remove(Preorma_aux);
                    }
                }
            }
        }
    }
}
