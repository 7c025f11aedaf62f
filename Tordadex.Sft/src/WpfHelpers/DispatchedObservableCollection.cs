/*
 * An ObservableCollection whose CollectionChanged and PropertyChanged events run through two
 * DispatchEvent wrappers instead of the base events. The event accessors store each handler in the
 * matching wrapper, and the overridden On methods hand every change to that wrapper's Fire.
 * Handlers attached to these events are therefore reached only through the wrappers. Add takes a
 * lock on sync around the base insert.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Tordadex.Sft.WpfHelpers
{
    public class DispatchedObservableCollection<Titem> : ObservableCollection<Titem>
    {
        private object sync = new object(); //sync lock object for thread synchronized access to collection
        private DispatchEvent collectionChanged = new DispatchEvent(); //wrapper for collection changed event
        private DispatchEvent propertyChanged = new DispatchEvent();   //wrapper for property changed event

        public DispatchedObservableCollection()
        {
            sync = new object();
        }
        public DispatchedObservableCollection(List<Titem> list) : base(list)
        {
        }

        public DispatchedObservableCollection(IEnumerable<Titem> collection) : base(collection)
        {
        }

        public DispatchedObservableCollection(Dispatcher dispatcher)
        {
        }
        /// <summary>
        /// Does not call the base method, so the change reaches subscribers only through the
        /// wrapper's Fire.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            collectionChanged.Fire(this, e);
        }
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            propertyChanged.Fire(this, e);
        }
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { collectionChanged.Add(value); }
            remove { collectionChanged.Remove(value); }
        }
        protected override event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged.Add(value); }
            remove { propertyChanged.Remove(value); }
        }
        /// <summary>
        /// Because new hides Add rather than overriding it, the lock applies only to calls made
        /// through this type, not through a base-class or interface reference.
        /// </summary>
        public new void Add(Titem item)
        {
            lock (sync)
            {
                base.Add(item);
            }
        }
    }
}
