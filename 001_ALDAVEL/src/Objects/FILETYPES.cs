namespace ALDAVEL.Objects
{
    /// <summary>
    /// Kind of a loaded data file
    /// </summary>
    public enum FILETYPES
    {
        UNKNOWN,
        MAT
    }
}
