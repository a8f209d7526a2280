// Stand-in for the outside TS.Common library: disk and folder helpers over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TS.Common.Helper
{
    public static class DiskHelper
    {
        /// <summary>Root folder of the ready fixed drive with the most free space (removable drives too unless fixedOnly).</summary>
        public static string GetHardDiskLargestFreeSpace(bool fixedOnly)
        {
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && (d.DriveType == DriveType.Fixed || (!fixedOnly && d.DriveType == DriveType.Removable)))
                .OrderByDescending(d => d.AvailableFreeSpace)
                .FirstOrDefault();
            return drive?.RootDirectory.FullName ?? string.Empty;
        }

        /// <summary>Root names of the removable drives.</summary>
        public static List<string> GetExternalHardDisks()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable).Select(d => d.Name).ToList();
        }

        /// <summary>Free bytes on the drive holding the path, or -1 when it cannot be told.</summary>
        public static long GetSpecifyDirectoryFreeSpace(string path)
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
            }
            catch
            {
                return -1;
            }
        }

        public static long GetFolderSize(string path)
        {
            if (!Directory.Exists(path))
            {
                return 0;
            }
            return new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(path, true);
            }
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        /// <summary>The path itself when free, else "name (n).ext" with the first free n above index.</summary>
        public static string GenerateLoadFileName(string path, int index = 0)
        {
            string candidate = path;
            string folder = Path.GetDirectoryName(path) ?? string.Empty;
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            while (File.Exists(candidate) || Directory.Exists(candidate))
            {
                index++;
                candidate = Path.Combine(folder, $"{name} ({index}){extension}");
            }
            return candidate;
        }
    }
}
