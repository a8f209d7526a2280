/*
 * Scans message items for attachment paths that match two fixed backslash-segment patterns and
 * returns them as a flat array with per-message running totals; it also writes contact photos into
 * a cache folder under exportFolder and deletes them again. StartExtract is the public entry and
 * hands a non-null source to ExtractIndexArray. Methods report 0 for success and -101 when there
 * is nothing to scan.
 */
using ICloudRecovery.Service.Data;
using ICloudRecovery.Service.Message;
using System;
using System.Collections.Generic;
using TS.Foundation;
using TS.Foundation.Data.Contact;
using TS.Foundation.Message.Contact;

namespace ICloudRecovery.Service.Exporter
{
    public class MessageAttachmentExporter
    {
        public enum AttachmentFolder
        {
            IMessage = 0,
            iOS_8,
            WhatsApp,
            Line,
            WeChat,
        };

        /// <summary>
        /// Paths kept by the latest scan, in message then attachment order; the scan replaces the
        /// list and the cache release empties it.
        /// </summary>
        private List<string> _filePathList = new List<string>();
        /// <summary>
        /// One entry per contact from the latest cache preparation: its ID and written image path,
        /// or an empty path when the contact has no photo.
        /// </summary>
        private List<ContactImage> _contactCacheImageList;
        /// <summary>
        /// Joined directly to "cache/", so it must already end in a separator.
        /// </summary>
        private string exportFolder;
        public MessageAttachmentExporter(string strExportFolder)
        {
            exportFolder = strExportFolder;
        }

        #region Private Method

        /// <summary>
        /// Writes each contact photo to exportFolder + "cache/" + name + ".png"; an empty list
        /// leaves cachePath null and the pair list untouched, and the method returns 0 in every
        /// case.
        /// </summary>
        private int PrepareImportContactCache(ref List<ContactInfoWrapper> contactsList, out string cachePath)
        {
            cachePath = null;
            if (contactsList.Count > 0)
            {
                cachePath = exportFolder + @"cache/";

                if (!System.IO.Directory.Exists(cachePath))
                {
                    System.IO.Directory.CreateDirectory(cachePath);
                }

                _contactCacheImageList = new List<ContactImage>();
                foreach (var t in contactsList)
                {
                    if (t.PhotoData != null && t.PhotoData.Length > 0)
                    {
                        var fileName = t.ID;

                        // The name is the ID after its first '/', with ':' replaced by '_': an ID
                        // of "a/b:c" becomes "b_c.png".
                        var Index = fileName.IndexOf("/");
                        if (Index >= 0)
                        {
                            fileName = fileName.Substring(Index + 1);
                        }

                        fileName = fileName.Replace(@":", "_");
                        fileName += ".png";

                        //Output
                        var strPath = cachePath + fileName;

                        System.IO.File.WriteAllBytes(strPath, t.PhotoData);

                        _contactCacheImageList.Add(new ContactImage(t.ID, strPath));
                    }
                    else
                    {
                        _contactCacheImageList.Add(new ContactImage(t.ID, ""));
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Deletes the files in the cache folder, ignoring any that fail, but keeps the folder
        /// itself; a null, empty or missing path leaves the disk alone.
        /// </summary>
        private int ReleaseImportContactCache(string cachePath)
        {
            if (!string.IsNullOrEmpty(cachePath))
            {
                if (System.IO.Directory.Exists(cachePath))
                {
                    var files = System.IO.Directory.GetFiles(cachePath);

                    _filePathList.Clear();

                    foreach (var file in files)
                    {
                        try
                        {
                            System.IO.File.Delete(file);
                        }
                        catch
                        {

                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Keeps a path that splits on '\' into seven segments with the sixth equal to "117", or
        /// into eight with the sixth "119" and the eighth "thumb", and counts kept paths per
        /// message. A null or empty source returns -101 with both arrays null.
        /// </summary>
        private int ExtractIndexArray(IDataSource dataSource, out string[] pathArray, out int[] indexArray)
        {
            pathArray = null;
            indexArray = null;
            if (dataSource != null)
            {
                var count = dataSource.GetItemCount();
                if (count > 0)
                {
                    this._filePathList = new List<string>();
                    this._filePathList.Clear();

                    var intArray = new int[count];

                    for (var j = 0; j < count; ++j)
                    {
                        var ti = dataSource.GetItem(j) as MessageData;
                        foreach (var t in ti.AttachmentArray) // message
                        {
                            if (t.AttachmentPath != null) // path
                            {
                                var args = t.AttachmentPath.Split('\\');

                                if (args.Length == 7)
                                {
                                    if (args[5] == "117")
                                    {
                                        this._filePathList.Add(t.AttachmentPath);

                                        intArray[j]++;
                                    }
                                }
                                else if (args.Length == 8)
                                {
                                    if (args[5] == "119" && args[7] == "thumb")
                                    {
                                        this._filePathList.Add(t.AttachmentPath);

                                        intArray[j]++;
                                    }
                                }
                            }
                        }
                    }


                    pathArray = new string[this._filePathList.Count];
                    for (var j = 0; j < this._filePathList.Count; ++j)
                    {
                        pathArray[j] = this._filePathList[j];
                    }

                    // Running totals: indexArray[j] is the exclusive end of message j's paths in
                    // pathArray. Counts 2, 0, 3 give 2, 2, 5, so message 2 owns positions 2 to 4.
                    indexArray = new int[count];

                    indexArray[0] = intArray[0];

                    for (var j = 1; j < count; ++j)
                    {
                        indexArray[j] = indexArray[j - 1] + intArray[j];
                    }

                    return 0;
                }
            }

            return -101;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Returns -101 for a null source, otherwise the code from ExtractIndexArray.
        /// </summary>
        public int StartExtract(string ecid, IDataSource dataSource)
        {
            if (dataSource == null)
            {
                return -101;
            }

            var ret = ExtractIndexArray(dataSource, out string[] pathArray, out int[] indexArray);
            return ret;
        }

        #endregion
    }
}
