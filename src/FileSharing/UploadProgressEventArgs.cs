/*
 * Immutable progress report passed to upload and download callbacks: the object key, a byte count
 * and a rounded percentage. For uploads, Length is the stream's total length; for downloads, it is
 * the number of bytes read so far.
 */
using System;

namespace TeldeDor.FileSharing
{
    public class UploadProgressEventArgs : EventArgs
    {
        public long Length { get; }
        public int Progress { get; }
        public string FileKey { get; }

        public UploadProgressEventArgs(string fileKey, long length, int progress) : base()
        {
            FileKey = fileKey;
            Length = length;
            Progress = progress;
        }

        public override string ToString()
        {
            return $"fileKey: {FileKey}; length: {Length}; progress: {Progress}";
        }
    }
}
