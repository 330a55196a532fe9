/*
 * Draws one cut as a trapezoid polygon and handles mouse input on it. The polygon's width scales
 * with the cut length, and its bottom corners slant for 45-degree ends. Refresh sizes and labels
 * the control, then calls Draw for the geometry and Paint for the colours. The control has two
 * modes. The parameterless constructor makes an editing control, where clicking an end zone
 * toggles that end's angle. The C_Cut constructor makes a list control, where a click selects the
 * cut through C_ListOfCuts and a double-click opens W_EditCut.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MyCAM.CuttingAndMilling
{
    public partial class UC_Cut : UserControl
    {
        /// <summary>
        /// Picks the mode. Only the parameterless constructor sets it to true, and Refresh and
        /// every mouse handler branch on it.
        /// </summary>
        private bool IsEditing { get; set; } = false;

        /// <summary>
        /// Converts cut length to control width: a 2000 mm cut gives 2000 * 0.15 = 300 px.
        /// </summary>
        private double MillimetersToPixels
        {
            get
            {
                return 0.15;
            }
        }

        /// <summary>
        /// Editing-mode constructor. It assigns no cut, so myCut must be set before Refresh or any
        /// mouse handler runs.
        /// </summary>
        public UC_Cut()
        {
            InitializeComponent();

            IsEditing = true;

            L_Length.FontSize = 18;
        }

        /// <summary>
        /// List-mode constructor. IsEditing stays false, so Refresh sizes the control from the
        /// cut's length.
        /// </summary>
        public UC_Cut(C_Cut Cut)
        {
            InitializeComponent();

            myCut = Cut;
        }

        public C_Cut myCut{ get; set; }

        /// <summary>
        /// Rebuilds the four points from Width and the end angles. The top edge sits at y 3 and the
        /// bottom edge at y 50, each corner 3 px inside the sides. An end at exactly 45 moves its
        /// bottom corner 15 px inward, and any other angle leaves it square. A positive offset
        /// pushes every corner outward by that amount. Example: Width 300, left 45, right 90 and
        /// offset 0 give (3,3), (18,50), (297,50), (297,3).
        /// </summary>
        private void Draw(double offset = 0)
        {
            double AngLeft = 0;
            double AngRight = 0;

            if (myCut.LeftAng == 45)
            {
                AngLeft = 15;
            }

            if (myCut.RightAng == 45)
            {
                AngRight = 15;
            }

            myPolygon.Points.Clear();
            myPolygon.Points.Add(new Point(3 - offset, 3 - offset));
            myPolygon.Points.Add(new Point(3 + AngLeft - offset, 50 + offset)); 
            myPolygon.Points.Add(new Point(Width - 3 - AngRight + offset, 50 + offset));
            myPolygon.Points.Add(new Point(Width - 3 + offset, 3 - offset));
        }

        private void Paint()
        {
            //Color Colors (Grey-White)
            Color StrokeColor1 = Color.FromRgb(100, 100, 100);
            Color RackColor1 = Color.FromRgb(200, 200, 200);

            Color StrokeColor2 = Color.FromRgb(100, 100, 100);
            Color RackColor2 = Color.FromRgb(200, 200, 200);

            // A remnant darkens both fill and stroke and takes precedence over selection. A
            // selected non-remnant darkens only the stroke.
            if (myCut.IsRemnant)
            {
                StrokeColor1 = Color.FromRgb(50, 50, 50);
                RackColor1 = Color.FromRgb(150, 150, 150);

                StrokeColor2 = Color.FromRgb(50, 50, 50);
                RackColor2 = Color.FromRgb(150, 150, 150);
            }
            else if (C_ListOfCuts.IsSelected(myCut))
            {
                StrokeColor2 = Color.FromRgb(50, 50, 50);
                RackColor2 = Color.FromRgb(150, 150, 150);
            }

            //Rack
            System.Windows.Media.LinearGradientBrush myBrush = new System.Windows.Media.LinearGradientBrush();

            // Both brushes run top to bottom, so the darker colour sits at the top edge and the
            // lighter one at the bottom.
            myBrush.StartPoint = new System.Windows.Point(0.5, 0);
            myBrush.EndPoint = new System.Windows.Point(0.5, 1);

            myBrush.GradientStops.Add(new GradientStop { Color = StrokeColor1, Offset = 0.10 });
            myBrush.GradientStops.Add(new GradientStop { Color = RackColor1, Offset = 0.90 });

            myPolygon.Fill = myBrush;

            //Stroke
            myBrush = new System.Windows.Media.LinearGradientBrush();

            myBrush.StartPoint = new System.Windows.Point(0.5, 0);
            myBrush.EndPoint = new System.Windows.Point(0.5, 1);

            myBrush.GradientStops.Add(new GradientStop { Color = StrokeColor2, Offset = 0.15 });
            myBrush.GradientStops.Add(new GradientStop { Color = RackColor2, Offset = 0.85 });

            myPolygon.Stroke = myBrush;
        }

        /// <summary>
        /// Width must be set before Draw, because Draw reads it to place the right-hand corners. In
        /// list mode, margin is the left offset inside the parent. MouseLeftButtonDown calls this
        /// with no argument only in editing mode, where margin is not applied.
        /// </summary>
        public void Refresh(double margin = -1)
        {
            if (!IsEditing)
            {
                HorizontalAlignment = HorizontalAlignment.Left;
                VerticalAlignment = VerticalAlignment.Center;

                Margin = new Thickness(margin, 0, 0, 0);

                if (myCut.IsDone)
                {
                    ImgDone.Visibility = Visibility.Visible;
                }
                else
                {
                    ImgDone.Visibility = Visibility.Hidden;
                }

                Width = myCut.Length * MillimetersToPixels;

                // Remnants ignore clicks, so they show an arrow instead of a hand.
                if (myCut.IsRemnant)
                {
                    myPolygon.Cursor = Cursors.Arrow;
                    L_Length.Cursor = Cursors.Arrow;
                }
                else
                {
                    myPolygon.Cursor = Cursors.Hand;
                    L_Length.Cursor = Cursors.Hand;
                }
            }
            else
            {
                L_Length.Cursor = Cursors.Arrow;
                ImgDone.Visibility = Visibility.Hidden;
            }

            L_Length.Content = myCut.Length.ToString();
            L_Typography.Content = myCut.Typography;

            Draw();
            Paint();
        }

        private void MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover enlarges the polygon by 3 px on every side and bolds the length label;
            // MouseLeave undoes both. Remnants and editing mode get no hover effect.
            if (!IsEditing & !myCut.IsRemnant)
            {
                Draw(3);

                L_Length.FontSize = 16;
                L_Length.FontWeight = FontWeights.Bold;
            }
        }

        private void MouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsEditing & !myCut.IsRemnant)
            {
                Draw();

                L_Length.FontSize = 14;
                L_Length.FontWeight = FontWeights.SemiBold;
            }
        }

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!myCut.IsRemnant)
            {
                if (!IsEditing)
                {
                    // Selection goes through the shared list, so Paint's IsSelected check and
                    // other views see it. A double-click selects first, then opens the modal
                    // editor.
                    C_ListOfCuts.ChangeSelection(myCut);

                    if (e.ClickCount > 1)
                    {
                        W_EditCut WI = new W_EditCut(myCut);
                        WI.ShowDialog();
                    }
                }
                else
                {
                    Point PointerPosition = Mouse.GetPosition(this);

                    // In editing mode, only clicks in the top band 0 < y < 50 count. Within it, 0
                    // < x < 50 toggles the left end and 250 < x < 300 the right end, with the
                    // bounds excluded. Any angle other than 90 is set to 90.
                    if (PointerPosition.Y > 0 & PointerPosition.Y < 50)
                    {
                        if (PointerPosition.X > 0 & PointerPosition.X < 50)
                        {
                            if (myCut.LeftAng == 90)
                            {
                                myCut.LeftAng = 45;
                            }
                            else
                            {
                                myCut.LeftAng = 90;
                            }
                        }

                        if (PointerPosition.X > 250 & PointerPosition.X < 300)
                        {
                            if (myCut.RightAng == 90)
                            {
                                myCut.RightAng = 45;
                            }
                            else
                            {
                                myCut.RightAng = 90;
                            }
                        }

                        // Redraws after any click in the band, even outside both zones, so a
                        // changed angle shows as a slanted or square corner.
                        Refresh();
                    }
                }
            }
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            // Uses the same zones as MouseLeftButtonDown, so the hand cursor marks exactly where a
            // click toggles an angle.
            if (IsEditing)
            {
                Point PointerPosition = Mouse.GetPosition(this);

                myPolygon.Cursor = Cursors.Arrow;

                if (PointerPosition.Y > 0 & PointerPosition.Y < 50)
                {
                    if (PointerPosition.X > 0 & PointerPosition.X < 50)
                    {
                        myPolygon.Cursor = Cursors.Hand;
                    }

                    if (PointerPosition.X > 250 & PointerPosition.X < 300)
                    {
                        myPolygon.Cursor = Cursors.Hand;
                    }
                }
            }
        }
    }
}
