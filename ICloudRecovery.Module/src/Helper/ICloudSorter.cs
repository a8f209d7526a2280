/*
 * Binary-search helpers that find where a DiskFolder should be inserted into an already sorted
 * list, either by name ascending or by item count descending. Name ordering goes through
 * FolderNameComparer, which compares only the first 10 characters of each file name, ignoring
 * case.
 */
using System.Collections.Generic;
using System;
using ICloudRecovery.Module.Model.iCloud;

namespace ICloudRecovery.Module.Helper
{
    #region  排序 
    static class SortHelper
    {
        /// <summary>
        /// Ascending name order; one shared instance is reused for every search.
        /// </summary>
        static readonly FolderNameComparer _folderSort = new FolderNameComparer { SortDirection = 1 };

        public static int FolderNameSort(this IList<DiskFolder> array, DiskFolder item)
        {
            if (array == null || array.Count == 0)
            {
                return 0;
            }

            return BinarySearchName(array, item, _folderSort);
        }

        /// <summary>
        /// Returns an insertion index for value in a list sorted by comparer. On an equal element
        /// it returns the position right after that element, which is not always after the last of
        /// several equal ones. Example: names a, c, e and value d: mid 1 (c &lt; d) moves i to 2,
        /// mid 2 (e &gt; d) moves j to 1, result 2.
        /// </summary>
        public static int BinarySearchName<T>(IList<T> array, T value, IComparer<T> comparer)
        {
            int i = 0;
            int j = array.Count - 1;

            while (i <= j)
            {
                int mid = i + (j - i) / 2;
                int rs = comparer.Compare(array[mid], value);
                if (rs == 0)
                {
                    return mid + 1;
                }
                else if (rs < 0)
                {
                    i = mid + 1;
                }
                else
                {
                    j = mid - 1;
                }
            }

            return i;
        }

        /// <summary>
        /// Same search for a list sorted by Count descending, with larger counts on the left.
        /// Example: counts 9, 5, 2 and target 4: mid 1 (5 &gt; 4) sets i to 2, mid 2 (2 &lt; 4)
        /// sets j to 1, result 2.
        /// </summary>
        public static int FolderCountSort(this IList<DiskFolder> array, DiskFolder target)
        {
            if (array == null || array.Count == 0)
            {
                return 0;
            }

            int i = 0;
            int j = array.Count - 1;

            while (i <= j)
            {
                int mid = i + (j - i) / 2;
                if (array[mid].Count == target.Count)
                {
                    return mid + 1;
                }
                else if (array[mid].Count > target.Count)
                {
                    i = mid + 1;
                }
                else
                {
                    j = mid - 1;
                }
            }

            return i;
        }

        //redundant code, avoid generating func and closure
        public static string GetFileName(this DiskBase item)
        {
            if (item == null || item.FileName == null)
            {
                return null;
            }

            // Only the first 10 characters take part in name comparison, so names that share those
            // 10 characters compare equal.
            if (item.FileName.Length <= 10)
            {
                return item.FileName;
            }

            return item.FileName.Substring(0, 10);
        }

        //redundant code, avoid generating func and closure
        public static string GetFileExtension(this DiskBase item)
        {
            if (item == null || item.Extension == null)
            {
                return null;
            }

            string s = item.Extension;
            // Extensions are cut to at most 6 characters.
            if (s.Length <= 6)
            {
                return s;
            }

            return s.Substring(0, 6);
        }
    }

    public class FolderNameComparer : IComparer<DiskFolder>
    {
        public int SortDirection { get; set; }

        /// <summary>
        /// Nulls sort before non-null folders when SortDirection is 1 and after them when it is -1.
        /// </summary>
        public int Compare(DiskFolder x, DiskFolder y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1 * SortDirection;
            }

            if (y == null)
            {
                return 1 * SortDirection;
            }

            // Compares the truncated names, ignoring case. A null file name gives null here, and
            // string.Compare orders null before any string.
            return SortDirection * string.Compare(x.GetFileName(), y.GetFileName(), true);
        }
    }

    #endregion
}
