using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// The VIRTUALENV element: environment variables, registry settings and linked packages.
    /// RegistryTree is the registry as a tree for the editor; it is not written.
    /// </summary>
    [Serializable]
    public class VirtualEnv
    {
        [XmlAttribute("TERMINATECHILDREN")]
        public string TerminateChildren { get; set; }

        [XmlArray("ENVLIST")]
        [XmlArrayItem("ENVIRONMENT")]
        public ObservableCollection<Environment> EnvironmentList { get; set; }

        [XmlArray("REGISTRY")]
        [XmlArrayItem("REGKEY")]
        public List<RegKey> Registry { get; set; }

        [XmlArray("DEPENDENCIES")]
        [XmlArrayItem("CODEBASE")]
        public List<DependenciesCodeBase> Dependencies { get; set; }

        [XmlIgnore]
        public SftKeyEntity RegistryTree { get; set; }

        public VirtualEnv()
        {
            EnvironmentList = new ObservableCollection<Environment>();
            Registry = new List<RegKey>();
            Dependencies = new List<DependenciesCodeBase>();
        }
    }

    /// <summary>
    /// An ENVIRONMENT element: the variable name as attribute, its value as text.
    /// </summary>
    [Serializable]
    public class Environment
    {
        [XmlAttribute("VARIABLE")]
        public string Variable { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// A CODEBASE under DEPENDENCIES: another package this one is linked to.
    /// </summary>
    [Serializable]
    public class DependenciesCodeBase
    {
        [XmlAttribute("HREF")]
        public string HRef { get; set; }

        [XmlAttribute("GUID")]
        public string Guid { get; set; }

        [XmlAttribute("SYSGUARDFILE")]
        public string SysGuardFile { get; set; }

        [XmlAttribute("MANDATORY")]
        public string Mandatory { get; set; }
    }
}
