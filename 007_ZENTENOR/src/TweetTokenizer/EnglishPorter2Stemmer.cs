using Lucene.Net.Tartarus.Snowball.Ext;

namespace TweetTokenizer
{
    /// <summary>
    /// The Porter2 (Snowball English) stemmer, run by Lucene.Net's Snowball EnglishStemmer.
    /// </summary>
    internal class EnglishPorter2Stemmer : IStemmer2
    {
        private readonly EnglishStemmer m_Stemmer = new EnglishStemmer();

        public StemmedWord Stem(string word)
        {
            m_Stemmer.SetCurrent(word);
            m_Stemmer.Stem();
            return new StemmedWord(m_Stemmer.Current);
        }
    }
}
