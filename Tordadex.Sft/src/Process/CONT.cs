/*
 * Describes a CONT section and its list of history records. The constructor sets revision 1, the
 * CONT type and a Size of 45, and starts Histories as an empty list so records can be added
 * without a null check. Many History fields are sizes or counts next to the value they describe,
 * such as AccountNameSize beside AccountName. Nothing here keeps such pairs in step, so whoever
 * fills or writes a record must set both sides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Tordadex.Sft.Process
{
    public class CONT : Section
    {
        public CONT()
            : base()
        {
            this.Revision = 1;
            this.Type = SectionType.CONT;
            // Size starts at 45 and is not recomputed here when histories are added, so a caller
            // that changes the content must set it.
            this.Size = 45;
            this.Histories = new List<History>();
        }
        public uint VersionGUIDCount { get; set; }
        /// <summary>
        /// HistoryEntryCount is separate from Histories.Count; adding to the list does not update
        /// it.
        /// </summary>
        public uint HistoryEntryCount { get; set; }
        public Guid Version { get; set; }
        public List<History> Histories { get; set; }
        /// <summary>
        /// A flat record of one history entry holding machine, processor, timestamp and environment
        /// details as plain values, with no parsing or checks.
        /// </summary>
        public class History
        {
            public Guid Guid { get; set; }
            public uint EntrySize { get; set; }
            public uint SequencerVersionMajor { get; set; }
            public uint SequencerVersionMinor { get; set; }
            public uint SequencerVersionRevision { get; set; }
            public uint SequencerVersionBuild { get; set; }
            public uint AccountNameSize { get; set; }
            public uint WindowsVersionMajor { get; set; }
            public uint WindowsVersionMinor { get; set; }
            public uint WindowsVersionBuild { get; set; }
            public uint PlatformId { get; set; }
            public ushort ServicePackVersionMajor { get; set; }
            public ushort ServicePackVersionMinor { get; set; }
            public ushort SuiteMask { get; set; }
            public ushort SystemType { get; set; }
            public uint Processor { get; set; }
            public uint ProcessorFamily { get; set; }
            public uint PageSize { get; set; }
            public uint MinimumAddress { get; set; }
            public uint MaximumAddress { get; set; }
            public uint ProcessorMask { get; set; }
            public uint NumberOfProcessors { get; set; }
            public uint ProcessorLevel { get; set; }
            public uint ProcessorRevision { get; set; }
            /// <summary>
            /// The modification time is kept as eight separate ushort parts rather than a DateTime,
            /// so no range checks apply to any of them.
            /// </summary>
            public ushort ModificationTimestampYear { get; set; }
            public ushort ModificationTimestampMonth { get; set; }
            public ushort ModificationTimestampWeekday { get; set; }
            public ushort ModificationTimestampDay { get; set; }
            public ushort ModificationTimestampHour { get; set; }
            public ushort ModificationTimestampMinute { get; set; }
            public ushort ModificationTimestampSecond { get; set; }
            public ushort ModificationTimestampMillisecond { get; set; }
            public uint HostnameSize { get; set; }
			public uint SystemDirectoryPathSize { get; set; }
            public uint WindowsDirectoryPathSize { get; set; }
            public uint UserDirectoryPathSize { get; set; }
            public uint LastBoot { get; set; }
            public uint RemoteDesktop { get; set; }
            public uint TerminalServices { get; set; }
            public byte UpgradeMode { get; set; }
            public uint SaveMode { get; set; }
            public uint dotNetVersionSize { get; set; } 
            public uint IEVersionSize { get; set; } 
            public uint MediaPlayerVersionSize { get; set; }
            /// <summary>
            /// These strings are set independently of the size fields above, so a changed string
            /// needs its size updated too.
            /// </summary>
            public String AccountName { get; set; }
            public String Hostname { get; set; }
            public String SystemDirectoryPath { get; set; }
            public String WindowsDirectoryPath { get; set; }
            public String UserDirectoryPath { get; set; }
            public String dotNetVersion { get; set; }
            public String IEVersion { get; set; }
            public String MediaPlayerVersion { get; set; }
        }
    }
}
