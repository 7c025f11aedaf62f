/*
 * Shows a modal message box owned by the main window, with buttons built from a key-to-caption
 * dictionary, and reports which key was clicked. Callers fill Buttons and Message, then call
 * ShowDialog, which creates one Button per entry before showing the window. OnClick records the
 * clicked key and closes the window, and OnLoaded sizes the window to its content and centres it
 * on the owner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : Window
    {
        #region Fields

        /// <summary>
        /// Key of the clicked button. It stays empty when the window closes without a button click,
        /// so ShowDialog then returns an empty string.
        /// </summary>
        private string _currentButton;

        #endregion

        #region ctors

        public InfoWindow()
        {
            InitializeComponent();
            this._currentButton = string.Empty;
            this.Buttons = new Dictionary<string, string>();

            this.Owner = GeneralConfig.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this.Loaded += this.OnLoaded;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Each key becomes the Name of a generated Button and each value its caption, so keys must
        /// be valid WPF element names.
        /// </summary>
        public Dictionary<string, string> Buttons { get; set; }
        public string Message
        {
            get
            {
                return this.tbMessage.Text;
            }
            set
            {
                this.tbMessage.Text = value;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Declared with new rather than override, so a call through a Window reference skips
        /// button building and returns no key.
        /// </summary>
        public new string ShowDialog()
        {
            foreach (string btnName in this.Buttons.Keys)
            {
                var btn = new Button();
                btn.Name = btnName;
                btn.Content = this.Buttons[btnName];
                btn.Margin = new Thickness(5);
                btn.Click += this.OnClick;
                this.panelButtons.Children.Add(btn);
            }

            base.ShowDialog();

            return _currentButton;
        } 
        #endregion

        #region Helpers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.tbMessage.Margin = new Thickness(5);
            this.panelButtons.Margin = new Thickness(5);
            this.Height = this.tbMessage.ActualHeight + this.panelButtons.ActualHeight + 50; // 50 - additional space to compensate width of text block based on messge text
            // Width is the wider of the message and the button row plus 20; for example, a
            // 300-wide message and a 180-wide row give 320.
            this.Width = this.tbMessage.ActualWidth > this.panelButtons.ActualWidth
                        ? this.tbMessage.ActualWidth + 20
                        : this.panelButtons.ActualWidth + 20; // 20 - just add some space to width

            if (this.Owner != null)
            {
                // Centres on the owner using the window's actual size. For example, owner Top 100
                // and Height 600 with a 200-high window give 300. Negative results are clamped to
                // 0.
                double top = this.Owner.Top + (this.Owner.Height - this.ActualHeight) / 2;
                double left = this.Owner.Left + (this.Owner.Width - this.ActualWidth) / 2;

                this.Top = top < 0 ? 0 : top;
                this.Left = left < 0 ? 0 : left;
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            if (btn == null) return;

            if (this.Buttons.Keys.Contains(btn.Name))
            {
                _currentButton = btn.Name;
            }

            this.Close();
        } 
        #endregion
    }
}
