namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Access rights 
    /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa374892%28v=vs.85%29.aspx">Access mask</a>
    /// </summary>
    public enum AccessMask : uint
    {
        /// <summary>
        /// The right to use the object for synchronization. 
        /// This enables a thread to wait until the object is in the signaled state. Some object types do not support this access right.
        /// </summary>
        SYNCHRONIZE = 0x100000,
        /// <summary>
        /// =ACCESS_SYSTEM_SECURITY
        /// Required to read or write the SACL.
        /// </summary>
        ACCESS_SYSTEM_SECURITY = 0x1000000, // AccessSystemAcl access type
        /// <summary>
        /// =GENERIC_WRITE
        /// Combines FILE_WRITE_ATTRIBUTES, FILE_WRITE_DATA, and SYNCHRONIZE
        /// </summary>
        GENERIC_WRITE = 0x40000000,
        /// <summary>
        /// =GENERIC_EXECUTE
        /// Combines FILE_EXECUTE and SYNCHRONIZE
        /// </summary>
        GENERIC_EXECUTE = 0x20000000,
        /// <summary>
        /// =GENERIC_READ
        /// Combines FILE_READ_ATTRIBUTES, FILE_READ_DATA, FILE_READ_EA, and SYNCHRONIZE
        /// </summary>
        GENERIC_READ = 0x80000000,
        /// <summary>
        /// Includes all of the specific, standard, and synchronize rights
        /// </summary>
        GENERIC_ALL = 0x10000000,
        /// <summary>
        /// Required to modify the DACL in the object's security descriptor
        /// </summary>
        WRITE_DAC = 0x40000,
        /// <summary>
        /// Required to change the owner in the object's security descriptor
        /// </summary>
        WRITE_OWNER = 0x80000,
        /// <summary>
        /// = STANDARD_RIGHTS_EXECUTE
        /// Includes READ_CONTROL
        /// </summary>
        STANDARD_RIGHTS_EXECUTE = READ_CONTROL,
        /// <summary>
        /// Required to read information in the object's security descriptor, not including the information in the SACL
        /// </summary>
        READ_CONTROL = 0x20000,
        /// <summary>
        /// =STANDARD_RIGHTS_READ 
        /// Includes READ_CONTROL
        /// </summary>
        STANDARD_RIGHTS_READ = READ_CONTROL,
        /// <summary>
        /// Required to delete the object
        /// </summary>
        DELETE = 0x10000,
        /// <summary>
        /// 15 bits specific to object type
        /// </summary>
        SPECIFIC_RIGHTS_ALL = 0xFFFF,
        /// <summary>
        /// The combination of DELETE, READ_CONTROL, WRITE_DAC, and WRITE_OWNER access.
        /// </summary>
        STANDARD_RIGHTS_REQUIRED = 0xF0000,
        /// <summary>
        /// =STANDARD_RIGHTS_WRITE
        /// Includes READ_CONTROL
        /// </summary>
        STANDARD_RIGHTS_WRITE = READ_CONTROL,
        /// <summary>
        /// The combination of DELETE, READ_CONTROL, WRITE_DAC, WRITE_OWNER and SYNCHRONIZE: 0xF0000
        /// | 0x100000 = 0x1F0000.
        /// </summary>
        STANDARD_RIGHTS_ALL = 0x1F0000,
        /// <summary>
        /// Several members of this enum share a value (READ_CONTROL, FILE_READ_DATA and
        /// FILE_LIST_DIRECTORY, FILE_EXECUTE and FILE_TRAVERSE), so Enum.ToString and Enum.GetName
        /// may return any of the aliased names for such a value.
        /// </summary>
        MAXIMUM_ALLOWED = 0x2000000, // the right to request the maximum permissions the caller is allowed (not an actual access mask bit)
        /// <summary>
        /// When used with directory objects, the right to create a file.
        /// </summary>
        FILE_ADD_FILE = 0x2,
        /// <summary>
        /// When used with file objects or named pipes, 
        /// the right to append data to the file or named pipe.
        /// (For local files, write operations will not overwrite existing data 
        /// if this flag is specified without FILE_WRITE_DATA.)
        /// </summary>
        FILE_APPEND_DATA = 0x4,
        /// <summary>
        /// When used with directory objects, the right to create a subdirectory.
        /// </summary>
        FILE_ADD_SUBDIRECTORY = 0x4,
        /// <summary>
        /// Directory only: includes contents of directory (files, directories or symlinks)
        /// </summary>
        FILE_DELETE_CHILD = 0x40,
        /// <summary>
        /// Executable only: execute permission on the file, 
        /// which allows the file to be run by a process
        /// If you are using VISTA or above please note that Vista restricts a files default behavior, therefore please note that the following File Permissions will not apply to you.
        /// When a new file is created by Vista, it sets the executable bit (FILE_EXECUTE) to off even if the suer has permissions.
        /// </summary>
        FILE_EXECUTE = 0x20,
        /// <summary>
        /// Directory only: difference is that write access is missing
        /// </summary>
        FILE_LIST_DIRECTORY = 0x1,
        /// <summary>
        /// View the attributes of a file. 
        /// Whenever a file is opened, the file's attributes are always read by the system 
        /// and checked against the requested access rights.
        /// </summary>
        FILE_READ_ATTRIBUTES = 0x80,
        /// <summary>
        /// Read access only. This gives the user rights to open and read a file.
        /// </summary>
        FILE_READ_DATA = 0x1,
        /// <summary>
        /// =FILE_READ_PROPERTIES
        /// </summary>
        FILE_READ_EA = 0x8,
        /// <summary>
        /// =FILE_EXECUTE 
        /// When used with directory objects, indicates the right to search 
        /// the directory for a named object (file, directory, or symlink). 
        /// This is sometimes known as a search or "lookup" operation.
        /// </summary>
        FILE_TRAVERSE = 0x20,
        /// <summary>
        ///  Write/change attributes of a file. 
        ///  Write/change the attributes of a file or directory, such as read-only or hidden.
        /// </summary>
        FILE_WRITE_ATTRIBUTES = 0x100,
        /// <summary>
        /// Write only. This gives the user rights to create and write data to a file. 
        /// When used with file objects or named pipes, 
        /// it grants the right to overwrite the file or named pipe (FILE_APPEND_DATA is required to preserve existing data).
        /// </summary>
        FILE_WRITE_DATA = 0x2,
        /// <summary>
        /// =FILE_WRITE_PROPERTIES
        /// </summary>
        FILE_WRITE_EA = 0x10,
    }
}
