namespace AppvGenWpf.ActionsPoolWpf {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// ActionsPoolWindow
    /// </summary>
    public partial class ActionsPoolWindow : System.Windows.Window, System.IDisposable {

        public ActionsPoolWindow() {
            this.InitializeComponent();
            this.InitComponents();
        }

        private void InitComponents() {
            this.trialTextBlock.Text = string.Format(BusinessLayer.Common.Messaging.Messages.GetText("TRIAL_MES"), "Actions pool");
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e) {
            
            if(!Licensing.TordadexLicense.Details.IsLicensed) {
              
                       AdditionalForms.LicenseForm form = new AdditionalForms.LicenseForm("Actions pool");
            
                       form.Owner = this;
            
                       form.ShowDialog();
            }
            else
            {

                this.DialogResult = true;
                this.Close();

            }
        }

        private void buttonDelete_Click(object sender, System.Windows.RoutedEventArgs e) {
            if(this.DataGridItems.SelectedCells.Count > 0) {
                System.Collections.Generic.List<Tordadex.Sft.ActionsPool.XML.ActionsPoolItem> selectedItems = System.Linq.Enumerable.ToList<Tordadex.Sft.ActionsPool.XML.ActionsPoolItem>(System.Linq.Enumerable.Where<Tordadex.Sft.ActionsPool.XML.ActionsPoolItem>(ActionsPoolBindingHelper.Instance.Pool.ItemsList, (Tordadex.Sft.ActionsPool.XML.ActionsPoolItem r) => r.IsSelected));
                foreach (Tordadex.Sft.ActionsPool.XML.ActionsPoolItem item in selectedItems) {
                    ActionsPoolBindingHelper.Instance.Pool.ItemsList.Remove(item);
                }
            }
        }

        private void buttonEdit_Click(object sender, System.Windows.RoutedEventArgs e) {
            if(this.DataGridItems.SelectedCells.Count == 1) {
                Tordadex.Sft.ActionsPool.XML.ActionsPoolItem selectedItem = System.Linq.Enumerable.FirstOrDefault<Tordadex.Sft.ActionsPool.XML.ActionsPoolItem>(ActionsPoolBindingHelper.Instance.Pool.ItemsList, (Tordadex.Sft.ActionsPool.XML.ActionsPoolItem r) => r.IsSelected);
                using (ActionsPootEditorWindow editor = new ActionsPootEditorWindow(selectedItem, selectedItem.Name, selectedItem.Description, new System.Collections.ObjectModel.ObservableCollection<Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource>(selectedItem.ResourcesList))) {
                    editor.Owner = System.Windows.Window.GetWindow(this);
                    editor.ShowDialog();
                }
            }
        }

        private void buttonNew_Click(object sender, System.Windows.RoutedEventArgs e) {
            using (ActionsPootEditorWindow wnd = new ActionsPootEditorWindow()) {
                wnd.Owner = System.Windows.Window.GetWindow(this);
                wnd.ShowDialog();
                if (wnd.DialogResult.HasValue && wnd.DialogResult.Value) {
                    Tordadex.Sft.ActionsPool.XML.ActionsPoolItem actionsPoolItem = new Tordadex.Sft.ActionsPool.XML.ActionsPoolItem();
                    actionsPoolItem.Name = ActionsPoolEditorBindingHelper.Instance.Name;
                    actionsPoolItem.Description = ActionsPoolEditorBindingHelper.Instance.Description;
                    actionsPoolItem.ResourcesList = new System.Collections.ObjectModel.ObservableCollection<Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource>(System.Linq.Enumerable.ToList(ActionsPoolEditorBindingHelper.Instance.ResourceList));
                    ActionsPoolBindingHelper.Instance.Pool.ItemsList.Add(actionsPoolItem);
                }
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(AppvGenWpf.Configurations.GeneralConfig.BuyNowLink);
            }
            catch(System.Exception)
            {

            }
        }

        public void Refresh()
        {
                    if (this.DataGridItems != null && this.DataGridItems.Items.Count > 0)
                    {
                    try
                    {
                        this.DataGridItems.Items.Refresh();
                    }
                    catch (System.Exception)
                    {

                    }
                }
        }
        
        public void Dispose()
        {

        }
    }
}
