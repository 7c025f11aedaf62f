/*
 * Defines a wizard page contract: navigation and finish flags, neighbouring pages, and click
 * handlers.
 */
using System.Windows.Controls;

namespace AppvGenWpf.SnapWizard
{
    public interface ISnapForm
    {
        bool HasNext { get;}
        bool HasPrev { get; }

        /// <summary>
        /// The Can flags are declared apart from the Has flags, so an implementation can report
        /// different values for each.
        /// </summary>
        bool CanNext { get; }
        bool CanPrev { get; }

        bool ShowFinish { get; }
        bool CanFinish { get; }

         UserControl Next { get; }
         UserControl Prev { get; }

        void cancelClicked();
        void nextClicked();
        void prevClicked();
    }
}
