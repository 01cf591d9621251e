using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Sweep;

namespace Prinotix.Fusion
{
    /// <summary>
    /// A library file or folder path (FusionClick, AddtoLibrary) or the files whose previews are to
    /// be rendered. The AddtoLibrary handler fills Files with the files it added.
    /// </summary>
    public class FusionFileEventArgs : EventArgs
    {
        public FusionFileEventArgs(string path)
        {
            Path = path;
        }

        public FusionFileEventArgs(bool updatePreview, string[] files)
        {
            UpdatePreview = updatePreview;
            Files.AddRange(files);
        }

        public string Path { get; }
        public bool UpdatePreview { get; }
        public List<string> Files { get; set; } = new List<string>();
    }

    public class FusionActionEventArgs : EventArgs
    {
        public FusionActionEventArgs(FusionAction action, bool isChecked)
        {
            Action = action;
            Checked = isChecked;
        }

        public FusionAction Action { get; }
        public bool Checked { get; }
    }

    public class FusionPivotAlignmentEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Asks the handler for an item's thumbnail; Image stays null when it has none.
    /// </summary>
    public class ItemImageEventArgs : EventArgs
    {
        public ItemImageEventArgs(ListViewItem item)
        {
            Item = item;
        }

        public ListViewItem Item { get; }
        public Image Image { get; set; }
    }

    public class ItemControlEventArgs : EventArgs
    {
        public ItemControlEventArgs(ListItemWithControls item, ListItemControl listItemControl)
        {
            Item = item;
            ListItemControl = listItemControl;
        }

        public ListItemWithControls Item { get; }
        public ListItemControl ListItemControl { get; }
    }
}
