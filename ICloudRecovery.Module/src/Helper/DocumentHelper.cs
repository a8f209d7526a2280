/*
 * Classifies file names by extension for document handling and reports whether the document
 * service reached through NamedPipeDoc can open HWP and Office files. Both support properties go
 * through Init, which asks NamedPipeDoc for both flags at once, so reading either property
 * refreshes both cached fields. The extension checks are extension methods on string that compare
 * ignoring case, and the Office preview check is a membership test on OfficePreviewDic.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using DeviceProcessor.Utils;
using ICloudRecovery.Module.Manager;
using TS.Document;

namespace ICloudRecovery.Module.Helper
{
    public static class DocumentHelper
    {
        /// <summary>
        /// While this is true, each read of IsSupportHwp or IsSupportOffice calls Init and asks
        /// NamedPipeDoc again rather than returning the cached flag.
        /// </summary>
        private static bool _isFirst = true;
        public static ConcurrentDictionary<string, string> AllDocs = new ConcurrentDictionary<string, string>();
        public static ConcurrentDictionary<string, string> FirstDocs = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Last answers from NamedPipeDoc; Init always writes the two together.
        /// </summary>
        private static bool _isSupportHwp;
        private static bool _isSupportOffice;

        private static void Init()
        {
            _isSupportHwp = NamedPipeDoc.Instance.IsSupportHwp();
            _isSupportOffice = NamedPipeDoc.Instance.IsSupportOffice();
        }

        public static bool IsSupportHwp => GetIsSupportHwp();

        /// <summary>
        /// Returns the cached flag only when _isFirst is false; otherwise both flags are refreshed
        /// through Init first.
        /// </summary>
        private static bool GetIsSupportHwp()
        {
            if (!_isFirst)
                return _isSupportHwp;

            Init();
            return _isSupportHwp;
        }

        public static bool IsSupportOffice => GetIsSupportOffice();

        private static bool GetIsSupportOffice()
        {
            if (!_isFirst)
                return _isSupportOffice;

            Init();
            return _isSupportOffice;
        }

        /// <summary>
        /// True for .hwp and .hwpx in any case, e.g. "Plan.HWPX" gives ".HWPX", which matches;
        /// null, empty or blank names return false before Path is used.
        /// </summary>
        public static bool IsHwp(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // Path.GetExtension can throw on names with invalid path characters; that case falls
            // through to false.
            try
            {
                string extension = Path.GetExtension(fileName);
                return extension.Equals(".hwp", StringComparison.OrdinalIgnoreCase)
                       || extension.Equals(".hwpx", StringComparison.OrdinalIgnoreCase);
            }
            catch
            { }

            return false;
        }
        /// <summary>
        /// Treats .pdf and .ai names as PDF, ignoring case.
        /// </summary>
        public static bool IsPdf(this string fileName)
        {
            string extension = Path.GetExtension(fileName);
            return extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase)
                   || extension.Equals(".ai", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Used as a case-insensitive set of previewable Office extensions; every value is 0 and
        /// only the keys are looked up.
        /// </summary>
        public static readonly Dictionary<string, byte> OfficePreviewDic =
            new Dictionary<string, byte>(System.StringComparer.OrdinalIgnoreCase)
        {
            {".doc",  0},
            {".docx", 0},
            {".docm", 0},
            {".dotm", 0},
            {".ppt",  0},
            {".pptx", 0},
            {".potm", 0},
            {".pptm", 0},
            {".xls",  0},
            {".xlsx", 0},
            {".xlsm", 0},
            {".xltm", 0},
            {".xlsb", 0}
        };

        /// <summary>
        /// The .docx, .pptx and .xlsx subset of OfficePreviewDic, also compared ignoring case.
        /// </summary>
        public static readonly Dictionary<string, byte> OfficeXPreviewDic =
            new Dictionary<string, byte>(System.StringComparer.OrdinalIgnoreCase)
        {
            {".docx", 0},
            {".pptx", 0},
            {".xlsx", 0}
        };

        /// <summary>
        /// Looks the extension up in OfficePreviewDic, e.g. "Sales.XLSB" gives ".XLSB", which
        /// matches ".xlsb" because the dictionary ignores case. A name with no extension gives ""
        /// and false, as do blank names and names that make Path.GetExtension throw.
        /// </summary>
        public static bool IsSupportOfficePreview(this string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            try
            {
                string extension = Path.GetExtension(fileName);
                return OfficePreviewDic.ContainsKey(extension);
            }
            catch
            { }

            return false;
        }
    }
}
