/*
 * Represents one clamp as three clamp parts grouped under its own scene node, which is a child of
 * the master root given to the constructor. Position holds the clamp coordinate without the
 * OffsetClamps setting, while Move, MoveAbs and Clone place the parts at Position plus that
 * offset. Move takes the plain coordinate and MoveAbs takes the already offset one. Clone builds a
 * new clamp over this one's part models, and GetNode builds a separate node tree outside the live
 * scene.
 */
using System.Windows;

using cadex;

namespace MyCAM.Draw.Clamp
{
    public class C_Clamp : C_Draw
    {
        // Private properties
        private bool _visibility = true;
        /// <summary>
        /// Set only by Clone; the Number property exposes it as a double.
        /// </summary>
        private int _number = 0;

        // Constructor
        public C_Clamp() { }

        /// <summary>
        /// Visibility, Ghost and Delete use the node made here; the parameterless constructor
        /// leaves it unset.
        /// </summary>
        public C_Clamp(ModelPrs_SceneNode aRoot)
        {
            myMasterRoot = aRoot;
            myRoot = new ModelPrs_SceneNode();
            myMasterRoot.AddChildNode(myRoot);
        }

        // Public properties
        public C_ClampPart ClampPart_1 { get; set; }
        public C_ClampPart ClampPart_2 { get; set; }
        public C_ClampPart ClampPart_3 { get; set; }

        public double Number
        {
            get { return _number; }
        }

        public double Position { get; set; }

        public bool WillCollisioned { get; set; }

        public double Width
        {
            get
            {
                // Returns the widest part, with ties settled in order: part 1 wins when it is not
                // smaller than both others, and part 2 wins only when it is strictly wider than
                // both. So widths 10, 20, 20 fall through to part 3, which returns 20.
                if (this.ClampPart_1.Width >= this.ClampPart_2.Width & this.ClampPart_1.Width >= this.ClampPart_3.Width)
                {
                    return this.ClampPart_1.Width;
                }
                else if (this.ClampPart_2.Width > this.ClampPart_1.Width & this.ClampPart_2.Width > this.ClampPart_3.Width)
                {
                    return this.ClampPart_2.Width;
                }
                else
                {
                    return this.ClampPart_3.Width;
                }
            }
        }

        public bool Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                if (_visibility)
                {
                    myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_ATT_Visible);
                }
                else
                {
                    myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_ATT_Hide);
                }
            }
        }

        public bool Ghost
        {
            get { return myRoot.VisibilityMode() == ModelPrs_VisibilityMode.ModelPrs_ATT_TransparentlyVisible; }
            // Ignored while the clamp is hidden, so a hidden clamp cannot be made transparent.
            // False, and also setting Visibility to true, return the node to plain visibility.
            set
            {
                if (this.Visibility)
                {
                    if (value)
                    {
                        myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_ATT_TransparentlyVisible);
                    }
                    else
                    {
                        myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.ModelPrs_ATT_Visible);
                    }
                }
            }
        }

        // Public functions
        public void Move(double X)
        {
            this.Position = X;
            // Example: with an offset of 5, Move(100) stores Position 100 and places the parts at
            // 105.
            X = X + Settings.C_ClampSettings.Current.OffsetClamps;

            this.ClampPart_1.Move(X);
            this.ClampPart_2.Move(X);
            this.ClampPart_3.Move(X);
        }

        public void MoveAbs(double X)
        {
            // The reverse of Move: with an offset of 5, MoveAbs(105) stores Position 100 and the
            // parts go to 105 as given.
            this.Position = X - Settings.C_ClampSettings.Current.OffsetClamps;

            this.ClampPart_1.Move(X);
            this.ClampPart_2.Move(X);
            this.ClampPart_3.Move(X);
        }

        public C_Clamp Clone(ModelPrs_SceneNode Root, double X, int number, double profilewidth)
        {
            C_Clamp theClamp = new C_Clamp(Root);
            theClamp._number = number;

            theClamp.Position = X;
            // The parts reuse this clamp's models but get new nodes under the copy's root, at X
            // plus the offset.
            theClamp.ClampPart_1 = this.ClampPart_1.Clone(theClamp.myRoot, X + Settings.C_ClampSettings.Current.OffsetClamps);
            theClamp.ClampPart_2 = this.ClampPart_2.Clone(theClamp.myRoot, X + Settings.C_ClampSettings.Current.OffsetClamps);
            theClamp.ClampPart_3 = this.ClampPart_3.Clone(theClamp.myRoot, X + Settings.C_ClampSettings.Current.OffsetClamps);
            theClamp.Visibility = Settings.C_AppSettings.Current.ViewClamps;

            return theClamp;
        }

        public void Delete()
        {
            myMasterRoot.RemoveChildNode(myRoot);
        }

        /// <summary>
        /// Builds a detached node that is not added to any root. Each part is placed at an X equal
        /// to the profile length and keeps its own Y.
        /// </summary>
        public ModelPrs_SceneNode GetNode(C_Profile Profile)
        {
            ModelPrs_SceneNode theNodeClamp = new ModelPrs_SceneNode();
            theNodeClamp.AddChildNode(this.ClampPart_1.GetNode(Profile.Length));
            theNodeClamp.AddChildNode(this.ClampPart_2.GetNode(Profile.Length));
            theNodeClamp.AddChildNode(this.ClampPart_3.GetNode(Profile.Length));

            return theNodeClamp;
        }
    }
}
