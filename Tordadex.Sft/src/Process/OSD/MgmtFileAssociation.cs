using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Tordadex.Sft.Utils;

namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// The MGMT_FILEASSOCIATIONS element: file extensions and the ProgIds they open with.
    /// </summary>
    [Serializable]
    public class MgmtFileAssociation
    {
        [XmlArray("FILEEXTENSIONLIST")]
        [XmlArrayItem("FILEEXTENSION")]
        public List<FileExtension> FileExtensionList { get; set; }

        [XmlArray("PROGIDLIST")]
        [XmlArrayItem("PROGID")]
        public ProgIdList ProgIdList { get; set; }

        public MgmtFileAssociation()
        {
            FileExtensionList = new List<FileExtension>();
            ProgIdList = new ProgIdList();
        }
    }

    [Serializable]
    public class ProgIdList : List<ProgId>
    {
        /// <summary>
        /// A deep copy: later edits of either list do not reach the other.
        /// </summary>
        public ProgIdList Clone()
        {
            return CloneSerializable.Clone(this);
        }
    }
}
