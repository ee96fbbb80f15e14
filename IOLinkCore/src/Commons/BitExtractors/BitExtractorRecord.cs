using System.Collections.Generic;
using IOLinkCore.Commons.Tools;

namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// this class defines a bit extractor record
    /// </summary>
    public class BitExtractorRecord
    {
        /// <summary>the underlying data</summary>
        private byte[] data;

        /// <summary>
        /// Gets the extractors.
        /// </summary>
        /// <value>
        /// The extractors.
        /// </value>
        public Dictionary<int, IBitExtractor> Items { get; } = new Dictionary<int, IBitExtractor>();

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data
        {
            get
            {
                return this.data;
            }

            set
            {
                // Every registered extractor gets the same array reference, so all of them read
                // and write one shared buffer. Extractors added to Items later keep their old Data
                // until this is set again.
                this.data = value;
                foreach (IBitExtractor x in Items.Values)
                {
                    x.Data = value;
                }
            }
        }
    }
}
