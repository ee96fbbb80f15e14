/*
 * Groups extractors by int key over one buffer. Setting Data hands the same array to each
 * extractor already in Items, while extractors added later keep their own array until Data is set
 * again.
 */
using System.Collections.Generic;

namespace BelriNor.Utilities.BitExtractors
{
    public class BitExtractorRecord
    {
        private byte[] data;

        public byte[] Data
        {
            get { return data; }
            set
            {
                data = value;
                foreach (var b in Items.Values)
                {
                    b.Data = value;
                }
            }
        }

        public Dictionary<int, IBitExtractor> Items { get; } = new Dictionary<int, IBitExtractor>();
    }
}
