/*
 * Holds one shortcut entry mapped to XML attributes, plus an in-memory BaseLink that is not
 * serialized. Only Location raises PropertyChanged; the other properties change silently.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class Shortcut : INotifyPropertyChanged
    {
        string location;
        string icon;


        /// <summary>
        /// Strings start empty, not null, because the Location and Icon setters call methods on
        /// their values.
        /// </summary>
        public Shortcut()
        {
            Location = string.Empty;
            FileName = string.Empty;
            Overridden = string.Empty;
            Display = string.Empty;
            Icon = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlAttribute("LOCATION")]
        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                // The incoming value is the one called on, so assigning null throws
                // NullReferenceException.
                if (!value.Equals(location))
                {
                    location = value;
                    RaisePropertyChanged("Location");
                }
            }
        }

        [XmlAttribute("FILENAME")]
        public string FileName { get; set; }

        [XmlAttribute("OVERRIDDEN")]
        public string Overridden { get; set; }

        [XmlAttribute("DISPLAY")]
        public string Display { get; set; }

        [XmlAttribute("ICON")]
        public string Icon
        {
            get { return icon; }
            set
            {
                if (icon != value)
                {
                    icon = value;
                }
                // Only paths containing ".lnk" are rewritten: "x.lnk.ico.ico" becomes "x.lnk.ico"
                // and then "x.ico". "x.ico.ico" is kept as is.
                if (icon.Contains(".lnk"))
                {
                    icon = icon.Replace(".ico.ico", ".ico").Replace(".lnk.ico", ".ico");
                }
            }
        }
        [XmlIgnore]
        public SftFileEntity BaseLink { get; set; }

        /// <summary>
        /// Public, so other code can raise notifications for properties whose setters stay silent.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    };
}
