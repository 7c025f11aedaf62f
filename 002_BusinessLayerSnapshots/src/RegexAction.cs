using BusinessLayer.Common.StorageEntities;

namespace BusinessLayer.Snapshots
{
    public enum RegexAction
    {
        Inclusion,
        Exclusion
    }  
}
