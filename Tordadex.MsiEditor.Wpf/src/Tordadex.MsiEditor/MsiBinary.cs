namespace Tordadex.MsiEditor
{
    /// <summary>
    /// Value of a binary (stream) cell. FilePath names a file whose bytes the cell takes when it
    /// is written; a cell read from the package has no FilePath and keeps its bytes there.
    /// </summary>
    public class MsiBinary
    {
        public string FilePath { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// A copy of the bytes the model saved before the row left the package, so that adding
        /// the row again writes them back.
        /// </summary>
        internal string StoredCopy { get; set; }

        internal string SourceFile
        {
            get { return FilePath ?? StoredCopy; }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(FilePath) ? "<binary>" : FilePath;
        }
    }
}
