using System;
using System.Windows;

namespace ALDAVEL.StyleDictionaries
{
    public static class StyleManager
    {
        /// <summary>
        /// Replaces the application's theme resources by the dictionary of the given theme
        /// </summary>
        public static void SwapTheme(Themes theme)
        {
            ResourceDictionary dictionary = new ResourceDictionary
            {
                Source = new Uri("/ALDAVEL;component/src/StyleDictionaries/" + theme.ToString() + ".xaml", UriKind.Relative)
            };
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
