/*
 * Presents one service's registry key as typed properties. Each property reads or writes a named
 * value in the wrapped SftKeyEntity, so the key holds all of the state and every change lands in
 * it directly.
 */
using System;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;

namespace AppvGenWpf.VirtualServices
{
    public class ServicesWrapper 
    {
        SftKeyEntity serviceKey;
        public ServicesWrapper(string displayName, string descriptionName, string pathToExecutable, StartupType startupType,
                                   string logOnAs, SftKeyEntity key)
        {
            DisplayName = displayName;
            DescriptionName = descriptionName;
            PathToExecutable = pathToExecutable;
            Startup = startupType;
            LogOnAs = logOnAs;
            ServiceKey = key;
        }
        public ServicesWrapper(SftKeyEntity key)
        {
            ServiceKey = key;
        }
        public SftKeyEntity ServiceKey
        {
            get { return serviceKey; }
            set { serviceKey = value; }
        }
        public string LogOnAs
        {
            get
            {
                object logOnAs = serviceKey.GetValue("ObjectName");
                // A null for ObjectName is reported as LocalSystem. The default is not written
                // back to the key.
                return logOnAs != null ? (string) logOnAs : "LocalSystem";
            }
            set
            {
                serviceKey.SetValue("ObjectName", value);
            }
        }
        public string PathToExecutable
        {
            get
            {
                // These getters cast to string, so a stored non-string value throws
                // InvalidCastException, while a null stays null.
                return (string)serviceKey.GetValue("ImagePath");
            }
            set
            {
                serviceKey.SetValue("ImagePath", value);
            }
        }
        public string DescriptionName
        {
            get
            {
                return (string)serviceKey.GetValue("Description");
            }
            set
            {
                serviceKey.SetValue("Description", value);
            }
        }
        public string DisplayName
        {
            get
            {
                return (string)serviceKey.GetValue("DisplayName");
            }
            set
            {
                serviceKey.SetValue("DisplayName", value);
            }
        }
        public StartupType Startup
        {
            get
            {
                // A null Start converts to 0. The number is cast with no range check, so a value
                // outside StartupType comes back as an undefined member.
                int start = Convert.ToInt32(serviceKey.GetValue("Start"));
                StartupType val = (StartupType) start;
                return val;
            }
            set
            {
                // Stored as an int, the same form the getter converts back.
                serviceKey.SetValue("Start", (int)value);
            }
        }

    }
}
