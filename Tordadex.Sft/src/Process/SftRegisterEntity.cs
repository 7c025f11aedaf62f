/*
 * Models one entry in a tree whose Name is a full backslash-separated path, with ShortName derived
 * relative to the Parent key entity. It supports inline renaming: EditingMode swaps which of the
 * text block or text box is visible and snapshots the short name, and deselecting the entry while
 * editing restores that snapshot. Every change is announced through RaisePropertyChanged for
 * binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics;

namespace Tordadex.Sft.Process
{
    public class SftRegisterEntity : INotifyPropertyChanged
    {
        #region Members


        private bool editingMode = false;
        private bool isSelected = false;
        private bool isVirtualize = false;
        /// <summary>
        /// Short name captured when editing starts; it is null whenever the entry is not in editing
        /// mode.
        /// </summary>
        private string oldName;


        #endregion

        public bool IsDeleted
        {
            get;
            set;
        }

        public SftKeyEntity Parent { get; set; }

        public bool HasParent
        {
            get
            {
                return (this.Parent != null);
            }
        }

        public string ParentKeyPath
        {
            get
            {
                if (!HasParent)
                    return string.Empty;

                return Parent.Name;
            }
        }

        public bool EditingMode
        {
            get
            {
                return editingMode;
            }
            set
            {
                if (editingMode != value)
                {
                    editingMode = value;

                    if (editingMode)
                        oldName = ShortName;
                    else
                        oldName = null;

                    // Only the two visibility properties are announced here; no notification for
                    // EditingMode itself is raised.
                    RaisePropertyChanged("TextBlockVisibility");
                    RaisePropertyChanged("TextBoxVisibility");

                }


            }
        }


        public Visibility TextBlockVisibility
        {
            get
            {
                return editingMode ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility TextBoxVisibility
        {
            get
            {
                return editingMode ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;

                    if (!isSelected)
                    {
                        // The restore must run before EditingMode is cleared below, because
                        // clearing it sets oldName to null.
                        if(this.EditingMode)
                        {
                            // Writes the backing field directly, bypassing the Name setter, so
                            // both notifications are raised by hand.
                            name = OldName;
                            RaisePropertyChanged("ShortName");
                            RaisePropertyChanged("Name");
                        }

                        EditingMode = false;
                    }

                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public string OldName
        {
            get
            {
                return this.oldName;
            }
        }

        public bool IsVirtualize
        {
            get
            {
                return isVirtualize;
            }
            set
            {
                if (isVirtualize != value)
                {
                    isVirtualize = value;
                    RaisePropertyChanged("IsVirtualize");
                }
            }
        }



        #region Virtual properties

        protected string name;
        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public virtual string ShortName
        {
            get
            {
                // With Parent.Name "\A\B" and Name "\A\B\C" this yields "C". Replace removes every
                // occurrence of the text, not just a leading one.
                if (HasParent)
                    return Name.Replace(Parent.Name + "\\", "");

                // Without a parent every backslash is removed, so "\C" becomes "C".
                return Name.Replace("\\", "");

            }
            set
            {
                // Rebuilds the full path from the parent's name. For example, value "D" under
                // parent "\A" gives "\A\D", and a root entry gives "\D".
                if (HasParent)
                    Name = Parent.Name + "\\" + value;
                else
                    Name = "\\" + value;

                // The Name setter has already raised "Name" if the value changed; this raises
                // "ShortName" unconditionally.
                RaisePropertyChanged("ShortName");
            }
        }

        public VRDAttribs attributes { get; set; }
        
        public RegistryEntryType entryType { get; set; }

        #endregion


        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Walks up the parent chain and sets IsExpanded on each key entity it reaches. The
        /// recursion stops at the first entry with no Parent.
        /// </summary>
        public void Expand()
        {
            if (this is SftKeyEntity)
                (this as SftKeyEntity).IsExpanded = true;
            
            if (HasParent)
                Parent.Expand();
        }
        
        #region INotifyPropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An exception thrown by a handler ends the rest of that invocation, is written to debug
        /// output and is not rethrown to the caller.
        /// </summary>
        internal virtual void RaisePropertyChanged( string PropertyName )
        {
            if (PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("RaisePropertyChanged: " + ex);
                }
            }
        }

        #endregion
        
    }
}
