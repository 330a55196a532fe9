using MyCAM.Draw.Preforms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyCAM.Project
{
    /// <summary>
    /// Keeps the preforms in machining order. Groups are stored as their members, never as a group
    /// entry.
    /// </summary>
    public class C_Sort
    {
        /// <summary>
        /// Lista das preformas ordenadas para o CNC seguir o caminho
        /// </summary>
        public List<C_Preform> SortedPreforms { get; set; } = new List<C_Preform>();

        public C_Sort()
        {

        }

        /// <summary>
        /// Adicionar uma preforma
        /// </summary>
        /// <param name="Preform"></param>
        public void Add(C_Preform Preform)
        {
            if (Preform.Type != C_Preform.TypeOfPreform.Group)
            {
                SortedPreforms.Add(Preform);
            }
            else
            {
                foreach (C_Preform Preorma_aux in Preform.ListOfPreforms)
                {
                    SortedPreforms.Add(Preorma_aux);
                }
            }
            // If any preform still has Index -1, the whole list is renumbered in its current
            // order. Newly appended items therefore take the last positions before sorting.
            Ordenate();
        }

        /// <summary>
        /// Remove uma preforma
        /// </summary>
        /// <param name="Preform"></param>
        public void Remove(C_Preform Preform)
        {
            if (Preform.Type != C_Preform.TypeOfPreform.Group)
            {
                SortedPreforms.Remove(Preform);
            }
            else
            {
                foreach (C_Preform Preorma_aux in Preform.ListOfPreforms)
                {
                    SortedPreforms.Remove(Preorma_aux);
                }
            }
            // Removal does not renumber, so Index values may have gaps, but the order is kept.
            Ordenate();
        }

        /// <summary>
        /// Move para cima uma posição
        /// </summary>
        /// <param name="Preform"></param>
        public void Up(C_Preform Preform)
        {
            int indexOldPosition = SortedPreforms.IndexOf(Preform);
            // IndexOf gives -1 for an absent preform, so this check skips it too. The first item
            // cannot move up.
            if (indexOldPosition > 0)
            {
                SortedPreforms.RemoveAt(indexOldPosition);
                SortedPreforms.Insert(indexOldPosition - 1, Preform);
            }
            WriteIndex();
        }

        /// <summary>
        /// Move para baixo uma posição
        /// </summary>
        /// <param name="Preform"></param>
        public void Down(C_Preform Preform)
        {
            int indexOldPosition = SortedPreforms.IndexOf(Preform);
            // An absent preform (-1) and the last item do not move down.
            if (indexOldPosition >= 0 && indexOldPosition < SortedPreforms.Count - 1)
            {
                SortedPreforms.RemoveAt(indexOldPosition);
                SortedPreforms.Insert(indexOldPosition + 1, Preform);
            }
            WriteIndex();
        }

        /// <summary>
        /// Move a preforma até determinada posição
        /// </summary>
        /// <param name="Preform"></param>
        /// <param name="Index"></param>
        public void Move(C_Preform Preform, int Index)
        {
            // Removing first means Count no longer includes the preform, so an Index past the end
            // appends. With 5 items, Index 9 inserts at 4, the last slot.
            SortedPreforms.Remove(Preform);
            SortedPreforms.Insert(Math.Min(Index, SortedPreforms.Count), Preform);
            WriteIndex();
        }

        public int GetIndex(C_Preform P)
        {
            return SortedPreforms.IndexOf(P);
        }

        public void Clear()
        {
            SortedPreforms.Clear();
        }

        /// <summary>
        /// Ordenar a lista por index
        /// </summary>
        public void Ordenate()
        {
            if (SortedPreforms.Exists(x => (x.Index == -1)))
            {
                WriteIndex();
            }
            // OrderBy is stable, so ties keep their order. ToList builds a new list, so any held
            // reference to the old list no longer follows changes.
            SortedPreforms = SortedPreforms.OrderBy(x => (x.Index)).ToList();
        }

        /// <summary>
        /// Escreve o index de cada preforma
        /// </summary>
        public void WriteIndex()
        {
            // After this, each Index equals the zero-based list position.
            int i = 0;
            foreach (C_Preform P in SortedPreforms)
            {
                P.Index = i;
                i++;
            }
        }
    }
}
