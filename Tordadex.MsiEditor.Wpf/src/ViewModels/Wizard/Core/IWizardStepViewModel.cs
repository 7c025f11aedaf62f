using System;
using System.ComponentModel;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// Interface for a step in a wizard.
    /// </summary>
    public interface IWizardStepViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Represents a business functionality performed by this step, i.e. business task of this step
        /// </summary>
        string BusinessStepCaption { get; set; }

        /// <summary>
        /// Used to indicate, that the execution of the wizard can be stopped (cancelled) at the current step.
        /// </summary>
        bool CanCancel { get; }

        /// <summary>
        /// CanGoBack is get-only, like CanCancel and IsValid. Implementers raise PropertyChanged
        /// when it changes, because the interface extends INotifyPropertyChanged and bindings
        /// depend on it.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Reset Wizard state to the initial state
        /// </summary>
        void Reset();

        /// <summary>
        /// The name of the wizard page, which will be displayed in the GUI, i.e. DialogWizard.xaml TextBlock_tbPageName region.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// The error message in the GUI, i.e. Gui's TextBlock_Info region. 
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Indicates the success of this step.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Implements a delegate for unhandled exceptions in this step.
        /// </summary>
        Action<IWizardStepViewModel, Exception> OnUnhandledException { get; set; }

        /// <summary>
        /// Denotes the suitable step in the wizard to skip, in case the wizard runs in the backward direction.
        /// </summary>
        Func<bool> SkipOnBack { get; }

        /// <summary>
        /// Denotes the suitable step in the wizard to skip, in case the wizard runs in the forward direction.
        /// </summary>
        Func<bool> SkipOnForward { get; }

        /// <summary>
        /// Denotes the context of this step, useful, when the same step invoked from the different wizards, serves as a correct parametrization for a step.
        /// </summary>
        string StepHeader { get; }

        /// <summary>
        /// Delegate for a command, which will be invoked after the invocation of the btnNext from the GUI. Corresponds to the DelegateCommand FinishStep(object param).
        /// </summary>
        Action WantsNextStep { get; set; }

        /// <summary>
        /// Delegate for a command, which will be invoked after the invocation of the btnPrev from the GUI. Corresponds to the DelegateCommand StepBack(object param) command of the concrete step view model.
        /// </summary>
        Action WantsPrevStep { get; set; }

        /// <summary>
        /// Takes no arguments, so each step applies its work from its own state.
        /// </summary>
        void ApplyOnFinalize();

       /// <summary>
       /// Paired with ApplyOnFinalize; it returns nothing, so a step cannot report whether stopping
       /// worked.
       /// </summary>
       void StopWorking();
    }
}
