using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.Optimizers.Anchors;
using MyCAM.Tools;
using MyCAM.View;
using System;
using System.Collections.Generic;

namespace MyCAM.Optimizers.Clipboard;

/// <summary>
/// Undo/redo history. Index counts back from the newest action, so 0 is the newest and Count - 1
/// the oldest.
/// </summary>
public class C_Clipboard(C_View view)
{
    #region Private Properties
    private int Index { get; set; } = 0;

    private List<C_ClipboardObj> Actions = [];
    private C_View myView { get; set; } = view;

    /// <summary>
    /// These flags stop the action at either end from being applied twice when Forward or Back is
    /// pressed again at the limit. ForwardDone: the newest action is applied; BackDone: the oldest
    /// action is undone.
    /// </summary>
    private bool ForwardDone = true;
    private bool BackDone = false;
    #endregion

    #region Public Methods
    public void Forward()
    {
        try
        {
            if (Actions.Count > 0)
            {
                // Back leaves Index on the next action to undo, so the one it undid last is one
                // step toward the newest, or the oldest itself when BackDone.
                if (Index > 0 & !BackDone) Index--;

                // At Index 0 the newest action is applied once more only if the last step did not
                // already apply it.
                if (Index != 0 | !ForwardDone)
                {
                    // Replays the stored state with isback false; for removals this removes the
                    // preforms again.
                    Actions[Actions.Count - (1 + Index)].Set(myView, false);

                    ForwardDone = Index == 0;
                    BackDone = false;
                }
            }
        }
        catch (Exception ex)
        {
            C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
        }
    }

    public void Back()
    {
        try
        {
            if (Actions.Count > 0)
            {
                // Mirrors Forward at the oldest end of the list.
                if (((Index != Actions.Count - 1) | !BackDone))
                {
                    Actions[Actions.Count - (1 + Index)].Set(myView, true);

                    BackDone = Index == Actions.Count - 1;
                    ForwardDone = false;
                }

                // Moves toward the oldest action without passing the end of the list.
                if (Index < Actions.Count - 1) Index++;
            }
        }
        catch (Exception ex)
        {
            C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
        }
    }

    public void Add(C_Preform Current, C_Preform Before)
    {
        Actions.Add(new(Current, Before));
        // Every new action resets Index to the newest, but earlier entries are kept, not cut off.
        Index = 0;
        ForwardDone = true;
    }

    public void Add(List<C_Preform> List, List<C_Preform> List2)
    {
        Actions.Add(new(List, List2));
        Index = 0;
        ForwardDone = true;
    }

    public void Add(C_Profile Current, bool ismirror, double angle, double length)
    {
        Actions.Add(new(Current, ismirror, angle, length));
        Index = 0;
        ForwardDone = true;
    }

    public void Add(C_Profile Current, double width, double height, double thickness, double angle, double length)
    {
        Actions.Add(new(Current, width, height, thickness, angle, length));
        Index = 0;
        ForwardDone = true;
    }

    public void Add(List<double> clamppositions)
    {
        Actions.Add(new(clamppositions));
        Index = 0;
        ForwardDone = true;
    }

    public void Add(List<C_Preform> preforms)
    {
        Actions.Add(new(preforms));
        Index = 0;
        ForwardDone = true;
    }

    public void Clear()
    {
        Actions.Clear();
        Index = 0;
        ForwardDone = true;
        BackDone = false;
    }
    #endregion
}
