using System.IO;
using System.Collections.Generic;

namespace BelveLio.utils
{
    /// <summary>
    /// Sorts the newest file first: fi2 is compared to fi1 to reverse the usual order.
    /// </summary>
    public class ModTimeCompare : IComparer<FileInfo>
    {
        public int Compare(FileInfo fi1, FileInfo fi2)
        {
            return fi2.LastWriteTime.CompareTo(fi1.LastWriteTime);
        }
    }

}
