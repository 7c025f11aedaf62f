/*
 * Modal dialog for first-save options. It builds its view model from an optional template path and
 * a convert flag. When the view model asks to close, the dialog ends with a true result.
 */
using System;
using System.Windows;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Tools;
using Docu_Generator.Common.Extensions;
using TranslationByMarkupExtension;
using Docu_Generator.ViewModel;

namespace Docu_Generator.View
{
    public partial class FirstSaveOptionsView
    {
        /// <summary>
        /// View model reference
        /// </summary>
        private readonly FirstSaveOptionsViewModel viewModel;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="templatePath">
        /// Template path.
        /// </param>
        /// <param name="isConvert">
        /// Convert mode.
        /// </param>
        public FirstSaveOptionsView(string templatePath = null, bool isConvert = false)
        {
            InitializeComponent();
            this.viewModel = new FirstSaveOptionsViewModel(templatePath, isConvert);

            this.DataContext = this.viewModel;
            this.viewModel.RequestClose += (s, a) =>
            {
                // Setting DialogResult only works when the window was opened with ShowDialog.
                this.DialogResult = true;
                this.Close();
            };
        }

        private void FirstSaveOptionsView_OnContentRendered(object sender, EventArgs e)
        {
            // Briefly making the window topmost brings it in front of other applications' windows
            // without leaving it pinned there.
            this.Activate();
            this.Topmost = true;  // important
            this.Focus();         // important
            this.Topmost = false; // important
        }
    }
}
