/*
 * Loads spindle and clamp template models from IGES files at startup, keeps them in static fields,
 * and hands out clones of them for scenes. It also resolves the program's folder paths, forwards
 * calls to shared helpers, builds image tooltips, shows translated message boxes, switches styles
 * and defines a named parameter value. Initialize must finish before CreateSpindle or CreateClamp,
 * since both clone templates that the loaders fill. Load failures are not thrown: each loader
 * reports the failing file through C_States.Add and returns false. Images are looked up by
 * TypeOfImage member name, and C_States maps each TypeState to a text and a dialog kind.
 */
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Spindle;
using ElvoVan.Common.Core;
using ElvoVan.Common.UI;
using ElvoVan.Translations;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MyCAM.Classes
{
    /// <summary>
    /// Holds all state statically; the two template fields are shared by every caller of the Create
    /// methods.
    /// </summary>
    public class C_Program
    {
        /// <summary>
        /// Template spindle filled by InitSpindle; null until then, and left partly filled if a
        /// later file fails to read.
        /// </summary>
        private static C_Spindle? motherspindle;
        /// <summary>
        /// Template clamp filled by InitClamp; null until then, and left partly filled if a later
        /// file fails to read.
        /// </summary>
        private static C_Clamp? motherclamp;
        /// <summary>
        /// Nothing in this file reads or writes the flag; the class only stores it.
        /// </summary>
        public static bool LicenseActivated { get; set; }
        public static async Task<bool> Initialize()
        {
            // Passes a property string to Lcad before Lcad.Initialize, so it is in place when the
            // library starts.
            Lcad.PropPutStr(0, 1, "<LITECAD_REGISTRATION_CODE>");
            Lcad.Initialize();
            // Clamp files load first, and the spindle load starts only after that finishes. The
            // method returns true even when either loader returned false, because failures are
            // reported only through a message box.
            await InitClamp();
            await InitSpindle();
            return true;
        }
        /// <summary>
        /// The three spindle parts are read from fixed file names inside PathSystem.
        /// </summary>
        private static string PathSpindle_1
        {
            get { return Path.Combine(PathSystem, "Spindle_1.igs"); }
        }
        private static string PathSpindle_2
        {
            get { return Path.Combine(PathSystem, "Spindle_2.igs"); }
        }
        private static string PathSpindle_3
        {
            get { return Path.Combine(PathSystem, "Spindle_3.igs"); }
        }
        private static async Task<bool> InitSpindle()
        {
            // Created unstarted so the whole read runs as one task; without the Start call below,
            // the await would never complete.
            Task<bool> task = new(() =>
            {
                // The file being read, which an error message names.
                string Reading = PathSpindle_1;
                // An exception from any of the three reads lands in the catch and skips the parts
                // still unread.
                try
                {
                    motherspindle = new();
                    // One IGES reader serves all three files.
                    cadex.ModelData_ModelReader rd = new();
                    rd.SetReaderParameters(new cadex.IGES_ReaderParameters());
                    cadex.ModelData_Model Es = new();
                    rd.Read(new cadex.Base_UTF16String(PathSpindle_1), Es);
                    motherspindle.SpindlePart_1 = new C_SpindlePart(Es);
                    // A fresh model for each file, so every part is built from its own model data.
                    Es = new();
                    Reading = PathSpindle_2;
                    rd.Read(new cadex.Base_UTF16String(PathSpindle_2), Es);
                    motherspindle.SpindlePart_2 = new C_SpindlePart(Es);
                    Es = new();
                    Reading = PathSpindle_3;
                    rd.Read(new cadex.Base_UTF16String(PathSpindle_3), Es);
                    motherspindle.SpindlePart_3 = new C_SpindlePart(Es);
                    // Reached only when all three parts were built.
                    return true;
                }
                catch (Exception ex)
                {
                    // The error message names the file that failed.
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(Reading, ex.Message));
                    return false;
                }
            });
            task.Start();
            await task;
            // The task has already completed here, so Result does not block.
            return task.Result;
        }
        public static C_Spindle CreateSpindle(cadex.ModelPrs_SceneNode Root)
        {
            // Needs InitSpindle to have finished; before that the template is null and this call
            // throws NullReferenceException.
            return motherspindle!.Clone(Root);
        }
        /// <summary>
        /// The three clamp parts are read from fixed file names inside PathSystem.
        /// </summary>
        private static string PathClamp_1
        {
            get { return Path.Combine(PathSystem, "Clamp_1.igs"); }
        }
        private static string PathClamp_2
        {
            get { return Path.Combine(PathSystem, "Clamp_2.igs"); }
        }
        private static string PathClamp_3
        {
            get { return Path.Combine(PathSystem, "Clamp_3.igs"); }
        }
        private static async Task<bool> InitClamp()
        {
            // Same pattern as InitSpindle: an unstarted task that Start runs, with Reading
            // tracking the current file.
            Task<bool> task = new(() =>
            {
                // The file being read, which an error message names.
                string Reading = PathClamp_1;
                // An exception from any of the three reads lands in the catch and skips the parts
                // still unread.
                try
                {
                    motherclamp = new();
                    cadex.ModelData_ModelReader rd = new();
                    rd.SetReaderParameters(new cadex.IGES_ReaderParameters());
                    cadex.ModelData_Model Es = new();
                    rd.Read(new cadex.Base_UTF16String(PathClamp_1), Es);
                    motherclamp.ClampPart_1 = new C_ClampPart(Es);
                    // A fresh model for each file, so every clamp part is built from its own model
                    // data.
                    Es = new();
                    Reading = PathClamp_2;
                    rd.Read(new cadex.Base_UTF16String(PathClamp_2), Es);
                    motherclamp.ClampPart_2 = new C_ClampPart(Es);
                    Es = new();
                    Reading = PathClamp_3;
                    rd.Read(new cadex.Base_UTF16String(PathClamp_3), Es);
                    motherclamp.ClampPart_3 = new C_ClampPart(Es);
                    return true;
                }
                catch (Exception ex)
                {
                    // The error message names the clamp file that failed.
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(Reading, ex.Message));
                    return false;
                }
            });
            task.Start();
            await task;
            // The task has already completed here, so Result does not block.
            return task.Result;
        }
        public static C_Clamp CreateClamp(cadex.ModelPrs_SceneNode Root, double X, int Number, double ProfileWidth)
        {
            // Same precondition as CreateSpindle, with InitClamp; X, Number and ProfileWidth go
            // unchanged to the template's Clone.
            return motherclamp!.Clone(Root, X, Number, ProfileWidth);
        }
        public static string PathProgramData
        {
            // Root of the machine-wide data folder under CommonApplicationData. License, System,
            // Processor and the other folders below build on it, so changing it moves them all.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElvoVan", "MyCAM - 3d"); }
        }
        public static string PathCadEx
        {
            // Taken from the process working directory, not the data folder, so it changes
            // whenever the working directory does.
            get { return Path.Combine(Directory.GetCurrentDirectory(), "CadEx"); }
        }
        public static string PathLicense
        {
            get { return Path.Combine(PathProgramData, "License"); }
        }
        public static string PathSystem
        {
            get { return Path.Combine(PathProgramData, "System"); }
        }
        public static string PathProcessor
        {
            get { return Path.Combine(PathProgramData, "Processor"); }
        }
        public static string PathSettings
        {
            get { return Path.Combine(PathProgramData, "Settings"); }
        }
        public static string PathProjects
        {
            get { return Path.Combine(PathProgramData, "Projects"); }
        }
        public static string PathProfiles
        {
            get { return Path.Combine(PathProgramData, "Profiles"); }
        }
        public static string PathPreforms
        {
            get { return Path.Combine(PathProgramData, "Preforms"); }
        }
        public static string PathGCodes
        {
            get { return Path.Combine(PathProgramData, "GCodes"); }
        }
        public static string PathLanguages
        {
            // Also based on the working directory, like PathCadEx.
            get { return Path.Combine(Directory.GetCurrentDirectory(), "Languages"); }
        }
        public static string PathMacros
        {
            get { return Path.Combine(PathProgramData, "Macros"); }
        }
        public static string PathImport
        {
            get { return Path.Combine(PathProgramData, "Import"); }
        }
        public static void OpenFile(string filename)
        {
            // Forwards the same argument to the shared Core Functions helper.
            ElvoVan.Common.Core.Functions.OpenFile(filename);
        }
        public static bool IsFileLocked(string filePath)
        {
            return ElvoVan.Common.Core.Functions.IsFileLocked(filePath);
        }
        public static void Refresh()
        {
            // Passes a fixed culture name, es-AR, and "." to the shared Refresh.
            ElvoVan.Common.Core.Functions.Refresh("es-AR", ".");
        }
        /// <summary>
        /// Defaults of 1 integer place and 2 decimal places are forwarded unchanged.
        /// </summary>
        public static string FormatNumber(double Value, int IntegerPlace = 1, int DecimalPlace = 2)
        {
            return ElvoVan.Common.Core.Functions.FormatNumber(Value, IntegerPlace, DecimalPlace);
        }
        public static System.Windows.Media.ImageSource GetImageSource(string path)
        {
            return ElvoVan.Common.UI.Functions.GetImageSource(path);
        }
        public static void OpenWindow(Window window, Window owner)
        {
            ElvoVan.Common.UI.Functions.OpenWindow(window, owner);
        }
        /// <summary>
        /// Each member's name is also the file name of its picture. GetImage turns Hole into
        /// Resources/Hole.png, so renaming or adding a member needs a matching PNG.
        /// </summary>
        public enum TypeOfImage
        {
            Figure,
            Cilinder,
            Cuboide,
            Clicking,
            Matrix,
            Measure,
            File,
            Circle,
            Rectangle,
            KeySlot,
            Slot,
            Hole,
            SideMilling,
            Anchors,
            HCircle,
            HRectangle,
            HKeySlot,
            HSlot,
            HHole,
            HSideMilling,
            Angle,
            Depth,
            Steps,
            X,
            Y,
            Z,
            AlingX,
            AlingY,
            AlingZ,
            HorizontalMirror,
            VerticalMirror,
        }
        /// <summary>
        /// Header "-" is the marker for no header line; the picture is drawn 250 units high below
        /// any header.
        /// </summary>
        public static StackPanel DoToolTip(TypeOfImage Type = TypeOfImage.Measure, string Header = "-")
        {
            StackPanel ToolTipPanel = new();
            ToolTipPanel.Orientation = Orientation.Vertical;

            if (Header != "-")
            {
                TextBlock Header_Text = new();
                Header_Text.Text = Header;
                ToolTipPanel.Children.Add(Header_Text);
            }

            // GetImage returns null on failure after already showing a warning, so the panel may
            // hold only the header, or nothing.
            Image Image = GetImage(Type, 250);
            if (Image != null)
            {
                ToolTipPanel.Children.Add(Image);
            }
            return ToolTipPanel;
        }
        /// <summary>
        /// Lays a 24-high picture and a " - Header" text side by side in a panel of the same
        /// height. For example, Header "Depth" gives the text " - Depth".
        /// </summary>
        public static StackPanel TextWithImage(string Header, TypeOfImage Type = TypeOfImage.Measure)
        {
            StackPanel Textimage = new();
            Textimage.Orientation = Orientation.Horizontal;
            Textimage.Height = 24;

            Image Image = GetImage(Type);
            if (Image != null)
            {
                Textimage.Children.Add(Image);
            }

            TextBlock Text = new();
            Text.Text = " - " + Header;
            Textimage.Children.Add(Text);

            return Textimage;
        }
        public static Image GetImage(TypeOfImage Type, double Height = 24)
        {
            try
            {
                Image Image = new();
                // The pack URI is relative to the application's site of origin, so the Resources
                // folder must sit beside the program.
                Image.Source = GetImageSource("pack://siteoforigin:,,,/Resources/" + Type.ToString() + ".png");
                Image.Height = Height;
                return Image;
            }
            catch
            {
                C_States.Add(C_States.TypeState.ImageNotFound, Type.ToString() + ".png");
                return null;
            }
        }
    }
    /// <summary>
    /// Turns a TypeState into one translated message box and returns the user's choice.
    /// </summary>
    public class C_States
    {
        /// <summary>
        /// Works in two steps: the first switch picks the text and message kind for Type, and the
        /// second picks the title, buttons and icon for that kind. Only Question kinds show Yes and
        /// No, so only they can return Yes or No; the rest show a single OK button.
        /// </summary>
        public static MessageBoxResult Add(TypeState Type, string Comment = "")
        {
            string Title = "";
            string Text = "";
            MessageBoxButton MessageBoxButton = MessageBoxButton.OK;
            MessageBoxImage MessageBoxImage = MessageBoxImage.None;
            // These defaults hold for a TypeState without a case: empty text, Information kind.
            TypeMessage TypeMessage = TypeMessage.Information;
            switch (Type)
            {
                case TypeState.Delete:
                    // The English sentence is the key passed to GetTranslation, so editing it
                    // changes what is looked up.
                    Text = Languages.GetTranslation("Are you sure to delete it?");
                    TypeMessage = TypeMessage.Question;
                    break;
                case TypeState.DeleteAll:
                    Text = Languages.GetTranslation("Are you sure to delete all the machinings?");
                    TypeMessage = TypeMessage.Question;
                    break;
                case TypeState.CheckCollitions:
                    Text = Languages.GetTranslation("Do you want to check collisions?");
                    TypeMessage = TypeMessage.Question;
                    break;
                case TypeState.RemplaceName:
                    Text = Languages.GetTranslation("The name already exist, do you want to replace it?");
                    TypeMessage = TypeMessage.Question;
                    break;
                case TypeState.NothingSelected:
                    Text = Languages.GetTranslation("There is nothing selected");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NoGroupSelected:
                    Text = Languages.GetTranslation("There is no group selected");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NoToolSelected:
                    Text = Languages.GetTranslation("There is no tool selected");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.ManySelectedPreforms:
                    Text = Languages.GetTranslation("There are many preforms selected");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NothingCopied:
                    Text = Languages.GetTranslation("There is nothing copied");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NoProfile:
                    Text = Languages.GetTranslation("There is no profile, open or draw one");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NoProfileNoAnchor:
                    Text = Languages.GetTranslation("If there isn't a profile, the anchor can't be made");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NoProfileFile:
                    Text = Languages.GetTranslation("Profile file not found");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NoPreformFile:
                    Text = Languages.GetTranslation("Preform file not found");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NameAlreadyExist:
                    Text = Languages.GetTranslation("The name already exist");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.SuccessfulSave:
                    Text = Languages.GetTranslation("Saved successful");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.SuccessfulSend:
                    Text = Languages.GetTranslation("Sended successful");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.MissingParameters:
                    Text = Languages.GetTranslation("Missing parameters");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.FailedToActivateLicense:
                    Text = Languages.GetTranslation("Failed to activate license");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.NeedToActivateLicense:
                    Text = Languages.GetTranslation("Need to activate license");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.SuccessfulBackup:
                    Text = Languages.GetTranslation("Successful backup");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.SuccessfulRestore:
                    Text = Languages.GetTranslation("Successful restore");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.ChangeDetected:
                    Text = Languages.GetTranslation("Change detected");
                    TypeMessage = TypeMessage.Information;
                    break;
                case TypeState.ImageNotFound:
                    Text = Languages.GetTranslation("Image not found");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.FileNotFound:
                    Text = Languages.GetTranslation("File not found");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ParametersWasWrong:
                    Text = Languages.GetTranslation("Parameters was wrong");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.SomethingWentWrong:
                    Text = Languages.GetTranslation("Something went wrong");
                    TypeMessage = TypeMessage.Warning;
                    break;
                // The model loaders use this case, and their Comment comes from FileError.
                case TypeState.ErrorOpening:
                    Text = Languages.GetTranslation("Error opening file");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ErrorSaving:
                    Text = Languages.GetTranslation("Error saving file");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ErrorSavingPreform:
                    Text = Languages.GetTranslation("Error saving preform");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ErrorRefresh:
                    Text = Languages.GetTranslation("Error refreshing drawing");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.LeftSideDoesntExist:
                    Text = Languages.GetTranslation("There is no project on the left side");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.RightSideDoesntExist:
                    Text = Languages.GetTranslation("There is no project on the right side");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ProfilesAreTooLong:
                    Text = Languages.GetTranslation("Profiles are too long");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.CollisionsDetected:
                    Text = Languages.GetTranslation("Warning, collisions detected");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ToolIsNotInLoader:
                    Text = Languages.GetTranslation("Tool is not in loader");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.ProjectNotFound:
                    Text = Languages.GetTranslation("The project was not found");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.MacroNotFound:
                    Text = Languages.GetTranslation("The macro was not found");
                    TypeMessage = TypeMessage.Warning;
                    break;
                case TypeState.PreformHasNoTool:
                    Text = Languages.GetTranslation("A preform has no tool");
                    TypeMessage = TypeMessage.Warning;
                    break;
            }
            switch (TypeMessage)
            {
                case TypeMessage.Information:
                    Title = Languages.GetTranslation("Information");
                    MessageBoxButton = MessageBoxButton.OK;
                    MessageBoxImage = MessageBoxImage.Information;
                    break;
                case TypeMessage.Question:
                    Title = Languages.GetTranslation("Question");
                    MessageBoxButton = MessageBoxButton.YesNo;
                    MessageBoxImage = MessageBoxImage.Question;
                    break;
                case TypeMessage.Warning:
                    // Warnings are titled with the translated word Fail, not Warning.
                    Title = Languages.GetTranslation("Fail");
                    MessageBoxButton = MessageBoxButton.OK;
                    MessageBoxImage = MessageBoxImage.Warning;
                    break;
            }
            // An empty Comment adds nothing; any other comment goes below the text, joined with
            // "\n\r".
            if (Comment != "")
            {
                Text = Text + "\n\r" + Comment;
            }
            return MessageBox.Show(Text, Title, MessageBoxButton, MessageBoxImage);
        }
        /// <summary>
        /// Every member has a case in Add; a member added without one shows empty text as
        /// Information.
        /// </summary>
        public enum TypeState
        {
            Delete,
            DeleteAll,
            CheckCollitions,
            RemplaceName,
            NothingSelected,
            NoGroupSelected,
            NoToolSelected,
            ManySelectedPreforms,
            NothingCopied,
            NoProfile,
            NoProfileNoAnchor,
            NoProfileFile,
            NoPreformFile,
            NameAlreadyExist,
            SuccessfulSave,
            SuccessfulSend,
            MissingParameters,
            FailedToActivateLicense,
            NeedToActivateLicense,
            SuccessfulBackup,
            SuccessfulRestore,
            ChangeDetected,
            ImageNotFound,
            FileNotFound,
            ParametersWasWrong,
            SomethingWentWrong,
            ErrorOpening,
            ErrorSaving,
            ErrorSavingPreform,
            ErrorRefresh,
            LeftSideDoesntExist,
            RightSideDoesntExist,
            ProfilesAreTooLong,
            CollisionsDetected,
            ToolIsNotInLoader,
            ProjectNotFound,
            MacroNotFound,
            PreformHasNoTool,
        }
        /// <summary>
        /// Private, so callers choose only a TypeState and the dialog kind follows from it.
        /// </summary>
        private enum TypeMessage
        {
            Information,
            Question,
            Warning
        }
        public static string Exception(string Message)
        {
            // Prefixes the message with the translated label Message and a colon.
            string Text = "";
            Text += Languages.GetTranslation("Message") + ": " + Message;
            return Text;
        }
        public static string FileError(string File, string Message)
        {
            // For example, File "Clamp_2.igs" and Message "bad header" give "File: Clamp_2.igs"
            // and "Message: bad header" on two lines, with the labels translated.
            string Text = "";
            Text += Languages.GetTranslation("File") + ": " + File + "\n\r";
            Text += Languages.GetTranslation("Message") + ": " + Message;
            return Text;
        }
    }
    /// <summary>
    /// Broadcasts a style change to the subscribers of a static event.
    /// </summary>
    public class C_Style
    {
        public static event ChangeStyleDelegate ChangeStyle;
        public static void SetStyle(Styles theStyle)
        {
            // Raises ChangeStyle directly, so at least one handler must be subscribed first; with
            // none, the event is null and the call throws NullReferenceException.
            ChangeStyle(theStyle);
        }
        public delegate void ChangeStyleDelegate(Styles theStyle);
        public enum Styles
        {
            Dark,
            Light
        }
        public static Styles GetStyle(string Value)
        {
            // Matches case-sensitively: only "Dark" gives Dark, and any other text, including
            // "dark", empty or null, gives Light.
            switch (Value)
            {
                case "Dark":
                    return Styles.Dark;
                case "Light":
                    return Styles.Light;
                default:
                    return Styles.Light;
            }
        }
    }
    /// <summary>
    /// A named number with a display name; only Name and Value reach JSON, since the other two
    /// properties carry JsonIgnore.
    /// </summary>
    public class Parameter
    {
        public Parameter(string name, double value, string displayname = "-")
        {
            Name = name;
            Value = value;
            // "-" means no display name was given, so the translation of Name is used. For
            // example, Parameter("Depth", 5) shows GetTranslation("Depth").
            if (displayname == "-")
            {
                DisplayName = Languages.GetTranslation(Name);
            }
            else
            {
                DisplayName = displayname;
            }
        }
        public string Name { get; set; }
        public double Value { get; set; }
        [System.Text.Json.Serialization.JsonIgnore]
        public string DisplayName { get; set; }
        /// <summary>
        /// The constructor never sets it, so it stays null until a caller assigns a panel.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public StackPanel ToolTip { get; set; }
    }
}
