namespace BusinessLayer.Snapshots
{
    public enum RegexAction
    {
        Inclusion,
        Exclusion
    }  
}
