/*
 * Holds the tree-view message number that starts editing a node's label.
 */
namespace Prinotix.Sweep.WinApi
{
    public static class TreeViewApi
    {
        public const int TVM_EDITLABEL = 0x1141;
    }
}
