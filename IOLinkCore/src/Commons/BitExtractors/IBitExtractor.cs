namespace IOLinkCore.Commons.BitExtractors
{
    /// <summary>
    /// this interface defines a bit extractor
    /// </summary>
    public interface IBitExtractor
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        byte[] Data { get; set; }

        /// <summary>
        /// Gets a value of the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T GetValue<T>();

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        void SetValue(object value);
    }
}
