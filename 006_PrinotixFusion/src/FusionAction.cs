namespace Prinotix.Fusion
{
    /// <summary>
    /// Fusion Action area selection these 4 actions are avaliable.
    /// </summary>
    public enum FusionAction
    {
        /// <summary>
        /// Values follow declaration order from 0; inserting a member shifts later ones.
        /// </summary>
        MirrorXZ,
        MirrorXY,
        SmothSection,
        SmothPath
    }
}
