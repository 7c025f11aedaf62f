using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tordadex.MsiEditor.CustomAction;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Views;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The action selected in the custom actions tab of the current view: its name, condition and
    /// sequence number, and what is wrong with its name and source. It follows the selection and
    /// the current view.
    /// </summary>
    public class CustomActionDetailsViewModel : ViewModelBase
    {
        private static readonly string[] ConditionOperators = { "AND", "OR", "NOT" };
        private CustomActionViewModel customActions;
        private Command editTargetCommand;

        public CustomActionDetailsViewModel()
        {
            // The details follow whichever package view becomes current.
            GeneralConfig.MainWindowViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentView")
                {
                    Attach();
                }
            };
            // Attaches to the view that is current at construction.
            Attach();
        }

        public Msi Msi
        {
            get { return customActions == null ? null : customActions.Msi; }
        }

        public bool HasCustomAction
        {
            get { return Item != null && Item.HasCustomAction; }
        }

        /// <summary>
        /// A new name renames the custom action in CustomAction and the sequence tables.
        /// </summary>
        public string ActionName
        {
            get
            {
                return Item == null ? string.Empty : Item.Action;
            }

            set
            {
                // Only a real custom action is renamed, and only when the name differs.
                if (HasCustomAction && value != Item.Action)
                {
                    CustomActionHelper.RenameCustomAction(Msi, Item.Action, value);
                }
            }
        }

        public string SequenceCondition
        {
            get
            {
                return Item == null ? string.Empty : Item.Condition;
            }

            set
            {
                if (Item != null)
                {
                    Item.Condition = value;
                }
            }
        }

        public int? Sequence
        {
            get
            {
                return Item == null ? null : Item.Sequence;
            }

            set
            {
                if (Item != null)
                {
                    Item.Sequence = value;
                }
            }
        }

        /// <summary>
        /// The words offered in the condition: the package's properties and the operators.
        /// </summary>
        public List<SequenceComboBoxItem> ConditionHelperItems
        {
            get
            {
                // Without a Property table only the operators are offered; the operators always
                // come first.
                var properties = Msi == null || Msi.Tables["Property"] == null ? Enumerable.Empty<string>() : Msi.Tables["Property"].Rows.Select(row => row["Property"].ToString());
                return ConditionOperators.Concat(properties).Select(text => new SequenceComboBoxItem(text)).ToList();
            }
        }

        public List<CustomActionErrorsItem> Errors
        {
            get
            {
                var errors = new List<CustomActionErrorsItem>();
                if (!HasCustomAction)
                {
                    return errors;
                }

                string message;
                // The validation config is read again each time Errors is read.
                var config = new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath);
                if (!CustomActionHelper.ValidateActionName(Item.Action, out message, config))
                {
                    errors.Add(new CustomActionErrorsItem(message, CustomActionErrorType.Error));
                }

                string source = Item.CustomAction.Source;
                // An empty source is not validated.
                if (!string.IsNullOrEmpty(source) && !CustomActionHelper.ValidateActionSource(source, out message, config))
                {
                    errors.Add(new CustomActionErrorsItem(message, CustomActionErrorType.Error));
                }

                return errors;
            }
        }

        public Command EditTargetCommand
        {
            get
            {
                return editTargetCommand ??
                       (editTargetCommand = new Command(
                           param => new EditTargetForCustomActionWindow(new EditTargetForCustomActionViewModel()) { Owner = GeneralConfig.MainWindow }.ShowDialog(),
                           canExecute => HasCustomAction && !Msi.IsReadOnlyMode));
            }
        }

        private SequenceItem Item
        {
            get { return customActions == null ? null : customActions.SelectedSequenceItem; }
        }

        private void Attach()
        {
            // The handler is removed from the old view, so its selection no longer refreshes these
            // details.
            if (customActions != null)
            {
                customActions.PropertyChanged -= OnCustomActionsChanged;
            }

            var view = GeneralConfig.MainWindowViewModel.CurrentView;
            customActions = view == null ? null : view.CustomActionViewModel;
            if (customActions != null)
            {
                customActions.PropertyChanged += OnCustomActionsChanged;
            }

            // A null property name tells bindings that every property changed.
            OnPropertyChanged(null);
        }

        private void OnCustomActionsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new selection refreshes the details; other property changes of the tab are
            // ignored.
            if (e.PropertyName == "SelectedSequenceItem")
            {
                OnPropertyChanged(null);
            }
        }
    }
}
