/*
 * Kinds of entry a FileSystemObject can be: drive, directory or file.
 */
namespace TeldeDor.FileSharing
{
    public enum FileSystemObjectType
    {
        Drive,
        Directory,
        File
    }
}
