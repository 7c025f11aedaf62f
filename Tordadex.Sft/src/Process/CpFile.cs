/*
 * Groups the contents of the file named by FileName: a header, a unique identifier, and lists of
 * sections and entry records. There is no constructor, so every list property starts null and must
 * be assigned before use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Tordadex.Sft.Process
{
    public class CpFile
    {
        public const string FileName = "osguard.cp";
        public CPHeader Header { get; set; }
        public Guid UniqueIdentifier {get; set;}
        public List<CPSection> Sections { get; set; }
        public List<MappingDataEntry> MappingDataEntries { get; set; }
        public List<VRDEntry> RegistryEntries { get; set; }
        public List<VRDEntry> UserRegistryEntries { get; set; }
        public MachineVRD MachineVRD { get; set; }
        public List<FontDataEntry> FontEntries { get; set; }
        public List<ListOfVFSEntry> ListOfVFSEntries { get; set; }
        public List<NTObjectsEntry> NTObjectsEntries { get; set; }
    }
}
