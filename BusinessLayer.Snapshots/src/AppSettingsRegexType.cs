namespace BusinessLayer.Snapshots
{
    public enum AppSettingsRegexType
    {
        ValueContent,
        ValueName,
    }
}
