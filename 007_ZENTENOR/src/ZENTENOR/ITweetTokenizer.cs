namespace ZENTENOR
{
  /// <summary>
  /// Interface to a tweet tokenizer
  /// </summary>
  public interface ITweetTokenizer
  {

    /// <summary>
    /// Init tweet tokenizer
    /// </summary>
    /// <param name="cfg">config file</param>
    /// <returns></returns>
    void Init(ConfigReader cfg);

    /// <summary>
    /// Pre process a given tweet with respect to its language
    /// </summary>
    /// <param name="tweet">tweet to process</param>
    /// <param name="lang">language of tweet</param>
    /// <returns></returns>
    string DoPreProcessing(string tweet, string lang);
  }
}
