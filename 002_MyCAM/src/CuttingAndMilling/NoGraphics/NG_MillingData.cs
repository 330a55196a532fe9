/*
 * Stores one cut's milling setup: a profile, a sort flag and a list of preforms looked up by their
 * Index. Members look up, clone, remove and evenly space preforms along the profile length. Update
 * works out each preform's X again from its anchor, and ScriptHelp lists these members for the
 * script editor's completion.
 */
using MyCAM.Classes;
using MyCAM.CodeEditor;
using ElvoVan.Common.UI;
using ElvoVan.Translations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.CuttingAndMilling.NoGraphics
{
    public class NG_MillingData
    {
        public NG_Profile Profile { get; set; } = new NG_Profile();

        public List<NG_Preform> ListOfPreforms { get; set; } = new List<NG_Preform>();

        public NG_MillingData() { }

        public bool AutomaticSort { get; set; }

        /// <summary>
        /// Returns the first preform with that Index, or null when none matches; any later preforms
        /// with the same Index are not reached.
        /// </summary>
        public NG_Preform GetPreformById(int index)
        {
            return ListOfPreforms.FirstOrDefault(x => x.Index == index);
        }

        /// <summary>
        /// The clone is appended to the list and returned. When no preform has that Index, a new
        /// NG_Preform is returned without being added.
        /// </summary>
        public NG_Preform ClonePreformById(int index)
        {
            if (ListOfPreforms.Exists(x => x.Index == index))
            {
                NG_Preform Temp = ListOfPreforms.First(x => x.Index == index).Clone();
                ListOfPreforms.Add(Temp);
                return Temp;
            }
            else
                return new NG_Preform();
        }

        /// <summary>
        /// Removes only the first preform with that Index; an Index that is not present is ignored.
        /// </summary>
        public void RemovePreformById(int index)
        {
            if (ListOfPreforms.Exists(x => x.Index == index))
            {
                ListOfPreforms.Remove(ListOfPreforms.First(x => x.Index == index));
            }
        }

        /// <summary>
        /// Replaces the preform with copies spaced along the profile: one at each margin and, when
        /// length / distance is above 2, floor(length / distance) - 1 more spaced evenly between
        /// them. For example, length 1000, margin 50 and distance 300 give ends at 50 and 950, slot
        /// 900, div 3 and step 300, so the inner copies sit at 350 and 650; the original is then
        /// removed. With distance 500, length / distance is exactly 2, so only the two end copies
        /// are added.
        /// </summary>
        public void DistributePreformById(int index, double margin, double distance)
        {
            NG_Preform preform = GetPreformById(index);
            if (preform != null)
            {
                double length = Profile.Length;

                NG_Preform Clone = preform.Clone();
                Clone.ChangeParameter("X", margin);
                ListOfPreforms.Add(Clone);

                Clone = preform.Clone();
                Clone.ChangeParameter("X", length - margin);
                ListOfPreforms.Add(Clone);

                double slot = length - margin * 2;

                double temp = length / distance;

                if (temp > 2)
                {
                    int div = Convert.ToInt32(Math.Floor(temp));

                    double dist = slot / div;

                    for (int i = 1; i < div; i++)
                    {
                        Clone = preform.Clone();
                        Clone.ChangeParameter("X", margin + (dist * i));
                        ListOfPreforms.Add(Clone);
                    }
                }

                ListOfPreforms.Remove(preform);
            }
        }

        /// <summary>
        /// For each preform, sets the anchor from the stored type, position and length, passes it
        /// the current X, and writes back as X the position the anchor computes from the current
        /// profile length.
        /// </summary>
        public void Update()
        {
            foreach (NG_Preform item in ListOfPreforms)
            {
                item.myAnchor.Set(item.AnchorType, item.AnchorPosition, item.AnchorLength);

                item.myAnchor.SetPosition(item.GetParameter("X"), false);

                item.ChangeParameter("X", item.myAnchor.GetPosition(Profile.Length, false));
            }
        }

        /// <summary>
        /// The names listed here must match the public members above for completion to insert calls
        /// that work in scripts.
        /// </summary>
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> Output = new List<C_CompletionData>
            {
                new C_CompletionData("AutomaticSort", Languages.GetTranslation("Gets the automatic sort configuration of the project")),
                new C_CompletionData("Profile", Languages.GetTranslation("Gets the profile object (select the text 'Profile' and click help)")),
                new C_CompletionData("ListOfPreforms", Languages.GetTranslation("Gets a list of all the machining")),
                new C_CompletionData("GetPreformById(int index)", Languages.GetTranslation("Gets a machining by his id (select the text 'Preform' and click help)")),
                new C_CompletionData("ClonePreformById(int index)", Languages.GetTranslation("It clone a machining by his id")),
                new C_CompletionData("RemovePreformById(int index)", Languages.GetTranslation("It remove a machining by his id")),
                new C_CompletionData("DistributePreformById(int index, double margin, double distance)", Languages.GetTranslation("Distribute machining with a margin at the ends and a distance"))
            };

            return Output.ToArray();
        }
    }
}
