using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable()]
    public class CodeBase : INotifyPropertyChanged
    {
        private string hRef;
        private string hRefPckName;
        private string hRefType;
        private string hRefPort;
        private string hRefName;
        private string fileName;

        /// <summary>
        /// Волная получает значения создаваемое в проекте.
        /// Контракт предполагает ! что путь заполнен только именем файла!
        /// 
        /// Добавление serverHrefName
        /// </summary>
        [XmlAttribute("HREF")]
        public string HRef
        {
            get
            {
                return hRef;
            }
            set
            {
                hRef = value;
                if (string.IsNullOrEmpty(hRef))
                {
                    ReCreateHref();
                    return;
                }
                hRefType = hRef.Substring(0, hRef.IndexOf(":")).ToUpper();
                // The +3 skips the "://" itself; the host runs up to the next colon.
                int hRefNameStart = hRef.IndexOf("://", 0) + 3;
                int hRefNameEnd = hRef.IndexOf(":", hRefNameStart);
                int hRefPortEnd;
                if (hRefNameEnd < 0)
                {
                    // Without a port the host runs up to the first slash, and the port is the
                    // scheme's default.
                    hRefPortEnd = hRef.IndexOf("/", hRefNameStart);
                    if (hRefPortEnd < 0) hRefPortEnd = hRef.Length;
                    hRefName = hRef.Substring(hRefNameStart, hRefPortEnd - hRefNameStart);
                    hRefPort = DefaultPort(hRefType);
                }
                else
                {
                    hRefName = hRef.Substring(hRefNameStart, hRefNameEnd - hRefNameStart);
                    // The port ends at the first slash after the host, so the package keeps any later
                    // slashes; an address without a slash ends with its port.
                    hRefPortEnd = hRef.IndexOf("/", hRefNameEnd);
                    if (hRefPortEnd < 0) hRefPortEnd = hRef.Length;
                    hRefPort = hRef.Substring(hRefNameEnd + 1, hRefPortEnd - hRefNameEnd - 1);
                }
                hRefPckName = hRefPortEnd < hRef.Length ? hRef.Substring(hRefPortEnd + 1) : string.Empty;
                RaisePropertyChanged("HRefType");
                RaisePropertyChanged("HRefPort");
                RaisePropertyChanged("HRefName");
                RaisePropertyChanged("HRef");
            }
        }

        /// <summary>
        /// Not saved on its own; HREF carries this part and restores it on load.
        /// </summary>
        [XmlIgnore]
        public string HRefPckName
        {
            get
            {
                return hRefPckName;
            }
            set
            {
                hRefPckName = value;
                ReCreateHref();
            }
        }
        [XmlIgnore]
        public string HRefType
        {
            get
            {
                // Reading an empty type stores RTSP, so the getter changes state.
                if (hRefType == null || hRefType.Equals(string.Empty))
                {
                    hRefType = "RTSP";
                    return hRefType;
                }
                return hRefType;
            }
            set
            {
                hRefType = value;
                // Choosing a type overwrites the port with that scheme's default. To keep a custom
                // port, set HRefPort after HRefType.
                hRefPort = DefaultPort(hRefType);
                RaisePropertyChanged("HRefType");
                ReCreateHref();
            }
        }

        /// <summary>
        /// The default port of a scheme; unknown types get 322.
        /// </summary>
        private static string DefaultPort(string type)
        {
            switch (type)
            {
                case "HTTP":
                    return "80";
                case "RTSP":
                    return "554";
                case "RTSPS":
                    return "322";
                case "HTTPS":
                    return "443";
                default:
                    return "322";
            }
        }
        [XmlIgnore]
        public string HRefPort
        {
            get
            {
                // Reading an empty port stores 554, like the type default above.
                if (hRefPort == null || hRefPort.Equals(string.Empty))
                {
                    hRefPort = "554"; //по умолчанию
                    return "554";
                }
                return hRefPort;
            }
            set
            {
                hRefPort = value;
                RaisePropertyChanged("HRefPort");
                ReCreateHref();
            }
        }
        /// <summary>
        /// Значение хоста(имени) серврера. По умолчанию OSDtemplate.DefaultServerHrefName 
        /// </summary>
        [XmlIgnore]
        public string HRefName
        {
            get
            {
                if (hRefName == null || hRefName.Equals(string.Empty))
                {
                    // Returns the default without storing it; ReCreateHref is what stores it.
                    return OSDtemplate.DefaultServerHrefName;
                }
                return hRefName;
            }
            set
            {
                hRefName = value;
                RaisePropertyChanged("HRefName");
                ReCreateHref();
            }
        }
        /// <summary>
        /// пересоздает HREF
        /// </summary>
        private void ReCreateHref()
        {
            if (string.IsNullOrEmpty(hRefName))
            {
                hRefName = OSDtemplate.DefaultServerHrefName;
            }
            // Fields still null because they were never read or set block the rebuild, since the
            // getter defaults apply only on reading. A null package formats as empty.
            if (hRefType != null && hRefName != null && hRefPort != null)
            {
                // Going through HRef re-parses the built string, so the parts and the address stay
                // in step and the setter's notifications fire.
                HRef = string.Format("{0}://{1}:{2}/{3}", hRefType, hRefName, hRefPort, hRefPckName);
                RaisePropertyChanged("HRef");
            }
        }
        /// <summary>
        /// Идентификатор компонента	
        /// </summary>
        [XmlAttribute("GUID")]
        public string Guid { get; set; }
        /// <summary>
        /// Параметры клиентского компонента, например, командная строка просмотрщика.	
        /// </summary>
        [XmlAttribute("PARAMETERS")]
        public string Parameters { get; set; }
        /// <summary>
        /// Имя файла компонента на сервере.			
        /// </summary>
        [XmlAttribute("FILENAME")]
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                // The notification is raised only when the name actually changes.
                if (!value.Equals(fileName))
                {
                    fileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }
        /// <summary>
        /// Идентификатор GuardFile для управления загрузкой компонентов	
        /// </summary>
        [XmlAttribute("SYSGUARDFILE")]
        public string SysGuardFile { get; set; }
        /// <summary>
        /// 	Размер файла скрипта. 
        /// </summary>
        [XmlAttribute("SIZE")]
        public long Size { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
