/*
 * Keeps the inputs for adding an exclusion in one lazily created shared instance. Each setter
 * skips unchanged values, then announces both its own property and IsAddEnabled, so bound views
 * recheck whether adding is allowed.
 */
namespace Tordadex.Sft.OptionsExplorer
{
    public class AddExclusionModel : WpfHelpers.PropertyNotifier
    {
        private static AddExclusionModel _instance;
        private string excValue;

        /// <summary>
        /// Built on first read; the private constructor makes this the only way to get one.
        /// </summary>
        public static AddExclusionModel Instance { get { return _instance ?? (_instance = new AddExclusionModel()); } }

        private ExclusionType? excType = null;
        private AddExclusionModel() { }

        public ExclusionType? ExcType
        {
            get { return excType; }
            set
            {
                if (excType == value)
                    return;

                excType = value;
                RaisePropertyChanged("ExcType");
                RaisePropertyChanged("IsAddEnabled");
            }
        }
        
        public string ExcValue
        {
            get { return excValue; }
            set
            {
                if (excValue == value)
                    return;

                excValue = value;
                RaisePropertyChanged("ExcValue");
                RaisePropertyChanged("IsAddEnabled");
            }
        }

        public bool IsAddEnabled
        {
            get
            {
                // Needs both parts: a chosen type and a non-empty value, so a set type with value
                // "" gives false.
                var resul = ExcType != null && !string.IsNullOrEmpty(excValue);
                return resul;
            }
        }
    }
}
