namespace ALDAVEL
{
    /// <summary>
    /// A setting that is on, off, or follows the default of the application settings
    /// </summary>
    public enum BoolState
    {
        DEFAULT,
        TRUE,
        FALSE
    }
}
