namespace ALDAVEL
{
    /// <summary>
    /// The colour themes; each has a resource dictionary StyleDictionaries/&lt;name&gt;.xaml
    /// </summary>
    public enum Themes
    {
        DEFAULT,
        Bright
    }
}
