/*
 * Window code-behind that moves the borderless window when the title bar is dragged, minimizes it,
 * and opens a support mail link.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnMailTo(object sender, RequestNavigateEventArgs e)
        {
            // The support address is appended to the link's URI, and Process.Start hands the
            // result to the system's default handler.
            Process.Start(e.Uri.AbsoluteUri + UI.Resources.SupportEmail);
            e.Handled = true;
        }

        private void PART_TITLEBAR_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while that
            // button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void OnMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
