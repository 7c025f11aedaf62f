using System.Windows.Threading;

namespace Tordadex.MsiEditor.Wpf.Helpers
{
    /// <summary>
    /// To call an Action on UIThread you firstly needed to give an access to specific UI thread's dispatcher to the outside from the UI thread.
    /// The best place to do it is at application start up.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// This property holds dispatcher object used to execute Actions passed from outside.
        /// </summary>
        public static Dispatcher UIDispatcher { get; private set; }

        #region Public Methods

        /// <summary>
        /// This method executes an action on SynchronizationContext.
        /// </summary>
        /// <param name="action">Specifies the action to execute.</param>
        public static void CheckBeginInvokeOnUI(System.Action action)
        {
            // On the UI thread the action runs at once and synchronously. From any other thread it
            // is queued and this returns before it runs.
            if (UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// This method should be called from the UI thread to give access to the UI(SynchronizationContext) thread's dispatcher to the outside.
        /// </summary>
        public static void Initialize()
        {
            // Only the first call counts. Dispatcher.CurrentDispatcher belongs to the calling
            // thread, so that call must come from the UI thread.
            if (UIDispatcher != null)
            {
                return;
            }

            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        #endregion Public Methods
    }
}
