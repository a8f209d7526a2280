/*
 * Builds non-colliding file and folder paths by appending "_1", "_2" and so on, checks whether a
 * file of a given size already exists, and splits, joins and sanitizes path strings.
 * GetValidFilePath and GetValidFolderPath check their arguments and share GetValidPath, which can
 * also create the needed directory. The splitters cut at the last '\' or '/', and the non-"Source"
 * variants replace characters from the two static invalid-character arrays with '_'. Most methods
 * catch exceptions and fall back to a manual string operation or to the input itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ICloudRecovery.Module.Helper
{
    public static class ICR_PathHelper
    {
        /// <summary>
        /// Throws ArgumentException when dir or fileName is null or empty. Otherwise it returns
        /// dir\fileName or the first free dir\name_N.ext, creating dir first when needCreateDir is
        /// set.
        /// </summary>
        public static string GetValidFilePath(string dir, string fileName, bool needCreateDir = false)
        {
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("ICR_PathHelper.GetValidFilePath: 无效的参数!");
            }

            return GetValidPath(dir, fileName, needCreateDir);
        }
        /// <summary>
        /// Works like GetValidFilePath but probes for folders, and with needCreateDir it creates
        /// the returned folder itself, not only its parent.
        /// </summary>
        public static string GetValidFolderPath(string dir, string folderName, bool needCreateDir = false)
        {
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(folderName))
            {
                throw new ArgumentException("ICR_PathHelper.GetValidFolderPath: 无效的参数!");
            }

            return GetValidPath(dir, folderName, needCreateDir, false);
        }

        /// <summary>
        /// Returns Path.Combine(dir, name) when that does not exist; otherwise it tries name_1,
        /// name_2, ... until one is free, with no upper bound. Example: if "a.txt" and "a_1.txt"
        /// are in dir, the result is dir\a_2.txt. For folders the extension is never split off, so
        /// "x.y" becomes "x.y_1".
        /// </summary>
        private static string GetValidPath(string dir, string name, bool needCreateDir = false, bool isFilePath = true)
        {
            try
            {
                string filePath = Path.Combine(dir, name);
                bool exist = isFilePath ? File.Exists(filePath) : Directory.Exists(filePath);
                // A file only needs its parent to exist, while for a folder the target path itself
                // is the directory to create.
                var checkDir = isFilePath ? dir : filePath;

                if (!exist)
                {
                    if (needCreateDir && !Directory.Exists(checkDir))
                    {
                        Directory.CreateDirectory(checkDir);
                    }

                    return filePath;
                }

                //此时已存在
                string pureName = isFilePath ? Path.GetFileNameWithoutExtension(name) : name;
                string ext = isFilePath ? Path.GetExtension(name) : "";
                if (ext == null) ext = "";
                var fileExt = ext;
                string f = "";

                int idx = 1;
                exist = true;
                while (exist)
                {
                    f = $"{pureName}_{idx}{fileExt}";
                    filePath = Path.Combine(dir, f);
                    exist = isFilePath ? File.Exists(filePath) : Directory.Exists(filePath);

                    if (!exist)
                    {
                        break;
                    }

                    idx++;
                }

                checkDir = isFilePath ? dir : filePath;

                if (needCreateDir && !Directory.Exists(checkDir))
                {
                    Directory.CreateDirectory(checkDir);
                }

                return filePath;
            }
            catch (Exception)
            {

            }
            // Any exception from probing or creating ends here, with plain concatenation through a
            // backslash, the original unsuffixed name and no directory created.
            return dir + (dir.EndsWith("\\") ? "" : "\\") + name;
        }

        /// <summary>
        /// True only when the file exists and its length equals fileSize exactly; a missing file or
        /// any I/O exception gives false.
        /// </summary>
        public static bool CheckFileRepeat(string filePath, ulong fileSize)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return false;
                }
                FileInfo fInfo = new FileInfo(filePath);
                // A fileSize above long.MaxValue turns negative in the cast and so never matches.
                return fInfo.Length == (long)fileSize;
            }
            catch (Exception)
            {

            }
            return false;
        }
        public static bool CheckFileRepeat(string dir, string fileName, ulong fileSize)
        {
            try
            {
                return CheckFileRepeat(Path.Combine(dir, fileName), fileSize);
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Normalizes to an upper-case extension with a leading dot: "jpg" and ".jpg" both give
        /// ".JPG". Blank input gives an empty string.
        /// </summary>
        public static string GetFullExt(string ext) 
        {
            if (string.IsNullOrWhiteSpace(ext))
            {
                return string.Empty;
            }

            string str = ext.ToUpper();
            if (!ext.StartsWith("."))
            {
                str = "." + str;
            }

            return str;
        }

        #region Path扩展方法

        /// <summary>
        /// If Path.GetPathRoot throws, returns the first three characters (such as "C:\") when the
        /// path is longer than three characters, else an empty string.
        /// </summary>
        public static string GetPathRoot(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            try
            {
                return Path.GetPathRoot(path);
            }
            catch
            {
                if (path.Length > 3)
                {
                    return path.Substring(0, 3);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns everything before the last '\' or '/', with invalid path characters (including
        /// '*' and '?') replaced by '_': "a\b?c\f.txt" gives "a\b_c". A path without a separator,
        /// or ending with one, is returned whole but still sanitized.
        /// </summary>
        public static string GetDirectoryName(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            try
            {
                int rightPos = path.LastIndexOfAny(new char[] { '\\', '/' });
                string dir = string.Empty;
                if (-1 == rightPos || rightPos + 1 >= path.Length)
                {
                    dir = path;
                }
                else
                {
                    dir = path.Substring(0, rightPos);
                }

                if (dir.IndexOfAny(_invalidPathChars) != -1)
                {
                    foreach (char c in _invalidPathChars)
                    {
                        dir = dir.Replace(c.ToString(), "_");
                    }
                }

                return dir;
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Trims spaces around every segment and rejoins with '\': "C:\ a \b /c.txt" gives
        /// "C:\a\b\c.txt". Empty segments vanish, so doubled or leading separators are dropped.
        /// </summary>
        public static string RemoveSpacePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            try
            {
                var splitArr = path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < splitArr.Length - 1; i++)
                {
                    stringBuilder.Append(splitArr[i].Trim() + "\\");
                }
                // When every segment is empty the array is empty, so this index throws and the
                // catch returns the original path.
                stringBuilder.Append(splitArr[splitArr.Length - 1].Trim());
                return stringBuilder.ToString();
            }
            catch (Exception)
            {

            }
            return path;
        }

        /// <summary>
        /// Returns the text after the last separator, with invalid file-name characters replaced by
        /// '_': "d\a?b.txt" gives "a_b.txt". A path with no separator or ending in one is returned
        /// unchanged and unsanitized.
        /// </summary>
        public static string GetFileName(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            try
            {
                int rightPos = path.LastIndexOfAny(new char[] { '\\', '/' });
                if (-1 == rightPos || rightPos + 1 >= path.Length)
                {
                    return path;
                }

                string name = path.Substring(rightPos + 1);

                if (name.IndexOfAny(_invalidFileNameChars) != -1)
                {
                    foreach (char c in _invalidFileNameChars)
                    {
                        name = name.Replace(c.ToString(), "_");
                    }
                }

                return name;
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// If Path.GetExtension throws, falls back to the text from the last '.', dot included, or
        /// an empty string when there is none.
        /// </summary>
        public static string GetExtension(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }
            try
            {
                return Path.GetExtension(fileName);
            }
            catch
            {
                try
                {
                    int pos = fileName.LastIndexOf(".");
                    if (pos != -1)
                    {
                        return fileName.Substring(pos);
                    }
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Makes the same cut as GetDirectoryName but with no character replacement and no
        /// exception handling.
        /// </summary>
        public static string GetSourceDirectoryName(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            int rightPos = path.LastIndexOfAny(new char[] { '\\', '/' });
            if (-1 != rightPos && rightPos + 1 < path.Length)
            {
                return path.Substring(0, rightPos);
            }

            return path;
        }
        public static string GetSourceFileName(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            int rightPos = path.LastIndexOfAny(new char[] { '\\', '/' });
            if (-1 != rightPos && rightPos + 1 < path.Length)
            {
                return path.Substring(rightPos + 1);
            }

            return path;
        }

        /// <summary>
        /// When Path.Combine throws, joins the parts by hand, inserting '\' only where the text so
        /// far does not already end in '\' or '/'.
        /// </summary>
        public static string Combine(params string[] paths)
        {
            string str = string.Empty;
            if (paths == null || paths.Length == 0)
            {
                return "";
            }
            try
            {
                str = Path.Combine(paths);
            }
            catch
            {
                StringBuilder stringBuilder = new StringBuilder();
                if (paths.Length == 0)
                {
                    return string.Empty;
                }
                stringBuilder.Append(paths[0]);
                for (int i = 1; i < paths.Length; i++)
                {
                    if (stringBuilder[stringBuilder.Length - 1] != '\\' && stringBuilder[stringBuilder.Length - 1] != '/')
                    {
                        stringBuilder.Append("\\");
                    }
                    stringBuilder.Append(paths[i]);
                }
                str = stringBuilder.ToString();
            }
            return str;
        }

        /// <summary>
        /// 判断给定的字符中是否存在非法字符
        /// </summary>
        /// <param name="str">需要判断的字符串</param>
        /// <returns>如果存在非法字符，则返回true</returns>
        public static bool IsContainInvalidChar(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }

            return !(str.IndexOfAny(_invalidFileNameChars) < 0) || !(str.IndexOfAny(_invalidPathChars) < 0);
        }

        #endregion

        #region 属性

        private static readonly char[] _invalidFileNameChars = Path.GetInvalidFileNameChars();
        /// <summary>
        /// Adds the wildcards '*' and '?' to the platform's invalid path characters, so
        /// GetDirectoryName and IsContainInvalidChar treat them as invalid too.
        /// </summary>
        private static readonly char[] _invalidPathChars = new List<char>(Path.GetInvalidPathChars())
        {
            '*', '?'
        }.ToArray();

        #endregion
    }
}
