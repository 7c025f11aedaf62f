/*
 * Opens the button's context menu above the button when it is clicked, shifted 2 pixels to the
 * right. A right-click collapses the menu instead, so no menu appears for that click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Tordadex.MsiEditor.Wpf.Controls.Buttons
{
    public partial class ToolBoxMenuButton : UserControl
    {
        public ToolBoxMenuButton()
        {
            InitializeComponent();
        }

        void MenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The cast yields null unless the event came from a mouse button, and in that case the
            // menu opens.
            MouseButtonEventArgs args = e as MouseButtonEventArgs;
            Button senderButton = sender as Button;
            if (senderButton == null)
                return;
            ContextMenu menu = senderButton.ContextMenu;
            //hide context menu if ENUM button rightclicked
            if (args != null && args.ChangedButton == MouseButton.Right)
            {
                menu.Visibility = Visibility.Collapsed;
                return;
            }
            // Visibility is restored here because an earlier right-click may have collapsed the
            // menu.
            menu.Visibility = Visibility.Visible;
            menu.PlacementTarget = senderButton;
            menu.Placement = PlacementMode.Top;
            menu.HorizontalOffset = 2;
            menu.VerticalOffset = 0;
            menu.IsOpen = true;
        }
    }
}
