namespace StudioRuntimes
{
    /// <summary>How much of a download has come in; the total is unknown when the server does not say.</summary>
    public struct DownloadProgress
    {
        public long BytesRead { get; }
        public long? TotalLength { get; }

        public DownloadProgress(long bytesRead, long? totalLength)
        {
            BytesRead = bytesRead;
            TotalLength = totalLength;
        }
    }
}
