/*
 * A file node adding a size, an optional stream and a version string read lazily from the matching
 * file on disk, plus a visibility for showing it.
 */
using System;
using System.Windows;
using System.IO;

namespace Tordadex.Sft.Process
{
    [Serializable]
    public class SftFileEntity : SftFileSystemEntity
    {
        public long Size { get; set; }
        public Stream FileStream { get; set; }
        private string _version;
        public string Version
        {
            get
            {
                // The disk is read only while the cache is empty and FullName names an existing
                // file, so a file without version info is checked again on each read.
                if (string.IsNullOrEmpty(_version))
                {
                    _version = System.IO.File.Exists(FullName) ? System.Diagnostics.FileVersionInfo.GetVersionInfo(FullName).FileVersion : "";
                }

                if (string.IsNullOrEmpty(_version))
                {
                    return "";
                }
                else
                {
                    // The stored value has no prefix; only this getter adds it.
                    return "Version: " + _version;
                }
            }

            set
            {
                if(_version != value)
                {
                    _version = value;
                    RaisePropertyChanged("Version");
                    RaisePropertyChanged("VersionVisibility");
                }
            }
        }
        /// <summary>
        /// This tests the field, not the getter, so it stays Collapsed until Version has been read
        /// or set.
        /// </summary>
        public Visibility VersionVisibility
        {
            get
            {
                if (!string.IsNullOrEmpty(_version))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
    }
}
