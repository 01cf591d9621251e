/*
 * Sorts ListItemWithControls rows by name, width, height or aspect ratio in either direction.
 * ListViewComparer only casts and forwards to a ListItemsComparer built from the column and the
 * order. It serves both the non-generic IComparer that ListView sorting uses and the generic
 * interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
    /// <summary>
    /// The sort columns. The three numeric ones share one branch of ListItemsComparer.
    /// </summary>
    public enum ItemCompare
    {
        Name,
        Width,
        Height,
        Aspect
    }

	/// <summary>
	/// Implements the manual sorting of items by columns.
	/// </summary>
    public class ListViewComparer : IComparer, IComparer<ListItemWithControls>
    {
        /// <summary>
        /// The comparer that does the actual work, set once in the constructor.
        /// </summary>
        IComparer<ListItemWithControls> GenericComparer { get; set; }

        public ListViewComparer(ItemCompare column, SortOrder sortOrder)
        {
            GenericComparer = new ListItemsComparer(column, sortOrder); 
        }

         public int Compare(object x, object y)
        {
            // Objects of any other type throw InvalidCastException here. Nulls pass the cast and
            // compare as equal.
            var listItemX = (ListItemWithControls)x;
            var listItemY = (ListItemWithControls)y;
            return GenericComparer.Compare(listItemX, listItemY);
        }

         public int Compare(ListItemWithControls x, ListItemWithControls y)
         {
             return GenericComparer.Compare(x, y);
         }
    }

    public class ListItemsComparer : IComparer<ListItemWithControls>
    {
        readonly ItemCompare column;
        readonly SortOrder sortOrder;

        public ListItemsComparer(ItemCompare column, SortOrder sortOrder)
        {
            this.column = column;
            this.sortOrder = sortOrder;
        }

        public int Compare(ListItemWithControls listItemX, ListItemWithControls listItemY)
        {
            // A null on either side compares as equal, so nulls stay wherever the sort leaves
            // them.
            if (listItemX == null || listItemY == null)
                return 0;

          
            switch (column)
            {
                case ItemCompare.Name:
                    {
                        string x = listItemX.Text;
                        string y = listItemY.Text;

                        // Equal names compare as equal.
                        if (x == y)
                            return 0;

                        // StrCmpLogicalW compares runs of digits by their value, so "img2" sorts
                        // before "img10". Descending swaps the arguments rather than negating the
                        // result.
                        if (sortOrder == SortOrder.Ascending)
                            return User32.StrCmpLogicalW(x, y);
                   
                        return User32.StrCmpLogicalW(y, x);
                    }

                case ItemCompare.Width:
                case ItemCompare.Height:
                case ItemCompare.Aspect:
                    {
                        // For every numeric column, not only Aspect, an item without a width
                        // sorts after one with a width.
                        if ((listItemX.Width == 0) != (listItemY.Width == 0))
                            return listItemX.Width == 0 ? 1 : -1;
                        
                        // x and y hold the value of the selected column for each item.
                        float x, y;
                        switch (column)
                        {
                            case ItemCompare.Width:
                                x = listItemX.Width;
                                y = listItemY.Width;
                                break;
                            case ItemCompare.Height:
                                x = listItemX.Height;
                                y = listItemY.Height;
                                break;
                            case ItemCompare.Aspect:
                                // Width divided by height, with a zero height giving 0. Example:
                                // 1920 by 1080 gives about 1.78 and 1080 by 1920 gives 0.5625, so
                                // Ascending puts the landscape item first.
                                x = listItemX.Height == 0 ? 0 : listItemX.Width / (float)listItemX.Height;
                                y = listItemY.Height == 0 ? 0 : listItemY.Width / (float)listItemY.Height;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Values are compared exactly as floats, with no tolerance.
                        if (x == y)
                            return 0;
                        // Ascending puts larger values first.
                        if (sortOrder == SortOrder.Ascending)
                        {
                            if (x > y)
                                return -1;
                            return 1;
                        }

                        // Descending puts smaller values first.
                        if (x > y)
                            return 1;

                        return -1;
                    }

                // Any column value outside the enum throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

}
