namespace TweetTokenizer
{

    /// <summary>
    /// Stemmer that returns a <see cref="StemmedWord"/>, which contains stemming information, not just the stem.
    /// </summary>
    internal interface IStemmer2
    {
        /// <summary>
        /// Returns the stem of a given word, plus adds stemming information.
        /// </summary>
        /// <param name="word">The word to stem.</param>
        /// <returns>The stemmed word.</returns>
        StemmedWord Stem(string word);
    }
}
