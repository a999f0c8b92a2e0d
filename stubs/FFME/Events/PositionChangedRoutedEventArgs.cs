// Stand-in for the FFME position-changed event arguments (only named by an unwired handler).
using System.Windows;

namespace Unosquare.FFME.Events
{
    public class PositionChangedRoutedEventArgs : RoutedEventArgs
    {
    }
}
