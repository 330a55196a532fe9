/*
 * Hosts an editor control in a window, gives the toolbar buttons translated tooltips, and forwards
 * each toolbar click to one command on that control. The file name passed in is opened only after
 * the window has loaded. Saving either writes back to FileName in edit mode or asks for a DXF path
 * first. A successful save sets IsSaved, records the path and closes the window, so the caller
 * reads both after closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MyCAM.Classes;
using MyCAM.MyCAD;

using ElvoVan.Translations;

using Microsoft.Win32;
using System.ComponentModel;

namespace MyCAM.MyCAD
{
    /// <summary>
    /// Lógica de interacción para W_Edition.xaml
    /// </summary>
    public partial class W_Edition : Window
    {
        /// <summary>
        /// Stays false if the window closes without a successful save.
        /// </summary>
        public bool IsSaved { get; set; } = false;
        public string FileName { get; set; } = "";
        /// <summary>
        /// When true, Save writes straight back to FileName without showing a dialog.
        /// </summary>
        bool IsEdition { get; set; } = false;

        /// <summary>
        /// The UC_Edition property initializer has already created the control before this body
        /// runs, so it can be hosted at once; the file is opened later, in the Loaded handler.
        /// </summary>
        public W_Edition(string filename, bool isprofile, bool isedition)
        {
            InitializeComponent();
            Host.Child = UC_Edition;
            IsProfile = isprofile;
            FileName = filename;
            IsEdition = isedition;

            B_Save.ToolTip = Languages.GetTranslation("Save");
            B_CLine.ToolTip = Languages.GetTranslation("Construction line");
            B_Point.ToolTip = Languages.GetTranslation("Point");
            B_Line.ToolTip = Languages.GetTranslation("Line");
            B_Polyline.ToolTip = Languages.GetTranslation("Polyline");
            B_Arc.ToolTip = Languages.GetTranslation("Arc");
            B_Circle.ToolTip = Languages.GetTranslation("Circle");
            B_Rectangle.ToolTip = Languages.GetTranslation("Rectangle");
            B_Measure.ToolTip = Languages.GetTranslation("Measure");
            B_ChangeDir.ToolTip = Languages.GetTranslation("Change direction");
            B_Join.ToolTip = Languages.GetTranslation("Join");
            B_Explode.ToolTip = Languages.GetTranslation("Explotar");
            B_SelView.ToolTip = Languages.GetTranslation("Select view");
            B_ZoomExt.ToolTip = Languages.GetTranslation("Fit to screen");
            B_Tranform.ToolTip = Languages.GetTranslation("Transform to polyline");

            Loaded += W_Edition_Loaded;
        }

        void W_Edition_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty name means a blank drawing, so nothing is opened.
            if(FileName != "")
            {
                UC_Edition.Open(FileName);
            }
        }

        bool IsProfile { get; set; }

        /// <summary>
        /// Returns the chosen path, or an empty string on cancel or error, which Save_Click treats
        /// as "do not save".
        /// </summary>
        string SaveFileDialog()
        {
            SaveFileDialog aDialog = new SaveFileDialog()
            {
                CheckPathExists = true,
                Title = "MyCAM",
                Filter = "DXF Files (*.dxf)|*.dxf|All files (*.*)|*.*",
                FileName = "Archive.dxf",
                FilterIndex = 1,
            };

            // Only the file part of the current path is proposed; for example, profiles\P1.dxf
            // proposes P1.dxf.
            if (FileName != "")
            {
                aDialog.FileName = System.IO.Path.GetFileName(FileName);
            }

            if (IsProfile)
            {
                aDialog.InitialDirectory = C_Program.PathProfiles;
            }
            else
            {
                aDialog.InitialDirectory = C_Program.PathPreforms;
            }

            try
            {
                // ShowDialog returns a nullable bool; a cancel gives false and falls through to
                // the empty result.
                if (aDialog.ShowDialog().Value)
                {
                    return aDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                // An error is reported to C_States only when a file name was set.
                if (aDialog.FileName != string.Empty)
                {
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(ex.Message));
                }
            }
            return string.Empty;
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            UC_Edition.Close();
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only if UC_Edition.Save reports success; a failed save leaves it
            // open and IsSaved unchanged.
            if (IsEdition)
            {
                if (UC_Edition.Save(FileName))
                {
                    IsSaved = true;
                    Close();
                }
            }
            else
            {
                // FileName changes only after a successful save, so a cancel or a failure keeps
                // the old value.
                string aFileName = SaveFileDialog();

                if (aFileName != "")
                {
                    if (UC_Edition.Save(aFileName))
                    {
                        IsSaved = true;
                        FileName = aFileName;
                        Close();
                    }
                }
            }

        }

        /// <summary>
        /// Each toolbar handler from here to ZoomExtend_Click only calls the matching UC_Edition
        /// command.
        /// </summary>
        void ConstLine_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawConstLine();
        }

        void Point_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawPoint();
        }

        void Line_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawLine();
        }

        void Polyline_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawPolyline();
        }

        void Arc_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawArc();
        }

        void Circle_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawCircle();
        }

        void Rectangle_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.DrawRectangle();
        }

        void Measur_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.Measur();
        }

        void Reverse_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.Reverse();
        }

        void Join_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.Join();
        }

        void Explode_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.Explode();
        }

        void Transform_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.Tranform();
        }

        void ZoomRect_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.ZoomRect();
        }

        void ZoomExtend_Click(object sender, RoutedEventArgs e)
        {
            UC_Edition.ZoomExtend();
        }

        /// <summary>
        /// Host.Child is set once in the constructor, so replacing this control later would not
        /// change what the window shows.
        /// </summary>
        public UC_Edition UC_Edition { get; set; } = new UC_Edition();
    }
}
