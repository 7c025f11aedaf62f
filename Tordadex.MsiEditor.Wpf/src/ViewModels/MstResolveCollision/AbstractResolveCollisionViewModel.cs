/*
 * Backs the dialog shown when the MSI has pending changes while a transform is created or applied,
 * asking whether to move those changes into it or discard them. The abstract base supplies the
 * texts and the selection contract, plus Apply and Cancel commands that both close the dialog
 * through RaiseRequestClose. The caller then reads SelectedResolveCollisionOption. The two sealed
 * subclasses differ only in their fixed wording, and both start with MoveChanges selected.
 */
using System;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels.MstResolveCollision
{
    public abstract class AbstractResolveCollisionViewModel : ViewModelBase
    {
        /// <summary>
        /// Each subclass returns a fixed question and radio button labels for its scenario.
        /// </summary>
        public abstract string CollisionText { get; }
        public abstract string MoveChangesRadioButtonText { get; }
        public abstract string DiscardChangesRadioButtonText { get; }

        public abstract ResolveCollisionOption SelectedResolveCollisionOption { get; set; }

        /// <summary>
        /// A new Command is built on every read of the property.
        /// </summary>
        public Command ApplyCommand
        {
            get { return new Command(Apply, null); }
        }

        public Command CancelCommand
        {
            get { return new Command(CloseWindow, null); }
        }

        public void Apply(object param)
        {
            // Apply keeps whatever option is selected, so the caller acts on it after the close.
            RaiseRequestClose(this, null);
        }

        public void CloseWindow(object param)
        {
            // Cancel resets the choice to None before closing, which is how the caller tells a
            // cancel from a decision.
            SelectedResolveCollisionOption = ResolveCollisionOption.None;
            RaiseRequestClose(this, null);
        }
    }

    public sealed class ResolveCollisionForApplyMstViewModel : AbstractResolveCollisionViewModel
    {
        private const string collisionText = "The MSI contains unsaved changes or changes from an MST. Would you like to merge them into the transform being applied?";
        private const string discardChangesRadioButtonText = "No, discard changes and apply the transform";
        private const string moveChangesRadioButtonText = "Yes, merge changes into the applied transform";
        private ResolveCollisionOption selectedResolveCollisionOption;

        public ResolveCollisionForApplyMstViewModel()
        {
            // MoveChanges is the preselected answer.
            SelectedResolveCollisionOption = ResolveCollisionOption.MoveChanges;
        }

        public override string CollisionText
        {
            get { return collisionText; }
        }

        public override string DiscardChangesRadioButtonText
        {
            get { return discardChangesRadioButtonText; }
        }

        public override string MoveChangesRadioButtonText
        {
            get { return moveChangesRadioButtonText; }
        }

        public override ResolveCollisionOption SelectedResolveCollisionOption
        {
            get { return selectedResolveCollisionOption; }
            set
            {
                // Setting the same option again raises no PropertyChanged.
                if (selectedResolveCollisionOption.Equals(value))
                    return;
                selectedResolveCollisionOption = value;
                OnPropertyChanged("SelectedResolveCollisionOption");
            }
        }
    }

    public sealed class ResolveCollisionForCreateMstViewModel : AbstractResolveCollisionViewModel
    {
        /// <summary>
        /// Wording for creating a new transform, where only unsaved edits are at stake, unlike the
        /// apply variant, which also mentions changes from an MST.
        /// </summary>
        private const string collisionText = "The MSI contains unsaved changes. Would you like to move them into the new transform?";
        private const string discardChangesRadioButtonText = "No, discard unsaved changes and create the empty transform";
        private const string moveChangesRadioButtonText = "Yes, move unsaved changes into the new transform";
        private ResolveCollisionOption selectedResolveCollisionOption;

        public ResolveCollisionForCreateMstViewModel()
        {
            SelectedResolveCollisionOption = ResolveCollisionOption.MoveChanges;
        }

        public override string CollisionText
        {
            get { return collisionText; }
        }

        public override string DiscardChangesRadioButtonText
        {
            get { return discardChangesRadioButtonText; }
        }

        public override string MoveChangesRadioButtonText
        {
            get { return moveChangesRadioButtonText; }
        }

        public override ResolveCollisionOption SelectedResolveCollisionOption
        {
            get { return selectedResolveCollisionOption; }
            set
            {
                if (selectedResolveCollisionOption.Equals(value))
                    return;
                selectedResolveCollisionOption = value;
                OnPropertyChanged("SelectedResolveCollisionOption");
            }
        }
    }
}
