using System.Runtime.Serialization;

namespace Tordadex.MsiEditor.Wpf.TipsServiceRef
{
    // The data classes of the tips service contract (IPAService). Nothing calls the service, so
    // they carry no members.

    [DataContract]
    public class FindAdviceResult
    {
    }

    [DataContract]
    public class Advice
    {
    }

    [DataContract]
    public class MsiTable
    {
    }

    [DataContract]
    public class Permissions
    {
    }

    [DataContract]
    public enum UserAccountType
    {
    }
}
