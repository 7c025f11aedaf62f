using System.Windows;
using System.Windows.Input;

namespace Docu_Generator.Controls
{
    /// <summary>
    /// Attached properties that run a command when the mouse enters or leaves an element.
    /// </summary>
    public static class MouseCommands
    {
        /// <summary>
        /// The command runs with a null parameter, and only when CanExecute(null) is true.
        /// </summary>
        public static readonly DependencyProperty MouseEnterCommandProperty = Register("MouseEnterCommand", UIElement.MouseEnterEvent);

        public static readonly DependencyProperty MouseLeaveCommandProperty = Register("MouseLeaveCommand", UIElement.MouseLeaveEvent);

        public static ICommand GetMouseEnterCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(MouseEnterCommandProperty);
        }

        public static void SetMouseEnterCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(MouseEnterCommandProperty, value);
        }

        public static ICommand GetMouseLeaveCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(MouseLeaveCommandProperty);
        }

        public static void SetMouseLeaveCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(MouseLeaveCommandProperty, value);
        }

        private static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            // Assigned before any callback can run, so the handler reads the property it belongs
            // to.
            DependencyProperty property = null;
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(MouseCommands), new PropertyMetadata(null, (d, e) =>
            {
                // Only UIElements can take these properties; on other objects the cast fails.
                var element = (UIElement)d;
                // The handler is added once, when the first command is set. It reads the current
                // value on each event, so later changes need no new handler, and after null it
                // does nothing.
                if (e.OldValue == null)
                {
                    element.AddHandler(routedEvent, new MouseEventHandler((s, a) =>
                    {
                        var command = element.GetValue(property) as ICommand;
                        if (command != null && command.CanExecute(null))
                        {
                            command.Execute(null);
                        }
                    }));
                }
            }));
            return property;
        }
    }
}
