/*
 * Fetches one selected item of a ListView by its position in the selection, returning null for a
 * null or disposed list.
 */
using System;
using System.Windows.Forms;
using CSharpUtilities;

namespace Prinotix.Sweep
{
    public static class ListViewExtensions
    {
        public static ListViewItem GetSelectedItem(this ListView listView, int index)
        {
            ListViewItem item = null;
            if (listView != null && !listView.IsDisposed)
                listView.InvokeIfNeeded(() => item = GetListViewItem(listView, index));
            return item;
        }

        private static ListViewItem GetListViewItem(ListView listView, int index)
        {
            ListViewItem item = null;

            // index counts within the selection, not within Items: with indices 2 and 5 selected,
            // index 1 gives Items[5] and index 2 gives null.
            if (listView.SelectedIndices.Count > index)
            {
                var idx = listView.SelectedIndices[index];
                if (idx >= listView.Items.Count)
                    throw new IndexOutOfRangeException("GetListViewItem");
                item = listView.Items[idx];
            }

            return item;
        }
    }
}
