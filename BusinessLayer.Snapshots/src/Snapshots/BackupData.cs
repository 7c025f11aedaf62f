namespace BusinessLayer.Snapshots.Snapshots
{
    public class BackupData
    {
        public string PackageName { get; set; }
        public string AssetDir { get; set; }
        public string Comment { get; set; }
    }
}
