using System;
using System.Linq;

namespace ZENTENOR.Classification
{
  /// <summary>
  /// The positive and negative samples of the TwitterDataset table, pre-processed into terms,
  /// that a classifier trains on
  /// </summary>
  internal class TrainingSet
  {
    /// <summary>
    /// Read and pre-process up to size positive and size negative samples
    /// </summary>
    /// <param name="cfg">configuration reader</param>
    /// <param name="size">number of samples of each sentiment</param>
    public TrainingSet(ConfigReader cfg, int size)
    {
      DBAccess dba = DBAccess.Instance;
      dba.Init(cfg.Database);

      TweetTokenizer tokenizer = TweetTokenizer.Instance;
      tokenizer.Init(cfg);

      Positive = Load(dba, tokenizer, SentimentType.Positive, size);
      Negative = Load(dba, tokenizer, SentimentType.Negative, size);
    }

    public string[][] Positive { get; private set; }

    public string[][] Negative { get; private set; }

    /// <summary>
    /// Split a pre-processed tweet into its terms
    /// </summary>
    public static string[] Terms(string preProcessedTweet)
    {
      return (preProcessedTweet ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string[][] Load(DBAccess dba, TweetTokenizer tokenizer, SentimentType type, int size)
    {
      // the array holds null where the table has fewer samples than asked for
      string[] samples = dba.GetSentimentSamplesArray(type, size).Where(s => s != null).ToArray();
      return tokenizer.DoPreProcessing(samples, "en").Select(Terms).ToArray();
    }
  }
}
