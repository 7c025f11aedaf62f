/*
 * Lets the user pick one installed service from a grid. The constructor copies the main form's
 * WmiService list, then lists every service that ServiceController reports. Each service is
 * wrapped around a key built under SYSTEM\CurrentControlSet\Services, and readable names and
 * descriptions are filled in from the WmiService list. Clicking a cell records that row's wrapper
 * in SelectedService, and the OK button or a double-click closes with true only when one is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Policy;
using System.ServiceProcess;
using System.Windows.Controls;
using System.Windows;
using AppvGenWpf.VirtualRegistry;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;

namespace AppvGenWpf.VirtualServices.WpfForms
{
    /// <summary>
    /// Interaction logic for SelectService.xaml
    /// </summary>
    public partial class SelectService : Window
    {
        private List<WmiService> wmiServices;
        private FormMain formMain = null;

        private List<ServicesWrapper> servicesList = new List<ServicesWrapper>();

        public SelectService(FormMain formMain)
        {
            InitializeComponent();

            if (formMain != null)
            {
                this.wmiServices = formMain.WmiServices;
            }

            ShowServices();
        }

        ServicesWrapper selectedService;

        public ServicesWrapper SelectedService
        {
            get { return selectedService; }
            set { selectedService = value; }
        }

        private void ShowServices()
        {
            ServiceController[] collection = ServiceController.GetServices();

            int i = 0;

            foreach (ServiceController item in collection)
            {
                // Builds the key entity from the service's registry path. The wrapper reads and
                // writes through it.
                SftKeyEntity key = RegistryParser.buildSftKeyEntity("SYSTEM\\CurrentControlSet\\Services", item.ServiceName);

                i++;
                ServicesWrapper sWrapper = new ServicesWrapper(key);
                // A true result means the normalizer has already added the wrapper, so skipping
                // here avoids a duplicate row.
                if (NormalizeServiceWrapper(item, sWrapper))
                {
                    continue;
                }

                servicesList.Add(sWrapper);
            }
            // The grid is bound only after the list is complete.
            this.dataGridServices.ItemsSource = servicesList;
        }

        private bool NormalizeServiceWrapper(ServiceController item, ServicesWrapper sWrapper)
        {
            if (!string.IsNullOrEmpty(sWrapper.DisplayName) && sWrapper.DisplayName.StartsWith("@"))
            {
                // The text between '@' and the first comma is the resource file. For example,
                // "@%SystemRoot%\system32\x.dll,-200" gives "%SystemRoot%\system32\x.dll", which
                // then becomes "C:\Windows\system32\x.dll".
                string path = sWrapper.DisplayName.Substring(1);
                path = path.Substring(0, path.IndexOf(",", StringComparison.Ordinal));

                if (path.ToLower().Contains("%systemroot%"))
                {
                    path = path.ToLower().Replace("%systemroot%", @"C:\Windows");
                }
                else
                {
                    // For other paths the service's own executable path is tried first. A match is
                    // added here and skips the description step below.
                    WmiService temp = wmiServices.Find(x => x.Path.Equals(sWrapper.PathToExecutable, StringComparison.CurrentCultureIgnoreCase));
                    if (temp != null)
                    {
                        sWrapper.DisplayName = temp.DisplayName;
                        sWrapper.DescriptionName = temp.Description;

                        servicesList.Add(sWrapper);
                        return true;
                    }
                }

                // Matches on either the resource path or the service name.
                WmiService s =
                    wmiServices.Find(x => x.Path.Equals(path, StringComparison.CurrentCultureIgnoreCase) || item.ServiceName.Equals(x.Name));

                if (s != null)
                {
                    sWrapper.DisplayName = s.DisplayName;
                    sWrapper.DescriptionName = s.Description;
                }
            }
            else if (string.IsNullOrEmpty(sWrapper.DisplayName))
            {
                // An empty name is filled from an entry with the same executable path or the same
                // service name.
                WmiService wmiService =
                    wmiServices.Find(x => x.Path.Equals(sWrapper.PathToExecutable, StringComparison.CurrentCultureIgnoreCase) || item.ServiceName.Equals(x.Name));

                if (wmiService != null)
                {
                    sWrapper.DisplayName = wmiService.DisplayName;
                    sWrapper.DescriptionName = wmiService.Description;
                }
            }

            // A description that still starts with '@' is resolved from the entry whose display
            // name matches the one now set.
            if (!string.IsNullOrEmpty(sWrapper.DescriptionName) && sWrapper.DescriptionName.StartsWith("@"))
            {
                WmiService ss = wmiServices.Find(x => sWrapper.DisplayName.Equals(x.DisplayName));

                if (ss != null)
                {
                    sWrapper.DescriptionName = ss.Description;
                }
            }
            return false;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // OK reports true only when a row was selected. Otherwise it closes as if cancelled.
            DialogResult = SelectedService != null;
            this.Close();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }



        private void dataGridServices_Selected(object sender, RoutedEventArgs e)
        {
            // DataGridCell has no public link to its row item, so the non-public RowDataItem
            // property is read by reflection. The cast holds because the grid is bound to
            // ServicesWrapper objects.
            PropertyInfo prop = ((DataGridCell)e.OriginalSource).GetType().GetProperty("RowDataItem", BindingFlags.NonPublic | BindingFlags.Instance);
            SelectedService = (ServicesWrapper)prop.GetValue(((DataGridCell)e.OriginalSource), null);
        }

        private void dataGridServices_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click closes the dialog only once a cell has been selected.
            if (SelectedService != null)
            {
                DialogResult = true;
                this.Close();
            }
        }
    }
}
