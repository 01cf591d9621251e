namespace Prinotix.Sweep.IO.Shell
{
    /// <summary>The SHFILEOPSTRUCT wFunc codes; Copy and Rename are other names for FO_COPY and FO_RENAME.</summary>
    public enum FileOperationType : uint
    {
        FO_MOVE = 1,
        FO_COPY = 2,
        FO_DELETE = 3,
        FO_RENAME = 4,
        Copy = FO_COPY,
        Rename = FO_RENAME
    }
}
