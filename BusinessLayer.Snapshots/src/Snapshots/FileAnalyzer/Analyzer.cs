namespace BusinessLayer.Snapshots.Snapshots.FileAnalyzer
{
    using System;
    using System.IO;

    internal class AnalysisResult
    {
        public FileType FileType { get; set; }
    }

    /// <summary>
    /// Tells a text file from a binary one by its first bytes: a NUL byte makes it binary.
    /// Analyze closes the stream, so the file can be opened again right after.
    /// </summary>
    internal class Analyzer
    {
        private const int SampleSize = 8000;
        private readonly Stream _stream;

        public Analyzer(Stream stream)
        {
            _stream = stream;
        }

        public AnalysisResult Analyze()
        {
            using (_stream)
            {
                byte[] sample = new byte[SampleSize];
                int length = 0, read;
                while (length < SampleSize && (read = _stream.Read(sample, length, SampleSize - length)) > 0)
                {
                    length += read;
                }

                return new AnalysisResult
                       {
                           FileType = Array.IndexOf(sample, (byte)0, 0, length) >= 0 ? FileType.Binary : FileType.Text
                       };
            }
        }
    }
}
