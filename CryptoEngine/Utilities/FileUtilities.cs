using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

namespace MimeTec.Libraries.CryptoEngine.Utilities
{
    /// <summary>
    /// File, directory and drive helpers. None throws: a failure gives false, -1 or null.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Tests if files can be created in a directory: the nearest existing folder on its path is writable.
        /// </summary>
        public static bool DirectoryCanCreate(string DirectoryPath)
        {
            try
            {
                string path = Path.GetFullPath(DirectoryPath);
                while (path != null && !Directory.Exists(path))
                    path = Path.GetDirectoryName(path);
                return path != null && DirectoryIsWritable(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tests if a directory exists.
        /// </summary>
        public static bool DirectoryExists(string DirectoryPath)
        {
            return !string.IsNullOrEmpty(DirectoryPath) && Directory.Exists(DirectoryPath);
        }

        /// <summary>
        /// Returns the number of files in a directory; 0 when it is missing or unreadable.
        /// </summary>
        public static int DirectoryGetFileCount(string DirectoryPath)
        {
            string[] files = DirectoryGetFiles(DirectoryPath);
            return files == null ? 0 : files.Length;
        }

        /// <summary>
        /// Returns the paths of the files in a directory, or null on failure.
        /// </summary>
        public static string[] DirectoryGetFiles(string DirectoryPath)
        {
            try
            {
                return Directory.GetFiles(DirectoryPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the full path of a file's parent directory, or null on failure.
        /// </summary>
        public static string DirectoryGetPath(string FilePath)
        {
            try
            {
                return Path.GetDirectoryName(Path.GetFullPath(FilePath));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the total size in bytes of the files in a directory tree, or -1 on failure.
        /// </summary>
        public static long DirectoryGetSize(string DirectoryPath)
        {
            try
            {
                return new DirectoryInfo(DirectoryPath).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Tests if an existing directory accepts a new file, by creating and removing one.
        /// </summary>
        public static bool DirectoryIsWritable(string DirectoryPath)
        {
            try
            {
                string probe = Path.Combine(DirectoryPath, Path.GetRandomFileName());
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the free space in bytes available to the user on a drive, or -1 on failure.
        /// </summary>
        public static long DriveGetFreeSpace(string DrivePath)
        {
            try
            {
                return new DriveInfo(DrivePath).AvailableFreeSpace;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the root of the drive that holds a path, or null on failure.
        /// </summary>
        public static string DriveGetPath(string FilePath)
        {
            try
            {
                return Path.GetPathRoot(Path.GetFullPath(FilePath));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Copies a file, creating the target's directory; an existing target is not overwritten.
        /// </summary>
        public static bool FileCopy(string SourcePath, string TargetPath)
        {
            try
            {
                Directory.CreateDirectory(DirectoryGetPath(TargetPath));
                File.Copy(SourcePath, TargetPath, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a file; false when it is missing or cannot be deleted.
        /// </summary>
        public static bool FileDelete(string FilePath)
        {
            try
            {
                if (!FileExists(FilePath))
                    return false;
                File.Delete(FilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tests if a file exists.
        /// </summary>
        public static bool FileExists(string FilePath)
        {
            return !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath);
        }

        /// <summary>
        /// Returns a file's name with its extension, or null on failure.
        /// </summary>
        public static string FileGetFullName(string FilePath)
        {
            try
            {
                return Path.GetFileName(FilePath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a file's name without its extension, or null on failure.
        /// </summary>
        public static string FileGetName(string FilePath)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(FilePath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a file's length in bytes, or -1 on failure.
        /// </summary>
        public static long FileGetSize(string FilePath)
        {
            try
            {
                return new FileInfo(FilePath).Length;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the first free path of the form name(n).ext in the file's directory, or null on failure.
        /// </summary>
        public static string FileGetUniqueName(string FilePath)
        {
            try
            {
                string directory = DirectoryGetPath(FilePath), name = Path.GetFileNameWithoutExtension(FilePath), extension = Path.GetExtension(FilePath);
                string path = FilePath;
                for (int i = 1; File.Exists(path) || Directory.Exists(path); i++)
                    path = Path.Combine(directory, name + "(" + i + ")" + extension);
                return path;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tests if the current user can open a file for the read and write rights asked for, and for
        /// Delete, if the file is not read-only and its directory is writable.
        /// </summary>
        public static bool FileHasPermission(string FilePath, FileSystemRights Rights)
        {
            try
            {
                if (!FileExists(FilePath))
                    return false;
                if ((Rights & FileSystemRights.Delete) != 0 && (FileIsReadOnly(FilePath) || !DirectoryIsWritable(DirectoryGetPath(FilePath))))
                    return false;
                if ((Rights & FileSystemRights.ReadData) != 0)
                    using (new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                if ((Rights & FileSystemRights.WriteData) != 0)
                    using (new FileStream(FilePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tests if a file has the read-only attribute; false when it is missing.
        /// </summary>
        public static bool FileIsReadOnly(string FilePath)
        {
            try
            {
                return FileExists(FilePath) && (File.GetAttributes(FilePath) & FileAttributes.ReadOnly) != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Combines a directory path and a file name, or returns null on failure.
        /// </summary>
        public static string FileJoinPaths(string DirectoryPath, string FileName)
        {
            try
            {
                return Path.Combine(DirectoryPath, FileName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes an attribute from a file.
        /// </summary>
        public static bool FileRemoveAttribute(string FilePath, FileAttributes Attribute)
        {
            try
            {
                File.SetAttributes(FilePath, File.GetAttributes(FilePath) & ~Attribute);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
