using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Iveonik.Stemmers;
using log4net;

using TweetTokenizer;

namespace ZENTENOR
{
  /// <summary>
  /// From a raw tweet to a tokenized tweet
  /// </summary>
  public class TweetTokenizer : ITweetTokenizer
  {
    private static TweetTokenizer m_Instance = null;

    private ConfigReader m_Cfg = null;
    private DBAccess m_DBA = null;

    // Smiles and Frowns
    // ==========================================
    // List of all known smilies
    private Dictionary<string, string> emoticons = new Dictionary<string, string>(){
		{":))","SMILE"},
		{":)","SMILE"},
		{":-)","SMILE"},
		{"=)","SMILE"},
		{"(:","SMILE"},
		{":]","SMILE"},
		{"=]","SMILE"},
		{":D","SMILE"},
		{"D:","SMILE"},
		{"=D","SMILE"},
		{"XD","SMILE"},
		{";)","SMILE"},
		{";-)","SMILE"},		
		{";D","SMILE"},		
		{":P","SMILE"},
		{"=P","SMILE"},
		{":-D","SMILE"},
		{"^_^","SMILE"},
		{"(8","SMILE"},
		{":-P","SMILE"},
		{"(;","SMILE"},
		{";P","SMILE"},
		{";]","SMILE"},
		{"8)","SMILE"},
		{@"\m/","SMILE"},
		{";o)","SMILE"},
		{"(=","SMILE"},
		{"[:","SMILE"},
		{"^-^","SMILE"},
		{"8-)","SMILE"},
		{";-P","SMILE"},
		{";-D","SMILE"},
		{"(^_^)","SMILE"},
		{"D=","SMILE"},
		{"[;","SMILE"},
		{"8D","SMILE"},
		{":}","SMILE"},
		{"D;","SMILE"},
		{"P:","SMILE"},
		{"[=","SMILE"},
		{"(^-^)","SMILE"},
		{"o(^-^)o","SMILE"},
		{"(*^_^*)","SMILE"},
		{"(*^^*)","SMILE"},
		{"(-:","SMILE"},
		{"=}","SMILE"},
		{":*","SMILE"},
		{":-*","SMILE"},
		{"*:","SMILE"},
		{"*-:","SMILE"},		
		{"<3","SMILE"},
		{"=o)","SMILE"},
		{":oP","SMILE"},
		{":oD","SMILE"},
		{"Do:","SMILE"},
		{"8P","SMILE"},
		{"8]","SMILE"},
		//FROWNS
		{":((","FROWN"},
		{":-((","FROWN"},
		{":(","FROWN"},
		{":-(","FROWN"},
		{"=(","FROWN"},
		{":o","FROWN"},
		{"):","FROWN"},
		{":'(","FROWN"},
		{"</3","FROWN"},
		{";(","FROWN"},
		{":[","FROWN"},
		{":-O","FROWN"},
		{";O","FROWN"},
		{"]:","FROWN"},
		{":o(","FROWN"},
		{";-(","FROWN"},
		{"8O","FROWN"},
		{"o:","FROWN"},
		{":@","FROWN"},
		{"=[","FROWN"},
		{")=","FROWN"},
		{":{","FROWN"},
		{"o;","FROWN"},
		{"};","FROWN"},
		{"}:","FROWN"},
		{"(T_T)","FROWN"},
		{"(^_^;)","FROWN"}};

    // Source to stop words: http://www.ranks.nl/stopwords
    private List<string> stopWordList = new List<string>(){"a","am","an","as",
                            "at","and","are","be","but","by",
                            "even","for","from","here","i","if",
                            "is","it","in","into","of","on","or",
                            "my","no","not","so","such","to","too",
                            "than", "that","the","them","their", "then", "there",
                             "these", "they","this","though","very",
                             "was","will","with"};

    // The emoticons above as whole words only, so that no word is cut into
    private Regex m_EmoticonWords = null;

    private static readonly ILog logger =
          LogManager.GetLogger(typeof(TweetTokenizer));


    /// <summary>
    /// Constructor
    /// </summary>
    /// <returns>void</returns>
    private TweetTokenizer()
    {
      // initiate logger
      // --------------------------------------------------
      log4net.Config.XmlConfigurator.Configure();

      m_EmoticonWords = new Regex(@"(?<=^|\s)(?:" + string.Join("|", emoticons.Keys.Select(Regex.Escape)) + @")(?=\s|$)");
    }

    /// <summary>
    /// Singleton
    /// </summary>
    /// <returns>TweetTokenizer</returns>
    public static TweetTokenizer Instance
    {
      get
      {
        if (m_Instance == null)
        {
          m_Instance = new TweetTokenizer();
        }
        return m_Instance;
      }
    }

    /// <summary>
    /// Initiate tweet tokenizer
    /// </summary>
    /// <param name="cfg">configuration reader</param>
    public void Init(ConfigReader cfg)
    {
      // Assign configuration reader
      // -------------------------------------------------- 
      m_Cfg = cfg;

      // Prepare for database usage
      // --------------------------------------------------
      m_DBA = DBAccess.Instance;
      m_DBA.Init(m_Cfg.Database);

      // write log entry about connection establishment
      logger.Info("Connection to database successfully established!");
    }

    /// <summary>
    /// Pre-process array of tweets
    /// </summary>
    /// <param name="sampledata">array of tweets</param>
    /// <param name="lang">language of tweets</param>
    /// <returns></returns>
    public string[] DoPreProcessing(string[] sampledata, string lang)
    {
      for (int i = 0; i < sampledata.Length; i++)
      {
        sampledata[i] = this.DoPreProcessing(sampledata[i], lang);
      }

      return sampledata;
    }

    /// <summary>
    /// Pre-process of a single tweet
    /// </summary>
    /// <param name="tweet">tweet to pre-process</param>
    /// <param name="lang">Language of teh tweet</param>
    /// <returns></returns>
    public string DoPreProcessing(string tweet, string lang)
    {
      // 1. Uppercase identification
      tweet = this.UppercaseIdentif(tweet);

      // 3. Replace emoticons
      tweet = this.ReplaceEmoticons(tweet);

      // 2. Replace punctuation
      tweet = this.ReplacePunctuation(tweet);

      // 6. Apply stop word list
      tweet = this.RemoveStopWords(tweet);

      // 4.  Official Retweets (RT's)
      // no need to remove them, as mentions / references to a user will be replaced 
      // later on in the pre-processing by the keyword "USER"

      // 5. Replace Mentions - UserNames
      tweet = ReplaceUsername(tweet);

      // 7. Remove URLs
      tweet = this.ReplaceURLs(tweet);

      // Replace multiple spaces by one space
      tweet = System.Text.RegularExpressions.Regex.Replace(tweet, @"[ ]{2,}", @" ");


      // 8. Apply stemming
      tweet = this.ApplyStemming(tweet, lang);

      return tweet;
    }

    /// <summary>
    /// Replace emoticons with single keyword
    /// </summary>
    /// <param name="tweet">tweet to pre-process</param>
    /// <returns></returns>
    public string ReplaceEmoticons(string tweet)
    {
      tweet = m_EmoticonWords.Replace(tweet, emoticon => emoticons[emoticon.Value]);
      return tweet;
    }

    /// <summary>
    /// Remove stop words
    /// </summary>
    /// <param name="tweet">tweet to pre-process</param>
    /// <returns></returns>
    public string RemoveStopWords(string tweet)
    {
      string[] words = tweet.Split(' ');
      string result = null;

      for (int i = 0; i < words.Length; i++)
      {
        foreach (string sp in stopWordList)
          if (words[i].ToLower().CompareTo(sp) == 0)
          {
            words[i] = "";
          }
        result += words[i] + " ";
      }
      return result;
    }

    /// <summary>
    /// Replace URLs
    /// </summary>
    /// <param name="tweet">tweet to process</param>
    /// <returns></returns>
    public string ReplaceURLs(string tweet)
    {
      string strRegex = @"(http|https)://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";

      //remove URL expressions
      tweet = System.Text.RegularExpressions.Regex.Replace(tweet, strRegex, "");


      return tweet;
    }

    /// <summary>
    /// Uppercase Identification.
    /// words written in upper case may signify anger or emphasis
    /// </summary>
    /// <param name="tweet">tweet to process</param>
    /// <returns></returns>
    public string UppercaseIdentif(string tweet)
    {
      string result = string.Empty;
      string[] words = tweet.Split(' ');
      for (int i = 0; i < words.Length; i++)
      {
        if (isAllUpper(words[i]) && !emoticons.ContainsKey(words[i]))
        {
          string curWord = words[i].ToLower();
          words[i] = curWord + " ALL_CAPS";
        }
        result += " " + words[i] + " ";
      }
      return result;
    }

    /// <summary>
    /// Replace punctuation
    /// </summary>
    /// <param name="tweet">tweet to process</param>
    /// <returns></returns>
    public string ReplacePunctuation(string tweet)
    {
      //replace more than one question mark with PUNCT ?
      tweet = System.Text.RegularExpressions.Regex.Replace(tweet, @"\?{2,}", "PUNCT " + @"?");
      //replace more than one exclamation mark with PUNCT !
      tweet = System.Text.RegularExpressions.Regex.Replace(tweet, @"!{2,}", "PUNCT " + @"!");
      //replace more than three stop marks with PUNCT .
      tweet = System.Text.RegularExpressions.Regex.Replace(tweet, @"\.{4,}", "PUNCT " + @".");

      return tweet;
    }

    /// <summary>
    /// Replace mentions / user names with default keyword USER
    /// </summary>
    /// <param name="tweet">tweet to process</param>
    /// <returns></returns>
    public static string ReplaceUsername(string tweet)
    {
      //replace @USER references with 'USER'
      tweet = System.Text.RegularExpressions.Regex.Replace(tweet, @"(?<!\w)(@)((?:[A-Za-z0-9-_]+))", "USER");

      return tweet;
    }

    /// <summary>
    /// Apply stemming on a given tweet with respect to the tweet's language
    /// </summary>
    /// <param name="tweet">tweet to pre-process</param>
    /// <param name="lang">language of tweet</param>
    /// <returns></returns>
    public string ApplyStemming(string tweet, string lang)
    {
      string outTweet = string.Empty;
      IStemmer stemmer = null;
      IStemmer2 porter2Stemmer = null;

      string[] words = GetWords(tweet);

      for (int i = 0; i < words.Length; i++)
      {
        switch (lang.ToLower())
        {
          case "en":
            porter2Stemmer = new EnglishPorter2Stemmer();
            outTweet += string.Format("{0} ", porter2Stemmer.Stem(words[i]).Value);
            break;
          case "de":
            stemmer = new GermanStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "ru":
            stemmer = new RussianStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "fr":
            stemmer = new FrenchStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "es":
            stemmer = new SpanishStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "cz":
          case "cs":
            stemmer = new CzechStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "dk":
          case "da":
            stemmer = new DanishStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "nl":
            stemmer = new DutchStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "fi":
            stemmer = new FinnishStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "hu":
            stemmer = new HungarianStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "it":
            stemmer = new ItalianStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "no":
            stemmer = new NorwegianStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "ro":
            stemmer = new RomanianStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          case "pt":
            stemmer = new PortugalStemmer();
            outTweet += string.Format("{0} ", stemmer.Stem(words[i]));
            break;
          default:
            porter2Stemmer = new EnglishPorter2Stemmer();
            outTweet += string.Format("{0} ", porter2Stemmer.Stem(words[i]).Value);
            break;
        }
      }

      return outTweet;
    }

    /// <summary>
    /// Split tweet into words
    /// </summary>
    /// <param name="tweet">tweet to process</param>
    /// <returns></returns>
    private string[] GetWords(string tweet)
    {
      string[] words;
      string strRegex = @"((\b[^\s]+\b)((?<=\.\w).)?)";
      System.Text.RegularExpressions.MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(tweet, strRegex);
      
      words = new string[mc.Count];

      for (int ix = 0; ix < mc.Count; ix++)
      {
        words[ix] = mc[ix].ToString();
      }

      return words;
    }

    /// <summary>
    /// Check whether input string is completely uppercase
    /// </summary>
    /// <param name="input">input string</param>
    /// <returns>true if input string is upper case with more than one letter, else false</returns>
    private bool isAllUpper(string input)
    {
      int letters = 0;
      for (int i = 0; i < input.Length; i++)
      {
        if (Char.IsLetter(input[i]) && !Char.IsUpper(input[i]))
          return false;
        if (Char.IsLetter(input[i]))
          letters++;
      }
      // a single capital, such as "I" or "A", is no shouting
      return letters > 1;
    }

    /// <summary>
    /// LogError
    /// </summary>
    /// <param name="msg">message for logging</param>
    /// <returns>void</returns>
    private void LogError(string msg)
    {
      logger.Error("=== ERROR ==============================");
      logger.Error(msg);
      logger.Error("========================================");
    }

  }
}
