using System;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The parameters of the component selected in the features tab: the view edits the cells
    /// of its Component row, found through MainWindow.CurrentView.
    /// </summary>
    public class ComponentParametersViewModel : ViewModelBase
    {
        private Command changeComponentGuidCommand;

        public MainWindowViewModel MainWindow
        {
            get { return GeneralConfig.MainWindowViewModel; }
        }

        /// <summary>
        /// The parameter is the "no GUID" box's state: checked clears the ComponentId, unchecked
        /// gives the component a new one.
        /// </summary>
        public Command ChangeComponentGuidCommand
        {
            get
            {
                return changeComponentGuidCommand ??
                       (changeComponentGuidCommand = new Command(
                           isChecked => Helper.SetCellText(
                               MainWindow.CurrentView.Msi,
                               "Component",
                               MainWindow.CurrentView.SelectedItemInFeatureComponentTree.Name,
                               "ComponentId",
                               true.Equals(isChecked) ? string.Empty : Guid.NewGuid().ToString("B").ToUpperInvariant(),
                               false),
                           canExecute => !MainWindow.CurrentView.IsReadOnly));
            }
        }
    }
}
