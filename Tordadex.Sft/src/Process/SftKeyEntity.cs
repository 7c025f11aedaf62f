/*
 * Models a registry key in an in-memory tree. Each key holds one mixed list of child keys and
 * values, and exposes two sorted, filtered WPF views over that list for binding. Lookups walk the
 * tree by short name, full name or path. A find-next search resumes after whatever entry is
 * currently selected. Because the views wrap a plain List, changes become visible only after a
 * Refresh, which the mutating methods perform unless told not to. Setting a key as overridden
 * rewrites its attributes and pushes the flag down to nested keys.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Tordadex.Sft.Process
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using Tordadex.Sft.Helpers;

    public class SftKeyEntity : SftRegisterEntity
    {
        #region Fields

        /// <summary>
        /// Backing field for IsExpanded; the setter changes it only when the value differs, so a
        /// change notification fires once per real change.
        /// </summary>
        bool isExpanded;
        /// <summary>
        /// Cached override flag. The Overriden getter rewrites it from the attributes on every
        /// read, and the setter compares against it before changing anything.
        /// </summary>
        bool overriden;
        /// <summary>
        /// View over RegisterEntities showing only child keys, built in InitSubEntities. It does
        /// not track list changes by itself and must be refreshed after edits.
        /// </summary>
        private ListCollectionView keys;
        /// <summary>
        /// View over the same RegisterEntities list showing only values, sorted by Name; like the
        /// keys view it needs an explicit Refresh after the list changes.
        /// </summary>
        private ListCollectionView values;
        #endregion Fields

        #region Properties


        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Cache for the composed full name, used only when RegistryHelper.NormalMode is false.
        /// ShortName's setter patches its last segment so it stays in step with renames.
        /// </summary>
        private string _name;

        public override string Name
        {
            get
            {
                // Outside normal mode the full name is composed once and reused; in normal mode it
                // is rebuilt on every read, so a changed ParentKeyPath shows up at once. Example:
                // ParentKeyPath HKLM\Software and name App give HKLM\Software\App.
                if (!RegistryHelper.NormalMode)
                {
                    if (string.IsNullOrEmpty(_name))
                    {
                        _name = this.ParentKeyPath + "\\" + this.name;
                    }
                    return _name;
                }
                else
                {
                    return this.ParentKeyPath + "\\" + this.name;
                }
                
                
            }
        }

        public override string ShortName
        {
            get
            {
                return name;
            }
            set
            {
                // Only the text after the last backslash is kept, so a full path can be assigned:
                // HKLM\Software\App stores App. If the full name is cached, its last segment is
                // replaced with the new short name to match.
                if (this.name != value && (!String.IsNullOrEmpty(value)))
                {
                    this.name = value.Substring(value.LastIndexOf("\\") + 1);
                    if (_name != null) _name = _name.Substring(0, _name.LastIndexOf("\\") + 1) + this.name;
                    RaisePropertyChanged("ShortName");
                }
                else
                {
                    // Reached when the value is unchanged, empty or null. With a cached full name
                    // only its last segment is rewritten, and the stored short name stays as it
                    // was: cached A\B with an empty value becomes A\.
                    if (value != null && _name != null)
                    {
                        var arNames = _name.Split("\\".ToCharArray());
                        arNames[arNames.Length - 1] = value.Substring(value.LastIndexOf("\\") + 1);
                        _name = string.Join("\\", arNames);
                    }
                    else if (value != null)
                    {
                        // Without a cache the short name is set directly; for an empty value this
                        // stores an empty name.
                        this.name = value.Substring(value.LastIndexOf("\\") + 1);
                    }
                    
                    
                }
            }
        }

        public Boolean IsOverridenCheckBoxEnabled
        {
            get
            {
                // True only for keys whose parent itself has a parent and is not overridden, so
                // direct children of the root and children of overridden keys get a disabled check
                // box.
                return this.HasParent && (this.Parent.HasParent && !this.Parent.Overriden);
            }
        }
        /// <summary>
        /// Single mixed list of child keys and values. Both views wrap the list object that existed
        /// when InitSubEntities ran, so replacing the list through this setter leaves the views on
        /// the old one.
        /// </summary>
        public List<SftRegisterEntity> RegisterEntities { get; set; }

        public ListCollectionView Keys
        {
            get 
            {
                return this.keys;
            }
        }

        public ListCollectionView Values
        {
            get
            {
                return this.values;
            }
        }

        /// <summary>
        /// Returns the first direct child, key or value, whose short name matches ignoring case, or
        /// null when none does.
        /// </summary>
        public SftRegisterEntity this[string shortName]
        {
            get
            {
                return this.RegisterEntities.FirstOrDefault(a => a.ShortName.Equals(shortName, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        #endregion Properties       

        #region dispatcher

        /// <summary>
        /// Converts a key into its default value entry, or null when HasValue finds no value named
        /// (Default). HasValue ignores case for that name, while the lookup that follows compares
        /// it exactly.
        /// </summary>
        public static explicit operator SftValueEntity(SftKeyEntity obj)
        {
            if (obj.HasValue("(Default)") == -1)
            {
                return null;
            }
            else
            {
                return obj.RegisterEntities.Find(item => (item.entryType == RegistryEntryType.RegistryValue) && item.Name.Equals("(Default)")) as
                                             SftValueEntity;
            }

        }
        #endregion dispatcher

        /// <summary>
        /// Initializes a new instance of the <see cref="SftKeyEntity"/> class.
        /// </summary>
        public SftKeyEntity()
            : base()
        {
            // The list must exist before InitSubEntities, which builds both views over it.
            this.RegisterEntities = new List<SftRegisterEntity>();
            InitSubEntities();
        }

        /// <summary>
        /// Copies the entry type and attributes, and passes obj.Name through the ShortName setter,
        /// which keeps only the text after the last backslash. The child list is a new list holding
        /// the same entity objects, so adding or removing children on one key leaves the other's
        /// list unchanged while the children themselves stay shared. Parent is not copied.
        /// </summary>
        public SftKeyEntity(SftKeyEntity obj)
            : base()
        {
            this.entryType = obj.entryType;
            this.attributes = obj.attributes;
            this.ShortName = obj.Name;

            this.RegisterEntities = new List<SftRegisterEntity>(obj.RegisterEntities);
            InitSubEntities();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SftKeyEntity"/> class.
        /// </summary>
        /// <param name="fullName">Full name of the directory.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="sub">The sub.</param>
        public SftKeyEntity(string fullName, SftKeyEntity parent, SftRegisterEntity sub = null)
        {
            // A new key starts with the VirtualValue attribute and a short name cut from the full
            // path; for example, HKCU\Software\App gives App.
            this.attributes = VRDAttribs.VirtualValue;
            this.entryType = RegistryEntryType.RegistryKey;
            this.ShortName = fullName.Substring(fullName.LastIndexOf("\\") + 1);
            this.Parent = parent;
            

            // An optional first child is placed in the list before the views are built over it.
            if (sub != null)
                this.RegisterEntities = new List<SftRegisterEntity> { sub };
            else
                this.RegisterEntities = new List<SftRegisterEntity>();

            InitSubEntities();

            if (overriden != this.Overriden)
                this.Overriden = overriden;

        }

        /// <summary>
        /// Finds the key by full path.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <returns></returns>
        public SftRegisterEntity FindKeyByFullPath(string FullPath)
        {
            // Matches this key or one of its direct child keys by full name, ignoring case.
            // Grandchildren are not searched, and null comes back when nothing matches or there
            // are no children.
            if (this.Name.Equals(FullPath, StringComparison.CurrentCultureIgnoreCase))
            {
                return this;
            }
            else
            {
                if (RegisterEntities != null && RegisterEntities.Count > 0)
                {

                    return RegisterEntities.FirstOrDefault(r => r is SftKeyEntity && ((SftKeyEntity)r).Name.Equals(FullPath,StringComparison.CurrentCultureIgnoreCase));
                    
                }
                else
                {
                    return null;  
                }
            }
        }

        /// <summary>
        /// Finds the key by short name.
        /// </summary>
        /// <param name="ShortName">The short name.</param>
        /// <returns></returns>
        public SftKeyEntity FindKeyByShortName(string ShortName)
        {
            // Searches only direct children and skips entries whose OldName is set. The cast
            // cannot fail because the filter already requires SftKeyEntity.
            SftKeyEntity key = (SftKeyEntity)RegisterEntities.FirstOrDefault(r => r.ShortName.Equals(ShortName, StringComparison.CurrentCultureIgnoreCase)  && r is SftKeyEntity && String.IsNullOrEmpty(r.OldName));

            return key;
        }

        /// <summary>
        /// Gets all keys.
        /// </summary>
        /// <returns></returns>
        public List<SftRegisterEntity> GetAllKeys()
        {
            // Collects every descendant key in depth-first pre-order, each child key followed by
            // all keys beneath it; the key itself is not included.
            List<SftRegisterEntity> keys = new List<SftRegisterEntity>();


            var otherKeys = from r in RegisterEntities where r is SftKeyEntity select r;
            if (otherKeys != null)
            {
                foreach (SftKeyEntity k in otherKeys)
                {
                    keys.Add(k);

                    List<SftRegisterEntity> sub = GetAllSubKeys(k);
                    keys.AddRange(sub);
                }
            }

            return keys;
        }

        /// <summary>
        /// Gets the sub key.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <returns></returns>
        public SftKeyEntity GetSubKey(string keyName)
        {
            // Resolves a full key name beneath this key one segment at a time, and returns this
            // key when keyName equals its Name exactly.
            SftKeyEntity key = this;

            if (Name.Equals(keyName))
            {
                key = this;
            }
            else
            {
                {
                    // Removing this key's name plus a backslash leaves the relative path; if
                    // nothing was removed, the name does not lie under this key and null is
                    // returned.
                    string path = keyName.Replace(this.Name + "\\", "");
                    if (path.Length == keyName.Length)
                    {
                        return null; 
                    }

                    string[] keys = path.Split(new char[] { '\\' });
                    if (keys.Length > 0)
                    {                     
                        SftKeyEntity sKey = null;
                       
                        // Only the first segment is looked up, with an exact, case-sensitive
                        // comparison. The loop stops at the first entry with that short name, so
                        // if that entry is a value the result is null.
                        foreach (SftRegisterEntity r in RegisterEntities)
                        {
                            if (r.ShortName == keys[0])
                            {
                                sKey = r as SftKeyEntity;
                                break;
                            }

                        }
                        if (sKey != null)
                        {
                            // The child receives the full keyName again and strips its own name.
                            // Example: from HKLM\Soft, the name HKLM\Soft\A\B leaves A\B, child A
                            // is found, A reduces the same name to B, and B returns itself.
                            return sKey.GetSubKey(keyName);
                        }
                        else
                        {
                            return null;
                        }

                    }
                    else
                    {
                        key = this;
                    }
                }
            }

            return key;
        }

        /// <summary>
        /// Gets all sub keys.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public List<SftRegisterEntity> GetAllSubKeys(SftKeyEntity source)
        {
            // Works only on source and its descendants, not on this key, in the same depth-first
            // pre-order as GetAllKeys.
            List<SftRegisterEntity> subKeys = new List<SftRegisterEntity>();


            var keys = from r in source.RegisterEntities where r is SftKeyEntity select r;
            if (keys != null)
            {
                foreach (SftKeyEntity key in keys)
                {
                    subKeys.Add(key);

                    subKeys.AddRange(GetAllSubKeys(key));
                }
            }

            return subKeys;
        }

        /// <summary>
        /// Removes the sub key by short name.
        /// </summary>
        /// <param name="Name">The name.</param>
        public void RemoveSubKeyByShortName(string Name)
        {
            // Removes every direct child key whose short name matches ignoring case; values with
            // that name stay. The keys view is refreshed afterwards because it does not notice
            // changes to the plain list.
            RegisterEntities.RemoveAll(r => r.ShortName.Equals(Name, StringComparison.CurrentCultureIgnoreCase) && r is SftKeyEntity
                );
            {
                keys.Refresh();
            }
        }

        /// <summary>
        /// Adds the key.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="refresh">if set to <c>true</c> the keys view is refreshed.</param>
        public void AddKey(SftKeyEntity item, bool refresh = true)
        {
            // Adding is skipped without notice when a child key with the same short name, ignoring
            // case, already exists.
            if (this.HasKey(item.ShortName) < 0)
            {
                item.Parent = this;
                // The new child inherits this key's override state; when that is true, the setter
                // also marks the keys under the child as overridden.
                item.Overriden = this.Overriden;
                RegisterEntities.Add(item);
                // Passing refresh false lets a caller add many keys and refresh the view once
                // afterwards.
                if (refresh)
                {
                    keys.Refresh();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified item has key.
        /// </summary>
        /// <param name="Name">The name of the kay.</param>
        /// <returns>
        ///    The index of the key, or -1 if there is none.
        /// </returns>
        public int HasKey(string Name)
        {
            // Returns the position in the mixed RegisterEntities list, not in the Keys view, so
            // the index is not the displayed row.
            return RegisterEntities.FindIndex(r => r.ShortName.Equals(Name, StringComparison.CurrentCultureIgnoreCase) && r is SftKeyEntity
                );
        }

        /// <summary>
        /// Gets all values.
        /// </summary>
        /// <returns></returns>
        public List<SftValueEntity> GetAllValues()
        {
            // Gathers the values of every descendant key, in the order GetAllKeys returns the
            // keys; values held directly by this key are not included.
            List<SftValueEntity> values = new List<SftValueEntity>();
            var keys = GetAllKeys();

            foreach (SftKeyEntity key in keys)
            {
                values.AddRange(from r in key.RegisterEntities where r is SftValueEntity select r as SftValueEntity);
            }

            return values;
        }

        /// <summary>
        /// Removes the name of the value by.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveValueByname(string name, bool refresh = true)
        {
            // Matches on the full Name, not ShortName, ignoring case, and removes only values.
            RegisterEntities.RemoveAll(r => r.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) && r is SftValueEntity
                );
            if (refresh)
            {
                // The refresh is queued on the view's own Dispatcher with BeginInvoke, so the call
                // returns before the view updates; Send priority runs it ahead of other queued
                // work.
                this.values.Dispatcher.BeginInvoke(new Action(() => { values.Refresh(); }),
                                                           DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Determines whether the specified register entity has value.
        /// </summary>
        /// <param name="valueName">The value name.</param>
        /// <returns>
        ///    The index of the value, or -1 if there is none.
        /// </returns>
        public int HasValue(string valueName)
        {
            // Returns an index into the mixed list, or -1. An entry must be an SftValueEntity and
            // also carry the RegistryValue entry type, and it is matched on Name ignoring case.
            return RegisterEntities.FindIndex(r => r is SftValueEntity &&
                                                           r.entryType == RegistryEntryType.RegistryValue
                                                           && r.Name.Equals(valueName, StringComparison.CurrentCultureIgnoreCase));
        }


        public object GetValue(string valueName)
        {
            // Matches the short name exactly, case included, and returns null both when no value
            // exists and when the value's data is null.
            var value = RegisterEntities.Find(a => a is SftValueEntity && a.ShortName.Equals(valueName)) as SftValueEntity;
            if (value == null) return null;
            return value.Value;

        }

        public void SetValue(string valueName, object value)
        {
            // An existing value is updated in place and the view refreshed; otherwise a new string
            // value is created under this key.
            SftValueEntity valEntity = RegisterEntities.Find(a => a is SftValueEntity && a.ShortName.Equals(valueName)) as SftValueEntity;
            if (valEntity != null)
            {
                valEntity.Value = value;
                this.values.Refresh();
            }
            else
            {
                // The new entry's Name is this key's full name, a backslash and valueName; for
                // example, HKCU\App with Color gives HKCU\App\Color. AddValue sets Parent and
                // refreshes the values view, so it is visible immediately.
                this.AddValue(new SftValueEntity
             {
                 Name = string.Format("{0}\\{1}",Name,valueName),
                 Value = value,
                 ValueType = RegistryDataType.REG_SZ,
                 attributes = VRDAttribs.Reserved2 | VRDAttribs.HasValue | VRDAttribs.NonDefaultValue,

             },true);
            }
        }

        public void AddValue(SftValueEntity value, bool refresh = true)
        {
            // No duplicate check is made. The value goes to the front of the list, but the Values
            // view sorts by Name, so the displayed order does not depend on it.
            value.Parent = this;
            RegisterEntities.Insert(0,value);
            if (refresh)
            {
                this.values.Refresh();
            }
        }

        public SftValueEntity FindValueByName(string name)
        {
            // Case-insensitive short-name match among direct values, skipping entries with a
            // non-empty OldName; null if none matches.
            return RegisterEntities.FirstOrDefault(r => r.ShortName.Equals(name, StringComparison.CurrentCultureIgnoreCase) && (r is SftValueEntity)
                && String.IsNullOrEmpty(r.OldName)) as SftValueEntity;
        }

        /// <summary>
        /// Refreshes Structure according to Filter.
        /// </summary>
        public void Refresh()
        {
            var path = this.Name;

            // Refreshes both views of this key, then recurses into the children listed in the Keys
            // view, so keys excluded from that view are not refreshed.
            this.keys.Refresh();
            this.values.Refresh();
            foreach (SftKeyEntity key in this.Keys)
            {
                key.Refresh();
            }
        }
       
        #region Methods

        public bool Overriden
        {
            get
            {
                // The flag is recomputed from the VirtualValue attribute on every read, keeping
                // the field in step with attributes set elsewhere.
                overriden = (this.attributes & VRDAttribs.VirtualValue) == VRDAttribs.VirtualValue;
                return overriden;
            }
            set
            {
                if (overriden != value)
                {
                    overriden = value;
                    // The whole attributes value is replaced with one of two fixed values rather
                    // than toggling a single flag, so any other attribute bits are cleared.
                    attributes = (VRDAttribs)(uint)(value ? 0x0001000 : 0x0004000);
                    // Turning override on propagates to nested keys; turning it off leaves
                    // descendants as they are.
                    if (value == true)
                    {
                        registryVirtualizeSubKeys(this);
                    }

                    RaisePropertyChanged("Overriden");
                }
            }
        }


        public SftKeyEntity GetParentKey(string path)
        {

            // All trailing backslashes are removed before comparing, so HKLM\Soft\ matches a key
            // named HKLM\Soft.
            if (path.EndsWith(@"\"))
            {
                path = path.TrimEnd('\\');
            }
            if (path.Equals(this.Name, StringComparison.CurrentCultureIgnoreCase))
            {
                return this;
            }

            // Also accepts this key when its name contains doubled backslashes and the path
            // matches the collapsed form.
            if (path.Equals(this.Name.Replace(@"\\", @"\"), StringComparison.CurrentCultureIgnoreCase))
            {
                return this;
            }

            // Otherwise every descendant is searched by full name ignoring case, returning null
            // when none matches.
            List<SftRegisterEntity> keys = GetAllKeys();

            return keys.FirstOrDefault(r => r is SftKeyEntity && ((SftKeyEntity)r).Name.Equals(path,StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
        }

        /// <summary>
        /// Finds the next.
        /// </summary>
        /// <param name="selected">The key to search in.</param>
        /// <param name="text">The text.</param>
        /// <param name="isSelectedKeyChecked">if set to <c>true</c> [is selected key checked].</param>
        /// <param name="searchKeys">if set to <c>true</c> [search keys].</param>
        /// <param name="searchValues">if set to <c>true</c> [search values].</param>
        /// <param name="searchData">if set to <c>true</c> [search data].</param>
        /// <param name="matchWhole">if set to <c>true</c> [match whole].</param>
        /// <param name="matchCase">if set to <c>true</c> [match case].</param>
        /// <returns></returns>
        public SftRegisterEntity FindNext(SftKeyEntity selected, string text, ref bool isSelectedKeyChecked,
            bool searchKeys, bool searchValues, bool searchData, bool matchWhole, bool matchCase)
        {
            // Depth-first search that continues after the current selection. isSelectedKeyChecked
            // is shared by reference across the recursion and turns true once the walk has passed
            // the selected key, or at once when the whole register is selected; keys and values
            // seen before that are not tested. Returns the first match, marking it and its
            // containing key as selected, or null.
            SftRegisterEntity reg = null;

            if (EntitiesContainer.Entities.Register.IsSelected)
            {
                isSelectedKeyChecked = true;
            }

            // matchCase picks a case-sensitive culture comparison, otherwise case is ignored;
            // matchWhole then chooses Equals, while without it any substring hit found by IndexOf
            // counts.
            StringComparison comparer = matchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            // Inside the currently selected key this becomes true once the walk passes the already
            // selected value, so only values after it can match.
            bool isValueChecked = false;
            // Children are ordered by short name and then, with a stable sort, by entry type
            // descending, so entries of one type are grouped and alphabetical within the group;
            // this fixes the order in which find-next advances.
            foreach (SftRegisterEntity r in selected.RegisterEntities.OrderBy(x => x.ShortName).ToList().OrderByDescending(x => x.entryType).ToList())
            {
                if (r is SftKeyEntity)
                {
                    // Check Keys
                    if (isSelectedKeyChecked && searchKeys)
                    {
                        // Keys are matched on their short name only, and only after the selected
                        // key has been passed.
                        if (matchWhole)
                        {
                            if (r.ShortName.Equals(text, comparer))
                            {
                                selected.IsSelected = true;
                                r.IsSelected = true;
                                return r;
                            }
                        }
                        else
                        {
                            if (r.ShortName.IndexOf(text, comparer) >= 0)
                            {

                                selected.IsSelected = true;
                                r.IsSelected = true;
                                return r;
                            }
                        }
                    }
                }

                // Check Values     
                if (r is SftValueEntity && selected.IsSelected == false)
                {
                    // In a key that is not the current one, values are tested only once the
                    // selected key has been passed; a hit selects the key, clears its other child
                    // selections and selects the value.
                    if (searchValues)
                    {
                        //if currentKey was checked and there are no selected keys check whole value name
                        if (isSelectedKeyChecked)
                        {
                            if (matchWhole)
                            {
                                if (r.Name.Equals(text, comparer))
                                {
                                    selected.IsSelected = true;
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                            else
                            {
                                if (r.Name.IndexOf(text, comparer) >= 0)
                                {
                                    selected.IsSelected = true;
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                        }
                    }
                }

                // Check Values
                if (r is SftValueEntity && selected.IsSelected == true)
                {
                    // In the currently selected key: if a value is already selected, values up to
                    // and including it are skipped and later ones tested; if none is selected,
                    // every value is tested.
                    if (searchValues)
                    {
                        //if there are no selected keys check whole value name
                        if (selected.hasSelectedKeys() && isValueChecked == true)
                        {
                            if (matchWhole)
                            {
                                if (r.Name.Equals(text, comparer))
                                {
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                            else
                            {
                                if (r.Name.IndexOf(text, comparer) >= 0)
                                {
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                        }
                        //if there are selected keys check value
                        if (selected.hasSelectedKeys() && isValueChecked == false)
                        {
                            // Marks where the previous match was found. The continue also skips
                            // the data tests for this entry, so the previous match is not returned
                            // again.
                            if (r.IsSelected)
                            {
                                isValueChecked = true;
                                
                            }
                            continue;
                        }
                        //slected key don't have selected values. Go to a next values' part

                        else if (!selected.hasSelectedKeys())
                        {
                            if (matchWhole)
                            {
                                if (r.Name.Equals(text, comparer))
                                {
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                            else
                            {
                                if (r.Name.IndexOf(text, comparer) >= 0)
                                {
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                            
                        }
                    }
                }

                //   CheckData
                if (r is SftValueEntity && selected.IsSelected == false)
                {
                    // Data tests mirror the name tests above but compare the value's ValueStr
                    // text.
                    if (searchData)
                    {
                        //if currentKey was checked and there are no selected keys check whole value name
                        if (isSelectedKeyChecked)
                        {
                            if (matchWhole)
                            {
                                if (((SftValueEntity)r).ValueStr.Equals(text, comparer))
                                {
                                    selected.IsSelected = true;
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                            else
                            {
                                if (((SftValueEntity)r).ValueStr.IndexOf(text, comparer) >= 0)
                                {
                                    selected.IsSelected = true;
                                    selected.SetKeysSelection(false);
                                    r.IsSelected = true;
                                    return r;
                                }
                            }
                        }
                    }
                }

                //Check Data
                if (r is SftValueEntity && selected.IsSelected == true)
                {
                    // Same skip-until-previous-match rule as for names, applied to ValueStr.
                    if (searchData)
                        {
                            //if there are no selected keys check whole value name
                            if (selected.hasSelectedKeys() && isValueChecked == true)
                            {
                                if (matchWhole)
                                {
                                    if (((SftValueEntity)r).ValueStr.Equals(text, comparer))
                                    {
                                        selected.SetKeysSelection(false);
                                        r.IsSelected = true;
                                        return r;
                                    }
                                }
                                else
                                {
                                    if (((SftValueEntity)r).ValueStr.IndexOf(text, comparer) >= 0)
                                    {
                                        selected.SetKeysSelection(false);
                                        r.IsSelected = true;
                                        return r;
                                    }
                                }
                            }
                            //if there are selected keys check value
                            if (selected.hasSelectedKeys() && isValueChecked == false)
                            {
                                if (r.IsSelected)
                                {
                                        isValueChecked = true;
                                }
                                continue;
                            }
                            //slected key don't have selected values. Go to a next values' part

                            else if (!selected.hasSelectedKeys())
                            {
                                if (matchWhole)
                                {
                                    if (((SftValueEntity)r).ValueStr.Equals(text, comparer))
                                    {
                                        selected.SetKeysSelection(false);
                                        r.IsSelected = true;
                                        return r;
                                    }
                                }
                                else
                                {
                                    if (((SftValueEntity)r).ValueStr.IndexOf(text, comparer) >= 0)
                                    {
                                        selected.SetKeysSelection(false);
                                        r.IsSelected = true;
                                        return r;
                                    }
                                }

                            }
                        }
                }

                //   Recursive call for deeper keys
                if (r is SftKeyEntity)
                {
                    // The flag is raised only after this key's own name test above, so the
                    // selected key itself is not returned again, while everything below and after
                    // it is searched.
                    if (r.IsSelected)
                    {
                        isSelectedKeyChecked = true;
                    }

                    // A match found deeper ends the whole search; otherwise the loop continues
                    // with the next sibling.
                    var tmp = FindNext((SftKeyEntity)r, text, ref isSelectedKeyChecked, searchKeys, searchValues, searchData, matchWhole, matchCase);
                    if (tmp != null)
                    {
                        return tmp;
                    }
                }
                   
            }

            return reg;
        }


        public SftRegisterEntity FindByPath(string path, string value)
        {
            // Walks from the register root held by EntitiesContainer, not from this key, matching
            // each backslash-separated segment to a child key's short name exactly, case included;
            // any missing segment gives null.
            var keys = path.Split("\\".ToCharArray());
            SftRegisterEntity reg = EntitiesContainer.Entities.Register;
            foreach (var part in keys)
            {
                var tmp = ((SftKeyEntity)reg).RegisterEntities.Find(item => item.ShortName.Equals(part) && item is SftKeyEntity);
                if (tmp == null)
                {
                    return null;
                }
                else
                {
                    reg = tmp;
                }
            }

            // With a value name, returns that value of the final key, or null if it has none; with
            // a null or empty value name the key itself is returned. Example: path Software\App
            // with value Color returns App's Color value.
            if (!string.IsNullOrEmpty(value))
            {
                reg = ((SftKeyEntity)reg).RegisterEntities.Find(item => item.ShortName.Equals(value) && item is SftValueEntity);
            }

            return reg;
        }

        #endregion Methods

        public void SetKeysSelection(bool b)
        {
            // Sets the flag on every direct child, keys and values alike; FindNext passes false to
            // clear earlier selections before marking a new match.
            foreach (var i in this.RegisterEntities)
            {
                i.IsSelected = b;
            }
        }

        private void InitSubEntities()
        {
            // Both views wrap the same list, and the filters put keys only in the first and values
            // only in the second; keys sort by ShortName, values by Name.
            keys = new ListCollectionView(this.RegisterEntities);
            keys.SortDescriptions.Add(new SortDescription("ShortName", ListSortDirection.Ascending));
            keys.Filter = k => k is SftKeyEntity;

            values = new ListCollectionView(this.RegisterEntities);
            values.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            values.Filter = v => v is SftValueEntity;

        }

        /// <summary>
        /// Recoursive Virualization for Keys.
        /// </summary>
        /// <param name="keyEntity">Current key</param>
        private void registryVirtualizeSubKeys(SftKeyEntity keyEntity)
        {
            // Each direct child key is set here. Its own Overriden setter also pushes the flag
            // down when it changes, and the explicit recursion below reaches children that were
            // already flagged.
            foreach (var register in keyEntity.RegisterEntities)
            {
                if (register is SftKeyEntity)
                {
                    ((SftKeyEntity)register).Overriden = true;

                    // Whether to descend depends on the Keys view count, which reflects the view
                    // as of its last refresh.
                    if (((SftKeyEntity)register).RegisterEntities != null && ((SftKeyEntity)register).Keys.Count > 0)
                    {
                        registryVirtualizeSubKeys((SftKeyEntity)register);
                    }
                }
            }

        }

        private bool hasSelectedKeys()
        {
            // True when at least one direct child value is selected; selected child keys are not
            // counted.
            var values = RegisterEntities.Where(item => item is SftValueEntity && item.IsSelected);
            return values.ToList().Count >= 1 ? true : false;
        }


        /// <summary>
        /// Refreshes the whole key (And nested ones as well) .
        /// </summary>
        public void RefreshWholeKey()
        {
            // Refresh already descends through the Keys view; this then also visits every child
            // key in the list directly.
            this.Refresh();
            IEnumerable<SftRegisterEntity> registerEntities = from r in this.RegisterEntities where r is SftKeyEntity select r;
            if (registerEntities != null)
            {
                foreach (SftKeyEntity r in registerEntities)
                {
                    r.RefreshWholeKey();
                }
            }

        }


        public void UpdateValues(Dispatcher dispatcher)
        {
            // Queues a values refresh on the given dispatcher at Send priority and returns at
            // once, so the refresh runs on that dispatcher's thread.
            dispatcher.BeginInvoke(new Action(() => this.values.Refresh()), DispatcherPriority.Send);
        }
    }
}
