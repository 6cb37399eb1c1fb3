// Stand-in for the Iveonik.Stemmers library, which is not served here: its IStemmer and the
// stemmers that TweetTokenizer uses, each handing on to the matching stemmer of Lucene.Net.Analysis.Common.
using Lucene.Net.Tartarus.Snowball;
using Lucene.Net.Tartarus.Snowball.Ext;

namespace Iveonik.Stemmers
{
    public interface IStemmer
    {
        string Stem(string word);
    }

    public abstract class SnowballStemmer : IStemmer
    {
        private readonly SnowballProgram m_Program;

        protected SnowballStemmer(SnowballProgram program) { m_Program = program; }

        public string Stem(string word)
        {
            m_Program.SetCurrent(word);
            m_Program.Stem();
            return m_Program.Current;
        }
    }

    public class GermanStemmer : SnowballStemmer { public GermanStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.GermanStemmer()) { } }
    public class RussianStemmer : SnowballStemmer { public RussianStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.RussianStemmer()) { } }
    public class FrenchStemmer : SnowballStemmer { public FrenchStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.FrenchStemmer()) { } }
    public class SpanishStemmer : SnowballStemmer { public SpanishStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.SpanishStemmer()) { } }
    public class DanishStemmer : SnowballStemmer { public DanishStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.DanishStemmer()) { } }
    public class DutchStemmer : SnowballStemmer { public DutchStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.DutchStemmer()) { } }
    public class FinnishStemmer : SnowballStemmer { public FinnishStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.FinnishStemmer()) { } }
    public class HungarianStemmer : SnowballStemmer { public HungarianStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.HungarianStemmer()) { } }
    public class ItalianStemmer : SnowballStemmer { public ItalianStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.ItalianStemmer()) { } }
    public class NorwegianStemmer : SnowballStemmer { public NorwegianStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.NorwegianStemmer()) { } }
    public class RomanianStemmer : SnowballStemmer { public RomanianStemmer() : base(new Lucene.Net.Tartarus.Snowball.Ext.RomanianStemmer()) { } }
    public class PortugalStemmer : SnowballStemmer { public PortugalStemmer() : base(new PortugueseStemmer()) { } }

    public class CzechStemmer : IStemmer
    {
        public string Stem(string word)
        {
            char[] buffer = word.ToCharArray();
            return new string(buffer, 0, new Lucene.Net.Analysis.Cz.CzechStemmer().Stem(buffer, buffer.Length));
        }
    }
}
