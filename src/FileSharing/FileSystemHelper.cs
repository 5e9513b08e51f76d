/*
 * Finds a free file name by inserting an index such as " (2)" before the extension, probing the
 * file system with File.Exists. The index search first doubles, then bisects.
 */
using System.IO;
using System;

namespace TeldeDor.FileSharing
{
    public static class FileSystemHelper
    {
        private static string numberPattern = " ({0})";

        public static string NextAvailableFilename(string path)
        {
            if (!File.Exists(path)) return path;
            // Braces in the path are doubled so that string.Format keeps them as they are.
            string escaped = path.Replace("{", "{{").Replace("}", "}}");
            // For "a.txt" the pattern becomes "a ({0}).txt"; a path without an extension gets the
            // index appended at the end.
            if (Path.HasExtension(escaped)) return GetNextFilename(escaped.Insert(escaped.LastIndexOf(Path.GetExtension(escaped)), numberPattern));
            return GetNextFilename(escaped + numberPattern);
        }

        private static string GetNextFilename(string pattern)
        {
            string tmp = string.Format(pattern, 1);

            // If formatting with 1 changes nothing, the pattern holds no {0} placeholder.
            if (tmp == pattern) throw new ArgumentException("The pattern must include an index place-holder", "pattern");

            if (!File.Exists(tmp)) return tmp;

            // Doubling max stops at a free index, then bisection narrows min and max until they
            // are adjacent. For example, with indices 1 to 5 taken, max goes 2, 4, 8, the pivots
            // are 6 then 5, and 6 is returned.
            int min = 1, max = 2;

            while (File.Exists(string.Format(pattern, max))) { min = max; max *= 2; }
                
            while (min != max - 1)
            {
                int pivot = (max + min) / 2;
                if (File.Exists(string.Format(pattern, pivot))) min = pivot;
                else max = pivot;
            }

            return string.Format(pattern, max);
        }

    }
}
