namespace TweetTokenizer
{
    /// <summary>
    /// A word's stem, as <see cref="IStemmer2"/> returns it.
    /// </summary>
    internal class StemmedWord
    {
        private readonly string m_Value;

        public StemmedWord(string value)
        {
            m_Value = value;
        }

        /// <summary>
        /// The stem.
        /// </summary>
        public string Value
        {
            get { return m_Value; }
        }
    }
}
