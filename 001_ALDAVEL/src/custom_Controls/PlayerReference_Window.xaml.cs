/*
 * A WPF user control meant to sit in an AvalonDock anchorable pane, with that hosting pane exposed
 * through a property that outside code sets and reads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for PlayerReference_Window.xaml
    /// </summary>
    public partial class PlayerReference_Window : UserControl
    {
        /// <summary>
        /// Stays null until a caller assigns HostWindow.
        /// </summary>
        private LayoutAnchorable m_HostWindow;
        public LayoutAnchorable HostWindow
        {
            get { return m_HostWindow; }
            set { m_HostWindow = value; }
        }

        private Model model = null;
        private Boolean fullscreen = false;

        public PlayerReference_Window(Model model)
        {
            // Loads the elements declared in the XAML markup, which must happen before any named
            // element is used.
            InitializeComponent();
        }
    }
}
