namespace BusinessLayer.Snapshots.Snapshots.FileAnalyzer
{
    internal enum FileType
    {
        Text = 0,
        Binary
    }
}
