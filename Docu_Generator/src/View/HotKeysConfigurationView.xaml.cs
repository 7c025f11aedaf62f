/*
 * Shows the hot key settings dialog, bound to a new HotKeysConfigurationViewModel, and ends it
 * when the view model raises RequestClose.
 */
using System;
using System.Windows;

using Docu_Generator.Common;
using Docu_Generator.ViewModel;

using Window = System.Windows.Window;

namespace Docu_Generator.View
{
    /// <summary>
    /// Interaction logic for HotKeysConfigurationView.xaml
    /// </summary>
    public partial class HotKeysConfigurationView
    {
        readonly HotKeysConfigurationViewModel viewModel;

        public HotKeysConfigurationView()
        {
            this.InitializeComponent();
            this.viewModel = new HotKeysConfigurationViewModel();
            this.DataContext = this.viewModel;
            this.viewModel.RequestClose += this.ViewModelRequestClose;
        }

        void ViewModelRequestClose(object sender, EventArgs e)
        {
            var args = e as EditAnnotationArgs;
            if (args == null)
            {
                return;
            }

            // Setting DialogResult closes the dialog with true unless the arguments mark a cancel;
            // events without EditAnnotationArgs are ignored.
            this.DialogResult = !args.IsCancel;
        }
    }
}
