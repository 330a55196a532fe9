/*
 * Holds one undo/redo entry that stores part of the model's state and writes it back into the
 * view. Each constructor sets myType and fills only the fields its kind needs. Set dispatches on
 * myType to the matching restore method, and each of these ends with View.Update(true). Preform,
 * movement, profile and clamp entries write their stored values the same way in either direction.
 * A removal entry reinserts its preforms when going back and removes them when going forward.
 */
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.Optimizers.Anchors;
using MyCAM.Tools;
using MyCAM.View;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.Optimizers.Clipboard;

public class C_ClipboardObj
{
    #region Preform
    private enum TypeOfObj { Preform, Movement, Profile, Clamp, Remove }
    private TypeOfObj myType;

    /// <summary>
    /// C_Clipboard.Back passes isback true and Forward passes false. Only the Remove case uses the
    /// flag.
    /// </summary>
    public void Set(C_View view, bool isback)
    {
        switch (myType)
        {
            case TypeOfObj.Preform:
                SetPreform(view);
                break;
            case TypeOfObj.Movement:
                SetMovement(view, isback);
                break;
            case TypeOfObj.Profile:
                SetProfile(view);
                break;
            case TypeOfObj.Clamp:
                SetClamps(view);
                break;
            case TypeOfObj.Remove:
                SetRemoved(view, isback);
                break;
        }
    }

    /// <summary>
    /// The parameters are copied as new name/value pairs, so later edits to Before do not change
    /// this entry. The anchor is a class, so only its reference is kept.
    /// </summary>
    public C_ClipboardObj(C_Preform Current, C_Preform Before)
    {
        myType = TypeOfObj.Preform;

        Preform = Current;
        CurrentTool = Before.myTool;
        Anchor = Before.myAnchor;
        IsClockWise = Before.IsClockWise;
        StopBefore = Before.StopBefore;
        StopAfter = Before.StopAfter;

        Parameters = [];

        foreach (Parameter param in Before.ListOfParameters)
        {
            Parameters.Add(new(param.Name, param.Value, "-"));
        }
    }

    private C_Preform Preform { get; set; }
    private List<Parameter> Parameters { get; set; }
    private C_CustomTool CurrentTool { get; set; }
    private C_Anchor Anchor { get; set; }
    private bool IsClockWise { get; set; }
    private bool StopBefore { get; set; }
    private bool StopAfter { get; set; }

    private void SetPreform(C_View View)
    {
        // First throws if the preform no longer has a parameter of that name.
        foreach (Parameter P in Parameters)
            Preform.ListOfParameters.First(x => x.Name == P.Name).Value = P.Value;

        Preform.myTool = CurrentTool;
        Preform.myAnchor = Anchor;
        Preform.IsClockWise = IsClockWise;
        Preform.StopBefore = StopBefore;
        Preform.StopAfter = StopAfter;

        // Refresh runs after every value is written, so it sees the whole restored state.
        Preform.Refresh();
        View.Update(true);
    }
    #endregion

    #region Movement
    /// <summary>
    /// The current list is copied, which fixes its order and count. Item i is paired with
    /// beforelist item i, and beforelist itself is kept by reference.
    /// </summary>
    public C_ClipboardObj(List<C_Preform> list, List<C_Preform> beforelist)
    {
        myType = TypeOfObj.Movement;

        ListOfPreforms = [];
        ListOfPreforms.AddRange(list);
        BeforeList = beforelist;
    }

    private List<C_Preform> ListOfPreforms { get; set; }
    private List<C_Preform> BeforeList { get; set; }

    private void SetMovement(C_View View, bool isback)
    {
        // The loop runs over ListOfPreforms.Count but indexes BeforeList, so BeforeList needs at
        // least as many entries.
        for (int i = 0; i < ListOfPreforms.Count; i++)
        {
            double X = BeforeList[i].GetParameter("X");
            double Y = BeforeList[i].GetParameter("Y");
            double Z = BeforeList[i].GetParameter("Z");

            ListOfPreforms[i].Move(X, Y, Z);
        }

        View.Update(true);
    }
    #endregion

    #region Profile
    /// <summary>
    /// This constructor is for imported profiles, and Width, Height and Thickness stay 0.
    /// </summary>
    public C_ClipboardObj(C_Profile Current, bool ismirror, double angle, double length)
    {
        myType = TypeOfObj.Profile;

        Profile = Current;
        IsMirror = ismirror;
        Angle = angle;
        Length = length;
    }

    /// <summary>
    /// This constructor is for drawn profiles, and IsMirror stays false.
    /// </summary>
    public C_ClipboardObj(C_Profile Current, double width, double height, double thickness, double angle, double length)
    {
        myType = TypeOfObj.Profile;

        Profile = Current;
        Width = width;
        Height = height;
        Thickness = thickness;
        Angle = angle;
        Length = length;
    }

    private C_Profile Profile { get; set; }

    private bool IsMirror { get; set; }
    private double Angle { get; set; }
    private double Length { get; set; }
    private double Width { get; set; }
    private double Height { get; set; }
    private double Thickness { get; set; }

    private void SetProfile(C_View View)
    {
        // IsImported decides which stored fields apply. An imported profile is extruded first and
        // then rotated.
        if (Profile.IsImported)
        {
            Profile.Extrude(Length, IsMirror);
            Profile.Rotate(Angle);
        }
        else
            Profile.Draw(Width, Height, Length, Thickness, Angle);

        View.Update(true);
    }
    #endregion

    #region Clamps
    public C_ClipboardObj(List<double> clamppositions)
    {
        myType = TypeOfObj.Clamp;

        ClampPositions = [];
        ClampPositions.AddRange(clamppositions);
    }

    private List<double> ClampPositions { get; set; }

    /// <summary>
    /// Clamps are matched to positions by order, and a shorter ClampPositions list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private void SetClamps(C_View View)
    {
        int index = 0;
        foreach (C_Clamp C in View.myMillingData.ListOfClamps)
        {
            C.Move(ClampPositions[index]);
            index++;
        }

        View.Update(true);
    }
    #endregion

    #region Remove
    /// <summary>
    /// The list is kept by reference, so the same preforms are reinserted or removed each time.
    /// </summary>
    public C_ClipboardObj(List<C_Preform> preforms)
    {
        myType = TypeOfObj.Remove;
        RemovedPreforms = preforms;
    }

    private List<C_Preform> RemovedPreforms { get; set; }

    private void SetRemoved(C_View View, bool isback)
    {
        // Each reinserted preform is refreshed after it is inserted.
        if (isback)
        {
            foreach (C_Preform preform in RemovedPreforms)
            {
                View.myMillingData.Insert(preform);
                preform.Refresh();
            }
        }
        else
        {
            foreach (C_Preform preform in RemovedPreforms)
            {
                View.Remove(preform);
            }
        }

        View.Update(true);
    }
    #endregion
}
