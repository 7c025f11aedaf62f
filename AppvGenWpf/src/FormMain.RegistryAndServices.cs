/*
 * Backs the registry search and the services tab of the main window. On the registry side, keys
 * are gathered into `nodes` by a name prefix, and tree containers are found for items. Grid keys
 * are routed to the context-menu handlers, and Ctrl+F opens a find window that calls back into
 * findNextRegistry. The services list is driven by the
 * `\REGISTRY\MACHINE\SYSTEM\CurrentControlSet\Services` key of the virtual registry, whose
 * "sft-managed-services" subkey names which sibling service keys are shown. Each list item carries
 * its service wrapper in Tag, and the property editors bind to it. Adding or removing a service
 * edits both the service key and its managed entry, then redraws the registry and sets IsSaved to
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppvGenWpf.AdditionalForms;
using Tordadex.Sft;
using Tordadex.Sft.Process;
using System.Windows.Threading;
using Microsoft.Win32;
using System.ServiceProcess;
using AppvGenWpf.VirtualServices;
using AppvGenWpf.VirtualServices.WpfForms;
using System.Management;
using Tordadex.Sft.Process.OSD;
using AppvGenWpf.VirtualRegistry;
using BusinessLayer.Common.Configurations;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using BusinessLayer.Common;
using BusinessLayer.Common.Messaging;
using BusinessLayer.Snapshots;
namespace AppvGenWpf
{
    public partial class FormMain : Window
    {
        #region Registry


        /// <summary>
        /// Appends to `nodes` every key under `node` whose short name starts with `c`, ignoring
        /// case; for example, "so" matches both "Software" and "SOUND". A null `node` means the
        /// first tree item. Children are visited last to first. The walk of a level ends at the
        /// first child that is not a key. Only expanded keys are descended into, so collapsed
        /// branches are never searched.
        /// </summary>
        private void findAllNodesForOneKeyReg(SftKeyEntity node, string c)
        {
            if (node==null)
                node = (SftKeyEntity)treeViewRegistry.Items[0];
            foreach (var r in Enumerable.Reverse(node.RegisterEntities))
            {      
                SftKeyEntity node1;
                node1=r as SftKeyEntity;if (node1==null) return;
              if (r.ShortName.ToUpper().StartsWith(c.ToUpper())){
                    // Each match is stored by full name and parent name, with isUsed starting
                    // false.
                    nodes.Add(new Nodes(){name = r.Name,parent = r.Parent.Name,isUsed = false});
                  }         
                if (node1 != null && node1.IsExpanded)
                    findAllNodesForOneKeyReg(node1, c);
            }
        }

        /// <summary>
        /// Searches depth-first for the container of `item`: first among the direct children, then
        /// by recursing into each child container that exists. ContainerFromItem returns null for
        /// items whose containers have not been generated, such as those under collapsed nodes.
        /// Such branches are skipped, so the result can be null even when the item is in the model.
        /// </summary>
        private TreeViewItem FindTreeViewItemReg(TreeViewItem treeViewItem, SftKeyEntity item)
        {
            if (treeViewItem == null) return null;
            var tabItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (tabItem != null) return tabItem;

            foreach (object o in treeViewItem.Items)
            {
                TreeViewItem tab = treeViewItem.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
                if (tab != null)
                {
                    tabItem = FindTreeViewItemReg(tab, item);
                    if (tabItem != null) return tabItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Maps keys to the same handlers the context menu uses: F4 modifies, F2 renames and Delete
        /// deletes the value. A null is passed as the event args, so those handlers get no
        /// RoutedEventArgs. F3 has a case but takes no action.
        /// </summary>
        private void dataGridRegistry_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
               
                case (Key.F4):
                    contextMenuRegValModify_Click(sender, null);
                    break;
                case (Key.F2):
                    contextMenuRegValRename_Click(sender, null);
                    break;
                case (Key.Delete):
                    contextMenuRegValDelete_Click(sender, null);
                    break;
                case (Key.F3):
                    break;
            }
        }
        private void registryMainTAb_KeyDown(object sender, KeyEventArgs e)
        {
            // Acts only while left Ctrl is held and an sft or diff file is loaded. Each press
            // creates a new, non-modal find window owned by this one.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) &&
                (e.Key == Key.F) && (sftOrDiffLoaded))
            {
                FindRegistry fr = new FindRegistry();
                fr.FindNext = new FindNextRegDeledate(findNextRegistry);
                fr.Owner = this;
                fr.ShowInTaskbar = false;
                fr.Show();
            }
        }
        /// <summary>
        /// Callback for the find window. It brings the registry tab forward and selects the root
        /// Register entity when the tree has no selection. It then delegates the search to
        /// Register.FindNext, passing the search options through and starting with `go` set to
        /// false. A hit is expanded and returned; no hit returns null.
        /// </summary>
        private SftRegisterEntity findNextRegistry(string Text, bool inKeys, bool inValues, bool inData, bool matchWhole, bool matchCase)
        {
            registryMainTAb.IsSelected = true;
            if (treeViewRegistry.SelectedItem == null)
            {
                EntitiesContainer.Entities.Register.IsSelected = true;
            }


            SftRegisterEntity selectedRegEnt = null;
            // Full-row selection is set before the search so a found value can be shown as a whole
            // row.
            dataGridRegistry.SelectionUnit = DataGridSelectionUnit.FullRow;
            bool go = false;
            selectedRegEnt = EntitiesContainer.Entities.Register.FindNext(EntitiesContainer.Entities.Register, Text, ref go, inKeys, inValues, inData, matchWhole, matchCase);
            if (selectedRegEnt != null)
            {
                selectedRegEnt.Expand();
                return selectedRegEnt;
            }
            return null;
        }
        /// <summary>
        /// Occurs when user click right button on the mouse.It highlighting field where click was occured.
        /// </summary>
        private void treeViewRegistry_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selecting and focusing the item found from the click's source makes it the tree's
            // SelectedItem before any context menu handler reads it. Clicks that resolve to no
            // tree item change nothing.
            TreeViewItem treeViewItem =
                    VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
            }
        }
        #endregion
        #region Services
        /// <summary>
        /// Read-only view of the list that CreateWmiService fills.
        /// </summary>
        public List<WmiService> WmiServices
        {
            get { return wmiServices; }
        }
        /// <summary>
        /// Returns the service keys that are listed by short name under "sft-managed-services" and
        /// also exist as a subkey of the Services key. If either key is missing, the list is empty.
        /// </summary>
        private List<SftKeyEntity> GetServices()
        {
            List<SftKeyEntity> services = new List<SftKeyEntity>();
            SftKeyEntity currentcontrollset =
              EntitiesContainer.GetAllKeys().Find(delegate(SftKeyEntity key)
              {
                  return key.Name.
            Equals(@"\REGISTRY\MACHINE\SYSTEM\CurrentControlSet\Services", StringComparison.CurrentCultureIgnoreCase);
              }
          );

            // For example, a managed entry "Spooler" with a matching "Spooler" key under Services
            // is returned; a managed entry with no matching key is skipped. Managed entries that
            // are values rather than keys are ignored.
            if (currentcontrollset != null && currentcontrollset["sft-managed-services"] != null)
                foreach (SftRegisterEntity service in ((SftKeyEntity)(currentcontrollset["sft-managed-services"])).RegisterEntities)
                    if ((service is SftKeyEntity) && ((currentcontrollset[service.ShortName] as SftKeyEntity) != null))
                        services.Add((SftKeyEntity)(currentcontrollset[service.ShortName]));
            return services;
        }
        /// <summary>
        /// Fills the services list. It enables the add button and the group box, then builds the
        /// same managed-service set as GetServices. It runs the WMI query configured as
        /// "WQLServices" and adds one list item per service. Items are appended to listViewServices
        /// without clearing it first.
        /// </summary>
        private void DisplayVirtualServices()
        {
            buttonServicesAdd.IsEnabled = true;
            groupBoxServices.IsEnabled = true;
            List<SftKeyEntity> services = new List<SftKeyEntity>();
            SftKeyEntity currentcontrollset;
            currentcontrollset =
              EntitiesContainer.GetAllKeys().Find(delegate(SftKeyEntity key)
              {
                  return key.Name.
            Equals(@"\REGISTRY\MACHINE\SYSTEM\CurrentControlSet\Services", StringComparison.CurrentCultureIgnoreCase);
              }
          );

            if (currentcontrollset != null && currentcontrollset["sft-managed-services"] != null)
                foreach (SftRegisterEntity service in ((SftKeyEntity)(currentcontrollset["sft-managed-services"])).RegisterEntities)
                    if ((service is SftKeyEntity) && ((currentcontrollset[service.ShortName] as SftKeyEntity) != null))
                        services.Add((SftKeyEntity)(currentcontrollset[service.ShortName]));


            IEnumerable<SnapshotConfiguration.WmiSelect> wqlsi =
                        SnapshotConfiguration.WmiSelects.Where(wql => wql.Name.CompareTo("WQLServices") == 0);
            CreateWmiService(wqlsi);
            // Items are ordered by the key's short name, not by the display name shown.
            foreach (SftKeyEntity service in services.OrderBy(a => a.ShortName).ToList())
            {
                // The label is the service key's DisplayName value. When that value is absent,
                // Content is null.
                ListBoxItem lbiService = new ListBoxItem
                {
                    Content = (string)service.GetValue("DisplayName")
                  };

                lbiService.Tag = new ServicesWrapper(service);

                // A null Content becomes an empty string here before it is stored as
                // ContentStringFormat.
                var displname = lbiService.Content == null ? string.Empty : lbiService.Content.ToString();
                lbiService.ContentStringFormat = displname;
                listViewServices.Items.Add(lbiService);  
            }
        }
        /// <summary>
        /// Runs only the Select text of the first configured query, and does nothing when none is
        /// configured. The query runs synchronously, and each returned object is appended to
        /// wmiServices, which is not cleared here. Calling this twice therefore doubles the
        /// entries.
        /// </summary>
        private void CreateWmiService(IEnumerable<SnapshotConfiguration.WmiSelect> wqlsi)
        {
            if (wqlsi.Any())
            {
                ManagementObjectSearcher mosWindowsServices = new ManagementObjectSearcher(wqlsi.FirstOrDefault().Select);
                object description, displayName, name, serviceType, pathName, startMode, startName, errorControl, acceptPause, caption;
                WmiService objService;
                foreach (ManagementObject queryObj in mosWindowsServices.Get())
                {   
                    // Missing WMI properties are replaced by empty strings so the ToString calls
                    // below do not fail on null. Non-string values are stored as their ToString
                    // text.
                    description = queryObj["Description"] == null ? "" : queryObj["Description"];
                    displayName = queryObj["DisplayName"] == null ? "" : queryObj["DisplayName"];
                    name = queryObj["Name"] == null ? "" : queryObj["Name"];
                    serviceType = queryObj["ServiceType"] == null ? "" : queryObj["ServiceType"];
                    pathName = queryObj["PathName"] == null ? "" : queryObj["PathName"];
                    startMode = queryObj["StartMode"] == null ? "" : queryObj["StartMode"];
                    startName = queryObj["StartName"] == null ? "" : queryObj["StartName"];
                    errorControl = queryObj["ErrorControl"] == null ? "" : queryObj["ErrorControl"];
                    acceptPause = queryObj["AcceptPause"] == null ? "" : queryObj["AcceptPause"];
                    caption = queryObj["Caption"] == null ? "" : queryObj["Caption"];

                    objService = new WmiService()
                    {
                        Name = name.ToString(),
                        DisplayName = displayName.ToString(),
                        Type = serviceType.ToString(),
                        Path = pathName.ToString(),
                        Description = description.ToString(),
                        StartMode = startMode.ToString(),
                        StartName = startName.ToString(),
                        ErrorControl = errorControl.ToString(),
                        AcceptPause = acceptPause.ToString(),
                        Caption = caption.ToString()
                    };
                    wmiServices.Add(objService);
                }
            }
        }

        /// <summary>
        /// When a list item is selected, the four property editors get its ServicesWrapper as
        /// DataContext, so their bindings edit that service directly. The account radio buttons
        /// follow LogOnAs. An exact, case-sensitive "LocalSystem" picks the local system account
        /// and disables the user box. Any other value picks the user account and shows the value.
        /// </summary>
        private void ListViewServicesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listViewServices.SelectedItem as ListBoxItem != null)
            {

                groupBoxServiceProperties.IsEnabled = true;
                labelServiceName.Content = ((ListBoxItem)(listViewServices.SelectedItem)).Content;

                textBoxServiceDisplayName.DataContext = (ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag;
                comboBoxServiceStartupType.DataContext = (ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag;
                textBoxServiceDescription.DataContext = (ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag;
                textBoxServicePathToExecutable.DataContext = (ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag;

                if (((ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag).LogOnAs.Equals("LocalSystem"))
                {
                    radioButtonServiceLocalSystemAccount.IsChecked = true;
                    textBoxServiceUserAccount.Clear();
                    textBoxServiceUserAccount.IsEnabled = false;
                }
                else
                {
                    radioButtonServiceUserAccount.IsChecked = true;
                    textBoxServiceUserAccount.IsEnabled = true;
                    // The text is set after the radio button is checked, because
                    // radioButtonServiceUserAccount_Checked blanks the box when it runs.
                    textBoxServiceUserAccount.Text = ((ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag).LogOnAs;
                }


            }
            // The remove button is enabled exactly when an item is selected, including after the
            // selection is cleared.
            buttonServicesRemove.IsEnabled = (listViewServices.SelectedItem == null) ? false : true;

        }

        /// <summary>
        /// Writes "LocalSystem" into the selected wrapper. The cast expects a selected item and
        /// fails without one.
        /// </summary>
        private void radioButtonServiceLocalSystemAccount_Checked(object sender, RoutedEventArgs e)
        {
            textBoxServiceUserAccount.Clear();
            textBoxServiceUserAccount.IsEnabled = false;

            ((ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag).LogOnAs = "LocalSystem";
        }

        /// <summary>
        /// Only empties and enables the box. LogOnAs is then updated by
        /// textBoxServiceUserAccount_TextChanged as text is typed.
        /// </summary>
        private void radioButtonServiceUserAccount_Checked(object sender, RoutedEventArgs e)
        {
            textBoxServiceUserAccount.IsEnabled = true;
            textBoxServiceUserAccount.Text = "";
        }

        /// <summary>
        /// Every edit is copied straight into LogOnAs of the selected wrapper. With no selection,
        /// the text is not stored.
        /// </summary>
        private void textBoxServiceUserAccount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (listViewServices.SelectedItem != null)
                ((ServicesWrapper)((ListBoxItem)listViewServices.SelectedItem).Tag).LogOnAs = textBoxServiceUserAccount.Text;
        }

        /// <summary>
        /// Looks up the Services key before showing the selection dialog. On OK, it adds the chosen
        /// service to the list and to the virtual registry, then redraws the registry and marks the
        /// document unsaved. There are three cases. If Services and its managed list both exist,
        /// the service key and a managed entry are added. If Services exists without the list,
        /// RegistryParser creates the list with the entry. If Services itself is missing, it is
        /// created first, and then the list and the service key are added.
        /// </summary>
        private void buttonServicesAdd_Click(object sender, RoutedEventArgs e)
        {
            SftKeyEntity currentcontrollset =
             EntitiesContainer.GetAllKeys().Find(delegate(SftKeyEntity key)
             {
                 return key.Name.
           Equals(@"\REGISTRY\MACHINE\SYSTEM\CurrentControlSet\Services", StringComparison.CurrentCultureIgnoreCase);
             }
         );
            SelectService ss = new SelectService(this);
            if (ss.ShowDialog() == true)
            {
                // A null DisplayName becomes an empty string so the list item has text.
                ss.SelectedService.DisplayName = ss.SelectedService.DisplayName == null ? string.Empty : ss.SelectedService.DisplayName;
                ListBoxItem lbiService = new ListBoxItem
                {
                    Content = ss.SelectedService.DisplayName
                };
                lbiService.Tag = ss.SelectedService;

                if (listViewServices != null)
                    listViewServices.Items.Add(lbiService);

                if (currentcontrollset != null)
                {
                    // The second argument of AddKey is passed as true in every case here.
                    currentcontrollset.AddKey(ss.SelectedService.ServiceKey, true);
                    if (currentcontrollset["sft-managed-services"] != null)
                    {
                        // The managed entry is a new key built from the service key with its
                        // entities cleared. GetServices reads only its ShortName, which must match
                        // the service key's short name.
                        SftKeyEntity managedakey = new SftKeyEntity(ss.SelectedService.ServiceKey);
                        managedakey.RegisterEntities.Clear();
                        ((SftKeyEntity)(currentcontrollset["sft-managed-services"])).AddKey(managedakey, true);
                    }
                    else
                    {
                        SftKeyEntity managedakey = new SftKeyEntity(ss.SelectedService.ServiceKey);
                        // The new key is attached to the Services key only when the constructor
                        // left Parent null.
                        if (managedakey.Parent == null)
                            managedakey.Parent = currentcontrollset;
                        managedakey.RegisterEntities.Clear();
                        RegistryParser.createSftManagedServicesKey(currentcontrollset, managedakey);
                    }
                }
                else
                {
                    // createservices key too
                    currentcontrollset = RegistryParser.createServicesKey();
                    SftKeyEntity managedakey = new SftKeyEntity(ss.SelectedService.ServiceKey);
                    if (managedakey.Parent == null)
                        managedakey.Parent = currentcontrollset;
                    managedakey.RegisterEntities.Clear();
                    RegistryParser.createSftManagedServicesKey(currentcontrollset, managedakey);
                    currentcontrollset.AddKey(ss.SelectedService.ServiceKey, true);
                }
                DisplayVirtualRegistry();
                IsSaved = false;
            }
        }

        private void buttonServicesRemove_Click(object sender, RoutedEventArgs e)
        {
            // Prompts with the first selected item's text, so the method expects a selection; the
            // remove button is disabled otherwise. Once the user has answered Yes with the
            // remember option, later removals skip the dialog. Only a Yes answer removes the
            // service, and it also stores the remember flag. The editors are cleared when the list
            // is empty or nothing is selected.
            string yesIfForThisHelpContentString = String.Format(Messages.GetText("DIAL_DEL_SOM_Serv"),
                (listViewServices.SelectedItems[0] as ListBoxItem).Content.ToString());
            string diaglogHeader = String.Format(Messages.GetText("DIAL_DEL"));
            deleteDialogBox = new DeleteDialogBox(diaglogHeader,
                yesIfForThisHelpContentString,
                (listViewServices.SelectedItems[0] as ListBoxItem).Content.ToString(),
                DeleteType.Servises);
            deleteDialogBox.Owner = this;
            deleteDialogBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (servicesRememberAnswer)
            {
                RemoveSelectedService();
            }
            else
            {
                deleteDialogBox.ShowDialog();
                if (deleteDialogBox.DialogResult == true)
                {
                    DeleteAnswerType dialogBoxAswerType = deleteDialogBox.GetAnswerType();
                    if (dialogBoxAswerType == DeleteAnswerType.Yes)
                    {
                        servicesRememberAnswer = deleteDialogBox.ServisesRememberAnswer;
                        RemoveSelectedService();
                    }
                }
            }
            if (listViewServices.Items.Count == 0 || listViewServices.SelectedItems.Count == 0)
            {
                clearServicesFields();
            }
        }

        /// <summary>
        /// Removes every selected service, one per pass. Each pass deletes the key from Services
        /// and from "sft-managed-services" by short name, and removes the list item. It then
        /// disables the property group and redraws the registry. The code expects both keys to
        /// exist, as they do for items that came from them or were added by
        /// buttonServicesAdd_Click.
        /// </summary>
        private void RemoveSelectedService()
        {
            while (listViewServices.SelectedItems.Count != 0)
            {
                SftKeyEntity currentcontrollset =
                EntitiesContainer.GetAllKeys().Find(delegate(SftKeyEntity key)
                {
                    return key.Name.
              Equals(@"\REGISTRY\MACHINE\SYSTEM\CurrentControlSet\Services", StringComparison.CurrentCultureIgnoreCase);
                }
            );

                object servicename = ((ListBoxItem)listViewServices.SelectedItems[0]).Content;
                SftKeyEntity service = ((ServicesWrapper)(((ListBoxItem)(listViewServices.SelectedItems[0])).Tag)).ServiceKey;
                currentcontrollset.RemoveSubKeyByShortName(service.ShortName);
                ((SftKeyEntity)(currentcontrollset["sft-managed-services"])).RemoveSubKeyByShortName(service.ShortName);

                // SelectedItem is the same item as SelectedItems[0]. Removing it drops it from the
                // selection, which moves the loop forward and ends it when the selection is empty.
                listViewServices.Items.Remove(listViewServices.SelectedItem);
                groupBoxServiceProperties.IsEnabled = false;
                if (listViewServices.Items.Count == 0)
                {
                    // With no items left, the remove button is turned off here as well.
                    buttonServicesRemove.IsEnabled = false;
                }
                DisplayVirtualRegistry();
                IsSaved = false;
            }
        }

        /// <summary>
        /// Empties the text editors and the name label. The radio buttons and the editors'
        /// DataContext are left unchanged.
        /// </summary>
        public void clearServicesFields()
        {
            textBoxServiceUserAccount.Clear();
            textBoxServiceDescription.Clear();
            textBoxServiceDisplayName.Clear();
            textBoxServicePathToExecutable.Clear();
            labelServiceName.Content = "";
        }
        #endregion
    }
}
