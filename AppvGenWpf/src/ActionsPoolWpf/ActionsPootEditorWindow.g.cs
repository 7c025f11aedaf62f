namespace AppvGenWpf.ActionsPoolWpf {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// ActionsPootEditorWindow
    /// </summary>
    public partial class ActionsPootEditorWindow : System.Windows.Window, System.IDisposable {

        private bool isEdit;
        private Tordadex.Sft.ActionsPool.XML.ActionsPoolItem SelectedItem;

        public ActionsPootEditorWindow()
        {
            this.InitializeComponent();
            ActionsPoolEditorBindingHelper.Instance.Name = null;
            ActionsPoolEditorBindingHelper.Instance.Description = null;
            ActionsPoolEditorBindingHelper.Instance.ResourceList = new System.Collections.ObjectModel.ObservableCollection<Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource>();
        }

        public ActionsPootEditorWindow(Tordadex.Sft.ActionsPool.XML.ActionsPoolItem selectedItem, string Name, string Description, System.Collections.ObjectModel.ObservableCollection<Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource> collection)
            : this() {
            ActionsPoolEditorBindingHelper.Instance.Name = Name;
            ActionsPoolEditorBindingHelper.Instance.Description = Description;
            ActionsPoolEditorBindingHelper.Instance.ResourceList = collection;
            this.isEdit = true;
            this.SelectedItem = selectedItem;
        }

        public void Dispose()
        {
            
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (isEdit && SelectedItem != null)
            {

                SelectedItem.Name = ActionsPoolEditorBindingHelper.Instance.Name;
                SelectedItem.ResourcesList = ActionsPoolEditorBindingHelper.Instance.ResourceList;
                SelectedItem.Description = ActionsPoolEditorBindingHelper.Instance.Description;

                if (this.Owner != null)
                {
                    var poolWindow = this.Owner as AppvGenWpf.ActionsPoolWpf.ActionsPoolWindow;

                    if (poolWindow != null)
                        poolWindow.Refresh();
                }

            }
            else
            {
                Tordadex.Sft.ActionsPool.XML.ActionsPoolItem actionsPoolItem = new Tordadex.Sft.ActionsPool.XML.ActionsPoolItem();

                actionsPoolItem.Name = ActionsPoolEditorBindingHelper.Instance.Name;
                actionsPoolItem.Description = ActionsPoolEditorBindingHelper.Instance.Description;
                actionsPoolItem.ResourcesList = new System.Collections.ObjectModel.ObservableCollection<Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource>(System.Linq.Enumerable.ToList(ActionsPoolEditorBindingHelper.Instance.ResourceList));

                ActionsPoolBindingHelper.Instance.Pool.ItemsList.Add(actionsPoolItem);
            }

            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            List<Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource> list = ActionsPoolEditorBindingHelper.Instance.ResourceList.Where(r => r.IsSelected).ToList();

            if (list.Count == 0)
            {
                foreach (var item in this.listBox1.SelectedItems)
                {
                    list.Add(item as Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource);
                }
            }

            foreach (Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource s in list)
            {
                ActionsPoolEditorBindingHelper.Instance.ResourceList.Remove(s);
            }
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            using (ResourceEditorWindow window = new ResourceEditorWindow())
            {
                window.Owner = System.Windows.Window.GetWindow(this);
                window.ShowDialog();
            } 
        }

        private void listBox1_Loaded(object sender, RoutedEventArgs e)
        {
            listBox1.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedItems.Count == 1)
            {
                Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource item = (Tordadex.Sft.ActionsPool.XML.ActionsPoolItemResource)this.listBox1.SelectedItem;

                using (ResourceEditorWindow window = new ResourceEditorWindow(item, item.Type, item.Timing, item.Event, item.Wait,
                    item.Protect, item.Source, item.Destination, item.CmdLine))
                {
                    window.Owner = System.Windows.Window.GetWindow(this);
                    window.ShowDialog();
                } 
            }
        }

        public void Refresh()
        {
            if (this.listBox1 != null && this.listBox1.Items.Count > 0)
            {
                try
                {
                    this.listBox1.Items.Refresh();
                }
                catch (System.Exception)
                {
                    
                }
            }
        }
    }
}
