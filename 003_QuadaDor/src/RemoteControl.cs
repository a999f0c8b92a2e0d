using System.Windows;

namespace QuadaDor
{
    /// <summary>
    /// Debug window opened with the R key on the player; it shows itself on creation, as the
    /// player window does.
    /// </summary>
    public class RemoteControl : Window
    {
        public RemoteControl(MainWindow player)
        {
            Owner = player;
            Title = "Remote Control";
            Width = 300;
            Height = 200;
            Show();
        }
    }
}
