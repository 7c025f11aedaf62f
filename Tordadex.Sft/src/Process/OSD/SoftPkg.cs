/*
 * Maps an OSD package descriptor, whose root element is SOFTPKG, onto an object that WPF bindings
 * can observe; Name and Version raise PropertyChanged when set. Deserialize reads the XML with
 * DTDs ignored and then numbers the dependency scripts in document order. Serialize sorts the
 * scripts by those numbers, fills in the codebase package name from Package.Name, and writes a
 * fixed XML declaration before the indented body. FirstOrDefaultIcon and FirstOrDefaultIconPath
 * pick the first shortcut icon, or else the first ProgId icon, and share the result through
 * TempIconPath. FirstOrDefaultIcon also resolves the %SFT_MIME_SOURCE% placeholder and searches
 * several folders before it loads the image.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Tordadex.Sft.Configuration;
using Tordadex.Sft.Helpers;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    [XmlRoot(ElementName = "SOFTPKG", Namespace = "")]
    public class SoftPkg : INotifyPropertyChanged
    {
        #region Attributes

        [XmlAttribute("GUID")]
        public string Guid { get; set; }

        [XmlIgnore] private string name;
        [XmlAttribute("NAME")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Notifies on every assignment, even when the value does not change.
                RaisePropertyChanged("Name");
            }
        }

        [XmlIgnore] private string version;
        [XmlAttribute("VERSION")]
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
                RaisePropertyChanged("Version");
            }
        }
        #endregion Attributes

        #region Elements

        [XmlElement("IMPLEMENTATION")]
        public Implementation Implementation { get; set; }

        [XmlElement("DEPENDENCY")]
        public Dependency Dependency { get; set; }

        [XmlElement("PACKAGE")]
        public Package Package { get; set; }

        [XmlElement("SUITE")]
        public Suite Suite { get; set; }

        [XmlElement("ABSTRACT")]
        public string Abstract { get; set; }

        [XmlElement("TITLE")]
        public string Title { get; set; }

        /// <summary>
        /// Not written to XML; it replaces %SFT_MIME_SOURCE% in icon paths only when IconsFolder is
        /// null.
        /// </summary>
        [XmlIgnore]
        public string DiffFileLocation { get; set; }

        /// <summary>
        /// The list is wrapped in a MGMT_SHORTCUTLIST element with SHORTCUT children; both icon
        /// getters treat a null list as empty.
        /// </summary>
        [XmlArray("MGMT_SHORTCUTLIST")]
        [XmlArrayItem("SHORTCUT")]
        public ObservableCollection<Shortcut> MgmtShortcutList { get; set; }

        [XmlElement("MGMT_FILEASSOCIATIONS")]
        public MgmtFileAssociation MgmtFileAssociation { get; set; }


        [XmlIgnore]
        public ImageSource FirstOrDefaultIcon
        {
            get
            {
                var fileName = string.Empty;
                var progIdList = MgmtFileAssociation == null ? null : MgmtFileAssociation.ProgIdList;
                int shortcutCount = MgmtShortcutList == null ? 0 : MgmtShortcutList.Count;
                int progIdCount = progIdList == null ? 0 : progIdList.Count;

                // Enters this branch when there are no lists, when both lists are empty, or when
                // ProgIds exist but none has a non-null Icon; that last test uses Icon, while the
                // ProgId lookup below uses HasIcon.
                if ((MgmtShortcutList == null && progIdList == null) ||
                    (shortcutCount + progIdCount < 1) ||
                    (progIdList != null && (progIdCount > 0) &&
                     (progIdList.FirstOrDefault(r => r.Icon != null) == null)))
                {
                    // A remembered path wins here; otherwise the default icon is returned unless
                    // some shortcut has an icon. For example, with one iconed shortcut and ProgIds
                    // that have no icons, execution falls through to the shortcut lookup.
                    if (!string.IsNullOrEmpty(TempIconPath))
                    {
                        fileName = TempIconPath;
                    }
                    else if ((shortcutCount <= 0) ||
                             !MgmtShortcutList.Any(r => !string.IsNullOrEmpty(r.Icon)))
                    {
                        return ImageSource();
                    }
                }
                // Shortcuts take precedence: when shortcuts exist but none has an icon, ProgIds
                // are not consulted, and fileName stays as TempIconPath or empty.
                if (shortcutCount > 0)
                {
                    var shortcut = MgmtShortcutList.FirstOrDefault(r => !string.IsNullOrEmpty(r.Icon));
                    if ((shortcut != null) && !string.IsNullOrEmpty(shortcut.Icon))
                    {
                        fileName = MgmtShortcutList.FirstOrDefault(r => !string.IsNullOrEmpty(r.Icon)).Icon;
                        // Remembers the chosen raw path so later calls can fall back to it.
                        TempIconPath = fileName;
                    }
                }
                else if (progIdCount > 0)
                {
                    var progId = progIdList.FirstOrDefault(r => r.HasIcon);
                    if (progId != null)
                    {
                        fileName = progId.Icon;
                        TempIconPath = fileName;
                    }
                }
                // Resolves the placeholder against DiffFileLocation and turns forward slashes into
                // backslashes, e.g. "%SFT_MIME_SOURCE%/app.ico" becomes "<location>\app.ico".
                if (IconsFolder == null)
                {
                    fileName = StringHelper.ReplaceString(fileName, "%SFT_MIME_SOURCE%",
                        DiffFileLocation, StringComparison.CurrentCultureIgnoreCase).Replace("/", "\\");
                }
                else
                {
                    // IconsFolder, when set, takes priority over DiffFileLocation as the
                    // placeholder value.
                    fileName = StringHelper.ReplaceString(fileName, "%SFT_MIME_SOURCE%",
                                                              IconsFolder, StringComparison.CurrentCultureIgnoreCase).Replace("/", "\\");
                }

                // A placeholder still present is removed together with its following backslash,
                // leaving a bare or relative path that File.Exists resolves against the current
                // directory.
                if (fileName.Contains("%SFT_MIME_SOURCE%"))
                {
                    fileName = fileName.Replace("%SFT_MIME_SOURCE%\\", string.Empty);
                }

                if (!File.Exists(fileName))
                {
                    // An empty name means no icon was found anywhere, so the built-in default icon
                    // is used.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return ImageSource();
                    }


                    // Tries a name with the version inserted before the extension: "app.ico" with
                    // Version "2.1" gives "app 2.1.ico". The name must contain ".ico"; otherwise
                    // IndexOf returns -1 and Insert throws.
                    var tempFileName = fileName.Insert(fileName.IndexOf(".ico"), " " + this.Version);
                    if (!File.Exists(tempFileName))
                    {
                        // With no versioned file, the bare file name is looked up in the
                        // configured temp folder instead.
                        fileName = string.Format("{0}\\{1}", SftConfig.TempFolder, fileName.Substring(fileName.LastIndexOf("\\") + 1));
                    }
                    else
                    {
                        fileName = fileName.Insert(fileName.IndexOf(".ico"), " " + this.Version);
                    }
                    if (!File.Exists(fileName))
                    {
                        // Keeps the expected location so that a copy found elsewhere can be copied
                        // there for later lookups.
                        string oldFileName = fileName;
                        // Looks in Packages\diffFile_icons two levels above the file:
                        // "C:\Work\Temp\app.ico" gives "C:\Work\Packages\diffFile_icons\app.ico".
                        fileName = string.Format("{0}\\{1}",
                            Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(fileName)), @"Packages", "diffFile_icons"),
                            fileName.Substring(fileName.LastIndexOf("\\") + 1));
                        if (File.Exists(fileName))
                        {
                            // Copies without overwrite; the target was just found not to exist.
                            File.Copy(fileName, oldFileName);
                        }
                        else
                        {
                            if (IconsFolder != null)
                            {
                                // Takes the first subdirectory of IconsFolder whose path contains
                                // " Icons", with the leading space, and retries the bare file name
                                // there.
                                string[] directories = Directory.GetDirectories(IconsFolder);
                                string iconsFolderPath = string.Empty;
                                foreach (string path in directories)
                                {
                                    if (path.Contains(" Icons"))
                                    {
                                        iconsFolderPath = path;
                                        break;
                                    }
                                }
                                if(!string.IsNullOrEmpty(iconsFolderPath))
                                {
                                    fileName = string.Format("{0}\\{1}", iconsFolderPath,
                                                                fileName.Substring(fileName.LastIndexOf("\\") + 1));
                                    if (File.Exists(fileName))
                                    {
                                        File.Copy(fileName, oldFileName);
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns null, not the default icon, when every search fails. OnLoad reads the
                // whole file at EndInit, so the file is not kept open afterwards.
                if (File.Exists(fileName))
                {
                    Uri uri = new Uri(fileName, UriKind.Absolute);
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = uri;
                    bitmapImage.EndInit();
                    return bitmapImage;
                }

                return null;
            }
        }

        /// <summary>
        /// Loads the default icon from the application resources. It also writes a PNG-encoded copy
        /// to Temp\DefaultIcon.ico under a folder in the user profile, replacing any existing file,
        /// and that Temp folder must already exist. The resource image is what gets returned.
        /// </summary>
        private static ImageSource ImageSource()
        {
            var imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = new Uri(@"pack://application:,,,/Images/DefaultIcon.ico");
            imageSource.EndInit();

            var encoder = new PngBitmapEncoder();
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "App-V Generator") + @"\Temp\DefaultIcon.ico";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            encoder.Frames.Add(BitmapFrame.Create(imageSource));
            using (var stream = new FileStream(path, FileMode.Create))
            {
                encoder.Save(stream);
            }
            return imageSource;
        }
        /// <summary>
        /// Follows the same shortcut-before-ProgId order as FirstOrDefaultIcon, but returns the raw
        /// path with the placeholder unresolved. It falls back to TempIconPath only when both lists
        /// are missing or empty.
        /// </summary>
        [XmlIgnore]
        public string FirstOrDefaultIconPath
        {
            get
            {
                var progIdList = MgmtFileAssociation == null ? null : MgmtFileAssociation.ProgIdList;
                int shortcutCount = MgmtShortcutList == null ? 0 : MgmtShortcutList.Count;
                int progIdCount = progIdList == null ? 0 : progIdList.Count;
                if ((MgmtShortcutList == null && progIdList == null) ||
                    (shortcutCount + progIdCount < 1))
                {
                    if (!string.IsNullOrEmpty(TempIconPath))
                    {
                        return TempIconPath;
                    }
                    else
                    {
                        return "";
                    }
                }

                var iconFile = string.Empty;
            
                if (shortcutCount > 0)
                {
                    if (MgmtShortcutList.Any(item => !string.IsNullOrEmpty(item.Icon)))
                    {
                        iconFile = MgmtShortcutList.FirstOrDefault(r => !string.IsNullOrEmpty(r.Icon)).Icon;
                    }
                    else
                    {
                        iconFile = "";
                    }
                }
                else if (progIdCount > 0)
                {
                    var progId = progIdList.FirstOrDefault(r => r.HasIcon);
                    iconFile = progId != null ? progId.Icon : "";
                }

                // Stores even an empty result, which clears any path an earlier call remembered.
                TempIconPath = iconFile;
                return iconFile;
            }
        }

        /// <summary>
        /// Cache shared by both icon getters; it is never serialized.
        /// </summary>
        [XmlIgnore]
        public string TempIconPath { get; set; }

        [XmlIgnore]
        public string IconsFolder { get; set; }

        [XmlIgnore]
        public string OldFilename { get; set; }

        [XmlIgnore] private string _fileName;
        [XmlIgnore]
        public string FileName
        {
            // Defaults to Name plus ".osd", e.g. "Editor" gives "Editor.osd", until a name is set
            // or Serialize records the saved file name.
            get
            {
                if (!string.IsNullOrEmpty(_fileName))
                {
                    return _fileName;
                }
                return string.Format("{0}.osd", Name);
            }
            set
            {
                _fileName = value;
            }
        }
        #endregion Elements

        #region Constructors

        /// <summary>
        /// XmlSerializer also calls this constructor, so a file without SUITE or PACKAGE elements
        /// still yields non-null Suite and Package objects.
        /// </summary>
        public SoftPkg()
        {
            Suite = new Suite();
            Package = new Package();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads.osd file from file, deserializes it to  SoftPkg  Class
        /// </summary>
        /// <param name="filePath">Full path to the file</param>
        /// <returns>SoftPkg  Deserialized file content</returns>
        /// <exception cref="FileNotFoundException">If file is not found</exception>
        /// <exception cref="UnauthorizedAccessException"> User doesn't have permission to work with file or specified path is not file. </exception>
        /// <exception cref="ArgumentNullException">Required Parameter filePath is null</exception>        
        public static SoftPkg Deserialize(string filePath)
        {
            SoftPkg obj = null;
            XmlSerializer ser = new XmlSerializer(typeof(SoftPkg));

            using (System.IO.StreamReader reader = new System.IO.StreamReader(filePath))
            {
                // The DTD is skipped and no resolver is set, so external entities and references
                // are not fetched.
                var readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null,
                };
                using (var xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    obj = (SoftPkg)ser.Deserialize(xmlReader);
                }
            }

            //fix(*) load scripts (task 63952 fix)
            for (int i = 0; obj.Dependency != null && i < obj.Dependency._scripts.Count; i++)
            {
                // Numbers the scripts 0, 1, 2… in document order. Serialize sorts by these IDs, so
                // changing an ID changes where the script is written.
                obj.Dependency._scripts[i].ID = i;
            }
            // Refreshes the Scripts view so it reflects the new IDs. A descriptor without a
            // DEPENDENCY element gets an empty one, as a new descriptor has.
            if (obj.Dependency != null)
                obj.Dependency.Scripts.Refresh();
            else
                obj.Dependency = new Dependency();
            //(*)end

            return obj;
        }

        /// <summary>
        /// Serializes SoftPkg class to .osd xml-file, using specified file path.
        /// </summary>
        /// <param name="filePath">Specified path to save object.</param>
        public void Serialize(string filePath)
        {
            //fix(*) save scripts in correct order (task 63952 fix)
            Dependency._scripts.Sort((r1, r2) => r1.ID.CompareTo(r2.ID));
            //(*)end

            if ((Implementation.CodeBase.HRefPckName != null)
                && (Implementation.CodeBase.HRefPckName.Equals(".sft", StringComparison.CurrentCultureIgnoreCase))
                )
            {
                // A bare ".sft" gets the package name as prefix: Package.Name "Editor" gives
                // "Editor.sft". Other non-null values are kept as they are.
                Implementation.CodeBase.HRefPckName = string.Format("{0}{1}", Package.Name, Implementation.CodeBase.HRefPckName);
            }
            else
                if (Implementation.CodeBase.HRefPckName == null)
                {
                    // A missing name becomes the package name without any extension.
                    Implementation.CodeBase.HRefPckName = Package.Name;
                }
            XmlSerializer ser = new XmlSerializer(typeof(SoftPkg));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
            // and xsd declarations to the root element.
            ns.Add(string.Empty, string.Empty);
            // The writer's own declaration is omitted because a declaration with standalone="no"
            // is written by hand before it. CloseOutput is false, and the using block closes the
            // file.
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                CloseOutput = false,
                Encoding = Encoding.UTF8,
                Indent = true,
                NewLineOnAttributes = true,
            };
            const string xmlVersionString = "<?xml version=\"1.0\" standalone=\"no\" ?>\r\n";
            var utf8 = Encoding.UTF8;
            // The declaration bytes are written straight to the file before the XmlWriter starts.
            byte[] buffer = utf8.GetBytes(xmlVersionString);
            int sizeInBytes = buffer.Length;
            var curRegData = Implementation.VirtualEnv.Registry;
            using (var so = File.Create(filePath))
            {
                so.Write(buffer,0, sizeInBytes);
                var writer = XmlWriter.Create(so, settings);
                ser.Serialize(writer, this, ns);
            }

           

            // Records only the file name, not the folder, so FileName reports it afterwards.
            _fileName = Path.GetFileName(filePath);
        }

        /// <summary>
        /// Printable SoftPkg implementation, returns Name
        /// </summary>
        /// <returns>Name string</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Encodes to UTF-8 bytes and decodes them with the system default encoding. Under
        /// Windows-1252, "é" (bytes C3 A9) becomes "Ã©".
        /// </summary>
        public string UTF8Encode(string source)
        {
            byte[] sourceByteArray = Encoding.UTF8.GetBytes(source);
            return Encoding.Default.GetString(sourceByteArray);
        }

               #endregion

        #region PropertyChanged event

        /// <summary>
        /// Event thrown whenever some property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used to fire  PropertyChanged  event.
        /// </summary>
        /// <param name="PropertyName">Name of the property that changed</param>
        public void RaisePropertyChanged(String PropertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }
        #endregion
    }
}
