/*
 * Static helpers for file and folder handling. They clean file names, hash files, map small codes
 * to file attributes, and count or list files recursively. They also check whether a file is
 * locked or an SVG can be opened, judge whether text looks corrupted, and empty a folder except
 * for one file. The methods do not share state. IsTextCorrupted combines the three text checks
 * defined alongside it.
 */
using ICloudRecovery.Module.Enum;
using ICloudRecovery.Module.ViewModels.Manager.Attachments;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using UltDataLibs.iCloudWrapper;

namespace ICloudRecovery.Module.Helper
{
    public static class ICR_FilePathHelper
    {
        /// <summary>
        /// Extension form of name cleaning: invalid file-name characters become strNewChar, and a
        /// bare "." becomes "_". For example, "x/y" becomes "x_y".
        /// </summary>
        public static string ReplaceInvalidChars(this string strFilePath, string strNewChar = "_")
        {
            if (strFilePath.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                // 将char[]转成string 便于循环
                string strInvalidChars = new string(Path.GetInvalidFileNameChars());
                for (int i = 0; i < strInvalidChars.Length; i++)
                {
                    char invalidChar = strInvalidChars[i];
                    strFilePath = strFilePath.Replace(invalidChar.ToString(), strNewChar);
                }
            }

            //特殊处理 并不是Path.GetInvalidFileNameChars内容,而是文件名为.时不允许
            if (strFilePath.Equals("."))
            {
                strFilePath = "_";
            }

            return strFilePath;
        }

        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // The file is opened read-only with FileShare.Read, so opening fails while another
                // process has it open for writing.
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("x2"));
                    }

                    return sb.ToString();
                }
            }
            catch (Exception e)
            {
                // Unlike FileSizeHelper.GetMD5HashFromFile, a failure here is logged and returns
                // an empty string instead of throwing. Success gives lowercase hex.
                ICR_LogHelper.WriteLog("GetMd5CodeFailed：" + e.Message);
            }

            return string.Empty;
        }

        public static FileAttributes GetAttibuteByInt(int i)
        {
            // Code 1 gives Hidden and 2 gives Hidden plus System. Both 0 and any unknown code give
            // Directory.
            switch (i)
            {
                case 0:
                    return FileAttributes.Directory;
                case 1:
                    return FileAttributes.Hidden;
                case 2:
                    return FileAttributes.Hidden | FileAttributes.System;
                default:
                    return FileAttributes.Directory;
            }
        }

        /// <summary>
        /// 获取文件夹下文件个数
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int FileOrDirectory(string path)
        {
            //用于统计所有文件或文件夹
            int count = 0;
            // Counts files only, recursively; folders themselves are not counted.
            try
            {
                //取得当前节点下的所有文件
                count += Directory.GetFiles(path).Length;
                //取得当前节点下的所有文件夹
                String[] dirs = Directory.GetDirectories(path);

                //对文件夹进行循环处理
                foreach (String dir in dirs)
                {
                    // Each recursive call catches its own errors, so an unreadable subfolder drops
                    // only its own subtree from the total.
                    count += FileOrDirectory(dir);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return count;
        }

        /// <summary>
        /// Appends every matching file under path, recursively, to list. It skips files whose
        /// FullName is already present. On an error the folder's listing stops, but entries already
        /// added stay.
        /// </summary>
        public static void GetDirector(string path, string searchPattern, ref List<FileInfo> list)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] fileArray = string.IsNullOrEmpty(searchPattern) ? dir.GetFiles() : dir.GetFiles(searchPattern);
                for (int i = 0; i < fileArray.Length; i++)
                {
                    FileInfo file = fileArray[i];
                    if (null == list.FirstOrDefault(x => x.FullName == file.FullName))
                    {
                        list.Add(file);
                    }
                }
                DirectoryInfo[] dirArray = dir.GetDirectories();
                foreach (DirectoryInfo r in dirArray)
                {
                    GetDirector(r.FullName, searchPattern, ref list);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one model per matching file, marked DownloadSuccess with a new GUID as
        /// DownloadID. There is no duplicate check here. For example, IMG.JPG gives Name "IMG" and
        /// Extension "jpg", lowercase without the dot.
        /// </summary>
        public static void GetDirector(string path, string searchPattern, string groupName, ref List<iCloudFileModel> list)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] fileArray = string.IsNullOrEmpty(searchPattern) ? dir.GetFiles() : dir.GetFiles(searchPattern);
                for (int i = 0; i < fileArray.Length; i++)
                {
                    FileInfo file = fileArray[i];
                    iCloudFileModel m = new iCloudFileModel();
                    m.Path = file.FullName;
                    m.GroupName = groupName;
                    m.Status = DownloadFileStatus.DownloadSuccess;
                    m.Node = new iCloudNode() { Name = Path.GetFileNameWithoutExtension(file.Name), Extension = string.IsNullOrEmpty(file.Extension) ? "" : file.Extension.Substring(1).ToLower(), Size = file.Length, DownloadID = Guid.NewGuid().ToString() };
                    list.Add(m);
                }
                DirectoryInfo[] dirArray = dir.GetDirectories();
                foreach (DirectoryInfo r in dirArray)
                {
                    GetDirector(r.FullName, searchPattern, groupName, ref list);
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool IsSvgValid(string svgFilePath)
        {
            try
            {
                // A file that IsFileInUse reports as in use is returned as valid without being
                // opened.
                if (IsFileInUse(svgFilePath))
                {
                    return true;
                }
                using (var xmlReader = XmlReader.Create(svgFilePath))
                {
                    // 只是用于读取SVG文件，如果文件无效，会抛出异常
                }
                // The result is false only when XmlReader.Create throws.
                return true; // 文件有效  
            }
            catch
            {
                return false; // 文件无效  
            }
        }

        public static bool IsFileInUse(string fileName)
        {
            bool inUse = true;
            FileStream fs = null;
            try
            {
                // Any failure to open with FileShare.None counts as in use, whether the cause is a
                // lock, a missing file or denied access.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                inUse = false;
            }
            catch
            {
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return inUse;
        }

        /// <summary>
        /// Rejects control characters other than \n, \r and \t. It also rejects any surrogate half,
        /// which covers characters outside the Basic Multilingual Plane, plus U+FFFD and U+FFFF.
        /// </summary>
        public static bool IsValidUnicode(string text)
        {
            foreach (char c in text)
            {
                if (char.IsControl(c) && c != '\n' && c != '\r' && c != '\t')
                    return false;
                if ((char.IsSurrogate(c) || c == '\uFFFD' || c == '\uFFFF'))
                    return false;
            }
            return true;
        }

        public static bool IsTextValid(string text)
        {
            // The text must be non-empty and consist only of letters, numbers, punctuation,
            // symbols and whitespace.
            Regex regex = new Regex(@"^[\p{L}\p{N}\p{P}\p{S}\s]+$");
            return regex.IsMatch(text);
        }

        public static bool IsEncodingValid(string text)
        {
            try
            {
                // A UTF-8 round trip changes the string only when it holds unpaired surrogates,
                // because the encoder replaces them.
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                string decodedText = Encoding.UTF8.GetString(bytes);
                return decodedText == text;
            }
            catch
            {
                return false;
            }
        }


        public static bool IsTextCorrupted(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            bool unicodeIsInValid = !IsValidUnicode(text);
            bool encodingIsInValid = !IsEncodingValid(text);
            bool textIsInValid = !IsTextValid(text);
            return unicodeIsInValid || encodingIsInValid || textIsInValid;
        }

        /// <summary>
        /// Deletes the files and subfolders directly under targetDir, except the file whose full
        /// path equals exceptFile, ignoring case. Each deleted file or folder tree counts as one. A
        /// null or empty argument, or a missing folder, returns 0 without deleting anything.
        /// </summary>
        public static int DeleteDirEx(string targetDir, string exceptFile)
        {
            if (string.IsNullOrEmpty(targetDir))
            {
                ICR_LogHelper.WriteLog("DeleteDirEx: targetDir is nullorempty");
                return 0;
            }

            if (!Directory.Exists(targetDir))
            {
                return 0;
            }

            if (string.IsNullOrEmpty(exceptFile))
            {
                ICR_LogHelper.WriteLog("DeleteDirEx: exceptFile is nullorempty");
                return 0;
            }

            int count = 0;
            try
            {
                // Directory.GetFiles returns paths joined with targetDir, so exceptFile has to be
                // written in that same form to match.
                foreach (string file in Directory.GetFiles(targetDir))
                {
                    //排除指定的文件
                    if (!file.Equals(exceptFile, System.StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            File.Delete(file);
                            count++;
                        }
                        catch (Exception e)
                        {
                            ICR_LogHelper.WriteLog("cannot delete file, " + file + ": " + e.Message);
                        }
                    }
                }
                foreach (string folder in Directory.GetDirectories(targetDir))
                {
                    try
                    {
                        // Folders are removed recursively. The excepted file is only protected at
                        // the top level.
                        Directory.Delete(folder, true);
                        count++;
                    }
                    catch (Exception e)
                    {
                        ICR_LogHelper.WriteLog("cannot delete dir, " + folder + ": " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                ICR_LogHelper.WriteLog("DeleteDirEx ex: " + e.Message);
            }
            return count;
        }
    }
}
