using System;
using System.Collections.Generic;
using Docu_Generator.Common.Model;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The screenshots of the scenario being recorded or converted, in their order; each change is
    /// reported with ScreenshotArgs.
    /// </summary>
    public class ScreenshotRepository
    {
        /// <summary>
        /// The one repository the program shares, created with the type.
        /// </summary>
        private static readonly ScreenshotRepository instance = new ScreenshotRepository();

        private readonly List<ScreenshotItem> items = new List<ScreenshotItem>();

        public static ScreenshotRepository Instance
        {
            get { return instance; }
        }

        public event EventHandler ScreenshotAdded;

        public event EventHandler ScreenshotRemoved;

        public int Count
        {
            get { return this.items.Count; }
        }

        public IList<ScreenshotItem> Items
        {
            // A read-only view, so changes go through Add and Remove, which raise the events.
            get { return this.items.AsReadOnly(); }
        }

        public void Add(ScreenshotItem item)
        {
            this.items.Add(item);
            Raise(this.ScreenshotAdded, item);
        }

        public void Remove(ScreenshotItem item)
        {
            // Removing an item that is not in the list raises no event.
            if (this.items.Remove(item))
            {
                Raise(this.ScreenshotRemoved, item);
            }
        }

        public void Clear()
        {
            // Clearing raises neither event.
            this.items.Clear();
        }

        private void Raise(EventHandler handler, ScreenshotItem item)
        {
            if (handler != null)
            {
                // Handlers run on the caller's thread, after the list has changed.
                handler(this, new ScreenshotArgs { Item = item });
            }
        }
    }
}
