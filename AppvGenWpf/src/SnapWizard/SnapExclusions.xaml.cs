using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using AppvGenWpf.Configurations;

namespace AppvGenWpf.SnapWizard
{
    /// <summary>
    /// The wizard's exclusion step: one check box per filter file in GeneralConfig.FiltersPath (a
    /// text file, one folder, file or registry key a line, that the compare leaves out). Next hands
    /// the list to a new second-snapshot step.
    /// </summary>
    public partial class SnapExclusions : UserControl, ISnapForm, INotifyPropertyChanged
    {
        private readonly SnapWizardWindow parent;
        private readonly ObservableCollection<ExcListItem> excLists;

        public SnapExclusions(SnapWizardWindow parentWindow)
        {
            parent = parentWindow;
            InitializeComponent();
            excLists = new ObservableCollection<ExcListItem>(Directory.Exists(GeneralConfig.FiltersPath)
                                                                 ? Directory.GetFiles(GeneralConfig.FiltersPath).Select(f => new ExcListItem(f))
                                                                 : Enumerable.Empty<ExcListItem>());
            filtersLB.ItemsSource = excLists;
        }

        #region ISnapForm Members

        public bool HasNext { get { return true; } }
        public bool HasPrev { get { return Prev != null; } }
        public bool CanNext { get { return true; } }
        public bool CanPrev { get { return true; } }
        public bool ShowFinish { get { return false; } }
        public bool CanFinish { get { return false; } }
        public UserControl Next { get; private set; }
        public UserControl Prev { get; set; }

        public void cancelClicked()
        {
        }

        public void nextClicked()
        {
            Next = new Snap2Creation(parent) { Prev = this, ExcLists = excLists };
        }

        public void prevClicked()
        {
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
