namespace Prinotix.Fusion
{
    /// <summary>
    /// Item compare type.
    /// </summary>
    public enum ItemCompare
    {
        /// <summary>
        /// Sort keys numbered from 0 in declaration order; reordering changes their values.
        /// </summary>
        Name,
        Width,
        Height,
        Aspect
    }
}
