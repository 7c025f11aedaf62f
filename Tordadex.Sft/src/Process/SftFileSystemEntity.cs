/*
 * Holds one file or directory node of a tree and exposes its state as bindable properties that
 * raise PropertyChanged on change. The Archive, Hidden, ReadOnly, SystemAttr and Overriden flags
 * are views over two bit sets, FsAttributes and ScAttributes: each getter re-reads the bit into a
 * cached field, and each setter edits the bit set and notifies. Parent links let paths, expansion
 * and mapping be worked out by walking up or down the tree. Rename editing is a small state
 * machine: EditingMode snapshots the name, and deselecting a node that is still editing restores
 * that snapshot.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Tordadex.Sft.Helpers;
using Task = System.Threading.Tasks.Task;
using System.Reflection;
using log4net;
using System.Collections.Generic;
using Tordadex.Sft.DiffSettings;
using File = System.IO.File;

namespace Tordadex.Sft.Process
{
  [Serializable]
  public class SftFileSystemEntity : INotifyPropertyChanged
  {
    /// <summary>
    /// Lazily built icon; cleared when Overriden changes on a directory so the next read picks the
    /// matching image.
    /// </summary>
    private BitmapSource _ico;
    private bool _overriden;
    private bool _archive;
    private bool _hidden;
    private bool _readOnly;
    private bool _system;
    private bool _isSelected;
    private string _oldName;
    private bool _editingMode;
        

    public bool HasParent
    {
      get { return Parent != null; }
    }
    public SftDirEntity Parent { get; set; }


    public BitmapSource Ico
    {
      get
      {
        if (_ico != null)
          return _ico;
        
        // An existing non-directory file gets its own shell icon, converted from the icon handle
        // into a WPF bitmap; if extraction yields null, _ico stays null and null is returned.
        if ((FsAttributes & FileAttributes.Directory) != FileAttributes.Directory && File.Exists(FullName))
        {
          var ico = IconExtractor.GetIcon(FullName, IconSize.Large);
          if (ico != null)
            _ico = Imaging.CreateBitmapSourceFromHIcon(ico.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        else
        if ((FsAttributes & FileAttributes.Directory) == FileAttributes.Directory)
        {
          Uri URI;
          // The directory icon reflects Overriden at the time it is built.
          if (Overriden)
            URI = new Uri("pack://application:,,,/Images/dir_blue.png");
          else
            URI = new Uri("pack://application:,,,/Images/dir.png");

          // Directories get a packaged image, blue when Overriden is set, so the cache must be
          // dropped whenever that flag changes.
          _ico = new BitmapImage(URI);
        }
        else
        if (_ico == null)
        {
          // A non-directory whose FullName does not exist on disk falls back to a generic document
          // image.
          var URI = new Uri("pack://application:,,,/Images/doc.png");
          _ico = new BitmapImage(URI);
        }
        
        return _ico;
      }
      set
      {
        if (_ico != value)
        {
          _ico = value;
          RaisePropertyChanged("Ico");
        }
      }
    }

    public bool Overriden
    {
      get
      {
        // Recomputed from ScAttributes on every read, so the cached field follows the bit set even
        // when ScAttributes is assigned directly.
        _overriden = (ScAttributes & SoftricityAttribs.OVERRIDEN) == SoftricityAttribs.OVERRIDEN;
        return _overriden;
      }
      set
      {
        if (_overriden != value)
        {
          // Setting the flag on a directory cascades through each child's own setter, so the whole
          // subtree is marked; clearing it changes only this node.
          if (value)
          {
            // Object is directory
            if (this is SftDirEntity)
            {
              // Set overriden flag to all child objects too
              foreach (var item in (this as SftDirEntity).FileSystemEntity)            
                item.Overriden = true;              
            }
            ScAttributes |= SoftricityAttribs.OVERRIDEN;
          }
          else
            ScAttributes ^= SoftricityAttribs.OVERRIDEN;

          _overriden = value;
          RaisePropertyChanged("Overriden");
          // Only directory icons depend on this flag, so only they are invalidated.
          if ((FsAttributes & FileAttributes.Directory) == FileAttributes.Directory)
          {
            _ico = null;
            RaisePropertyChanged("Ico");
          }
        }
      }
    }

    public bool Archive
    {
      get
      {
        _archive = (FsAttributes & FileAttributes.Archive) == FileAttributes.Archive;
        return _archive;
      }
      set
      {
        if (_archive != value)
        {
          // The same set-with-OR, clear-with-XOR pattern is used for every FsAttributes flag; the
          // FsAttributes setter raises its own notification as well.
          if (value)
            FsAttributes |= FileAttributes.Archive;
          else
            FsAttributes ^= FileAttributes.Archive;

          _archive = value;
          RaisePropertyChanged("Archive");
        }
      }
    }

    public bool Hidden
    {
      get
      {
        _hidden = (FsAttributes & FileAttributes.Hidden) == FileAttributes.Hidden;
        return _hidden;
      }
      set
      {
        if (_hidden != value)
        {
          if (value)
            FsAttributes |= FileAttributes.Hidden;
          else
            FsAttributes ^= FileAttributes.Hidden;

          _hidden = value;
          RaisePropertyChanged("Hidden");
        }
      }
    }

    public bool ReadOnly
    {
      get
      {
        _readOnly = (FsAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        return _readOnly;
      }
      set
      {
        if (_readOnly != value)
        {
          if (value)
            FsAttributes |= FileAttributes.ReadOnly;
          else
            FsAttributes ^= FileAttributes.ReadOnly;

          _readOnly = value;
          RaisePropertyChanged("ReadOnly");
        }
      }
    }

    public bool SystemAttr
    {
      get
      {
        _system = (FsAttributes & FileAttributes.System) == FileAttributes.System;
        return _system;
      }
      set
      {
        if (_system != value)
        {
          if (value)
            FsAttributes |= FileAttributes.System;
          else
            FsAttributes ^= FileAttributes.System;

          _system = value;
          RaisePropertyChanged("SystemAttr");
        }
      }
    }

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        if (_isSelected != value)
        {
          var fullName = FullName;
          _isSelected = value;
          // Deselecting cancels an unfinished rename. The old name is written straight into _name,
          // bypassing the Name setter, so Name and ShortName are raised by hand. This must happen
          // before EditingMode is set to false, because that step nulls _oldName.
          if (!_isSelected)
          {
            if (this.EditingMode)            
            {
              _name = OldName;
              RaisePropertyChanged("ShortName");
              RaisePropertyChanged("Name");
            }
            this.EditingMode = false;
          }
          // An exception thrown by a subscriber is logged at Info level with only its stack trace,
          // so a failing handler does not stop the selection change.
          try
          {
            RaisePropertyChanged("IsSelected");                      
          }
          catch (Exception ex)
          {
            Log.Info(ex.StackTrace);
          }
        }
      }
    }

    public string OldName
    {
      get
      {
        return _oldName;
      }
    }

    public bool EditingMode
    {
      get
      {
        return _editingMode;
      }
      set
      {
        // Entering edit mode snapshots the current Name for IsSelected to restore, and leaving it
        // discards the snapshot. The two visibility properties derive from this flag and are
        // always opposite.
        if (_editingMode != value)
        {
          _editingMode = value;
          if (_editingMode)
            _oldName = Name;
          else
            _oldName = null;
          RaisePropertyChanged("TextBlockVisibility");
          RaisePropertyChanged("TextBoxVisibility");
          }
      }
    }

    public Visibility TextBlockVisibility
    {
      get 
      { 
        if (_editingMode)
          return Visibility.Collapsed;
        return Visibility.Visible;
      }
      
    }

    public Visibility TextBoxVisibility
    {
      get
      {
        if (_editingMode)
          return Visibility.Visible;
        return Visibility.Collapsed;
      }
    }
    
    
    private string _name;
    public string Name       
    {
      get
      {
        return _name;
      }
      set
      {
        if (_name != value)
        {
          _name = value;
          RaisePropertyChanged("Name");
        }
      }
    }

    public string Cp { get; set; }
   

    private string _shortName;
    public string ShortName
    {
      get
      {
        return _shortName;
      }
      set
      {
        if (_shortName != value)
        {
          _shortName = value;
          RaisePropertyChanged("ShortName");
        }
      }
    }

    private string _fullName;
    public string FullName
    {
      get
      {
        return _fullName;
      }
      set
      {
        if (_fullName != value)
        {
          _fullName = value;
          RaisePropertyChanged("FullName");
        }
      }
    }    

    public string SftMntPath
    {
      // Built recursively from the root down, with the root prefixed by "%SFT_MNT%". For example,
      // a child "b.txt" under a root "App" gives "%SFT_MNT%\App\b.txt".
      get { return (Parent != null ? Parent.SftMntPath : "%SFT_MNT%") + @"\" + Name; }
    }
    
    private string _mapTo;          
    public string MapTo            
    {
      get
      {
        if (IsMapped)
          return _mapTo;
        // An unmapped directory derives its target from its first file's MapTo, cut just after the
        // first occurrence of its own value. For example, _mapTo "Foo" and a file MapTo
        // "C:\Foo\x.txt" give index 3 and length 6, so the result is "C:\Foo". If there is no
        // match, the stored value is returned.
        if (this is SftDirEntity)
        {
          var f = (this as SftDirEntity).GetFirstFile();
          if (f != null && f.MapTo != null)
          {
            var ind = f.MapTo.IndexOf(_mapTo);
            if (ind == -1)
              return _mapTo;
            var len = ind + _mapTo.Length;
            var sub = f.MapTo.Substring(0, len);
            return sub;
          }
          return _mapTo;
        }
        return _mapTo;
      }
      set
      {
        if (_mapTo != value)
        {
          _mapTo = value;
          RaisePropertyChanged("MapTo");
        }
      }
    }


    public bool IsMapped { get; set; }
   
    public bool HasMappedChildren
    {
      get
      {
        // A file answers for itself. A directory searches its descendants depth-first and stops at
        // the first mapped one.
        if (this is SftFileEntity)        
          return IsMapped;        
        else
        {
          foreach (var item in (this as SftDirEntity).FileSystemEntity)
          {
            if (item.IsMapped || item.HasMappedChildren)
              return true;
          }
          return false;
        }
      }
    }

    private FileAttributes _fsAttributes;
    public FileAttributes FsAttributes
    {
      get
      {
        return _fsAttributes;
      }
      set
      {
        if (_fsAttributes != value)
        {
          _fsAttributes = value;
          RaisePropertyChanged("FsAttributes");
        }
      }
    }

    public bool IsDirectory
    {
      get
      {
        // Reads the backing field directly and raises no notification of its own.
        return (_fsAttributes & FileAttributes.Directory) == FileAttributes.Directory;
      }
    }

    private SoftricityAttribs _scAttributes;
    public SoftricityAttribs ScAttributes
    {
      get
      {
        return _scAttributes;
      }
      set
      {
        if (_scAttributes != value)
        {
          _scAttributes = value;
          RaisePropertyChanged("ScAttributes");
        }
      }
    }

    public bool IsShortcut
    {
      get
      {
        // The comparison ignores case because the extension is lowered first, so ".LNK" also
        // counts as a shortcut.
        return Path.GetExtension(ShortName).ToLower().Equals(".lnk");
      }
    }
    public string ShTarget { get; set; }
    public string ShIcon { get; set; }
    public string ShWorkingDir { get; set; }

    /// <summary>
    /// List of shortcut arguments
    /// </summary>
    public List<Argument> ArgList { get; set; }

    public Guid Id { get; set; }

    /// <summary>
    /// One logger is shared by all instances and named after this class.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
   
    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Marks this node expanded if it is a directory, then repeats up the parent chain, so every
    /// ancestor is expanded too.
    /// </summary>
    public void Expand()
    {
      if (this is SftDirEntity)
        (this as SftDirEntity).IsExpanded = true;
      if (HasParent)
        Parent.Expand();
    }

    public bool Focus { get; set; }

    public SftFileSystemEntity()
    {
      // Starts with an empty list so that callers can add arguments without a null check.
      ArgList = new List<Argument>();
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    internal void RaisePropertyChanged(string PropertyName)
    {
      // Checking for null skips the raise when there are no subscribers.
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
    }
    #endregion
  }
}
