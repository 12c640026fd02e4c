using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// Compare the LTD IDs, e.g. to be able to sort a list of LTDs. 
    /// </summary>
    public class LongTimeDataIdComparer : IComparer<string>
    {
        /// <summary>
        /// Compare the LTD IDs, e.g. to be able to sort a list of LTDs. 
        /// </summary>
        public int Compare(string x, string y)
        {
            // Unknown IDs all map to the same index, so they compare equal to each other and sort
            // after every known ID.
            return GetIndexOfId(x).CompareTo(GetIndexOfId(y));
        }

        /// <summary>
        /// Get the index of the given LTD ID (according to the UI list defined in LongTimeData). 
        /// </summary>
        /// <param name="ltdId">Type of Ltd file, e.g. 1A</param>
        /// <returns>Index of the LTD</returns>
        private int GetIndexOfId(string ltdId)
        {
            // The position in ID_TYPE_ARRAY is the sort key, so reordering that array reorders
            // every sorted LTD list.
            for (int i = 0; i < LongTimeData.ID_TYPE_ARRAY.Length; i++)
            {
                // The match ignores the case of the given ID only, so ID_TYPE_ARRAY entries must
                // be upper case to match. A null ID throws here.
                if (LongTimeData.ID_TYPE_ARRAY[i].Equals(ltdId.ToUpper()))
                    return i;
            }

            //put data with unknown extension at the end of the list
            return 999;
        }
    }
}
