namespace QuadaDor
{
    /// <summary>
    /// Which video a player command acts on.
    /// </summary>
    public enum CmdTargetEnum
    {
        Video1,
        Video2,
        Both
    }
}
