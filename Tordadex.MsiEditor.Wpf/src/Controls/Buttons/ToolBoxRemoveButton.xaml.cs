/*
 * Exposes Command and CommandParameter as dependency properties, so markup that uses this control
 * can bind a command and its argument. The code-behind only initializes the component.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tordadex.MsiEditor.Wpf.Controls.Buttons
{
    /// <summary>
    /// Interaction logic for ToolBoxRemoveButton.xaml
    /// </summary>
    public partial class ToolBoxRemoveButton : UserControl
    {
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so both properties stay null until they are set or bound.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(ToolBoxRemoveButton));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ToolBoxRemoveButton));

        /// <summary>
        /// Builds the visual content declared in the matching markup.
        /// </summary>
        public ToolBoxRemoveButton()
        {
            InitializeComponent();
        }
    }
}
