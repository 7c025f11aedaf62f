using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// Base of a wizard shown by WizardWindow: Start makes the steps (CreateSteps) and shows the
    /// first; Next and Back move through them, skipping steps that ask for it; Finish runs
    /// FinalizeWizard once every step is valid; Cancel closes the window. Steps report busy work
    /// and its progress through SetIsBusyValue, SetProgressMessage and the cancel actions.
    /// </summary>
    public abstract class WizardViewModelBase : ViewModelBase, IRequestCloseViewModel, IDisposable
    {
        private List<IWizardStepViewModel> steps = new List<IWizardStepViewModel>();
        private IWizardStepViewModel currentStep;
        private bool isBusy;
        private bool isVisibleCancelAtProgress;
        private string progressMessage;
        private Action cancelProgressAction;
        private Action afterFinishAction;
        private Command start;
        private Command nextCommand;
        private Command backCommand;
        private Command finishCommand;
        private Command cancelCommand;
        private Command cancelProgressCommand;

        public string WizardWindowTitle { get; protected set; }

        public IWizardStepViewModel CurrentStep
        {
            get
            {
                return currentStep;
            }

            protected set
            {
                currentStep = value;
                // CurrentScenarioHeader and StepInfos are worked out from the current step, so
                // they are raised with it.
                OnPropertyChanged("CurrentStep");
                OnPropertyChanged("CurrentScenarioHeader");
                OnPropertyChanged("StepInfos");
            }
        }

        public virtual string CurrentScenarioHeader
        {
            get { return CurrentStep == null ? string.Empty : CurrentStep.StepHeader; }
        }

        /// <summary>
        /// The steps with their state, for the step list of the window.
        /// </summary>
        public List<WizardStepViemModelInfo> StepInfos
        {
            get
            {
                // With no current step IndexOf gives -1, so no step counts as done or current.
                int current = steps.IndexOf(CurrentStep);
                return steps.Select((step, index) => new WizardStepViemModelInfo(step, index < current, index == current)).ToList();
            }
        }

        /// <summary>
        /// Run by FinalizeWizard: what the wizard does with the values of its steps.
        /// </summary>
        public virtual Action DoOnFinalize
        {
            get { return null; }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }

            private set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
                // WPF asks every command's CanExecute again; Next, Back and Finish all depend on
                // IsBusy.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string ProgressMessage
        {
            get
            {
                return progressMessage;
            }

            private set
            {
                progressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        public bool IsVisibleCancelAtProgress
        {
            get
            {
                return isVisibleCancelAtProgress;
            }

            private set
            {
                isVisibleCancelAtProgress = value;
                OnPropertyChanged("IsVisibleCancelAtProgress");
            }
        }

        public ICommand Start
        {
            get { return start ?? (start = new Command(o => StartWizard())); }
        }

        public ICommand NextCommand
        {
            // Next needs a valid step and a later step that is not skipped going forward.
            get { return nextCommand ?? (nextCommand = new Command(o => MoveNext(), o => !IsBusy && CurrentStep != null && CurrentStep.IsValid && Following(1) != null)); }
        }

        public ICommand BackCommand
        {
            get { return backCommand ?? (backCommand = new Command(o => MoveBack(), o => !IsBusy && CurrentStep != null && CurrentStep.CanGoBack && Following(-1) != null)); }
        }

        public ICommand FinishCommand
        {
            get { return finishCommand ?? (finishCommand = new Command(o => FinalizeWizard(), o => CanFinalizeWizard)); }
        }

        public ICommand CancelCommand
        {
            // Before Start there is no current step, and the wizard can still be cancelled.
            get { return cancelCommand ?? (cancelCommand = new Command(o => OnRequestClose(), o => CurrentStep == null || CurrentStep.CanCancel)); }
        }

        public ICommand CancelProgressCommand
        {
            // The button is enabled only while a step has set a cancel action.
            get { return cancelProgressCommand ?? (cancelProgressCommand = new Command(o => cancelProgressAction(), o => cancelProgressAction != null)); }
        }

        protected virtual bool CanFinalizeWizard
        {
            // Finish stays disabled before Start has made the steps, and while any step is
            // invalid.
            get { return !IsBusy && steps.Count > 0 && steps.All(step => step.IsValid); }
        }

        /// <summary>
        /// Sets the action that runs after the wizard finished.
        /// </summary>
        public virtual void SetOnAfterFinishAction(Action action)
        {
            afterFinishAction = action;
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected abstract IEnumerable<IWizardStepViewModel> CreateSteps();

        /// <summary>
        /// Lets every step apply its values, runs DoOnFinalize and closes the wizard.
        /// </summary>
        protected virtual void FinalizeWizard()
        {
            // Steps apply their values before DoOnFinalize runs, so it sees them.
            steps.ForEach(step => step.ApplyOnFinalize());
            if (DoOnFinalize != null)
            {
                DoOnFinalize();
            }

            // The window is asked to close before the after-finish action runs.
            OnRequestClose();
            OnFinish(this);
        }

        protected void OnRequestClose()
        {
            if (CurrentStep != null)
            {
                // The shown step stops its work before the window closes, whether the wizard was
                // cancelled or finished.
                CurrentStep.StopWorking();
            }

            RaiseRequestClose(this, EventArgs.Empty);
        }

        protected void OnFinish(object sender)
        {
            if (afterFinishAction != null)
            {
                afterFinishAction();
            }
        }

        protected virtual void OnDispose()
        {
        }

        protected void SetIsBusyValue(bool value)
        {
            IsBusy = value;
        }

        protected void SetIsVisibleCancelAtProgress(bool value)
        {
            IsVisibleCancelAtProgress = value;
        }

        protected void SetProgressMessage(string message)
        {
            ProgressMessage = message;
        }

        protected void SetCancelProgressAction(Action action)
        {
            cancelProgressAction = action;
        }

        private void StartWizard()
        {
            // Replaces the list of steps. The handlers below are attached to every step in it.
            steps = CreateSteps().ToList();
            foreach (var step in steps)
            {
                // A step can move the wizard itself; these calls skip the commands' CanExecute
                // checks.
                step.WantsNextStep = MoveNext;
                step.WantsPrevStep = MoveBack;
                var stepBase = step as WizardStepViewModelBase;
                if (stepBase != null)
                {
                    // When a step reports a change, the header, the step list and the command
                    // states are refreshed.
                    stepBase.UpdateWizardParams += (sender, e) =>
                        {
                            OnPropertyChanged("CurrentScenarioHeader");
                            OnPropertyChanged("StepInfos");
                            CommandManager.InvalidateRequerySuggested();
                        };
                }
            }

            // This is null when CreateSteps gives no steps.
            CurrentStep = steps.FirstOrDefault();
        }

        /// <summary>
        /// The next step in the direction (1 forward, -1 back) that does not ask to be skipped.
        /// </summary>
        private IWizardStepViewModel Following(int direction)
        {
            // With steps 0 to 3, current step 1 and step 2 skipping forward, this returns step 3.
            // Leaving the list gives null.
            for (int index = steps.IndexOf(CurrentStep) + direction; index >= 0 && index < steps.Count; index += direction)
            {
                if (!(direction > 0 ? steps[index].SkipOnForward() : steps[index].SkipOnBack()))
                {
                    return steps[index];
                }
            }

            return null;
        }

        private void MoveNext()
        {
            var next = Following(1);
            // Validity is checked again here because a step can call this through WantsNextStep
            // without the command.
            if (next != null && CurrentStep.IsValid)
            {
                CurrentStep = next;
            }
        }

        private void MoveBack()
        {
            var previous = Following(-1);
            // Unlike BackCommand, this does not check CanGoBack or IsBusy.
            if (previous != null)
            {
                CurrentStep = previous;
            }
        }
    }
}
