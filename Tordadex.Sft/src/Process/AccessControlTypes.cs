namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Access control entry (ACE) types
    /// Described at http://msdn.microsoft.com/en-us/library/windows/desktop/aa375921%28v=vs.85%29.aspx
    /// </summary>
    public enum AccessControlTypes : byte
    {
        /// <summary>
        /// An ACCESS_ALLOWED_ACE (ansi)
        /// </summary>
        ACCESS_ALLOWED_ACE_TYPE = 0x0,

        /// <summary>
        /// An ACCESS_ALLOWED_CALLBACK_ACE structure that controls access to a file object, directory object, or registry key
        /// </summary>
        ACCESS_ALLOWED_CALLBACK_ACE_TYPE = 0x9,

        /// <summary>
        /// An ACCESS_ALLOWED_CALLBACK_OBJECT_ACE structure that controls access to a file object or directory object
        /// </summary>
        ACCESS_ALLOWED_CALLBACK_OBJECT_ACE_TYPE = 0xb,

        /// <summary>
        /// An ACCESS_ALLOWED_COMPOUND_ACE structure [reserved for future use]
        /// </summary>
        ACCESS_ALLOWED_COMPOUND_ACE_TYPE = 0x4,

        /// <summary>
        /// An ACCESS_ALLOWED_OBJECT_ACE structure that controls access to a file or registry key
        /// </summary>
        ACCESS_ALLOWED_OBJECT_ACE_TYPE = 0x5,

        /// <summary>
        /// An ACCESS_DENIED_ACE structure that controls access to a file or registry key (ansi)
        /// </summary>
        ACCESS_DENIED_ACE_TYPE = 0x1,

        /// <summary>
        /// An ACCESS_DENIED_CALLBACK_ACE structure that controls access to a file object, directory object, or registry key
        /// </summary>
        ACCESS_DENIED_CALLBACK_ACE_TYPE = 0xa,

        /// <summary>
        /// An ACCESS_DENIED_CALLBACK_OBJECT_ACE structure that controls access to a file object or directory object
        /// </summary>
        ACCESS_DENIED_CALLBACK_OBJECT_ACE_TYPE = 0xc,

        /// <summary>
        /// An ACCESS_DENIED_OBJECT_ACE structure that controls access to a file or registry key
        /// </summary>
        ACCESS_DENIED_OBJECT_ACE_TYPE = 0x6,

        /// <summary>
        /// [Obsolete, see ACCESS_MAX_MS_OBJECT_ACE_TYPE]
        /// </summary>
        ACCESS_MAX_MS_ACE_TYPE = 0x8,

        /// <summary>
        /// [Obsolete, see ACCESS_MIN_MS_OBJECT_ACE_TYPE]
        /// </summary>
        ACCESS_MAX_MS_OBJECT_ACE_TYPE = 0x8,

        /// <summary>
        /// [Obsolete]
        /// </summary>
        ACCESS_MAX_MS_V2_ACE_TYPE = 0x3,

        /// <summary>
        /// [Obsolete]
        /// </summary>
        ACCESS_MAX_MS_V3_ACE_TYPE = 0x4,

        /// <summary>
        /// [Obsolete, see ACCESS_MIN_MS_ACE_TYPE]
        /// </summary>
        ACCESS_MAX_MS_V4_ACE_TYPE = 0x8,

        /// <summary>
        /// WIN NT 4.0, WIN2000
        /// </summary>
        ACCESS_MAX_MS_V5_ACE_TYPE = 0x10,

        /// <summary>
        /// [Obsolete]
        /// </summary>
        ACCESS_MIN_MS_ACE_TYPE = 0x0,

        /// <summary>
        /// [Obsolete]
        /// </summary>
        ACCESS_MIN_MS_OBJECT_ACE_TYPE = 0x5,

        /// <summary>
        /// An ACCESS_SYSTEM_AUDIT_ACE structure that logs audit messages when an access attempt fails (ansi)
        /// </summary>
        SYSTEM_ALARM_ACE_TYPE = 0x3,

        /// <summary>
        /// An ACCESS_SYSTEM_ALARM_CALLBACK_ACE structure that logs audit messages when an access attempt fails for a file object, directory object, or registry key
        /// </summary>
        SYSTEM_ALARM_CALLBACK_ACE_TYPE = 0xe,

        /// <summary>
        /// An ACCESS_SYSTEM_ALARM_CALLBACK_OBJECT_ACE structure that logs audit messages when an access attempt fails for a file object or directory object
        /// </summary>
        SYSTEM_ALARM_CALLBACK_OBJECT_ACE_TYPE = 0x10,

        /// <summary>
        /// An ACCESS_SYSTEM_AUDIT_OBJECT_ACE structure that logs audit messages when an access attempt fails
        /// </summary>
        SYSTEM_ALARM_OBJECT_ACE_TYPE = 0x8,

        /// <summary>
        /// An ACCESS_SYSTEM_AUDIT_ACE structure that logs audit messages when accesses occur (ansi)
        /// </summary>
        SYSTEM_AUDIT_ACE_TYPE = 0x2,

        /// <summary>
        /// An ACCESS_SYSTEM_AUDIT_ACE structure that logs audit messages when accesses occur for a file object, directory object, or registry key
        /// </summary>
        SYSTEM_AUDIT_CALLBACK_ACE_TYPE = 0xd,

        /// <summary>
        /// An ACCESS_SYSTEM_AUDIT_ACE structure that logs audit messages when accesses occur for a file object, directory object, or registry key
        /// </summary>
        SYSTEM_AUDIT_CALLBACK_OBJECT_ACE_TYPE = 0xf,

        /// <summary>
        /// An ACCESS_SYSTEM_AUDIT_OBJECT_ACE structure that logs audit messages when accesses occur
        /// </summary>
        SYSTEM_AUDIT_OBJECT_ACE_TYPE = 0x7,
    }
}
