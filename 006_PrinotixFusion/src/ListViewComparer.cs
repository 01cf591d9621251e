/*
 * Sorts list items for a Windows Forms list view by name, width, height or aspect ratio in a
 * chosen direction. ListViewComparer holds a ListItemsComparer and forwards both its non-generic
 * and generic Compare calls to it, so one comparison rule serves both the object-based IComparer
 * and IComparer<ListItemWithControls>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Prinotix.Sweep;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Fusion
{
    public class ListViewComparer : IComparer,IComparer<ListItemWithControls>
    {
        /// <summary>
        /// Built once in the constructor; every comparison goes through it.
        /// </summary>
        private IComparer<ListItemWithControls> GenericComparer { get; set; }

        public ListViewComparer(ItemCompare column, SortOrder sortOrder)
        {
            GenericComparer = new ListItemsComparer(column, sortOrder);
        }

        /// <summary>
        /// A null argument casts to null and gets 0 from the null check in ListItemsComparer, while
        /// any object that is not a ListItemWithControls makes the cast throw InvalidCastException.
        /// </summary>
        public int Compare(object x, object y)
        {
            return GenericComparer.Compare((ListItemWithControls)x, (ListItemWithControls)y);
        }

        public int Compare(ListItemWithControls x, ListItemWithControls y)
        {
            return GenericComparer.Compare(x, y);
        }
    }

    /// <summary>
    /// The column and sort order are fixed at construction, so a new comparer is needed to change
    /// either.
    /// </summary>
    public class ListItemsComparer : IComparer<ListItemWithControls>
    {
        private readonly ItemCompare column;
        private readonly SortOrder sortOrder;
  
        public ListItemsComparer(ItemCompare column, SortOrder sortOrder)
        {
            this.column = column;
            this.sortOrder = sortOrder;
        }

        public int Compare(ListItemWithControls listItemX, ListItemWithControls listItemY)
        {
            // A null on either side compares as equal to anything.
            if (listItemX == null || listItemY == null)
                return 0;
            switch (column)
            {
                case ItemCompare.Name:
                    var nameX = listItemX.Text; // get name order
                    var nameY = listItemY.Text; // get name order
                    // Equal names compare as equal.
                    if (nameX == nameY)
                        return 0;
        
                    // StrCmpLogicalW compares runs of digits by numeric value, so "img2" sorts
                    // before "img10"; swapping the arguments reverses the order for descending.
                    if (this.sortOrder == SortOrder.Ascending)
                        return User32.StrCmpLogicalW(nameX, nameY);
                   
                    return User32.StrCmpLogicalW(nameY, nameX);
                case ItemCompare.Width:
                case ItemCompare.Height:
                case ItemCompare.Aspect:
                    // avoiding nan comparison: items without a width sort after the others
                    if ((listItemX.Width == 0) != (listItemY.Width == 0))
                        return listItemX.Width == 0 ? 1 : -1;
                    // Reached only when both widths are zero or both are non-zero; this zero-width
                    // split also applies to the Height and Aspect columns and ignores sortOrder.
                    float valueX, valueY;
                    switch (column)
                    {
                        case ItemCompare.Width:
                            valueX = listItemX.Width;
                            valueY = listItemY.Width;
                            break;
                        case ItemCompare.Height:
                            valueX = listItemX.Height;
                            valueY = listItemY.Height;
                            break;
                        case ItemCompare.Aspect:
                            // Width 300 and height 200 give 1.5; a zero height gives 0 instead of
                            // dividing by zero.
                            valueX = listItemX.Height == 0 ? 0 : listItemX.Width / (float)listItemX.Height;
                            valueY = listItemY.Height == 0 ? 0 : listItemY.Width / (float)listItemY.Height;
                            break;
                        default:
                            // Unreachable, since the outer case labels admit only these three
                            // columns.
                            throw new ArgumentOutOfRangeException();
                    }

                    if (valueX == valueY)
                        return 0;
                    if (sortOrder == SortOrder.Ascending)
                    {
                        if (valueX > valueY)
                            return -1;
                    
                        return 1;
                    }

                    if (valueX > valueY)
                        return 1;

                    return -1;
                default:
                    // Any ItemCompare value other than the four handled columns throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
