using System;

namespace Prinotix.Sweep
{
    /// <summary>
    /// Simple controls only show an image; Star controls can be clicked and checked.
    /// </summary>
    [Flags]
    public enum ItemControlType
    {
        Simple = 1,
        Star = 2
    }
}
