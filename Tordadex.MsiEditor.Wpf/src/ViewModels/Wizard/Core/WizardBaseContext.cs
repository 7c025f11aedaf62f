/*
 * Holds the callbacks a wizard uses to toggle its busy state, set the progress message, show or
 * hide the cancel button during progress, and register the cancel handler.
 */
using System;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    public abstract class WizardBaseContext
    {
        public Action<bool> SetIsBusyAction { get; set; }
        public Action<string> SetProgressMessageAction { get; set; }
        public Action<bool> SetIsVisibleCancelAtProgressAction { get; set; }
        public Action<Action> SetCancelProgressAction { get; set; }
    }
}
