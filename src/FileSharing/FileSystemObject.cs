/*
 * Describes one drive, directory or file as a flat record of name, full path, kind, hidden and
 * system flags, times and size. Three constructors fill it. One takes explicit values and defaults
 * to a visible directory. One takes a DriveInfo. One takes a FileSystemInfo, whose attributes
 * decide the kind and the flags.
 */
using System;
using System.IO;

namespace TeldeDor.FileSharing
{
    public class FileSystemObject
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public FileSystemObjectType Type { get; set; }
        public bool Hidden { get; set; }
        public bool System { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public long Size { get; set; } = 0;

        public FileSystemObject() { }

        public FileSystemObject(string name, string fullName, FileSystemObjectType type = FileSystemObjectType.Directory, bool hidden = false, bool system = false)
        {
            Name = name;
            FullName = fullName;
            Type = type;
            Hidden = hidden;
            System = system;
        }

        public FileSystemObject(DriveInfo info)
        {
            // The display name joins the volume label and the root name. Drive entries leave the
            // times unset and the size at 0.
            Name = $"{info.VolumeLabel} {info.Name}";
            FullName = info.RootDirectory.FullName;
            Type = FileSystemObjectType.Drive;
            Hidden = false;
            System = false;
        }

        public FileSystemObject(FileSystemInfo info)
        {
            Name = info.Name;
            FullName = info.FullName;
            if (info.Attributes.HasFlag(FileAttributes.Directory))
            {
                Type = FileSystemObjectType.Directory;
            }
            else
            {
                Type = FileSystemObjectType.File;
                // Size is read only for files, so directories keep 0. The length comes from a new
                // FileInfo on the same path, not from the passed info object.
                Size = new FileInfo(info.FullName).Length;
            }
            Hidden = info.Attributes.HasFlag(FileAttributes.Hidden);
            System = info.Attributes.HasFlag(FileAttributes.System);
            Created = info.CreationTime;
            Updated = info.LastWriteTime;
        }
    }
}
