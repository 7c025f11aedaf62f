/*
 * A named option section whose Mode flag, when it changes, has BindingHelper bring all check boxes
 * into the same state before notifying bindings.
 */
using Tordadex.Sft.WpfHelpers;

namespace Tordadex.Sft.OptionsExplorer
{
    public class Section : PropertyNotifier
    {
        bool _mode = false;
        public bool Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    // Runs after _mode is stored, so the check-box sync already sees the new
                    // value. Setting the same value calls nothing.
                    BindingHelper.Instance.CheckAllBoxesInSameState();
                    RaisePropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// Name and Id raise no change notifications.
        /// </summary>
        public string Name { get; set; }
        public ulong Id { get; set; }
    }
}
