namespace BusinessLayer.Common
{
    /// <summary>
    /// Keys of the snapshot wizard's texts, read through Messages.GetText.
    /// </summary>
    public static class LanguageConstants
    {
        public const string SNAP2CRT_LABEL = "SNAP2CRT_LABEL";
        public const string SNAP2CRTDone_LABEL = "SNAP2CRTDone_LABEL";
        public const string SNAPCompare_LABEL = "SNAPCompare_LABEL";
        public const string LoadToPrevState = "LoadToPrevState";
        public const string FILE_IS_LOCK = "FILE_IS_LOCK";
    }
}
