namespace ALDAVEL
{
    /// <summary>
    /// How a signal's points are joined on a plot; DEFAULT follows the application settings
    /// </summary>
    public enum SeriesTypes
    {
        DEFAULT,
        StairStep,
        StraightLine
    }
}
